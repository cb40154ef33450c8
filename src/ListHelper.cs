using System.Collections.Generic;

namespace ZalreVo
{
	public class ListHelper
	{
		public static OhList GetList(List<OhList> lists, string name) => null;
	}
}
