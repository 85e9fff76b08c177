// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>Start-up, settings and screen helpers.</summary>
    public static class Libs
    {
        /// <summary>
        /// True when the exe runs from a packaged (Store) install; localPath is then the
        /// package's LocalState folder, else empty.
        /// </summary>
        public static bool GetStoreLocal(string exe, string family, out string localPath)
        {
            localPath = string.Empty;
            var full = Path.GetFullPath(exe);
            if (full.IndexOf(@"\WindowsApps\", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            localPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "Packages", family, "LocalState");
            return true;
        }

        /// <summary>
        /// The options of the command line. When an argument is a URL with the given prefix
        /// (e.g. "cubecapture-args:/ja%20/hd:123"), url is that argument and the options are its
        /// rest, URL-decoded and split on spaces; otherwise url is empty and args are returned.
        /// </summary>
        public static string[] ArgumentSplit(string[] args, string urlPrefix, out string url)
        {
            url = args.FirstOrDefault(a => a.StartsWith(urlPrefix, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
            if (0 == url.Length)
            {
                return args;
            }
            return Uri.UnescapeDataString(url.Substring(urlPrefix.Length))
                .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        // The CheckValue overloads give def when the text is empty or doesn't parse.
        // The WPF Color overload lives in ColorValues: under Mono (tests) there is no WPF, and
        // resolving one overload makes Mono read the signatures of all the others.

        public static string CheckValue(this string text, string def)
        {
            return string.IsNullOrEmpty(text) ? def : text;
        }

        /// <summary>Parsed in the current culture, as the settings file is written.</summary>
        public static double CheckValue(this string text, double def)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out var v) ? v : def;
        }

        public static Version CheckValue(this string text, Version def)
        {
            return Version.TryParse(text, out var v) ? v : def;
        }

        /// <summary>Device pixels per DIP of the window (1.0 at 96 dpi).</summary>
        public static double GetDpiScale(Window window)
        {
            return VisualTreeHelper.GetDpi(window).DpiScaleX;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct MONITORINFO
        {
            public int cbSize;
            public RECT rcMonitor;
            public RECT rcWork;
            public int dwFlags;
        }

        private const int MONITOR_DEFAULTTONEAREST = 2;

        [DllImport("user32.dll")]
        private static extern IntPtr MonitorFromWindow(IntPtr hwnd, int flags);

        [DllImport("user32.dll")]
        private static extern bool GetMonitorInfo(IntPtr monitor, ref MONITORINFO info);

        [DllImport("user32.dll")]
        private static extern uint GetDpiForWindow(IntPtr hwnd);

        /// <summary>
        /// The work area of the window's monitor, in the window's DIPs (the caller compares it
        /// with window places).
        /// </summary>
        public static Rect GetScreen(IntPtr hwnd)
        {
            var info = new MONITORINFO { cbSize = Marshal.SizeOf<MONITORINFO>() };
            GetMonitorInfo(MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST), ref info);
            var dpi = GetDpiForWindow(hwnd);
            var scale = 0 == dpi ? 1.0 : dpi / 96.0;
            var w = info.rcWork;
            return new Rect(w.Left / scale, w.Top / scale, (w.Right - w.Left) / scale, (w.Bottom - w.Top) / scale);
        }
    }

    /// <summary>CheckValue for WPF colours, kept apart from Libs (see there).</summary>
    public static class ColorValues
    {
        /// <summary>"#RRGGBB", "#AARRGGBB" or a colour name.</summary>
        public static Color CheckValue(this string text, Color def)
        {
            try
            {
                return ColorConverter.ConvertFromString(text) is Color c ? c : def;
            }
            catch (Exception)
            {
                return def;
            }
        }
    }
}
