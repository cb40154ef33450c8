/*
 * Finds the application's folders and converts settings strings into values. The data, sound and
 * speech paths each use an override from the application settings when it is non-empty, and speech
 * falls back to the data path, so a data override moves speech files too. GetDownloadsPath asks
 * the shell for the known Downloads folder and derives it from the Documents folder when that is
 * unavailable. The conversion helpers return false or 0.0 for anything they cannot parse.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;

namespace ZalreVo
{
    public class UtilsHelper
    {
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        static extern int SHGetKnownFolderPath(
            [MarshalAs(UnmanagedType.LPStruct)] Guid id, int flags, IntPtr token, out IntPtr path);
        /// <summary>
        /// Passed to SHGetKnownFolderPath as the known-folder id.
        /// </summary>
        static Guid FolderDownloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");

        #region File Path
        public static string GetDownloadsPath()
        {
            string downloads = null;
            //if Win Vista or 7, use shell32
            if (Environment.OSVersion.Version.Major >= 6)
            {
                IntPtr pathPtr;
                int hr = SHGetKnownFolderPath(FolderDownloads, 0, IntPtr.Zero, out pathPtr);
                // An HRESULT of 0 is success. Any other result falls through to the
                // Documents-based guess below.
                if (0 == hr)
                {
                    downloads = Marshal.PtrToStringUni(pathPtr);
                    // The shell allocates the string with CoTaskMemAlloc, so it is copied first
                    // and then freed with FreeCoTaskMem.
                    Marshal.FreeCoTaskMem(pathPtr);
                    return downloads;
                }
            }
            //if XP, use "personal" (path to MyDocuments), then find the sibling folder for Downloads
            downloads = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            downloads = Path.Combine(downloads, "Downloads");
            return downloads;
        }
        public static string GetDataPath()
        {
            // Any non-empty override wins and is returned as stored, without checking that the
            // folder exists.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.DataFolderOverride)) return Properties.Settings.Default.DataFolderOverride;
            return GetLocalDataPath();
        }
        public static string GetLocalDataPath()
        {
            // Appends with a literal backslash, giving a ZalreVo folder inside Documents.
            return Environment.GetFolderPath((Environment.SpecialFolder.Personal)) + "\\ZalreVo";
        }
        public static string GetSoundPath()
        {
            if (!string.IsNullOrEmpty(Properties.Settings.Default.SoundFolderOverride)) return Properties.Settings.Default.SoundFolderOverride;
            return Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\ZalreVo";
        }
        public static string GetSpeechPath()
        {
            if (!string.IsNullOrEmpty(Properties.Settings.Default.SpeechFolderOverride)) return Properties.Settings.Default.SpeechFolderOverride;
            // Falling back through GetDataPath means DataFolderOverride also applies when no
            // speech override is set.
            return GetDataPath();
        }
        public static string GetApplicationPath()
        {
            return Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        }
        /// <summary>
        /// Looks in the application folder first and then the data folder. It returns an empty
        /// string when the file is in neither, so callers must test for empty rather than null.
        /// </summary>
        public static string GetAppOrDataPath(string fileName)
        {
            string dataPath = GetDataPath();
            string appPath = GetApplicationPath();
            string filePath = string.Empty;
            if (Directory.Exists(appPath))
            {
                filePath = Path.Combine(appPath, fileName);
                if (File.Exists(filePath)) return filePath;
            }
            if (Directory.Exists(dataPath))
            {
                filePath = Path.Combine(dataPath, fileName);
                if (File.Exists(filePath)) return filePath;
            }
            return string.Empty;
        }
        #endregion
        #region Conversion
        public static bool BoolFromString(string s)
        {
            bool b;
            // Only text that bool.TryParse reads as true, such as "True" or "true", returns true.
            // Null, "yes" and "1" all give false.
            if (bool.TryParse(s, out b))
            {
                if (b == true) return true;
            }
            return false;
        }
        public static double DoubleFromString(string s)
        {
            double dbl;
            // Parsing uses the current culture, so "1,5" can mean 1.5 on some systems. Unparsable
            // text gives 0.0.
            if (double.TryParse(s, out dbl))
            {
                return dbl;
            }
            return 0.0;
        }
        #endregion

        public static bool HasAcceleration(Machine.MachineType machineType)
        {
            // Only Arduino machines read the HasAcceleration setting, and every other machine type
            // is treated as having acceleration.
            if(machineType == Machine.MachineType.Arduino) return BoolFromString(Properties.Settings.Default.HasAcceleration);
            return true;
        }
    }
}
