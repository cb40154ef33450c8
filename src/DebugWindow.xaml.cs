using System.Windows;

namespace ZalreVo
{
	public partial class DebugWindow : Window
	{
		public DebugWindow(Config config) { InitializeComponent(); }
	}
}
