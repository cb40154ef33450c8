using System.Windows;

namespace ZalreVo
{
	public partial class VariableNameWindow : Window
	{
		public enum NameWindowType { Variable, List, Message }
		public VariableNameWindow(NameWindowType type, Config config) { InitializeComponent(); }
		public string VariableName { get; private set; } = "";
		public string Path { get; private set; } = "";
	}
}
