/*
 * Fills in the colors of one or two unscanned cube faces by enumerating every way the missing
 * corners and edges can be completed, and keeps each completion the cube model accepts. The
 * constructor classifies which faces are missing. Predict calls Initialize to complete corners and
 * prune edges already seen, then enumerates edge-to-slot assignments by backtracking. It writes
 * each assignment into a working copy, tests it with Cube.TestUserColorArray and stores passing
 * results in the static Answers list. The static cancellation source lets Cancel stop a running
 * search, and SetFace pushes one chosen answer to the webcam's face_data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Linq;

namespace CubeCapture
{
	/// <summary>
	/// Colors are indices 0–5 and a negative value marks an unscanned facelet; face k owns facelets
	/// 8k to 8k+7, with even offsets on corners and odd offsets on edges.
	/// </summary>
	public class PredictSide
	{
		/// <summary>
		/// One row per FaceType value: the two faces the prediction covers. Rows 0–2 pair opposite
		/// faces, such as 5 and 0 in row 0; the later rows pair faces that share an edge.
		/// </summary>
		private static int[,] Face2 =		// vs Face
			{
				// FaceType
				{5, 0},		// 0 UD
				{2, 4},
				{1, 3},

				{0, 2},
				{0, 3},
				{0, 4},
				{0, 1},

				{5, 2},
				{5, 3},
				{5, 4},	// 9
				{5, 1},

				{1, 2},		// 11
				{1, 4},
				{3, 2},
				{3, 4}		// 14
			};

		/// <summary>
		/// Facelet indices of the eight corners; Initialize reads each triple in this order and
		/// treats it as cyclic.
		/// </summary>
		private int[,] cornerNo =
		{
			{16,10,46},
			{24,18,44},
			{32,26,42},
			{ 8,34,40},

			{12,22, 0},
			{20,30, 2},
			{28,38, 4},
			{36,14, 6}
		};

		/// <summary>
		/// Color triples of the eight corners. CornerSearch relies on the cyclic order inside each
		/// triple, and Initialize compares triples as sets to find corners no completed corner
		/// uses.
		/// </summary>
		private List<int[]> vCorner = new List<int[]>()
		{
			new int[]{ 2, 0, 1 },
			new int[]{ 0, 2, 3 },
			new int[]{ 5, 2, 1 },
			new int[]{ 2, 5, 3 },
			new int[]{ 4, 0, 3 },
			new int[]{ 0, 4, 1 },
			new int[]{ 4, 5, 1 },
			new int[]{ 5, 4, 3 },
		};

		/// <summary>
		/// Filled by EnumerateAssignments: per valid pair index, the slot index that pair took.
		/// Static, and cleared at the start of every Predict.
		/// </summary>
		private static List<int[]> _solutions = new List<int[]>();

		/// <summary>
		/// Color pairs of the twelve edges. Initialize and Predict remove pairs already present on
		/// scanned facelets, so what remains still has to be placed; the list is not restored
		/// afterwards.
		/// </summary>
		private List<int[]> vEdge = new List<int[]>()
		{
			new int[]{0,2},
			new int[]{0,3},
			new int[]{0,4},
			new int[]{0,1},

			new int[]{5,4},
			new int[]{5,3},
			new int[]{5,2},
			new int[]{5,1},

			new int[]{2,1},
			new int[]{2,3},
			new int[]{4,3},
			new int[]{4,1}
		};

		/// <summary>
		/// Two rows per FaceType, at 2t and 2t+1, loaded as _edge2 and _edge4. Entry i of the first
		/// row is an edge facelet on a covered face (entries 0–3 on the first face in Face2, 4–7 on
		/// the second), and entry i of the second row is the facelet paired with it. In the
		/// adjacent-face rows, entries 0 and 4 of the first row are the negated facelets of the
		/// shared edge (-21 stands for 21), and the second row holds -1 there.
		/// </summary>
		private List<List<int>> EdgePatterns = new List<List<int>>()
		{
			new List<int>{47,45,43,41,  7, 1, 3, 5 },
			new List<int>{ 9,17,25,33, 13,21,29,37 },

			new List<int>{21,19,17,23, 37,39,33,35 },
			new List<int>{ 1,31,45,11,  5,27,41,15 },

			new List<int>{13,11, 9,15, 29,31,25,27 },
			new List<int>{ 7,23,47,35,  3,19,43,39 },

			new List<int>{-1, 3, 5, 7,-21,23,17,19 },
			new List<int>{-1,29,37,13, -1,11,45,31 },

			new List<int>{-3, 5, 7, 1,-29,31,25,27 },
			new List<int>{-1,37,13,21, -1,19,43,39 },

			new List<int>{-5, 7, 1, 3,-37,39,33,35 },
			new List<int>{-1,13,21,29, -1,27,41,15 },

			new List<int>{-7, 1, 3, 5,-13,15, 9,11 },
			new List<int>{-1,21,29,37, -1,35,47,23 },

			new List<int>{-45,47,41,43,-17,19,21,23 },
			new List<int>{-1, 9,33,25, -1,31, 1,11 },

			new List<int>{-43,45,47,41,-25,27,29,31 },
			new List<int>{-1,17, 9,33, -1,39, 3,19 },

			new List<int>{-41,43,45,47,-33,35,37,39 },
			new List<int>{-1,25,17, 9, -1,15, 5,27 },

			new List<int>{-47,41,43,45, -9,11,13,15 },
			new List<int>{-1,33,25,17, -1,23, 7,35 },

			new List<int>{-11,13,15, 9,-23,17,19,21 },
			new List<int>{-1, 7,35,47, -1,45,31, 1 },

			new List<int>{-15, 9,11,13,-35,37,39,33 },
			new List<int>{-1,47,23, 7, -1, 5,27,41 },

			new List<int>{-31,25,27,29,-19,21,23,17 },
			new List<int>{-1,43,39, 3, -1, 1,11,45 },

			new List<int>{-27,29,31,25,-39,33,35,37 },
			new List<int>{-1, 3,19,43, -1,41,15, 5 }
		};

		/// <summary>
		/// Facelet index for each face (row) and 3×3 grid position (column), with -1 at the center.
		/// The offsets run round the border of the grid, corners even and edges odd.
		/// </summary>
		private int[,] CamFace =
		{
			{ 0, 1, 2, 7,-1, 3, 6, 5, 4 },
			{ 8, 9,10,15,-1,11,14,13,12 },
			{16,17,18,23,-1,19,22,21,20 },
			{24,25,26,31,-1,27,30,29,28 },
			{32,33,34,39,-1,35,38,37,36 },
			{40,41,42,47,-1,43,46,45,44 }
		};

		/// <summary>
		/// For the three opposite-face types, the four edges touching neither covered face, as
		/// facelet pairs; removing their colors leaves 8 of the 12 edges to place.
		/// </summary>
		private int[,,] EdgeOut1 =
		{
			{ { 15, 35 }, { 11, 23 }, { 31, 19 }, { 27, 39 }},
			{ {  7, 13 }, {  3, 29 }, { 47, 9 }, { 43, 25 }},
			{ {  1, 21 }, {  5, 37 }, { 41, 33 }, { 45, 17 }}
		};

		/// <summary>
		/// For the adjacent-face types, indexed from DF: the five edges touching neither covered
		/// face. Two adjacent faces cover seven edges, so seven pairs remain when neither face was
		/// scanned.
		/// </summary>
		private int[,,] EdgeOut2 =
		{
			{{ 9,47},{15,35},{25,43},{27,39},{33,41}},
			{{17,45},{23,11},{33,41},{35,15},{ 9,47}},
			{{25,43},{31,19},{ 9,47},{11,23},{17,45}},
			{{33,41},{39,27},{17,45},{19,31},{25,43}},
			{{29, 3},{27,39},{13, 7},{15,35},{37, 5}},
			{{37, 5},{35,15},{21, 1},{23,11},{13, 7}},
			{{13, 7},{11,23},{29, 3},{31,19},{21, 1}},
			{{21, 1},{19,31},{37, 5},{39,27},{29, 3}},
			{{43,25},{41,33},{ 3,29},{ 5,37},{39,27}},
			{{ 3,29},{ 1,21},{43,25},{45,17},{19,31}},
			{{ 7,13},{ 5,37},{47, 9},{41,33},{35,15}},
			{{47, 9},{45,17},{ 7,13},{ 1,21},{23,11}}
		};

		/// <summary>
		/// Created when Predict starts its search and disposed and nulled at the end, so Cancel has
		/// an effect only while a search is running.
		/// </summary>
		private static CancellationTokenSource _cts = null;

		/// <summary>
		/// Accepted results of 16 colors each: the eight border facelets of the first covered face,
		/// then those of the second, in GetFace order.
		/// </summary>
		private static List<int[]> _answer = new List<int[]>();
		public static List<int[]> Answers { get { return _answer; } }

		private Cube _cube;
		private int[] _faceArray;

		private FaceType _faceType;
		private List<int> _edge2, _edge4;
		/// <summary>
		/// True for the adjacent-face types, whose shared edge is placed through a wildcard slot.
		/// </summary>
		private bool _complexEdge;

		/// <summary>
		/// Alternative placement of two unresolved corners, saved as two {facelet, color, facelet,
		/// color} entries; Predict applies it after the first pass and reruns all solutions once.
		/// </summary>
		private List<int[]> _swapCorner = new List<int[]>();

		/// <summary>
		/// True while Predict is searching; set only after Initialize succeeds.
		/// </summary>
		public static bool UsedGuide { get; private set; } = false;

		/// <summary>
		/// faceArray is kept by reference. A pattern that CheckArray rejects throws
		/// ApplicationException.
		/// </summary>
		public PredictSide(Cube cube, int[] faceArray)
		{
			_cube = cube;
			_faceArray = faceArray;

			if (!CheckArray())
			{
				throw new ApplicationException("Unknown data!!");
			}
		}
		/// <summary>
		/// Tests only grid position 0 of each face. Each branch needs one or both of its faces
		/// negative and the other four non-negative, and the first match wins: with only U negative
		/// UD matches, while with U and F negative UD, FB and LR fail and DF matches.
		/// </summary>
		private bool CheckArray()
		{
			if (48 != _faceArray.Length)
			{
				return false;
			}

			int fU = _faceArray[CamFace[0, 0]];
			int fL = _faceArray[CamFace[1, 0]];
			int fF = _faceArray[CamFace[2, 0]];
			int fR = _faceArray[CamFace[3, 0]];
			int fB = _faceArray[CamFace[4, 0]];
			int fD = _faceArray[CamFace[5, 0]];

			if (((0 > fD) || (0 > fU)) && (0 <= fL) && (0 <= fF) && (0 <= fR) && (0 <= fB))
			{
				_faceType = FaceType.UD;
			}
			else if (((0 > fF) || (0 > fB)) && (0 <= fD) && (0 <= fR) && (0 <= fU) && (0 <= fL))
			{
				_faceType = FaceType.FB;
			}
			else if (((0 > fL) || (0 > fR)) && (0 <= fF) && (0 <= fU) && (0 <= fB) && (0 <= fD))
			{
				_faceType = FaceType.LR;
			}
			else if (((0 > fU) || (0 > fF)) && (0 <= fL) && (0 <= fD) && (0 <= fR) && (0 <= fB))
			{
				_faceType = FaceType.DF;
			}
			else if (((0 > fU) || (0 > fR)) && (0 <= fF) && (0 <= fD) && (0 <= fB) && (0 <= fL))
			{
				_faceType = FaceType.DR;
			}
			else if (((0 > fU) || (0 > fB)) && (0 <= fR) && (0 <= fD) && (0 <= fL) && (0 <= fF))
			{
				_faceType = FaceType.DB;
			}
			else if (((0 > fU) || (0 > fL)) && (0 <= fB) && (0 <= fD) && (0 <= fF) && (0 <= fR))
			{
				_faceType = FaceType.DL;
			}
			else if (((0 > fD) || (0 > fF)) && (0 <= fR) && (0 <= fU) && (0 <= fL) && (0 <= fB))
			{
				_faceType = FaceType.UF;
			}
			else if (((0 > fD) || (0 > fR)) && (0 <= fB) && (0 <= fU) && (0 <= fF) && (0 <= fL))
			{
				_faceType = FaceType.UR;
			}
			else if (((0 > fD) || (0 > fB)) && (0 <= fL) && (0 <= fU) && (0 <= fR) && (0 <= fF))
			{
				_faceType = FaceType.UB;
			}
			else if (((0 > fD) || (0 > fL)) && (0 <= fF) && (0 <= fU) && (0 <= fB) && (0 <= fR))
			{
				_faceType = FaceType.UL;
			}
			else if (((0 > fL) || (0 > fF)) && (0 <= fD) && (0 <= fR) && (0 <= fU) && (0 <= fB))
			{
				_faceType = FaceType.LF;
			}
			else if (((0 > fL) || (0 > fB)) && (0 <= fU) && (0 <= fR) && (0 <= fD) && (0 <= fF))
			{
				_faceType = FaceType.LB;
			}
			else if (((0 > fR) || (0 > fF)) && (0 <= fU) && (0 <= fL) && (0 <= fD) && (0 <= fB))
			{
				_faceType = FaceType.RF;
			}
			else if (((0 > fR) || (0 > fB)) && (0 <= fD) && (0 <= fL) && (0 <= fU) && (0 <= fF))
			{
				_faceType = FaceType.RB;
			}
			else
			{
				return false;
			}

			_complexEdge = FaceType.DF <= _faceType;
			return true;
		}

		/// <summary>
		/// Returns false only when Initialize cannot settle the corners; otherwise it returns true,
		/// even after a cancel. It reports a running count per tested candidate, then CANCEL or an
		/// END line with accepted and tested totals.
		/// </summary>
		public async Task<bool> Predict(IProgress<string> prg)
		{
			int[] resultFace = Initialize();
			if (null == resultFace)
			{
				return false;
			}

			UsedGuide = true;
			_cts = new CancellationTokenSource();

			// If the first covered face was scanned (judged by entry 1), its edges are already
			// known, so their pairs are dropped in either orientation; negative shared-edge
			// entries are skipped.
			if (0 <= _faceArray[_edge2[1]])
			{
				for (int i = 0; i < 4; i++)
				{
					if (_edge2[i] >= 0)
					{
						int a = _faceArray[_edge2[i]];
						int b = _faceArray[_edge4[i]];

						var remove = vEdge.Find((int[] n) => { return (a == n[0]) && (b == n[1]) || ((a == n[1]) && (b == n[0])); });
						if (null != remove)
						{
							vEdge.Remove(remove);
						}
					}
				}
			}

			// The same check for the second covered face, entries 4–7.
			if (0 <= _faceArray[_edge2[5]])
			{
				for (int i = 4; i < 8; i++)
				{
					if (_edge2[i] >= 0)
					{
						int a = _faceArray[_edge2[i]];
						int b = _faceArray[_edge4[i]];

						var remove = vEdge.Find((int[] n) => { return (a == n[0]) && (b == n[1]) || ((a == n[1]) && (b == n[0])); });
						if (null != remove)
						{
							vEdge.Remove(remove);
						}
					}
				}
			}

			List<int> slots = new List<int>();
			// Both facelets of the shared edge are unknown, so slot 0 is a wildcard that any pair
			// may take.
			if (_complexEdge)
			{
				slots.Add(-1);
			}

			// Every other slot is the known partner color beside an unknown edge facelet, added
			// only for an unscanned face; the edge table built below maps slot numbers back to
			// facelets.
			for (int i = 0; i < 8; i++)
			{
				if (_edge2[i] >= 0)
				{
					if ((0 > _faceArray[_edge2[1]]) && (i < 4))
					{
						slots.Add(_faceArray[_edge4[i]]);
					}
					if ((0 > _faceArray[_edge2[5]]) && (4 <= i))
					{
						slots.Add(_faceArray[_edge4[i]]);
					}
				}
			}

			// Kept in vEdge order, so pair i of a solution is vEdge[i].
			List<(int, int)> validPairs = new List<(int, int)>();
			foreach (var v in vEdge)
			{
				validPairs.Add((v[0], v[1]));
			}

			// 配列を初期化
			int[] assignment = new int[validPairs.Count];
			bool[] usedSlots = new bool[slots.Count];

			_answer.Clear();
			_solutions.Clear();

			// 再帰探索スタート
			EnumerateAssignments(0, validPairs, slots, assignment, usedSlots);

			// The enumeration above ran synchronously before this first await, and the checking
			// loop runs after it.
			await Task.Delay(2);

			bool stop = false;
			int count = 0;

			// With the first face scanned its slots are absent, so slot numbers refer to entries
			// 4–7: with D known in UD, slot 2 maps to edge[6], facelet 3.
			int swing = 0 <= _faceArray[_edge2[1]] ? 4 : 0;
			int[] edge = new int[8];

			// With seven pairs both adjacent faces are unscanned, giving the wildcard plus six
			// partner colors, so edge is compacted to match: 0 is the wildcard and 1–6 are _edge2
			// entries 1–3 and 5–7.
			if ((_complexEdge) && (7 == validPairs.Count))
			{
				edge[0] = -1;
				edge[1] = _edge2[1];
				edge[2] = _edge2[2];
				edge[3] = _edge2[3];

				edge[4] = _edge2[5];
				edge[5] = _edge2[6];
				edge[6] = _edge2[7];
			}
			else
			{
				Array.Copy(_edge2.ToArray(), edge, 8);
			}

			List<int[]> enAntipodal = new List<int[]>();

			do
			{
				foreach (var solution in _solutions)
				{
					for (int i = 0; i < validPairs.Count; i++)
					{
						int no = solution[i];
						// Destination facelet of pair i; any negative value means the pair took
						// the wildcard.
						int f = edge[no + swing];

						if (f < 0)
						{
							// One orientation of the shared edge is written now, and the flipped
							// one is queued in enAntipodal for a second test.
							resultFace[-(_edge2[0])] = vEdge[i][1];
							resultFace[-(_edge2[4])] = vEdge[i][0];

							enAntipodal.Add(new int[] { -(_edge2[0]), vEdge[i][0] });
							enAntipodal.Add(new int[] { -(_edge2[4]), vEdge[i][1] });
						}
						else
						{
							// The slot already shows one of the pair's colors, so the unknown
							// facelet gets the other: slot color 2 with pair (0,2) writes 0.
							resultFace[f] = (slots[no] == vEdge[i][0]) ? vEdge[i][1] : vEdge[i][0];
						}
					}

					while (true)
					{
						if (_cts.Token.IsCancellationRequested)
						{
							stop = true;
							break;
						}

						// The 16 border colors are packed, skipping the center: the first face
						// goes to result[0..7] and the second to result[8..15].
						if (FaceCheck(resultFace))
						{
							int[] result = new int[16];

							int n = 0;
							int p = 0;

							for (; n < 9; n++)
							{
								if (4 != n)
								{
									int x = GetFace(0, n);
									int y = GetFace(1, n);

									result[p] = resultFace[x];
									result[p + 8] = resultFace[y];

									p++;
								}
							}

							_answer.Add(result);
						}

						prg.Report($"{Properties.Resources.M_Stop} : {++count}");

						// get next answer
						if (0 >= enAntipodal.Count)
						{
							break;
						}

						// Applies the flipped shared edge and tests again. Clearing the queue ends
						// the loop on the next pass, so each solution is tested at most twice.
						resultFace[enAntipodal[0][0]] = enAntipodal[0][1];
						resultFace[enAntipodal[1][0]] = enAntipodal[1][1];
						enAntipodal.Clear();
					}

					if (stop)
					{
						break;
					}
				}

				if (stop)
				{
					break;
				}

				// Switches the two unresolved corners to the saved alternative and reruns every
				// solution; clearing _swapCorner limits this to one extra pass.
				if (0 < _swapCorner.Count)
				{
					var a = _swapCorner[0];
					resultFace[a[0]] = a[1];
					resultFace[a[2]] = a[3];

					var aa = _swapCorner[1];
					resultFace[aa[0]] = aa[1];
					resultFace[aa[2]] = aa[3];

					_swapCorner.Clear();
				}
				else
				{
					break;
				}
			}
			while (true);

			_cts.Dispose();
			_cts = null;

			if (stop)
			{
				prg.Report("CANCEL");
			}
			else
			{
				prg.Report($"END 成立:{_answer.Count} Total:{count:#,0}");
			}

			UsedGuide = false;

			return true;
		}
		/// <summary>
		/// Static, so it stops whichever search holds _cts; the loop checks the token before
		/// testing each candidate.
		/// </summary>
		public static void Cancel()
		{
			_cts?.Cancel();
		}
		/// <summary>
		/// Writes answer no into a copy of the scanned array in the same GetFace order used for
		/// packing, then passes it to SetData. An empty list, or no at or past the end, changes
		/// nothing.
		/// </summary>
		public void SetFace(int no)
		{
			if ((0 == _answer.Count) || (_answer.Count <= no))
			{
				return;
			}

			int[] result = CopyData();

			var answer = _answer[no];

			int i = 0;
			int p = 0;

			for (; i < 9; i++)
			{
				if (4 != i)
				{
					int x = GetFace(0, i);
					int y = GetFace(1, i);

					result[x] = answer[p];
					result[y] = answer[p + 8];

					p++;
				}
			}

			SetData(result);
		}
		/// <summary>
		/// Backtracking that gives each pair a distinct slot whose color matches either pair color
		/// or is the wildcard, and copies every complete assignment into _solutions. Pairs
		/// (0,2),(0,3) with slots [2,3] yield only [0,1]; with more pairs than slots nothing is
		/// recorded.
		/// </summary>
		private static void EnumerateAssignments(int pairIndex, List<(int, int)> validPairs, List<int> slots, int[] assignment, bool[] usedSlots)
		{
			// 全ペアを選択し終わったら1つの解が確定
			if (pairIndex == validPairs.Count)
			{
				// 結果を保存
				//선택결과
				int[] result = new int[assignment.Length];
				Array.Copy(assignment, result, assignment.Length);

				// 解を保存
				_solutions.Add(result);
				return;
			}

			// 現在のペアを取得
			var (targetVal1, targetVal2) = validPairs[pairIndex];

			// すべての slots を順次試す
			for (int i = 0; i < slots.Count; i++)
			{
				// もう使ったスロットはスキップ
				if (usedSlots[i]) continue;

				int slotVal = slots[i];

				// -1 の場合は targetVal1/targetVal2 のどちらでもOK とする
				if (-1 == slotVal || slotVal == targetVal1 || slotVal == targetVal2)
				{
					// 選択
					usedSlots[i] = true;
					assignment[pairIndex] = i;

					// 次のペアへ
					EnumerateAssignments(pairIndex + 1, validPairs, slots, assignment, usedSlots);

					// 戻す
					usedSlots[i] = false;
				}
			}
		}
		/// <summary>
		/// Facelet at grid position n on covered face f (0 or 1); position 4 gives -1, so callers
		/// skip it. For UD, f 0 is face 5 and n 3 gives 47.
		/// </summary>
		private int GetFace(int f, int n)
		{
			return CamFace[Face2[(int)_faceType, f], n];
		}
		private int[] CopyData()
		{
			int[] result = new int[_faceArray.Length];
			Array.Copy(_faceArray, result, result.Length);

			return result;
		}
		/// <summary>
		/// A corner with exactly one unknown facelet is filled by CornerSearch from the other two,
		/// in cyclic order. Incomplete corners are resolved only when there are exactly two and
		/// each known color occurs in an unused triple; otherwise the result is null. The method
		/// then loads the edge tables and prunes edges that touch neither covered face.
		/// </summary>
		private int[] Initialize()
		{
			int[] resultFace = CopyData();

			// so solution, swap corner
			List<(int, int, int, int)> faceError = new List<(int, int, int, int)>();

			List<int[]> faceValid = new List<int[]>();

			for (int i = 0; i < 8; i++)
			{
				int a = cornerNo[i, 0];
				int b = cornerNo[i, 1];
				int c = cornerNo[i, 2];

				int a1 = _faceArray[a];
				int b1 = _faceArray[b];
				int c1 = _faceArray[c];

				if ((0 <= a1) && (0 <= b1) && (0 <= c1))
				{
					faceValid.Add(new int[] { a1, b1, c1 });
				}
				else if ((0 <= a1) && (0 <= b1) && (0 > c1))
				{
					int s = CornerSearch(a1, b1);
					faceValid.Add(new int[] { a1, b1, s });
					resultFace[c] = s;
				}
				else if ((0 <= b1) && (0 <= c1) && (0 > a1))
				{
					int s = CornerSearch(b1, c1);
					faceValid.Add(new int[] { b1, c1, s });
					resultFace[a] = s;
				}
				else if ((0 <= c1) && (0 <= a1) && (0 > b1))
				{
					int s = CornerSearch(c1, a1);
					faceValid.Add(new int[] { c1, a1, s });
					resultFace[b] = s;
				}
				else
				{
					// bad answer
					faceError.Add((0 <= a1 ? a1 : 0 <= b1 ? b1 : c1, a, b, c));
				}
			}

			// Corner triples, compared as sets, that no completed corner matches.
			if (0 < faceError.Count)
			{
				var unUsed = new List<int[]>();

				foreach (var cornerAll in vCorner)
				{
					int find = faceValid.FindIndex((int[] n) => { return new HashSet<int>(n).SetEquals(cornerAll); });
					if (0 > find)
					{
						unUsed.Add(cornerAll);
					}
				}

				// same corner found
				int count = 0;
				foreach (var item in faceError)
				{
					if (0 <= unUsed.FindIndex((n) => { return (n[0] == item.Item1) || (n[1] == item.Item1) || (n[2] == item.Item1); }))
					{
						count++;
					}
				}

				// Requires exactly two incomplete corners, each matching an unused triple.
				if (count != faceError.Count || 2 != count)
				{
					return null;
				}

				int facet0 = faceError[0].Item1;
				int facet1 = faceError[1].Item1;

				List<int[]> findL = unUsed.FindAll((n) => { return (n[0] == facet0) || (n[1] == facet0) || (n[2] == facet0); });
				List<int[]> findR = unUsed.FindAll((n) => { return (n[0] == facet1) || (n[1] == facet1) || (n[2] == facet1); });

				if ((null == findL) || (null == findR))
				{
					return null;
				}

				var swapTemp = new List<int[]>();

				// Takes the first unused triple containing the known color, finds which facelet
				// holds it and fills the other two with the colors that follow it cyclically, then
				// records them in swapTemp. With the known color 0 on the second facelet and
				// triple {4,0,3}, the third facelet gets 3 and the first gets 4.
				Func<(int, int, int, int), int[]> select = (t) =>
				{
					int[] found = unUsed.Find((n) => { return (n[0] == t.Item1) || (n[1] == t.Item1) || (n[2] == t.Item1); });
					if (null == found)
					{
						return null;
					}

					// lock face
					int lock1 = _faceArray[t.Item2];
					int lock2 = _faceArray[t.Item3];
					int lock3 = _faceArray[t.Item4];

					if (lock1 == t.Item1)
					{
						if (t.Item1 == found[0])
						{
							resultFace[t.Item3] = found[1];
							resultFace[t.Item4] = found[2];
						}

						if (t.Item1 == found[1])
						{
							resultFace[t.Item3] = found[2];
							resultFace[t.Item4] = found[0];
						}

						if (t.Item1 == found[2])
						{
							resultFace[t.Item3] = found[0];
							resultFace[t.Item4] = found[1];
						}

						swapTemp.Add(new int[] { t.Item3, resultFace[t.Item3], t.Item4, resultFace[t.Item4] });
					}
					else if (lock2 == t.Item1)
					{
						if (t.Item1 == found[0])
						{
							resultFace[t.Item4] = found[1];
							resultFace[t.Item2] = found[2];
						}

						if (t.Item1 == found[1])
						{
							resultFace[t.Item4] = found[2];
							resultFace[t.Item2] = found[0];
						}

						if (t.Item1 == found[2])
						{
							resultFace[t.Item4] = found[0];
							resultFace[t.Item2] = found[1];
						}

						swapTemp.Add(new int[] { t.Item4, resultFace[t.Item4], t.Item2, resultFace[t.Item2] });
					}
					else if (lock3 == t.Item1)
					{
						if (t.Item1 == found[0])
						{
							resultFace[t.Item2] = found[1];
							resultFace[t.Item3] = found[2];
						}

						if (t.Item1 == found[1])
						{
							resultFace[t.Item2] = found[2];
							resultFace[t.Item3] = found[0];
						}

						if (t.Item1 == found[2])
						{
							resultFace[t.Item2] = found[0];
							resultFace[t.Item3] = found[1];
						}

						swapTemp.Add(new int[] { t.Item2, resultFace[t.Item2], t.Item3, resultFace[t.Item3] });
					}

					return found;
				};

				// Each corner fits two triples. The first arrangement goes to _swapCorner, then
				// faceError[1]'s triple is moved to the end of unUsed so Find picks the other;
				// that second arrangement stays in resultFace.
				if ((2 == findL.Count) && (2 == findR.Count))
				{
					var remove = select(faceError[1]);
					if (null != remove)
					{
						unUsed.Remove(remove);
					}

					select(faceError[0]);

					_swapCorner.Add(swapTemp[0]);
					_swapCorner.Add(swapTemp[1]);

					unUsed.Add(remove);

					remove = select(faceError[1]);
					if (null != remove)
					{
						unUsed.Remove(remove);
					}

					select(faceError[0]);
				}
				else if ((1 == findL.Count) && (2 == findR.Count))
				{
					// faceError[0] has a single candidate, so it is placed first and its triple
					// removed before faceError[1] chooses.
					var remove = select(faceError[0]);
					if (null != remove)
					{
						unUsed.Remove(remove);
					}

					select(faceError[1]);
				}
				else if ((2 == findL.Count) && (1 == findR.Count))
				{
					var remove = select(faceError[1]);
					if (null != remove)
					{
						unUsed.Remove(remove);
					}

					select(faceError[0]);
				}
				else
				{
					var remove = select(faceError[1]);
					if (null != remove)
					{
						unUsed.Remove(remove);
					}

					select(faceError[0]);
				}
			}

			// edge basic face
			int work = ((int)_faceType * 2);
			_edge2 = EdgePatterns[work];
			_edge4 = EdgePatterns[work + 1];

			// remove unused edge pair list
			int target = _complexEdge ? (int)_faceType - (int)FaceType.DF : (int)_faceType;
			// Opposite faces leave four untouched edges and adjacent faces five, and target
			// indexes the matching EdgeOut table.
			int setface = _complexEdge ? 5 : 4;
			var edgeOut = _complexEdge ? EdgeOut2 : EdgeOut1;

			for (int i = 0; i < setface; i++)
			{
				int x = _faceArray[edgeOut[target, i, 0]];
				int y = _faceArray[edgeOut[target, i, 1]];

				var remain = vEdge.Find((int[] n) => { return ((x == n[0]) && (y == n[1])) || ((x == n[1]) && (y == n[0])); });
				if (null != remain)
				{
					vEdge.Remove(remain);
				}
			}

			return resultFace;
		}

		/// <summary>
		/// Replaces the webcam's face_data with two 9-entry grids in Face2 order, translating
		/// border colors through color and taking centers from center; each border facelet must
		/// hold a color 0–5.
		/// </summary>
		private void SetData(int[] result)
		{
			WebcamApp.Webcam.face_data.Clear();

			int[] first = new int[9];
			int[] second = new int[9];

			// Converts this class's color index to the numbering face_data uses; for example, 2
			// becomes 0.
			int[] color =
			{
				4, 3, 0, 1, 2, 5
			};

			// Each row is color applied to the same Face2 row, so Face2 row 1 {2,4} gives {0,2}.
			int[,] center =
			{
				{ 5, 4 },		// 0 UD
				{ 0, 2 },
				{ 3, 1 },

				{ 4, 0 },
				{ 4, 1 },
				{ 4, 2 },
				{ 4, 3 },

				{ 5, 0 },
				{ 5, 1 },
				{ 5, 2 },	// 9
				{ 5, 3 },

				{ 3, 0 },		// 11
				{ 3, 2 },
				{ 1, 0 },
				{ 1, 2 }		// 14
			};

			for (int i = 0; i < 9; i++)
			{
				if (4 == i)
				{
					first[4] = center[(int)_faceType, 0];
					second[4] = center[(int)_faceType, 1];
				}
				else
				{
					first[i] = color[result[CamFace[Face2[(int)_faceType, 0], i]]];
					second[i] = color[result[CamFace[Face2[(int)_faceType, 1], i]]];
				}
			}

			WebcamApp.Webcam.face_data.Add(first);
			WebcamApp.Webcam.face_data.Add(second);
		}

		// enable find true
		private bool FaceCheck(int[] result)
		{
			// Only ApplicationException counts as rejection; any other exception passes through.
			try
			{
				_cube.TestUserColorArray(result);
				return true;
			}
			catch (ApplicationException)
			{
			}

			return false;
		}

		/// <summary>
		/// Returns the third color of the corner in which y directly follows x cyclically, or -1 if
		/// there is none. For x 0 and y 1, {2,0,1} matches at positions 1 and 2 and gives 2.
		/// </summary>
		private int CornerSearch(int x, int y)
		{
			int[] u = new int[] { x, y };

			foreach (var f in vCorner)
			{
				if (u.All((s) => f.Contains(s)))
				{
					for (int n = 0; n < 3; n++)
					{
						if ((u[0] == f[n % 3]) && (u[1] == f[(n + 1) % 3]))
						{
							var cp = f.Except(u);
							if (0 < cp.Count())
							{
								return cp.First();
							}
						}
					}
				}
			}

			return -1;
		}
	}
}
