// Stands in for CubeSolver.CubeSolver, the maker's BH-method library, which is not in the
// repository and which no registry serves. Written here from its one caller, MainWindow.BHMethod:
// CubeCheck(scanFile) returns "" or a message, and SolutiaCubului then holds the solution.
// A small working replacement, not the original: it solves blindfold-style, corners then edges,
// each piece sent home by setup moves, one fixed swap algorithm and the setup undone, with the
// parity fix between corners and edges. Only whole-face turns are written, in the move text of
// the developers' guide.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace CubeSolver
{
    public class CubeSolver
    {
        /// <summary>The solution found by the last CubeCheck that returned "".</summary>
        public string SolutiaCubului { get; private set; } = string.Empty;

        /// <summary>Reads the scan file; returns "" and sets SolutiaCubului, or returns why the cube can't exist.</summary>
        public string CubeCheck(string scanFile)
        {
            SolutiaCubului = string.Empty;
            string msg = ReadScan(scanFile, out int[] colour);
            if (msg.Length != 0)
                return msg;
            msg = Identify(colour, out int[] home);
            if (msg.Length == 0)
                SolutiaCubului = Solve(home);
            return msg;
        }

        // Stickers are numbered face × 9 + cell, faces in the scan order, cells row by row as they
        // lie in the net (U above F, D below F, L F R B left to right). A colour is the number of the
        // face whose centre has it.
        static readonly string[] Sides = { "FRONT", "RIGHT", "BACK", "LEFT", "DOWN", "UP" };
        const string Letters = "FRBLDU";
        static readonly int[][] Normal = { V(0, 0, 1), V(1, 0, 0), V(0, 0, -1), V(-1, 0, 0), V(0, -1, 0), V(0, 1, 0) };
        // The 3D directions of a face's columns (left to right) and rows (top to bottom) in the net.
        static readonly int[][] Across = { V(1, 0, 0), V(0, 0, -1), V(-1, 0, 0), V(0, 0, 1), V(1, 0, 0), V(1, 0, 0) };
        static readonly int[][] Down = { V(0, -1, 0), V(0, -1, 0), V(0, -1, 0), V(0, -1, 0), V(0, 0, -1), V(0, 0, 1) };

        static readonly int[][] Pos = new int[54][];
        // MoveTo[face × 3 + turns - 1][i]: where the sticker at i goes.
        static readonly int[][] MoveTo = new int[18][];
        // Each piece's stickers, the reference sticker first (U/D, else F/B), then a corner's others
        // anticlockwise seen from outside, the same sense for every corner.
        static readonly List<int[]> Corners = new List<int[]>(), Edges = new List<int[]>();
        static readonly int[][] PieceOf = new int[54][];

        // Corner swap: buffer ULB (its U sticker) with DFR (its R sticker), and UB with UL.
        // Edge swap: buffer UR (its U sticker) with UL, and UFR with UBR. Parity: UB with UL and UFR
        // with UBR, undoing the edge swap of an odd count of corner swaps and doing the corner swap
        // of the odd count of edge swaps to come.
        static readonly int[] CornerSwap = Parse("R U' R' U' R U R' F' R U R' U' R' F R");
        static readonly int[] EdgeSwap = Parse("R U R' U' R' F R2 U' R' U' R U R' F'");
        static readonly int[] Parity = Parse("R U R' F' R U2 R' U2 R' F R U R U2 R' U'");
        static readonly int CornerBuffer, EdgeBuffer;
        static readonly Dictionary<int, int[]> CornerSetup, EdgeSetup;

        static CubeSolver()
        {
            for (int i = 0; i < 54; i++)
            {
                int f = i / 9, r = i % 9 / 3 - 1, c = i % 3 - 1;
                Pos[i] = V(Normal[f][0] + c * Across[f][0] + r * Down[f][0],
                    Normal[f][1] + c * Across[f][1] + r * Down[f][1], Normal[f][2] + c * Across[f][2] + r * Down[f][2]);
            }
            for (int f = 0; f < 6; f++)
            {
                int[] quarter = new int[54];
                for (int i = 0; i < 54; i++)
                    quarter[i] = Dot(Pos[i], Normal[f]) == 1 ? Find(Turn(Pos[i], Normal[f]), Turn(Normal[i / 9], Normal[f])) : i;
                MoveTo[f * 3] = quarter;
                MoveTo[f * 3 + 1] = quarter.Select(x => quarter[x]).ToArray();
                MoveTo[f * 3 + 2] = quarter.Select(x => quarter[quarter[x]]).ToArray();
            }
            foreach (var group in Enumerable.Range(0, 54).Where(i => i % 9 != 4).GroupBy(i => Key(Pos[i])))
            {
                int[] p = group.OrderBy(i => Math.Abs(Normal[i / 9][1]) == 1 ? 0 : Math.Abs(Normal[i / 9][2]) == 1 ? 1 : 2).ToArray();
                if (p.Length == 3 && Det(Normal[p[0] / 9], Normal[p[1] / 9], Normal[p[2] / 9]) < 0)
                    p = new[] { p[0], p[2], p[1] };
                (p.Length == 3 ? Corners : Edges).Add(p);
                foreach (int i in p)
                    PieceOf[i] = p;
            }

            CornerBuffer = Sticker("ULB", 'U');
            EdgeBuffer = Sticker("UR", 'U');
            int[] cornerPair = Stickers("UB").Concat(Stickers("UL")).ToArray();
            int[] edgePair = Stickers("URF").Concat(Stickers("UBR")).ToArray();
            CornerSetup = Setups(CornerSwap, CornerBuffer, cornerPair);
            EdgeSetup = Setups(EdgeSwap, EdgeBuffer, edgePair);
            // The parity algorithm must do exactly the side effects of the two swaps.
            int[] side = Effect(CornerSwap), other = Effect(EdgeSwap), parity = Effect(Parity);
            for (int i = 0; i < 54; i++)
            {
                int want = cornerPair.Contains(i) ? side[i] : edgePair.Contains(i) ? other[i] : i;
                if (parity[i] != want)
                    throw new InvalidOperationException("The parity algorithm does not fit the swaps.");
            }
        }

        static string ReadScan(string scanFile, out int[] colour)
        {
            colour = new int[54];
            JObject data;
            try
            {
                data = JObject.Parse(File.ReadAllText(scanFile, Encoding.UTF8))["result_data"] as JObject;
            }
            catch (Exception ex)
            {
                return $"The scan file can't be read: {ex.Message}";
            }
            if (data == null)
                return "The scan file holds no result_data.";
            for (int f = 0; f < 6; f++)
            {
                if (!(data[Sides[f]] is JArray face))
                    return $"The {Sides[f]} face has not been scanned.";
                if (face.Count != 9)
                    return $"The {Sides[f]} face holds {face.Count} stickers, not 9.";
                for (int k = 0; k < 9; k++)
                {
                    string letter = face[k].Type == JTokenType.String ? (string)face[k] : "";
                    if (letter.Length != 1 || Letters.IndexOf(letter[0]) < 0)
                        return $"The {Sides[f]} face holds \"{face[k]}\", which names no face.";
                    colour[f * 9 + k] = Letters.IndexOf(letter[0]);
                }
                if (colour[f * 9 + 4] != f)
                    return $"The centre of the {Sides[f]} face is {Letters[colour[f * 9 + 4]]}, not {Letters[f]}.";
            }
            for (int f = 0; f < 6; f++)
            {
                int count = colour.Count(c => c == f);
                if (count != 9)
                    return $"{count} stickers have the colour of the {Sides[f]} centre, not 9.";
            }
            return string.Empty;
        }

        // home[i]: the sticker whose solved place is i's content. Checks that every piece exists and
        // appears once, and the twist, flip and swap parities.
        static string Identify(int[] colour, out int[] home)
        {
            home = Enumerable.Range(0, 54).ToArray();
            var found = new HashSet<int>();
            foreach (int[] p in Corners.Concat(Edges))
            {
                string kind = p.Length == 3 ? "corner" : "edge";
                string colours = string.Concat(p.Select(i => Letters[colour[i]]));
                int[][] n = p.Select(i => Normal[colour[i]]).ToArray();
                bool exists = n.Select(Axis).Distinct().Count() == p.Length && (p.Length == 2 || Det(n[0], n[1], n[2]) > 0);
                if (!exists)
                    return $"The {kind} at {string.Concat(p.Select(i => Letters[i / 9]))} has the colours {colours}: no {kind} has them.";
                int[] at = V(n.Sum(v => v[0]), n.Sum(v => v[1]), n.Sum(v => v[2]));
                for (int k = 0; k < p.Length; k++)
                    home[p[k]] = Find(at, n[k]);
                if (!found.Add(PieceOf[home[p[0]]][0]))
                    return $"Two {kind}s have the colours {colours}.";
            }
            int[] h = home; // a local function can't use an out parameter
            bool IsReference(int i) => PieceOf[h[i]][0] == h[i];
            if (Corners.Sum(p => Array.FindIndex(p, IsReference)) % 3 != 0)
                return "A corner is twisted: the cube can't be solved.";
            if (Edges.Count(p => !IsReference(p[0])) % 2 != 0)
                return "An edge is flipped: the cube can't be solved.";
            if (SwapParity(Corners, home) != SwapParity(Edges, home))
                return "Two pieces are swapped: the cube can't be solved.";
            return string.Empty;
        }

        // 0 or 1: the parity of the swaps that would put the pieces home.
        static int SwapParity(List<int[]> pieces, int[] home)
        {
            int[] to = pieces.Select(p => pieces.IndexOf(PieceOf[home[p[0]]])).ToArray();
            var seen = new bool[to.Length];
            int cycles = 0;
            for (int i = 0; i < to.Length; i++)
            {
                if (seen[i])
                    continue;
                cycles++;
                for (int j = i; !seen[j]; j = to[j])
                    seen[j] = true;
            }
            return (to.Length - cycles) % 2;
        }

        static string Solve(int[] home)
        {
            var moves = new List<int>();
            List<int> corners = Trace(home, Corners, CornerBuffer), edges = Trace(home, Edges, EdgeBuffer);
            foreach (int t in corners)
                moves.AddRange(CornerSetup[t].Concat(CornerSwap).Concat(Inverse(CornerSetup[t])));
            if (corners.Count % 2 != 0)
                moves.AddRange(Parity);
            foreach (int t in edges)
                moves.AddRange(EdgeSetup[t].Concat(EdgeSwap).Concat(Inverse(EdgeSetup[t])));
            return string.Join(" ", Simplify(moves).Select(m => Letters[m / 3] + new[] { "", "2", "'" }[m % 3]));
        }

        // The memo: the stickers the buffer's content is sent to, one swap each, traced on a copy in
        // which a swap exchanges just the two pieces. When the buffer holds its own piece, it is sent
        // to the first piece not solved (a new cycle; twisted corners and flipped edges go this way).
        static List<int> Trace(int[] start, List<int[]> pieces, int buffer)
        {
            int[] s = (int[])start.Clone();
            var targets = new List<int>();
            while (true)
            {
                int t = s[buffer];
                if (PieceOf[t] == PieceOf[buffer])
                {
                    int[] open = pieces.FirstOrDefault(p => p != PieceOf[buffer] && p.Any(i => s[i] != i));
                    if (open == null)
                        return targets;
                    t = open[0];
                }
                int[] a = PieceOf[buffer], b = PieceOf[t];
                int ia = Array.IndexOf(a, buffer), ib = Array.IndexOf(b, t);
                for (int k = 0; k < a.Length; k++)
                {
                    int x = a[(ia + k) % a.Length], y = b[(ib + k) % b.Length];
                    (s[x], s[y]) = (s[y], s[x]);
                }
                targets.Add(t);
            }
        }

        // For each sticker t of another piece of the buffer's kind: the shortest moves taking t to
        // the sticker that the swap exchanges with the buffer, leaving the buffer's piece and the
        // swap's other pair in place. Searched breadth first from that sticker with inverse setups.
        static Dictionary<int, int[]> Setups(int[] swap, int buffer, int[] pair)
        {
            int[] effect = Effect(swap);
            int target = effect[buffer];
            int[] tracked = PieceOf[buffer].Concat(pair).Concat(new[] { target }).ToArray();
            int last = tracked.Length - 1;
            int wanted = (PieceOf[buffer].Length == 3 ? Corners : Edges).Count * PieceOf[buffer].Length - PieceOf[buffer].Length;
            var setups = new Dictionary<int, int[]>();
            var seen = new HashSet<long> { Key(tracked) };
            var queue = new Queue<(int[] state, int[] moves)>();
            queue.Enqueue((tracked, new int[0]));
            while (queue.Count > 0 && setups.Count < wanted)
            {
                var (state, moves) = queue.Dequeue();
                bool held = true;
                for (int k = 0; k < last; k++)
                    held &= state[k] == tracked[k];
                if (held && !setups.ContainsKey(state[last]))
                    setups[state[last]] = Inverse(moves);
                for (int m = 0; m < 18; m++)
                {
                    if (moves.Length > 0 && moves[moves.Length - 1] / 3 == m / 3)
                        continue;
                    int[] next = state.Select(i => MoveTo[m][i]).ToArray();
                    if (seen.Add(Key(next)))
                        queue.Enqueue((next, moves.Concat(new[] { m }).ToArray()));
                }
            }
            return setups;
        }

        // Merges turns of one face, also across a turn of the opposite face.
        static List<int> Simplify(IEnumerable<int> moves)
        {
            var result = new List<int>();
            foreach (int m in moves)
            {
                int f = m / 3, at = result.Count - 1;
                if (at >= 0 && result[at] / 3 == (f < 4 ? (f + 2) % 4 : 9 - f))
                    at--;
                if (at < 0 || result[at] / 3 != f)
                {
                    result.Add(m);
                    continue;
                }
                int turns = (result[at] % 3 + m % 3 + 2) % 4;
                result.RemoveAt(at);
                if (turns != 0)
                    result.Insert(at, f * 3 + turns - 1);
            }
            return result;
        }

        static int[] Parse(string text) =>
            text.Split(' ').Select(m => Letters.IndexOf(m[0]) * 3 + (m.Length == 1 ? 0 : m[1] == '2' ? 1 : 2)).ToArray();

        static int[] Inverse(int[] moves) => Enumerable.Reverse(moves).Select(m => m / 3 * 3 + 2 - m % 3).ToArray();

        static int[] Effect(int[] moves)
        {
            int[] to = Enumerable.Range(0, 54).ToArray();
            foreach (int m in moves)
                to = to.Select(i => MoveTo[m][i]).ToArray();
            return to;
        }

        // The stickers of the piece named by its faces, and one of them.
        static int[] Stickers(string faces) =>
            PieceOf[Enumerable.Range(0, 54).First(i => i % 9 != 4 && faces.All(c => Dot(Pos[i], Normal[Letters.IndexOf(c)]) == 1)
                && Pos[i].Count(x => x != 0) == faces.Length)];

        static int Sticker(string faces, char face) => Stickers(faces).First(i => i / 9 == Letters.IndexOf(face));

        static int Find(int[] pos, int[] normal)
        {
            int f = Array.FindIndex(Normal, n => n.SequenceEqual(normal));
            return f * 9 + (Dot(pos, Down[f]) + 1) * 3 + Dot(pos, Across[f]) + 1;
        }

        // A quarter turn clockwise, seen facing the face with normal n: v -> (v.n)n + v × n.
        static int[] Turn(int[] v, int[] n) =>
            V(Dot(v, n) * n[0] + v[1] * n[2] - v[2] * n[1], Dot(v, n) * n[1] + v[2] * n[0] - v[0] * n[2],
                Dot(v, n) * n[2] + v[0] * n[1] - v[1] * n[0]);

        static int[] V(int x, int y, int z) => new[] { x, y, z };

        static int Dot(int[] a, int[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

        static int Axis(int[] v) => Array.FindIndex(v, x => x != 0);

        static int Det(int[] a, int[] b, int[] c) =>
            a[0] * (b[1] * c[2] - b[2] * c[1]) - a[1] * (b[0] * c[2] - b[2] * c[0]) + a[2] * (b[0] * c[1] - b[1] * c[0]);

        static long Key(int[] stickers) => stickers.Aggregate(0L, (k, i) => k * 64 + i + 1);
    }
}
