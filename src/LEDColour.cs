/*
 * Keeps each channel within 0 to 10, because every write, including those from the constructor,
 * ChangeBy and Copy, goes through the clamping setters.
 */
using System;

namespace ZalreVo
{
	/// <summary>
	/// The eye colour, each channel from 0 to 10; values outside are held at the nearer end.
	/// </summary>
	public class LEDColour
	{
		private double r, g, b;
		public double R { get => r; set => r = Limit(value); }
		public double G { get => g; set => g = Limit(value); }
		public double B { get => b; set => b = Limit(value); }

		public LEDColour() { }
		public LEDColour(double r, double g, double b) { R = r; G = g; B = b; }

		/// <summary>
		/// Adds and then clamps each channel, so R at 9 changed by 3 ends at 10, not 12.
		/// </summary>
		public void ChangeBy(double r, double g, double b)
		{
			R += r;
			G += g;
			B += b;
		}

		public void Copy(LEDColour source)
		{
			R = source.R;
			G = source.G;
			B = source.B;
		}

		public bool Different(LEDColour other) => R != other.R || G != other.G || B != other.B;

		/// <summary>
		/// Scales 0-10 to a byte by 25.5, so 10 gives 255 and 5 gives 127 after the cast truncates
		/// 127.5.
		/// </summary>
		public System.Windows.Media.Color GetColor() => System.Windows.Media.Color.FromRgb((byte)(R * 25.5), (byte)(G * 25.5), (byte)(B * 25.5));

		private static double Limit(double value) => Math.Max(0, Math.Min(10, value));
	}
}
