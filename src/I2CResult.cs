/*
 * Named result entry whose constructor sets position, offset and divisor; Val stays 0 until
 * assigned.
 */
namespace ZalreVo
{
	public class I2CResult
	{
		public string Name;
		public int Pos;
		public int Offset;
		public int Divisor;
		public double Val;
		public I2CResult(string name, int pos, int offset, int divisor) { Name = name; Pos = pos; Offset = offset; Divisor = divisor; }
	}
}
