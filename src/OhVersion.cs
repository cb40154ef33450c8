using System;

namespace ZalreVo
{
	/// <summary>
	/// The licence server's answer to UseHelper.GetVersionAndLogUse: no internet, the current
	/// version number, or an error text (one starting with "X" is final). Never throws, because it
	/// is built on the licence check thread.
	/// </summary>
	public class OhVersion
	{
		public int Major, Minor, MajorRevision, Revision;
		public bool NoInternet;
		public string ErrorMessage = "";
		public Licence Lic;
		public OhVersion(Licence lic, string text)
		{
			Lic = lic;
			text = (text ?? "").Trim();
			Version version;
			// The only answer UseHelper gives when the server cannot be reached.
			if (text == "Unable to contact the internet")
				NoInternet = true;
			else if (Version.TryParse(text, out version))
			{
				Major = version.Major;
				Minor = version.Minor;
				MajorRevision = version.MajorRevision;
				Revision = version.Revision;
			}
			else
				// An empty answer must not count as success.
				ErrorMessage = text == "" ? "No answer from licence server" : text;
		}
	}
}
