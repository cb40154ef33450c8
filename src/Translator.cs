using System.Collections.Generic;

namespace ZalreVo
{
	public static class Translator
	{
		public static string GetText(string key) => key ?? "";
		public static string GetText(string context, string text) => GetText(text);
		public static string GetFormat1Text(string format, string arg0) => string.Format(GetText(format), arg0);
		public static string GetFormat2Text(string format, string arg0, string arg1) => string.Format(GetText(format), arg0, arg1);
		public static void SetLanguage(string language) { }
		public static List<string> GetAllLanguages(string dataPath) => new List<string> { "English" };
	}
}
