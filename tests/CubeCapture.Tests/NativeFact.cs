using System.Runtime.InteropServices;
using Xunit;

// The jobs share static state (Config's files, the palette, Webcam.face_data): run one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CubeCapture.Tests
{
    /// <summary>
    /// A fact that needs OpenCV's native library, which is served here for linux-x64 only.
    /// </summary>
    public sealed class NativeFactAttribute : FactAttribute
    {
        public NativeFactAttribute()
        {
            if (RuntimeInformation.ProcessArchitecture != Architecture.X64)
                Skip = "OpenCV's native library (libOpenCvSharpExtern.so) is served for x64 only";
        }
    }
}
