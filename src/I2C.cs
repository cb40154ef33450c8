/*
 * Plain data holder filled by its constructor: a name, two strings, two integers, and an initially
 * empty list of I2CResult entries.
 */
using System.Collections.Generic;

namespace ZalreVo
{
	public class I2C
	{
		public string Name;
		public string Start;
		public string Read;
		public int Input;
		public int Bytes;
		public List<I2CResult> Results = new List<I2CResult>();
		public I2C(string name, string start, string read, int input, int bytes) { Name = name; Start = start; Read = read; Input = input; Bytes = bytes; }
	}
}
