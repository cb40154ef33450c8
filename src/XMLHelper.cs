using System.Xml;

namespace ZalreVo
{
	public class XMLHelper
	{
		public static XmlDocument GetXMLDoc(string fileName, string dataPath, string appPath, out string error) { error = "File " + fileName + " missing"; return null; }
	}
}
