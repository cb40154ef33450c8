using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ZalreVo
{
	/// <summary>
	/// The program's texts in the chosen language, read from "&lt;language&gt;.lang": UTF-8 lines
	/// "English text&lt;TAB&gt;translation" or "context|English text&lt;TAB&gt;translation"; blank lines and
	/// lines starting with '#' are skipped. A text without a translation comes back unchanged.
	/// </summary>
	public static class Translator
	{
		private static Dictionary<string, string> Texts = new Dictionary<string, string>();

		public static string GetText(string key)
		{
			if (key == null) return "";
			return Texts.TryGetValue(key, out string text) ? text : key;
		}

		/// <summary>
		/// The text as translated for this context (e.g. the "to" of "pick random"), else as usual.
		/// </summary>
		public static string GetText(string context, string text)
		{
			return Texts.TryGetValue(context + "|" + text, out string alt) ? alt : GetText(text);
		}

		public static string GetFormat1Text(string format, string arg0) => string.Format(GetText(format), arg0);
		public static string GetFormat2Text(string format, string arg0, string arg1) => string.Format(GetText(format), arg0, arg1);

		/// <summary>
		/// Loads the language file from the data folder, else from the program folder. English or a
		/// missing file leaves every text unchanged.
		/// </summary>
		public static void SetLanguage(string language)
		{
			Dictionary<string, string> texts = new Dictionary<string, string>();
			if (!string.IsNullOrEmpty(language) && language != "English")
			{
				string file = Path.Combine(UtilsHelper.GetDataPath(), language + ".lang");
				if (!File.Exists(file)) file = Path.Combine(UtilsHelper.GetApplicationPath(), language + ".lang");
				if (File.Exists(file))
				{
					foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
					{
						int tab = line.IndexOf('\t');
						if (line.StartsWith("#") || tab < 1 || tab == line.Length - 1) continue;
						texts[line.Substring(0, tab)] = line.Substring(tab + 1);
					}
				}
			}
			Texts = texts;
		}

		/// <summary>
		/// "English" first, then the name of each .lang file in the data folder.
		/// </summary>
		public static List<string> GetAllLanguages(string dataPath)
		{
			List<string> languages = new List<string>();
			if (Directory.Exists(dataPath))
			{
				foreach (string file in Directory.GetFiles(dataPath, "*.lang"))
					languages.Add(Path.GetFileNameWithoutExtension(file));
			}
			languages.Remove("English");
			languages.Sort();
			languages.Insert(0, "English");
			return languages;
		}
	}
}
