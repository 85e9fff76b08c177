// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;

namespace ControlLibrary
{
    /// <summary>
    /// Light or dark window colours: always dark, or following the Windows app mode
    /// (AppsUseLightTheme), set as the window's Background and Foreground.
    /// </summary>
    public class ColorTheme
    {
        private const int WM_SETTINGCHANGE = 0x001A;
        private bool _dark;
        private bool _followSystem;

        /// <summary>
        /// dark: always dark; followSystem: follow the Windows setting. dialog marks a dialog
        /// window; the stand-in colours it like any other.
        /// </summary>
        public void Setup(Window window, bool dark, bool followSystem, bool dialog)
        {
            _dark = dark;
            _followSystem = followSystem;
            Apply(window);
        }

        /// <summary>
        /// Re-applies the colours when Windows reports a changed colour setting
        /// (WM_SETTINGCHANGE "ImmersiveColorSet"), and returns true then. dialog as in Setup.
        /// </summary>
        public bool CheckTheme(Window window, int msg, IntPtr lParam, bool dialog = false)
        {
            if (WM_SETTINGCHANGE != msg || IntPtr.Zero == lParam
                || "ImmersiveColorSet" != Marshal.PtrToStringUni(lParam))
            {
                return false;
            }
            Apply(window);
            return true;
        }

        /// <summary>Process-wide theming beyond the program's windows: the stand-in does nothing.</summary>
        public static void DllHook(bool dark, bool followSystem)
        {
        }

        /// <summary>Undoes DllHook: nothing to do.</summary>
        public static void DllFree()
        {
        }

        private void Apply(Window window)
        {
            if (_dark || (_followSystem && !AppsUseLightTheme()))
            {
                window.Background = new SolidColorBrush(Color.FromRgb(0x20, 0x20, 0x20));
                window.Foreground = Brushes.White;
            }
            else
            {
                window.Background = SystemColors.WindowBrush;
                window.Foreground = SystemColors.WindowTextBrush;
            }
        }

        private static bool AppsUseLightTheme()
        {
            var value = Registry.GetValue(
                @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Themes\Personalize",
                "AppsUseLightTheme", 1);
            return !(value is int i) || 0 != i;
        }
    }
}
