using System.Collections.Generic;

namespace ZalreVo
{
	public class OhList
	{
		public string Name;
		public List<string> Items { get; set; } = new List<string>();
		public OhList(string name) { Name = name; }
		public OhList(string name, List<string> items) { Name = name; Items = items ?? new List<string>(); }
		public void AddToList(string value) { }
		public void DeleteFromList(string position) { }
		public void InsertInList(string position, string value) { }
		public void ReplaceInList(string position, string value) { }
		public string GetFromList(string position) => "";
		public string GetAllFromList(string separator) => "";
		public double GetLengthOfList() => 0;
		public bool IsInList(string value) => false;
		public void SetValueFromPrompt(string text) { }
	}
}
