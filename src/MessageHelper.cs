using System.Collections.Generic;

namespace ZalreVo
{
	public class MessageHelper
	{
		public static Message GetMessage(List<Message> messages, string name) => null;
	}
}
