using System;
using System.Globalization;
using System.IO;
using System.Threading;
using NamedPipeWrapper;

namespace ZalreVo
{
	/// <summary>
	/// A message the event blocks broadcast and receive. Path "" keeps it local, "|" sends it
	/// through the named pipe, and any other path names the folder of a shared message file.
	/// </summary>
	public class Message
	{
		public enum MessageState { None, Active, Running }
		public string Name;
		public string Path;
		public string Parameter = "";
		public string Id = "";
		public volatile MessageState State;
		public DateTime LastTriggerTime = DateTime.MinValue;
		public Message(string name, string path) { Name = name ?? ""; Path = path ?? ""; }

		/// <summary>
		/// The shared file of this message: "&lt;name&gt;.txt" in Path, taken below the shared message
		/// folder unless Path is a full path.
		/// </summary>
		public string FilePath(string sharedMessagePath) => System.IO.Path.Combine(sharedMessagePath ?? "", Path, Name + ".txt");

		/// <summary>
		/// Sends "name,parameter,id" through the pipe, or writes "time,parameter,id" to the shared
		/// file, with the time in milliseconds so that every broadcast has a new time.
		/// </summary>
		public void Broadcast(string sharedMessagePath, string parameter, string id, NamedPipeServer<string> pipe, string name)
		{
			if (Path == "") return;
			if (Path == "|")
			{
				if (pipe != null) pipe.PushMessage(name + "," + parameter + "," + id);
				return;
			}
			string file = FilePath(sharedMessagePath);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
			string text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "," + parameter + "," + id;
			// The receiving program may be reading the file, so the write is retried a few times.
			for (int tries = 1; ; tries++)
			{
				try
				{
					File.WriteAllText(file, text);
					return;
				}
				catch (IOException) when (tries < 10)
				{
					Thread.Sleep(50);
				}
			}
		}
	}
}
