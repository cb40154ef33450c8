/*
 * Checks OhList positions, given as text, and the prompt text that sets a list's items.
 */
using System.Collections.Generic;
using Xunit;

namespace ZalreVo.Tests
{
	public class OhListTests
	{
		[Fact]
		public void ListBlocksUsePositionsAsOffered()
		{
			OhList list = new OhList("shopping");
			list.AddToList("eggs");
			list.AddToList("milk");
			list.InsertInList("1", "tea");
			list.InsertInList("last", "jam");
			list.ReplaceInList("2.0", "bread");
			list.DeleteFromList("last");
			list.InsertInList("9", "lost");
			list.DeleteFromList("0");

			// Trace: eggs, milk; inserting at 1 puts tea first; last appends jam; 2.0 replaces
			// eggs with bread; deleting last drops jam; positions 9 and 0 change nothing. That
			// leaves tea bread milk, with 3 as the last position.
			Assert.Equal("tea bread milk", list.GetAllFromList(" "));
			Assert.Equal("milk", list.GetFromList("3"));
			Assert.Equal("", list.GetFromList("4"));
			Assert.Contains(list.GetFromList("random"), list.Items);
			Assert.True(list.IsInList(" MILK "));
			Assert.Equal(3.0, VariableHelper.GetValue(list.GetLengthOfList()));
			Assert.Same(list, ListHelper.GetList(new List<OhList> { list }, "SHOPPING"));

			list.DeleteFromList("all");
			Assert.Equal(0.0, VariableHelper.GetValue(list.GetLengthOfList()));
		}

		[Fact]
		public void DisplayBoxTextSetsTheItems()
		{
			OhList list = new OhList("shopping");
			// Text after the list name and a colon becomes the items; text without a colon leaves
			// them as they are, and an empty remainder clears them.
			list.SetValueFromPrompt("shopping: a|b");
			list.SetValueFromPrompt("no colon");
			Assert.Equal("a|b", list.GetAllFromList("|"));

			list.SetValueFromPrompt("shopping: ");
			Assert.Empty(list.Items);
		}
	}
}
