using System.Collections.Generic;

namespace ZalreVo
{
	public class MessageHelper
	{
		public static Message GetMessage(List<Message> messages, string name)
		{
			// A null list or name throws inside the search and yields null.
			try
			{
				return messages.Find(x => x.Name.ToUpper() == name.ToUpper());
			}
			catch (System.Exception)
			{
				return null;
			}
		}
	}
}
