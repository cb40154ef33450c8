/*
 * Holds a named text value that can also be read, formatted to one decimal or incremented as a
 * number, with non-numeric text counting as 0.
 */
using System;
using Newtonsoft.Json;
using System.Windows;
using System.Windows.Controls;

namespace ZalreVo
{
	public class Variable
	{
		public string Name;
		public string Value;

		public Variable(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public double NumericValue()
		{
			double n;
			if (double.TryParse(Value, out n))
				return n;
			return 0;
		}

		public string FormattedValue()
		{
			double n;
			if (double.TryParse(Value, out n))
				return n.ToString("0.0");
			return Value;
		}

		public void AddToValue(double d)
		{
			double n = NumericValue() + d;
			Value = n.ToString();
		}

		/// <summary>
		/// Keeps the text between the first and second colon, so "Age: 42" gives "42".
		/// </summary>
		public void SetValueFromPrompt(string s)
		{
			string[] pair = s.Split(':');
			if (pair.Length > 1)
				Value = pair[1].TrimStart();
		}
	}
}
