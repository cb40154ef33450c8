/*
 * Turns a weather feed document into a coarse condition category and a temperature. The XDocument
 * constructor checks the root's text for a marker, then reads the code and temp attributes of the
 * first item's condition element. MapFineToCoarse folds the code into one of five categories. Any
 * exception resets all three public fields, so LastRead tells a failed read from a real one.
 */
using System;
using System.Xml.Linq;
using System.Linq;	// Don't remove - it's required for FirstOrDefault

namespace ZalreVo
{
	public class Weather
	{
		/// <summary>
		/// Marker that must appear in the root's text before any attribute is read.
		/// </summary>
		private const string key = "Current Conditions:</b>\n<BR />";

		/// <summary>
		/// Category from MapFineToCoarse; 0 covers both unknown codes and no read.
		/// </summary>
		public double Condition = 0;
		public double Temperature = 0;
		public DateTime LastRead = DateTime.MinValue;

		System.Collections.Generic.Dictionary<int, string> listOfConditions = new System.Collections.Generic.Dictionary<int, string>();

		public Weather()
		{
		}

		public Weather(XDocument xdoc)
		{
			try
			{
				string result = xdoc.Root.Value;
				int index = result.IndexOf(key);
				// The test is > 0 rather than >= 0, so a marker at position 0 counts as absent and
				// leaves all three fields unchanged.
				if (index > 0)
				{
					XNamespace w = "http://xml.weather.yahoo.com/ns/rss/1.0";
					// A missing item, condition element or attribute throws
					// NullReferenceException, and the catch turns that into the reset state.
					XElement record = xdoc.Descendants("item").FirstOrDefault();
					XElement condition = record.Element(w + "condition");

					double number;
					string strValue = condition.Attribute("code").Value;
					// A non-numeric code or temperature leaves that field at its previous value,
					// yet LastRead is still set below.
					if (double.TryParse(strValue, out number))
						Condition = MapFineToCoarse(number);

					strValue = condition.Attribute("temp").Value;
					if (double.TryParse(strValue, out number))
						Temperature = number;

					LastRead = DateTime.Now;
				}
			}
			catch
			{
				Condition = 0;
				Temperature = 0;
				LastRead = DateTime.MinValue;
			}
		}

		/// <summary>
		/// Casts to int first, so 12.7 is mapped like 12 and gives 2. Codes not listed, such as
		/// 3200, give 0.
		/// </summary>
		private double MapFineToCoarse(double fine)
		{
			switch((int)fine)
			{
				case  3: case  4: case  9: case 11:
				case 12: case 17: case 37: case 38:
				case 39: case 40: case 45: case 47:
					// Shower
					return 2;
				case  5: case  6: case  7: case  8:
				case 10: case 13: case 14: case 15:
				case 16: case 18: case 35: case 41:
				case 42: case 43: case 46:
					// Snow
					return 1;
				case 26: case 27: case 28: case 29:
				case 30: case 44:
					// Cloudy
					return 3;
				case 31: case 32: case 33: case 34:
				case 36:
					// Sunny
					return 4;
				default:
					return 0;
			}		
		}

		/// <summary>
		/// Dictionary.Add throws on a duplicate key, so this can run only once for each instance.
		/// </summary>
		private void SetupConditions()
		{
			listOfConditions.Add(0, "tornado");
			listOfConditions.Add(1, "tropical storm");
			listOfConditions.Add(2, "hurricane");
			listOfConditions.Add(3, "severe thunderstorms");
			listOfConditions.Add(4, "thunderstorms");
			listOfConditions.Add(5, "mixed rain and snow");
			listOfConditions.Add(6, "mixed rain and sleet");
			listOfConditions.Add(7, "mixed snow and sleet");
			listOfConditions.Add(8, "freezing drizzle");
			listOfConditions.Add(9, "drizzle");
			listOfConditions.Add(10, "freezing rain");
			listOfConditions.Add(11, "showers");
			listOfConditions.Add(12, "showers");
			listOfConditions.Add(13, "snow flurries");
			listOfConditions.Add(14, "light snow showers");
			listOfConditions.Add(15, "blowing snow");
			listOfConditions.Add(16, "snow");
			listOfConditions.Add(17, "hail");
			listOfConditions.Add(18, "sleet");
			listOfConditions.Add(19, "dust");
			listOfConditions.Add(20, "foggy");
			listOfConditions.Add(21, "haze");
			listOfConditions.Add(22, "smoky");
			listOfConditions.Add(23, "blustery");
			listOfConditions.Add(24, "windy");
			listOfConditions.Add(25, "cold");
			listOfConditions.Add(26, "cloudy");
			listOfConditions.Add(27, "mostly cloudy (night)");
			listOfConditions.Add(28, "mostly cloudy (day)");
			listOfConditions.Add(29, "partly cloudy (night)");
			listOfConditions.Add(30, "partly cloudy (day)");
			listOfConditions.Add(31, "clear (night)");
			listOfConditions.Add(32, "sunny");
			listOfConditions.Add(33, "fair (night)");
			listOfConditions.Add(34, "fair (day)");
			listOfConditions.Add(35, "mixed rain and hail");
			listOfConditions.Add(36, "hot");
			listOfConditions.Add(37, "isolated thunderstorms");
			listOfConditions.Add(38, "scattered thunderstorms");
			listOfConditions.Add(39, "scattered thunderstorms");
			listOfConditions.Add(40, "scattered showers");
			listOfConditions.Add(41, "heavy snow");
			listOfConditions.Add(42, "scattered snow showers");
			listOfConditions.Add(43, "heavy snow");
			listOfConditions.Add(44, "partly cloudy");
			listOfConditions.Add(45, "thundershowers");
			listOfConditions.Add(46, "snow showers");
			listOfConditions.Add(47, "isolated thundershowers");
			listOfConditions.Add(3200, "not available");
		}
	}
}
