/*
 * Checks how scan state and the colour palette survive serialization, in both the current binary
 * layout and the old one, and how Webcam uses a scanned state. Each serialization test writes a
 * SideState and then a ColorList into one stream and reads them back in the same order, so each
 * reader must stop exactly where the next one starts. The Webcam test fills ResultState with a
 * scrambled cube's colours, then checks the validity tests and the written scan file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using OpenCvSharp;
using WebcamApp;
using Xunit;

namespace CubeCapture.Tests
{
    public class CaptureFileTests
    {
        static readonly string[] Letters = { "F", "R", "B", "L", "D", "U" };
        // Palette colours in GridTable order, FRONT RIGHT BACK LEFT DOWN UP.
        static readonly System.Drawing.Color[] Colors =
        {
            System.Drawing.Color.Red, System.Drawing.Color.Green, System.Drawing.Color.Orange,
            System.Drawing.Color.Blue, System.Drawing.Color.White, System.Drawing.Color.Yellow
        };

        /// <summary>
        /// OpenCV colours are in B, G, R order, so the palette colour i is flipped into that order;
        /// Bgr(0) is red as (0, 0, 255).
        /// </summary>
        static Scalar Bgr(int i) => new Scalar(Colors[i].B, Colors[i].G, Colors[i].R);

        [Fact]
        public void CaptureDataRoundTripsThroughSerialize()
        {
            var state = new SideState();
            // Every FRONT sticker gets a different colour, so a read that mixed up the order would
            // fail; i = 2 gives (2, 4, 253).
            state.Set("FRONT", Enumerable.Range(0, 9).Select(i => new Scalar(i, 2 * i, 255 - i)).ToArray());
            state.Set("UP", Enumerable.Repeat(new Scalar(0, 255, 255), 9).ToArray());
            var palette = Config.get_convert_color(Colors);

            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            state.Serialize(bw);
            palette.Serialize(bw);
            stream.Position = 0;
            var br = new BinaryReader(stream);
            var state2 = new SideState();
            var palette2 = new ColorList();
            state2.Deserialize(br);
            palette2.Deserialize(br);

            // The sides come back in the order they were set.
            Assert.Equal(new[] { "FRONT", "UP" }, state2.Data.Select(s => s.name));
            Assert.Equal(state.Get("FRONT"), state2.Get("FRONT"));
            Assert.Equal(state.Get("UP"), state2.Get("UP"));
            Assert.Equal(palette.Data.Select(c => (c.name, c.color)), palette2.Data.Select(c => (c.name, c.color)));
            // The readers consume exactly what the writers produced, with nothing left over.
            Assert.Equal(stream.Length, stream.Position);
        }

        /// <summary>
        /// Writes the fixed block that the old readers expect before a count, with count in that
        /// block's integer slot.
        /// </summary>
        static void OldHeader(BinaryWriter bw, int count)
        {
            bw.Write(new byte[18]); bw.Write("type"); bw.Write(0); bw.Write("1.0"); bw.Write((short)0);
            bw.Write(count); bw.Write(new byte[5]);
        }

        [Fact]
        public void OldLayoutIsReadByOldDeserialize()
        {
            var stream = new MemoryStream();
            var bw = new BinaryWriter(stream);
            OldHeader(bw, 1);                       // SideState: one side of nine packed colours
            bw.Write(new byte[18]); bw.Write("LEFT"); bw.Write(new byte[5]);
            bw.Write(new byte[18]); bw.Write(9); bw.Write((byte)1);
            // The packed values run from 0x102030 to 0x102038.
            for (int j = 0; j < 9; j++) bw.Write(0x102030 + j);
            bw.Write(new byte[5]);
            OldHeader(bw, 2);                       // ColorList: two swatches
            foreach (var (name, color) in new[] { ("FRONT", 0x1020FF), ("BACK", 0x00A5FF) })
            {
                bw.Write(new byte[18]); bw.Write(name); bw.Write(new byte[5]);
                OldHeader(bw, color);               // the colour block has the header's layout
            }
            stream.Position = 0;
            var br = new BinaryReader(stream);
            var state = new SideState();
            var palette = new ColorList();
            state.OldDeserialize(br);
            palette.OldDeserialize(br);

            Assert.Equal("LEFT", Assert.Single(state.Data).name);
            // The last packed value, 0x102038, unpacks with its highest byte as the first channel,
            // giving (0x10, 0x20, 0x38).
            Assert.Equal(new Scalar(0x10, 0x20, 0x38), state.Get("LEFT")[8]);
            // 0x1020FF, written in the count slot, unpacks the same way.
            Assert.Equal(new Scalar(0x10, 0x20, 0xFF), palette.Get("FRONT"));
            Assert.Equal(new Scalar(0x00, 0xA5, 0xFF), palette.Get("BACK"));
            Assert.Equal(stream.Length, stream.Position);
        }

        [NativeFact]
        public void WebcamBookkeepingChecksAndWritesTheScan()
        {
            // Uses a fresh path with no file behind it, so set_result_notation writes a new scan
            // file.
            Config.scandata_file = Path.GetTempFileName();
            File.Delete(Config.scandata_file);
            ColorDetection.__init__(Colors);
            var cam = new Webcam();
            var scan = new ScanCube().Apply(ScanCube.Scramble(7));
            // Letters is in GridTable order, so a letter's index is its palette index; for
            // example, "R" gives index 1, which is green.
            Scalar[] Side(int f) => scan.Faces[f].Select(l => Bgr(Letters.ToList().IndexOf(l))).ToArray();
            for (int f = 0; f < 6; f++) cam.ResultState.Set(Webcam.GridTable[f].name, Side(f));

            Assert.True(cam.scanned_successfully());
            Assert.False(cam.state_already_solved());
            Assert.True(cam.set_result_notation());
            Dictionary<string, string[]> read = Config.get_result_data();
            // The letters read back from the file under each side name equal the scanned stickers.
            for (int f = 0; f < 6; f++) Assert.Equal(scan.Faces[f], read[ScanCube.Sides[f]]);

            var bad = Side(0);
            bad[0] = Bgr(5);                        // ten of one colour, eight of another
            cam.ResultState.Set("FRONT", bad);
            Assert.False(cam.scanned_successfully());

            // Every side has a single colour, which is the solved state.
            for (int f = 0; f < 6; f++) cam.ResultState.Set(Webcam.GridTable[f].name, Enumerable.Repeat(Bgr(f), 9).ToArray());
            Assert.True(cam.state_already_solved());
        }
    }
}
