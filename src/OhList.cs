using System;
using System.Collections.Generic;

namespace ZalreVo
{
	/// <summary>
	/// A script list of texts. Positions are as the list blocks offer them: a number counting from
	/// 1, "last", "all" (delete only) or "random"; a position outside the list does nothing and
	/// reads as "". Scripts and the display timer use a list at once, so every use locks it.
	/// </summary>
	public class OhList
	{
		public string Name;
		public List<string> Items { get; set; } = new List<string>();
		private readonly object Lock = new object();
		private readonly Random Random = new Random();

		public OhList(string name) { Name = name; }
		public OhList(string name, List<string> items) { Name = name; Items = items ?? new List<string>(); }

		public void AddToList(string value)
		{
			lock (Lock) Items.Add(value);
		}

		public void DeleteFromList(string position)
		{
			lock (Lock)
			{
				if (IsKey(position, "all"))
				{
					Items.Clear();
					return;
				}
				int i = Index(position, Items.Count);
				if (i >= 0) Items.RemoveAt(i);
			}
		}

		/// <summary>
		/// The new item takes the position given; "last" adds it at the end.
		/// </summary>
		public void InsertInList(string position, string value)
		{
			lock (Lock)
			{
				int i = Index(position, Items.Count + 1);
				if (i >= 0) Items.Insert(i, value);
			}
		}

		public void ReplaceInList(string position, string value)
		{
			lock (Lock)
			{
				int i = Index(position, Items.Count);
				if (i >= 0) Items[i] = value;
			}
		}

		public string GetFromList(string position)
		{
			lock (Lock)
			{
				int i = Index(position, Items.Count);
				return i >= 0 ? Items[i] : "";
			}
		}

		public string GetAllFromList(string separator)
		{
			lock (Lock) return string.Join(separator, Items);
		}

		public double GetLengthOfList()
		{
			lock (Lock) return Items.Count;
		}

		public bool IsInList(string value)
		{
			lock (Lock) return Items.Exists(x => string.Equals(x.Trim(), (value ?? "").Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Takes the items from the display box text "name: a|b|c". Without a colon the list stays
		/// unchanged.
		/// </summary>
		public void SetValueFromPrompt(string text)
		{
			int colon = text.IndexOf(':');
			if (colon < 0) return;
			string items = text.Substring(colon + 1).TrimStart();
			lock (Lock) Items = items == "" ? new List<string>() : new List<string>(items.Split('|'));
		}

		/// <summary>
		/// The index, counting from 0, of a position in a range of count places, or -1.
		/// </summary>
		private int Index(string position, int count)
		{
			if (IsKey(position, "last")) return count - 1;
			if (IsKey(position, "random")) return count > 0 ? Random.Next(count) : -1;
			if (!double.TryParse(position, out double n)) return -1;
			int i = (int)Math.Round(n) - 1;
			return i >= 0 && i < count ? i : -1;
		}

		/// <summary>
		/// A typed position may hold the key or its translation, in any case.
		/// </summary>
		private static bool IsKey(string position, string key)
		{
			string p = (position ?? "").Trim();
			return string.Equals(p, key, StringComparison.OrdinalIgnoreCase) || string.Equals(p, Translator.GetText(key), StringComparison.OrdinalIgnoreCase);
		}
	}
}
