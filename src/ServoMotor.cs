/*
 * Holds one servo's settings read from an XML node, turns a 0–10 position into a raw value between
 * Min and Max, and drives the servo either with text commands over a serial port to an Arduino or
 * through a Pololu Maestro USB device. Move is the main path: it clamps the input, computes Raw,
 * and sends only when Raw differs from LastRaw. When the value is unchanged and power save is on,
 * it detaches the servo after a few idle seconds. Connections are opened on demand inside each
 * call, failures are recorded in ErrorMessage and StackTrace rather than thrown out of Move or
 * Disconnect, and Save writes the settings back to a Motors XML file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using Pololu.Usc;
using Pololu.UsbWrapper;
using System.ComponentModel;
using ZalreVo;
using System.Text;

namespace ZalreVo
{
    public class ServoMotor
    {
        /// <summary>
        /// Seconds the position must stay unchanged after the last send before Move detaches the
        /// servo, when Config.PowerSave is set.
        /// </summary>
        const int POWERSAVESECONDS = 5;
        public Translation Translation;
        public string ErrorMessage = string.Empty;
        public string StackTrace = string.Empty;
        public SerialPort SerialPort = null;
        public bool IsAttached = false;
        public short Speed = 0;
        public short Acceleration = 0;
        public string Avoid = string.Empty;
        public DateTime LastMoveTime = DateTime.MinValue;
        public double Norm;
        public bool Reverse = false;
        public double RestPosition;
        public short Raw;
        public short Min;
        public short Max;
        public short MotorIndex;
        public Machine.MachineType MachType;
        public bool HasAcceleration = false;
        public MotorControl MotorControl;
        /// <summary>
        /// Last raw value handled by Move; Disconnect resets it to -1 so the next Move with motors
        /// on resends the position instead of treating it as unchanged.
        /// </summary>
        private short LastRaw = -1;
        private Config Config;

        public ServoMotor(string name, XmlElement node, SerialPort serialPort, Machine.MachineType machineType, Config config)
        {
            Translation = new(name);
            SerialPort = serialPort;
            MachType = machineType;
            Config = config;
            HasAcceleration = UtilsHelper.HasAcceleration(machineType);

            // Set before the XML is read so a node without a Max attribute keeps 1000, the top of
            // the 0–1000 range the Arduino scaling in Move assumes; Min keeps its default of 0.
            Max = 1000;
            SetProperties(node);
        }

        /// <summary>
        /// Only attributes present with non-empty text overwrite a field, and a null node changes
        /// nothing. Numbers pass through Convert.ToInt32 and are cast to short, so out-of-range
        /// values wrap, and badly formed text throws.
        /// </summary>
        public void SetProperties(XmlElement node)
        {
            if (node != null)
            {
                if (node.GetAttribute("RestPosition").Length > 0) RestPosition = Convert.ToDouble(node.GetAttribute("RestPosition"));
                if (node.GetAttribute("Min").Length > 0) Min = (short)Convert.ToInt32(node.GetAttribute("Min"));
                if (node.GetAttribute("Max").Length > 0) Max = (short)Convert.ToInt32(node.GetAttribute("Max"));
                if (node.GetAttribute("Motor").Length > 0) MotorIndex = (short)Convert.ToInt32(node.GetAttribute("Motor"));
                if (node.GetAttribute("Avoid").Length > 0) Avoid = node.GetAttribute("Avoid");
                if (node.GetAttribute("Speed").Length > 0) Speed = (short)Convert.ToInt32(node.GetAttribute("Speed"));
                if (node.GetAttribute("Acceleration").Length > 0) Acceleration = (short)Convert.ToInt32(node.GetAttribute("Acceleration"));
                if (node.GetAttribute("Reverse").Length > 0) Reverse = Convert.ToBoolean(node.GetAttribute("Reverse"));
            }
        }

        /// <summary>
        /// Calculate the raw servo value
        /// </summary>
        /// <param name="norm">0 to 10</param>
        public void Move(double norm, bool motorsOn, double speedOverride, double accelerationOverride)
        {
            // A negative MotorIndex makes Move do nothing at all, including the Disconnect in the
            // motors-off branch.
            if (MotorIndex >= 0)
            {
                // A NaN position keeps the previous Norm and Raw; with motors on nothing is sent,
                // and with motors off Disconnect still runs.
                if (!double.IsNaN(norm))
                {
                    // Example: Min 200, Max 800, norm 2.5 gives Raw = 200 + 600 * 0.25 = 350, or
                    // 200 + 600 * 0.75 = 650 when Reverse is set; Convert.ToInt16 rounds rather
                    // than truncates.
                    Norm = norm > 10.0 ? 10.0 : norm < 0.0 ? 0.0 : norm;
                    if (Reverse)
                        Raw = Convert.ToInt16(Min + ((Max - Min) * (1.0 - (Norm / 10.0))));
                    else
                        Raw = Convert.ToInt16(Min + ((Max - Min) * (Norm / 10.0)));
                }

                if (motorsOn)
                {
                    if (!double.IsNaN(norm))
                    {
                        try
                        {
                            if (Raw != LastRaw)
                            {
                                ushort speedToUse;

                                if (MachType == Machine.MachineType.Arduino)
                                {
                                    if (ConnectToArduino(false))
                                    {
                                        speedToUse = 0;
                                        if (!IsAttached)
                                        {
                                            // The attach command is "a" plus the index padded to
                                            // two digits, for example "a03", and is sent only once
                                            // until Disconnect clears IsAttached.
                                            SerialPort?.WriteLine("a" + MotorIndex.ToString("00"));
                                            IsAttached = true;
                                        }

                                        // The override is on a 0–10 scale and becomes 0–250, so 4
                                        // gives 100.
                                        if (!double.IsNaN(speedOverride)) speedToUse = (ushort)((speedOverride * 250) / 10);
                                        // Speed acts as a floor: with Speed 150 and an override of
                                        // 4, the larger value 150 is sent.
                                        speedToUse = speedToUse < (ushort)Speed ? (ushort)Speed : speedToUse;

                                        // Integer arithmetic maps Raw 0–1000 to 0–180 degrees; Raw
                                        // 500 gives 90, and Raw 333 gives 59 because the division
                                        // truncates.
                                        ushort scaledValue = (ushort)((Raw) * 180 / 1000);

                                        if (SerialPort != null)
                                        {
                                            if (HasAcceleration)
                                            {
                                                ushort accelerationToUse = 0;
                                                if (!double.IsNaN(accelerationOverride))
                                                    accelerationToUse = (ushort)((accelerationOverride * 250) / 10);
                                                accelerationToUse = accelerationToUse < (ushort)Acceleration ? (ushort)Acceleration : accelerationToUse;
                                                // Rescales the 0–250 acceleration to 0–20, so 125
                                                // becomes 10.
                                                accelerationToUse = (ushort)((accelerationToUse * 20) / 250);
                                                // Sends "m", index, angle, speed and acceleration
                                                // separated by commas, for example "m03,90,100,10";
                                                // the "00" format pads to at least two digits.
                                                SerialPort?.WriteLine("m" + MotorIndex.ToString("00") + "," + scaledValue.ToString("00") + "," + speedToUse.ToString("00") + "," + accelerationToUse.ToString("00"));
                                            }
                                            else
                                                SerialPort?.WriteLine("m" + MotorIndex.ToString("00") + "," + scaledValue.ToString("00") + "," + speedToUse.ToString("00"));
                                        }
                                    }
                                }
                                else
                                {
                                    // A Maestro connection is opened for this one move and
                                    // disposed when the using block ends.
                                    using (Usc device = ConnectToPololu(false))
                                    {
                                        if (device != null)
                                        {
                                            if (!IsAttached)
                                            {
                                                IsAttached = true;
                                            }

                                            // The override is scaled by 255/40 with no floor from
                                            // Speed, so 4 gives 25.5, which the cast truncates to
                                            // 25.
                                            if (!double.IsNaN(speedOverride)) device.setSpeed((byte)MotorIndex, (ushort)((speedOverride * 255) / 40));
                                            else device.setSpeed((byte)MotorIndex, (ushort)Speed);
                                            if (!double.IsNaN(accelerationOverride)) device.setAcceleration((byte)MotorIndex, (ushort)((accelerationOverride * 255) / 40));
                                            else device.setAcceleration((byte)MotorIndex, (ushort)Acceleration);
                                            // The Maestro takes targets in quarter-microseconds,
                                            // so Raw 500 becomes (1000 + 500) * 4 = 6000, a 1500
                                            // µs pulse.
                                            device.setTarget((byte)MotorIndex, (ushort)((1000 + Raw) * 4));
                                        }
                                    }
                                }

                                // LastRaw is updated even when no connection was made, so the same
                                // Raw is not sent again until it changes or Disconnect resets
                                // LastRaw.
                                LastRaw = Raw;
                                LastMoveTime = DateTime.Now;
                            }
                            else
                            {
                                // LastMoveTime is not refreshed here, so this check passes on
                                // every later call with the same Raw; once IsAttached is false,
                                // Disconnect is no longer called.
                                if (Config.PowerSave && LastMoveTime.AddSeconds(POWERSAVESECONDS) < DateTime.Now)
                                {
                                    if (IsAttached) Disconnect();
                                    // Restores LastRaw after Disconnect set it to -1, so later
                                    // calls with the same position stay idle instead of resending
                                    // and reattaching.
                                    LastRaw = Raw;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            SetExceptionInfo(ex);
                            // With SerialPort cleared, every later ConnectToArduino returns false
                            // at once.
                            if (MachType == Machine.MachineType.Arduino && ex.Message.Contains("does not exist")) SerialPort = null; // Kill the com port or we end up trying to open it many times
                        }
                    }
                }
                else
                {
                    // With motors off, every Move call opens a connection and sends a detach.
                    Disconnect();
                }
            }
        }
        /// <summary>
        /// Returns an empty string on success and the exception message on failure. It loads the
        /// existing file from the data path if there is one, creates a Motors element when none is
        /// found, and reuses or adds a Motor element matched by Name equal to Translation.Key
        /// before overwriting all its attributes.
        /// </summary>
        public string Save(string fileName)
        {
            try
            {
                string path = Path.Combine(UtilsHelper.GetDataPath(), fileName);
                XmlDocument d = new();
                if (File.Exists(path)) d.Load(path);

                XmlElement motorsNode = (XmlElement)d.SelectSingleNode("//Motors");
                if (motorsNode == null)
                {
                    XmlElement n = d.CreateElement("Motors");
                    d.AppendChild(n);
                    motorsNode = (XmlElement)d.SelectSingleNode("//Motors");
                }

                XmlElement motorNode = (XmlElement)motorsNode.SelectSingleNode("Motor[@Name='" + Translation.Key + "']");
                if (motorNode == null)
                {
                    motorNode = d.CreateElement("Motor");
                    motorsNode.AppendChild(motorNode);
                }
                motorNode.SetAttribute("Name", Translation.Key);
                motorNode.SetAttribute("RestPosition", RestPosition.ToString());
                motorNode.SetAttribute("Min", Min.ToString());
                motorNode.SetAttribute("Max", Max.ToString());
                motorNode.SetAttribute("Motor", MotorIndex.ToString());
                motorNode.SetAttribute("Avoid", Avoid);
                motorNode.SetAttribute("Speed", Speed.ToString());
                motorNode.SetAttribute("Acceleration", Acceleration.ToString());
                motorNode.SetAttribute("Reverse", Reverse.ToString());

                d.Save(path);

            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <param name="isInitializing">If initializing, show retry dialog, display init messagebox if there are invalid com ports</param>
        public bool ConnectToArduino(bool isInitializing)
        {
            // Returns false for a missing port or a port with no name, and true for one already
            // open, without touching it. The loop only repeats when the user picks Retry during
            // initialization.
            if (SerialPort == null) return false;
            if (SerialPort.IsOpen) return true;

            if (string.IsNullOrEmpty(SerialPort.PortName)) return false;
            while (true)
            {
                try
                {
                    SerialPort.Open();
                    SerialPort.DtrEnable = true; // https://forum.arduino.cc/index.php?topic=433111.0
                    SerialPort.BaudRate = 19200; // To match the BaudRate that is set on the arduino
                    return true;
                }
                catch (Exception ex)
                {
                    // When initializing, a port in use shows a Retry/Cancel dialog: Retry loops
                    // and tries Open again, while Cancel records the error and returns false.
                    // Outside initialization it returns false without recording anything.
                    if (ex.Message.ToUpper().StartsWith("ACCESS TO THE PORT") && ex.Message.ToUpper().EndsWith("IS DENIED."))
                    {
                        if (isInitializing)
                        {
                            if (MessageBox.Show(Translator.GetFormat1Text("It looks like something else is using the serial port that your {0} is connected to.  Please shut this down and click retry", "ZalreVo"), "Error", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                            {
                                ErrorMessage = ex.Message;
                                StackTrace = ex.StackTrace;
                                return false;
                            }
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        // A port that does not exist returns false without recording the error;
                        // any other failure is recorded and returns false.
                        if (ex.Message.ToUpper().StartsWith("THE PORT") && ex.Message.ToUpper().EndsWith("DOES NOT EXIST."))
                        {
                            return false;
                        }
                        else
                        {
                            ErrorMessage = ex.Message;
                            StackTrace = ex.StackTrace;
                            return false;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Returns a new Usc for the first connected Maestro, or null when none is listed or
        /// opening fails. The caller owns the returned device and must dispose it, as Move and
        /// Disconnect do with using.
        /// </summary>
        public Usc ConnectToPololu(bool isInitializing)
        {
            while (true)
            {
                try
                {
                    // Get the list of connected Maestro device (list items have both the device instance path and the device type)
                    List<DeviceListItem> connectedDevices = Usc.getConnectedDevices();  // Gets all Maestro 24 and 6

                    // If there is at least one connected device, use the top device in the list.
                    if (connectedDevices.Count > 0)
                    {
                        // Create an object to represent the device we want to talk to.
                        foreach (DeviceListItem dli in connectedDevices)
                        {
                            Usc device = new(dli);
                            return device;
                        }
                        if (isInitializing) throw new Exception("Could not find device.  Make sure it is plugged in to USB and check your Windows Device Manager");
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    // This exception indicates that there was a problem sending a command to the device, 
                    // or parsing the response.
                    if (ex.Message.ToUpper().StartsWith("ACCESS WAS DENIED"))
                    {
                        // As with the serial port, Retry during initialization loops, while Cancel
                        // records the error and returns null.
                        if (isInitializing)
                        {
                            if (MessageBox.Show("It looks like you're running Polulu Maestro Control Centre software.  Please shut this down and click retry", "Error", MessageBoxButtons.RetryCancel) == DialogResult.Cancel)
                            {
                                ErrorMessage = ex.Message;
                                StackTrace = ex.StackTrace;
                                return null;
                            }
                        }
                        else
                            return null;
                    }
                    else
                    {
                        // During initialization other errors are thrown again as a new exception
                        // carrying only the message; otherwise they return null silently.
                        if (isInitializing) throw new Exception(ex.Message);
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// Detaches the servo: the Arduino gets "d" plus the two-digit index, and the Maestro gets
        /// target 0, which stops its pulses. Exceptions are recorded rather than thrown.
        /// </summary>
        private void Disconnect()
        {
            try
            {
                if (MachType == Machine.MachineType.Arduino)
                {
                    if (ConnectToArduino(false))
                    {
                        SerialPort?.WriteLine("d" + MotorIndex.ToString("00"));
                        IsAttached = false;
                    }
                }
                else
                {
                    using (Usc device = ConnectToPololu(false))
                    {
                        if (device != null)
                        {
                            device.setTarget((byte)MotorIndex, 0);
                            IsAttached = false;
                        }
                    }
                }
                // Reset even when no connection was made, so the next Move with motors on treats
                // any Raw as changed.
                LastRaw = -1;
            }
            catch (Exception ex)
            {
                SetExceptionInfo(ex);
                if (MachType == Machine.MachineType.Arduino && ex.Message.Contains("does not exist")) SerialPort = null; // Kill the com port or we end up trying to open it many times
            }
        }
        /// <summary>
        /// Walks the inner-exception chain from the outermost exception, joining messages with two
        /// spaces. Each Win32Exception also adds its native code in hex, for example "Error code
        /// 0x5.". The stack trace kept is the outermost one.
        /// </summary>
        private void SetExceptionInfo(Exception exception)
        {
            Exception initialException = exception;

            StringBuilder stringBuilder = new();
            do
            {
                stringBuilder.Append(exception.Message + "  ");
                if (exception is Win32Exception)
                {
                    stringBuilder.Append("Error code 0x" + ((Win32Exception)exception).NativeErrorCode.ToString("x") + ".  ");
                }
                exception = exception.InnerException!;
            } while (exception != null);

            ErrorMessage = stringBuilder.ToString();
            StackTrace = initialException.StackTrace;
        }
    }
}
