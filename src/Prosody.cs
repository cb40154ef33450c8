using System;
using System.Globalization;

namespace ZalreVo
{
	/// <summary>
	/// The pitch, rate and volume set by the set-speech block, as typed (0 to 10, 5 normal), and
	/// their SSML values. An unset value gives the normal one; a value that is not a number is
	/// passed on as it is.
	/// </summary>
	public class Prosody
	{
		public string Pitch;
		public string Rate;
		public string Volume;

		public string MappedProsodyPitch()
		{
			if (string.IsNullOrEmpty(Pitch)) return "medium";
			if (!Level(Pitch, out double level)) return Pitch;
			return new[] { "x-low", "low", "medium", "high", "x-high" }[(int)Math.Round(level / 2.5)];
		}

		/// <summary>
		/// A speed factor: 0 gives half speed, 5 normal and 10 double.
		/// </summary>
		public string MappedProsodyRate()
		{
			if (string.IsNullOrEmpty(Rate)) return "1";
			if (!Level(Rate, out double level)) return Rate;
			return Math.Pow(2, (level - 5) / 5).ToString("0.##", CultureInfo.InvariantCulture);
		}

		public string MappedProsodyVolume()
		{
			if (string.IsNullOrEmpty(Volume)) return "100";
			if (!Level(Volume, out double level)) return Volume;
			return (level * 10).ToString("0", CultureInfo.InvariantCulture);
		}

		private static bool Level(string text, out double level)
		{
			bool ok = double.TryParse(text, out level);
			level = Math.Max(0, Math.Min(10, level));
			return ok;
		}
	}
}
