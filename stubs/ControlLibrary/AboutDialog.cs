// Stand-in for ControlLibrary (the maker's window helpers), written for this repository from its callers.
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Interop;

namespace ControlLibrary
{
    /// <summary>A small modal window: icon, title, copyright and the web page link.</summary>
    public class AboutDialog
    {
        private readonly VersionInfo _info;

        public AboutDialog(VersionInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Shows the dialog owned by ownerWindow when given, else by the window handle.
        /// </summary>
        public void Show3(IntPtr owner, Window ownerWindow)
        {
            var link = new Hyperlink(new Run(_info.VectorUrl));
            if (Uri.TryCreate(_info.VectorUrl, UriKind.Absolute, out var uri))
            {
                link.NavigateUri = uri;
            }
            link.RequestNavigate += (s, e) => Process.Start(e.Uri.AbsoluteUri);

            // IsCancel closes the dialog on a click, IsDefault on Enter.
            var ok = new Button { Content = "OK", Width = 80, IsDefault = true, IsCancel = true,
                HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 12, 0, 0) };
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new Image { Source = _info.IconImage, Width = 48, Height = 48,
                HorizontalAlignment = HorizontalAlignment.Left });
            panel.Children.Add(new TextBlock { Text = _info.Title, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 0) });
            panel.Children.Add(new TextBlock { Text = _info.Copyright, Margin = new Thickness(0, 4, 0, 0) });
            panel.Children.Add(new TextBlock(link) { Margin = new Thickness(0, 4, 0, 0) });
            panel.Children.Add(ok);

            var win = new Window
            {
                Title = _info.Title,
                Content = panel,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Owner = ownerWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };
            if (ownerWindow == null)
            {
                new WindowInteropHelper(win).Owner = owner;
            }
            win.ShowDialog();
        }
    }
}
