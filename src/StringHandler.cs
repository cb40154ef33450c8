using System;

namespace ZalreVo
{
	/// <summary>
	/// Hides the licence values Config stores and the licensing API receives, using SimpleUseAES
	/// (digits, three per byte).
	/// </summary>
	public static class StringHandler
	{
		public static string Protect(string s)
		{
			return string.IsNullOrEmpty(s) ? "" : new SimpleUseAES().EncryptToString(s);
		}

		/// <summary>
		/// Gives "" for anything it cannot read, so a stored plain-text value never passes as a
		/// protected one.
		/// </summary>
		public static string Unprotect(string s)
		{
			try
			{
				return string.IsNullOrEmpty(s) ? "" : new SimpleUseAES().DecryptString(s);
			}
			catch (Exception)
			{
				return "";
			}
		}

		/// <summary>
		/// A line of the site licence file: text is the protected value, key its checksum. Throws
		/// when the key does not match or the text cannot be read.
		/// </summary>
		public static string LicenceUnprotect(string text, string key)
		{
			SimpleUseAES aes = new SimpleUseAES();
			try
			{
				if (aes.CheckSum(text) == key)
					return aes.DecryptString(text);
			}
			catch (Exception) { }
			throw new ApplicationException("Invalid licence");
		}

		// Protected values are all digits, so they need no further URL escaping.
		public static string EmailURLProtect(string s)
		{
			return Protect(s);
		}

		public static string UseURLProtect(string s)
		{
			return Protect(s);
		}

		/// <summary>
		/// The individual licence number the About window shows; for display only.
		/// </summary>
		public static string AboutProtect(string s)
		{
			return Protect(s + UseHelper.GetDomain());
		}
	}
}
