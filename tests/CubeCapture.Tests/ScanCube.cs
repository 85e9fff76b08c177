using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CubeCapture.Tests
{
    /// <summary>
    /// Test helper: a sticker cube in the scan-file layout (each face row by row as it lies in the
    /// net, U above F, D below F, L F R B left to right). Moves are worked out from 3D geometry so
    /// that they don't depend on the program's own tables.
    /// </summary>
    public class ScanCube
    {
        public static readonly string[] Sides = { "FRONT", "RIGHT", "BACK", "LEFT", "DOWN", "UP" };
        // Outward normal of each side, and the 3D directions of its columns and rows in the net.
        static readonly int[][] Normal = { V(0, 0, 1), V(1, 0, 0), V(0, 0, -1), V(-1, 0, 0), V(0, -1, 0), V(0, 1, 0) };
        static readonly int[][] Right = { V(1, 0, 0), V(0, 0, -1), V(-1, 0, 0), V(0, 0, 1), V(1, 0, 0), V(1, 0, 0) };
        static readonly int[][] Down = { V(0, -1, 0), V(0, -1, 0), V(0, -1, 0), V(0, -1, 0), V(0, 0, -1), V(0, 0, 1) };
        const string Letters = "FRBLDU";

        public string[][] Faces = Sides.Select((s, f) => Enumerable.Repeat(Letters[f].ToString(), 9).ToArray()).ToArray();

        static int[] V(int x, int y, int z) => new[] { x, y, z };

        static (int[] pos, int[] normal) Place(int face, int cell)
        {
            int r = cell / 3 - 1, c = cell % 3 - 1;
            var p = new int[3];
            for (int i = 0; i < 3; i++)
                p[i] = Normal[face][i] + c * Right[face][i] + r * Down[face][i];
            return (p, Normal[face]);
        }

        static (int face, int cell) Find(int[] pos, int[] normal)
        {
            int face = Array.FindIndex(Normal, n => n.SequenceEqual(normal));
            int c = Dot(pos, Right[face]) + 1, r = Dot(pos, Down[face]) + 1;
            return (face, r * 3 + c);
        }

        static int Dot(int[] a, int[] b) => a[0] * b[0] + a[1] * b[1] + a[2] * b[2];

        // A quarter turn clockwise seen facing the side: v -> (v.n)n + v x n.
        static int[] Turn(int[] v, int[] n) =>
            V(Dot(v, n) * n[0] + v[1] * n[2] - v[2] * n[1], Dot(v, n) * n[1] + v[2] * n[0] - v[0] * n[2],
                Dot(v, n) * n[2] + v[0] * n[1] - v[1] * n[0]);

        /// <summary>Turns one side a quarter clockwise, seen facing it.</summary>
        public void Quarter(char side)
        {
            int f = Letters.IndexOf(side);
            var next = Faces.Select(a => (string[])a.Clone()).ToArray();
            for (int face = 0; face < 6; face++)
                for (int cell = 0; cell < 9; cell++)
                {
                    var (p, n) = Place(face, cell);
                    if (Dot(p, Normal[f]) != 1) continue;
                    var (tf, tc) = Find(Turn(p, Normal[f]), Turn(n, Normal[f]));
                    next[tf][tc] = Faces[face][cell];
                }
            Faces = next;
        }

        /// <summary>Applies move text such as "R U' F2".</summary>
        public ScanCube Apply(string moves)
        {
            foreach (var m in moves.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int times = m.EndsWith("2") ? 2 : m.EndsWith("'") ? 3 : 1;
                for (int i = 0; i < times; i++) Quarter(m[0]);
            }
            return this;
        }

        public bool IsSolved => Faces.All(a => a.All(s => s == a[4]));

        /// <summary>Writes the scan file as the program does, through Config.save_result_data.</summary>
        public string Save(string path = null)
        {
            WebcamApp.Config.scandata_file = path ?? Path.GetTempFileName();
            var data = new Dictionary<string, string[]>();
            for (int f = 0; f < 6; f++) data[Sides[f]] = Faces[f];
            WebcamApp.Config.save_result_data(data);
            return WebcamApp.Config.scandata_file;
        }

        public static string Scramble(int seed, int length = 25)
        {
            var rnd = new Random(seed);
            var moves = new List<string>();
            for (int i = 0; i < length; i++)
                moves.Add(Letters[rnd.Next(6)] + new[] { "", "2", "'" }[rnd.Next(3)]);
            return string.Join(" ", moves);
        }
    }
}
