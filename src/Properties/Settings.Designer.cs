//------------------------------------------------------------------------------
// The application settings, in the form the settings designer generates.
//------------------------------------------------------------------------------

namespace ZalreVo.Properties {


    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoStartFile {
            get {
                return ((string)(this["AutoStartFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataFolderOverride {
            get {
                return ((string)(this["DataFolderOverride"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SoundFolderOverride {
            get {
                return ((string)(this["SoundFolderOverride"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string SpeechFolderOverride {
            get {
                return ((string)(this["SpeechFolderOverride"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public string HasAcceleration {
            get {
                return ((string)(this["HasAcceleration"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("I2CDefinitions.xml")]
        public string I2CDefinitionsFile {
            get {
                return ((string)(this["I2CDefinitionsFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("InputDefinitions.ond")]
        public string InputDefinitionsFile {
            get {
                return ((string)(this["InputDefinitionsFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LocationComPort {
            get {
                return ((string)(this["LocationComPort"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("MotorDefinitions.omd")]
        public string MotorDefinitionsFile {
            get {
                return ((string)(this["MotorDefinitionsFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PipeServer {
            get {
                return ((string)(this["PipeServer"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string PipeClient {
            get {
                return ((string)(this["PipeClient"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("pitch=\"high\" volume=\"loud\"")]
        public string SSMLEmphasis {
            get {
                return ((string)(this["SSMLEmphasis"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Tips.xml")]
        public string TipDefinitionsFile {
            get {
                return ((string)(this["TipDefinitionsFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WebCalls.xml")]
        public string WebCallDefinitionsFile {
            get {
                return ((string)(this["WebCallDefinitionsFile"]));
            }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("http://weather.example/forecastrss?location={0}&u=c")]
        public string WeatherUrl {
            get {
                return ((string)(this["WeatherUrl"]));
            }
        }
    }
}
