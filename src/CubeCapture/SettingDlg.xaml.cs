/*
 * Lets the user give each of the six cube faces a color and a name, starting from the saved
 * settings. The constructor pairs each face button with its stored color and name and builds a
 * list of named colors, clicking a button opens one shared ColorName window whose events write
 * back into ColorBtns and refresh the reset button, and OK checks for clashes before saving to the
 * settings, the cube face names and the color detector. The window hook and theme are set up in
 * Loaded because they need the native window handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using Prop=CubeCapture.Properties;

namespace CubeCapture
{
    public partial class SettingDlg : Window
    {
        /// <summary>
        /// Rebuilt on each access; it stays IntPtr.Zero until the native window exists.
        /// </summary>
        private IntPtr Handle => new WindowInteropHelper(this).Handle;
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;

        private ControlLibrary.ColorTheme _Theme = new ControlLibrary.ColorTheme();

        public List<ControlLibrary.ColorData> ColorList = new List<ControlLibrary.ColorData>();
        /// <summary>
        /// At most one ColorName window is open at a time; its Closed handler sets this back to
        /// null.
        /// </summary>
        private ColorName ColorName = null;

        //ボタンと色、色の名前、面のセット
        ButtonData[] ColorBtns = new ButtonData[6];

        //コンストラクタ
        //======================================
        public SettingDlg()
        {
            InitializeComponent();

            Loaded += SettingDlg_Loaded;

            Title = Prop.Resources.T_SETTING;

            // Slot order Front, Right, Back, Left, Down, Up matches the ColorTable and ColorNames
            // indices, and OkBtn_Click relies on it.
            ColorBtns[0] = new ButtonData(btnFront, Prop.Settings.Default.ColorTable[0], Prop.Settings.Default.ColorNames[0], Prop.Resources.T_FRONT);	//Front
            ColorBtns[1] = new ButtonData(btnRight, Prop.Settings.Default.ColorTable[1], Prop.Settings.Default.ColorNames[1], Prop.Resources.T_RIGHT);	//Right
            ColorBtns[2] = new ButtonData(btnBack,  Prop.Settings.Default.ColorTable[2], Prop.Settings.Default.ColorNames[2], Prop.Resources.T_BACK);	//Back
            ColorBtns[3] = new ButtonData(btnLeft,  Prop.Settings.Default.ColorTable[3], Prop.Settings.Default.ColorNames[3], Prop.Resources.T_LEFT);	//Left
            ColorBtns[4] = new ButtonData(btnDown,  Prop.Settings.Default.ColorTable[4], Prop.Settings.Default.ColorNames[4], Prop.Resources.T_DOWN);	//Down
            ColorBtns[5] = new ButtonData(btnUp,    Prop.Settings.Default.ColorTable[5], Prop.Settings.Default.ColorNames[5], Prop.Resources.T_UP);	//Up

			// Reads every static property of Colors by reflection, passing null as the instance
			// because the properties are static.
			foreach (var p in typeof(System.Windows.Media.Colors).GetProperties())
			{
				ColorList.Add(new ControlLibrary.ColorData((System.Windows.Media.Color)p.GetValue(null, null), p.Name));
            }

			// Transparent is dropped so it is never offered as a face color.
			ColorList.RemoveAll(x => "Transparent" == x.Name);
		}

        //ロード
        private void SettingDlg_Loaded(object sender, RoutedEventArgs e)
        {
            _Theme.Setup(this, false, true, true);
            HwndSource.FromHwnd(Handle).AddHook(WndProc);

            // Sets the reset button's starting state from the loaded colors.
            CheckDefault();
        }

        //移動
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same system command as the Move item in a standard system menu, which
            // starts a keyboard move of the window.
            ControlLibrary.Win32API.SendMessage(Handle, ControlLibrary.Win32API.WM_SYSCOMMAND,
                new IntPtr(ControlLibrary.Win32API.SC_MOVE), IntPtr.Zero);
        }

        //閉
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        //配置
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            // Gives one placement at the target's origin and ignores the sizes and offset it is
            // given.
            var placement1 = new CustomPopupPlacement(new Point(0, 0), PopupPrimaryAxis.Vertical);

            return new CustomPopupPlacement[] { placement1 };
        }

        //コンテキストメニュー
        private void ShowContextMenu()
        {
            if (null == SystemMenu) return;

            SystemMenu.PlacementTarget = this;
            SystemMenu.IsOpen = true;
        }

        //ShortcutKey: Alt+Space
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
                e.Handled = true;
            }
            else
                base.OnKeyDown(e);
        }

        //WndProc
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The helper may call ShowContextMenu and set handled; the theme check runs on every
            // message after it.
            ControlLibrary.Win32API.SystemMenu(ShowContextMenu, msg, wParam, ref handled);

            if (_Theme.CheckTheme(this, msg, lParam, true))
                handled = true;

            return IntPtr.Zero;
        }
        
        //色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色
        private void blockColor_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as Button;
            if (btn == null) return;
            if (!(btn.Background is System.Windows.Media.SolidColorBrush)) return;

            // Finds which face slot the button belongs to, and ignores any other button.
            int idx = Array.FindIndex(ColorBtns, b => b.button == btn);
            if (idx < 0) return;

            // The first click creates the window and subscribes once; later clicks reuse it
            // through SetData, so no handler is added twice.
            if (ColorName == null)
            {
                ColorName = new ColorName(idx, ColorBtns[idx], ColorList);
                ColorName.Owner = this;

                ColorName.EventColor += (int no, System.Windows.Media.Color color) =>
                {
                    // Uses the slot number sent with the event, not idx, so a reused window
                    // updates whichever face it was last retargeted to.
                    ColorBtns[no].Color = color;
                    CheckDefault();
                };

                ColorName.EventName += (int no, string name) =>
                {
                    ColorBtns[no].Name = name;
                    CheckDefault();
                };

                ColorName.Closed += (s, x) => ColorName = null;
            }
            else
            {
                ColorName.SetData(idx, ColorBtns[idx]);
            }

            // PointToScreen returns device pixels, so dividing by the DPI scale turns them into
            // the units that Left and Top expect; at 150% a screen X of 300 becomes 200.
            var dpi = ControlLibrary.DpiHelper.GetDpi(Handle);
            var mouse = Mouse.GetPosition(this);
            var abs = PointToScreen(mouse);
            ColorName.Left = abs.X / dpi.DpiScaleX;
            ColorName.Top = abs.Y / dpi.DpiScaleY;

            ColorName.Show();
        }

        //デフォルト色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色
        private void CheckDefault()
        {
            // Compares with a separate Settings instance rather than Settings.Default, whose
            // arrays OkBtn_Click changes in place.
            var set =  new Prop.Settings();

            for (int i = 0; i < 6; i++)
            {
                // One differing color or name is enough to enable reset; it is disabled only when
                // all six match.
                if (ColorBtns[i].color != set.ColorTable[i] || ColorBtns[i].name != set.ColorNames[i])
                {
                    resetBtn.IsEnabled = true;
                    return;
                }
            }

            resetBtn.IsEnabled = false;
        }
        
        //デフォルト色にする色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色色
        private void resetBtn_Click(object sender, RoutedEventArgs e)
        {
            var set = new Prop.Settings();

            for (int i = 0; i < 6; i++)
            {
                // No ColorName event fires here, so the button is disabled directly instead of
                // through CheckDefault.
                ColorBtns[i].Set(set.ColorTable[i], set.ColorNames[i]);
            }

            resetBtn.IsEnabled = false;
        }

        //終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了終了
        //OK   
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checks every ordered pair of faces; the first clash found shows a warning naming
            // both faces and returns without saving. If Front and Up are both white, i=0 and j=5
            // stop it. Names are compared ignoring case, so a name that differs only in case also
            // clashes.
            for (int i=0; i<6; i++)
            {
                for (int j=0; j<6; j++)
                {
                    if (i==j) continue;
                    if (ColorBtns[j].Color.Equals(ColorBtns[i].Color))
                    {
                        var msg = string.Format(Prop.Resources.W_SAMECOLOR, ColorBtns[j].face, ColorBtns[i].face);
                        ControlLibrary.MsgBox.Show(this, msg, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    if (ColorBtns[j].Name.Equals(ColorBtns[i].Name, StringComparison.OrdinalIgnoreCase))
                    {
                        string msg = string.Format(Prop.Resources.W_SAMENAME, ColorBtns[j].face, ColorBtns[i].face);
                        ControlLibrary.MsgBox.Show(this, msg, Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }
                }
            }

            // Maps a FaceName slot to a button: FaceName[0] takes Down, [1] Left, [2] Front, [3]
            // Right, [4] Back, [5] Up.
            int[] no = new int[6] { 4, 3, 0, 1, 2, 5 };

            for (int i = 0; i < 6; i++)
            {
                Prop.Settings.Default.ColorTable[i] = ColorBtns[i].color;       //ボタンを色保存
                Prop.Settings.Default.ColorNames[i] = ColorBtns[i].name;       //ボタンを色保存

                Cube.FaceName[i] = ColorBtns[no[i]].name;
            }
            
            // Runs only after all six face names have been set.
            Cube.UpdateTable();

            WebcamApp.ColorDetection.setProminentColor(Prop.Settings.Default.ColorTable);

            // Setting DialogResult closes the dialog and returns true to the caller.
            DialogResult = true;
        }

        //中止
        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
