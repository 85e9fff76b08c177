// Stand-in for OpenCvSharp.Extensions (OpenCvSharp's System.Drawing converter), written for this repository from its callers.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace OpenCvSharp.Extensions
{
    public static class BitmapConverter
    {
        /// <summary>
        /// The Mat's pixels as a Bitmap: 8UC3 as Format24bppRgb (stored B, G, R as in the Mat),
        /// 8UC1 as Format8bppIndexed with a grey palette.
        /// </summary>
        public static Bitmap ToBitmap(Mat src)
        {
            PixelFormat format;
            if (MatType.CV_8UC3 == src.Type())
            {
                format = PixelFormat.Format24bppRgb;
            }
            else if (MatType.CV_8UC1 == src.Type())
            {
                format = PixelFormat.Format8bppIndexed;
            }
            else
            {
                throw new ArgumentException($"Unsupported Mat type {src.Type()}", nameof(src));
            }
            int width = src.Width, height = src.Height;
            var bitmap = new Bitmap(width, height, format);
            if (PixelFormat.Format8bppIndexed == format)
            {
                var palette = bitmap.Palette;
                for (int i = 0; i < 256; i++)
                {
                    palette.Entries[i] = Color.FromArgb(i, i, i);
                }
                bitmap.Palette = palette;
            }
            // Copied row by row: Bitmap rows are padded to 4 bytes, and a sub-matrix's rows lie
            // Step() bytes apart.
            var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, format);
            try
            {
                var row = new byte[width * src.Channels()];
                for (int y = 0; y < height; y++)
                {
                    Marshal.Copy(src.Ptr(y), row, 0, row.Length);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
            }
            finally
            {
                bitmap.UnlockBits(data);
            }
            return bitmap;
        }
    }
}
