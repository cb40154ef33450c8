/*
 * Named holder for an ordered list of ProgramItem entries, which starts empty; Name may stay null.
 */
using System.Collections.Generic;

namespace ZalreVo
{
	public class Program
	{
		public string Name;
		public List<ProgramItem> ProgramItemList = new List<ProgramItem>();
		public Program() { }
		public Program(string name) { Name = name; }
	}
}
