namespace ZalreVo
{
	public class LEDColour
	{
		public double R, G, B;
		public LEDColour() { }
		public LEDColour(double r, double g, double b) { R = r; G = g; B = b; }
		public void ChangeBy(double r, double g, double b) { }
		public void Copy(LEDColour source) { }
		public bool Different(LEDColour other) => false;
		public System.Windows.Media.Color GetColor() => System.Windows.Media.Colors.Black;
	}
}
