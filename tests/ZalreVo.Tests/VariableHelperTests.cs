/*
 * Checks how VariableHelper turns reporter values into numbers and text, including what comes back
 * for unparsable strings and floats.
 */
using Xunit;

namespace ZalreVo.Tests
{
	public class VariableHelperTests
	{
		[Fact]
		public void ReporterValuesReadAsNumbersAndText()
		{
			Assert.Equal(2.5, VariableHelper.GetValue(2.5));
			Assert.Equal(4.0, VariableHelper.GetValue("4"));
			Assert.Equal(0.0, VariableHelper.GetValue("four"));
			// A float, unlike a double, reads as 0 here and gives empty text below.
			Assert.Equal(0.0, VariableHelper.GetValue(4f));
			Assert.Equal("3", VariableHelper.GetString(3.04));
			Assert.Equal("2.6", VariableHelper.GetString(2.57));
			Assert.Equal("", VariableHelper.GetString(4f));
		}
	}
}
