/*
 * Reads captured sticker letters from a JSON result and turns them into the 48-element color array
 * that Cube works with. The array is then either checked by CubeCheck or handed to a background
 * face prediction. Predict reports through a Progress callback that updates the main window and,
 * at the end, either applies the single answer or lets the user pick one. SaveHtml and SaveText
 * take a cube from Clone and repeatedly request and apply the next solution step until it reports
 * solved, writing the start state and every step. StepCtrl turns one relative move sequence into
 * four concrete sequences, depending on the up color.
 */
using Codeplex.Data;
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using WebcamApp;

namespace CubeCapture
{
    /// <summary>
    /// U面を基準に回転
    /// 左下「D」で0123、右上「U」で4567
    /// 12中央上
    /// 34中央横
    /// 05中央下
    /// 67中央横
    /// のステップ
    /// </summary>
    public class StepCtrl
    {
        public int UpFaceColor { get; private set; }
        public int[][] StepsArray { get; private set; }
        /// <summary>
        /// Returns the precomputed sequence for orientation index 0 to 3; any other index throws.
        /// </summary>
        public int[] Steps(int index)
        {
            return StepsArray[index];
        }

        public StepCtrl(int upFaceColor, params int[] relativeSteps)
        {
            UpFaceColor = upFaceColor;
            // An up color of 0 selects RelativeToColor rows 0 to 3; any other value selects rows 4
            // to 7.
            int rtc = UpFaceColor == 0 ? 0 : 4;     // 方向 ( D[0] の時 0 ,U[5] の時 4 )
            StepsArray = new int[4][];
            for (int i = 0; i < 4; i++)
            {
                int[] relative = Cube.RelativeToColor[rtc + i]; // 方向
                StepsArray[i] = new int[relativeSteps.Length];
                for (int j = 0; j < relativeSteps.Length; j++)
                {
                    // Each code packs a face number (c / 3) and a rotation kind (c % 3); the face
                    // is remapped through the orientation table and re-packed, e.g. c = 7 is face
                    // 2, kind 1, and if relative[2] is 3 the stored code is 10.
                    int c = relativeSteps[j];
                    // c / 3 : 面 No ( F[0] ~ L[3] 上下面は U[4],D[5] )
                    StepsArray[i][j] = 3 * relative[c / 3] + c % 3;
                }
            }
        }
    }

    /// <summary>
    /// パズルを解く処理
    /// </summary>
    public class PuzzleSolving
    {
        /// <summary>
        /// Holds the working cube state; the save methods rotate the result of Clone rather than
        /// this field.
        /// </summary>
        private Cube Cube = new Cube();
        public Cube Clone => Cube.Copy();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PuzzleSolving()
        {
        }

        /// <summary>
        /// Returns an empty string on success, or else the file-reading error or the
        /// ApplicationException message; exceptions of other types from TestUserColorArray are not
        /// caught here.
        /// </summary>
        public string CubeCheck(string filepath)
        {
            int[] faceData = GetFaceArray(filepath, out string error);
            if (faceData == null)
            {
                return error;
            }

            try
            {
                //文字色データ変換（エラーはApplicationException）
                Cube.TestUserColorArray(faceData);
                return string.Empty;
            }
            catch (ApplicationException ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// 各面を予測して回転予測表示
        /// </summary>
        /// <param name="filepath">予測した直近の画像ファイルパス</param>
        /// <returns>エラーの場合表示文字列</returns>
        public string Predict(MainWindow main, string filepath)
        {
            int[] faceData = GetFaceArray(filepath, out string error);
            if (faceData == null)
            {
                return error;
            }
            // The prediction itself runs later on the thread pool, so the empty string returned
            // below only means that reading the file succeeded.
            PredictSide ps = new PredictSide(Cube, faceData);

            // Progress<T> posts callbacks to the synchronization context that is current when it
            // is constructed; messages starting with "END" finish the run, those starting with
            // "CANCEL" are ignored, and any other message is passed to PredictGuide.
            IProgress<string> prg = new Progress<string>(s =>
            {
                if (s.StartsWith("END"))
                {
                    // Answers is read statically once the run has ended: with none a warning is
                    // shown, with one it is applied directly, and with several the user picks one
                    // in a dialog.
                    int maxCnt = PredictSide.Answers.Count;
                    if (0 == maxCnt)
                    {
                        MsgBox.Show(main, Properties.Resources.W_Face2, Properties.Resources.TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }
                    else
                    {
                        main.Dispatcher.Invoke(() =>
                        {
                            if (1 == maxCnt)
                            {
                                ps.SetFace(0);
                                main.SetFace();
                                maxCnt = 0;
                            }
                            else
                            {
                                PatternSel ptn = new PatternSel() { Owner = main };
                                // The dialog raises EventPattern with the chosen answer index,
                                // which is applied to the cube before the window redraws;
                                // ShowDialog blocks until the dialog closes.
                                ptn.EventPattern += (no) =>
                                {
                                    ps.SetFace(no);
                                    main.SetFace();
                                };
                                ptn.ShowDialog();
                            }
                        });
                    }
                }
                else if (s.StartsWith("CANCEL"))
                {
                    return;
                }
                else
                {
                    main.PredictGuide(s);
                }
            });
            // The task is discarded, so any exception from the prediction is caught inside it and
            // reported as the same warning through the window's dispatcher.
            _ = Task.Run(async () =>
            {
                try
                {
                    await ps.Predict(prg);
                }
                catch (Exception)
                {
                    main.Dispatcher?.Invoke(() =>
                    {
                        MsgBox.Show(main, Properties.Resources.W_Face2, Properties.Resources.TITLE, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    });
                }
            });
            return string.Empty;
        }

        /// <summary>
        /// 文字色データ配列を取得
        /// </summary>
        /// <param name="filepath">抽出したjsonファイル</param>
        /// <param name="error">成功時：空白、エラー時：文字列</param>
        /// <returns>成功時配列、エラー時null</returns>
        private int[] GetFaceArray(string filepath, out string error)
        {
            error = string.Empty;
            Dictionary<string, string[]> cube = new Dictionary<string, string[]>();
            try
            {
                using (StreamReader reader = new StreamReader(filepath, Encoding.UTF8))
                {
                    dynamic json = DynamicJson.Parse(reader.ReadToEnd());
                    dynamic results = json["result_data"];
                    // For each grid entry, up to nine letters are read by its name; a missing
                    // entry or a tenth letter throws into the empty catch, leaving null slots or
                    // keeping only the first nine.
                    foreach (var s in Webcam.GridTable)
                    {
                        string[] colors = new string[9];
                        try
                        {
                            int cnt = 0;
                            foreach (dynamic color in results[s.name])
                            {
                                colors[cnt] = color;
                                cnt++;
                            }
                        }
                        catch { }
                        cube[s.name] = colors;
                    }
                }
                int[] retData = new int[48];
                // Row-major positions of a 3×3 grid, walked clockwise from the top-left corner
                // through the eight outer stickers; the center (4) is skipped because it is fixed
                // for each face.
                int[] idx = new int[] { 0, 1, 2, 5, 8, 7, 6, 3 };
                for (int fc = 0; fc < 6; fc++)
                {
                    CubeCompos fReg = Webcam.GridTable[fc];
                    var letters = cube[fReg.name];
                    for (int i = 0; i < 8; i++)
                    {
                        var ii = idx[i];
                        // Letters map to color numbers D 0, L 1, F 2, R 3, B 4, U 5; a null slot
                        // or any other letter falls to default and becomes -1.
                        switch (letters[ii])
                        {
                            case "F": ii = 2; break;
                            case "R": ii = 3; break;
                            case "B": ii = 4; break;
                            case "L": ii = 1; break;
                            case "D": ii = 0; break;
                            case "U": ii = 5; break;
                            default: ii = -1; break;
                        }
                        // FaceTable places capture face fc into its cube face block of 8 slots,
                        // e.g. a target face of 2 puts sticker i at index 16 + i.
                        retData[Cube.FaceTable[fc] * 8 + i] = ii;
                    }
                }
                return retData;
            }
            catch (Exception ex)
            {
                error = ex.Message;
                // Any exception from reading, parsing or mapping ends up here and turns into a
                // null array plus its message.
                return null;
            }
        }

        /// <summary>
        /// Htmlファイル保存
        /// </summary>
        public void SaveHtml(string path)
        {
            Cube tempCube = Clone;
            using (StreamWriter tr = new StreamWriter(path))
            {
                StringBuilder sb = new StringBuilder();
                // One p and one s style is emitted per ColorTable entry, numbered from 1;
                // NameToColorNo returns these same numbers when the cells and moves are written.
                sb.Append(@"<html><head><meta charset=""utf-8""/></head>"
                    + "<style type=\"text/css\">h1{ color: #00a2e8; font-size: 200%; margin-top: 1em;}"
                    + "h2{ color: #008b8b; font-size: 150%; margin-top: 1em;}"
                    + "h3{ color: #0000ff; font-size: 140%;}");
                int colorNo = 1;
                foreach (var s in Properties.Settings.Default.ColorTable)
                {
                    sb.Append($"p{colorNo} {{ font-size: 50px; color: {ColorTranslator.ToHtml(s)}; "
                        + "line-height:44px; letter-spacing: -0.125em;\n}");
                    sb.Append($"s{colorNo} {{ font-size: 30px; color: {ColorTranslator.ToHtml(s)}; \n}}");
                    colorNo++;
                }
                sb.Append("</style>\n <body>");
                sb.Append($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                sb.Append($"<h1>{Properties.Resources.M_State}</h1>");
                // Lays out the unfolded cube as a cross: face 5 on top, faces 1 to 4 in the middle
                // row and face 0 below, each cell drawn by CubeImage.
                sb.Append("<table border=\"0\" width=\"520px\" bgcolor=\"#838383\"><tr><td/>");
                CubeImage(sb, 5, tempCube);
                sb.Append("<td/><td/></tr><tr>");
                CubeImage(sb, 1, tempCube);
                CubeImage(sb, 2, tempCube);
                CubeImage(sb, 3, tempCube);
                CubeImage(sb, 4, tempCube);
                sb.Append("</tr><tr><td/>");
                CubeImage(sb, 0, tempCube);
                sb.Append("<td/><td/></tr></table>");
                sb.Append($"<h1>{Properties.Resources.M_Info}</h1>");
                sb.Append($"<h2>{Properties.Resources.M_Title}</h2>");
                sb.Append("<table border=\"1\" bgcolor=\"#d3d3d3\"><tr><td><ol>");
                int cnt = 0;
                // The loop ends only when NextSolutionStep reports CubeIsSolved; each step is
                // applied to the copy so that the next call continues from the new state, and cnt
                // sums the moves.
                for (int i = 1; ; i++)
                {
                    var step = tempCube.NextSolutionStep();
                    if (StepCode.CubeIsSolved == step.StepCode)
                    {
                        sb.Append("</ol></td></tr></table>");
                        sb.Append($"<h3>{Cube.StepCodeName[(int)step.StepCode]}</h3>");
                        sb.Append($"<h2>{Properties.Resources.M_Total} {cnt}</h2></body></html>");
                        break;
                    }
                    sb.Append("<li>");
                    for (colorNo = 0; colorNo < step.Steps.Length; colorNo++)
                    {
                        // No separator before the first move, an arrow before moves 3, 6, 9 and so
                        // on, and a space otherwise.
                        var s = 0 < colorNo ? (colorNo % 3 == 0 ? " ⇒ " : " ") : string.Empty;
                        var name = Cube.ColorRotationName[step.Steps[colorNo]];
                        string rot = string.Empty;
                        int col = 0;
                        // Every face name found anywhere in the rotation name sets col; if several
                        // match, the last one in FaceName order wins, and the text after that
                        // name's length becomes the rotation mark.
                        foreach (var n in Cube.FaceName)
                        {
                            if (0 <= name.IndexOf(n))
                            {
                                rot = name.Substring(n.Length);
                                col = NameToColorNo(n);
                            }
                        }
                        sb.Append($"{s}<s{col}>■</s{col}>{rot}");
                    }
                    sb.Append("</li>");
                    tempCube.RotateArray(step.Steps);
                    cnt += step.Steps.Length;
                }
                tr.WriteLine(sb.ToString());
            }
        }
        /// <summary>
        /// Rearranges the face's eight stickers, stored clockwise from the top-left, into row-major
        /// order with the face number itself as the center; e.g. offset + 7 is the left-middle cell
        /// and offset + 3 the right-middle.
        /// </summary>
        public static void CubeImage(StringBuilder sb, int face, Cube tempCube)
        {
            int offset = face * 8;
            int colorNo;
            int[] colorList = new int[] {
                        tempCube.FaceColor(offset),
                        tempCube.FaceColor(offset + 1),
                        tempCube.FaceColor(offset + 2),
                        tempCube.FaceColor(offset + 7),
                        face,
                        tempCube.FaceColor(offset + 3),
                        tempCube.FaceColor(offset + 6),
                        tempCube.FaceColor(offset + 5),
                        tempCube.FaceColor(offset + 4) };
            sb.Append("<td>");
            for (int i = 0; i < colorList.Length; i++)
            {
                colorNo = NameToColorNo(Cube.FaceName[colorList[i]]);
                sb.Append($"<p{colorNo}>■</p{colorNo}>");
                // Breaks after the third and sixth cells, which gives three rows of three.
                if (2 == i || 5 == i)
                {
                    sb.Append("<br>");
                }
            }
            sb.Append("</td>");
        }

        /// <summary>
        /// Maps a face name's index to the style number F 1, R 2, B 3, L 4, D 5, U 6, matching the
        /// p and s styles written in SaveHtml; an unknown name gives 0, which has no generated
        /// style.
        /// </summary>
        public static int NameToColorNo(string name)
        {
            switch (Array.FindIndex(Cube.FaceName, (s) => s == name))
            {
                case 2:
                    return 1;   // F
                case 3:
                    return 2;   // R
                case 4:
                    return 3;   // B
                case 1:
                    return 4;   // L
                case 0:
                    return 5;   // D
                case 5:
                    return 6;   // U
                default:
                    return 0;
            }
        }

        /// <summary>
        /// テキストファイル保存
        /// </summary>
        public void SaveText(string path)
        {
            Cube tempCube = Clone;
            using (StreamWriter tr = new StreamWriter(path))
            {
                tr.WriteLine($"{DateTime.Now:yyyy/MM/dd HH:mm:ss}");
                tr.WriteLine("\n" + Properties.Resources.M_State + "\n");
                // Widths are counted in Shift_JIS bytes, so full-width characters take two columns
                // in the aligned text.
                Encoding SJIS = Encoding.GetEncoding("Shift_JIS");
                int maxwidth = 0, width = 0;
                for (int i = 0; i < 6; i++)
                {
                    width = SJIS.GetByteCount(Cube.FaceName[i]);
                    if (maxwidth < width)
                        maxwidth = width;
                }
                string cell = Properties.Resources.M_Front;
                string top = Properties.Resources.M_Upper;
                int cellwd = SJIS.GetByteCount(Properties.Resources.M_Front);
                if (maxwidth < cellwd)
                    maxwidth = cellwd;
                int topwd = SJIS.GetByteCount(Properties.Resources.M_Upper);
                if (maxwidth < topwd)
                    maxwidth = topwd;
                // Column width is the widest label plus 2; padding each string to maxwidth -
                // byteWidth + Length chars makes its byte width equal maxwidth, e.g. 2 full-width
                // chars (4 bytes) with maxwidth 8 pad to 6 chars.
                maxwidth += 2;
                cell = cell.PadRight(maxwidth - cellwd + cell.Length);
                top = top.PadRight(maxwidth - topwd + top.Length);
                tr.WriteLine("[ " + cell + top + "] [ " + Properties.Resources.M_LUR8 + " ]");
                // Pairs of front and upper face numbers for each printed row: (0,2), (1,5), (2,5),
                // (3,5), (4,5), (5,4).
                int[] frontUpper = { 0, 2, 1, 5, 2, 5, 3, 5, 4, 5, 5, 4 };
                int no = 0;
                for (int i = 0; i < 6; i++)
                {
                    int ind = i * 2;
                    cell = Cube.FaceName[frontUpper[ind]];
                    top = Cube.FaceName[frontUpper[ind + 1]];
                    cellwd = SJIS.GetByteCount(cell);
                    topwd = SJIS.GetByteCount(top);
                    cell = cell.PadRight(maxwidth - cellwd + cell.Length);
                    top = top.PadRight(maxwidth - topwd + top.Length);
                    string s = "[ " + cell + top + "]";
                    StringBuilder sb = new StringBuilder();
                    // no runs through 0 to 47, so row i prints face i's eight stickers in their
                    // stored order.
                    cell = Cube.FaceName[tempCube.FaceColor(no++)];
                    cellwd = SJIS.GetByteCount(cell);
                    cell = cell.PadRight(maxwidth - cellwd + cell.Length);
                    sb.Append(s + " [ " + cell);
                    for (int j = 0; j < 7; j++)
                    {
                        cell = Cube.FaceName[tempCube.FaceColor(no++)];
                        cellwd = SJIS.GetByteCount(cell);
                        cell = cell.PadRight(maxwidth - cellwd + cell.Length);
                        sb.Append(cell);
                    }
                    sb.Append("]");
                    tr.WriteLine(sb.ToString());
                }
                tr.WriteLine("\n" + Properties.Resources.M_Info + "\n");
                tr.WriteLine(Properties.Resources.M_Title);
                int cnt = 0;
                // Same solve loop as the HTML export; lines are numbered from 1 and each move
                // sequence is written by ColorCodesToText.
                for (int i = 1; ; i++)
                {
                    SolutionStep step = tempCube.NextSolutionStep();
                    if (StepCode.CubeIsSolved == step.StepCode)
                    {
                        tr.WriteLine(Cube.StepCodeName[(int)step.StepCode]);
                        tr.WriteLine($"{Properties.Resources.M_Total} {cnt}");
                        break;
                    }
                    tr.WriteLine($"{i}: {Cube.ColorCodesToText(step.Steps)}");
                    tempCube.RotateArray(step.Steps);
                    cnt += step.Steps.Length;
                }
            }
        }
    }
}
