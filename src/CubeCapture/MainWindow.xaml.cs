/*
 * Runs a webcam cube-colour capture window. After the window loads, a background loop keeps
 * calling Webcam.Capture with the pending command code held in keyCode. Keyboard shortcuts,
 * buttons and file loads set that code, and the loop clears it once it is handled. When a capture
 * pass completes, DataCheck validates the scan on the UI thread; the loop then either stops, sends
 * "End:" to an owner window, or passes the scan to one of three solvers through DataAnalysis. Scan
 * results, colours and face names are saved to binary setting files, and are loaded back from
 * those files or from .cube files, with the face order remapped. Command strings received at
 * startup or through WM_COPYDATA set colours, names, the owner handle or a file to solve.
 */
using ControlLibrary;
using CubeSolver;
using Microsoft.Win32;
using OpenCvSharp;
using OpenCvSharp.WpfExtensions;
using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using WebcamApp;
using static ControlLibrary.Win32API;
using static CubeCapture.PuzzleSolving;
using static WebcamApp.Webcam;
using Size = System.Windows.Size;
using Window = System.Windows.Window;
using Point = System.Windows.Point;

namespace CubeCapture
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// SaveSettingFile writes this value as the first Int32 of a setting file. LoadSettingFile
        /// reads any file whose first Int32 is smaller than this value with the older padded
        /// layout.
        /// </summary>
        private const int CaptureFile = 20231115;

        #region ウィンドウプロシジャ関連

        /// <summary>
        /// A new WindowInteropHelper is built on every access. The handle is only used from Loaded
        /// onward, when the window's HWND exists.
        /// </summary>
        private IntPtr Handle => new WindowInteropHelper(this).Handle;
        /// <summary>
        /// ShowContextMenu and the constructor reach items of this menu by position. Index 6 hosts
        /// the MRU submenu, so reordering the menu's items changes which entry these lookups reach.
        /// </summary>
        private ContextMenu SystemMenu => Resources["systemMenu"] as ContextMenu;

        /// <summary>
        /// Shared command slot between the UI thread, which sets it, and the capture loop in
        /// StartCamera. The loop passes a snapshot to Capture and clears the slot afterward only if
        /// it still holds that snapshot.
        /// </summary>
        private int _keyCode = 0;
        public int keyCode
        {
            get => _keyCode;
            set { lock (lockObj) { _keyCode = value; } }
        }
        /// <summary>
        /// Countdown for the calibration message. CALIBRATED_COLOR sets it to 30, and each
        /// CALIBRATION_COLOR event decrements it before the check. Counting from 30, the first 30
        /// events leave the label alone and the 31st, which reaches -1, replaces it.
        /// </summary>
        private int msgTime = 0;

        #endregion

        private ColorTheme _Theme = new ColorTheme();
        private object lockObj = new object();
        /// <summary>
        /// OnClosing cancels this token. The capture loop checks it at the top of each iteration,
        /// then disposes the camera and closes the window.
        /// </summary>
        private CancellationTokenSource _cts = new CancellationTokenSource();

        /// <summary>バッチコマンドによるキャプチャの有無</summary>
        private bool CaptureReply = false;

        /// <summary>
        /// One camera object shared by the capture loop, which runs on a thread-pool thread, and by
        /// UI handlers that read or clear its ResultState.
        /// </summary>
        private WebcamApp.Webcam webCamera = new WebcamApp.Webcam();

        /// <summary>コンストラクター</summary>
        public MainWindow()
        {
            InitializeComponent();

            // Camera setup and batch handling wait for Loaded, because the WndProc hook needs the
            // window handle.
            Loaded += MainWindow_Loaded;
            // Guidance messages from the camera are written straight into lblMessage by
            // WebCamera_Guidance.
            webCamera.Guidance += WebCamera_Guidance;

            Title = Properties.Resources.TITLE;    // ウィンドウタイトルを再設定する

            // SourceInitialized fires before the window is shown, so the saved position is applied
            // without a visible jump.
            SourceInitialized += (s, e) =>
            {
                Win32API.SetWindowPosition(Properties.Settings.Default.MainWindow, this, true, false);
            };

            // Menu item 6 of the system menu hosts the most-recently-used file list. Its entries
            // call MRUFile_Click with the path passed as the sender.
            Properties.Settings.Default.MRUManage.ClickEvent += MRUFile_Click;
            Properties.Settings.Default.MRUManage.SetMenu((SystemMenu.Items[6] as MenuItem).Items);
       }

        /// <summary>ウィンドウハンドルやメニューを作成する前に呼び出される</summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _Theme.Setup(this, false, true, false);
            // The hook routes system-menu messages, theme changes and WM_COPYDATA batch strings
            // through WndProc.
            HwndSource.FromHwnd(Handle).AddHook(WndProc);
            SetForceForegroundWindow(Handle);

            // The camera index is set before Init opens the device.
            WebcamApp.Webcam.CameraID = 0;
            // If Init fails, the window closes and returns early, so neither the capture loop nor
            // the startup batch command runs.
            if (false == webCamera.Init(Properties.Settings.Default.ColorTable))
            {
                MsgBox.Show(this, Properties.Resources.E_DEVICE, Properties.Resources.TITLE,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                Close();
                return;
            }
            // InvokeAsync only queues the start of the capture loop. The BatchCommand call below
            // therefore runs first and can set colours and names before the loop begins.
            Dispatcher.InvokeAsync(async () => { await StartCamera(_cts.Token); });
            BatchCommand(App.BatchArgs);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // ウィンドウの位置の保存
            Properties.Settings.Default.MainWindow = this.GetWindowPosition();
            // Settings are saved before the token is cancelled. The capture loop then stops on its
            // next iteration.
            Properties.Settings.Default.SaveSetting();
            _cts.Cancel();
            base.OnClosing(e);
        }

        /// <summary>タイトルバー移動</summary>
        private void Move_Click(object sender, RoutedEventArgs e)
        {
            // Sending SC_MOVE starts the system move mode, so the custom title-bar button can move
            // the window.
            SendMessage(Handle, WM_SYSCOMMAND, new IntPtr(SC_MOVE), IntPtr.Zero);
        }

        /// <summary>タイトルバー最小化</summary>
        private void Minimum_Click(object sender, RoutedEventArgs e)
        {
            SendMessage(Handle, WM_SYSCOMMAND, new IntPtr(SC_MINIMIZE), IntPtr.Zero);
        }

        /// <summary>ダイアログを開く</summary>
        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            // Modal; the call returns when the settings dialog closes.
            SettingDlg settingDlg = new SettingDlg() { Owner = this };
            settingDlg.ShowDialog();
        }

        /// <summary>ファイルを保存する</summary>
        private void FileSave_Click(object sender, RoutedEventArgs e)
        {
            // Errors here are only written to debug output. SaveFile shows its own message box for
            // save failures.
            try
            {
                var saveFileDialog = new SaveFileDialog()
                {
                    Filter = Properties.Resources.M_FileFilter,
                    Title = Properties.Resources.M_Save,
                };
                if (false == saveFileDialog.ShowDialog(this)) 
                    return;

                // FilterIndex is 1-based, and SaveFile uses it to choose what gets written.
                SaveFile(saveFileDialog.FileName, saveFileDialog.FilterIndex);
            }
            catch (Exception error)
            {
                System.Diagnostics.Debug.WriteLine(error.Message);
            }
        }

        /// <summary>ファイルを開く</summary>
        private void FileOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var openFileDialog = new OpenFileDialog()
                {
                    Filter = Properties.Resources.M_OpenFilter,
                    Title = Properties.Resources.M_Open
                };
                if (false == openFileDialog.ShowDialog(this))
                    return;

                // OpenFile reports load errors itself and returns false.
                OpenFile(openFileDialog.FileName);
            }
            catch (Exception error)
            {
                System.Diagnostics.Debug.WriteLine(error.Message);
            }
        }

        private void MRUFile_Click(object sender, RoutedEventArgs e)
        {
            // MRU entries pass the file path as the sender. Any other sender is ignored.
            if (sender is not string filePath) 
                return;

            OpenFile(filePath);
        }

        /// <summary>
        /// The About dialog receives this window's handle.
        /// </summary>
        private void Version_Click(object sender, RoutedEventArgs e)
        {
            (App.Current as App).AboutDlg(Handle);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Popup placement callback. It ignores the sizes and offset and puts the popup's top-left
        /// at the target's top-left, with vertical as the primary axis.
        /// </summary>
        public CustomPopupPlacement[] placePopup(Size popupSize, Size targetSize, Point offset)
        {
            var placement = new CustomPopupPlacement(new Point(0.0, 0.0), PopupPrimaryAxis.Vertical);
            return new CustomPopupPlacement[] { placement };
        }

        /// <summary>システムメニューを表示する</summary>
        private void ShowContextMenu()
        {
            if (null == SystemMenu) 
                return;

            SystemMenu.PlacementTarget = this;
            // Item 5 is always enabled when the menu opens.
            MenuItem menu = SystemMenu.Items[5] as MenuItem;
            menu.IsEnabled = true;

            menu = SystemMenu.Items[6] as MenuItem;
            // The MRU submenu is disabled when the list is empty, and is rebuilt from MRUManage
            // each time the menu opens.
            menu.IsEnabled = 0 < Properties.Settings.Default.MRUManage.Count;
            menu.Items.Clear();
            Properties.Settings.Default.MRUManage.Update(menu.Items);

            // Setting IsOpen shows the menu at PlacementTarget.
            SystemMenu.IsOpen = true;
        }

        private bool OpenFile(string path, bool mruUp = true)
        {
            try
            {
                // The extension is lowercased, so ".CUBE" also selects the cube-file reader. Every
                // other extension is read as a setting file.
                if(".cube" == System.IO.Path.GetExtension(path).ToLower())
                {
                    LoadCubeFile(path);
                }
                else
                {
                    LoadSettingFile(path);
                }
                // After either loader fills the colour tables, the cube tables and prominent
                // colours are rebuilt from them, and the result state is written out through
                // Config.
                Cube.UpdateTable();

                // プロミネントカラー測定
                ColorDetection.setProminentColor(Properties.Settings.Default.ColorTable);

                // 測定結果保存
                WebcamApp.Config.save_result_state(webCamera.ResultState);
                // Batch loads pass false, so a working file opened by another process stays out of
                // the MRU list.
                if (mruUp)
                {
                    Properties.Settings.Default.MRUManage.Update(path);
                }
                // Asks the capture loop to regenerate its colour table on its next pass.
                keyCode = KEY_RECOVER;   // 色表の再生成
                return true;
            }
            catch (Exception error)
            {
                MsgBox.Show(this, $"{Properties.Resources.E_FILELOAD}\n{error.Message}", Properties.Resources.TITLE,
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        /// <summary>
        /// Reads a setting file written by SaveSettingFile or in the older layout. The first Int32
        /// chooses between the two layouts. The loop counts come from the current ColorTable and
        /// ColorNames lengths, not from the file.
        /// </summary>
        private void LoadSettingFile(string path)
        {
            using (var file = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var bin = new System.IO.BinaryReader(file);

                if (bin.ReadInt32() < CaptureFile)
                {
                    webCamera.ResultState.OldDeserialize(bin);
                    ColorDetection.cube_color_palette.OldDeserialize(bin);

                    // 将来のために色と名前を分離する
                    for (int i = 0; i < Properties.Settings.Default.ColorTable.Length; i++)
                    {
                        // In the older layout each colour entry is wrapped in extra fields. Only
                        // the Int32 ARGB value is kept, and the skipped byte counts and reads must
                        // match that layout exactly for later entries to line up.
                        bin.ReadBytes(18);
                        bin.ReadString();
                        bin.ReadInt32();
                        bin.ReadString();
                        bin.ReadInt16();
                        int colorCode = bin.ReadInt32();
                        bin.ReadBytes(5);
                        Properties.Settings.Default.ColorTable[i] = System.Drawing.Color.FromArgb(colorCode);
                    }
                    for (int i = 0; i < Properties.Settings.Default.ColorNames.Length; i++)
                    {
                        // Older name entries are padded with 18 bytes before the string and 5
                        // bytes after it.
                        bin.ReadBytes(18);
                        string name = bin.ReadString();
                        bin.ReadBytes(5);
                        Properties.Settings.Default.ColorNames[i] = name;
                    }
                }
                else
                {
                    // The newer layout is read in the same order SaveSettingFile writes it: result
                    // state, palette, one ARGB Int32 per colour, then one string per name.
                    webCamera.ResultState.Deserialize(bin);
                    ColorDetection.cube_color_palette.Deserialize(bin);

                    // 将来のために色と名前を分離する
                    for (int i = 0; i < Properties.Settings.Default.ColorTable.Length; i++)
                    {
                        Properties.Settings.Default.ColorTable[i] = System.Drawing.Color.FromArgb(bin.ReadInt32());
                    }
                    for (int i = 0; i < Properties.Settings.Default.ColorNames.Length; i++)
                    {
                        Properties.Settings.Default.ColorNames[i] = bin.ReadString();
                    }
                }
            }
                    
            //  U,L,F/R,B,D →  U,L,F/D,R,B  そのままの順番で逆変換
            int[] org1 = [4, 3, 0, 1, 2, 5];
            // org1 is the inverse of the org permutation in LoadCubeFile. For example, FaceName[0]
            // takes ColorNames[4] and FaceName[2] takes ColorNames[0], so FaceName ends up in file
            // order here just as it does after a cube load.
            for (int i = 0; i < org1.Length; i++)
            {
                Cube.FaceName[i] = Properties.Settings.Default.ColorNames[org1[i]];
            }
        }

        /// <summary>
        /// Reads a .cube file into the colour table, the face names and a freshly built
        /// ResultState. data holds 8 non-centre sticker values for each of the 6 faces, face k
        /// starting at offset 8·k.
        /// </summary>
        private void LoadCubeFile(string path)
        {
            int[] data = new int[6 * 8];
            Color[] color = new Color[6];
            string[] name = new string[6];

            using (var file = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read))
            {
                var bin = new System.IO.BinaryReader(file);

                string moji = bin.ReadString();
                // Only these four header strings are accepted. Anything else throws, and OpenFile
                // shows the message.
                if ("AM0426" != moji && "AM0426_12" != moji && "AM0426_24" != moji
                    && "AM0426_36" != moji)
                {
                    throw new System.ApplicationException(Properties.Resources.E_CubeFile);
                }
                // An Int64 field that is read and discarded.
                bin.ReadInt64();
                int p = 0;
                for (int i = 0; i < 6; i++)
                {
                    for (int j = 0; j < 8; j++)
                    {
                        data[p++] = bin.ReadInt32();
                    }
                }
                // A count-prefixed list of Int32 values that is skipped. The count has to be
                // consumed so that the optional colour section lines up.
                int count = bin.ReadInt32();
                for (int i = 0; i < count; ++i)
                    bin.ReadInt32();

                // Ordinal comparison: this is true when moji sorts at or after "AM0426_12", which
                // covers the _12, _24 and _36 variants. A plain "AM0426" file holds no colours or
                // names, so the current ones are kept, in file order (the inverse of org below).
                if (0 >= string.Compare("AM0426_12", moji))
                {
                    // An Int32 ahead of the colour strings that is read and discarded.
                    bin.ReadInt32();
                    for (int i = 0; i < 6; i++)
                    {
                        color[i] = bin.ReadString().CheckValue(Colors.White);
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        name[i] = bin.ReadString();
                    }
                }
                else
                {
                    int[] org1 = [4, 3, 0, 1, 2, 5];
                    for (int i = 0; i < 6; i++)
                    {
                        // Only R, G and B are taken from the stored System.Drawing colour, so the
                        // resulting WPF colour is opaque.
                        var c = Properties.Settings.Default.ColorTable[org1[i]];
                        color[i] = Color.FromRgb(c.R, c.G, c.B);
                        name[i] = Properties.Settings.Default.ColorNames[org1[i]];
                    }
                }
            }

            // Settings slot i takes file entry org[i]. For example, ColorTable[0] gets color[2]
            // and ColorTable[3] gets color[1]. FaceName, by contrast, stays in file order.
            // Combined with org1 above, this maps an old-style file's current colours back onto
            // themselves: org1[org[i]] equals i for every i.
            int[] org = [2, 3, 4, 1, 0, 5];         // U,L,F,R,B,D →  U,L,F,D,R,B
            for (int i = 0; i < 6; i++)
            {
                Color c = color[org[i]];
                // FromArgb(r, g, b) produces a fully opaque colour.
                Properties.Settings.Default.ColorTable[i] = System.Drawing.Color.FromArgb(c.R, c.G, c.B);
                Properties.Settings.Default.ColorNames[i] = name[org[i]];
                Cube.FaceName[i] = name[i];
            }
                    
            // Previous scan results are cleared so that only the six faces rebuilt below remain.
            webCamera.ResultState.Data.Clear();

            (string, int)[] list = {("DOWN", 0), ("LEFT", 8), ("FRONT", 16),
                ("RIGHT", 24), ("BACK", 32), ("UP", 40)};
            // Maps each 3×3 buffer slot to an offset among the face's 8 stored stickers. Offsets 0
            // through 7 fill slots 0, 1, 2, 5, 8, 7, 6, 3 in that order. The -1 marks the centre
            // slot, which is not stored.
            int[] org2 = { 0, 1, 2, 7, -1, 3, 6, 5, 4 };
            Scalar[] buf = new Scalar[9];
            foreach (var x in list)
            {
                for (int i = 0; i < org2.Length; i++)
                {
                    int d = org2[i];
                    if (0 > d)
                    {
                        // The centre takes the palette colour of the face being built. For
                        // "FRONT", that is palette entry "FRONT".
                        buf[4] = ColorDetection.cube_color_palette.Get(x.Item1);
                        continue;
                    }

                    string col = string.Empty;
                    // Each stored value names a face in the same 0–5 order as list. A sticker with
                    // value 2 therefore takes the FRONT palette colour.
                    switch (data[x.Item2 + d])
                    {
                        case 0: col = "DOWN"; break;
                        case 1: col = "LEFT"; break;
                        case 2: col = "FRONT"; break;
                        case 3: col = "RIGHT"; break;
                        case 4: col = "BACK"; break;
                        case 5: col = "UP"; break;
                    }
                    buf[i] = ColorDetection.cube_color_palette.Get(col);
                }
                webCamera.ResultState.Set(x.Item1, buf);
            }
        }

        /// <summary>
        /// type is the save dialog's 1-based FilterIndex. Index 1 writes a setting file. Every
        /// other index first requires a valid scan and then writes a solution.
        /// </summary>
        private void SaveFile(string path, int type)
        {
            try
            {
                if (1 == type)
                {
                    SaveSettingFile(path);
                    Properties.Settings.Default.MRUManage.Update(path);
                }
                else
                {
                    // DataCheck(false) shows its own message and returns nonzero when the scan is
                    // incomplete, unclassified or already solved.
                    if (0 != DataCheck(false))
                        return;

                    // Filter index 4 maps to 1 (BHMethod), 5 and above to 2 (TwoPhaseMethod), and
                    // 2 or 3 to 0 (the layer method). For example, index 5 writes a two-phase
                    // solution to the chosen path.
                    DataAnalysis(4 == type ? 1 : (5 <= type ? 2 : 0), path);
                }
            }
            catch (Exception error)
            {
                MsgBox.Show(this, $"{Properties.Resources.E_FILESAVE}\n{error.Message}",
                    Properties.Resources.TITLE, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. The write order must match the newer branch
        /// of LoadSettingFile, and the header value sends later loads to that branch.
        /// </summary>
        private void SaveSettingFile(string path)
        {
            using (var file = new System.IO.FileStream(path, FileMode.Create))
            {
                var bin = new System.IO.BinaryWriter(file);

                bin.Write(CaptureFile);
                webCamera.ResultState.Serialize(bin);
                ColorDetection.cube_color_palette.Serialize(bin);

                // 将来のために色と名前を分離する
                foreach (var c in Properties.Settings.Default.ColorTable)
                {
                    // Stored as a single ARGB Int32 per colour, which LoadSettingFile turns back
                    // with Color.FromArgb.
                    bin.Write(c.ToArgb());
                }
                foreach (var n in Properties.Settings.Default.ColorNames)
                {
                    bin.Write(n);
                }
            }
        }

        /// <summary>ウインドウにキーが押された時の処理</summary>
        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // With Alt held, WPF reports the pressed key in SystemKey, not in Key. Alt+Space opens
            // the custom system menu and skips the base handler.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.Space)
            {
                ShowContextMenu();
                e.Handled = true;
                return;
            }

            switch (e.Key)
            {
                case Key.S:                 // 結果測定
                    // Keyboard shortcuts call the same handlers as the buttons, with null event
                    // arguments. Each handler only sets keyCode or shows a message.
                    btnConstent_Click(this, null);
                    e.Handled = true;
                    break;

                case Key.E:                 // 状態チェック
                    btnCheck_Click(this, null);
                    e.Handled = true;
                    break;

                case Key.R:                 // 測定結果Load
                    btnLoad_Click(this, null);
                    e.Handled = true;
                    break;

                case Key.C:                 // キャリブレーション
                    btnCalibration_Click(this, null);
                    e.Handled = true;
                    break;

                case Key.X:
                    // 結果測定中断
                    webCamera.ResultState.Data.Clear();
                    e.Handled = true;
                    break;

                case Key.Enter:             // センター色を測定/次へ
                    // Enter and Backspace only post command codes. The capture loop acts on them
                    // during its next Capture call.
                    keyCode = KEY_OMIT;
                    e.Handled = true;
                    break;

                case Key.Back:              // センター色を測定/戻る
                    keyCode = KEY_BACK;
                    e.Handled = true;
                    break;

                case Key.Escape:            // 質問に ESCキャンセルする
                    // Escape is not marked handled, so it also reaches the base handler.
                    PredictSide.Cancel();
                    break;
            }
            base.OnKeyDown(e);
        }

        public void DelFace(string name)
        {
            // Public entry point that passes a face name on to the camera's delete_face.
            webCamera.delete_face(name);
        }

        public void SetFace()
        {
            // Posts the face command to the capture loop, which acts on it during its next pass.
            keyCode = KEY_FACE;
        }

        #region  ウィンドウプロシジャの実装

        /// <summary>
        /// Every message passes through the system-menu helper and the theme check. WM_COPYDATA
        /// carries batch command strings from another window. The return value is always zero, and
        /// the handled flag controls whether WPF processes the message further.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            Win32API.SystemMenu(this.ShowContextMenu, msg, wParam, ref handled);

            if (_Theme.CheckTheme(this, msg, lParam))
                handled = true;

            if (WM_COPYDATA == msg)
            {
                handled = true;
                string cmdArgs = ReceiveString(lParam);        // バッチ処理
                BatchCommand(cmdArgs);
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Handles command strings from startup arguments or WM_COPYDATA. Null or empty strings are
        /// ignored. A string starting with "Close:" asks whether to quit, and any other string not
        /// starting with "/hd:" is shown as a warning.
        /// </summary>
        private void BatchCommand(string? args)
        {
            if (string.IsNullOrEmpty(args))
                return;

            if (args.StartsWith("Close:"))                   // 終了通知
            {
                if (MessageBoxResult.Yes == MsgBox.Show(this,
                    $"{Properties.Resources.M_SCANEND} {Properties.Resources.M_QUIT}",
                    Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Information))
                {
                    Close();
                }
                // Batch reporting is turned off whether or not the user chose to quit.
                CaptureReply = false;
                return;
            }
            if (!args.StartsWith("/hd:"))
            {
                MsgBox.Show(this, args, Properties.Resources.TITLE, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // バッチ処理
            string hd = string.Empty;
            string color = string.Empty;
            string name = string.Empty;
            string file = string.Empty;
            // Tokens are split on single spaces, and a later token with the same prefix overwrites
            // an earlier one. For example, "/hd:1234 /cr:a,b, /fl:x.cube" gives hd "1234", color
            // "a,b" and file "x.cube".
            foreach (var token in args.Split(' '))
            {
                if (token.StartsWith("/hd:"))
                    hd = token.Substring(4);
                if (token.StartsWith("/cr:"))
                    color = token.Substring(4).TrimEnd(',');
                if (token.StartsWith("/nm:"))
                    name = token.Substring(4).TrimEnd(',');
                if (token.StartsWith("/fl:"))
                    file = token.Substring(4);
            }
            // A non-numeric /hd value leaves the previous owner handle in place.
            if (int.TryParse(hd, out int res))
            {
                App.OwnerHandle = new IntPtr(res);
            }
            // The file path is resolved against App.WorkPath and loaded without an MRU update.
            // Only a successful load is followed by the two-phase solution written to
            // Solving.html.
            if (!string.IsNullOrEmpty(file))
            {
                string save = Path.Combine(App.WorkPath, file);
                if (File.Exists(save) && OpenFile(save, false))
                {
                    webCamera.set_result_notation();
                    TwoPhaseMethod(Path.Combine(App.WorkPath, "Solving.html"));
                }
                // Reporting is turned off, so a later scan is solved locally and not sent to the
                // owner.
                CaptureReply = false;
                return;
            }
            // Reporting is turned on, so a completed scan sends "End:" to the owner. The colours
            // and names come from the /cr and /nm tokens, and the cube tables are rebuilt from
            // them.
            CaptureReply = true;
            Properties.Settings.Default.SetColors(color);
            Properties.Settings.Default.SetCNames(name);
            Cube.UpdateTable();
            ColorDetection.setProminentColor(Properties.Settings.Default.ColorTable);   // プロミネントカラー測定
        }

        /// <summary>
        /// Can be called from any thread. Dispatcher.Invoke blocks until the label has been updated
        /// on the UI thread.
        /// </summary>
        public void PredictGuide(string msg)
        {
            Dispatcher.Invoke(() =>
            {
                lblMessage.Content = msg;
            });
        }

        private void WebCamera_Guidance(object? sender, (GUIDANCE code, string msg) arg)
        {
            // Camera guidance is suppressed while PredictSide uses the guide, so messages set
            // through PredictGuide stay visible.
            if (PredictSide.UsedGuide == true)
                return;

            switch (arg.code)
            {
                case GUIDANCE.SCANNED_SIDE:
                    lblMessage.Content = $"{arg.msg} {Properties.Resources.G_SCANNED_SIDE}";
                    break;
                case GUIDANCE.CALIBRATED_END:
                    lblMessage.Content = Properties.Resources.G_CALIBRATED_END;
                    break;
                case GUIDANCE.CALIBRATED_COLOR:
                    lblMessage.Content = arg.msg.Replace(Properties.Resources.G_CHANGE1, Properties.Resources.G_CHANGE2);
                    msgTime = 30;
                    break;
                case GUIDANCE.CALIBRATION_COLOR:
                    if (--msgTime < 0)
                        lblMessage.Content = arg.msg;
                    break;
            }
        }

        /// <summary>
        /// Capture loop run on a thread-pool thread until the token is cancelled or DataCheck
        /// returns E_CANCEL_END. Capture returning 0 means a result is ready to check. Returning 1
        /// means the key was consumed without a result. Any other value just repeats the loop.
        /// </summary>
        private async Task StartCamera(CancellationToken token)
        {
            await Task.Run(() =>
            {
                while (true)
                {
                    if (token.IsCancellationRequested)
                        break;

                    // The key is snapshotted so that the later clear can tell whether a new
                    // command arrived during Capture.
                    int key = keyCode;
                    int ret = webCamera.Capture(ImageData, key);
                    
                    if (0 == ret)
                    {
                        // Only the key handled is cleared; one pressed during Capture stays.
                        lock (lockObj) { if (_keyCode == key) _keyCode = 0; }

                        // DataCheck shows message boxes, so it runs synchronously on the UI thread
                        // while the loop waits.
                        ret = Application.Current.Dispatcher.Invoke(() =>
                        {
                            return DataCheck(true);
                        });

                        // E_CANCEL_END is the user's choice to quit in one of DataCheck's Yes/No
                        // prompts. Breaking disposes the camera and closes the window.
                        if (E_CANCEL_END == ret)
                            break;

                        if (0 == ret)
                        {
                            // 結果測定完了
                            if (CaptureReply && IntPtr.Zero != App.OwnerHandle &&
                                IsWindow(App.OwnerHandle))
                            {
                                App.SendData("End:");       // 文字列を送信する
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    DataAnalysis();
                                });
                            }
                        }
                    }
                    else if (1 == ret)
                    {
                        lock (lockObj) { if (_keyCode == key) _keyCode = 0; }
                    }
                }
                // Disposal runs on the worker thread after the loop, before the window is asked to
                // close.
                webCamera.Dispose();
            });

            // 終了処理
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Reached both when the user quits and after OnClosing cancels the token.
                Close();
            }));
        }

        /// <summary>データのチェック</summary>
        private int DataCheck(bool cancel)
        {
            int result = E_RETRY_END;
            if (webCamera.ResultState.Data.Count == 0)
            {
                if (cancel)
                {
                    if (MessageBoxResult.Yes == MsgBox.Show(this, Properties.Resources.M_QUIT, Properties.Resources.TITLE,
                        MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No))
                        return E_CANCEL_END;
                }
                else
                {
                    MsgBox.Show(this, Properties.Resources.E_EMPTYDATA, Properties.Resources.TITLE,
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                // An empty scan returns E_RETRY_END.
                return result;
            }

            string msg = Properties.Resources.E_SCAN;       // 測定中
            int count = webCamera.ResultState.Data.Count;
            // Fewer or more than six faces gives E_INCORRECTLY_SCANNED. Even when the user accepts
            // a prediction, the result stays nonzero.
            if (6 != count)
            {
                msg = Properties.Resources.E_SCANNED;
                result = E_INCORRECTLY_SCANNED;
                if (webCamera.check_Predictface())
                {
                    if (MessageBoxResult.Yes == MsgBox.Show(this, Properties.Resources.M_Face2,
                        Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                    {
                        MsgBox.PopupTip(this, Properties.Resources.T_Face2, PlacementMode.Center, 2000);
                        PuzzleSolving puzzle = new PuzzleSolving();
                        msg = puzzle.Predict(this, WebcamApp.Config.scandata_file);
                        // Clearing cancel makes the prediction's message appear as a plain box,
                        // and only when it is non-empty, in place of a quit prompt.
                        cancel = false;
                    }
                }
            }
            else if (!webCamera.scanned_successfully())
            {
                msg = Properties.Resources.E_COLORS;        // 分類失敗
                result = E_COLORS_NO_MATCH;
            }
            else
            {
                // An already-solved cube returns E_RETRY_END after its message, so no solver runs.
                if (webCamera.state_already_solved())
                {
                    if (cancel)
                    {
                        if (MessageBoxResult.Yes == MsgBox.Show(this,
                            $"{Properties.Resources.W_COMPLETION} {Properties.Resources.M_QUIT}",
                            Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Information, MessageBoxResult.No))
                            return E_CANCEL_END;
                    }
                    else
                    {
                        MsgBox.Show(this, Properties.Resources.W_COMPLETION, Properties.Resources.TITLE,
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    return result;
                }
                // If set_result_notation fails, result stays E_RETRY_END and the E_SCAN message is
                // shown.
                if (webCamera.set_result_notation())
                {
                    result = 0;
                }
            }
            if (result != 0)
            {
                if (cancel)
                {
                    if (MessageBoxResult.Yes == MsgBox.Show(this, $"{msg} {Properties.Resources.M_QUIT}",
                        Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No))
                        return E_CANCEL_END;
                }
                else if (!string.IsNullOrEmpty(msg))
                {
                    MsgBox.Show(this, msg, Properties.Resources.TITLE,
                         MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            return result;
        }

        /// <summary>
        /// Checks the scan file with CubeSolver. An empty message means the cube is valid. The
        /// SolutiaCubului text is then written to the given file, or, once the user agrees, to
        /// Solving.txt under App.WorkPath, and the file is opened with Process.Start.
        /// </summary>
        private void BHMethod(string file)
        {
            CubeSolver.CubeSolver solver = new CubeSolver.CubeSolver();
            string msg = solver.CubeCheck(WebcamApp.Config.scandata_file);
            if (string.IsNullOrEmpty(msg))
            {
                if (string.IsNullOrEmpty(file))
                {
                    if (MessageBoxResult.No == MsgBox.Show(this, Properties.Resources.M_TEXTOUT,
                        Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Information))
                        return;

                    file = Path.Combine(App.WorkPath, "Solving.txt");
                }

                try
                {
                    using (StreamWriter sw = new StreamWriter(file))
                    {
                        sw.WriteLine(solver.SolutiaCubului);
                    }
                    System.Diagnostics.Process.Start(file);
                }
                catch (Exception error)
                {
                    MsgBox.Show(this, error.Message, Properties.Resources.TITLE,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MsgBox.Show(this, msg, Properties.Resources.TITLE,
                    MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>Two-Phase-Algorithm</summary>
        private void TwoPhaseMethod(string file)
        {
            MsgBox.PopupTip(this, Properties.Resources.M_Calculate, PlacementMode.Center, 4000);
            Dispatcher.InvokeAsync(async () =>
            {
                await Task.Run(() =>
                {
                    CaptureConvert solve = new CaptureConvert();
                    string msg = solve.CubicSolver(WebcamApp.Config.scandata_file);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (string.IsNullOrEmpty(msg))
                        {
                            // The text holds the solving sequence followed by its inverse from
                            // BeforeCompletion.
                            string text = $"{Properties.Resources.M_Solution}\n\n" +
                                $"{solve.SolverCode}\n\n{BeforeCompletion(solve.SolverCode)}\n";
                            if (string.IsNullOrEmpty(file))
                            {
                                Clipboard.SetText(text);
                                if (MessageBoxResult.Yes != MsgBox.Show(this, Properties.Resources.M_TEXTOUT,
                                   Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Question))
                                    return;

                                // Shift is read when the user answers the prompt. Holding it
                                // selects Solving.txt over Solving.html.
                                bool isTXT = (ModifierKeys.Shift == Keyboard.Modifiers);
                                file = Path.Combine(App.WorkPath, isTXT ? "Solving.txt" : "Solving.html");
                            }

                            try
                            {
                                // The extension decides the format: ".txt" gets the plain text,
                                // and anything else goes through SaveHtml.
                                if (".txt" == Path.GetExtension(file).ToLower())
                                {
                                    using (StreamWriter sw = new StreamWriter(file))
                                    {
                                        sw.WriteLine(text);
                                    }
                                }
                                else
                                {
                                    // The HTML path additionally rechecks the scan file
                                    // through PuzzleSolving. That check's message overwrites msg
                                    // but is not shown.
                                    string save = WebcamApp.Config.scandata_file;
                                    PuzzleSolving puzzle = new PuzzleSolving();
                                    msg = puzzle.CubeCheck(save);
                                    solve.SaveHtml(file, puzzle);
                                }
                                System.Diagnostics.Process.Start(file);
                            }
                            catch (Exception error)
                            {
                                MsgBox.Show(this, error.Message, Properties.Resources.TITLE,
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                        }
                        else
                        {
                            MsgBox.Show(this, msg, Properties.Resources.TITLE,
                                MessageBoxButton.OK, MessageBoxImage.Information);
                        }
                    }));
                });
            });
        }

        /// <summary>Layer method</summary>
        private void PuzzleSolving(string file)
        {
            PuzzleSolving solve = new PuzzleSolving();
            string msg = solve.CubeCheck(WebcamApp.Config.scandata_file);
            if (string.IsNullOrEmpty(msg))
            {
                if (string.IsNullOrEmpty(file))
                {
                    if (MessageBoxResult.No == MsgBox.Show(this, Properties.Resources.M_TEXTOUT,
                        Properties.Resources.TITLE, MessageBoxButton.YesNo, MessageBoxImage.Information))
                        return;

                    bool isTXT = (ModifierKeys.Shift == Keyboard.Modifiers);
                    file = Path.Combine(App.WorkPath, isTXT ? "Solving.txt" : "Solving.html");
                }

                try
                {
                    if (".txt" == Path.GetExtension(file).ToLower())
                    {
                        solve.SaveText(file);
                    }
                    else
                    {
                        solve.SaveHtml(file);
                    }
                    System.Diagnostics.Process.Start(file);
                }
                catch (Exception error)
                {
                    MsgBox.Show(this, error.Message, Properties.Resources.TITLE,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            else
            {
                MsgBox.Show(this, msg, Properties.Resources.TITLE,
                       MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>DataSave</summary>
        private void DataAnalysis(int type = -1, string file = "")
        {
            if(type < 0)
            {
                type = (ModifierKeys.Control == Keyboard.Modifiers) ? 1 :
                    (ModifierKeys.Shift == Keyboard.Modifiers) ?  2 : 0;
            }

            if (1 == type)
            {
                BHMethod(file);
            }
            else if (2 == type)
            {
                TwoPhaseMethod(file);
            }
            else
            {
                PuzzleSolving(file);
            }
        }

        /// <summary>
        /// Builds the inverse of a space-separated move sequence by reversing the tokens and
        /// inverting each one. "." stays as is, a single letter gains a prime, a primed move keeps
        /// only its first character, and other tokens are unchanged. For example, "R U' F2" becomes
        /// "F2 U R'".
        /// </summary>
        private string BeforeCompletion(string solver)
        {
            StringBuilder sb = new StringBuilder();
            string[] buf = solver.Split(' ');
            Array.Reverse(buf);

            foreach (var n in buf)
            {
                if ("." == n)
                {
                    sb.Append(". ");
                }
                else if (1 == n.Length)
                {
                    sb.Append($"{n}' ");
                }
                else if (n.EndsWith("'"))
                {
                    sb.Append($"{n.Substring(0, 1)} ");
                }
                else
                {
                    sb.Append($"{n} ");
                }
            }
            return sb.ToString().Trim();
        }

        #endregion

        private void btnConstent_Click(object sender, RoutedEventArgs e)
        {
            // Button handlers only post command codes, and the capture loop performs the work on
            // its next Capture call.
            keyCode = KEY_SAVE;
        }

        private void btnCheck_Click(object sender, RoutedEventArgs e)
        {
            keyCode = KEY_END;
        }

        private void btnLoad_Click(object sender, RoutedEventArgs e)
        {
            // Regeneration is only requested when Config reports saved result state. Otherwise the
            // user is told that no result data exists.
            if (WebcamApp.Config.isResultState)
            {
                keyCode = KEY_RECOVER;   // 色表の再生成
            }
            else
            {
                MsgBox.Show(this, Properties.Resources.E_RESULTDATA, Properties.Resources.TITLE,
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private void btnCalibration_Click(object sender, RoutedEventArgs e)
        {
            // Posts the calibration command to the capture loop.
            keyCode = KEY_CALIBRATE;
        }
    }
}
