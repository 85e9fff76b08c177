/*
 * Keeps settings as an in-memory list of (key, object) pairs and reads and writes JSON files under
 * the work path. __init__ must run first because it sets the file paths, then loads the calibrated
 * palette from settings.json. If any step of that load fails, the list is cleared and
 * get_color_palette returns the caller's default. The palette and the scanned face letters are
 * written to disk with hand-built JSON. The result state is stored only in memory.
 */
using Codeplex.Data;
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WebcamApp {
	public static class Config {
		static List<(string, object)> settings = new List<(string, object)>();
		public static string settings_file = string.Empty;
		public static string sixcolor_file = string.Empty;
		public static string scandata_file = string.Empty;

		public const string CUBE_PALETTE = "cube_palette";
		public const string CUBE_RESULT_DATA = "result_data";
		public const string CUBE_RESULT_STATE = "result_state";


		public static void __init__() {
			settings_file = Path.Combine(CubeCapture.App.WorkPath, "settings.json");
			sixcolor_file = Path.Combine(CubeCapture.App.WorkPath, "sixcolor.json");
			scandata_file = Path.Combine(CubeCapture.App.WorkPath, "scandata.json");

			try {
				using (var file = new StreamReader(settings_file, encoding: System.Text.Encoding.UTF8)) {
					dynamic json = DynamicJson.Parse(file.ReadToEnd());
					dynamic obj_array = json[CUBE_PALETTE];
					ColorList colors = new ColorList();
					// Every GridTable name must be present in the file; a missing one throws,
					// which discards the whole load.
					foreach (CubeCompos n in Webcam.GridTable) {
						dynamic value = obj_array[n.name];
						colors.Set(n.name, new Scalar(value.B, value.G, value.R));
					}
					settings.Add((CUBE_PALETTE, colors));
				}
			} catch (Exception) { settings.Clear(); }
		}

		public static void setCalibrationColor(ColorList colors) {
			settings.RemoveAll((n) => { return n.Item1 == CUBE_PALETTE; });
			settings.Add((CUBE_PALETTE, colors));
		}

		public static ColorList get_color_palette(ColorList default_value = null) {
			// When no entry matches, Find returns the default tuple, whose name is null.
			var (name, value) = settings.Find((n) => { return n.Item1 == CUBE_PALETTE; });
			return name == null ? default_value : value as ColorList;
		}

		public static bool set_setting(ColorList value) {
			// The in-memory palette is updated before the write, so it stays changed even if
			// writing fails and false is returned.
			setCalibrationColor(value);
			try {
				using (var file = new StreamWriter(settings_file)) {
					file.Write("{");
					// Produces {"cube_palette":{name:{"B":b,"G":g,"R":r},...}}, with each channel
					// truncated to an int.
					file.Write(DynamicJson.Serialize(CUBE_PALETTE) + ":{");
					bool head_flag = true;
					foreach (CubeColor item in value.Data) {
						file.Write((head_flag ? "" : ",") + DynamicJson.Serialize(item.name) + ":");
						var color = new { B = (int)item.color.Val0, G = (int)item.color.Val1, R = (int)item.color.Val2 };
						file.Write(DynamicJson.Serialize(color));
						head_flag = false;
					}
					file.Write("}}");
				}
				return true;
			} catch (Exception) { }
			return false;
		}

		public static ColorList get_convert_color(System.Drawing.Color[] colors) {
			ColorList palette = new ColorList();
			// Colour i is named after GridTable[i], so colors must not be longer than GridTable.
			// RGB values are reordered into a BGR Scalar.
			for (int i = 0; i < colors.Length; i++) {
				palette.Set(Webcam.GridTable[i].name, new Scalar(colors[i].B, colors[i].G, colors[i].R));
			}
			return palette;
		}

		public static bool save_result_state(SideState value) {
			settings.RemoveAll((n) => { return n.Item1 == CUBE_RESULT_STATE; });
			settings.Add((CUBE_RESULT_STATE, value));
			return true;
		}
		public static bool isResultState {
			get {
				var (name, value) = settings.Find((n) => { return n.Item1 == CUBE_RESULT_STATE; });
				// True only when a state has been stored and it holds at least one side.
				return name == null ? false : 0 < (value as SideState).Data.Count;
			}
		}

		public static SideState get_result_state() {
			var result = new SideState();
			var (name, value) = settings.Find((n) => { return n.Item1 == CUBE_RESULT_STATE; });
			if (name != null) {
				foreach (SideColor n in (value as SideState).Data) {
					result.Set(n.name, n.colors);
				}
			}
			return result;
		}

		public static bool save_result_data(Dictionary<string, string[]> value) {
			try {
				using (var file = new StreamWriter(scandata_file)) {
					file.Write("{");
					// Produces {"result_data":{side:[letter,...],...}}.
					file.Write(DynamicJson.Serialize(CUBE_RESULT_DATA) + ":{");
					bool head_brace = true;
					foreach (KeyValuePair<string, string[]> side in value) {
						file.Write((head_brace ? "" : ",") + DynamicJson.Serialize(side.Key) + ":");

						bool head_bracket = true;
						foreach (string item in side.Value) {
							file.Write((head_bracket ? "[" : ",") + DynamicJson.Serialize(item));
							head_bracket = false;
						}
						file.Write("]");
						head_brace = false;
					}
					file.Write("}}");
				}
				return true;
			} catch (Exception) { }
			return false;
		}

		/// <summary>
		/// Returns null if the file is missing or unparsable, or if any side has more than 9
		/// letters. If the file parses but contains no known names, it returns an empty dictionary.
		/// </summary>
		public static Dictionary<string, string[]> get_result_data() {
			var result = new Dictionary<string, string[]>();
			try {
				using (var file = new StreamReader(scandata_file, encoding: System.Text.Encoding.UTF8)) {
					string json_string = file.ReadToEnd();
					dynamic json = DynamicJson.Parse(json_string);
					dynamic parse = json[CUBE_RESULT_DATA];
					var names = new List<string>();
					foreach (CubeCompos n in Webcam.GridTable) {
						// Side names are found by a substring search of the raw text; the text
						// can't begin with a name because it starts with a brace.
						if (0 < json_string.IndexOf(n.name)) {
							names.Add(n.name);
						}
					}
					foreach (string name in names) {
						dynamic side = parse[name];
						// Sides with fewer than 9 letters leave their trailing slots null.
						var value = new string[9];
						int index = 0;
						foreach (dynamic letter in side) {
							value[index] = letter;
							index++;
						}
						result[name] = value;
					}
				}
				return result;
			} catch (Exception) { }
			return null;
		}
	}
}
