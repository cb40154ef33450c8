namespace ZalreVo
{
	public class Licence
	{
		public Licence() { }
		public Licence(string orgName, string licenceNumber) { OrgName = orgName; LicenceNumber = licenceNumber; }
		public string OrgName { get; set; } = "";
		public string LicenceNumber { get; set; } = "";
	}
}
