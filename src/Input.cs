using System.IO;
using System.Xml;

namespace ZalreVo
{
	/// <summary>
	/// One analog input of the robot, from an &lt;Input&gt; element of the input definitions file.
	/// Raw is written by the serial thread; the blocks read it through GetValue.
	/// </summary>
	public class Input
	{
		public Input(string channel, XmlElement node)
		{
			int c;
			int.TryParse(channel, out c);
			Channel = c;
			Definition = node;
			SetProperties(node);
		}
		public int Channel { get; set; }
		public string InputName => Translation.Alt;
		public short Raw;
		public short Min;
		public short Max = 1023;

		/// <summary>
		/// Raw on the program's 0-10 scale: Min gives 0 and Max gives 10, beyond them it stays at 0 or 10.
		/// </summary>
		public double GetValue()
		{
			if (Max == Min) return 0;
			double value = (Raw - Min) * 10.0 / (Max - Min);
			return value < 0 ? 0 : value > 10 ? 10 : value;
		}
		public bool Active;
		public bool Show;
		public bool Boolean;
		public Translation Translation;
		public InputControl InputControl { get; set; }

		/// <summary>
		/// The element read from the input definitions file, which the "Default" preset restores.
		/// </summary>
		public XmlElement Definition;

		/// <summary>
		/// Takes Name, Show, Boolean, Min and Max from the element; a missing or unreadable one
		/// gets its default (empty name, false, 0, 1023). The channel is left as it is.
		/// </summary>
		public void SetProperties(XmlElement node)
		{
			Translation = new Translation(node.GetAttribute("Name"));
			bool.TryParse(node.GetAttribute("Show"), out Show);
			bool.TryParse(node.GetAttribute("Boolean"), out Boolean);
			short.TryParse(node.GetAttribute("Min"), out Min);
			if (!short.TryParse(node.GetAttribute("Max"), out Max)) Max = 1023;
		}

		/// <summary>
		/// Writes Name, Show, Boolean, Min and Max into this channel's element of the definitions
		/// file in the data folder, which is read at the next start. Returns the error text, or an
		/// empty string.
		/// </summary>
		public string Save(string fileName)
		{
			try
			{
				string path = Path.Combine(UtilsHelper.GetDataPath(), fileName);
				XmlDocument d = new XmlDocument();
				d.Load(path);
				XmlElement node = (XmlElement)d.SelectSingleNode("//Inputs/Input[@Channel='" + Channel + "']");
				if (node == null)
				{
					node = d.CreateElement("Input");
					node.SetAttribute("Channel", Channel.ToString());
					d.DocumentElement.AppendChild(node);
				}
				node.SetAttribute("Name", Translation.Key);
				node.SetAttribute("Show", Show.ToString());
				node.SetAttribute("Boolean", Boolean.ToString());
				node.SetAttribute("Min", Min.ToString());
				node.SetAttribute("Max", Max.ToString());
				d.Save(path);
			}
			catch (System.Exception ex)
			{
				return ex.Message;
			}
			return string.Empty;
		}
	}
}
