using System.Windows;

namespace ZalreVo
{
	public partial class LicenceWindow : Window
	{
		public LicenceWindow() { InitializeComponent(); }
		public string Message { get; set; }
		public string EmailAddress { get; set; }
		public string OrgName { get; set; }
		public string LicenceNumber { get; set; }
	}
}
