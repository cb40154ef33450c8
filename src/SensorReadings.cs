/*
 * Supplies the current values of the sensing blocks. The constructor picks a camera and may start
 * it. Video_NewFrame then runs on the camera thread for each frame and stores face, colour,
 * movement and saturation readings in fields; GetValueForType reads those fields from the caller's
 * thread without locking. Web results and weather are fetched on thread-pool threads into caches,
 * so a read returns the last cached value or a default. Inputs reach the machine in two steps:
 * GetInput and GetI2C mark an input Active when their start flag is set, and ReadInputs then polls
 * the machine for active inputs at most every 100 ms.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Xml.Linq;
using AForge.Video;
using AForge.Video.DirectShow;
using FaceDetection;
using Newtonsoft.Json.Linq;

namespace ZalreVo
{
	/// <summary>
	/// The values behind the sensing blocks: camera, keys, inputs, timer, speech, messages, time,
	/// location, web calls and weather. Network values are fetched in the background, so reading a
	/// value never waits on I/O.
	/// </summary>
	public class SensorReadings
	{
		/// <summary>
		/// Raised from Video_NewFrame on the camera thread. The frame bitmap in the FaceUI is
		/// disposed as soon as the handlers return, so they must finish with it before returning.
		/// </summary>
		public delegate void FrameUpdateEventHandler(object sender, SensorNewFrameEventArgs eventArgs);
		public event FrameUpdateEventHandler SensorReadings_NewFrame;

		private readonly Config config;
		/// <summary>
		/// The caller's lists, searched by name on each read, so later changes to them take effect.
		/// </summary>
		private readonly List<WebCall> webcallList;
		private readonly List<I2C> i2cList;
		/// <summary>
		/// Set by the image's SizeChanged handler. While they are still 0, frame-to-display scaling
		/// falls back to 1.
		/// </summary>
		private double displayWidth, displayHeight;
		/// <summary>
		/// Starts at MinValue so the first ReadInputs call passes the 100 ms check.
		/// </summary>
		private DateTime lastInputRead = DateTime.MinValue;
		/// <summary>
		/// Replaced as a whole by SetFromOhLocationInfo. It is null until then, and GetValueForType
		/// reads an empty OhLocationInfo in its place.
		/// </summary>
		private volatile OhDotComNet.OhLocationInfo location;
		/// <summary>
		/// Replaced only by a reading whose LastRead is set, so a bad fetch keeps the previous
		/// weather.
		/// </summary>
		private volatile Weather weather = new Weather();
		/// <summary>
		/// Starts at MinValue so the first GetWeather call with start set fetches at once.
		/// </summary>
		private DateTime weatherAsked = DateTime.MinValue;
		/// <summary>
		/// Keyed by selected + "\n" + text. Both dictionaries are read and written only while
		/// holding the lock on webResults.
		/// </summary>
		private readonly Dictionary<string, string> webResults = new Dictionary<string, string>();
		private readonly Dictionary<string, DateTime> webAsked = new Dictionary<string, DateTime>();
		// Camera values of the latest frame, all 0-10 across the frame.
		private byte[] lastGrey;
		/// <summary>
		/// faceMove is how far the face centre moved between two frames that both had a face.
		/// moveAmount is the share of samples whose brightness changed, scaled so that all of them
		/// gives 10.
		/// </summary>
		private double faceMove, moveX, moveY, moveAmount, sampleHue;
		private bool moving;
		/// <summary>
		/// Ten hue bands, with null where a band had no pixels. A new array is built for each
		/// frame, so a reader sees one frame's set.
		/// </summary>
		private double[][] hueCentres;
		private double[] biggestCentre;

		public SensorReadings(Config config, System.Windows.Controls.Image frameHolder, List<WebCall> webcallList, List<I2C> i2cList)
		{
			this.config = config;
			this.webcallList = webcallList;
			this.i2cList = i2cList;
			try
			{
				// The camera thread may not read the image's size, so it is kept here.
				frameHolder.SizeChanged += (s, e) => { displayWidth = e.NewSize.Width; displayHeight = e.NewSize.Height; };
				// Enumerating or opening devices can throw; the message then goes into ErrorString
				// and the readings stay at their defaults.
				VideoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
				if (VideoDevices.Count > 0)
				{
					FilterInfo device = VideoDevices.Cast<FilterInfo>().FirstOrDefault(d => d.MonikerString == config.CameraDevice) ?? VideoDevices[0];
					config.CameraDevice = device.MonikerString;
					VideoDevice = new VideoCaptureDevice(device.MonikerString);
					if (config.VideoOn) StartVideo();
				}
			}
			catch (Exception ex)
			{
				ErrorString = ex.Message;
			}
		}

		public string ErrorString = "";

		/// <summary>
		/// "movement" as the choice switches the camera blocks to motion readings. The result is a
		/// double, a string or null; null also comes back for unlisted block types and after a
		/// logged exception.
		/// </summary>
		public object GetValueForType(Block block, string selected, string text, Model currentModel, Stopwatch stopwatch, double mouthOpen, double topLipOpen, double bottomLipOpen, SpeechRecognizer speechRecognizer, Machine machine, Message message, bool showBoxesAndStartInputs)
		{
			try
			{
				bool movement = selected == "movement";
				// The block's text wins when given, else the drop-down choice is used as the hue.
				string hueText = string.IsNullOrEmpty(text) ? selected : text;
				OhDotComNet.OhLocationInfo loc = location ?? new OhDotComNet.OhLocationInfo();
				DateTime now = DateTime.Now;
				switch (block.BlockType)
				{
					case BlockType.CameraX: return movement ? moveX : CameraX;
					case BlockType.CameraY: return movement ? moveY : CameraY;
					case BlockType.FacesDetected: return movement ? (moving ? 1.0 : 0.0) : FacesDetected;
					case BlockType.FaceSize: return movement ? moveAmount : FaceSize;
					case BlockType.Movement: return movement ? moveAmount : faceMove;
					case BlockType.CameraColour: return sampleHue;
					case BlockType.SaturationX: return SaturationCentre(hueText, 0);
					case BlockType.SaturationY: return SaturationCentre(hueText, 1);
					case BlockType.ColourName: return ColourHelper.GetColourName(ColourHelper.FillColourList(), VariableHelper.GetValue(hueText));
					// Screen pixels are scaled to 0-10; for example x = 960 on a 1920-wide screen
					// gives 5.0.
					case BlockType.MouseX: return System.Windows.Forms.Control.MousePosition.X * 10.0 / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
					case BlockType.MouseY: return System.Windows.Forms.Control.MousePosition.Y * 10.0 / System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
					case BlockType.GenericMotor:
						// A missing model or motor gives 0, and so does a NaN position.
						double position = currentModel?.FindByName(selected)?.Position ?? 0;
						return double.IsNaN(position) ? 0 : position;
					case BlockType.GenericLED: return currentModel?.GetColour(selected) ?? 0;
					case BlockType.GenericKeyPress: return IsKeyDown(selected) ? 1.0 : 0.0;
					case BlockType.GenericInput:
					case BlockType.GenericBooleanInput: return GetInput(machine, selected, showBoxesAndStartInputs);
					case BlockType.I2CInput: return GetI2C(machine, selected, text, showBoxesAndStartInputs);
					case BlockType.Webservice: return GetWebResult(selected, text, showBoxesAndStartInputs);
					case BlockType.Weather: return GetWeather(showBoxesAndStartInputs).Condition;
					case BlockType.Temperature: return GetWeather(showBoxesAndStartInputs).Temperature;
					case BlockType.GenericTime:
						switch (selected)
						{
							case "year": return (double)now.Year;
							case "month": return (double)now.Month;
							case "date": return (double)now.Day;
							// The DayOfWeek number, so Sunday is 0 and Saturday 6.
							case "day of week": return (double)(int)now.DayOfWeek;
							case "hour": return (double)now.Hour;
							case "minute": return (double)now.Minute;
							case "second": return (double)now.Second;
							// The names come in the current culture's language.
							case "day name": return now.ToString("dddd");
							case "month name": return now.ToString("MMMM");
						}
						// Any other choice has no value.
						return null;
					case BlockType.Timer:
					case BlockType.ResetTimer: return stopwatch?.Elapsed.TotalSeconds ?? 0;
					case BlockType.Speech: return mouthOpen;
					case BlockType.TopLip: return topLipOpen;
					case BlockType.BottomLip: return bottomLipOpen;
					// AudioLevel runs 0-100, so it is divided by 10 onto the blocks' 0-10 scale.
					case BlockType.Loudness: return (speechRecognizer?.AudioLevel ?? 0) / 10.0;
					case BlockType.Answer: return Answer ?? "";
					case BlockType.MessageParameter: return message?.Parameter ?? "";
					case BlockType.MessageID: return message?.Id ?? "";
					case BlockType.OPIHeight: return loc.Height;
					case BlockType.OPITemperature: return loc.Temperature;
					case BlockType.OPIVerticalVelocity: return loc.VerticalVelocity;
					case BlockType.OPIHorizontalVelocity: return loc.HorizontalVelocity;
					case BlockType.OPICourseDegrees: return loc.CourseDegrees;
					case BlockType.OPILocationX: return loc.LocationX ?? "";
					case BlockType.OPILocationY: return loc.LocationY ?? "";
				}
			}
			catch (Exception ex)
			{
				LogHelper.LogError("sensorreadings", ex.Message, ex.StackTrace);
			}
			return null;
		}

		public bool IsKeyDown(string keyName)
		{
			// Only the single last key is held, so at most one key name counts as down at a time.
			Key key = LastKey;
			return key != Key.None && MapKeyName(key) == keyName;
		}

		/// <summary>The untranslated key name that the key drop-downs store, or "" for other keys.</summary>
		public string MapKeyName(Key key)
		{
			switch (key)
			{
				case Key.Up: return "up arrow";
				case Key.Down: return "down arrow";
				case Key.Right: return "right arrow";
				case Key.Left: return "left arrow";
				case Key.Space: return "space";
			}
			// Letters map by offset, for example Key.C gives "C". The top-row and keypad digits
			// both map to the same name, so NumPad7 and D7 are both "7".
			if (key >= Key.A && key <= Key.Z) return ((char)('A' + (key - Key.A))).ToString();
			if (key >= Key.D0 && key <= Key.D9) return ((char)('0' + (key - Key.D0))).ToString();
			if (key >= Key.NumPad0 && key <= Key.NumPad9) return ((char)('0' + (key - Key.NumPad0))).ToString();
			return "";
		}

		/// <summary>
		/// Volatile, so a read on any thread sees the latest write.
		/// </summary>
		private volatile Key lastKey;
		public Key LastKey { get { return lastKey; } set { lastKey = value; } }

		/// <summary>The 0-10 reading of the input whose channel is selected; startInput makes
		/// ReadInputs poll it.</summary>
		public double GetInput(Machine machine, string selected, bool startInput)
		{
			// Inputs are matched by the string form of their channel against the choice.
			Input input = machine?.Inputs.Find(i => i.Channel.ToString() == selected);
			if (input == null) return 0;
			// Active stays set; nothing in this class clears it, so ReadInputs keeps polling the
			// input.
			if (startInput) input.Active = true;
			return input.GetValue();
		}

		/// <summary>Asks the machine for the active inputs at most every 100 ms.</summary>
		public void ReadInputs(Machine machine)
		{
			// Skips the poll when there is no machine, inputs are off, or less than 100 ms has
			// passed.
			if (machine == null || !config.InputsOn || (DateTime.Now - lastInputRead).TotalMilliseconds < 100) return;
			if (machine.Inputs.Any(i => i.Active) || machine.I2CInputs.Any(i => i.Active))
			{
				// The time is stamped only when a poll is actually made, so idle calls do not
				// delay the next one.
				lastInputRead = DateTime.Now;
				machine.GetVariables();
			}
		}

		public void Reset()
		{
			Asking = false;
			Listening = false;
			Answer = "";
			// Clearing both caches under one lock lets the next read with start set fetch every
			// web call again at once.
			lock (webResults)
			{
				webResults.Clear();
				webAsked.Clear();
			}
		}

		public volatile bool Asking;
		public volatile string Answer = "";
		public volatile bool Listening;

		public void StartVideo()
		{
			VideoCaptureDevice device = VideoDevice;
			if (!config.VideoOn || device == null || device.IsRunning) return;
			// A resolution is chosen only when none is set yet, so an existing choice survives a
			// restart.
			if (device.VideoResolution == null)
			{
				int index = GetSafeResolutionIndex();
				if (index >= 0) device.VideoResolution = device.VideoCapabilities[index];
			}
			// Removing the handler before adding it keeps repeated StartVideo calls from attaching
			// it twice.
			device.NewFrame -= Video_NewFrame;
			device.NewFrame += Video_NewFrame;
			device.Start();
		}

		/// <summary>The wait is bounded: a frame handler may be waiting on the UI thread that
		/// calls this.</summary>
		public void StopVideo()
		{
			VideoCaptureDevice device = VideoDevice;
			if (device == null || !device.IsRunning) return;
			device.SignalToStop();
			// Waits at most 100 × 20 ms = 2 s, then goes on even if the device is still running.
			for (int i = 0; i < 100 && device.IsRunning; i++) Thread.Sleep(20);
			// Without this, the first frame after a restart would be compared with an old frame.
			lastGrey = null;
		}

		public VideoCaptureDevice VideoDevice { get; set; }
		public FilterInfoCollection VideoDevices { get; }

		/// <summary>The configured resolution if the device has it, else 320x240, else the first;
		/// -1 without a device or sizes.</summary>
		public int GetSafeResolutionIndex()
		{
			VideoCapabilities[] sizes = VideoDevice?.VideoCapabilities;
			if (sizes == null || sizes.Length == 0) return -1;
			if (config.CameraResolutionIndex >= 0 && config.CameraResolutionIndex < sizes.Length) return config.CameraResolutionIndex;
			// For example, a configured index of 5 with only 3 sizes falls through to the 320x240
			// entry. If there is no such entry, FindIndex gives -1, which Math.Max turns into 0.
			return Math.Max(0, Array.FindIndex(sizes, c => c.FrameSize.Width == 320 && c.FrameSize.Height == 240));
		}

		public void SetFromOhLocationInfo(OhDotComNet.OhLocationInfo loc)
		{
			location = loc;
		}

		/// <summary>The last face found (kept when a frame has none), 0-10 across the frame.</summary>
		public double CameraX, CameraY, FaceSize;
		public int FacesDetected;
		public long FaceDetectMilliseconds;

		private double GetI2C(Machine machine, string selected, string text, bool start)
		{
			I2C i2c = i2cList.Find(d => d.Name == selected);
			// An unknown device name, or a slot index outside the machine's I2CInputs, reads 0.
			if (machine == null || i2c == null || i2c.Input < 0 || i2c.Input >= machine.I2CInputs.Count) return 0;
			if (start)
			{
				// Binds the device to its slot so the machine's next poll reads it.
				I2CInput slot = machine.I2CInputs[i2c.Input];
				slot.I2c = i2c;
				slot.Active = true;
			}
			// Without text, the result named "X" is read; names match regardless of case.
			string name = string.IsNullOrEmpty(text) ? "X" : text;
			return i2c.Results.Find(r => string.Equals(r.Name, name, StringComparison.OrdinalIgnoreCase))?.Val ?? 0;
		}

		/// <summary>The last result for this web call and text; a fetch starts in the background
		/// at most once a minute.</summary>
		private string GetWebResult(string selected, string text, bool start)
		{
			string key = selected + "\n" + text;
			lock (webResults)
			{
				DateTime asked;
				WebCall call = webcallList.Find(c => c.Name == selected);
				// Fetches only when the call exists and this key has never been asked or was last
				// asked a minute or more ago.
				if (start && call != null && (!webAsked.TryGetValue(key, out asked) || (DateTime.Now - asked).TotalMinutes >= 1))
				{
					// Stamped before the fetch runs, so a failing call is also retried only once a
					// minute.
					webAsked[key] = DateTime.Now;
					ThreadPool.QueueUserWorkItem(_ => FetchWebResult(call, text, key));
				}
				string result;
				// Gives "" until the first fetch for this key has stored a result.
				return webResults.TryGetValue(key, out result) ? result : "";
			}
		}

		/// <summary>Url holds {0} for the block text; Property is a JSON path or the name of an
		/// XML element.</summary>
		private void FetchWebResult(WebCall call, string text, string key)
		{
			try
			{
				string body;
				using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
				{
					client.Headers[HttpRequestHeader.UserAgent] = "ZalreVo";
					// The block text is escaped before going into {0}; for example "New York"
					// becomes "New%20York".
					body = client.DownloadString(string.Format(call.Url, Uri.EscapeDataString(text ?? "")));
				}
				string result;
				if (string.Equals(call.Format, "xml", StringComparison.OrdinalIgnoreCase))
					result = XDocument.Parse(body).Descendants().FirstOrDefault(e => e.Name.LocalName == call.Property)?.Value;
				else
				{
					JToken json = JToken.Parse(body);
					// Tries Property as a path first, then as a name at any depth. For example,
					// with Property "temp" and body {"main":{"temp":3}}, the path finds nothing
					// and "$..temp" finds 3.
					result = (json.SelectToken(call.Property) ?? json.SelectTokens("$.." + call.Property).FirstOrDefault())?.ToString();
				}
				// Reached only on success; after a failure the previous result for the key stays.
				lock (webResults) webResults[key] = result ?? "";
			}
			catch (Exception ex)
			{
				LogHelper.LogError("sensorreadings", ex.Message, ex.StackTrace);
			}
		}

		/// <summary>The last good reading of the feed for Config.WeatherLocation, asked for in
		/// the background at most every 15 minutes.</summary>
		private Weather GetWeather(bool start)
		{
			if (start && (DateTime.Now - weatherAsked).TotalMinutes >= 15)
			{
				weatherAsked = DateTime.Now;
				// WeatherUrl takes the escaped location as {0} and the weather code as {1}.
				string url = string.Format(Properties.Settings.Default.WeatherUrl,
					Uri.EscapeDataString(config.WeatherLocation ?? ""), Uri.EscapeDataString(config.WeatherCode ?? ""));
				ThreadPool.QueueUserWorkItem(_ =>
				{
					try
					{
						Weather read = new Weather(XDocument.Load(url));
						if (read.LastRead != DateTime.MinValue) weather = read;
					}
					catch (Exception ex)
					{
						LogHelper.LogError("sensorreadings", ex.Message, ex.StackTrace);
					}
				});
			}
			// Returns at once, possibly with the previous reading or an empty Weather, without
			// waiting for the fetch.
			return weather;
		}

		/// <summary>The centre of the strongly saturated pixels nearest the hue in text, else of
		/// the biggest saturated hue; 0 while processing is off.</summary>
		private double SaturationCentre(string hueText, int axis)
		{
			double[][] centres = hueCentres;
			if (centres == null) return 0;
			// The value's whole part, wrapped into 0-9. For example, 12.7 gives band 2, and -3
			// gives (-3 + 10) % 10 = 7.
			int bucket = ((int)Math.Floor(VariableHelper.GetValue(hueText)) % 10 + 10) % 10;
			// A band with no saturated pixels falls back to the biggest band's centre.
			double[] centre = centres[bucket] ?? biggestCentre;
			return centre == null ? 0 : centre[axis];
		}

		/// <summary>Runs on the camera thread: detects faces, samples colour, movement and
		/// saturation, then hands the frame on and disposes it.</summary>
		private void Video_NewFrame(object sender, NewFrameEventArgs eventArgs)
		{
			// Created outside the try so the finally block can dispose its frame even when
			// processing throws.
			FaceUI faceUI = new FaceUI();
			try
			{
				// A new Bitmap of the frame, owned by this handler and disposed in finally.
				Bitmap frame = new Bitmap(eventArgs.Frame);
				faceUI.CameraFrame = frame;
				int w = frame.Width, h = frame.Height;
				// Scales frame pixels to the displayed image. For example, a 640-wide frame shown
				// 320 wide gives sx = 0.5.
				double sx = displayWidth > 0 ? displayWidth / w : 1, sy = displayHeight > 0 ? displayHeight / h : 1;

				Stopwatch watch = Stopwatch.StartNew();
				Rectangle[] faces = FaceDetector.Detect(frame, GetSearchMode(), config.FaceDetectSuppression);
				FaceDetectMilliseconds = watch.ElapsedMilliseconds;
				FacesDetected = faces.Length;
				foreach (Rectangle r in faces) faceUI.Faces.Add(new HandyRect(r.X * sx, r.Y * sy, r.Width * sx, r.Height * sy));
				if (faces.Length > 0)
				{
					// Only the first face counts. For example, X 200 and width 80 in a 640-wide
					// frame gives a centre of 240, and 240 × 10 / 640 = 3.75.
					double x = (faces[0].X + faces[0].Width / 2.0) * 10 / w, y = (faces[0].Y + faces[0].Height / 2.0) * 10 / h;
					// The distance, in 0-10 units, from the previous stored face centre to this
					// one.
					faceMove = Math.Sqrt((x - CameraX) * (x - CameraX) + (y - CameraY) * (y - CameraY));
					CameraX = x;
					CameraY = y;
					FaceSize = faces[0].Width * 10.0 / w;
				}

				// In Format32bppArgb each pixel is four bytes in the order blue, green, red,
				// alpha, which the samplers rely on.
				BitmapData data = frame.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				byte[] pixels = new byte[data.Stride * h];
				Marshal.Copy(data.Scan0, pixels, 0, pixels.Length);
				// The bits are unlocked before sampling, because the samplers only use the copied
				// array.
				frame.UnlockBits(data);
				SampleColour(faceUI, pixels, data.Stride, w, h, sx, sy);
				if (config.MovementAndSaturationOn)
					SampleMovementAndSaturation(faceUI, pixels, data.Stride, w, h, sx, sy);
				else
				{
					// With processing off, these reset so the blocks read 0 and "not moving"
					// rather than stale values.
					lastGrey = null;
					hueCentres = null;
					moving = false;
					moveAmount = 0;
				}

				SensorReadings_NewFrame?.Invoke(this, new SensorNewFrameEventArgs(faceUI));
			}
			catch (Exception ex)
			{
				LogHelper.LogError("sensorreadings", ex.Message, ex.StackTrace);
			}
			finally
			{
				faceUI.CameraFrame?.Dispose();
			}
		}

		/// <summary>The setting holds the type as shown, possibly translated.</summary>
		internal FaceSearchMode GetSearchMode()
		{
			string type = config.FaceDetectType ?? "";
			// Matches the English name in any case, or the translated name exactly; any other
			// setting gives Single.
			if (type.ToUpper() == "AVERAGE" || type == Translator.GetText("Average")) return FaceSearchMode.Average;
			if (type.ToUpper() == "NO OVERLAP" || type == Translator.GetText("No Overlap")) return FaceSearchMode.NoOverlap;
			return FaceSearchMode.Single;
		}

		/// <summary>The hue (0-10) of the mean colour of a patch a tenth of the frame across at its
		/// centre.</summary>
		private void SampleColour(FaceUI faceUI, byte[] pixels, int stride, int w, int h, double sx, double sy)
		{
			// For example, 640x480 gives a 64x48 patch at left 288, top 216.
			int pw = Math.Max(1, w / 10), ph = Math.Max(1, h / 10), left = (w - pw) / 2, top = (h - ph) / 2;
			long r = 0, g = 0, b = 0;
			for (int y = top; y < top + ph; y++)
				for (int x = left; x < left + pw; x++)
				{
					int i = y * stride + x * 4;
					b += pixels[i];
					g += pixels[i + 1];
					r += pixels[i + 2];
				}
			int n = pw * ph;
			// GetHue gives degrees from 0 to 360, so dividing by 36 gives 0-10; for example, a
			// mean of pure green (120°) gives 3.33.
			sampleHue = Color.FromArgb((int)(r / n), (int)(g / n), (int)(b / n)).GetHue() / 36;
			faceUI.ColourSampleRect = new HandyRect(left * sx, top * sy, pw * sx, ph * sy);
		}

		/// <summary>On every fourth pixel each way: pixels whose brightness changed since the last
		/// frame, and strongly saturated pixels grouped into ten hue bands.</summary>
		private void SampleMovementAndSaturation(FaceUI faceUI, byte[] pixels, int stride, int w, int h, double sx, double sy)
		{
			const int step = 4;
			// Sized for one byte per sample, with a spare row and column for widths or heights
			// that are not multiples of 4.
			byte[] grey = new byte[(w / step + 1) * (h / step + 1)];
			// A change of frame size drops the comparison for this frame.
			byte[] previous = lastGrey != null && lastGrey.Length == grey.Length ? lastGrey : null;
			double[] hueX = new double[10], hueY = new double[10];
			int[] hueCount = new int[10];
			double moveSumX = 0, moveSumY = 0;
			int moved = 0, samples = 0;
			for (int y = 0; y < h; y += step)
				for (int x = 0; x < w; x += step)
				{
					int i = y * stride + x * 4;
					Color c = Color.FromArgb(pixels[i + 2], pixels[i + 1], pixels[i]);
					grey[samples] = (byte)((c.R + c.G + c.B) / 3);
					// A sample counts as changed when its brightness moved by more than 32 of 255.
					if (previous != null && Math.Abs(grey[samples] - previous[samples]) > 32)
					{
						moved++;
						moveSumX += x;
						moveSumY += y;
					}
					samples++;
					// Grey, very dark and very light pixels are left out of the hue bands.
					if (c.GetSaturation() > 0.6 && c.GetBrightness() > 0.2 && c.GetBrightness() < 0.8)
					{
						// Each band covers 36 degrees of hue, matching the 0-10 scale of
						// CameraColour.
						int band = (int)(c.GetHue() / 36) % 10;
						hueX[band] += x;
						hueY[band] += y;
						hueCount[band]++;
					}
				}
			lastGrey = grey;

			// More than 1% of samples must change. For example, 640x480 gives 160 × 120 = 19200
			// samples, so more than 192 must change.
			moving = moved > samples / 100;
			// For example, 1920 changed samples out of 19200 give 1.0.
			moveAmount = moved * 10.0 / samples;
			// When nothing moves, moveX and moveY keep the last moving frame's centre.
			if (moving)
			{
				moveX = moveSumX / moved * 10 / w;
				moveY = moveSumY / moved * 10 / h;
				faceUI.MovementInfo = new MovementInfo { CentreScaledPixels = new System.Windows.Point(moveSumX / moved * sx, moveSumY / moved * sy) };
			}

			double[][] centres = new double[10][];
			int biggest = -1;
			for (int band = 0; band < 10; band++)
			{
				if (hueCount[band] == 0) continue;
				centres[band] = new[] { hueX[band] / hueCount[band] * 10 / w, hueY[band] / hueCount[band] * 10 / h };
				// Ties keep the lower band, since only a strictly larger count replaces it.
				if (biggest < 0 || hueCount[band] > hueCount[biggest]) biggest = band;
			}
			biggestCentre = biggest < 0 ? null : centres[biggest];
			hueCentres = centres;
			if (biggest >= 0)
				faceUI.HSLCentresInfo = new HSLCentresInfo { BiggestSaturationScaledPixels = new System.Windows.Point(centres[biggest][0] * w / 10 * sx, centres[biggest][1] * h / 10 * sy) };
		}
	}
}
