/*
 * Steps through the entries of PredictSide.Answers one at a time in a small draggable window, and
 * raises EventPattern with the zero-based index after every update. On load, it places itself
 * using a stored center point expressed as fractions of its owner's size. On closing, it writes
 * that center back to settings.
 */
using ControlLibrary;
using CubeCapture.Properties;
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Markup;
using static ControlLibrary.Libs;

namespace CubeCapture
{
  /// <summary>
  /// PatternSel.xaml の相互作用ロジック
  /// </summary>
  public partial class PatternSel : Window
  {
    private nint Handle => new WindowInteropHelper(this).Handle;

    // 予測見え方
    public delegate void EventPatternHandler(int no);
    public event EventPatternHandler? EventPattern;

    private ColorTheme _Theme = new();
    private int _pattern = 0;


    public PatternSel()
    {
      InitializeComponent();

      Loaded += PatternSel_Loaded;
      MouseLeftButtonDown += (s, e) => { DragMove(); };
      Closing += (s, e) =>
      {
        var d0 = GetDpiScale(Owner);
        var d1 = GetDpiScale(this);
        var lt0 = new Point(Owner.Left * d0, Owner.Top * d0);
        var wh0 = new Point(Owner.Width * d0, Owner.Height * d0);
        var pos0 = new Point(Left * d1, Top * d1);
        var wh1 = new Point(Width * d1, Height * d1);
        // The center is measured from the owner's top-left in scaled pixels and divided by the
        // owner's size. For example, an owner at 100 with width 1000 and this window at 500 with
        // width 200 stores (500-100+100)/1000 = 0.5.
        Settings.Default.PatternSel[0] = (pos0.X - lt0.X + wh1.X / 2) / wh0.X;
        Settings.Default.PatternSel[1] = (pos0.Y - lt0.Y + wh1.Y / 2) / wh0.Y;
      };
    }

    private void PatternSel_Loaded(object sender, RoutedEventArgs e)
    {
      _Theme.Setup(this, false, true, true);
      // The hook sends window messages through the system-menu and theme handling in WndProc.
      HwndSource.FromHwnd(Handle).AddHook(WndProc);
      // This runs Update on load, so subscribers receive the starting index 0.
      Update();

      var d0 = GetDpiScale(Owner);
      var d1 = GetDpiScale(this);
      var rect = GetScreen(new WindowInteropHelper(Owner).Handle);
      var lt0 = new Point(Owner.Left * d0, Owner.Top * d0);
      var wh0 = new Point(Owner.Width * d0, Owner.Height * d0);
      var wh1 = new Point(Width * d1, Height * d1);
      // This reverses the Closing formula: the fraction times the owner size gives the center,
      // half this window's size is subtracted, and dividing by d1 converts back to this window's
      // units.
      double x1 = (lt0.X + wh0.X * Settings.Default.PatternSel[0] - wh1.X / 2) / d1;
      double y1 = (lt0.Y + wh0.Y * Settings.Default.PatternSel[1] - wh1.Y / 2) / d1;
      var r1 = new Rect(x1, y1, Width, Height);
      // If the stored spot would leave the owner's screen, the window is centered horizontally
      // with its center at 80% of the owner's height.
      if (!rect.Contains(r1)) { x1 = (lt0.X + wh0.X * 0.5 - wh1.X / 2) / d1; y1 = (lt0.Y + wh0.Y * 0.8 - wh1.Y / 2) / d1; }
      Left = x1;
      Top = y1;
    }

    private nint WndProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
      Win32API.SystemMenu(null, msg, wParam, ref handled);
      if (_Theme.CheckTheme(this, msg, lParam, true)) handled = true;
      return IntPtr.Zero;
    }

    protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
    {
      // PageUp and Right step forward, and PageDown and Left step back. Other keys go to the base
      // handler.
      if (System.Windows.Input.Key.Prior == e.Key
        || System.Windows.Input.Key.Right == e.Key
        ) { Next_Click(this, null); e.Handled = true; }
      else
      if (System.Windows.Input.Key.Next == e.Key
        || System.Windows.Input.Key.Left == e.Key
        ) { Back_Click(this, null); e.Handled = true; }
      else
        base.OnKeyDown(e);
    }

    private void Update()
    {
      // With zero answers, both buttons are disabled, step shows 1 and total shows 0.
      next.IsEnabled = _pattern + 1 < PredictSide.Answers.Count;
      back.IsEnabled = 0 < _pattern;
      step.Text = string.Format("{0}", _pattern + 1);
      total.Text = string.Format("{0}", PredictSide.Answers.Count);
      DataContext = new
      {
        next = next.IsEnabled ? FindResource("Arrow") as System.Windows.Media.Imaging.BitmapImage : FindResource("Arrow2") as System.Windows.Media.Imaging.BitmapImage,
        back = back.IsEnabled ? FindResource("Arrow") as System.Windows.Media.Imaging.BitmapImage : FindResource("Arrow2") as System.Windows.Media.Imaging.BitmapImage
      };
      // The event is raised even when the index did not change, such as Back at index 0.
      EventPattern?.Invoke(_pattern);
    }

    private void Next_Click(object sender, RoutedEventArgs e)
    {
      // This bound is needed because the key handler calls this method even when the button is
      // disabled.
      if (_pattern + 1 < PredictSide.Answers.Count) _pattern++;
      Update();
    }

    private void Back_Click(object sender, RoutedEventArgs e)
    {
      if (0 < _pattern) _pattern--;
      Update();
    }
  }
}
