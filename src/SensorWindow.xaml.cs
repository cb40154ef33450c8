/*
 * Edits the sensor settings held in Config and applies some of them at once to the shared
 * SensorReadings and SpeechRecognizer. The constructor fills each control from Config before
 * attaching its handler, so setting the starting values does not save or restart anything. Each
 * handler writes one setting, calls Config.Save, and for camera changes stops and restarts capture
 * around the change. GetVideoResolutions links the device list to the resolution list: it fills
 * the VideoCapabilities field that both the resolution combo and Config.CameraResolutionIndex
 * index into. Every exception is caught and passed to HandleError, which shows it in the window
 * and logs it.
 */
using AForge.Video.DirectShow;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZalreVo
{
	/// <summary>
	/// Interaction logic for SensorWindow.xaml
	/// </summary>
	public partial class SensorWindow : Window
	{
		private Config Config;
		private SensorReadings SensorReadings;
		/// <summary>
		/// Filled by GetVideoResolutions and indexed by Config.CameraResolutionIndex. The
		/// resolution combo holds only distinct frame sizes, so its indices can differ from the
		/// indices of this array.
		/// </summary>
		private AForge.Video.DirectShow.VideoCapabilities[] VideoCapabilities;
		private SpeechRecognizer SpeechRecognizer;

		public SensorWindow(Config config, SensorReadings sensorReadings, SpeechRecognizer speechRecognizer)
		{
			Config = config;
			SensorReadings = sensorReadings;
			SpeechRecognizer = speechRecognizer;
			// An exception during setup is shown through HandleError instead of escaping the
			// constructor, so the window can still open with some controls filled.
			try
			{
				// use translation into other languages
				InitializeComponent();
				// FillMenuText must run after InitializeComponent, because the controls it sets up
				// only exist once the XAML has loaded.
				FillMenuText();

				// set control initial values
				textBoxWeatherLocation.Text = config.WeatherLocation;
				// Subscribing after the Text assignment keeps that first assignment from running
				// the handler and saving the value back.
				textBoxWeatherLocation.TextChanged += new TextChangedEventHandler(textBoxWeatherLocation_TextChanged);

				checkBoxSmallVocabulary.IsChecked = config.SmallVocabulary;
				// Checked and Unchecked share one handler, which reads IsChecked again rather than
				// relying on which event fired.
				checkBoxSmallVocabulary.Checked += new RoutedEventHandler(checkBoxSmallVocabulary_Checked);
				checkBoxSmallVocabulary.Unchecked += new RoutedEventHandler(checkBoxSmallVocabulary_Checked);

				checkBoxVideo.IsChecked = config.VideoOn;
				checkBoxVideo.Checked += new RoutedEventHandler(checkBoxVideo_Checked);
				checkBoxVideo.Unchecked += new RoutedEventHandler(checkBoxVideo_Checked);

				checkBoxSpeech.IsChecked = config.SpeechOn;
				checkBoxSpeech.Checked += new RoutedEventHandler(checkBoxSpeech_Checked);
				checkBoxSpeech.Unchecked += new RoutedEventHandler(checkBoxSpeech_Checked);

				checkBoxInputs.IsChecked = config.InputsOn;
				checkBoxInputs.Checked += new RoutedEventHandler(checkBoxInputs_Checked);
				checkBoxInputs.Unchecked += new RoutedEventHandler(checkBoxInputs_Checked);

				checkBoxSaturation.IsChecked = config.MovementAndSaturationOn;
				checkBoxSaturation.Checked += new RoutedEventHandler(checkBoxSaturation_Checked);
				checkBoxSaturation.Unchecked += new RoutedEventHandler(checkBoxSaturation_Checked);

				textBoxSpeechLocale.Text = config.SpeechLocale;
				textBoxSpeechLocale.TextChanged += new TextChangedEventHandler(textBoxSpeechLocale_TextChanged);

				textBoxFaceDetectSuppression.Text = config.FaceDetectSuppression.ToString();
				textBoxFaceDetectSuppression.TextChanged += new TextChangedEventHandler(textBoxFaceDetectSuppression_TextChanged);

				textBoxWords.Text = config.SmallVocabWords;
				textBoxWords.TextChanged += new TextChangedEventHandler(textBoxWords_TextChanged);

				// Video devices
				int i = -1;  // used to select item in combobox
				// With no devices, a placeholder item is shown at index 0. The device handler's
				// count check then ignores it.
				if (sensorReadings.VideoDevices == null || sensorReadings.VideoDevices.Count == 0)
				{
					ComboBoxVideoDevice.Items.Add("No DirectShow devices found");
					i = 0;
				}
				else
				{
					foreach (FilterInfo item in sensorReadings.VideoDevices)
					{
						ComboBoxVideoDevice.Items.Add(item.Name);
						// For example, with devices A, B and C and a saved moniker matching B, i
						// ends at 1. If no moniker matches, i stays -1 and the branch below is
						// taken.
						if (item.MonikerString == config.CameraDevice) i = ComboBoxVideoDevice.Items.Count - 1;
					}

					// check if nothing selected, can happen if device changed outside the program
					if (i == -1)
					{
						i = 0;
						// The first device replaces the saved one in Config, and a capture device
						// is created for it from its moniker string.
						config.CameraDevice = sensorReadings.VideoDevices[i].MonikerString;
						SensorReadings.VideoDevice = new VideoCaptureDevice(config.CameraDevice);
					}
				}
				ComboBoxVideoDevice.SelectedIndex = i;

				// Resolutions are loaded before the resolution handler is attached, so the
				// selection made here does not stop and restart capture.
				if (sensorReadings.VideoDevice != null) GetVideoResolutions(sensorReadings.VideoDevice);
				ComboBoxVideoDevice.SelectionChanged += new SelectionChangedEventHandler(ComboBoxVideoDevice_SelectionChanged);
				ComboBoxVideoResolution.SelectionChanged += new SelectionChangedEventHandler(ComboBoxVideoResolution_SelectionChanged);

				textBoxFaceDetectSuppression.Text = config.FaceDetectSuppression.ToString();
				ComboBoxFaceDetectType.Items.Add(Translator.GetText("Single"));
				ComboBoxFaceDetectType.Items.Add(Translator.GetText("No Overlap"));
				ComboBoxFaceDetectType.Items.Add(Translator.GetText("Average"));
				ComboHelper.SelectCombo(ComboBoxFaceDetectType, config.FaceDetectType);
				ComboBoxFaceDetectType.SelectionChanged += new SelectionChangedEventHandler(ComboBoxFaceDetectType_SelectionChanged);
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void textBoxWeatherLocation_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox textBox = sender as TextBox;
				if (!string.IsNullOrEmpty(textBox.Text))
				{
					Config.WeatherLocation = textBox.Text;
					Config.Save();
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		/// <summary>
		/// Handle change to text box setting from string to int
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void textBoxFaceDetectSuppression_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox textBox = sender as TextBox;
				if (!string.IsNullOrEmpty(textBox.Text))
				{
					// The leading "0" gives, for example, "5" → "05" → 5. Non-digit text such as
					// "-3" becomes "0-3", which makes Convert.ToInt32 throw a FormatException that
					// HandleError displays. Empty text is skipped, so the old value is kept.
					Config.FaceDetectSuppression = Convert.ToInt32("0" + textBox.Text);
					Config.Save();
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void textBoxSpeechLocale_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox textBox = sender as TextBox;
				if (!string.IsNullOrEmpty(textBox.Text))
				{
					Config.SpeechLocale = textBox.Text;
					Config.Save();
				}
				// The restart notice is shown after any edit, even one that leaves the box empty
				// and so saves nothing.
				TextInfo.Visibility = Visibility.Visible;
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void textBoxWords_TextChanged(object sender, TextChangedEventArgs e)
		{
			try
			{
				TextBox textBox = sender as TextBox;
				if (!string.IsNullOrEmpty(textBox.Text))
				{
					Config.SmallVocabWords = textBox.Text;
					Config.Save();
					// Unlike the locale box, this notice only appears when non-empty text was
					// saved.
					TextInfo.Visibility = Visibility.Visible;
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxSmallVocabulary_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				// IsChecked is a nullable bool, and an indeterminate (null) state is stored as
				// false.
				Config.SmallVocabulary = checkBoxSmallVocabulary.IsChecked ?? false;
				Config.Save();
				// The grammar is applied at once only when recognition is on and a recognizer was
				// supplied. Otherwise the saved setting takes effect later.
				if (Config.SpeechOn && SpeechRecognizer != null) SpeechRecognizer.SetGrammar(Config);
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxSpeech_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				Config.SpeechOn = checkBoxSpeech.IsChecked ?? false;
				Config.Save();
				TextInfo.Visibility = Visibility.Visible;
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxVideo_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				Config.VideoOn = checkBoxVideo.IsChecked ?? false;
				Config.Save();
				// Capture follows the box straight away rather than waiting for a restart.
				if (Config.VideoOn) SensorReadings.StartVideo();
				else SensorReadings.StopVideo();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxInputs_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				Config.InputsOn = checkBoxInputs.IsChecked ?? false;
				Config.Save();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void checkBoxSaturation_Checked(object sender, RoutedEventArgs e)
		{
			try
			{
				Config.MovementAndSaturationOn = checkBoxSaturation.IsChecked ?? false;
				Config.Save();
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void ComboBoxVideoDevice_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				ComboBox comboBox = sender as ComboBox;
				if (comboBox != null)
				{
					if (SensorReadings.VideoDevices != null && SensorReadings.VideoDevices.Count > 0)
					{
						// This bounds check rejects the -1 index a combo reports while it has no
						// selection.
						if (comboBox.SelectedIndex >= 0 && comboBox.SelectedIndex < SensorReadings.VideoDevices.Count)
						{
							// stop the video capture if in progress
							SensorReadings.StopVideo();
							if (SensorReadings.VideoDevice != null) SensorReadings.VideoDevice = null;
							Config.CameraDevice = SensorReadings.VideoDevices[comboBox.SelectedIndex].MonikerString;
							SensorReadings.VideoDevice = new VideoCaptureDevice(Config.CameraDevice);
							// Set to -1 before GetVideoResolutions, which replaces it with the
							// value from GetSafeResolutionIndex for the new device. Setting the
							// resolution combo's SelectedIndex there also runs the resolution
							// handler, because that handler is attached by now.
							Config.CameraResolutionIndex = -1;
							GetVideoResolutions(SensorReadings.VideoDevice);
							Config.Save();

							// restart video capture
							SensorReadings.StartVideo();
						}
					}
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void ComboBoxFaceDetectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				ComboBox comboBox = sender as ComboBox;
				if (comboBox != null)
				{
					// The stored value is the displayed, translated label, the same text the
					// constructor passes to SelectCombo to restore the choice.
					Config.FaceDetectType = comboBox.SelectedItem.ToString();
					Config.Save();
					// Suppression only applies to the Average type, so the box is enabled only for
					// it, read from the setting the same way the face detection reads it.
					textBoxFaceDetectSuppression.IsEnabled = SensorReadings.GetSearchMode() == FaceDetection.FaceSearchMode.Average;
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		private void ComboBoxVideoResolution_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				ComboBox comboBox = sender as ComboBox;
				if (comboBox != null)
				{
					if (SensorReadings.VideoDevices.Count > 0)
					{
						// The resolution list holds only the placeholder when there are no
						// capabilities, and this check keeps that case from going further.
						if (VideoCapabilities.Length > 0)
						{
							if (comboBox.SelectedIndex >= 0 && comboBox.SelectedIndex < VideoCapabilities.Length)
							{
								// stop the video capture if in progress
								SensorReadings.StopVideo();

								// The combo lists each frame size once, so the first capability
								// with the chosen size is the one saved and applied.
								int capabilityIndex = Array.FindIndex(VideoCapabilities, c => c.FrameSize.Equals(comboBox.SelectedItem));
								// update the selected device and video capabilities
								Config.CameraResolutionIndex = capabilityIndex;
								// The index saved is a position in VideoCapabilities, not in the
								// combo. For example, capabilities 640x480@30, 640x480@15 and
								// 320x240@30 appear as two combo items, and choosing 320x240 saves
								// index 2.
								Config.Save();
								// Capture is stopped first so the new resolution applies when
								// StartVideo runs.
								SensorReadings.VideoDevice.VideoResolution = VideoCapabilities[capabilityIndex];

								// restart video capture
								SensorReadings.StartVideo();
							}
						}
					}
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);
			}
		}

		/// <summary>
		/// Captures what capabilities the device has; what resolutions it supports
		/// and sets these in the form
		/// </summary>
		/// <param name="device"></param>
		private void GetVideoResolutions(VideoCaptureDevice device)
		{
			// The wait cursor is restored in the finally block, even when reading capabilities
			// fails.
			this.Cursor = Cursors.Wait;
			// The list is cleared first, so sizes from a previously selected device never remain.
			ComboBoxVideoResolution.Items.Clear();
			try
			{
				// get all supported video sizes from the selected video source
				VideoCapabilities = device.VideoCapabilities;

				// Capabilities can repeat a frame size with a different frame rate, so each size
				// is listed once only, and the combo shows the saved capability by its size.
				foreach (VideoCapabilities capabilty in VideoCapabilities)
				{
					// Contains compares frame sizes by value, so a size already listed at another
					// frame rate is not added again.
					if (!ComboBoxVideoResolution.Items.Contains(capabilty.FrameSize))
					{
						ComboBoxVideoResolution.Items.Add(capabilty.FrameSize);
						// The combo is enabled again once any size is added, undoing a disable
						// left by a device that had no capabilities.
						ComboBoxVideoResolution.IsEnabled = true;
					}
				}

				if (VideoCapabilities.Length == 0)
				{
					// With no capabilities, a disabled placeholder is selected, and
					// CameraResolutionIndex stays as it was.
					ComboBoxVideoResolution.Items.Add("The selected Video Device has no resolution information available");
					ComboBoxVideoResolution.IsEnabled = false;
					ComboBoxVideoResolution.SelectedIndex = 0;
				}
				else
				{
					// select the last used resolution if possible
					Config.CameraResolutionIndex = SensorReadings.GetSafeResolutionIndex();
					Config.Save();
					// The saved capability index is turned into a combo position by looking up its
					// frame size among the distinct sizes listed.
					ComboBoxVideoResolution.SelectedIndex = ComboBoxVideoResolution.Items.IndexOf(VideoCapabilities[Config.CameraResolutionIndex].FrameSize);
				}
			}
			catch (Exception Ex)
			{
				HandleError(Ex);

			}
			finally
			{
				this.Cursor = Cursors.Arrow;
			}
		}

		/// <summary>
		/// Writes the message and stack trace to the window's error text. It also hides the restart
		/// notice so the two texts do not show together, and logs the error under the
		/// "sensorwindow" tag.
		/// </summary>
		private void HandleError(Exception Ex)
		{
			TextError.Text = "Error: " + Ex.Message + ":" + Ex.StackTrace;
			TextError.Visibility = Visibility.Visible;
			TextInfo.Visibility = Visibility.Hidden;
			LogHelper.LogError("sensorwindow", Ex.Message, Ex.StackTrace);
		}

		private void FillMenuText()
		{
			// translate to different languages from hard coded strings in XAML
			// this is done as the dynamic resource doesn't appear to work with the current
			// method for swapping languages.
			// this only happens once on startup.
			checkBoxSmallVocabulary.Content = Translator.GetText("Small Vocabulary");
			checkBoxSmallVocabulary.ToolTip = Translator.GetText("Limit the vocabulary to words in the box below.  This improves recognition accuracy");
			checkBoxSpeech.Content = Translator.GetText("Speech Recognition On");
			checkBoxSpeech.ToolTip = Translator.GetText("Turn speech recognition on or off");
			checkBoxVideo.Content = Translator.GetText("Camera On");
			checkBoxVideo.ToolTip = Translator.GetText("Turn camera on or off");
			checkBoxInputs.Content = Translator.GetText("Inputs On");
			checkBoxInputs.ToolTip = Translator.GetText("Turn inputs on or off");
			checkBoxSaturation.Content = Translator.GetText("Movement and Saturation On");
			checkBoxSaturation.ToolTip = Translator.GetText("Turn movement and saturation sensing on or off.  This speeds up image processing");
			labelWeather.Content = Translator.GetText("Weather location") + ":";
			textBoxWeatherLocation.ToolTip = Translator.GetText("This sets the location to use for weather readings.  Use either postcode, country or place, country. e.g BS8 1RL, UK or Bristol, UK");
			label6.Content = Translator.GetText("Video Device") + ":";
			ComboBoxVideoDevice.ToolTip = Translator.GetText("Choose your camera");
			label11.Content = Translator.GetText("Resolution") + ":";
			ComboBoxVideoResolution.ToolTip = Translator.GetText("Choose your camera resolution.  Smaller is faster but less accurate.  320 x 240 is about right");
			labelFaceDetectType.Content = Translator.GetText("Face Detect Type") + ":";
			ComboBoxFaceDetectType.ToolTip = Translator.GetText("Choose how the face is detected: Single stops after first face, No Overlap skips faces in the same rectangle, Average takes average position of overlapping faces");
			label12.Content = Translator.GetText("Face Detect Suppression") + ":";
			textBoxFaceDetectSuppression.ToolTip = Translator.GetText("When face detect type is Average this limits the number of faces that are found.  Normally between 1 and 6");
			label13.Content = Translator.GetText("Speech Recognition Locale") + ":";
			textBoxSpeechLocale.ToolTip = Translator.GetText("Set the language of the recognition which improves the recognition accuracy.  Leave this set to en-US unless you have installed other language packs through Control Panel");
			label14.Content = Translator.GetText("Small Vocabulary Words") + ":";
			textBoxWords.ToolTip = Translator.GetText("When Small Vocabulary is on these are the words that may be recognized.  Some words will work better than others");
			// This is the restart notice that the speech-related handlers make visible, with the
			// product name filled into its placeholder.
			TextInfo.Text = Translator.GetFormat1Text("Changes to speech recognition settings will take effect when you next restart {0} software", "ZalreVo");
		}

	}
}
