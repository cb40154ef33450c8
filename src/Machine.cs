/*
 * Connects to the robot's servo controller and drives it, over either an Arduino serial link or a
 * Pololu controller. The constructor picks a serial port, finding one through Windows device
 * captions when none is given. It then loads motor and input definitions from XML files in the
 * data folder, copying them from the application folder on first use, and builds the motor, input
 * and eight I2C input lists. Initialize must run next to make the connection. GetVariables then
 * polls the inputs, and Move sends servo positions and any changed LED colour. On Arduino, the
 * replies arrive later in serialPort_DataReceived, which parses them back into those same Input
 * and I2C objects.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Xml;

namespace ZalreVo
{
    public class Machine
    {
        /// <summary>
        /// Chosen from the constructor's string; a string that does not parse leaves the default
        /// Arduino in place.
        /// </summary>
        public enum MachineType
        { 
            Arduino,
            Pololu
        }

        /// <summary>
        /// Byte order used when sending the LED colour; Move falls back to GRB when its rgbType
        /// string does not parse.
        /// </summary>
        public enum RGBType
        {
            GRB,
            RGB
        }

        /// <summary>
        /// Result of Initialize: Error when a reason was captured, NotConnected when the link
        /// failed without one.
        /// </summary>
        public enum ConnectedStatus
        {
            Error,
            Connected,
            NotConnected
        }

        
        /// <summary>
        /// The first motor's ConnectToArduino or ConnectToPololu call stands for the whole
        /// machine's connection, so later methods index ServoMotors[0] directly.
        /// </summary>
        public List<ServoMotor> ServoMotors = new List<ServoMotor>();
        
        public string ErrorMessage = String.Empty;
        public string StackTrace = String.Empty;

        public SerialPort SerialPort = null;
 
        public MachineType MachType = MachineType.Arduino;
        public List<Input> Inputs = new List<Input>();
        public List<I2CInput> I2CInputs = new List<I2CInput>();
        /// <summary>
        /// Replaced when a version line arrives from the board, normally in reply to the "v" sent
        /// by Initialize.
        /// </summary>
        public string ArduinoDriverVersion = "Unknown - check that the board has Zalrevo code installed on it";
        /// <summary>
        /// Set true by every DataReceived event and not reset by this class.
        /// </summary>
        public bool IsResponding = false;
        public bool HasReported = false;
        public string ErrorString = string.Empty;
        
        /// <summary>
        /// Receives the lines of the latest received chunk that match no known reply, each followed
        /// by a newline, and is cleared at the start of every chunk.
        /// </summary>
        string SerialAck = String.Empty;
        /// <summary>
        /// Partial trailing line kept between DataReceived events until its newline arrives; Stop
        /// discards it.
        /// </summary>
        string SerialBuffer = String.Empty;
        /// <summary>
        /// Colour last written to the board, so that Move only sends LED commands when the model's
        /// colour differs from it.
        /// </summary>
        LEDColour LastLED = new LEDColour();

        /// <summary>
        /// Set only by serial port auto-detection, and read by GetDefinitions to choose between the
        /// two default motor definition files.
        /// </summary>
        private bool IsCH340 = false;

        /// <summary>
        /// Port detection runs before the motor definitions load, because a CH340 match changes
        /// which default motor file gets copied. With an explicit ComPort, no detection runs and
        /// IsCH340 stays false. If detection finds nothing, SerialPort stays null and every
        /// ServoMotor is built with a null port.
        /// </summary>
        public Machine(string machineType, string ComPort, Config config)
        {
            try
            {
                MachineType inputmachine;
                if (Enum.TryParse<MachineType>(machineType, out inputmachine)) MachType = inputmachine;
                    
                if (MachType == MachineType.Arduino)
                {
                    if (String.IsNullOrWhiteSpace(ComPort))
                    {
                        var portName = GetArduinoSerialPort();
                        if (!string.IsNullOrEmpty(portName)) SerialPort = new SerialPort(portName);
                    }
                    else SerialPort = new SerialPort(ComPort);

                    if (SerialPort != null)
                        SerialPort.DataReceived += serialPort_DataReceived;  // hook up synchronous data receiver
                }


                // initialise motors
                XmlDocument xmlDoc1 = GetDefinitions(Properties.Settings.Default.MotorDefinitionsFile, false, out ErrorString);
                // A null document (missing or unreadable file) leaves ServoMotors empty, which
                // Initialize then reports as an error.
                if (xmlDoc1 != null)
                {
                    foreach (XmlElement motorNode in xmlDoc1.SelectNodes("//Motors/Motor"))
                    {
                        string name = motorNode.GetAttribute("Name");
                        // Motors excluded for the configured version are never created, so nothing
                        // can look them up by name.
                        if (this.MotorSupportedInThisVersion(config, name))
                            ServoMotors.Add(new ServoMotor(name, motorNode, this.SerialPort, MachType, config));
                    }
                }

                // initialise inputs
                xmlDoc1 = GetDefinitions(Properties.Settings.Default.InputDefinitionsFile, true, out ErrorString);
                // This second load overwrites ErrorString again, so after construction it holds
                // the input file's result: an empty string when that file loads, even if the motor
                // file failed.
                if (xmlDoc1 != null)
                {
                    foreach (XmlElement inputNode in xmlDoc1.SelectNodes("//Inputs/Input"))
                    {
                        string channel = inputNode.GetAttribute("Channel");
                        Inputs.Add(new Input(channel, inputNode));
                    }
                }

                // Eight fixed slots, matched by GetVariables' loop over 0 to 7 and by the slot
                // range check in the serial handler.
                for (int i = 0; i < 8; i++)
                {
                    I2CInputs.Add(new I2CInput());
                }
            }
            catch (Exception Ex) 
            {
                ErrorString = "Error " + Ex.Message + " initialising machine";
            }
        }

        /// <summary>
        /// Both buffers are emptied before closing so no queued data is left behind; the port is
        /// disposed whether or not it was open.
        /// </summary>
        public void Close()
        { 
            if (this.SerialPort != null)
            {
                if (this.SerialPort.IsOpen)
                {
                    this.SerialPort.DiscardInBuffer();
                    this.SerialPort.DiscardOutBuffer();
                    this.SerialPort.Close();
                }
                this.SerialPort.Dispose();
            }
        }

        /// <summary>
        /// Clears ErrorString and then tries to connect through the first motor. Arduino failures
        /// also drop the serial port, and a reported failure becomes Error.
        /// </summary>
        public ConnectedStatus Initialize()
        {
            ErrorString = String.Empty;
            if (ServoMotors.Count <= 0)
            {
                string fileName = System.IO.Path.Combine(UtilsHelper.GetDataPath(), Properties.Settings.Default.MotorDefinitionsFile);
                ErrorString = Translator.GetText("There are no motors defined in") + ": " + fileName;
                return ConnectedStatus.Error;
            }
            if (MachType == MachineType.Arduino)
            {
                if (ServoMotors[0].ConnectToArduino(true))
                {
                    // The version reply is not awaited here; serialPort_DataReceived stores it in
                    // ArduinoDriverVersion when it arrives.
                    this.SerialPort.WriteLine("v"); // always read version

                    return ConnectedStatus.Connected;
                }
                else
                {
                    // Removes the port from the machine and from every motor, so no object keeps
                    // using the failed connection.
                    this.SerialPort = null;
                    foreach (ServoMotor servoMotor in this.ServoMotors)
                        servoMotor.SerialPort = null;

                    if (!string.IsNullOrEmpty(ServoMotors[0].ErrorMessage))
                    {
                        ErrorMessage = ServoMotors[0].ErrorMessage;
                        StackTrace = ServoMotors[0].StackTrace;
                        ErrorString = ErrorMessage;
                        return ConnectedStatus.Error;
                    }
                }
                // The link failed without a message from the motor.
                return ConnectedStatus.NotConnected;
            }
            else
            {
                // The Pololu handle is disposed when this block ends, so each call opens and
                // releases its own connection.
                using (var polulu = ServoMotors[0].ConnectToPololu(true))
                {
                    if (polulu != null)
                    {
                        // Stop sends every servo a NaN, motors-off move and deactivates all
                        // inputs, so a fresh connection starts idle.
                        this.Stop();
                        return ConnectedStatus.Connected;

                    }
                    else if (!String.IsNullOrEmpty(ServoMotors[0].ErrorMessage))
                    {
                        // Unlike the Arduino path, a Pololu failure keeps the message in
                        // ErrorMessage but leaves ErrorString empty and returns NotConnected.
                        ErrorMessage = ServoMotors[0].ErrorMessage;
                        StackTrace = ServoMotors[0].StackTrace;

                    }
                }
            }
            return ConnectedStatus.NotConnected;
        }

        /// <summary>
        /// On Arduino it only writes request commands and returns, because the replies are parsed
        /// by the DataReceived handler. On Pololu it reads the servo status array and copies each
        /// position into every Input whose Channel equals that array index.
        /// </summary>
        public void GetVariables()
        {
            try
            {
                if (MachType == MachineType.Arduino)
                {
                    if (ServoMotors[0].ConnectToArduino(false))
                    {
                        if (this.SerialPort != null)
                        {
                            foreach (Input input in this.Inputs)
                            {
                                if (input.Active)
                                {
                                    // Channel numbers are padded to two digits, so channel 3
                                    // becomes the command "i03"; channels 8 and above are not
                                    // requested.
                                    if (input.Channel < 8) this.SerialPort.WriteLine("i" + input.Channel.ToString("00"));
                                }
                            }
                            for (int i = 0; i < 8; i++)
                            {
                                if (this.I2CInputs[i].Active)
                                {
                                    if (this.I2CInputs[i].I2c != null)
                                    {
                                        // A slot's Start commands are sent once, and later polls
                                        // send its Read commands. Both are '|'-separated lists
                                        // written one line each. Stop resets Started, so Start is
                                        // sent again after the slot is reactivated.
                                        if (!this.I2CInputs[i].Started)
                                        {
                                            string[] cmds = this.I2CInputs[i].I2c.Start.Split('|');
                                            foreach (string cmd in cmds)
                                                this.SerialPort.WriteLine(cmd);
                                            this.I2CInputs[i].Started = true;
                                        }
                                        else
                                        {
                                            string[] cmds = this.I2CInputs[i].I2c.Read.Split('|');
                                            foreach (string cmd in cmds)
                                                this.SerialPort.WriteLine(cmd);
                                        }
                                    }
                                }
                            }
                            // no read report as this is done to a serial data recieved handler function to avoid blocking
                        }
                    }
                }
                else
                {
                    using (var polulu = ServoMotors[0].ConnectToPololu(false))
                    {
                        if (polulu != null)
                        {
                            Pololu.Usc.ServoStatus[] variables;
                            polulu.getVariables(out variables);
                            for (int i = 0; i < variables.Length; i++)
                            {
                                
                                int raw = variables[i].position;

                                foreach (Input input in this.Inputs)
                                {
                                    if (input.Channel == i)
                                        input.Raw = (short)raw;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorString = "Error " + ex.Message + " getting variables";
                if (MachType == MachineType.Arduino)
                {
                    // A message containing "does not exist" is taken as the port having vanished,
                    // so the port is dropped from the machine and every motor, as in a failed
                    // Initialize.
                    if (ex.Message.Contains("does not exist"))
                    {
                        this.SerialPort = null;
                        foreach (ServoMotor servoMotor in this.ServoMotors)
                            servoMotor.SerialPort = null;
                    }
                }
            }
        }

        /// <summary>
        /// Each servo gets the model position whose name matches its Translation.Key; servos with
        /// no match are left alone. The LED is sent only on Arduino and only when the colour has
        /// changed.
        /// </summary>
        public void Move(Model currentmodel, bool MotorsOn, string rgbType)
        {
            try
            {
                foreach (ServoMotor servo in this.ServoMotors)
                {
                    ModelPosition modelPosition = currentmodel.FindByName(servo.Translation.Key);
                    if (modelPosition != null) 
                        servo.Move(modelPosition.Position, MotorsOn, modelPosition.SpeedOverride, modelPosition.AccelerationOverride);
                }
                if (currentmodel.LED.Different(LastLED))
                {
                    if (MachType == MachineType.Arduino)
                    {
                        if (ServoMotors[0].ConnectToArduino(false))
                        {
                            if (this.SerialPort != null)
                            {
                                // Model channels run 0 to 10 and are scaled to 0 to 255 with
                                // truncation, so 5 gives 127.5 and is sent as 127.
                                byte red = (byte)((currentmodel.LED.R / 10.0) * 255);
                                byte green = (byte)((currentmodel.LED.G / 10.0) * 255);
                                byte blue = (byte)((currentmodel.LED.B / 10.0) * 255);

                                RGBType wiringType; 
                                if (!Enum.TryParse(rgbType, out wiringType)) wiringType = RGBType.GRB;

                                // Both LEDs 00 and 01 get the same colour, with each byte padded
                                // to three digits. In GRB order, full red is sent as
                                // "l00,000,255,000".
                                if (wiringType == RGBType.RGB)
                                {
                                    this.SerialPort.WriteLine("l00," + red.ToString("000") + "," + green.ToString("000") + "," + blue.ToString("000"));
                                    this.SerialPort.WriteLine("l01," + red.ToString("000") + "," + green.ToString("000") + "," + blue.ToString("000"));
                                }
                                else
                                {
                                    this.SerialPort.WriteLine("l00," + green.ToString("000") + "," + red.ToString("000") + "," + blue.ToString("000"));
                                    this.SerialPort.WriteLine("l01," + green.ToString("000") + "," + red.ToString("000") + "," + blue.ToString("000"));
                                }
                            
                                // Updated only after a successful send, so if the board was not
                                // reachable the change is sent again on the next Move.
                                LastLED.Copy(currentmodel.LED);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorString = "Error " + ex.Message + " moving machine";
            }
        }

        public ServoMotor FindByName(string name)
        {
            // Matches case-insensitively and returns the first match, or null when no motor has
            // that key.
            return ServoMotors.Find(x => x.Translation.Key.ToUpper() == name.ToUpper());
        }

        /// <summary>
        /// Sends every servo a NaN position with motors off. It deactivates all inputs and resets
        /// I2C Started flags so that Start commands are sent again, and drops any partial serial
        /// line.
        /// </summary>
        public void Stop()
        {
            foreach (ServoMotor servo in this.ServoMotors)
                servo.Move(Double.NaN, false, Double.NaN, Double.NaN);
            foreach (Input input in this.Inputs)
                input.Active = false;
            foreach (I2CInput input in this.I2CInputs)
            {
                input.Active = false;
                input.Started = false;
            }
            this.SerialBuffer = String.Empty;
        }

        internal float MinMax(float value, float min, float max)
        {
            // Clamps value into min to max; for example 12 with bounds 0 and 10 gives 10.
            return value < min ? min : value > max ? max : value;
        }

        /// <summary>
        /// Uses the copy in the data folder when one exists. Otherwise it copies a default from the
        /// application folder first: input files under the same name, motor files as one of two
        /// versions chosen by IsCH340. It returns null with errorString set on any failure, and an
        /// empty errorString on success.
        /// </summary>
        public XmlDocument GetDefinitions(string fileName, bool isInput, out string errorString)
        {
            string dataPath = UtilsHelper.GetDataPath();
            string destFile = System.IO.Path.Combine(dataPath, fileName);
            if (!System.IO.File.Exists(destFile))
            {
                string sourceFileName = string.Empty;
                if (isInput)
                    sourceFileName = fileName;
                else
                    sourceFileName = this.IsCH340 ? "MotorDefinitionsv20.omd" : "MotorDefinitionsv21.omd"; 
                string sourceFile = System.IO.Path.Combine(UtilsHelper.GetApplicationPath(), sourceFileName);
                if (!System.IO.File.Exists(sourceFile))
                {
                    errorString = "File " + sourceFile + " missing";
                    return null;
                }

                // Check dest directory exists
                if (!System.IO.Directory.Exists(dataPath))
                    System.IO.Directory.CreateDirectory(dataPath);

                // Copy dest file from APP folder
                try
                {
                    System.IO.File.Copy(sourceFile, destFile, false);  // no overwrite!
                }
                catch (Exception Ex)
                {
                    errorString = "Error " + Ex.Message + " copying " + sourceFile + " to " + destFile;
                    return null;
                }
            }
            try
            {
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(destFile);
                errorString = string.Empty;
                return xmlDoc;
            }
            catch (Exception Ex)
            {
                errorString = "Error " + Ex.Message + " loading " + destFile;
            }
            return null;
        }

        public bool MotorSupportedInThisVersion(Config config, string name)
        {
            // Under "Version 1", names containing LIP are excluded; under any other version
            // string, names containing MOUTH are excluded. Both checks ignore case, so "LowerLip"
            // is rejected under "Version 1".
            if (config.ZalrevoVersion == "Version 1")
            {
                if (name.ToUpper().Contains("LIP"))
                    return false;
                else 
                    return true;
            }
            else
            {
                if (name.ToUpper().Contains("MOUTH"))
                    return false;
                else
                    return true;

            }
        }

        /// <summary>
        /// Raised by SerialPort on a secondary thread for each incoming chunk. Only complete lines
        /// are parsed; the unfinished tail waits in SerialBuffer for the next event.
        /// </summary>
        private void serialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (SerialPort != null)
            {
                var newData = SerialBuffer + SerialPort.ReadExisting();
                SerialBuffer = String.Empty;

                int lastPos = newData.LastIndexOf('\n');
                // When the data ends with a newline nothing is held back. A chunk with no newline
                // is held back whole.
                if (lastPos < newData.Length - 1)
                {
                    // For example, "v03,512\nv0" keeps "v0" for the next event and parses
                    // "v03,512\n".
                    SerialBuffer = newData.Substring(lastPos + 1);
                    newData = newData.Substring(0, lastPos + 1);
                }
                string[] res = newData.Split('\n');
                SerialAck = String.Empty;
                IsResponding = true;
                foreach (string line in res)
                {
                    // Input reply "v<channel>,<raw>"; for example "v03,512" sets Raw to 512 on
                    // every input with channel 3.
                    if (line.StartsWith("v") && line.Length > 3)
                    {
                        string values = line.Substring(1);
                        string[] vals = values.Split(',');
                        if (vals.Length > 1)
                        {
                            int channel;
                            if (Int32.TryParse(vals[0], out channel))
                            {
                                int raw;
                                if (Int32.TryParse(vals[1], out raw))
                                {
                                    foreach (Input input in this.Inputs)
                                    {
                                        if (input.Channel == channel)
                                            input.Raw = (short)raw;
                                    }
                                }
                            }
                        }
                    }
                    else if (line.StartsWith("i") && line.Length > 3)
                    {
                        string values = line.Substring(1);
                        string[] vals = values.Split(',');
                        if (vals.Length > 1)
                        {
                            int inputNo;
                            if (Int32.TryParse(vals[0], out inputNo))
                            {
                                if (inputNo >= 0 && inputNo < this.I2CInputs.Count)
                                {
                                    I2C i2c = this.I2CInputs[inputNo].I2c;
                                    if (vals.Length == i2c.Bytes + 1)
                                    {
                                        foreach (I2CResult result in i2c.Results)
                                        {
                                            // Each result reads two consecutive bytes, the high
                                            // byte at Pos+1 and the low byte at Pos+2; the bound
                                            // keeps Pos+2 inside the array. A divisor of 0 means
                                            // the value is stored undivided.
                                            if (result.Pos < vals.Length - 2)
                                            {
                                                double val = this.I2CConvert(vals[result.Pos + 1], vals[result.Pos + 2], result.Offset);
                                                if (result.Divisor != 0)
                                                    result.Val = val / result.Divisor;
                                                else
                                                    result.Val = val;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (line.StartsWith("SVer:") || line.StartsWith("Servo Control SVer:"))
                    {
                        // Everything after the first colon is taken as the version.
                        string[] split = line.Split(':');
                        if (split.Length > 1)
                        {
                            if (split[1].StartsWith(" ??????")) // hack for broken 1.7
                                ArduinoDriverVersion = "v1.7";
                            else
                                ArduinoDriverVersion = split[1];
                        }
                    }
                    else
                    {
                        // Unrecognised lines, including the empty piece left after a final
                        // newline, are collected here.
                        SerialAck = SerialAck + line + "\n";
                    }
                }
            }
        }

        /// <summary>
        /// Tries caption patterns in a fixed order and returns the first matching port, so an
        /// Arduino Micro wins over a generic USB serial device. It returns an empty string when
        /// nothing matches or the query throws, keeping the exception message in ErrorString.
        /// </summary>
        private string GetArduinoSerialPort()
        {
            try
            {
                var searcher = new ManagementObjectSearcher(@"root\CIMV2", "SELECT * FROM Win32_PnPEntity");
                string portName = this.FindPort(searcher, "ARDUINO MICRO");
                if (!string.IsNullOrEmpty(portName))
                    return portName;
                portName = this.FindPort(searcher, "USB SERIAL DEVICE");
                if (!string.IsNullOrEmpty(portName))
                    return portName;
                portName = this.FindPort(searcher, "PÉRIPHÉRIQUE SÉRIE USB");
                if (!string.IsNullOrEmpty(portName))
                    return portName;
                portName = this.FindPort(searcher, "CH340");
                if (!string.IsNullOrEmpty(portName))
                { 
                    this.IsCH340 = true;
                    return portName;
                }
                portName = this.FindPort(searcher, "CP210X");
                if (!string.IsNullOrEmpty(portName))
                    return portName;
            }
            catch (Exception Ex)
            {
                this.ErrorString = Ex.Message;
            }

            return string.Empty;
        }

        private string FindPort(ManagementObjectSearcher searcher, string portName)
        {
            // Each Get call runs the WMI query again, so every pattern tried scans the current
            // device list.
            foreach (var device in searcher.Get())
            {
                object descr = device["Caption"];
                if (descr != null)
                {
                    string s = descr.ToString();
                    int i = s.IndexOf("(COM");
                    if (i >= 0)
                    {
                        // The caption is upper-cased before the check, so patterns must be given
                        // in upper case. For example, "Arduino Micro (COM5)" returns "COM5".
                        if (s.ToUpper().Contains(portName))
                            return s.Substring(i + 1).Replace(")", string.Empty);
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Joins two bytes as a signed 16-bit value and adds the offset. High byte 255 and low byte
        /// 254 give -256 + 254 = -2. Text that does not parse returns 0 without the offset.
        /// </summary>
        private int I2CConvert(string msb, string lsb, int offset)
        {
            int a, b;
            if (Int32.TryParse(lsb, out b)   && Int32.TryParse(msb, out a))
            {
                if (a >= 128)
                    a -= 256;
            
                return offset + ((a * 256) + b);
            }
            return 0;
        }
    }
}
