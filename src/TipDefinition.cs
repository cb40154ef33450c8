/*
 * Plain data for a tip; the parameterless constructor leaves every field null or false.
 */
namespace ZalreVo
{
	public class TipDefinition
	{
		public string Name;
		public string Url;
		public string Program;
		public bool AutoStart;
		public TipDefinition() { }
		public TipDefinition(string name, string url, string program, bool autoStart) { Name = name; Url = url; Program = program; AutoStart = autoStart; }
	}
}
