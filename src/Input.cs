using System.Xml;

namespace ZalreVo
{
	public class Input
	{
		public Input(string channel, XmlElement node) { Translation = new Translation(""); }
		public int Channel { get; set; }
		public string InputName => Translation.Alt;
		public short Raw;
		public short Min;
		public short Max = 1023;
		public double GetValue() => 0;
		public bool Active;
		public bool Show;
		public bool Boolean;
		public Translation Translation;
		public InputControl InputControl { get; set; }
	}
}
