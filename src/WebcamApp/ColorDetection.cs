/*
 * Matches camera colours against two named palettes: cube_color_palette holds the calibrated
 * colours used for matching, and prominent_color_palette holds the colours used for display. A
 * sample from get_dominant_color goes to get_closest_color, which picks the calibrated colour with
 * the smallest CIEDE2000 distance. convert_bgr_to_notation then turns that colour name into a face
 * letter. __init__ must run before the other members, because both palettes are unset until it
 * does. __init__ also rebuilds a stored scan into colours and hands it to Config.
 */
using Codeplex.Data;
using ColorLib;
using OpenCvSharp;
using OpenCvSharp.Extensions;
using System;
using System.Collections.Generic;
using System.Windows;

namespace WebcamApp {
	public static class ColorDetection {
		static ColorList prominent_color_palette;
		public static ColorList cube_color_palette { get; private set; }

		/// <summary>
		/// With no calibration stored, the calibrated palette starts as a copy of the display
		/// colours; conv_result_state reads the calibrated palette.
		/// </summary>
		public static void __init__(System.Drawing.Color[] colors) {
			setProminentColor(colors);
			cube_color_palette = Config.get_color_palette(Config.get_convert_color(colors));
			conv_result_state();
		}

		public static void setProminentColor(System.Drawing.Color[] colors) {
			prominent_color_palette = Config.get_convert_color(colors);
		}

		// BGRのcolorと一致する色が登録されていれば、その色名の表示色を取得する
		public static Scalar get_prominent_color(Scalar bgr, Scalar def) {
			// Requires an exact BGR match with a calibrated colour; near matches fall back to def.
			foreach (CubeColor node in cube_color_palette.Data) {
				if (bgr == node.color) {
					return prominent_color_palette.Get(node.name);
				}
			}
			return def;
		}

		// ROIの中央の色を取得する
		public static Scalar get_dominant_color(Mat roi) {
			// Any failure during conversion or pixel reading is swallowed and returns BGR
			// (0,0,255).
			try {
				using Mat reshape = roi.Reshape(3, 0);
				reshape.ConvertTo(reshape, MatType.CV_32FC1, 1.0 / 255);
				reshape.ConvertTo(reshape, MatType.CV_8UC1, 255, 0);
				using System.Drawing.Bitmap bitmap = BitmapConverter.ToBitmap(reshape);
				// Integer halves pick the centre pixel; for a 5x5 ROI this is (2,2).
				System.Drawing.Color color = bitmap.GetPixel(bitmap.Width / 2, bitmap.Height / 2);
				return new Scalar(color.B, color.G, color.R);
			} catch (Exception) { }
			return new Scalar(0, 0, 255);
		}

		// 最もCIEDE2000出力の小さい近似色を検出し、近似色の名前と色と色差を返す
		public static (string, Scalar, double) get_closest_color(Scalar bgr) {
			Scalar LabColor = CIEDE2000.BGRToLab(bgr);
			string closestColorName = "";
			Scalar closestColor = new Scalar();
			// With an empty palette the result is ("", a zero Scalar, double.MaxValue). Because
			// the test is a strict <, ties keep the earlier palette entry.
			double closestC = double.MaxValue;
			foreach (CubeColor node in cube_color_palette.Data) {
				double c = CIEDE2000.ciede2000(LabColor, CIEDE2000.BGRToLab(node.color));
				if (c < closestC) {
					closestColorName = node.name;
					closestColor = node.color;
					closestC = c;
				}
			}
			return (closestColorName, closestColor, closestC);
		}

		// BGRの各色の近似値を回転記号に変換する
		public static string convert_bgr_to_notation(CubeCompos[] table, Scalar bgr) {
			string color_name = get_closest_color(bgr).Item1;
			var node = Array.Find(table, n => n.name == color_name);
			// The table's x/y positions form a cross-shaped net: row 0 column 1 is U, row 1
			// columns 0 to 3 are L, F, R, B, and row 2 column 1 is D. Any other position gives
			// "?".
			if (1 == node.x && node.y == 0) {
				return "U";
			}
			if (node.x == 0 && 1 == node.y) {
				return "L";
			}
			if (1 == node.x && 1 == node.y) {
				return "F";
			}
			if (2 == node.x && 1 == node.y) {
				return "R";
			}
			if (3 == node.x && 1 == node.y) {
				return "B";
			}
			if (1 == node.x && 2 == node.y) {
				return "D";
			}
			return "?";
		}

		public static void set_cube_color_pallete(ColorList palette) {
			// Writes each entry into the existing calibrated palette by name instead of replacing
			// the palette object.
			foreach (CubeColor node in palette.Data) {
				cube_color_palette.Set(node.name, node.color);
			}
		}

		public static Scalar side_color(string name) {
			return prominent_color_palette.Get(name);
		}

		/// <summary>
		/// Returns false when there is no readable scan file. Otherwise it converts each side's
		/// letters into calibrated colours and stores the result only in memory through Config.
		/// </summary>
		static bool conv_result_state() {
			Dictionary<string, string[]> result_data = Config.get_result_data();
			if (result_data == null) {
				return false;
			}
			var state = new SideState();
			foreach (KeyValuePair<string, string[]> node in result_data) {
				var result = new Scalar[9];
				int index = 0;
				int color_table = 0;
				// A side may hold at most 9 letters. An unrecognised letter reuses the previous
				// letter's index, or index 0 at the start of a side.
				foreach (string n in node.Value) {
					switch (n) {
					case "F": color_table = 0; break;
					case "R": color_table = 1; break;
					case "B": color_table = 2; break;
					case "L": color_table = 3; break;
					case "D": color_table = 4; break;
					case "U": color_table = 5; break;
					}
					result[index++] = cube_color_palette.Get(Webcam.GridTable[color_table].name);
				}
				state.Set(node.Key, result);
			}
			return Config.save_result_state(state);
		}
	}
}
