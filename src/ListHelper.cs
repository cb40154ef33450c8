using System.Collections.Generic;

namespace ZalreVo
{
	public class ListHelper
	{
		public static OhList GetList(List<OhList> lists, string name)
		{
			// A null list or name throws inside the search and yields null.
			try
			{
				return lists.Find(x => x.Name.ToUpper() == name.ToUpper());
			}
			catch (System.Exception)
			{
				return null;
			}
		}
	}
}
