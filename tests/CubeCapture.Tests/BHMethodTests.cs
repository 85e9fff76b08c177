using System.IO;
using Xunit;

namespace CubeCapture.Tests
{
    /// <summary>The BH-method stub (stubs/CubeSolver.cs), called as MainWindow.BHMethod calls it.</summary>
    public class BHMethodTests
    {
        // Seed 17 scrambles to an odd permutation, so its solution needs the parity fix; 3 doesn't.
        [Theory]
        [InlineData(3)]
        [InlineData(17)]
        public void SolutionSolvesScrambledCube(int seed)
        {
            var cube = new ScanCube().Apply(ScanCube.Scramble(seed));
            string file = cube.Save();
            try
            {
                var solver = new CubeSolver.CubeSolver();
                Assert.Equal("", solver.CubeCheck(WebcamApp.Config.scandata_file));

                string[] moves = solver.SolutiaCubului.Split(' ');
                // Only whole-face turns in the move text: a face letter, then nothing, 2 or '.
                Assert.All(moves, m => Assert.Matches("^[UDLRFB][2']?$", m));
                foreach (string m in moves)
                    cube.Apply(m);
                Assert.True(cube.IsSolved);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ColourMissingGivesMessage()
        {
            var cube = new ScanCube().Apply(ScanCube.Scramble(5));
            // Every sticker of the UP centre's colour but the centre itself reads as FRONT's.
            for (int f = 0; f < 6; f++)
                for (int k = 0; k < 9; k++)
                    if (cube.Faces[f][k] == "U" && !(f == 5 && k == 4))
                        cube.Faces[f][k] = "F";
            string file = cube.Save();
            try
            {
                var solver = new CubeSolver.CubeSolver();
                Assert.NotEqual("", solver.CubeCheck(WebcamApp.Config.scandata_file));
                Assert.Equal("", solver.SolutiaCubului);
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
