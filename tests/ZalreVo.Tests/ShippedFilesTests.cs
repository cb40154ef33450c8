using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace ZalreVo.Tests
{
	public class ShippedFilesTests
	{
		[Fact]
		public void ShippedSpeechFileGivesItsPhrases()
		{
			// The speech blocks list the .csv files of the speech folder; the test puts the shipped
			// file (beside the test output) there under a name of its own.
			string copy = Path.Combine(UtilsHelper.GetSpeechPath(), "ShippedPhrasesTest.csv");
			Directory.CreateDirectory(UtilsHelper.GetSpeechPath());
			File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Phrases.csv"), copy, true);
			try
			{
				var set = SpeechDBHelper.GetSpeechSet("ShippedPhrasesTest");
				Assert.Equal(new[] { "Hello there", "Hi", "Goodbye", "See you soon" }, set.Select(s => s.Phrase));
				Assert.Equal(new[] { "hello", "hello", "bye", "bye" }, set.Select(s => s.Set));
			}
			finally { File.Delete(copy); }
		}

		[Fact]
		public void ShippedConfigDeclaresEverySettingWithItsDefault()
		{
			// Without the section's declaration, reading any setting from ZalreVo.exe.config throws.
			var map = new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ZalreVo.exe.config") };
			var section = (ClientSettingsSection)ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None)
				.GetSection("applicationSettings/ZalreVo.Properties.Settings");
			foreach (PropertyInfo p in typeof(Translator).Assembly.GetType("ZalreVo.Properties.Settings").GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
				Assert.Equal(p.GetCustomAttribute<DefaultSettingValueAttribute>().Value, section.Settings.Get(p.Name).Value.ValueXml.InnerText);
		}
	}
}
