/*
 * Dialog that edits one color button's color and name and reports both through events. Picking a
 * combo item raises EventColor at once. OK or Enter raises EventName with non-empty text and
 * closes the dialog. SetData retargets the open dialog to another button.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using ControlLibrary;

namespace CubeCapture
{
  /// <summary>
  /// ColorName.xaml の相互作用ロジック
  /// </summary>
  public partial class ColorName : Window
  {
    public delegate void EventColorHandler(int no, Color color);
    public delegate void EventNameHandler(int no, string name);
    public event EventColorHandler EventColor;
    public event EventNameHandler EventName;
    private ColorTheme _Theme = new ColorTheme();
    private IntPtr Handle { get { return new WindowInteropHelper(this).Handle; } }
    /// <summary>
    /// Button index passed back in both events; SetData replaces it.
    /// </summary>
    int colorBtn_No;
    public ColorName(int no, ButtonData btn, List<ColorData> colors)
    {
      InitializeComponent();
      Loaded += ColorName_Loaded;
      colorBtn_No = no;
      colorCmb.ItemsSource = colors;
      // FindIndex returns -1 when no color matches, leaving nothing selected; the handler is
      // attached afterwards, so this initial selection raises no EventColor.
      colorCmb.SelectedIndex = colors.FindIndex(c => c.Code.Equals(btn.Color));
      nameTxt.Text = btn.name;
      colorCmb.SelectionChanged += colorCmb_SelectionChanged;
      MouseLeftButtonDown += (s, e) => DragMove();
    }
    public void SetData(int no, ButtonData btn)
    {
      // Detached while the selection is set in code so that retargeting does not fire EventColor.
      colorCmb.SelectionChanged -= colorCmb_SelectionChanged;
      colorBtn_No = no;
      // Reuses the List<ColorData> given to the constructor as ItemsSource.
      var colors = colorCmb.ItemsSource as List<ColorData>;
      colorCmb.SelectedIndex = colors.FindIndex(c => c.Code.Equals(btn.Color));
      nameTxt.Text = btn.name;
      colorCmb.SelectionChanged += colorCmb_SelectionChanged;
    }
    private void ColorName_Loaded(object sender, RoutedEventArgs e)
    {
      _Theme.Setup(this, false, true, true);
      // The window handle exists only once the window is loaded, so the hook is added here.
      HwndSource.FromHwnd(Handle).AddHook(WndProc);
      nameTxt.Focus();
    }
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      Win32API.SystemMenu(null, msg, wParam, ref handled);
      if ( _Theme.CheckTheme(this, msg, lParam, true))
      {
        handled = true;
      }
      return IntPtr.Zero;
    }
    private void colorCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      var cmb = sender as ComboBox;
      if (cmb == null)
      {
        return;
      }
      var data = cmb.SelectedItem as ColorData;
      if( data == null)
      {
        return;
      }
      EventColor?.Invoke(colorBtn_No, data.Code);
    }

    private void OKbutton_Click(object sender, RoutedEventArgs e)
    {
      // An empty name is ignored and the dialog stays open.
      if ( string.IsNullOrEmpty(nameTxt.Text))
      {
        return;
      }
      EventName?.Invoke(colorBtn_No, nameTxt.Text);
      Close();
    }

    private void nameTxt_KeyDown(object sender, KeyEventArgs e)
    {
      if( Key.Return == e.Key)
      {
        // Enter in the name box takes the same path as clicking OK.
        OKbutton_Click(this, new RoutedEventArgs());
      }
    }
  }
}
