using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WebcamApp;
using Xunit;
using Res = CubeCapture.Properties.Resources;

namespace CubeCapture.Tests
{
    /// <summary>
    /// The layer method (Cube, through PuzzleSolving as the program calls it) and PredictSide.
    /// </summary>
    public class CubeTests
    {
        // Face numbers D0 L1 F2 R3 B4 U5 and the letters the scan file uses for them.
        const string FaceLetters = "DLFRBU";
        // GridTable order, which is also the order of the slots of ScanCube.
        const string GridLetters = "FRBLDU";

        static string Move(int code) => FaceLetters[code / 3] + new[] { "", "2", "'" }[code % 3];

        static string TempFile(string ext) => Path.Combine(Path.GetTempPath(), $"cube-{Guid.NewGuid():N}{ext}");

        /// <summary>
        /// The 48-facelet array as PuzzleSolving reads a scan file; hidden slots give -1.
        /// </summary>
        static int[] FaceArray(ScanCube sc, params string[] hidden)
        {
            int[] cells = { 0, 1, 2, 5, 8, 7, 6, 3 };
            var result = new int[48];
            for (int slot = 0; slot < 6; slot++)
                for (int k = 0; k < 8; k++)
                    result[Cube.FaceTable[slot] * 8 + k] = hidden.Contains(ScanCube.Sides[slot])
                        ? -1 : FaceLetters.IndexOf(sc.Faces[slot][cells[k]]);
            return result;
        }

        [Fact]
        public void SaveTextAndSaveHtmlWriteSolutionsThatSolveTheScan()
        {
            Assert.Equal(StepCode.CubeIsSolved, new Cube().NextSolutionStep().StepCode);
            {
                string scramble = ScanCube.Scramble(17);
                new ScanCube().Apply(scramble).Save(TempFile(".json"));

                // Text: one numbered line of colour rotations per step, then the solved step and
                // the move count.
                var text = new PuzzleSolving();
                Assert.Equal(string.Empty, text.CubeCheck(Config.scandata_file));
                string txt = TempFile(".txt");
                text.SaveText(txt);
                string[] lines = File.ReadAllLines(txt).Where(l => l.Length > 0).ToArray();
                var moves = new List<string>();
                foreach (var line in lines)
                {
                    var m = Regex.Match(line, @"^\d+: (.+)$");
                    if (!m.Success) continue;
                    foreach (var name in m.Groups[1].Value.Split(' '))
                    {
                        int code = Array.IndexOf(Cube.ColorRotationName, name);
                        Assert.True(code >= 0, $"unknown move {name}");
                        moves.Add(Move(code));
                    }
                }
                Assert.True(new ScanCube().Apply(scramble).Apply(string.Join(" ", moves)).IsSolved);
                Assert.InRange(moves.Count, 1, 300);
                Assert.Equal(Cube.StepCodeName[(int)StepCode.CubeIsSolved], lines[lines.Length - 2]);
                Assert.Equal($"{Res.M_Total} {moves.Count}", lines[lines.Length - 1]);

                // HTML, from the same PuzzleSolving: the text left its cube as scanned. Each move
                // is a coloured square (s1..s6 in F R B L D U order) and a turn.
                string htm = TempFile(".html");
                text.SaveHtml(htm);
                string page = File.ReadAllText(htm);
                var turns = Regex.Matches(page, @"<s(\d)>■</s\d>(\+90|180|-90)").Cast<Match>()
                    .Select(m => "FRBLDU"[int.Parse(m.Groups[1].Value) - 1]
                        + new[] { "", "2", "'" }[Array.IndexOf(new[] { "+90", "180", "-90" }, m.Groups[2].Value)])
                    .ToList();
                Assert.Equal(moves, turns);
                Assert.Contains($"<h3>{Cube.StepCodeName[(int)StepCode.CubeIsSolved]}</h3>", page);
                Assert.Contains($"{Res.M_Total} {turns.Count}</h2>", page);
                File.Delete(txt);
                File.Delete(htm);
                File.Delete(Config.scandata_file);
            }
        }

        /// <summary>
        /// Each kind of fault, made on a solved cube (then scrambled where the message names no
        /// colour), is rejected with its message.
        /// </summary>
        [Theory]
        [InlineData("colour count")]
        [InlineData("unread face")]
        [InlineData("mirrored corner")]
        [InlineData("corner twice")]
        [InlineData("no such edge")]
        [InlineData("edge twice")]
        [InlineData("twisted corner")]
        [InlineData("flipped edge")]
        [InlineData("two edges swapped")]
        public void CubeCheckRejectsFaultyScans(string fault)
        {
            var sc = new ScanCube();
            string[] F = sc.Faces[0], R = sc.Faces[1], B = sc.Faces[2], L = sc.Faces[3], U = sc.Faces[5];
            string[] N = Cube.FaceName;
            string expected;
            bool scramble = false;
            switch (fault)
            {
                case "colour count":
                    F[0] = "R";
                    expected = string.Format(Res.A_Color, N[2], 7);
                    break;
                case "unread face":
                    for (int i = 0; i < 9; i++) U[i] = "?";
                    expected = string.Format(Res.A_Color2, 8);
                    break;
                case "mirrored corner":
                    (F[2], R[0]) = (R[0], F[2]);
                    expected = string.Format(Res.A_UnCorner, N[2], N[3], N[5]);
                    break;
                case "corner twice":
                    // UFL made a second UFR; the edge RB takes the L sticker so counts stay 8.
                    (F[0], L[2], R[5]) = ("R", "F", "L");
                    expected = string.Format(Res.A_Corner4, N[3], N[2], N[5]);
                    break;
                case "no such edge":
                    (F[1], U[1]) = (U[1], F[1]);
                    expected = string.Format(Res.A_UnEdge, N[5], N[5]);
                    break;
                case "edge twice":
                    (B[1], F[3]) = ("F", "B");
                    expected = string.Format(Res.A_Edge3, N[2], N[5]);
                    break;
                case "twisted corner":
                    (F[2], R[0], U[8]) = (R[0], U[8], F[2]);
                    expected = Res.A_Rotate;
                    scramble = true;
                    break;
                case "flipped edge":
                    (F[1], U[7]) = (U[7], F[1]);
                    expected = Res.A_Rotate2;
                    scramble = true;
                    break;
                default:
                    (F[1], U[7], R[1], U[5]) = (R[1], U[5], F[1], U[7]);
                    expected = Res.A_Move;
                    scramble = true;
                    break;
            }
            if (scramble)
            {
                // Turns keep the fault, so it is found wherever the pieces end up.
                sc.Apply(ScanCube.Scramble(fault.Length));
            }
            sc.Save(TempFile(".json"));
            try
            {
                string message = new PuzzleSolving().CubeCheck(Config.scandata_file);
                Assert.False(string.IsNullOrEmpty(expected));
                Assert.Equal(expected, message);
            }
            finally
            {
                File.Delete(Config.scandata_file);
            }
        }

        /// <summary>
        /// Collects the progress messages on the calling thread.
        /// </summary>
        class ProgressLog : IProgress<string>
        {
            public readonly List<string> Messages = new List<string>();
            public void Report(string value) => Messages.Add(value);
        }

        /// <summary>
        /// Hides the slots, predicts, and checks that the true faces are among the answers and
        /// that SetFace hands them to face_update as GridTable indices.
        /// </summary>
        static async Task PredictHidden(int seed, params string[] hidden)
        {
            var sc = new ScanCube().Apply(ScanCube.Scramble(seed));
            var ps = new PredictSide(new Cube(), FaceArray(sc, hidden));
            var log = new ProgressLog();
            Assert.True(await ps.Predict(log));
            Assert.StartsWith("END", log.Messages.Last());

            // Each answer: the first face's eight facelets, then the second's, cells 0..8
            // without the centre, as colour codes.
            int[] Cells(string side) => Enumerable.Range(0, 9).Where(i => i != 4)
                .Select(i => FaceLetters.IndexOf(sc.Faces[Array.IndexOf(ScanCube.Sides, side)][i])).ToArray();
            string[] order = hidden.Length == 2 ? hidden : new[] { hidden[0], "DOWN" };
            int[] truth = Cells(order[0]).Concat(Cells(order[1])).ToArray();
            int no = PredictSide.Answers.FindIndex(a => a.SequenceEqual(truth));
            Assert.True(no >= 0, $"{PredictSide.Answers.Count} answers, none true");

            Webcam.face_data.Clear();
            ps.SetFace(no);
            Assert.Equal(2, Webcam.face_data.Count);
            for (int f = 0; f < 2; f++)
            {
                int slot = Array.IndexOf(ScanCube.Sides, order[f]);
                Assert.Equal(ScanCube.Sides[slot], Webcam.GridTable[Webcam.face_data[f][4]].name);
                Assert.Equal(sc.Faces[slot].Select(s => GridLetters.IndexOf(s)), Webcam.face_data[f]);
            }
            Webcam.face_data.Clear();
        }

        [Fact]
        public Task PredictSideFindsOneHiddenFace() => PredictHidden(5, "UP");

        [Fact]
        public Task PredictSideFindsTwoNeighbouringHiddenFaces() => PredictHidden(8, "UP", "FRONT");
    }
}
