/*
 * Bundles the lookup lists and two file paths that blocks draw on into one object that can be
 * passed as a single argument. The constructor keeps each given list reference as it is, so the
 * caller and this object share the same lists, and changes made through either one show in both.
 * Null arguments are stored without any check.
 */
using System.Collections.Generic;
using System.Speech.Synthesis;

namespace ZalreVo
{
    public class BlockParameters
    {
        /// <summary>
        /// All members are public, writable fields, so any holder can swap a whole list or path
        /// after construction.
        /// </summary>
        public List<ServoMotor> MotorList;
        public List<Translation> StopList;
        public List<Translation> KeyList;
        public List<Translation> RemoteControlNameList;
        public List<Input> InputList;
        public List<Translation> TimeList;
        public List<Message> MessageList;
        public List<Variable> Variables;
        public List<OhList> Ohlists;
        public List<Translation> ListPositions;
        public List<WebCall> WebcallList;
        public List<I2C> I2cList;
        public List<Translation> ColourList;
        public List<Translation> LedList;
        public List<Translation> CameraList;
        /// <summary>
        /// Holds voices of type InstalledVoice from System.Speech.Synthesis.
        /// </summary>
        public List<InstalledVoice> VoiceList;
        public List<Translation> ProsodyList;
        public string SoundFilePath;
        public string SpeechFilePath;

        public BlockParameters(List<ServoMotor> motorList, List<Translation> stopList, List<Translation> keyList, List<Translation> remoteControlNameList, List<Input> inputList, List<Translation> timeList, List<Message> messageList, List<Variable> variables, List<OhList> ohlists, List<Translation> listPositions, List<WebCall> webcallList, List<I2C> i2cList, List<Translation> colourList, List<Translation> ledList, List<Translation> cameraList, List<InstalledVoice> voiceList, List<Translation> prosodyList, string soundFilePath, string speechFilePath)
        {
            MotorList = motorList;
            StopList = stopList;
            KeyList = keyList;
            RemoteControlNameList = remoteControlNameList;
            InputList = inputList;
            TimeList = timeList;
            MessageList = messageList;
            Variables = variables;
            Ohlists = ohlists;
            ListPositions = listPositions;
            WebcallList = webcallList;
            I2cList = i2cList;
            ColourList = colourList;
            LedList = ledList;
            CameraList = cameraList;
            VoiceList = voiceList;
            SoundFilePath = soundFilePath;
            SpeechFilePath = speechFilePath;
            // The order of these assignments has no effect, because each field is set from its own
            // parameter alone.
            ProsodyList = prosodyList;
        }
    }
}
