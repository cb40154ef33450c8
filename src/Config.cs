/*
 * Keeps application settings as string values in the current user's registry, one subkey per
 * section. Load fills the public fields through GetSetting, which reads the key under the
 * application's company and product path and, when a value is missing there, falls back to the
 * same section under a fixed alternative company name. ParseInt and ParseDouble turn the text into
 * numbers and supply defaults. Save writes every field back, but only under the current path, so
 * values found only in the fallback move there on the first save.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;

namespace ZalreVo
{
	public class Config
	{
		public bool SmallVocabulary = false;
		public bool SpeechOn = false;
		public bool VideoOn = false;
		public bool MotorsOn = false;
		public bool InputsOn = false;
		public bool MovementAndSaturationOn = false;
		public bool PowerSave = false;
		public int MinutesToSleep = 3;
		public int GraphicsRefresh = 100;
		public string CameraDevice = string.Empty;
		public int CameraResolutionIndex = -1;
		public string FaceDetectType = string.Empty;
		public int FaceDetectSuppression = 1;
		public string MaterialModel = string.Empty;
		public string MaterialEye = string.Empty;
		public string ZalrevoVersion = string.Empty;
		public string LastFilePathName = string.Empty;
		public string LastAutoSaveFilePathName = string.Empty;
		public string Domain = string.Empty;
		public string Email = string.Empty;
		public string OrgName = string.Empty;
		public int CameraX = 0;
		public int CameraY = 0;
		public int CameraZ = 0;
		public int CameraFieldOfView = 0;
		public double LookX = 0;
		public double LookY = 0;
		public double LookZ = 0;
		public double WindowLeft = 0;
		public double WindowTop = 0;
		public double WindowHeight = 0;
		public double WindowWidth = 0;
		public double TipsWidth = 0;
		public double ScreenScale = 1;
		public bool WindowMaximised = false;
		public string WeatherCode = string.Empty;
		public string WeatherLocation = string.Empty;
		public string SpeechLocale = string.Empty;
		public string SmallVocabWords = string.Empty;
		public bool HighlightOn = false;
		public double WaitBetweenBlocks = 0;
		/// <summary>
		/// Newest first. AddRecent caps it at twelve entries, and Load rebuilds it from the
		/// numbered values 1, 2, 3 and so on.
		/// </summary>
		public List<string> Recent = new List<string>();
		public int MaxThreadCount = 0;
		public bool PreventDuplicateThreads = true;
		public string SharedMessagePath = string.Empty;
		public string RemoteControlID = string.Empty;
		public string MachineType = string.Empty;
		public string ComPort = string.Empty;
		public string CurrentLanguage = string.Empty;
		public string IlluminatedEyesRGBOrder = string.Empty;
		public int AutoSaveMinutes = 5;

		/// <summary>
		/// Returns an empty string on success, or the exception message and stack trace. A throw
		/// stops the remaining reads, so later fields keep the values they had before the call.
		/// Convert.ToBoolean accepts only True or False in any letter case and throws on other text
		/// such as yes, which aborts the rest of the load.
		/// </summary>
		public string Load()
		{
			string rc = string.Empty;
			try
			{
				SharedMessagePath = GetSetting("Message", "SharedPath", string.Empty);
				RemoteControlID = GetSetting("RemoteControl", "ID", string.Empty);
				MachineType = GetSetting("Machine", "Type", Machine.MachineType.Arduino.ToString());
				ComPort = GetSetting("Machine", "ComPort", string.Empty);
				SmallVocabulary = Convert.ToBoolean(GetSetting("Speech", "SmallVocabulary", "True"));
				SpeechOn = Convert.ToBoolean(GetSetting("Speech", "On", "True"));
				SpeechLocale = GetSetting("Speech", "Locale", "en-US");
				SmallVocabWords = GetSetting("Speech", "SmallVocabWords", "up,down,left,right,hello,boo,yes,no");
				VideoOn = Convert.ToBoolean(GetSetting("Video", "On", "True"));
				InputsOn = Convert.ToBoolean(GetSetting("Inputs", "On", "True"));
				MovementAndSaturationOn = Convert.ToBoolean(GetSetting("MovementAndSaturation", "On", "True"));
				MotorsOn = Convert.ToBoolean(GetSetting("Motors", "On", "False"));
				PowerSave = Convert.ToBoolean(GetSetting("Motors", "PowerSave", "False"));
				MinutesToSleep = ParseInt("MinutesToSleep", "Value", "3");
				GraphicsRefresh = ParseInt("Graphics", "Refresh", "100");
				AutoSaveMinutes = ParseInt("AutoSaveMinutes", "Value", "5");
				CameraDevice = GetSetting("Camera", "Device", string.Empty);
				CameraResolutionIndex = ParseInt("Camera", "ResolutionIndex", "-1");
				CameraFieldOfView = ParseInt("Camera", "FieldOfView", "35");
				CameraX = ParseInt("Camera", "X", "150");
				CameraY = ParseInt("Camera", "Y", "90");
				CameraZ = ParseInt("Camera", "Z", "330");
				FaceDetectType = GetSetting("FaceDetect", "Type", "Single");
				FaceDetectSuppression = ParseInt("FaceDetect", "Suppression", "1");
				MaterialModel = GetSetting("Material", "Model", "Blue Acrylic");
				// GetSetting returns a stored empty string as it is, because the default applies
				// only to a missing value. So an empty name is replaced here; the eye and version
				// below are handled the same way.
				if (string.IsNullOrEmpty(MaterialModel))
					MaterialModel = "Blue Acrylic";
				MaterialEye = GetSetting("Material", "Eye", "Green");
				if (string.IsNullOrEmpty(MaterialEye))
					MaterialEye = "Green";
				ZalrevoVersion = GetSetting("Device", "ZalrevoVersion", "Version 2.1");
				if (string.IsNullOrEmpty(ZalrevoVersion))
					ZalrevoVersion = "Version 2.1";
				LastFilePathName = GetSetting("File", "LastFilePathName", string.Empty);
				LastAutoSaveFilePathName = GetSetting("File", "LastAutoSaveFilePathName", string.Empty);
				// Domain is stored under the FirmwareVersion value in protected form. An empty
				// stored value skips Unprotect and leaves Domain empty, and Save writes an empty
				// Domain as an empty string.
				string proectedDomain = GetSetting("Device", "FirmwareVersion", string.Empty);
				Domain = string.IsNullOrEmpty(proectedDomain) ? string.Empty : StringHandler.Unprotect(proectedDomain);
				Email = GetSetting("Device", "Email", string.Empty);
				OrgName = GetSetting("Device", "Incidence", string.Empty);
				// ParseDouble takes a numeric default, so a missing or non-numeric value gives,
				// for example, -0.4 for LookX.
				LookX = ParseDouble("Look", "X", -0.4);
				LookY = ParseDouble("Look", "Y", 0);
				LookZ = ParseDouble("Look", "Z", -1);
				WindowLeft = ParseDouble("Window", "Left", 0);
				WindowTop = ParseDouble("Window", "Top", 0);
				WindowWidth = ParseDouble("Window", "Width", 0);
				WindowHeight = ParseDouble("Window", "Height", 0);
				WindowMaximised = Convert.ToBoolean(GetSetting("Window", "Maximised", "False"));
				TipsWidth = ParseDouble("Window", "TipsWidth", 0);
				ScreenScale = ParseDouble("Window", "ScreenScale", 1);
				WeatherLocation = GetSetting("Weather", "Location", "Stroud, UK");
				WeatherCode = GetSetting("Weather", "Code", "UKXX1066");
				HighlightOn = Convert.ToBoolean(GetSetting("Debug", "Highlight", "false"));
				WaitBetweenBlocks = ParseDouble("Debug", "WaitBetweenBlocks", 0);
				// Reads Recent\1, Recent\2 and onward until the first missing or empty value, so
				// entries after a gap are not loaded.
				int index = 1;
				while (true)
				{
					string recent = GetSetting("Recent", index.ToString(), string.Empty);
					if (string.IsNullOrEmpty(recent))
						break;
					Recent.Add(recent);
					index++;
				}
				MaxThreadCount = ParseInt("Threading", "MaxThreadCount", "12");
				PreventDuplicateThreads = Convert.ToBoolean(GetSetting("Threading", "PreventDuplicateThreads", "True"));
				CurrentLanguage = GetSetting("Language", "Current", "English");
				IlluminatedEyesRGBOrder = GetSetting("Machine", "IlluminatedEyesRGBOrder", Machine.RGBType.GRB.ToString());
			}
			catch (Exception ex)
			{
				return ex.Message + ":" + ex.StackTrace;
			}
			return rc;
		}

		/// <summary>
		/// Writes every field under the current root key only. A missing root key or a failing
		/// SetValue is skipped without notice. Numbers and booleans are written with ToString in
		/// the current culture, which is the culture the parsers in Load read them with.
		/// </summary>
		public void Save()
		{
			SaveSetting("Message", "SharedPath", SharedMessagePath);
			SaveSetting("RemoteControl", "ID", RemoteControlID);
			SaveSetting("Machine", "Type", MachineType);
			SaveSetting("Machine", "ComPort", ComPort);
			SaveSetting("Speech", "SmallVocabulary", SmallVocabulary.ToString());
			SaveSetting("Speech", "On", SpeechOn.ToString());
			SaveSetting("Speech", "Locale", SpeechLocale);
			SaveSetting("Video", "On", VideoOn.ToString());
			SaveSetting("Inputs", "On", InputsOn.ToString());
			SaveSetting("MovementAndSaturation", "On", MovementAndSaturationOn.ToString());
			SaveSetting("Motors", "On", MotorsOn.ToString());
			SaveSetting("Motors", "PowerSave", PowerSave.ToString());
			SaveSetting("MinutesToSleep", "Value", MinutesToSleep.ToString());
			SaveSetting("AutoSaveMinutes", "Value", AutoSaveMinutes.ToString());
			SaveSetting("Graphics", "Refresh", GraphicsRefresh.ToString());
			SaveSetting("Camera", "Device", CameraDevice);
			SaveSetting("Camera", "ResolutionIndex", CameraResolutionIndex.ToString());
			SaveSetting("FaceDetect", "Type", FaceDetectType);
			SaveSetting("FaceDetect", "Suppression", FaceDetectSuppression.ToString());
			SaveSetting("Material", "Model", MaterialModel);
			SaveSetting("Material", "Eye", MaterialEye);
			SaveSetting("Device", "ZalrevoVersion", ZalrevoVersion);
			SaveSetting("File", "LastFilePathName", LastFilePathName);
			SaveSetting("File", "LastAutoSaveFilePathName", LastAutoSaveFilePathName);
			SaveSetting("Device", "FirmwareVersion", string.IsNullOrEmpty(Domain) ? string.Empty : StringHandler.Protect(Domain));
			SaveSetting("Device", "Email", Email);
			SaveSetting("Device", "Incidence", OrgName);
			SaveSetting("Camera", "X", CameraX.ToString());
			SaveSetting("Camera", "Y", CameraY.ToString());
			SaveSetting("Camera", "Z", CameraZ.ToString());
			SaveSetting("Camera", "FieldOfView", CameraFieldOfView.ToString());
			SaveSetting("Look", "X", LookX.ToString());
			SaveSetting("Look", "Y", LookY.ToString());
			SaveSetting("Look", "Z", LookZ.ToString());
			SaveSetting("Window", "Left", WindowLeft.ToString());
			SaveSetting("Window", "Top", WindowTop.ToString());
			SaveSetting("Window", "Width", WindowWidth.ToString());
			SaveSetting("Window", "TipsWidth", TipsWidth.ToString());
			SaveSetting("Window", "ScreenScale", ScreenScale.ToString());
			SaveSetting("Window", "Height", WindowHeight.ToString());
			SaveSetting("Window", "Maximised", WindowMaximised.ToString());
			SaveSetting("Weather", "Code", WeatherCode);
			SaveSetting("Weather", "Location", WeatherLocation);
			SaveSetting("Speech", "SmallVocabWords", SmallVocabWords);
			SaveSetting("Debug", "Highlight", HighlightOn.ToString());
			SaveSetting("Debug", "WaitBetweenBlocks", WaitBetweenBlocks.ToString());
			// Numbers the list from 1 in list order, so Recent\1 is always the newest entry.
			int index = 1;
			foreach (string recent in Recent)
			{
				SaveSetting("Recent", index.ToString(), recent);
				index++;
			}
			SaveSetting("Threading", "MaxThreadCount", MaxThreadCount.ToString());
			SaveSetting("Threading", "PreventDuplicateThreads", PreventDuplicateThreads.ToString());
			SaveSetting("Language", "Current", CurrentLanguage);
			SaveSetting("Machine", "IlluminatedEyesRGBOrder", IlluminatedEyesRGBOrder);
		}

		/// <summary>
		/// Restores the same camera and look values that Load uses as defaults; nothing reaches the
		/// registry until Save.
		/// </summary>
		public void ResetCamera()
		{
			CameraX = 150;
			CameraY = 90;
			CameraZ = 330;
			CameraFieldOfView = 35;
			LookX = -0.4f;
			LookY = 0;
			LookZ = -1;
		}

		/// <summary>
		/// Moves sr to the front. Existing entries are matched without regard to case, so C:\a.txt
		/// and c:\A.TXT count as one entry, and sr's spelling replaces the stored one. A new entry
		/// added to a list of twelve first drops the twelfth (index 11), so the list stays at
		/// twelve; a list of eleven grows to twelve.
		/// </summary>
		public void AddRecent(string sr)
		{
			int index = Recent.FindIndex(x => x.ToUpper() == sr.ToUpper());

			if (index >= 0)
				Recent.RemoveAt(index);
			else
				if (Recent.Count > 11)
					Recent.RemoveAt(11);

			Recent.Insert(0, sr);
		}

		/// <summary>
		/// Asks GetSetting with an empty default, so a missing, empty or non-numeric value all end
		/// in dflt.
		/// </summary>
		private double ParseDouble(string root, string keyWord, double dflt)
		{
			string value = GetSetting(root, keyWord, string.Empty);
			if (!string.IsNullOrEmpty(value))
			{
				double dbl;
				if (double.TryParse(value, out dbl))
					return dbl;
			}
			return dflt;
		}

		/// <summary>
		/// Unlike ParseDouble, this passes the default to GetSetting as text, so it applies only to
		/// a missing value. If Camera X is absent, "150" is read and 150 returned; a stored "abc"
		/// or empty value returns 0.
		/// </summary>
		private int ParseInt(string root, string keyWord, string dflt)
		{
			string value = GetSetting(root, keyWord, dflt);
			if (!string.IsNullOrEmpty(value))
			{
				int i;
				if (int.TryParse(value, out i))
					return i;
			}
			return 0;
		}

		/// <summary>
		/// Looks under the current root key first and passes null as GetValue's default, so a
		/// missing value can be told apart and handed to GetOldSetting with the real default. A
		/// value stored as a non-string registry type returns null rather than the default. Each
		/// key is closed as soon as it has been used; the opened section key has its own handle, so
		/// closing rk first does not affect it.
		/// </summary>
		private string GetSetting(string Section, string Key, string Default)
		{
			if (Default == null)
				Default = "";

			RegistryKey rk = GetRootKey();
			if (rk != null)
			{
				RegistryKey sk1 = rk.OpenSubKey(Section);
				rk.Close();
				if (sk1 != null)
				{
					object oValue = sk1.GetValue(Key, null);
					sk1.Close();

					if (oValue == null)
						return GetOldSetting(Section, Key, Default);

					if (!(oValue is string))
						return null;

					return (string)oValue;
				}
			}
			return GetOldSetting(Section, Key, Default);
		}

		/// <summary>
		/// Here GetValue gets the real default, so a missing root, section or value all yield
		/// Default, while a non-string value yields null.
		/// </summary>
		private string GetOldSetting(string Section, string Key, string Default)
		{
			if (Default == null)
				Default = "";

			RegistryKey rk = GetOldKey();
			if (rk != null)
			{
				RegistryKey sk1 = rk.OpenSubKey(Section);
				rk.Close();
				if (sk1 != null)
				{
					object oValue = sk1.GetValue(Key, Default);
					sk1.Close();

					if (oValue == null)
						return null;
					if (!(oValue is string))
					{
						return null;
					}
					return (string)oValue;
				}
			}
			return Default;
		}

		/// <summary>
		/// CreateSubKey opens the section or creates it. Only the section level is created, so
		/// nothing is written when the root key itself is absent. The finally block closes the
		/// section key on every path, including after a swallowed exception.
		/// </summary>
		private void SaveSetting(string Section, string Key, string Setting)
		{
			RegistryKey rk = GetRootKey();
			if (rk != null)
			{
				RegistryKey sk1 = rk.CreateSubKey(Section);
				rk.Close();

				if (sk1 == null)
					return;

				try
				{
					sk1.SetValue(Key, Setting);
				}
				catch (Exception)
				{
					return;
				}
				finally
				{
					sk1.Close();
				}
			}
		}

		/// <summary>
		/// UserAppDataRegistry.Name has the form
		/// HKEY_CURRENT_USER\Software\Company\Product\Version. The Substring keeps the text between
		/// the first and last backslash, Software\Company\Product, so settings are shared across
		/// versions. The key is opened writable because SaveSetting creates sections through it.
		/// Any exception, like a missing key, makes callers see null.
		/// </summary>
		private RegistryKey GetRootKey()
		{
			try
			{
				string RootKey = System.Windows.Forms.Application.UserAppDataRegistry.Name;
				RootKey = RootKey.Substring(RootKey.IndexOf("\\") + 1, RootKey.LastIndexOf("\\") - RootKey.IndexOf("\\") - 1);

				return Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RootKey, true);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Builds the same path as GetRootKey but with the company name replaced by a fixed
		/// alternative before the hive and version are trimmed; a missing key gives null.
		/// </summary>
		private RegistryKey GetOldKey()
		{
			try
			{
				string RootKey = System.Windows.Forms.Application.UserAppDataRegistry.Name;
				RootKey = RootKey.Replace(System.Windows.Forms.Application.CompanyName, "Whoosh");
				RootKey = RootKey.Substring(RootKey.IndexOf("\\") + 1, RootKey.LastIndexOf("\\") - RootKey.IndexOf("\\") - 1);

				return Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RootKey, true);
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
