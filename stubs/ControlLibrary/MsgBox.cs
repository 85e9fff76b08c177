// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace ControlLibrary
{
    /// <summary>Message boxes owned by a window, and a tip that closes itself.</summary>
    public static class MsgBox
    {
        public static MessageBoxResult Show(Window owner, string text, string caption,
            MessageBoxButton button, MessageBoxImage icon, MessageBoxResult defaultResult = MessageBoxResult.None)
        {
            return MessageBox.Show(owner, text, caption, button, icon, defaultResult);
        }

        /// <summary>Shows the text in a popup placed on the window, closed after ms milliseconds.</summary>
        public static void PopupTip(Window owner, string text, PlacementMode placement, int ms)
        {
            var popup = new Popup
            {
                PlacementTarget = owner,
                Placement = placement,
                AllowsTransparency = true,
                Child = new Border
                {
                    Background = SystemColors.InfoBrush,
                    BorderBrush = SystemColors.ActiveBorderBrush,
                    BorderThickness = new Thickness(1),
                    Padding = new Thickness(12, 8, 12, 8),
                    Child = new TextBlock { Text = text, Foreground = SystemColors.InfoTextBrush },
                },
                IsOpen = true,
            };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                popup.IsOpen = false;
            };
            timer.Start();
        }
    }
}
