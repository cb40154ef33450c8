using System;
using NamedPipeWrapper;

namespace ZalreVo
{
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
		public string FilePath(string sharedMessagePath) => "";
		public void Broadcast(string sharedMessagePath, string parameter, string id, NamedPipeServer<string> pipe, string name) { }
	}
}
