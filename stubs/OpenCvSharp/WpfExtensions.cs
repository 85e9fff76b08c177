// Stand-in for OpenCvSharp.WpfExtensions (OpenCvSharp's WPF bitmap converter), written for this repository from its callers.
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace OpenCvSharp.WpfExtensions
{
    public static class WriteableBitmapConverter
    {
        /// <summary>An 8-bit frame as a bitmap: 3 channels as Bgr24, 1 as Gray8.</summary>
        public static WriteableBitmap ToWriteableBitmap(this Mat src)
        {
            PixelFormat format;
            if (MatType.CV_8UC3 == src.Type())
            {
                format = PixelFormats.Bgr24;
            }
            else if (MatType.CV_8UC1 == src.Type())
            {
                format = PixelFormats.Gray8;
            }
            else
            {
                throw new ArgumentException($"Unsupported Mat type {src.Type()}", nameof(src));
            }
            int width = src.Width, height = src.Height;
            var bitmap = new WriteableBitmap(width, height, 96, 96, format, null);
            // Rows lie Step() bytes apart in the Mat, also in a sub-matrix, whose last row ends
            // before the step does.
            var stride = (int)src.Step();
            var size = stride * (height - 1) + width * src.Channels();
            bitmap.WritePixels(new Int32Rect(0, 0, width, height), src.Data, size, stride);
            return bitmap;
        }
    }
}
