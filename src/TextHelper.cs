using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ZalreVo
{
	/// <summary>
	/// The Text tab's description of a script, built from the program items the blocks save, e.g.
	/// "WhenFlagClicked {", "    RepeatTimes(10) {", "        Say(\"hello\")", "    }".
	/// </summary>
	public class TextHelper
	{
		private const string Tab = "    ";

		/// <summary>
		/// The starter's line and the blocks stacked under it, one indent deeper. The caller closes
		/// the starter's brace.
		/// </summary>
		public static string GetTextCode(UIElement starter, List<Message> messageList, int indent)
		{
			string code = string.Concat(Enumerable.Repeat(Tab, indent)) + GetExpression(BlockHelper.GetProgramItemFromBlock(starter, messageList)) + " {\n";
			for (UIElement uie = BlockHelper.GetChildBlock(starter); uie != null; uie = BlockHelper.GetChildBlock(uie))
				code += GetLines(BlockHelper.GetProgramItemFromBlock(uie, messageList), indent + 1);
			return code;
		}

		/// <summary>
		/// One stacked block; the blocks inside a loop or if follow in braces, an if-else's second
		/// stack after "else".
		/// </summary>
		private static string GetLines(ProgramItem pi, int indent)
		{
			string tabs = string.Concat(Enumerable.Repeat(Tab, indent));
			string code = tabs + GetExpression(pi);
			switch (pi.Block.BlockType)
			{
				case BlockType.RepeatTimes:
				case BlockType.Forever:
				case BlockType.If:
				case BlockType.IfElse:
				case BlockType.RepeatUntil:
					code += " {\n" + string.Concat(pi.ProgramItemList.Select(inside => GetLines(inside, indent + 1))) + tabs + "}";
					if (pi.Block.BlockType == BlockType.IfElse)
						code += " else {\n" + string.Concat(pi.ProgramItemElseList.Select(inside => GetLines(inside, indent + 1))) + tabs + "}";
					break;
			}
			return code + "\n";
		}

		/// <summary>
		/// The block's name with its choice and values in brackets: a nested block as its own
		/// expression, a text in quotes (an empty one left out). A block with none of them is its name alone.
		/// </summary>
		private static string GetExpression(ProgramItem pi)
		{
			List<string> args = new List<string>();
			if (!string.IsNullOrEmpty(pi.ListSelected)) args.Add(pi.ListSelected);
			foreach (object value in new[] { pi.Value1, pi.Value2 })
			{
				if (value is ProgramItem item) args.Add(GetExpression(item));
				else if (value is string text) { if (text.Length > 0) args.Add("\"" + text + "\""); }
				else if (value != null) args.Add(value.ToString());
			}
			string code = pi.Block.GetTextCode();
			return args.Count == 0 ? code : code + "(" + string.Join(", ", args) + ")";
		}
	}
}
