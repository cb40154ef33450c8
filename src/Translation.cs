/*
 * Pairs a never-null key with display text, by default its Translator text; ToString gives the
 * key.
 */
namespace ZalreVo
{
	public class Translation
	{
		public Translation(string key) { Key = key ?? ""; Alt = Translator.GetText(Key); }
		public Translation(string key, string alt) { Key = key ?? ""; Alt = alt ?? ""; }
		public string Key { get; }
		public string Alt { get; set; }
		public override string ToString() => Key;
	}
}
