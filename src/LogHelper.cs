namespace ZalreVo
{
	public class LogHelper
	{
		public static void LogError(string module, string message, string stackTrace) { }
	}
}
