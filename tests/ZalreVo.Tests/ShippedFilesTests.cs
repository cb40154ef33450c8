using System.IO;
using System.Linq;
using Xunit;

namespace ZalreVo.Tests
{
	public class ShippedFilesTests
	{
		[Fact]
		public void ShippedSpeechFileGivesItsPhrases()
		{
			// The program copies *.csv from its own folder (here the test output folder) into the data folder; the test does the same under a name of its own.
			string copy = Path.Combine(UtilsHelper.GetDataPath(), "ShippedPhrasesTest.csv");
			Directory.CreateDirectory(UtilsHelper.GetDataPath());
			File.Copy(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Phrases.csv"), copy, true);
			try
			{
				var set = SpeechDBHelper.GetSpeechSet("ShippedPhrasesTest");
				Assert.Equal(new[] { "Hello there", "Hi", "Goodbye", "See you soon" }, set.Select(s => s.Phrase));
				Assert.Equal(new[] { "hello", "hello", "bye", "bye" }, set.Select(s => s.Set));
			}
			finally { File.Delete(copy); }
		}
	}
}
