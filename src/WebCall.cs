/*
 * Holds the five strings of one web call, all set together by the single constructor.
 */
namespace ZalreVo
{
	public class WebCall
	{
		public string Name;
		public string Url;
		public string Format;
		public string Property;
		public string Title;
		public WebCall(string name, string url, string format, string property, string title) { Name = name; Url = url; Format = format; Property = property; Title = title; }
	}
}
