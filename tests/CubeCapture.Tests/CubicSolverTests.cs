/*
 * Runs the two-phase solver in two ways: CaptureConvert, which reads a scan file written by
 * ScanCube.Save, and CubicSolver.Solver, which takes a 55-slot sticker block directly. Solutions
 * are applied to the same ScanCube to prove that they solve it, and faults made by swapping
 * stickers must come back as messages. A table folder is cleared and used again to show that the
 * next search still solves.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace CubeCapture.Tests
{
    /// <summary>The two-phase search (src/CubicSolver), called as the two CaptureConvert classes call it.</summary>
    public class CubicSolverTests
    {
        // The 55-slot array of the search: slot 0 unused, then the faces in ScanCube.Sides order.
        static string[] Block(ScanCube cube)
        {
            // 1 + 6 × 9 = 55 slots, and slot 0 stays null; RIGHT (f = 1), cell 0, lands in slot
            // 10.
            var block = new string[55];
            for (int f = 0; f < 6; f++)
                for (int i = 0; i < 9; i++)
                    block[1 + 9 * f + i] = cube.Faces[f][i];
            return block;
        }

        [Fact]
        public void SolutionSolvesScrambledCube()
        {
            // A 40-move scramble, longer than the default 25.
            var cube = new ScanCube().Apply(ScanCube.Scramble(7, 40));
            string file = cube.Save();
            try
            {
                var convert = new CubicSolver.CaptureConvert();
                // An empty string means the scan was solved, and a fault returns its message
                // instead.
                Assert.Equal("", convert.CubicSolver(file));

                string[] moves = convert.SolverCode.Split(' ');
                Assert.All(moves, m => Assert.Matches("^[UDLRFB][2']?$", m));
                Assert.InRange(moves.Length, 1, 30);
                Assert.True(cube.Apply(convert.SolverCode).IsSolved);

                // The moves that SaveHtml lists: the same faces and turns as the text.
                var listed = CaptureConvert.Command(convert.SolverCode);
                // Each move maps to its face and a turn: "2" gives 180, "'" gives -90, and
                // otherwise 90, so "R'" gives ('R', -90).
                Assert.Equal(moves.Select(m => (m[0], m.EndsWith("2") ? 180 : m.EndsWith("'") ? -90 : 90)), listed);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("flipped")]
        [InlineData("twisted")]
        public void ImpossibleCubeGivesMessage(string fault)
        {
            // The fault is made on the scrambled stickers, so the colour counts stay correct and
            // only the orientation is impossible.
            var cube = new ScanCube().Apply(ScanCube.Scramble(11));
            string[] up = cube.Faces[5], front = cube.Faces[0], right = cube.Faces[1];
            if ("flipped" == fault)
                (up[7], front[1]) = (front[1], up[7]);      // the UF edge turned over
            else
                (up[8], right[0], front[2]) = (front[2], up[8], right[0]);  // the URF corner turned in place
            string file = cube.Save();
            try
            {
                var convert = new CubicSolver.CaptureConvert();
                // The returned message names the fault, using the same word as the test case.
                Assert.Contains(fault, convert.CubicSolver(file));
            }
            finally
            {
                File.Delete(file);
            }
            // The program's path: CubicSolver(folder).Solver(block) throws the message.
            var e = Assert.Throws<ApplicationException>(() => new CubicSolver.CubicSolver().Solver(Block(cube)));
            Assert.Contains(fault, e.Message);
        }

        [Fact]
        public void TableClearThenNextSearchSolves()
        {
            // A fresh random folder, so no table files from elsewhere are found there.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            try
            {
                string scramble = ScanCube.Scramble(3, 40);
                var cube = new ScanCube().Apply(scramble);
                Assert.True(cube.Apply(new CubicSolver.CubicSolver(folder).Solver(Block(cube))).IsSolved);
                // The search leaves its table files in the folder.
                Assert.NotEmpty(Directory.GetFiles(folder));

                CubicSolver.CubicSolver.TableClear(folder);
                Assert.Empty(Directory.GetFiles(folder));

                cube = new ScanCube().Apply(scramble);
                // After the clear, the search rebuilds its tables and still solves the same
                // scramble.
                Assert.True(cube.Apply(new CubicSolver.CubicSolver(folder).Solver(Block(cube))).IsSolved);
                Assert.NotEmpty(Directory.GetFiles(folder));
            }
            finally
            {
                // A recursive delete also removes the table files that were just written.
                Directory.Delete(folder, true);
            }
        }
    }
}
