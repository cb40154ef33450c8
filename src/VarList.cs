/*
 * Pairs a name with string values; the second constructor stores the given list itself, not a
 * copy.
 */
using System.Collections.Generic;

namespace ZalreVo
{
	public class VarList
	{
		public string Name;
		public List<string> ValueList = new List<string>();
		public VarList() { }
		public VarList(string name, List<string> values) { Name = name; ValueList = values; }
	}
}
