using System.Collections.Generic;
using System.Windows;

namespace ZalreVo
{
	public class TextHelper
	{
		public static string GetTextCode(UIElement starter, List<Message> messageList, int indent) => "";
	}
}
