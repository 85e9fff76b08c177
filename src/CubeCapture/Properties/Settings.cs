/*
 * Holds the application's saved settings as one shared instance: window state text, a six-entry
 * color table and matching color names indexed by ColorCode, two analysis ratios and a
 * recent-files list. The constructor fills the colors and names with defaults. LoadSetting then
 * overwrites any of them found in an XML file under App.WorkPath, and SaveSetting writes the same
 * element names back, so the two methods must stay in step. SetColors and SetCNames replace the
 * table or the names from a comma-separated string of six entries, and SetCNames also writes the
 * names into Cube. Load and save swallow XML and IO errors, leaving the current values in place.
 */
using ControlLibrary;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

// このファイルでは、設定クラスでの特定のイベントを処理するカスタム動作を実装できます:
//  SettingChangingEvent
//  SettingsLoaded
//  SettingsSaving
//  PropertyChanged

namespace CubeCapture.Properties
{
    /// <summary>
    /// 設定クラス
    ///   ~/Data/CubeCapture.xml へ保存
    /// </summary>
    internal sealed class Settings : ViewModelBase
    {
        /// <summary>
        /// インスタンスを返す
        /// </summary>
        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        /// <summary>
        /// File name that both SaveSetting and LoadSetting join to App.WorkPath.
        /// </summary>
        private const string _strFileName = "CubeCapture.xml";

        /// <summary>
        /// Cap on recent-file entries: it is passed to MRUManage.Initialize and checked again while
        /// reading MRUFiles, where adding stops once MRUManage.Count reaches 20.
        /// </summary>
        private const int MRUCount = 20;

        /// <summary>
        /// バージョン
        /// </summary>
        private Version Version = new Version();
        /// <summary>
        /// mainwindow状態記録
        /// </summary>
        public string MainWindow { get; set; } = string.Empty;
        /// <summary>
        /// カラーデータ テーブル <see cref="Enum ColorCode"/>
        /// </summary>
        public System.Drawing.Color[] ColorTable { get; set; } = new System.Drawing.Color[6];
        /// <summary>
        /// 共通カラー名
        /// </summary>
        public string[] ColorNames { get; set; } = new string[6];

        /// <summary>
        /// 解析パターン [0]:補正段(白)取得割合  0.05～0.6
        ///  [1]:最終手順数取得割合 0.6～0.95
        /// </summary>
        public double[] PatternSel { get; set; } = new double[2] { 0.5, 0.8 };

        /// <summary>
        /// MRU 管理クラス
        /// </summary>
        public MruManage MRUManage { get; private set; } = new MruManage(false);

        public Settings()
        {
            // These defaults stay in effect when the settings file is missing or a color entry
            // fails to parse; each slot is indexed by ColorCode, so the array order is Red, Green,
            // Orange, Blue, White, Yellow.
            ColorTable[(int)ColorCode.Red] = System.Drawing.Color.FromArgb(0xFF, 0x00, 0x00);
            ColorTable[(int)ColorCode.Green] = System.Drawing.Color.FromArgb(0x00, 0xFF, 0x00);
            ColorTable[(int)ColorCode.Orange] = System.Drawing.Color.FromArgb(0xFF, 0xA5, 0x00);
            ColorTable[(int)ColorCode.Blue] = System.Drawing.Color.FromArgb(0x00, 0x00, 0xFF);
            ColorTable[(int)ColorCode.White] = System.Drawing.Color.FromArgb(0xFF, 0xFF, 0xFF);
            ColorTable[(int)ColorCode.Yellow] = System.Drawing.Color.FromArgb(0xFF, 0xFF, 0x00);

            // Default display names come from the localized resources, in the same ColorCode order
            // as ColorTable.
            ColorNames[(int)ColorCode.Red] = Properties.Resources.C_Red;
            ColorNames[(int)ColorCode.Green] = Properties.Resources.C_Green;
            ColorNames[(int)ColorCode.Orange] = Properties.Resources.C_Orange;
            ColorNames[(int)ColorCode.Blue] = Properties.Resources.C_Blue;
            ColorNames[(int)ColorCode.White] = Properties.Resources.C_White;
            ColorNames[(int)ColorCode.Yellow] = Properties.Resources.C_Yellow;
        }

        /// <summary>
        /// 設定情報保存
        /// </summary>
        public void SaveSetting()
        {
            // Indenting with four spaces only affects how the saved XML looks; reading does not
            // depend on it.
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.IndentChars = ("    ");
            string strPath = System.IO.Path.Combine(App.WorkPath, _strFileName);
            try
            {
                // Any exception while creating or writing the file is caught below and ignored, so
                // a failed save reports nothing to the caller.
                using (XmlWriter xw = XmlWriter.Create(strPath, settings))
                {
                    xw.WriteStartElement("Settings");
                    xw.WriteElementString("Version", string.Format("{0}", App.VerInfo.Version));
                    xw.WriteElementString("MainWindow", MainWindow);

                    // The two PatternSel ratios are written with string.Format, so the text
                    // follows the current culture's number format.
                    xw.WriteElementString("PatternSelX",
                        string.Format("{0}", PatternSel[0]));
                    xw.WriteElementString("PatternSelY",
                        string.Format("{0}", PatternSel[1]));
                    // Colors are saved as HTML color strings through ColorTranslator.ToHtml.
                    // ColorTable1 through ColorTable6 map to ColorCode Red through Yellow, and
                    // GetSettings reads them back with ColorTranslator.FromHtml.
                    xw.WriteElementString("ColorTable1",
                        System.Drawing.ColorTranslator.ToHtml(ColorTable[(int)ColorCode.Red]));
                    xw.WriteElementString("ColorTable2",
                        System.Drawing.ColorTranslator.ToHtml(ColorTable[(int)ColorCode.Green]));
                    xw.WriteElementString("ColorTable3",
                        System.Drawing.ColorTranslator.ToHtml(ColorTable[(int)ColorCode.Orange]));
                    xw.WriteElementString("ColorTable4",
                        System.Drawing.ColorTranslator.ToHtml(ColorTable[(int)ColorCode.Blue]));
                    xw.WriteElementString("ColorTable5",
                        System.Drawing.ColorTranslator.ToHtml(ColorTable[(int)ColorCode.White]));
                    xw.WriteElementString("ColorTable6",
                        System.Drawing.ColorTranslator.ToHtml(ColorTable[(int)ColorCode.Yellow]));
                    // Names use the same 1-to-6 numbering as the color elements.
                    xw.WriteElementString("ColorName1", ColorNames[(int)ColorCode.Red]);
                    xw.WriteElementString("ColorName2", ColorNames[(int)ColorCode.Green]);
                    xw.WriteElementString("ColorName3", ColorNames[(int)ColorCode.Orange]);
                    xw.WriteElementString("ColorName4", ColorNames[(int)ColorCode.Blue]);
                    xw.WriteElementString("ColorName5", ColorNames[(int)ColorCode.White]);
                    xw.WriteElementString("ColorName6", ColorNames[(int)ColorCode.Yellow]);

                    //最近使用したファイル
                    xw.WriteStartElement("MRUFiles");
                    // Each recent entry becomes one File element inside MRUFiles, in the order
                    // that MRUManage.List yields them.
                    foreach (var mru in MRUManage.List)
                    {
                        xw.WriteElementString("File", mru.file);
                    }
                    xw.WriteEndElement();

                    // Closes the Settings root; GetSettings stops reading when it reaches this end
                    // tag.
                    xw.WriteEndElement();
                }
            }
            catch
            { }
        }

        /// <summary>
        /// 設定情報取得
        /// </summary>
        public void LoadSetting()
        {
            // The recent-file manager is set up before the file is opened, so it is initialized
            // even when reading the file fails.
            MRUManage.Initialize(App.WorkPath, MRUCount);
            MRUManage.AddIcon(".cube", "pack://application:,,,/Resources/cubicpuzzle.ico");
            MRUManage.AddIcon(".capture", "pack://application:,,,/Resources/CubeCapture.ico");
            string strPath = System.IO.Path.Combine(App.WorkPath, _strFileName);
            try
            {
                // A missing or malformed file throws here or during reading, and the method
                // returns early. The constructor defaults are kept and the version check below is
                // skipped.
                using (XmlReader xr = XmlReader.Create(strPath))
                {
                    // The outer loop hands the first element, the Settings root, to GetSettings,
                    // which consumes the rest of the document up to the closing Settings tag.
                    while (xr.Read())
                    {
                        if (xr.NodeType == XmlNodeType.Element)
                        {
                            GetSettings(xr);
                        }
                    }
                }
            }
            catch
            { return; }
            if (Version < new Version(2, 0, 6, 14))
            {
                // パターンファイル初期化
                CubicSolver.CubicSolver.TableClear(App.WorkPath);
            }
        }

        /// <summary>
        /// Color 扱いでチェック
        /// </summary>
        /// <param name="str">対象データ</param>
        /// <param name="def">異常値</param>
        public Color CheckValue(string str, System.Drawing.Color def)
        {
            // Returns def when FromHtml throws on text it cannot parse, so a bad entry keeps the
            // color that is already in the table.
            try
            {
                return ColorTranslator.FromHtml(str);
            }
            catch (Exception)
            {
                return def;
            }
        }

        /// <summary>
        /// 設定グループ
        /// </summary>
        /// <param name="reader">XmlReader</param>
        private void GetSettings(XmlReader reader)
        {
            // Reads forward node by node. Element names not listed in the switch match no case and
            // are passed over, so extra entries in the file are ignored.
            while (reader.Read())
            {
                // Stops at the closing Settings tag so that the caller's loop resumes after the
                // whole group.
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "Settings")
                    break;

                if (reader.NodeType == XmlNodeType.Element)
                {
                    switch (reader.Name)
                    {
                        case "Version":
                            Version = Libs.CheckValue(reader.ReadString(), Version);
                            break;
                        case "MainWindow":
                            MainWindow = Libs.CheckValue(reader.ReadString(), MainWindow);
                            break;
                        case "PatternSelX":
                            PatternSel[0]
                                = Libs.CheckValue(reader.ReadString(),
                                    PatternSel[0]);
                            break;
                        case "PatternSelY":
                            PatternSel[1]
                                = Libs.CheckValue(reader.ReadString(),
                                    PatternSel[1]);
                            break;
                        case "ColorTable1":
                            // ColorTable entries go through this class's CheckValue with the
                            // current color as the fallback, so a value that FromHtml rejects
                            // leaves the default or earlier color in place.
                            ColorTable[(int)ColorCode.Red] = CheckValue(reader.ReadString(), 
                                ColorTable[(int)ColorCode.Red]);
                            break;
                        case "ColorTable2":
                            ColorTable[(int)ColorCode.Green] = CheckValue(reader.ReadString(),
                                ColorTable[(int)ColorCode.Green]);
                            break;
                        case "ColorTable3":
                            ColorTable[(int)ColorCode.Orange] = CheckValue(reader.ReadString(),
                                ColorTable[(int)ColorCode.Orange]);
                            break;
                        case "ColorTable4":
                            ColorTable[(int)ColorCode.Blue] = CheckValue(reader.ReadString(),
                                ColorTable[(int)ColorCode.Blue]);
                            break;
                        case "ColorTable5":
                            ColorTable[(int)ColorCode.White] = CheckValue(reader.ReadString(), 
                                ColorTable[(int)ColorCode.White]);
                            break;
                        case "ColorTable6":
                            ColorTable[(int)ColorCode.Yellow] = CheckValue(reader.ReadString(),
                                ColorTable[(int)ColorCode.Yellow]);
                            break;
                        case "ColorName1":
                            ColorNames[(int)ColorCode.Red] = Libs.CheckValue(reader.ReadString(),
                                ColorNames[(int)ColorCode.Red]);
                            break;
                        case "ColorName2":
                            ColorNames[(int)ColorCode.Green] = Libs.CheckValue(reader.ReadString(),
                                ColorNames[(int)ColorCode.Green]);
                            break;
                        case "ColorName3":
                            ColorNames[(int)ColorCode.Orange] = Libs.CheckValue(reader.ReadString(),
                                ColorNames[(int)ColorCode.Orange]);
                            break;
                        case "ColorName4":
                            ColorNames[(int)ColorCode.Blue] = Libs.CheckValue(reader.ReadString(),
                                ColorNames[(int)ColorCode.Blue]);
                            break;
                        case "ColorName5":
                            ColorNames[(int)ColorCode.White] = Libs.CheckValue(reader.ReadString(),
                                ColorNames[(int)ColorCode.White]);
                            break;
                        case "ColorName6":
                            ColorNames[(int)ColorCode.Yellow] = Libs.CheckValue(reader.ReadString(),
                                ColorNames[(int)ColorCode.Yellow]);
                            break;
                        case "MRUFiles":
                            // The inner loop consumes the MRUFiles children until their own end
                            // tag, after which the switch breaks back to the outer loop.
                            while (reader.Read())
                            {
                                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "MRUFiles")
                                    break;
                                if (reader.NodeType == XmlNodeType.Element && reader.Name == "File")
                                {
                                    string path = reader.ReadString();
                                    // Empty File elements are skipped, and adding stops once
                                    // MRUManage.Count reaches MRUCount.
                                    if (!string.IsNullOrEmpty(path) && MRUManage.Count < MRUCount)
                                    {
                                        MRUManage.Add(path);
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// カラーセット変更(共有メモリ指令書込み時使用)
        /// </summary>
        /// <param name="colors"></param>
        public void SetColors(string colors)
        {
            // Null or empty input, or anything other than exactly six comma-separated entries,
            // leaves the table unchanged.
            if (string.IsNullOrEmpty(colors)) return;
            string[] strcolors = colors.Split(',');
            if (6 != strcolors.Length) return;
            for (int i = 0; i < 6; i++)
            {
                System.Windows.Media.Color col = new System.Windows.Media.Color();
                // Returns at the first entry that ColorCheck.Convert rejects, so earlier entries
                // are already replaced and the rest keep their old colors. For example, if the
                // fourth entry fails, Red, Green and Orange change while Blue, White and Yellow do
                // not.
                if (!ColorCheck.Convert(strcolors[i], ref col)) { return; }
                // Index i follows the ColorCode order. Only R, G and B are copied, so the stored
                // color always has full alpha.
                ColorTable[i] = System.Drawing.Color.FromArgb(col.R, col.G, col.B);
            }
        }

        /// <summary>
        /// カラー名セット変更(共有メモリ指令書込み時使用)
        /// </summary>
        /// <param name="names"></param>
        public void SetCNames(string names)
        {
            if (string.IsNullOrEmpty(names)) return;
            string[] strnames = names.Split(',');
            if (6 != strnames.Length) return;
            // ColorNames takes the entries in ColorCode order, while Cube.FaceName takes them
            // reordered through this table: FaceName[0] gets entry 4 (White), [1] gets entry 3
            // (Blue), [2] gets entry 0 (Red), [3] gets entry 1 (Green), [4] gets entry 2 (Orange)
            // and [5] gets entry 5 (Yellow).
            int[] orders = new int[]
                { (int)ColorCode.White, (int)ColorCode.Blue,
                  (int)ColorCode.Red, (int)ColorCode.Green,
                  (int)ColorCode.Orange, (int)ColorCode.Yellow };
            for (int i = 0; i < 6; i++)
            {
                ColorNames[i] = strnames[i];

                Cube.FaceName[i] = strnames[orders[i]];
            }
            // Runs once, after all six FaceName entries have been written.
            Cube.UpdateTable();
        }

        /// <summary>
        /// Created when the class is first used. Default returns this same object, so every caller
        /// shares one set of values.
        /// </summary>
        private static Settings defaultInstance = new Settings();
    }
}
