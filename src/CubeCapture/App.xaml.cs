/*
 * Starts the WPF application and turns captured cube data into a solution and an HTML report.
 * OnStartup sets DPI awareness and an OpenCV environment variable, resolves the work path, and
 * parses command-line options into culture, colors, names, owner handle and file. It then runs the
 * single-instance check and, if that passes, applies the settings and shows MainWindow. SendData
 * forwards text to the owner window, and OnExit releases what startup acquired.
 * CaptureConvert.CubicSolver reads a capture file's result_data into a 55-slot face array and
 * stores the solver's move string in SolverCode. SaveHtml depends on that stored SolverCode,
 * parsing it through Command to write the report.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using ControlLibrary;
using System.Reflection;
using System.Text;
using OpenCvSharp;

namespace CubeCapture
{
	/// <summary>
	/// App.xaml の相互作用ロジック
	/// </summary>
	public partial class App : Application
  {
    /// <summary>
    /// isDocument checks file names against these two extensions after lower-casing them.
    /// </summary>
    public const string FileExt = ".cube";
    public const string CaptureExt = ".capture";
    /// <summary>
    /// OnStartup uses this instance for the single-instance check, and OnExit closes it.
    /// </summary>
    static CurrentApp _currentApp = new CurrentApp();
    /// <summary>
    /// Stays IntPtr.Zero unless the /hd: value parses as an int, and SendData refuses to send while
    /// it is Zero.
    /// </summary>
    public static IntPtr OwnerHandle { get; set; } = IntPtr.Zero;
    public static string BatchArgs { get; private set; } = string.Empty;
    public static string WorkPath { get; private set; } = string.Empty;
    public static bool StoreApp { get; private set; } = false;
    public static VersionInfo VerInfo { get; private set; } = new VersionInfo(Assembly.GetExecutingAssembly());
    // ドキュメントファイルか
    public static bool isDocument(string file)
    {
      // Lower-casing lets "Solve.CUBE" match FileExt.
      var ext = System.IO.Path.GetExtension(file).ToLower();
      return FileExt == ext || CaptureExt == ext;
    }
    const string MxKey = "MelvoLia_CubeCapture";
    const string ArgsURL = "cubecapture-args:";
    // 起動時
    protected override void OnStartup(StartupEventArgs e)
    {
      Win32API.SetProcessDpiAwarenessContext(Win32API.DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2);
      base.OnStartup(e);
      Environment.SetEnvironmentVariable("OPENCV_VIDEOIO_MSMF_ENABLE_HW_TRANSFORMS", "0");
      // Element 0 of the command line is the executable path; the out localPath feeds WorkPath
      // below.
      StoreApp = Libs.GetStoreLocal(Environment.GetCommandLineArgs()[0],
                         "21568A.JalveZo.CubeCapture", out var localPath);
      WorkPath = AssemblyData.GetFilePath(Assembly.GetExecutingAssembly(), localPath);
      ColorTheme.DllHook(false, true);
      string cultureinfo = string.Empty;
      var colors = string.Empty;
      var names = string.Empty;
      var owner = string.Empty;
      var file = string.Empty;
      foreach (var arg in Libs.ArgumentSplit(e.Args, ArgsURL, out var url))
      {
        // Both the option and its value are lower-cased, so "-CR:1,2" becomes "/cr:1,2"; options
        // are tested independently and a repeated option overwrites the earlier one.
        var opt = arg.Replace("-", "/").ToLower();
        if ("/ja" == opt)
        {
          cultureinfo = "ja-JP";
        }
        if ("/en" == opt)
        {
          cultureinfo = "en-US";
        }
        if (opt.StartsWith("/cr:"))
        {
          // Trailing commas are dropped, e.g. "/cr:1,2,3," yields "1,2,3".
          colors = opt.Substring(4).TrimEnd(',');
        }
        if (opt.StartsWith("/nm:"))
        {
          names = opt.Substring(4).TrimEnd(',');
        }
        if (opt.StartsWith("/hd:"))
        {
          owner = opt.Substring(4);
        }
        if (opt.StartsWith("/fl:"))
        {
          file = opt.Substring(4);
        }
      }
      // An empty or non-numeric owner leaves OwnerHandle at Zero and BatchArgs empty; "/hd:1234"
      // gives "/hd:1234 /cr:… /nm:… /fl:…".
      if (int.TryParse(owner, out var hd))
      {
        OwnerHandle = new IntPtr(hd);
        BatchArgs = $"/hd:{owner} /cr:{colors} /nm:{names} /fl:{file}";
      }
      //カレントアプリ
      if ( !_currentApp.CheckCurrent(MxKey, BatchArgs, true) )
      {
        Current.Shutdown();
        return;
      }
      //引数設定
      CubeCapture.Properties.Resources.Culture =
        Lang.SetCultureInfo(cultureinfo);
      // Settings are loaded first so the command-line colors and names are applied on top of them.
      CubeCapture.Properties.Settings.Default.LoadSetting();
      CubeCapture.Properties.Settings.Default.SetColors(colors);
      CubeCapture.Properties.Settings.Default.SetCNames(names);
      var win = new MainWindow();
      win.Show();
    }
    /// <summary>
    /// CubeSolverへのデータ転送
    /// </summary>
    public static bool SendData(string data)
    {
      if (IntPtr.Zero == OwnerHandle)
      {
        return false;
      }
      // This process's main window handle is sent as the sender alongside the data.
      var handle = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
      return Win32API.SendCopyData(OwnerHandle,handle,data);
    }

    // 終了時
    protected override void OnExit(ExitEventArgs e)
    {
      // Releases the single-instance object and the theme hook set up in OnStartup.
      _currentApp.Close();
      ColorTheme.DllFree();
      base.OnExit(e);
    }
    public void AboutDlg(IntPtr hwnd)
    {
      var url = StoreApp
                ? @"https://cubecapture.example/article/CubeCapture.html"
                : @"https://www.vector.co.jp/soft/winnt/amuse/se525955.html";
      VerInfo.Title = $"{CubeCapture.Properties.Resources.TITLE} Version {VerInfo.VersionStr}";
      VerInfo.VectorUrl = url;
      VerInfo.Copyright = @"Copyright 2023-2026.";
      VerInfo.IconImage = new BitmapImage(
        new Uri("pack://application:,,,/Resources/CubeCapture.ico"));
      new AboutDialog(VerInfo).Show3(hwnd, null);
    }
  }
  /// <summary>
  /// 撮影データ解析
  /// </summary>
  public class CaptureConvert
  {
    /// <summary>
    /// 解析
    /// </summary>
    public string CubicSolver(string filepath)
    {
      // 6 faces × 9 stickers + 1 = 55 slots; index 0 is never filled and faces occupy 1–54.
      var carray = new string[6 * 9 + 1];
      var tables = new Dictionary<string, string[]>();
      try
      {
        using (var buf = new StreamReader(filepath, Encoding.UTF8))
        {
          var data = Codeplex.Data.DynamicJson.Parse(buf.ReadToEnd());
          var resultData = data["result_data"];
          // Each GridTable name is looked up in result_data and up to nine items are copied; a
          // missing key or more than nine items throws and is reported through the catch below.
          foreach (var ar in WebcamApp.Webcam.GridTable)
          {
            var line = resultData[ar.name];
            var array = new string[9];
            var cnt = 0;
            foreach (var item in line)
            {
              array[cnt] = item;
              cnt++;
            }
            tables[ar.name] = array;
          }
        }
        // Only the first six GridTable entries are used. Each name must be one of the six cases so
        // that offset points at its block.
        for (int i = 0; i < 6; i++)
        {
          var ca = WebcamApp.Webcam.GridTable[i];
          var ary = tables[ca.name];
          var offset = 0;
          // Each face gets a block of nine, e.g. RIGHT fills 10–18 and UP fills 46–54.
          switch(ca.name)
          {
            case "FRONT": offset = 1; break;
            case "RIGHT": offset = 10; break;
            case "BACK":  offset = 19; break;
            case "LEFT":  offset = 28; break;
            case "DOWN":  offset = 37; break;
            case "UP":    offset = 46; break;
          }
          for (int j = 0; j < 9; j++)
          {
            carray[offset + j] = ary[j];
          }
        }
        var solver = new CubicSolver.CubicSolver(App.WorkPath);
        var solution = solver.Solver(carray);
        // Without a solution SolverCode keeps its previous value and a message is returned.
        if (string.IsNullOrEmpty(solution))
        {
          return "Solution not found.";
        }
        SolverCode = solution;
        // An empty return means success; any other string is an error message for the caller.
        return string.Empty;
      }
      catch (Exception ex)
      {
        // Exceptions from reading, parsing or solving are returned as their message text.
        return ex.Message;
      }
    }
    // CubeSolverコード
    public string SolverCode { get; private set; }
    // アルゴリズムに変換
    public static List<(char code, int angle)> Command(string cmd)
    {
      // A face letter is held in back until the next character decides its angle. For "R U' F2":
      // the space adds (R,90), the apostrophe adds (U,-90), and the '2' adds (F,180).
      var algs = new List<(char code, int angle)>();
      char back = '\0';
      void BatchAdd(char code, int angle)
      {
        // Nothing is added when no face is pending, so spaces after a modifier produce no move.
        if( '\0' == back)
        {
          return;
        }
        algs.Add((code, angle));
      }
      foreach (var chr in cmd)
      {
        switch (chr)
        {
          case 'F':
          case 'B':
          case 'L':
          case 'R':
          case 'U':
          case 'D':
             BatchAdd(back, 90);
             back = chr;
             break;
          case '\'':
          case '2':
             BatchAdd(back, '2' == chr ? 180 : -90);
             back = '\0';
             break;
          default:
             BatchAdd(back, 90);
             back = '\0';
             break;
        }
      }
      // Flushes a face letter left pending at the end of the string, e.g. the final 'D' in "RD".
      BatchAdd(back, 90);
      return algs;
    }
    // 解析データ保存
    public void SaveHtml(string path, PuzzleSolving solv)
    {
      // Uses the SolverCode stored by a successful CubicSolver call.
      var alg = Command(SolverCode);
      var cube = solv.Clone;
      using (var dst = new StreamWriter(path))
      {
        var html = new StringBuilder();
        html.Append("<html><head>" +
          "<meta charset=\"utf-8\"/></head>" +
          "<style type=\"text/css\">" +
          "h1{ color: #00a2e8; font-size: 200%; margin-top: 1em;}" +
          "h2{ color: #008b8b; font-size: 150%; margin-top: 1em;}" +
          "h3{ color: #0000ff; font-size: 140%;}");
        var cnt = 1;
        // Defines one p{n} and one s{n} style for each ColorTable entry, numbered from 1, which
        // the move markup below refers to.
        foreach (var col in Properties.Settings.Default.ColorTable)
        {
          html.Append($"p{cnt} {{ font-size: 50px; color: {System.Drawing.ColorTranslator.ToHtml(col)}; " +
                      $"line-height:44px; letter-spacing: -0.125em;\n}}");
          html.Append($"s{cnt} {{ font-size: 30px; color: {System.Drawing.ColorTranslator.ToHtml(col)}; \n}}");
          cnt++;
        }
        html.Append("</style>\n");
        html.Append(" <body>");
        html.Append($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}");
        html.Append($"<h1>{Properties.Resources.M_State}</h1>");
        // Lays out the net in three rows: face 5 on top, faces 1–4 across the middle, and face 0
        // at the bottom.
        html.Append("<table border=\"0\" width=\"520px\" bgcolor=\"#838383\"><tr><td/>");
        PuzzleSolving.CubeImage(html, 5, cube);
        html.Append("<td/><td/></tr><tr>");
        PuzzleSolving.CubeImage(html, 1, cube);
        PuzzleSolving.CubeImage(html, 2, cube);
        PuzzleSolving.CubeImage(html, 3, cube);
        PuzzleSolving.CubeImage(html, 4, cube);
        html.Append("</tr><tr><td/>");
        PuzzleSolving.CubeImage(html, 0, cube);
        html.Append("<td/><td/></tr></table>");
        html.Append($"<h1>{Properties.Resources.M_Info}</h1>");
        html.Append($"<h2>{Properties.Resources.M_Title}</h2>");
        html.Append("<table border=\"1\" bgcolor=\"#d3d3d3\"><tr><td><ol>");
        html.Append("<li>");
        var tcnt = 0;
        cnt = 0;
        foreach (var move in alg)
        {
          // No separator goes before a line's first move, " ⇒ " after every third move and a space
          // otherwise; cnt restarts each line.
          var rep = cnt is 0 ? string.Empty : 0 == cnt % 3 ? " ⇒ " : " ";
          // Maps the move letter to a face name and then to the color number used by the s{no}
          // style; any letter other than F, B, L, R or U falls to FaceName[0].
          int no = PuzzleSolving.NameToColorNo('F' == move.code ? Cube.FaceName[2] :
                   'B' == move.code ? Cube.FaceName[4] :
                   'L' == move.code ? Cube.FaceName[1] :
                   'R' == move.code ? Cube.FaceName[3] :
                   'U' == move.code ? Cube.FaceName[5] :
                                      Cube.FaceName[0]);
          // Only -90 and 90 get signed labels; any other angle is shown as "180".
          var ang = -90 == move.angle ? "-90" : 90 == move.angle ? "+90" : "180";
          html.Append($"{rep}<s{no}>■</s{no}>{ang}");
          cnt++;
          tcnt++;
          // Starts a new list item after ten moves, but not after the last move, so no empty item
          // is left at the end.
          if( 10 <= cnt && tcnt < alg.Count)
          {
            cnt = 0;
            html.Append("</li>");
            html.Append("<li>");
          }
        }
        html.Append("</li>");
        html.Append("</ol></td></tr></table>");
        html.Append($"<h3>{SolverCode}</h3>");
        html.Append($"<h2>{Properties.Resources.M_Total} {alg.Count}</h2></body></html>");
        dst.WriteLine(html.ToString());
      }
    }
  }
}
