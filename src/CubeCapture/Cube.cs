using System;
using System.Collections.Generic;
using System.Linq;

namespace CubeCapture
{
    /// <summary>
    /// One step of the layer method: the stage it works on and its rotation codes.
    /// </summary>
    public class SolutionStep
    {
        public StepCode StepCode { get; private set; }
        public int[] Steps { get; private set; }

        public SolutionStep(StepCode stepCode, int[] steps)
        {
            StepCode = stepCode;
            Steps = steps ?? new int[0];
        }
    }

    /// <summary>
    /// The cube as 48 facelet colours (face × 8 + k, k clockwise from the top left, centres not
    /// stored), with the checks of a scanned layout and the layer method.
    /// </summary>
    public class Cube
    {
        /// <summary>
        /// Colour names in face order D L F R B U.
        /// </summary>
        public static string[] FaceName;

        /// <summary>
        /// Webcam.GridTable index (FRONT RIGHT BACK LEFT DOWN UP) to face number.
        /// </summary>
        public static int[] FaceTable = { 2, 3, 4, 1, 0, 5 };

        /// <summary>
        /// Face numbers of the relative F R B L U D faces. Rows 0-3 hold face D up, rows 4-7 face
        /// U up; row i and row 4 + i have F, R, B, L in front.
        /// </summary>
        public static int[][] RelativeToColor =
        {
            new int[] { 2, 1, 4, 3, 0, 5 },
            new int[] { 3, 2, 1, 4, 0, 5 },
            new int[] { 4, 3, 2, 1, 0, 5 },
            new int[] { 1, 4, 3, 2, 0, 5 },
            new int[] { 2, 3, 4, 1, 5, 0 },
            new int[] { 3, 4, 1, 2, 5, 0 },
            new int[] { 4, 1, 2, 3, 5, 0 },
            new int[] { 1, 2, 3, 4, 5, 0 },
        };

        /// <summary>
        /// Text per StepCode, and per rotation code (3 × face + kind); UpdateTable fills them.
        /// </summary>
        public static string[] StepCodeName = new string[8];
        public static string[] ColorRotationName = new string[18];

        private static readonly string[] RotationMark = { "+90", "180", "-90" };

        // Facelets of each corner in clockwise order, the U or D facelet last.
        private static readonly int[][] CornerFacelets =
        {
            new int[] { 16, 10, 46 }, new int[] { 24, 18, 44 }, new int[] { 32, 26, 42 }, new int[] { 8, 34, 40 },
            new int[] { 12, 22, 0 }, new int[] { 20, 30, 2 }, new int[] { 28, 38, 4 }, new int[] { 36, 14, 6 },
        };

        private static readonly int[][] EdgeFacelets =
        {
            new int[] { 17, 45 }, new int[] { 19, 31 }, new int[] { 21, 1 }, new int[] { 23, 11 },
            new int[] { 25, 43 }, new int[] { 27, 39 }, new int[] { 29, 3 }, new int[] { 33, 41 },
            new int[] { 35, 15 }, new int[] { 37, 5 }, new int[] { 9, 47 }, new int[] { 13, 7 },
        };

        // Index of the facelet that fixes an edge's flip: on U or D, else on F or B.
        private static readonly int[] EdgeRef = { 1, 0, 1, 0, 1, 1, 1, 1, 0, 1, 1, 1 };

        // Piece groups of the layer method (indices into the tables above).
        private static readonly int[] DEdges = { 2, 6, 9, 11 };
        private static readonly int[] MidEdges = { 1, 3, 5, 8 };
        private static readonly int[] UEdges = { 0, 4, 7, 10 };
        private static readonly int[] DCorners = { 4, 5, 6, 7 };
        private static readonly int[] UCorners = { 0, 1, 2, 3 };

        private static readonly int[] CornerLookup = BuildLookup(CornerFacelets);
        private static readonly int[] EdgeLookup = BuildLookup(EdgeFacelets);

        // Moves[code][i]: the facelet whose colour comes to facelet i.
        private static readonly int[][] Moves = BuildMoves();

        private int[] _state = SolvedState();

        static Cube()
        {
            // The button map {4,3,0,1,2,5}, as SettingDlg and Settings.SetCNames use it.
            int[] order = { 4, 3, 0, 1, 2, 5 };
            var names = Properties.Settings.Default.ColorNames;
            FaceName = order.Select(i => names[i]).ToArray();
            UpdateTable();
        }

        /// <summary>
        /// Rebuilds the texts that name faces after FaceName has changed.
        /// </summary>
        public static void UpdateTable()
        {
            for (int code = 0; code < 18; code++)
            {
                ColorRotationName[code] = FaceName[code / 3] + RotationMark[code % 3];
            }
            string[] texts =
            {
                Properties.Resources.A_Edge, Properties.Resources.A_Corner, Properties.Resources.A_Layer2,
                Properties.Resources.A_Cross, Properties.Resources.A_Corner2, Properties.Resources.A_Corner3,
                Properties.Resources.A_Edge2, Properties.Resources.A_Comp
            };
            for (int i = 0; i < texts.Length; i++)
            {
                // {0} is the first layer's colour for the first two steps, else the last layer's.
                StepCodeName[i] = string.Format(texts[i], i < 2 ? FaceName[0] : FaceName[5]);
            }
        }

        /// <summary>
        /// The rotation codes as text, separated by spaces.
        /// </summary>
        public static string ColorCodesToText(int[] codes)
        {
            return string.Join(" ", codes.Select(c => ColorRotationName[c]));
        }

        /// <summary>
        /// A cube that can be turned without turning this one (a turn replaces the state array).
        /// </summary>
        public Cube Copy() => (Cube)MemberwiseClone();

        public int FaceColor(int facelet)
        {
            return _state[facelet];
        }

        /// <summary>
        /// Turns the faces by rotation codes.
        /// </summary>
        public void RotateArray(int[] codes)
        {
            _state = Apply(_state, codes);
        }

        /// <summary>
        /// Takes a scanned layout as the cube's state when a real cube can have it; otherwise
        /// throws ApplicationException saying what is wrong and keeps the state.
        /// </summary>
        public void TestUserColorArray(int[] colors)
        {
            int[] count = new int[6];
            int missing = 0;
            foreach (int c in colors)
            {
                if (c < 0 || 5 < c)
                {
                    missing++;
                }
                else
                {
                    count[c]++;
                }
            }
            if (0 < missing)
            {
                throw Error(Properties.Resources.A_Color2, missing);
            }
            for (int c = 0; c < 6; c++)
            {
                if (8 != count[c])
                {
                    throw Error(Properties.Resources.A_Color, FaceName[c], count[c]);
                }
            }

            // Which piece sits at each place, and its twist or flip.
            int[] cornerPerm = new int[8];
            int twist = 0;
            bool[] used = new bool[8];
            for (int p = 0; p < 8; p++)
            {
                int[] f = CornerFacelets[p];
                int found = CornerLookup[(colors[f[0]] * 6 + colors[f[1]]) * 6 + colors[f[2]]];
                if (found < 0)
                {
                    throw Error(Properties.Resources.A_UnCorner, FaceName[colors[f[0]]], FaceName[colors[f[1]]], FaceName[colors[f[2]]]);
                }
                if (used[found / 3])
                {
                    throw Error(Properties.Resources.A_Corner4, FaceName[colors[f[0]]], FaceName[colors[f[1]]], FaceName[colors[f[2]]]);
                }
                used[found / 3] = true;
                cornerPerm[p] = found / 3;
                twist += found % 3;
            }

            int[] edgePerm = new int[12];
            int flip = 0;
            used = new bool[12];
            for (int p = 0; p < 12; p++)
            {
                int[] f = EdgeFacelets[p];
                int found = EdgeLookup[colors[f[0]] * 6 + colors[f[1]]];
                if (found < 0)
                {
                    throw Error(Properties.Resources.A_UnEdge, FaceName[colors[f[0]]], FaceName[colors[f[1]]]);
                }
                int piece = found / 2;
                if (used[piece])
                {
                    throw Error(Properties.Resources.A_Edge3, FaceName[colors[f[0]]], FaceName[colors[f[1]]]);
                }
                used[piece] = true;
                edgePerm[p] = piece;
                int home = EdgeFacelets[piece][EdgeRef[piece]] / 8;
                flip += colors[f[EdgeRef[p]]] == home ? 0 : 1;
            }

            if (0 != twist % 3)
            {
                throw Error(Properties.Resources.A_Rotate);
            }
            if (0 != flip % 2)
            {
                throw Error(Properties.Resources.A_Rotate2);
            }
            if (Parity(cornerPerm) != Parity(edgePerm))
            {
                throw Error(Properties.Resources.A_Move);
            }
            _state = (int[])colors.Clone();
        }

        /// <summary>
        /// Colours read in table order (base 6) to piece × n + turn, where the colour of the
        /// piece's facelet j is read at (j + turn) % n; -1 where no piece has them.
        /// </summary>
        private static int[] BuildLookup(int[][] table)
        {
            int n = table[0].Length;
            int[] lookup = Enumerable.Repeat(-1, n == 3 ? 216 : 36).ToArray();
            for (int piece = 0; piece < table.Length; piece++)
            {
                for (int turn = 0; turn < n; turn++)
                {
                    int key = 0;
                    for (int i = 0; i < n; i++)
                    {
                        key = key * 6 + table[piece][(i - turn + n) % n] / 8;
                    }
                    lookup[key] = piece * n + turn;
                }
            }
            return lookup;
        }

        private static ApplicationException Error(string format, params object[] args)
        {
            return new ApplicationException(string.Format(format, args));
        }

        private static bool Parity(int[] perm)
        {
            bool odd = false;
            for (int i = 0; i < perm.Length; i++)
            {
                for (int j = i + 1; j < perm.Length; j++)
                {
                    if (perm[j] < perm[i])
                    {
                        odd = !odd;
                    }
                }
            }
            return odd;
        }

        #region Layer method

        // Each stage: the algorithms in relative notation, and whether a turn of the relative U
        // face may come first. StepCode order; a step is one or two of these (see Search).
        private static readonly (string[] algs, bool preTurn)[] Stages =
        {
            // D edges: F brings an edge down; the others lift or flip one and keep the rest.
            (new[] { "F", "F'", "F2", "R' F R", "L F' L'", "R U R'", "L' U' L" }, true),
            // D corners, into the front right slot.
            (new[] { "R U R'", "R U' R'", "F' U' F", "F' U F", "R U2 R' U' R U R'" }, true),
            // Middle edges from UF into the right or left slot.
            (new[] { "U R U' R' U' F' U F", "U' L' U L U F U' F'" }, true),
            // U cross: the colour of U up on its four edges.
            (new[] { "F R U R' U' F'", "F U R U' R' F'" }, true),
            // U corners to their places: a 3-cycle and its inverse.
            (new[] { "U R U' L' U R' U' L", "L' U R U' L U R' U'" }, true),
            // U corners turned: one corner twisted at the front right and another back after a
            // turn of U; or Sune and its mirror, then the turn of U that puts the corners back.
            (new[] { "R' D' R D R' D' R D U D' R' D R D' R' D R U'",
                     "R' D' R D R' D' R D U2 D' R' D R D' R' D R U2",
                     "R' D' R D R' D' R D U' D' R' D R D' R' D R U",
                     "D' R' D R D' R' D R U R' D' R D R' D' R D U'",
                     "D' R' D R D' R' D R U2 R' D' R D R' D' R D U2",
                     "D' R' D R D' R' D R U' R' D' R D R' D' R D U",
                     "R U R' U R U2 R' U", "R U R' U R U2 R' U2", "R U R' U R U2 R' U'",
                     "R U2 R' U' R U' R' U", "R U2 R' U' R U' R' U2", "R U2 R' U' R U' R' U'" }, false),
            // U edges to their places: a 3-cycle and its inverse.
            (new[] { "R U' R U R U R U' R' U' R2", "R2 U R U R' U' R' U' R' U R'" }, false),
        };

        // Candidate steps per stage: each algorithm with each side face in front, after each
        // turn of U.
        private static readonly Lazy<int[][][]> Macros = new Lazy<int[][][]>(() =>
            Stages.Select(stage =>
            {
                var list = new List<int[]>();
                string[] pre = stage.preTurn ? new[] { "", "U ", "U2 ", "U' " } : new[] { "" };
                for (int front = 0; front < 4; front++)
                {
                    foreach (var p in pre)
                    {
                        foreach (var alg in stage.algs)
                        {
                            // Face U (5) up: StepCtrl takes rows 4 to 7.
                            list.Add(Simplify(new StepCtrl(5, Relative(p + alg)).Steps(front)));
                        }
                    }
                }
                return list.ToArray();
            }).ToArray());

        /// <summary>
        /// The next step of the layer method, or CubeIsSolved with no steps.
        /// </summary>
        public SolutionStep NextSolutionStep()
        {
            for (int stage = 0; stage < Stages.Length; stage++)
            {
                var now = Score(stage, _state);
                if (now.count == 4)
                {
                    continue;
                }
                int[] steps = Search(stage, now);
                if (steps == null)
                {
                    // A valid layout never comes here; it keeps the callers' loops from running on.
                    throw new InvalidOperationException($"No step found for {(StepCode)stage}");
                }
                return new SolutionStep((StepCode)stage, steps);
            }
            return new SolutionStep(StepCode.CubeIsSolved, new int[0]);
        }

        /// <summary>
        /// The shortest run of one or two candidate steps that makes progress, the larger gain
        /// first among runs of equal length. Progress: this stage further on, earlier stages and
        /// the pieces already done in it kept.
        /// </summary>
        private int[] Search(int stage, (bool ok, int count, int mask) now)
        {
            int[][] macros = Macros.Value[stage];
            int[] best = null;
            int bestGain = 0;
            void Consider(int[] steps, int[] state)
            {
                var next = Score(stage, state);
                if (!next.ok || next.count <= now.count || (now.mask & next.mask) != now.mask)
                {
                    return;
                }
                int gain = next.count - now.count;
                if (best == null || steps.Length < best.Length || (steps.Length == best.Length && bestGain < gain))
                {
                    best = steps;
                    bestGain = gain;
                }
            }

            foreach (var m in macros)
            {
                Consider(m, Apply(_state, m));
            }
            if (best != null)
            {
                return best;
            }
            foreach (var m1 in macros)
            {
                int[] first = Apply(_state, m1);
                if (!Score(stage, first).ok)
                {
                    continue;
                }
                foreach (var m2 in macros)
                {
                    Consider(Simplify(m1.Concat(m2).ToArray()), Apply(first, m2));
                }
            }
            return best;
        }

        /// <summary>
        /// ok: the earlier stages stay done. count: how far this stage is, 4 when done. mask: the
        /// pieces done, which a step must keep (0 where pieces may move).
        /// </summary>
        private static (bool ok, int count, int mask) Score(int stage, int[] s)
        {
            int dEdges = Solved(s, DEdges, EdgeFacelets);
            int dCorners = Solved(s, DCorners, CornerFacelets);
            int mid = Solved(s, MidEdges, EdgeFacelets);
            bool f2l = dEdges == 15 && dCorners == 15 && mid == 15;
            int upEdges = UEdges.Count(e => s[EdgeFacelets[e][1]] == 5);
            int upCorners = UCorners.Count(c => s[CornerFacelets[c][2]] == 5);
            switch (stage)
            {
                case 0:
                    return (true, Bits(dEdges), dEdges);
                case 1:
                    return (dEdges == 15, Bits(dCorners), dCorners);
                case 2:
                    return (dEdges == 15 && dCorners == 15, Bits(mid), mid);
                case 3:
                    return (f2l, upEdges, 0);
                case 4:
                    {
                        // Corners move by 3-cycles, so an odd order needs a turn of U first.
                        int[] perm = UCorners.Select(p => Array.FindIndex(CornerFacelets, q =>
                            q.Select(f => f / 8).OrderBy(x => x).SequenceEqual(
                                CornerFacelets[p].Select(f => s[f]).OrderBy(x => x)))).ToArray();
                        int placed = Enumerable.Range(0, 4).Count(i => perm[i] == UCorners[i]);
                        return (f2l && upEdges == 4, Parity(perm) ? -1 : placed, 0);
                    }
                case 5:
                    {
                        bool placed = UCorners.All(p => CornerFacelets[p].Select(f => s[f]).OrderBy(x => x)
                            .SequenceEqual(CornerFacelets[p].Select(f => f / 8).OrderBy(x => x)));
                        return (f2l && upEdges == 4 && placed, upCorners, 0);
                    }
                default:
                    {
                        int uEdges = Solved(s, UEdges, EdgeFacelets);
                        return (f2l && Solved(s, UCorners, CornerFacelets) == 15, Bits(uEdges), uEdges);
                    }
            }
        }

        // Bit i set when piece group[i] is in place and turned right.
        private static int Solved(int[] s, int[] group, int[][] facelets)
        {
            int mask = 0;
            for (int i = 0; i < group.Length; i++)
            {
                if (facelets[group[i]].All(f => s[f] == f / 8))
                {
                    mask |= 1 << i;
                }
            }
            return mask;
        }

        private static int Bits(int mask)
        {
            int n = 0;
            for (; mask != 0; mask &= mask - 1)
            {
                n++;
            }
            return n;
        }

        /// <summary>
        /// Move text such as "R U' F2" to relative codes (F0 R1 B2 L3 U4 D5).
        /// </summary>
        private static int[] Relative(string moves)
        {
            return moves.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(m => 3 * "FRBLUD".IndexOf(m[0]) + (m.EndsWith("2") ? 1 : m.EndsWith("'") ? 2 : 0))
                .ToArray();
        }

        /// <summary>
        /// Joins turns of the same face that follow each other.
        /// </summary>
        private static int[] Simplify(int[] codes)
        {
            var list = new List<int>();
            foreach (int code in codes)
            {
                int last = list.Count - 1;
                if (0 <= last && list[last] / 3 == code / 3)
                {
                    int quarters = (list[last] % 3 + 1 + code % 3 + 1) % 4;
                    list.RemoveAt(last);
                    if (0 < quarters)
                    {
                        list.Add(code / 3 * 3 + quarters - 1);
                    }
                }
                else
                {
                    list.Add(code);
                }
            }
            return list.ToArray();
        }

        #endregion

        private static int[] SolvedState()
        {
            return Enumerable.Range(0, 48).Select(f => f / 8).ToArray();
        }

        private static int[] Apply(int[] state, int[] codes)
        {
            int[] s = state;
            foreach (int code in codes)
            {
                int[] move = Moves[code];
                int[] next = new int[48];
                for (int i = 0; i < 48; i++)
                {
                    next[i] = s[move[i]];
                }
                s = next;
            }
            return s == state ? (int[])state.Clone() : s;
        }

        /// <summary>
        /// Builds the 18 turns from the facelet tables: a clockwise quarter turn takes the
        /// facelet at k on the face to k + 2, and each piece on the face with it.
        /// </summary>
        private static int[][] BuildMoves()
        {
            var moves = new int[18][];
            for (int face = 0; face < 6; face++)
            {
                // to[f]: where facelet f goes.
                int[] to = Enumerable.Range(0, 48).ToArray();
                for (int k = 0; k < 8; k++)
                {
                    to[face * 8 + k] = face * 8 + (k + 2) % 8;
                }
                foreach (var table in new[] { CornerFacelets, EdgeFacelets })
                {
                    int n = table[0].Length;
                    foreach (var piece in table)
                    {
                        int j = Array.FindIndex(piece, f => f / 8 == face);
                        if (j < 0)
                        {
                            continue;
                        }
                        int target = to[piece[j]];
                        var dest = table.First(p => p.Contains(target));
                        int m = Array.IndexOf(dest, target);
                        for (int r = 1; r < n; r++)
                        {
                            to[piece[(j + r) % n]] = dest[(m + r) % n];
                        }
                    }
                }
                int[] quarter = new int[48];
                for (int f = 0; f < 48; f++)
                {
                    quarter[to[f]] = f;
                }
                moves[face * 3] = quarter;
                moves[face * 3 + 1] = Compose(quarter, quarter);
                moves[face * 3 + 2] = Compose(moves[face * 3 + 1], quarter);
            }
            return moves;
        }

        // The turn a followed by b, both as source tables.
        private static int[] Compose(int[] a, int[] b)
        {
            return Enumerable.Range(0, 48).Select(i => a[b[i]]).ToArray();
        }
    }
}
