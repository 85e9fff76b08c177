// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ControlLibrary
{
    public static class DpiHelper
    {
        /// <summary>The DPI scale of the window with this handle (device pixels per DIP).</summary>
        public static DpiScale GetDpi(IntPtr hwnd)
        {
            return VisualTreeHelper.GetDpi(HwndSource.FromHwnd(hwnd).RootVisual);
        }
    }
}
