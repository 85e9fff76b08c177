/*
 * Dialog that lists one "FaceType:" entry per FaceType value in a combo box and selects the first.
 * Once loaded, it applies a colour theme and hooks the native message loop, passing each message
 * to Win32API.SystemMenu and the theme's CheckTheme.
 */
using System;
using System.Windows;
using System.Windows.Controls;
        using ControlLibrary;

namespace CubeCapture
{
	/// <summary>
	/// FaceTestDlg.xaml の相互作用ロジック
	/// </summary>
	public partial class FaceTestDlg : Window
	{
		/// <summary>
		/// Recomputed on each access, and zero until the native window exists, so it is read only
		/// from Loaded.
		/// </summary>
		private IntPtr Handle => new System.Windows.Interop.WindowInteropHelper(this).Handle;
		private ColorTheme _Theme = new ControlLibrary.ColorTheme();

		public FaceTestDlg()
		{
			this.InitializeComponent();
			this.Loaded += this.FaceTestDlg_Loaded;
			this.MouseLeftButtonDown += (s, e) => this.DragMove();
			foreach (var t in Enum.GetValues(typeof(CubeCapture.FaceType))) {
				var name = Enum.GetName(typeof(CubeCapture.FaceType), t);
				patCmb.Items.Add("FaceType:" + name);
			}
			// Index 0 is the first name in the order Enum.GetValues returns, which is value order.
			patCmb.SelectedIndex = 0;
		}

		private void FaceTestDlg_Loaded(object sender, RoutedEventArgs e)
		{
			_Theme.Setup(this, false, true, true);
			System.Windows.Interop.HwndSource.FromHwnd(this.Handle).AddHook(this.WndProc);
		}

		private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			Win32API.SystemMenu(null, msg, wParam, ref handled);
			// A true result from CheckTheme marks the message handled, so WPF skips it and zero is
			// returned.
			if (_Theme.CheckTheme(this, msg, lParam, true)) handled = true;
			return IntPtr.Zero;
		}


		private void OKbutton_Click(object sender, RoutedEventArgs e)
		{
			var index = patCmb.SelectedIndex;
		}
	}
}
