namespace ZalreVo
{
	public static class StringHandler
	{
		public static string Protect(string s) => "";
		public static string Unprotect(string s) => "";
		public static string LicenceUnprotect(string text, string key) => throw new System.ApplicationException("Invalid licence");
		public static string EmailURLProtect(string s) => "";
		public static string UseURLProtect(string s) => "";
		public static string AboutProtect(string s) => "";
	}
}
