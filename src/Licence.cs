namespace ZalreVo
{
	/// <summary>
	/// A site licence as read from the licence file or entered in the licence window. There is a
	/// site licence only when LicenceNumber is not empty (UseHelper.HasSiteLicence).
	/// </summary>
	public class Licence
	{
		private string orgName = "";
		private string licenceNumber = "";
		public Licence() { }
		public Licence(string orgName, string licenceNumber) { OrgName = orgName; LicenceNumber = licenceNumber; }
		// Never null: the About window pads both once a site licence is seen.
		public string OrgName { get { return orgName; } set { orgName = value ?? ""; } }
		public string LicenceNumber { get { return licenceNumber; } set { licenceNumber = value ?? ""; } }
	}
}
