/*
 * Part of the main window: two name constants and a native import that marks the process as DPI
 * aware.
 */
using System.Runtime.InteropServices;
using System.Windows;

namespace ZalreVo
{
	public partial class MainWindow : Window
	{
		public const string WhoAmI = "ZalreVo";
		public const string Ohbiverse = "OhBiverse";

		[DllImport("user32.dll")]
		private static extern bool SetProcessDPIAware();

		private sealed partial class au
		{
			public MainWindow dq;
			public Licence lic;
		}
	}
}
