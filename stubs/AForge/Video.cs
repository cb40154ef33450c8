// Stand-in for the AForge.NET video libraries (AForge.Video, AForge.Video.DirectShow,
// AForge.Imaging, AForge.Imaging.Filters). A camera is a device: this replacement finds no
// DirectShow camera, so the program runs without video. The members the program calls exist.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video
{
	public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);

	/// <summary>A frame from a video source; the source owns the bitmap.</summary>
	public class NewFrameEventArgs : EventArgs
	{
		public NewFrameEventArgs(Bitmap frame)
		{
			Frame = frame;
		}

		public Bitmap Frame { get; }
	}
}

namespace AForge.Video.DirectShow
{
	using AForge.Video;

	/// <summary>The categories of DirectShow filters.</summary>
	public static class FilterCategory
	{
		public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
	}

	/// <summary>One DirectShow filter (a camera).</summary>
	public class FilterInfo
	{
		public FilterInfo(string name, string monikerString)
		{
			Name = name;
			MonikerString = monikerString;
		}

		public string Name { get; }
		public string MonikerString { get; }
	}

	/// <summary>The filters of a category; this stand-in finds none.</summary>
	public class FilterInfoCollection : IEnumerable<FilterInfo>
	{
		private readonly List<FilterInfo> filters = new List<FilterInfo>();

		public FilterInfoCollection(Guid category)
		{
		}

		public int Count => filters.Count;

		public FilterInfo this[int index] => filters[index];

		public IEnumerator<FilterInfo> GetEnumerator() => filters.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => filters.GetEnumerator();
	}

	/// <summary>A frame size a camera offers.</summary>
	public class VideoCapabilities
	{
		public VideoCapabilities(Size frameSize)
		{
			FrameSize = frameSize;
		}

		public Size FrameSize { get; }

		public override bool Equals(object obj) => obj is VideoCapabilities other && other.FrameSize == FrameSize;

		public override int GetHashCode() => FrameSize.GetHashCode();
	}

	/// <summary>A camera opened by its moniker; with no camera it offers no frame size and
	/// delivers no frame.</summary>
	public class VideoCaptureDevice
	{
		public VideoCaptureDevice(string deviceMoniker)
		{
		}

		public event NewFrameEventHandler NewFrame;

		public VideoCapabilities[] VideoCapabilities { get; } = new VideoCapabilities[0];

		public VideoCapabilities VideoResolution { get; set; }

		public bool IsRunning { get; private set; }

		public void Start()
		{
		}

		public void SignalToStop()
		{
			IsRunning = false;
		}

		public void WaitForStop()
		{
		}

		public void Stop()
		{
			IsRunning = false;
		}
	}
}

namespace AForge.Imaging
{
	/// <summary>Kept so that the namespace exists for the program's using directives.</summary>
	internal static class NamespaceHolder
	{
	}
}

namespace AForge.Imaging.Filters
{
	/// <summary>Kept so that the namespace exists for the program's using directives.</summary>
	internal static class NamespaceHolder
	{
	}
}
