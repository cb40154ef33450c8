using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Input;
using AForge.Video.DirectShow;

namespace ZalreVo
{
	public class SensorReadings
	{
		public delegate void FrameUpdateEventHandler(object sender, SensorNewFrameEventArgs eventArgs);
		public event FrameUpdateEventHandler SensorReadings_NewFrame;
		public SensorReadings(Config config, System.Windows.Controls.Image frameHolder, List<WebCall> webcallList, List<I2C> i2cList) { }
		public string ErrorString = "";
		public object GetValueForType(Block block, string selected, string text, Model currentModel, Stopwatch stopwatch, double mouthOpen, double topLipOpen, double bottomLipOpen, SpeechRecognizer speechRecognizer, Machine machine, Message message, bool showBoxesAndStartInputs) => null;
		public bool IsKeyDown(string keyName) => false;
		public string MapKeyName(Key key) => "";
		public Key LastKey { get; set; }
		public double GetInput(Machine machine, string selected, bool startInput) => 0;
		public void ReadInputs(Machine machine) { }
		public void Reset() { }
		public volatile bool Asking;
		public string Answer = "";
		public volatile bool Listening;
		public void StartVideo() { }
		public void StopVideo() { }
		public VideoCaptureDevice VideoDevice { get; set; }
		public FilterInfoCollection VideoDevices { get; } = new FilterInfoCollection(FilterCategory.VideoInputDevice);
		public int GetSafeResolutionIndex() => -1;
		public void SetFromOhLocationInfo(OhDotComNet.OhLocationInfo loc) { }
		public double CameraX, CameraY, FaceSize;
		public int FacesDetected;
		public long FaceDetectMilliseconds;
	}
}
