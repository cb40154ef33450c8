/*
 * This is the main window of a block-programming app that drives a machine of servo motors, and it
 * owns that app's startup, its periodic run loop and its shutdown. The constructor loads Config
 * and applies window geometry, scale and language. Window_Loaded then builds the Machine, both
 * Models, SensorReadings, speech, the optional Simulation, the pipes and the location serial port,
 * and starts a 20 ms timer. Each dispatcherTimer_Tick reads inputs, copies ProgramModel into
 * CurrentModel and moves the Machine while Running, and applies flags that other code sets, such
 * as ResizeRequired, LogoMoved, ThreadErrMessage and the language. Window_Closing saves the
 * program, tears the parts down and saves Config.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Reflection;
using System.Speech.Synthesis;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using NamedPipeWrapper;
using ZalreVo.Properties;
using OhDotComNet;

namespace ZalreVo
{
    public partial class MainWindow : Window
    {
        private bool SpeakBlockNames = false;
        private Simulation Simulation;

        private string HelpSite = "http://community.example/";
        private string HelpFolder = @"ohbothelp/";
        /// <summary>
        /// Holds a {0} placeholder, so it has to go through string.Format before it can name a
        /// file.
        /// </summary>
        private string HelpFile = @"help{0}21.html";
        public string[] RemoteInstanceArgs = null;
        /// <summary>
        /// The auto-save in the tick runs only while this is None, so a program is never saved in
        /// the middle of a drag.
        /// </summary>
        private Dragstate CurrentDragstate = Dragstate.None;
        private Point MouseClick;
        private Point MouseOffset;
        private Point CommentClick;
        private string HelpUrl = string.Empty;
        private BlockSetType CurrentBlockSetType = BlockSetType.Motion;
        /// <summary>
        /// Filled from the machine's servo motors by InitialiseBlocksList during Window_Loaded.
        /// </summary>
        private List<Block> BlockList = new List<Block>();
        private List<Variable> VariableList = new List<Variable>();
        private List<OhList> OhListList = new List<OhList>();
        private List<HandyMessage> PipeStack = new List<HandyMessage>();
        private List<Message> MessageList = new List<Message>();
        private bool SuspendVariableDisplay = false;
        private List<Block> DisplayBlockList = new List<Block>();
        private List<WebCall> WebcallList = new List<WebCall>();
        private List<I2C> I2CList = new List<I2C>();
        private ProgramThreadSet ProgramThreadSet = new ProgramThreadSet();
        private Config Config = new Config();
        /// <summary>
        /// Gates the tick's sleep countdown, the copy from ProgramModel, Machine.Move and the Ask
        /// box.
        /// </summary>
        private bool Running = false;
        /// <summary>
        /// Set in Window_Closing only after the program save has succeeded.
        /// </summary>
        private bool AppShuttingDown = false;
        private bool DoingTutorial = false;
        private List<Translation> StopList = new List<Translation>();
        private List<Translation> KeyList = new List<Translation>();
        private List<Translation> RemoteControlNameList = new List<Translation>();
        /// <summary>
        /// Copied from Machine.Inputs once the Machine is built in Window_Loaded.
        /// </summary>
        private List<Input> InputList = new List<Input>();
        private List<Translation> TimeList = new List<Translation>();
        private List<Translation> CameraList = new List<Translation>();
        private List<Translation> ColourList = new List<Translation>();
        private List<Translation> LedList = new List<Translation>();
        private List<Translation> ListPositions = new List<Translation>();
        private List<Translation> ProsodyList = new List<Translation>();
        private OhLocationInfo OhLocationInfo = new OhLocationInfo();
        /// <summary>
        /// Started at the end of Window_Loaded, after every device and timer has been set up.
        /// </summary>
        readonly private Stopwatch Stopwatch = new Stopwatch();
        private long TimerLast = 0;
        private long TimerBiggest = 0;
        private long TimerLastUpdate = 0;
        /// <summary>
        /// new DateTime(0) equals DateTime.MinValue, and the tick leaves the "Sleep In" label
        /// unchanged when the start time still has this value.
        /// </summary>
        private DateTime RunStartTime = new DateTime(0);
        readonly private Random RandomGenerator = new Random();
        private UserControl OverBlock = null;
        private SensorReadings SensorReadings = null;
        private SoundPlayer SoundPlayer = new SoundPlayer();
        private SpeechSynthesizer SpeechSynthesizer = new SpeechSynthesizer();
        private SpeechRecognizer SpeechRecognizer = null;
        private Prosody Prosody = new Prosody();
        private Machine Machine = null;
        /// <summary>
        /// Each running tick drives the Machine from this model after SetPositionAndOverrides has
        /// brought ProgramModel's positions into it.
        /// </summary>
        private Model CurrentModel = null;
        private Model ProgramModel = null;
        private DispatcherTimer DispatcherGraphics = new DispatcherTimer();
        private UIElement LastCopyBlock = null;
        private UIElement LastDeleteBlock = null;
        /// <summary>
        /// Set when a language change needs blocks resized; the tick sizes the blocks and clears
        /// it.
        /// </summary>
        private bool ResizeRequired = false;
        private bool LogoMoved = false;
        /// <summary>
        /// The tick compares this with Config.CurrentLanguage so that a language set from code, not
        /// only from the menu, refreshes the UI.
        /// </summary>
        private string LastLanguage = string.Empty;
        private bool DemoMode = false;
        /// <summary>
        /// Stays Error until Machine.Initialize returns a real status in Window_Loaded.
        /// </summary>
        private Machine.ConnectedStatus ConnStatus = Machine.ConnectedStatus.Error;
        /// <summary>
        /// Starts at construction time, so the first auto-save comes at least AutoSaveMinutes after
        /// the window opens.
        /// </summary>
        private DateTime LastAutoSave = DateTime.Now;
        /// <summary>
        /// Read on the UI tick, passed to HandleError with ThreadErrStackTrace, then both are
        /// cleared so the error shows once.
        /// </summary>
        private string ThreadErrMessage = string.Empty;
        private string ThreadErrStackTrace = string.Empty;
        private DateTime StartTime = DateTime.Now;

        /// <summary>
        /// While None, CheckLicenceAndUpdates is called on every tick; once it becomes Checked the
        /// tick shows the result and moves it to Done, so the result is shown only once.
        /// </summary>
        private LicenceCheckedstate LicenceState = LicenceCheckedstate.None;
        private OhVersion OhVersion = null;

        /// <summary>
        /// Both pipe ends stay null unless Settings names a pipe for them, and Window_Closing stops
        /// only those that exist.
        /// </summary>
        private NamedPipeServer<string> PipeServer = null;
        private NamedPipeClient<string> PipeClient = null;
        
        private SerialPort LocationSerialPort = null;

        /// <summary>
        /// Config has to be loaded first, because geometry, scale and language all come from it.
        /// </summary>
        public MainWindow()
        {
            try
            {
                this.InitializeComponent();

                // Load reports failure as returned text instead of throwing; an empty result means
                // it loaded.
                string ErrorConfig = Config.Load();
                if (!string.IsNullOrEmpty(ErrorConfig)) HandleError(ErrorConfig);

                // Geometry is restored only when both stored sizes are positive, so a config that
                // never saved a window size keeps the layout defaults.
                if ((Config.WindowHeight > 0.0) && (Config.WindowWidth > 0.0))
                {
                    // Each value is checked against the primary screen on its own: a stored top of
                    // 2000 on a 1080-pixel-high screen is ignored and the default position is
                    // kept.
                    if ((Config.WindowTop >= 0.0) && (Config.WindowTop < SystemParameters.PrimaryScreenHeight)) this.Top = Config.WindowTop;
                    if ((Config.WindowLeft >= 0.0) && (Config.WindowLeft < SystemParameters.PrimaryScreenWidth)) this.Left = Config.WindowLeft;
                    if ((Config.WindowHeight > 0.0) && (Config.WindowHeight <= SystemParameters.PrimaryScreenHeight)) this.Height = Config.WindowHeight;
                    if ((Config.WindowWidth > 0.0) && (Config.WindowWidth <= SystemParameters.PrimaryScreenWidth)) this.Width = Config.WindowWidth;
                    if (Config.WindowMaximised) this.WindowState = WindowState.Maximized;
                }
                // A scale outside 0.5 to 2.0, such as 0 from an unset value, leaves the layout
                // unscaled.
                if ((Config.ScreenScale >= 0.5) && (Config.ScreenScale <= 2.0)) this.dockMain.LayoutTransform = new ScaleTransform(Config.ScreenScale, Config.ScreenScale);
                Translator.SetLanguage(Config.CurrentLanguage);
                // Kept in step here so the first tick does not take the startup language for a
                // change and refresh everything again.
                LastLanguage = Config.CurrentLanguage;
                FillMenuText();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The order matters: the web call and I2C lists filled here are handed to
                // SensorReadings further down, and the menus must be filled before the first tick.
                this.Title = GetTitle(true);
                FillWebCalls();
                FillI2C();
                FillTips();
                FillDropDownLists();
                FillRecentMenu();
                FillLanguageMenu();
                FillMessages();

                if (Config.SpeechOn)
                {
                    // A recognizer that reports an error is still kept, and the tick still reads
                    // from it while SpeechOn is set.
                    SpeechRecognizer = new SpeechRecognizer(Config);
                    if (!string.IsNullOrEmpty(SpeechRecognizer.ErrorMessage)) StartupError("SpeechRecognizer", SpeechRecognizer.ErrorMessage);
                }

                // Motors always start switched off whatever the saved setting was, so the first
                // Move below does not drive the motors.
                Config.MotorsOn = false;

                textDebug.Text += Translator.GetText("Path is") + ": " + UtilsHelper.GetApplicationPath() + "\n";

                // Built from the saved machine type and COM port; a construction error is read
                // from ErrorString, not thrown.
                Machine = new Machine(Config.MachineType, Config.ComPort, Config);

                foreach(Input input in Machine.Inputs)
                {
                    InputList.Add(input);
                }

                if (!string.IsNullOrEmpty(Machine.ErrorString))
                {
                    StartupError("Machine", Machine.ErrorString);
                    // This Error status is replaced by the value Initialize returns a few steps
                    // later.
                    ConnStatus = Machine.ConnectedStatus.Error;
                }

                // The block palette is built from the servo motors, so it needs the Machine to
                // exist first.
                InitialiseBlocksList(Machine.ServoMotors, BlockList);
                DisplaySubBlocks(Machine.ServoMotors, CurrentBlockSetType);

                // Two models share the same Machine: ProgramModel receives program changes and
                // CurrentModel is what the tick sends to the hardware.
                CurrentModel = new Model(Machine, true);
                if (CurrentModel.ErrorString.Length > 0) StartupError("CurrentModel", CurrentModel.ErrorString);

                ProgramModel = new Model(Machine, true);
                if (ProgramModel.ErrorString.Length > 0) StartupError("ProgramModel", ProgramModel.ErrorString);


                SensorReadings = new SensorReadings(Config, this.frameHolder, WebcallList, I2CList);
                if (SensorReadings.ErrorString.Length > 0) StartupError("SensorReadings", SensorReadings.ErrorString);
                // Camera frames raised by SensorReadings go to image_NewFrame.
                SensorReadings.SensorReadings_NewFrame += new SensorReadings.FrameUpdateEventHandler(image_NewFrame);


                ConnStatus = Machine.Initialize();

                if (!string.IsNullOrEmpty(Machine.ErrorString))
                {
                    StatusLabelServo.Content = Machine.ErrorString;
                }

                ShowConnectionStatus();

                // ErrorMessage and StackTrace are cleared after reporting so the same fault is not
                // shown again.
                if (!string.IsNullOrEmpty(Machine.ErrorMessage))
                {
                    HandleError(Machine.ErrorMessage, Machine.StackTrace);
                    Machine.ErrorMessage = string.Empty;
                    Machine.StackTrace = string.Empty;
                }

                // Only this machine type writes its open COM port name to the debug text.
                if (Machine.MachType == Machine.MachineType.Arduino)
                {
                    if (Machine.SerialPort != null) textDebug.Text += "Arduino COM port: " + Machine.SerialPort.PortName + "\n";
                }

                // Sends the starting pose with the motors flag off; any error is reported and left
                // in ErrorString.
                Machine.Move(CurrentModel, Config.MotorsOn, Config.IlluminatedEyesRGBOrder);
                if (!string.IsNullOrEmpty(Machine.ErrorString)) HandleError(Machine.ErrorString);


                // Sample programs and data, language and sound files are copied before
                // LoadLastProgram so that a loaded program can use them.
                CopySamplePrograms();
                CopyToData("*.lang");
                CopyToData("*.ond");
                CopyToData("*.csv");
                CopyToData("*.ond");
                CopyToData("*.omd");
                CopyToSounds("*.wav");

                LoadLastProgram();
                SetLogoPosition();


                //    Configure dispatch timer
                DispatcherTimer dispatcherTimer = new DispatcherTimer();
                dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
                // A 20 ms interval gives about 50 ticks a second for the run loop.
                dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, 20);
                dispatcherTimer.Start();

                DispatcherGraphics.Tick += new EventHandler(dispatcherGraphics_Tick);
                int nGraphicsInterval = Config.GraphicsRefresh;
                // Graphics refresh is capped at 2000 ms, so a setting of 5000 still redraws every
                // 2 seconds. A setting of zero or less also means no Simulation is created below,
                // and a negative one ticks as zero does.
                nGraphicsInterval = nGraphicsInterval > 2000 ? 2000 : Math.Max(nGraphicsInterval, 0);
                DispatcherGraphics.Interval = new TimeSpan(0, 0, 0, 0, nGraphicsInterval);
                DispatcherGraphics.Start();

                if (Config.GraphicsRefresh > 0) Simulation = new Simulation(myModelVisual3D, myModel3DGroup, CurrentModel, myPerspectiveCamera, Config, Machine);
               
                // A Simulation that failed during construction has its error reported in place of
                // its first Update.
                if (Simulation != null)
                {
                    if (!string.IsNullOrEmpty(Simulation.ErrorMessage))
                    {
                        HandleError(Simulation.ErrorMessage, Simulation.StackTrace);
                    }
                    else
                    {
                        Simulation.Update();
                    }
                }


                // Another process can exchange messages with this window through these pipes;
                // server errors go to PipeServerError, and the client's messages and errors go to
                // PipeMessage and PipeClientError.
                if (!string.IsNullOrEmpty(Settings.Default.PipeServer))
                {
                    PipeServer = new NamedPipeServer<string>(Settings.Default.PipeServer);
                    PipeServer.Error += new PipeExceptionEventHandler(PipeServerError);
                    PipeServer.Start();
                }

                if (!string.IsNullOrEmpty(Settings.Default.PipeClient))
                {
                    PipeClient = new NamedPipeClient<string>(Settings.Default.PipeClient);
                    PipeClient.ServerMessage += new ConnectionMessageEventHandler<string, string>(PipeMessage);
                    PipeClient.Error += new PipeExceptionEventHandler(PipeClientError);
                    PipeClient.Start();
                }

                // The port is looked up among the system's port names before opening, so a missing
                // device is reported as a startup error and not thrown.
                if (!string.IsNullOrEmpty(Settings.Default.LocationComPort))
                {
                    string[] arrayComPortNames = SerialPort.GetPortNames();
                    if (!arrayComPortNames.Contains(Settings.Default.LocationComPort))
                    {
                        StartupError("Start Location", "Missing Port: " + Settings.Default.LocationComPort);
                    }
                    else
                    {
                        LocationSerialPort = new SerialPort();

                        if (LocationSerialPort != null)
                        {
                            // 38400 baud with 8 data bits, no parity, one stop bit and no
                            // handshake.
                            LocationSerialPort.BaudRate = 38400;
                            LocationSerialPort.NewLine = "\n";
                            // DataReceived fires once at least 50 bytes are waiting, and ReadLine
                            // splits lines on "\n".
                            LocationSerialPort.ReceivedBytesThreshold = 50;
                            LocationSerialPort.Parity = Parity.None;
                            LocationSerialPort.StopBits = StopBits.One;
                            LocationSerialPort.DataBits = 8;
                            LocationSerialPort.Handshake = Handshake.None;
                            LocationSerialPort.DataReceived += new SerialDataReceivedEventHandler(LocationSerialPort_DataReceived);
                            LocationSerialPort.PortName = Settings.Default.LocationComPort;
                            try
                            {
                                // Open throws UnauthorizedAccessException when the port is already
                                // held; that case is reported here, and other exceptions go to the
                                // outer catch.
                                LocationSerialPort.Open();
                            }
                            catch (UnauthorizedAccessException)
                            {
                                HandleError("LocationCOMPort is in use");
                            }
                        }
                    }
                }
                Stopwatch.Start();

                // Starts the auto-start program only after every device and timer is ready.
                if (!string.IsNullOrEmpty(Settings.Default.AutoStartFile)) RunFlagProgram();

            }
            catch (Exception ex)
            {
                // Any exception aborts the steps that remain, so parts set up later in this method
                // stay unset.
                HandleError(ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                StatusLabelSleep.Content = "Saving Program";
                // If the save does not go through, the close is cancelled and nothing is torn
                // down, so the window stays fully working.
                if (!SaveProgram(false, false, true, false, null, MessageList, VariableList, OhListList, DisplayBlockList))
                {
                    e.Cancel = true;
                    return;
                }

                try
                {
                    // Any failure to delete this marker file is swallowed so that closing goes on.
                    string strRunningFile = Path.Combine(UtilsHelper.GetLocalDataPath(),"ohbotrunning.orf");
                    File.Delete(strRunningFile);
                }
                catch
                {
                    // do nothing if not  exist
                }

                AppShuttingDown = true;

                // The geometry is copied into Config here so that Config.Save below stores it for
                // the constructor to restore.
                Config.WindowTop = this.Top;
                Config.WindowLeft = this.Left;
                Config.WindowHeight = this.Height;
                Config.WindowWidth = this.Width;
                Config.WindowMaximised = this.WindowState == WindowState.Maximized;

                if (PipeServer != null)
                {
                    PipeServer.Stop();
                }
                if (PipeClient != null)
                {
                    PipeClient.Stop();
                }

                if (LocationSerialPort != null && LocationSerialPort.IsOpen)
                {
                    LocationSerialPort.Close();
                }

                if (SpeechRecognizer != null)
                {
                    StatusLabelSleep.Content = Translator.GetText("Stopping speech");
                    SpeechRecognizer.ShutDown();
                }

                StatusLabelSleep.Content = Translator.GetText("Stopping programs");

                // Program threads and the Machine are stopped before Config is saved and the video
                // is stopped.
                StopMachineAndAllProgramThreads(true);

                StatusLabelSleep.Content = Translator.GetText("Saving Config");
                Config.Save();

                if (SensorReadings != null)
                {
                    StatusLabelSleep.Content = Translator.GetText("Stopping video");
                    SensorReadings.StopVideo();
                }

                StatusLabelSleep.Content = Translator.GetText("Closing");
                // Ends the whole application, not only this window.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Runs on the UI thread every 20 ms; each step below reads or clears state that other
        /// handlers and program code set between ticks.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                //     Show changes in required timer interval

                ShowInterval();


                //    Show number of threads that exist
                ShowThreads();


                //    Tidy up any threads that have finished
                CleanThreads();


                ShowFaceTrack();

                //Show values on screen to meet Config Refresh rate

                ShowDisplayValues();

                // Inputs are read on every tick, whether or not a program is running.
                SensorReadings.ReadInputs(Machine);

                //Move Machine in time elapsed since last move
                if (Running)
                {
                    DateTime dt = RunStartTime;
                    TimeSpan ts = DateTime.Now - dt;
                    // With MinutesToSleep at 5, the label reads e.g. "Sleep In: 42/300"; after 5
                    // minutes the motors are switched off, the Machine is stopped and the label
                    // shows Sleeping.
                    if (ts.TotalMinutes < Config.MinutesToSleep)
                    {
                        //Only move if timeout to sleep not elapsed
                        if(dt != DateTime.MinValue) StatusLabelSleep.Content = Translator.GetText("Sleep In") + ": " + ts.TotalSeconds.ToString("#0") + "/" + Convert.ToString(Config.MinutesToSleep * 60);
                        CurrentModel.SetPositionAndOverrides(Machine, ProgramModel);
                    }
                    else
                    {
                        //Timed out - shutdown motors
                        Config.MotorsOn = false;
                        Machine.Stop();
                        StatusLabelSleep.Content = Translator.GetText("Sleeping");
                    }
                }
                else StatusLabelSleep.Content = Translator.GetText("Not Running");

                if (Running && Machine != null)
                {
                    // Errors are cleared after reporting so a lasting fault is not shown again on
                    // every tick.
                    Machine.Move(CurrentModel, Config.MotorsOn, Config.IlluminatedEyesRGBOrder);
                    if (!string.IsNullOrEmpty(Machine.ErrorString))
                    {
                        HandleError(Machine.ErrorString);
                        Machine.ErrorString = string.Empty;
                    }
                }


                //If resized is required set block size and position and the size of the canvas for program
                if (ResizeRequired)
                {
                    //added this sort to ensure the control bloocks don't start off large on load where variables are used to set parameters
                    // e.g. Programme variable used to select program. The read of buttons implied by wait gets made before the buttons are resized.
                    foreach (UIElement bl in programCanvas.Children)
                    {
                        Block block = BlockHelper.GetBlock(bl);
                        if (block != null)
                        {
                            if (block.BlockSetType != BlockSetType.Control) BlockHelper.SetSize(bl);
                        }
                    }
                    foreach (UIElement bl in programCanvas.Children)
                    {
                        Block block = BlockHelper.GetBlock(bl);
                        if (block != null)
                        {
                            if (block.BlockSetType == BlockSetType.Control) BlockHelper.SetSize(bl);
                        }
                    }

                    // The canvas is sized after its blocks so that it fits their new sizes.
                    SetProgramCanvasSize();

                    ResizeRequired = false;
                }

                //If the logo has moved set its position
                if (LogoMoved)
                {
                    SetLogoPosition();
                    LogoMoved = false;
                }


                //Check Language has changed programatically    
                if (Config.CurrentLanguage != LastLanguage)
                {
                    LastLanguage = Config.CurrentLanguage;
                    FillMenuText();
                    FillTips();
                    ShowConnectionStatus();

                    // Each block's visibility and drop-down lists are redone for the new language.
                    foreach (UIElement bl in programCanvas.Children)
                    {
                        Block block = BlockHelper.GetBlock(bl);
                        if (block != null)
                        {
                            BlockHelper.SetVisibility(bl);
                            BlockHelper.SetLists(bl);
                        }
                    }
                    // The resize step comes earlier in this tick, so the blocks are resized on the
                    // next tick.
                    ResizeRequired = true;
                    DisplaySubBlocks(Machine.ServoMotors, CurrentBlockSetType);
                }


                ProcessMessages();

                //Read speech and pass to speech programs 
                if (Config.SpeechOn && !SensorReadings.Listening && SpeechRecognizer != null)
                {
                    string word = SpeechRecognizer.ReadSpeech();
                    if (!string.IsNullOrEmpty(word))
                    {
                        StatusLabelWord.Content = word;

                        StatusLabelWord.BorderThickness = new Thickness(0, 0, 2, 0);
                        // The word log is comma-separated and is emptied once it passes 32000
                        // characters: "hello" then "stop" give "hello,stop".
                        if( textWords.Text.Length > 32000) textWords.Text = string.Empty;
                        if (!string.IsNullOrEmpty(textWords.Text)) textWords.Text = textWords.Text + ",";
                        textWords.Text = textWords.Text + word;
                        // A recognised word starts the programs tied to that word.
                        RunWordProgram(word);
                    }


                }

                //Show tied style asking box when Ask in program
                if (Running && SensorReadings.Asking)
                {
                    // The box is set up only when its visibility changes, so its text is cleared
                    // and it takes focus once and not every 20 ms.
                    if (borderAsk.Visibility != Visibility.Visible)
                    {
                        borderAsk.Visibility = Visibility.Visible;
                        borderAsk.Height = 35;
                        buttonAsk.IsDefault = true;
                        this.textBoxAsk.Text = string.Empty;
                        this.textBoxAsk.Focus();
                    }
                }
                else
                {
                    if (borderAsk.Visibility != Visibility.Hidden)
                    {
                        borderAsk.Visibility = Visibility.Hidden;
                        borderAsk.Height = 0;
                        buttonAsk.IsDefault = false;
                    }
                }


                //Check canvas for blocks configured to highlight
                if (Config.HighlightOn)
                {
                    foreach (UIElement block in programCanvas.Children)
                    {
                        Block b = BlockHelper.GetBlock(block);
                        if (b != null)
                        {
                            if (b.Highlighted)
                            {
                                // A new orange shadow is made on every tick for each highlighted
                                // block.
                                block.Effect = new DropShadowEffect { Color = Colors.Orange, Direction = 320, ShadowDepth = 4, Opacity = 1, BlurRadius = 5 };
                            }
                            else
                            {
                                // Blocks that have captured the mouse keep their effect, as do
                                // effects whose ToString text contains BLUR in any case; every
                                // other effect is removed.
                                if (!block.IsMouseCaptured)
                                {
                                    Effect effect = block.Effect;
                                    if (effect != null)
                                    {
                                        if (!effect.ToString().ToUpper().Contains("BLUR")) block.Effect = null;
                                    }
                                }
                            }
                        }

                    }
                }

                //If auto save required save the program if it is between interval
                if (Config.AutoSaveMinutes > 0)
                {
                    TimeSpan diff = DateTime.Now - LastAutoSave;
                    if (diff.TotalMinutes > Config.AutoSaveMinutes)
                    {
                        if (CurrentDragstate == Dragstate.None)
                        {
                            SaveProgram(true, false, false, false, null, MessageList, VariableList, OhListList, DisplayBlockList);
                            LastAutoSave = DateTime.Now;
                        }
                    }
                }

                //display any thread error messages
                if (!string.IsNullOrEmpty(ThreadErrMessage))
                {
                    HandleError(ThreadErrMessage, ThreadErrStackTrace);
                    ThreadErrMessage = string.Empty;
                    ThreadErrStackTrace = string.Empty;
                }
                if (Machine != null)
                {
                    // The driver version is written once, the first time the Machine responds.
                    if (Machine.IsResponding && !Machine.HasReported)
                    {
                        textDebug.Text += "Arduino Driver " + Machine.ArduinoDriverVersion + "\n";
                        Machine.HasReported = true;
                    }
                }

                if (LicenceState == LicenceCheckedstate.None) CheckLicenceAndUpdates();
                if (LicenceState == LicenceCheckedstate.Checked)
                {
                    DisplayLicenceState();
                    LicenceState = LicenceCheckedstate.Done;
                }

                // Location data is handled only when a location port is configured.
                if (!string.IsNullOrEmpty(Settings.Default.LocationComPort)) ProcessOhLocationInfo();

            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
    }
}
