/*
 * Checks language switching in Translator. A German file is put in the program folder, and
 * switching to it must change what GetText and GetFormat1Text return; switching back must restore
 * English. A hand-written file checks context entries, comments and blank lines.
 */
using System;
using System.IO;
using Xunit;

namespace ZalreVo.Tests
{
	public class TranslatorTests
	{
		/// <summary>
		/// Puts Deutsch.lang beside the program, where SetLanguage looks when the data folder has
		/// none: from the test output folder if the build copied it there, else from src.
		/// </summary>
		private static string ProgramFolderWithGerman()
		{
			string app = UtilsHelper.GetApplicationPath();
			string target = Path.Combine(app, "Deutsch.lang");
			DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
			string source = Path.Combine(dir.FullName, "Deutsch.lang");
			// Tries the test output folder, then the src folder of each parent in turn; if no file
			// is found, dir.Parent becomes null and the next pass throws.
			while (!File.Exists(source))
			{
				source = Path.Combine(dir.FullName, "src", "Deutsch.lang");
				dir = dir.Parent;
			}
			// An existing copy is kept, and the test never deletes it, so later runs reuse it.
			if (!File.Exists(target)) File.Copy(source, target);
			return app;
		}

		[Fact]
		public void LanguageSwitchTranslatesTheMenus()
		{
			string app = ProgramFolderWithGerman();
			try
			{
				Assert.Equal("English", Translator.GetAllLanguages(app)[0]);
				Assert.Contains("Deutsch", Translator.GetAllLanguages(app));

				Translator.SetLanguage("Deutsch");
				Assert.Equal("Einstellungen", Translator.GetText("Settings"));
				Assert.Equal("OhBiverse-Download öffnen", Translator.GetFormat1Text("Open {0} Download", "OhBiverse"));
				// The test expects Motion to come back unchanged in German.
				Assert.Equal("Motion", Translator.GetText("Motion"));

				Translator.SetLanguage("English");
				Assert.Equal("Settings", Translator.GetText("Settings"));
			}
			finally
			{
				// The language is static state shared with later tests, so it is reset even when
				// an assertion fails.
				Translator.SetLanguage("English");
			}
		}

		[Fact]
		public void ContextEntriesCommentsAndBlankLines()
		{
			string file = Path.Combine(UtilsHelper.GetApplicationPath(), "Testsprache.lang");
			// Lines are key, tab, translation, with an optional context before the key and a |.
			// The test expects the # line not to count as an entry, the blank line to be skipped,
			// and an empty translation to return the key.
			File.WriteAllText(file, "# to\tnie\n\nto\tbis\nrandom|to\tund\nempty\t\n");
			try
			{
				Translator.SetLanguage("Testsprache");
				Assert.Equal("und", Translator.GetText("random", "to"));
				Assert.Equal("bis", Translator.GetText("to"));
				Assert.Equal("# to", Translator.GetText("# to"));
				Assert.Equal("empty", Translator.GetText("empty"));
			}
			finally
			{
				Translator.SetLanguage("English");
				File.Delete(file);
			}
		}
	}
}
