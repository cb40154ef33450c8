namespace ZalreVo
{
	public class OhVersion
	{
		public int Major, Minor, MajorRevision, Revision;
		public bool NoInternet;
		public string ErrorMessage = "";
		public Licence Lic;
		public OhVersion(Licence lic, string text) { Lic = lic; ErrorMessage = "No answer from licence server"; }
	}
}
