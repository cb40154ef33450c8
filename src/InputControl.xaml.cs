using System.Windows.Controls;
using System.Xml;

namespace ZalreVo
{
	public partial class InputControl : UserControl
	{
		public InputControl(int position, Input input, Config config) { InitializeComponent(); }
		public void SetFromInput(bool includeMinMaxName) { }
		public void SetPropertiesFromFile(XmlElement node) { }
	}
}
