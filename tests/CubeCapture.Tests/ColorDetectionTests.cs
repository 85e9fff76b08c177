using System.IO;
using OpenCvSharp;
using WebcamApp;
using Xunit;

namespace CubeCapture.Tests
{
    public class ColorDetectionTests
    {
        // Palette colours in GridTable order, FRONT RIGHT BACK LEFT DOWN UP.
        static readonly System.Drawing.Color[] Colors =
        {
            System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Orange,
            System.Drawing.Color.Blue, System.Drawing.Color.White, System.Drawing.Color.Yellow
        };

        static void SetUpPalette()
        {
            // No scan file: __init__ then has no earlier result to convert. The calibrated
            // palette is set to the display colours, so no palette left by another test counts.
            Config.scandata_file = Path.GetTempFileName();
            File.Delete(Config.scandata_file);
            Config.setCalibrationColor(Config.get_convert_color(Colors));
            ColorDetection.__init__(Colors);
        }

        [Theory]
        [InlineData(40, 30, 200, "FRONT", 0, "F")]     // dark red
        [InlineData(40, 220, 235, "UP", 5, "U")]       // pale yellow
        public void CameraColourMatchesNearestPaletteColourAndItsFaceLetter(
            int b, int g, int r, string side, int index, string letter)
        {
            SetUpPalette();
            var bgr = new Scalar(b, g, r);

            var (name, color, distance) = ColorDetection.get_closest_color(bgr);

            Assert.Equal(side, name);
            Assert.Equal(new Scalar(Colors[index].B, Colors[index].G, Colors[index].R), color);
            Assert.True(0 < distance);
            Assert.Equal(letter, ColorDetection.convert_bgr_to_notation(Webcam.GridTable, bgr));
        }

        [NativeFact]
        public void DominantColourIsTheCentrePixelOfAStickerPatch()
        {
            // A 7×4 patch cut from a larger frame, as Webcam samples a sticker; its centre pixel
            // (3, 2) differs from the rest.
            using (var frame = new Mat(20, 30, MatType.CV_8UC3, new Scalar(10, 20, 30)))
            using (var patch = frame[new Range(5, 9), new Range(8, 15)])
            {
                patch.Set(2, 3, new Vec3b(40, 150, 220));

                Assert.Equal(new Scalar(40, 150, 220), ColorDetection.get_dominant_color(patch));
            }
        }
    }
}
