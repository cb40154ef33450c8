using System;
using System.IO;

namespace ZalreVo
{
	public class LogHelper
	{
		private static readonly object Lock = new object();

		/// <summary>
		/// Appends the error to ErrorLog.txt in the local data folder. Called from catch blocks and
		/// worker threads, so it never throws.
		/// </summary>
		public static void LogError(string module, string message, string stackTrace)
		{
			try
			{
				lock (Lock)
				{
					string folder = UtilsHelper.GetLocalDataPath();
					Directory.CreateDirectory(folder);
					File.AppendAllText(Path.Combine(folder, "ErrorLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + module + ": " + message + Environment.NewLine + (string.IsNullOrEmpty(stackTrace) ? "" : stackTrace + Environment.NewLine));
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
