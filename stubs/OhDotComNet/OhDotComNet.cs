// Stand-in for the OhDotComNet library that the location port and the named pipe use.
// OhLocationInfo holds what a location device reports and asks for; HandyMessage reads a
// message sent through the pipe in the form Message.Broadcast writes: "name,parameter,id".
using System.Collections.Generic;

namespace OhDotComNet
{
	/// <summary>Readings and commands from the location device.</summary>
	public class OhLocationInfo
	{
		public double Height;
		public double Temperature;
		public double VerticalVelocity;
		public double HorizontalVelocity;
		public double CourseDegrees;
		public string LocationX = "";
		public string LocationY = "";
		public bool Close;
		public bool Stop;
		public bool Start;
		public bool Reset;
		public string KeyPresses = "";
		public List<HandyMessage> Messages = new List<HandyMessage>();
	}

	/// <summary>A named message with its parameter and sender id.</summary>
	public class HandyMessage
	{
		public string Name = "";
		public string Parameter = "";
		public string Id = "";

		/// <summary>Name before the first comma, id after the last, the parameter between.</summary>
		public HandyMessage(string text)
		{
			if (string.IsNullOrEmpty(text)) return;
			int first = text.IndexOf(',');
			if (first < 0)
			{
				Name = text;
				return;
			}
			Name = text.Substring(0, first);
			int last = text.LastIndexOf(',');
			if (last == first)
			{
				Parameter = text.Substring(first + 1);
				return;
			}
			Parameter = text.Substring(first + 1, last - first - 1);
			Id = text.Substring(last + 1);
		}
	}
}
