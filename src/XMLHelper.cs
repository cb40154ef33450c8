using System;
using System.IO;
using System.Xml;

namespace ZalreVo
{
	public class XMLHelper
	{
		/// <summary>
		/// Loads the file from the data folder, else from the program folder. On failure returns
		/// null with the reason in error ("File ... missing" when found in neither), else error is "".
		/// </summary>
		public static XmlDocument GetXMLDoc(string fileName, string dataPath, string appPath, out string error)
		{
			error = "";
			string path = Path.Combine(dataPath, fileName);
			if (!File.Exists(path)) path = Path.Combine(appPath, fileName);
			if (!File.Exists(path))
			{
				error = "File " + fileName + " missing";
				return null;
			}
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(path);
				return doc;
			}
			catch (Exception ex)
			{
				error = "Error " + ex.Message + " loading " + path;
				return null;
			}
		}
	}
}
