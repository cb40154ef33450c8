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
	}
}
