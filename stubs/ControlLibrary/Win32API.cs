// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;

namespace ControlLibrary
{
    /// <summary>
    /// user32 calls and the window messages the program handles itself.
    /// </summary>
    public static class Win32API
    {
        public const int WM_COPYDATA = 0x004A;
        public const int WM_SYSCOMMAND = 0x0112;
        public const int SC_MOVE = 0xF010;
        public const int SC_MINIMIZE = 0xF020;
        private const int SC_MOUSEMENU = 0xF090;
        private const int SC_KEYMENU = 0xF100;
        private const int VK_SPACE = 0x20;

        public static readonly IntPtr DPI_AWARENESS_CONTEXT_PER_MONITOR_AWARE_V2 = (IntPtr)(-4);

        [StructLayout(LayoutKind.Sequential)]
        private struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            public IntPtr lpData;
        }

        [DllImport("user32.dll")]
        public static extern bool SetProcessDpiAwarenessContext(IntPtr value);

        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        public static extern bool IsWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, IntPtr processId);

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint idAttach, uint idAttachTo, bool attach);

        [DllImport("user32.dll")]
        private static extern short GetKeyState(int key);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        /// <summary>
        /// Brings the window to the front even when another program has the focus, by joining
        /// that program's input thread for the call.
        /// </summary>
        public static void SetForceForegroundWindow(IntPtr hWnd)
        {
            var fore = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            var self = GetCurrentThreadId();
            if (fore != self)
            {
                AttachThreadInput(self, fore, true);
            }
            SetForegroundWindow(hWnd);
            if (fore != self)
            {
                AttachThreadInput(self, fore, false);
            }
        }

        /// <summary>Sends the text as WM_COPYDATA (Unicode, with its terminating null).</summary>
        public static bool SendCopyData(IntPtr to, IntPtr from, string data)
        {
            if (!IsWindow(to))
            {
                return false;
            }
            var cds = new COPYDATASTRUCT
            {
                cbData = (data.Length + 1) * 2,
                lpData = Marshal.StringToHGlobalUni(data),
            };
            try
            {
                SendMessage(to, WM_COPYDATA, from, ref cds);
            }
            finally
            {
                Marshal.FreeHGlobal(cds.lpData);
            }
            return true;
        }

        /// <summary>Reads the text of a WM_COPYDATA message sent by SendCopyData.</summary>
        public static string ReceiveString(IntPtr lParam)
        {
            var cds = Marshal.PtrToStructure<COPYDATASTRUCT>(lParam);
            return Marshal.PtrToStringUni(cds.lpData, cds.cbData / 2).TrimEnd('\0');
        }

        /// <summary>
        /// Shows the program's own menu in place of the system menu: Alt+Space (SC_KEYMENU while
        /// Space is down; Alt alone also sends SC_KEYMENU) or a click on the window icon
        /// (SC_MOUSEMENU). With no action the system menu is left alone.
        /// </summary>
        public static void SystemMenu(Action show, int msg, IntPtr wParam, ref bool handled)
        {
            if (show == null || WM_SYSCOMMAND != msg)
            {
                return;
            }
            var sc = wParam.ToInt32() & 0xFFF0;
            if (SC_MOUSEMENU == sc || (SC_KEYMENU == sc && GetKeyState(VK_SPACE) < 0))
            {
                show();
                handled = true;
            }
        }

        /// <summary>The window's place as "Left,Top,Width,Height,State" (invariant culture).</summary>
        public static string GetWindowPosition(this Window window)
        {
            // RestoreBounds keeps the normal place of a maximized or minimized window.
            var r = WindowState.Normal == window.WindowState
                ? new Rect(window.Left, window.Top, window.ActualWidth, window.ActualHeight)
                : window.RestoreBounds;
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}",
                r.Left, r.Top, r.Width, r.Height, window.WindowState);
        }

        /// <summary>
        /// Restores what GetWindowPosition saved: the place when position is true, the size and a
        /// maximized state when size is true. An empty or bad string leaves the window as it is.
        /// </summary>
        public static void SetWindowPosition(string text, Window window, bool position, bool size)
        {
            var parts = (text ?? string.Empty).Split(',');
            if (5 != parts.Length)
            {
                return;
            }
            var v = new double[4];
            for (int i = 0; i < 4; i++)
            {
                if (!double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out v[i]))
                {
                    return;
                }
            }
            Enum.TryParse(parts[4], out WindowState state);
            if (position)
            {
                window.Left = v[0];
                window.Top = v[1];
            }
            if (size)
            {
                window.Width = v[2];
                window.Height = v[3];
                if (WindowState.Maximized == state)
                {
                    window.WindowState = WindowState.Maximized;
                }
            }
        }
    }
}
