/*
 * Part of the main window class: it builds the window's whole control tree in code and holds the
 * startup, display and camera helpers that use those controls. At startup LoadLastProgram chooses
 * the program to open, in this order: an autostart setting, a restored autosave from an earlier
 * run, a file passed on the command line, then the welcome file. It also writes a marker file for
 * the running session. Sensing and data blocks are turned into label-and-value strings from live
 * readings, variables and lists. Camera frames arrive off the UI thread, are converted to frozen
 * images and are drawn with their markers through the dispatcher. InitializeComponent assigns the
 * internal control fields, so it must run before any of these helpers touch the controls.
 */
namespace ZalreVo
{
    using System;
    using System.IO;
    using System.Speech.Synthesis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Media.Media3D;
    using System.Windows.Shapes;
    using ZalreVo.Properties;
    using Path = System.IO.Path;

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Startup stuff

        // load most recent program file, or default if isn't one
        private void LoadLastProgram()
        {
            // Any exception is passed to HandleError and the remaining steps are skipped, so the
            // marker file, the command-line file and the program load may all be missed if an
            // early step throws.
            try
            {
                string localDataDirPath = UtilsHelper.GetLocalDataPath();
                string dataDirPath = UtilsHelper.GetDataPath();
                // Stays empty unless the user accepts the restore offer; after loading, a
                // non-empty value triggers the renaming and the edited flag further down.
                string autoStartPathName = string.Empty;

                // check the required directories exist
                if (!Directory.Exists(dataDirPath))
                {
                    // Makes sure the data folder exists before files are looked up in it or the
                    // welcome path is built from it.
                    Directory.CreateDirectory(dataDirPath);
                }

                // set last file to default or last to recover
                string crashedFilePathName = Path.Combine(localDataDirPath, "ohbotrunning.orf");
                
                // A non-empty autostart setting takes priority, and in that case the restore
                // prompt is never offered.
                if (!String.IsNullOrEmpty(Settings.Default.AutoStartFile))
                {
                    // non standard autostart
                    string tempPath = (UtilsHelper.GetDataPath() + "\\" + Settings.Default.AutoStartFile);
                    // Only a file that exists replaces LastFilePathName; otherwise a startup error
                    // is reported and Config keeps whatever name it already held.
                    if (File.Exists(tempPath))
                    {
                        Config.LastFilePathName = tempPath;
                    }
                    else
                    {
                        StartupError("autostart", ("File: " + tempPath + " is missing"));
                    }
                }
                else
                {
                    string lastAutoSaveFilePathName = Path.Combine(localDataDirPath, ("_AutoSave.xml"));
                    // The marker is written below on every start, so the prompt appears only when
                    // a marker left by an earlier run sits alongside an autosave file.
                    if (File.Exists(crashedFilePathName) && File.Exists(lastAutoSaveFilePathName))
                    {
                        if (MessageBox.Show(Translator.GetText("Do you want to restore unsaved changes from your last session?"), "Restore", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {

                            // The name held in Config.LastAutoSaveFilePathName is kept aside for
                            // use after loading, while the autosave file itself is what gets
                            // opened.
                            autoStartPathName = Config.LastAutoSaveFilePathName;
                            Config.LastFilePathName = lastAutoSaveFilePathName;
                        }
                    }
                }

                // Written after the restore check, so this run's own marker cannot trigger the
                // prompt during this same start.
                WriteCrashFile(crashedFilePathName);
                string[] cmdLine = Environment.GetCommandLineArgs();
                // The extension check ignores case, so ".OHB" also matches. A matching argument is
                // copied, and the copy overrides any autostart or restore choice made above.
                if ((cmdLine.Length > 1) && (cmdLine[1].ToUpper().Contains(".ohb".ToUpper()))) // file association open
                {
                    textDebug.Text += "Opening associated file:" + cmdLine[1] + "\n";

                    string newFilePathName = ProgramSetHelper.CopyDownloadFile(cmdLine[1]);
                    // A null or empty copy result leaves the earlier choice in place.
                    if (!String.IsNullOrEmpty(newFilePathName))
                    {
                        Config.LastFilePathName = newFilePathName;
                    }
                }

                // fall back to main welcome page
                if (String.IsNullOrEmpty(Config.LastFilePathName))
                {
                    // Last fallback when no autostart file, restore or command-line file supplied
                    // a name.
                    Config.LastFilePathName = dataDirPath + "\\" + "Welcome.xml";
                }

                // Holding either Shift key during startup skips loading entirely. Only the title
                // is set and the canvas sized, which leaves an empty program.
                if (!Keyboard.IsKeyDown(Key.LeftShift) && (!Keyboard.IsKeyDown(Key.RightShift))) //check to load default
                {
                    OpenProgram(Config, Config.LastFilePathName, false, false, false);
                    
                    // change to restore default for changes loaded from autosave
                    if (!String.IsNullOrEmpty(autoStartPathName))
                    {
                        string restoredAppend = Translator.GetText("(restored)");
                        // Example: with restoredAppend "(restored)", "C:\Progs\Wave.xml" becomes
                        // "c:\progs\wave (restored).xml". The whole path is lowercased and every
                        // ".xml" in it is replaced. The Contains check keeps a name that is
                        // already marked from gaining a second marker.
                        if (autoStartPathName.ToLower().Contains(".xml") && (!autoStartPathName.Contains(restoredAppend)))
                        {
                            Config.LastFilePathName = autoStartPathName.ToLower().Replace(".xml", (" " + restoredAppend + ".xml"));
                        }
                        else
                        {
                            // Names without ".xml", or already carrying the marker, are used
                            // unchanged.
                            Config.LastFilePathName = autoStartPathName;
                        }

                        // Called after the name change so the title shows the restored name rather
                        // than the autosave file.
                        Title = GetTitle(true);

                        // make sure save note asks
                        foreach (UIElement uie in programCanvas.Children)
                        {
                            // Only the first child that maps to a block is flagged; children that
                            // are not blocks are skipped.
                            Block block = BlockHelper.GetBlock(uie);
                            if (block != null)
                            {
                                block.Edited = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    // Shift-start path: nothing is opened, so the title is built with false and
                    // the canvas still gets its size.
                    Title = GetTitle(false);
                    SetProgramCanvasSize();
                }
            }
            catch (Exception err)
            {
                HandleError(err);
            }
        }

        // handle program crashes
        private void WriteCrashFile(string filePath)
       { 
            // Each call appends a timestamp line and creates the file if it is absent. Failures
            // are swallowed so that an unwritable folder cannot stop startup.
            try
            {
                // Create a file to write to.
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    sw.WriteLine(DateTime.Now.ToString());
                    sw.Close();
                }
            }
            catch (Exception)
            {
                // just leave doesn't matter
            }
        }

        #endregion

        #region Block Sensor Helpers

        /// <summary>
        /// Builds the status text for a sensing or data block. It returns empty for a null block,
        /// for other block sets, for readings that are neither double nor string, and for unhandled
        /// data block types. After a handled exception, whatever text was built so far is returned.
        /// </summary>
        private string GetSensorReadings(Block b, string selected, bool showBoxesAndStartInputs)
        {
            string returnString = string.Empty;

            try
            {
                if (b != null)
                {
                    // create sensor-related strings
                    if ((b.BlockSetType == BlockSetType.Sensing) && (SensorReadings != null))
                    {
                        // Gathers the current value from live sources (stopwatch, mouth and lip
                        // state, speech recognizer, machine) for the chosen option.
                        object readings = SensorReadings.GetValueForType(b, selected, string.Empty, CurrentModel, ProgramThreadSet.GetStopwatch(), ProgramThreadSet.MouthOpen(), ProgramThreadSet.TopLipOpen(), ProgramThreadSet.BottomLipOpen(), SpeechRecognizer, Machine, null, showBoxesAndStartInputs);
                        // A null result, or a type other than double or string, leaves the result
                        // empty.
                        if (readings != null && ((readings.GetType() == typeof(double)) || (readings.GetType() == typeof(string))))
                        {
                            string newValueString = VariableHelper.GetString(readings);
                            // Every sensing case starts from the block's left label and then
                            // appends its own suffix.
                            returnString = BlockHelper.GetLeftLabelForBlock(b);             
                            switch (b.BlockType)
                            {
                                case BlockType.CameraX:
                                case BlockType.CameraY:
                                case BlockType.GenericMotor:
                                case BlockType.FacesDetected:
                                case BlockType.FaceSize:
                                case BlockType.Movement:
                                case BlockType.SaturationX:
                                case BlockType.SaturationY:
                                case BlockType.ColourName:
                                case BlockType.GenericTime:
                                case BlockType.Webservice:
                                case BlockType.I2CInput:
                                case BlockType.GenericLED:
                                    // Example: a CameraX block with selected "X" gives "<left
                                    // label> <translated X>: <value>".
                                    returnString += " " + Translator.GetText(selected);
                                    returnString += ": " + newValueString;
                                    break;

                                case BlockType.GenericInput:
                                case BlockType.GenericBooleanInput:
                                    // Shows the Alt translation of the input whose channel text
                                    // equals the selection; if no input matches, the raw selection
                                    // is shown.
                                    string altInput = selected;
                                    foreach (Input input in InputList)
                                    {
                                        if (input.Channel.ToString() == selected)
                                        {
                                            altInput = input.Translation.Alt;
                                            break;
                                        }
                                    }
                                    returnString += " " + altInput;
                                    returnString += ": " + newValueString;
                                    break;

                                case BlockType.GenericKeyPress:
                                    returnString += " " + Translator.GetText(selected);
                                    // The reading is cast to double; any value above zero shows
                                    // the translated True, and zero or below shows False.
                                    returnString += ": " + (((double)readings > 0) ? Translator.GetText("True") : Translator.GetText("False"));
                                    break;

                                case BlockType.MouseX:
                                case BlockType.MouseY:
                                case BlockType.ResetTimer:
                                case BlockType.Timer:
                                case BlockType.Speech:
                                case BlockType.TopLip:
                                case BlockType.BottomLip:
                                case BlockType.Loudness:
                                case BlockType.MessageParameter:
                                case BlockType.MessageID:
                                // Listed types and any type not named above show only the label
                                // and the value.
                                default:
                                    returnString += ": " + newValueString;
                                    break;
                            }
                        }
                    }

                    // Checked independently of the sensing branch, but a block belongs to one set,
                    // so at most one branch fills the result; this one starts from the selected
                    // name, not the left label.
                    if (b.BlockSetType == BlockSetType.Data)
                    {
                        returnString = selected + ": ";
                        switch (b.BlockType)
                        {
                            case BlockType.GenericVariable:
                                Variable variable = VariableHelper.GetVariable(VariableList, selected);
                                if (variable != null)
                                {
                                    // A missing variable leaves just "name: ".
                                    returnString += variable.FormattedValue();

                                }
                                break;

                            case BlockType.GenericList:
                                OhList list = ListHelper.GetList(OhListList, selected);
                                if (list != null)
                                {
                                    // Passes "|" as the separator for the full list contents.
                                    returnString += list.GetAllFromList("|");
                                }
                                break;
                                
                            case BlockType.GenericItemOfList:
                                OhList i2list = ListHelper.GetList(OhListList, selected);
                                if (i2list != null)
                                {
                                    // Asks the list for the item addressed as "1".
                                    returnString += i2list.GetFromList("1");                               
                                }
                                break;
                                
                            case BlockType.GenericLengthOfList:
                                OhList lonList = ListHelper.GetList(OhListList, selected);
                                if (lonList != null)
                                {
                                    returnString += lonList.GetLengthOfList();
                                }
                                break;
                                
                            default:
                                // Other data block types return empty at once and drop the "name:
                                // " prefix.
                                return string.Empty;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                HandleError(err);
            }

            return returnString;
        }

        /// <summary>
        /// True only for data-set variable and list blocks. A null block throws inside the try, the
        /// error is handled, and false is returned.
        /// </summary>
        private bool IsEditableBlock(Block b)
        {
            try
            {
                if (b.BlockSetType == BlockSetType.Data)
                {
                    switch (b.BlockType)
                    {
                        case BlockType.GenericVariable:
                        case BlockType.GenericList:
                            return true;
                    }
                }
            }
            catch (Exception err)
            {
                HandleError(err);
            }

            return false;
        }

        #endregion

        #region License Helper

        // licence text
        private void ReportLicenceProblem(string s, bool showMessageBox, bool setDemoMode, bool clearDomain)
        {
            // The message goes either to a dialog or to the debug status item, and it is always
            // appended to the debug text. Demo mode and clearing the saved domain are separate
            // opt-ins, and clearing the domain saves Config straight away.
            try
            {
                if (showMessageBox)
                {
                    System.Windows.MessageBox.Show(s, "Licence");
                }
                else
                {
                    StatusLabelDebug.Content = s;
                }

                textDebug.Text += s + "\n";

                if (setDemoMode)
                {
                    DemoMode = true;
                }

                if (clearDomain)
                {
                    Config.Domain = String.Empty;
                    Config.Save();
                }
            }
            catch (Exception err)
            {
                HandleError(err);
            }
        }

        #endregion

        #region Speech Helpers

        // block speak
        private void SayBlock(object sender)
        {
            // Does nothing when no synthesizer exists or the sender does not map to a block.
            if (SpeechSynthesizer != null)
            {
                Block b = BlockHelper.GetBlock(sender as UIElement);
                if (b != null)
                {
                    // stop other speaking
                    Prompt p = SpeechSynthesizer.GetCurrentlySpokenPrompt();
                    // Cancels prompts one by one until none is speaking, so a new block name is
                    // never queued behind earlier speech. The name spoken is the untranslated
                    // BlockType enum name.
                    while (p != null)
                    {
                        SpeechSynthesizer.SpeakAsyncCancel(p);
                        p = SpeechSynthesizer.GetCurrentlySpokenPrompt();
                    }

                    SpeechSynthesizer.SpeakAsync(b.BlockType.ToString());
                }
            }
        }

        #endregion

        #region Size Helpers

        /// <summary>
        /// Only sensing controls can need a line below. MessageID needs it only when a location COM
        /// port is configured, and every other case returns false.
        /// </summary>
        private bool NeedsLineUnder(UserControl bc)
        {
            BlockSensingControl bsc = bc as BlockSensingControl;
            if (bsc != null)
            {
                switch (bsc.Block.BlockType)
                {
                    case BlockType.Speech:
                    case BlockType.BottomLip:
                    case BlockType.ColourName:
                        return true;

                    case BlockType.MessageID:
                        if (!string.IsNullOrEmpty(Settings.Default.LocationComPort))
                        {
                            return true;
                        }

                        break;

                }
            }

            return false;
        }

        /// <summary>
        /// Only a sensing control whose block is ResetTimer needs a line above.
        /// </summary>
        private bool NeedsLineOver(UserControl bc)
        {
            BlockSensingControl bsc = bc as BlockSensingControl;
            if (bsc != null)
            {
                switch (bsc.Block.BlockType)
                {
                    case BlockType.ResetTimer:
                        return true;
                }
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Takes the position relative to the window root and undoes the zoom set on dockMain.
        /// Example: with a 2x scale, a mouse point at (200, 100) becomes (100, 50). A layout
        /// transform that is not a ScaleTransform leaves the point unscaled.
        /// </summary>
        private Point GetScaledPosition(MouseEventArgs e)
        {
            Point scaledPosition = e.GetPosition(null);

            // check for scale transform
            ScaleTransform st = dockMain.LayoutTransform as ScaleTransform;
            if (st != null)
            {
                scaledPosition.X /= st.ScaleX;
                scaledPosition.Y /= st.ScaleY;
            }

            return scaledPosition;
        }

        #region Video streaming stuff

        /// <summary>
        /// The frame is written as a bitmap into memory and read back from the start; the frozen
        /// image may then be handed from the camera thread to the UI thread.
        /// </summary>
        private BitmapImage ToBitmapImage(System.Drawing.Bitmap bitmap)
        {
            // A null frame gives a null image, which then clears the displayed frame.
            if (bitmap == null) return null;
            MemoryStream stream = new MemoryStream();
            bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Bmp);
            stream.Seek(0, SeekOrigin.Begin);
            BitmapImage bi = new BitmapImage();
            bi.BeginInit();
            // OnLoad reads the whole stream during EndInit, so the image no longer needs the
            // stream afterwards and can be frozen.
            bi.CacheOption = BitmapCacheOption.OnLoad;
            bi.StreamSource = stream;
            bi.EndInit();
            bi.Freeze();
            return bi;
        }

        /// <summary>
        /// Runs on the thread that raises the frame event. The conversion happens there, and Invoke
        /// blocks until the UI thread has applied the image and markers.
        /// </summary>
        private void image_NewFrame(object sender, SensorNewFrameEventArgs eventArgs)
        {
            // get the picture
            BitmapImage bi = this.ToBitmapImage(eventArgs.Frame);

            // The null-conditional skips the update when there is no dispatcher.
            Dispatcher?.Invoke(() =>
            {
                // update image
                frameHolder.Source = bi;

                // update rectangles
                if (eventArgs.FaceUI.Faces.Count > 0)
                {
                    // Up to four faces get a rectangle each, and any further faces are not drawn.
                    // A missing face hides its rectangle by zeroing the stroke, which is skipped
                    // while the app is shutting down.
                    SetFrame(frameRect1, eventArgs.FaceUI.Faces[0]);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRect1.StrokeThickness = 0;
                }

                // check for extra rectangles
                if (eventArgs.FaceUI.Faces.Count > 1)
                {
                    SetFrame(frameRect2, eventArgs.FaceUI.Faces[1]);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRect2.StrokeThickness = 0;
                }

                if (eventArgs.FaceUI.Faces.Count > 2)
                {
                    SetFrame(frameRect3, eventArgs.FaceUI.Faces[2]);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRect3.StrokeThickness = 0;
                }

                if (eventArgs.FaceUI.Faces.Count > 3)
                {
                    SetFrame(frameRect4, eventArgs.FaceUI.Faces[3]);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRect4.StrokeThickness = 0;
                }

                // The red rectangle marks the colour sample area; the same hide-or-skip rule
                // applies when there is none.
                if (eventArgs.FaceUI.ColourSampleRect != null)
                {
                    SetFrame(frameRectColour, eventArgs.FaceUI.ColourSampleRect);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRectColour.StrokeThickness = 0;
                }

                if (eventArgs.FaceUI.HSLCentresInfo != null)
                {
                    // The saturation triangle is placed at the scaled pixel of the largest
                    // saturation.
                    SetPolygon(frameRectSat, eventArgs.FaceUI.HSLCentresInfo.BiggestSaturationScaledPixels.X, eventArgs.FaceUI.HSLCentresInfo.BiggestSaturationScaledPixels.Y);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRectSat.StrokeThickness = 0;
                }

                if (eventArgs.FaceUI.MovementInfo != null)
                {
                    // The movement ellipse is placed at the scaled centre of detected movement.
                    SetEllipse(frameRectMove, eventArgs.FaceUI.MovementInfo.CentreScaledPixels.X, eventArgs.FaceUI.MovementInfo.CentreScaledPixels.Y);
                }
                else if (!this.AppShuttingDown)
                {
                    frameRectMove.StrokeThickness = 0;
                }
            });
        }

        #endregion

        #region Layout

        /// <summary>
        /// Set to this window when the layout is built.
        /// </summary>
        internal MainWindow mainWindow;
        /// <summary>
        /// Root content of the window; GetScaledPosition reads its LayoutTransform as the zoom
        /// factor.
        /// </summary>
        internal DockPanel dockMain;

        /// <summary>
        /// Created in InitializeComponent. Recent and Language have their submenus filled when the
        /// mouse enters them, and Debug is checkable.
        /// </summary>
        internal MenuItem MenuFileMain;
        internal MenuItem MenuNew;
        internal MenuItem MenuOpen;
        internal MenuItem MenuRecent;
        internal MenuItem MenuDownload;
        internal MenuItem MenuAdd;
        internal MenuItem MenuSave;
        internal MenuItem MenuSaveAs;
        internal MenuItem MenuExit;
        internal MenuItem MenuEditMain;
        internal MenuItem MenuPaste;
        internal MenuItem MenuUndelete;
        internal MenuItem MenuSettingsMain;
        internal MenuItem MenuMotors;
        internal MenuItem MenuSensor;
        internal MenuItem MenuSimulation;
        internal MenuItem MenuAdvanced;
        internal MenuItem MenuInputs;
        internal MenuItem MenuLanguage;
        internal MenuItem MenuZoom;
        internal MenuItem MenuZoomIn;
        internal MenuItem MenuZoomOut;
        internal MenuItem MenuDebug;
        internal MenuItem MenuTipsMain;
        internal MenuItem MenuOhbiverseMain;
        internal MenuItem MenuJoin;
        internal MenuItem MenuExplore;
        internal MenuItem MenuHelpMain;
        internal MenuItem MenuHelp;
        internal MenuItem MenuLicence;
        internal MenuItem MenuAbout;

        /// <summary>
        /// Items start with no content; StatusLabelDebug receives licence messages when no dialog
        /// is shown.
        /// </summary>
        internal StatusBar statusBar;
        internal StatusBarItem StatusLabelTime;
        internal StatusBarItem StatusLabelThreads;
        internal StatusBarItem StatusLabelServo;
        internal StatusBarItem StatusLabelSleep;
        internal StatusBarItem StatusLabelInfo;
        internal StatusBarItem StatusLabelSensing;
        internal StatusBarItem StatusLabelWord;
        internal StatusBarItem StatusLabelDebug;
        internal StatusBarItem StatusLabelError;

        /// <summary>
        /// Left column holding the run buttons, camera view, ask box and 3D view, docked top-down
        /// in that order.
        /// </summary>
        internal DockPanel dockLeft;
        internal Border borderStopGo;
        internal Grid gridTop;
        internal Button buttonReset;
        internal Button buttonGo;
        internal Button buttonStop;
        internal Border borderCamera;
        internal Image frameHolder;
        /// <summary>
        /// Face markers are yellow, the colour-sample marker is red, the saturation triangle is
        /// magenta and the movement ellipse is cyan. All start with zero stroke, which keeps them
        /// invisible until a frame sets them.
        /// </summary>
        internal Rectangle frameRect1;
        internal Rectangle frameRect2;
        internal Rectangle frameRect3;
        internal Rectangle frameRect4;
        internal Rectangle frameRectColour;
        internal Polygon frameRectSat;
        internal Ellipse frameRectMove;
        /// <summary>
        /// Starts hidden.
        /// </summary>
        internal Border borderAsk;
        internal TextBox textBoxAsk;
        internal Button buttonAsk;
        internal Border borderViewPort;
        /// <summary>
        /// A perspective camera looks at a single model group, and 3D content is added to that
        /// group.
        /// </summary>
        internal Viewport3D myViewport3D;
        internal PerspectiveCamera myPerspectiveCamera;
        internal ModelVisual3D myModelVisual3D;
        internal Model3DGroup myModel3DGroup;

        internal Grid gridRight;
        internal TabControl tabBlock;
        internal TabItem tabScripts;
        /// <summary>
        /// Hosts blockDockPanel, which is bound to this canvas's actual width and height, plus the
        /// logo pinned 10 units from the top right.
        /// </summary>
        internal Canvas blockMainCanvas;
        internal DockPanel blockDockPanel;
        internal DockPanel blockSourceDockPanel;
        /// <summary>
        /// Sized 200 by 120 to fit eight 100-by-30 block set buttons in two columns and four rows.
        /// </summary>
        internal Canvas blockMenuCanvas;
        internal Button buttonMotion;
        internal Label LblMotion;
        internal TextBlock BtnMotion;
        internal Button buttonEvents;
        internal Label LblEvents;
        internal TextBlock BtnEvents;
        internal Button buttonSpeech;
        internal Label LblSpeech;
        internal TextBlock BtnSpeech;
        internal Button buttonControl;
        internal Label LblControl;
        internal TextBlock BtnControl;
        internal Button buttonSound;
        internal Label LblSound;
        internal TextBlock BtnSound;
        internal Button buttonSensing;
        internal Label LblSensing;
        internal TextBlock BtnSensing;
        internal Button buttonData;
        internal Label LblData;
        internal TextBlock BtnData;
        internal Button buttonOperators;
        internal Label LblOperators;
        internal TextBlock BtnOperators;
        internal Border blockSourceBorder;
        internal ScrollViewer sourceScrollViewer;
        internal Canvas sourceCanvas;
        internal ScrollViewer programScrollViewer;
        /// <summary>
        /// White background with an Add Comment context menu. Startup scans its children for blocks
        /// to flag as edited.
        /// </summary>
        internal Canvas programCanvas;
        internal ContextMenu cm;
        internal MenuItem MenuAddComment;
        internal Image ZalreVoLogo;
        internal TabItem tabText;
        internal ScrollViewer textScrollViewer;
        internal Label labelCode;
        internal TextBlock textCode;
        internal TabItem tabDebug;
        internal Border borderWordsRecognized;
        internal Label labelWordsRecognized;
        internal TextBlock textWords;
        internal Label labelDebugInformation;
        internal Button labelCopyDebugInformationtoClipboard;
        /// <summary>
        /// Startup and licence messages are appended here.
        /// </summary>
        internal TextBlock textDebug;

        /// <summary>
        /// Sits in the middle auto-width column and resizes the block tabs on its left against the
        /// tips pane on its right.
        /// </summary>
        internal GridSplitter splitterTips;
        internal Grid gridTips;
        internal TabControl tabTips;
        /// <summary>
        /// Eight numbered tip tabs are created collapsed, with a browser below them showing the tip
        /// content.
        /// </summary>
        internal TabItem tabTip1;
        internal TabItem tabTip2;
        internal TabItem tabTip3;
        internal TabItem tabTip4;
        internal TabItem tabTip5;
        internal TabItem tabTip6;
        internal TabItem tabTip7;
        internal TabItem tabTip8;
        internal Image ImageTipsExit;
        internal WebBrowser browserTips;

        // build the window layout
        public void InitializeComponent()
        {
            mainWindow = this;
            Name = "mainWindow";
            Loaded += Window_Loaded;
            Closing += Window_Closing;
            PreviewKeyDown += Window_PreviewKeyDown;
            PreviewKeyUp += Window_PreviewKeyUp;

            dockMain = new DockPanel { Name = "dockMain" };
            Content = dockMain;

            // main menu
            Menu menuMain = new Menu();
            DockPanel.SetDock(menuMain, Dock.Top);
            dockMain.Children.Add(menuMain);

            MenuFileMain = NewMenuItem("MenuFileMain", "_File");
            MenuFileMain.Click += File_Click;
            MenuNew = NewMenuItem("MenuNew", "New");
            MenuOpen = NewMenuItem("MenuOpen", "Open");
            MenuRecent = NewMenuItem("MenuRecent", "Recent");
            MenuRecent.MouseEnter += Fill_Recent;
            MenuDownload = NewMenuItem("MenuDownload", "Download");
            MenuAdd = NewMenuItem("MenuAdd", "Add");
            MenuSave = NewMenuItem("MenuSave", "Save");
            MenuSaveAs = NewMenuItem("MenuSaveAs", "Save As");
            MenuExit = NewMenuItem("MenuExit", "Exit");
            MenuFileMain.Items.Add(MenuNew);
            MenuFileMain.Items.Add(MenuOpen);
            MenuFileMain.Items.Add(MenuRecent);
            MenuFileMain.Items.Add(MenuDownload);
            MenuFileMain.Items.Add(MenuAdd);
            MenuFileMain.Items.Add(MenuSave);
            MenuFileMain.Items.Add(MenuSaveAs);
            MenuFileMain.Items.Add(MenuExit);
            menuMain.Items.Add(MenuFileMain);

            MenuEditMain = NewMenuItem("MenuEditMain", "_Edit");
            MenuEditMain.Click += Edit_Click;
            MenuPaste = NewMenuItem("MenuPaste", "Paste");
            MenuUndelete = NewMenuItem("MenuUndelete", "Undelete");
            MenuEditMain.Items.Add(MenuPaste);
            MenuEditMain.Items.Add(MenuUndelete);
            menuMain.Items.Add(MenuEditMain);

            MenuSettingsMain = NewMenuItem("MenuSettingsMain", "_Settings");
            MenuSettingsMain.Click += Settings_Click;
            MenuMotors = NewMenuItem("MenuMotors", "Motors");
            MenuSensor = NewMenuItem("MenuSensor", "Sensors");
            MenuSimulation = NewMenuItem("MenuSimulation", "Simulation");
            MenuAdvanced = NewMenuItem("MenuAdvanced", "Advanced");
            MenuInputs = NewMenuItem("MenuInputs", "Inputs");
            MenuLanguage = NewMenuItem("MenuLanguage", "Language");
            MenuLanguage.MouseEnter += Fill_Language;
            MenuZoom = NewMenuItem("MenuZoom", "Zoom");
            MenuZoomIn = NewMenuItem("MenuZoomIn", "Zoom In");
            MenuZoomOut = NewMenuItem("MenuZoomOut", "Zoom Out");
            MenuZoom.Items.Add(MenuZoomIn);
            MenuZoom.Items.Add(MenuZoomOut);
            MenuDebug = NewMenuItem("MenuDebug", "Debug");
            MenuDebug.IsCheckable = true;
            MenuSettingsMain.Items.Add(MenuMotors);
            MenuSettingsMain.Items.Add(MenuSensor);
            MenuSettingsMain.Items.Add(MenuSimulation);
            MenuSettingsMain.Items.Add(MenuAdvanced);
            MenuSettingsMain.Items.Add(MenuInputs);
            MenuSettingsMain.Items.Add(MenuLanguage);
            MenuSettingsMain.Items.Add(MenuZoom);
            MenuSettingsMain.Items.Add(MenuDebug);
            menuMain.Items.Add(MenuSettingsMain);

            MenuTipsMain = NewMenuItem("MenuTipsMain", "_Tips");
            MenuTipsMain.Click += Tips_Click;
            menuMain.Items.Add(MenuTipsMain);

            MenuOhbiverseMain = NewMenuItem("MenuOhbiverseMain", "Ohbiverse");
            MenuOhbiverseMain.Click += Ohbiverse_Click;
            MenuJoin = NewMenuItem("MenuJoin", "Join");
            MenuExplore = NewMenuItem("MenuExplore", "Explore");
            MenuOhbiverseMain.Items.Add(MenuJoin);
            MenuOhbiverseMain.Items.Add(MenuExplore);
            menuMain.Items.Add(MenuOhbiverseMain);

            MenuHelpMain = NewMenuItem("MenuHelpMain", "_Help");
            MenuHelpMain.Click += Help_Click;
            MenuHelp = NewMenuItem("MenuHelp", "Help");
            MenuLicence = NewMenuItem("MenuLicence", "Licence");
            MenuAbout = NewMenuItem("MenuAbout", "About");
            MenuHelpMain.Items.Add(MenuHelp);
            MenuHelpMain.Items.Add(MenuLicence);
            MenuHelpMain.Items.Add(MenuAbout);
            menuMain.Items.Add(MenuHelpMain);

            // status bar
            statusBar = new StatusBar { Name = "statusBar" };
            DockPanel.SetDock(statusBar, Dock.Bottom);
            StatusLabelTime = NewStatusItem("StatusLabelTime");
            StatusLabelThreads = NewStatusItem("StatusLabelThreads");
            StatusLabelServo = NewStatusItem("StatusLabelServo");
            StatusLabelSleep = NewStatusItem("StatusLabelSleep");
            StatusLabelInfo = NewStatusItem("StatusLabelInfo");
            StatusLabelSensing = NewStatusItem("StatusLabelSensing");
            StatusLabelWord = NewStatusItem("StatusLabelWord");
            StatusLabelDebug = NewStatusItem("StatusLabelDebug");
            StatusLabelError = NewStatusItem("StatusLabelError");
            statusBar.Items.Add(StatusLabelTime);
            statusBar.Items.Add(StatusLabelThreads);
            statusBar.Items.Add(StatusLabelServo);
            statusBar.Items.Add(StatusLabelSleep);
            statusBar.Items.Add(StatusLabelInfo);
            statusBar.Items.Add(StatusLabelSensing);
            statusBar.Items.Add(StatusLabelWord);
            statusBar.Items.Add(StatusLabelDebug);
            statusBar.Items.Add(StatusLabelError);
            dockMain.Children.Add(statusBar);

            // left side: run buttons, camera, ask box and 3D head
            dockLeft = new DockPanel { Name = "dockLeft" };
            DockPanel.SetDock(dockLeft, Dock.Left);
            dockMain.Children.Add(dockLeft);

            borderStopGo = new Border { Name = "borderStopGo" };
            DockPanel.SetDock(borderStopGo, Dock.Top);
            gridTop = new Grid { Name = "gridTop" };
            gridTop.ColumnDefinitions.Add(new ColumnDefinition());
            gridTop.ColumnDefinitions.Add(new ColumnDefinition());
            gridTop.ColumnDefinitions.Add(new ColumnDefinition());
            buttonReset = new Button { Name = "buttonReset", Content = "Reset" };
            buttonReset.Click += buttonReset_Click;
            buttonGo = new Button { Name = "buttonGo", Content = "Go" };
            buttonGo.Click += buttonGo_Click;
            buttonStop = new Button { Name = "buttonStop", Content = "Stop" };
            buttonStop.Click += buttonStop_Click;
            Grid.SetColumn(buttonReset, 0);
            Grid.SetColumn(buttonGo, 1);
            Grid.SetColumn(buttonStop, 2);
            gridTop.Children.Add(buttonReset);
            gridTop.Children.Add(buttonGo);
            gridTop.Children.Add(buttonStop);
            borderStopGo.Child = gridTop;
            dockLeft.Children.Add(borderStopGo);

            borderCamera = new Border { Name = "borderCamera" };
            DockPanel.SetDock(borderCamera, Dock.Top);
            Grid cameraGrid = new Grid();
            frameHolder = new Image { Name = "frameHolder" };
            frameRect1 = NewFrameRect("frameRect1", Brushes.Yellow);
            frameRect2 = NewFrameRect("frameRect2", Brushes.Yellow);
            frameRect3 = NewFrameRect("frameRect3", Brushes.Yellow);
            frameRect4 = NewFrameRect("frameRect4", Brushes.Yellow);
            frameRectColour = NewFrameRect("frameRectColour", Brushes.Red);
            frameRectSat = new Polygon { Name = "frameRectSat", Stroke = Brushes.Magenta, StrokeThickness = 0, Points = new PointCollection { new Point(0, 10), new Point(10, 10), new Point(5, 0) } };
            frameRectMove = new Ellipse { Name = "frameRectMove", Stroke = Brushes.Cyan, StrokeThickness = 0, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            cameraGrid.Children.Add(frameHolder);
            cameraGrid.Children.Add(frameRect1);
            cameraGrid.Children.Add(frameRect2);
            cameraGrid.Children.Add(frameRect3);
            cameraGrid.Children.Add(frameRect4);
            cameraGrid.Children.Add(frameRectColour);
            cameraGrid.Children.Add(frameRectSat);
            cameraGrid.Children.Add(frameRectMove);
            borderCamera.Child = cameraGrid;
            dockLeft.Children.Add(borderCamera);

            borderAsk = new Border { Name = "borderAsk", Visibility = Visibility.Hidden };
            DockPanel.SetDock(borderAsk, Dock.Top);
            StackPanel askPanel = new StackPanel();
            textBoxAsk = new TextBox { Name = "textBoxAsk" };
            buttonAsk = new Button { Name = "buttonAsk", Content = "OK" };
            buttonAsk.Click += buttonAsk_Click;
            askPanel.Children.Add(textBoxAsk);
            askPanel.Children.Add(buttonAsk);
            borderAsk.Child = askPanel;
            dockLeft.Children.Add(borderAsk);

            borderViewPort = new Border { Name = "borderViewPort" };
            myViewport3D = new Viewport3D { Name = "myViewport3D" };
            myPerspectiveCamera = new PerspectiveCamera();
            myViewport3D.Camera = myPerspectiveCamera;
            myModel3DGroup = new Model3DGroup();
            myModelVisual3D = new ModelVisual3D { Content = myModel3DGroup };
            myViewport3D.Children.Add(myModelVisual3D);
            borderViewPort.Child = myViewport3D;
            dockLeft.Children.Add(borderViewPort);

            // right side: block tabs and tips
            gridRight = new Grid { Name = "gridRight" };
            gridRight.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            gridRight.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridRight.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            dockMain.Children.Add(gridRight);

            tabBlock = new TabControl { Name = "tabBlock" };
            tabBlock.SelectionChanged += tabBlock_SelectionChanged;
            Grid.SetColumn(tabBlock, 0);
            gridRight.Children.Add(tabBlock);

            // scripts tab
            tabScripts = NewTabItem("tabScripts", "Scripts");
            blockMainCanvas = new Canvas { Name = "blockMainCanvas" };
            blockMainCanvas.SizeChanged += blockMainCanvas_SizeChanged;
            tabScripts.Content = blockMainCanvas;

            blockDockPanel = new DockPanel { Name = "blockDockPanel" };
            blockDockPanel.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = blockMainCanvas });
            blockDockPanel.SetBinding(HeightProperty, new Binding("ActualHeight") { Source = blockMainCanvas });
            blockMainCanvas.Children.Add(blockDockPanel);

            blockSourceDockPanel = new DockPanel { Name = "blockSourceDockPanel" };
            DockPanel.SetDock(blockSourceDockPanel, Dock.Left);
            blockDockPanel.Children.Add(blockSourceDockPanel);

            blockMenuCanvas = new Canvas { Name = "blockMenuCanvas", Width = 200, Height = 120 };
            DockPanel.SetDock(blockMenuCanvas, Dock.Top);
            blockSourceDockPanel.Children.Add(blockMenuCanvas);

            LblMotion = new Label { Name = "LblMotion" };
            BtnMotion = new TextBlock { Name = "BtnMotion", Text = "Motion" };
            buttonMotion = NewBlockSetButton("buttonMotion", LblMotion, BtnMotion, 0);
            LblEvents = new Label { Name = "LblEvents" };
            BtnEvents = new TextBlock { Name = "BtnEvents", Text = "Events" };
            buttonEvents = NewBlockSetButton("buttonEvents", LblEvents, BtnEvents, 1);
            LblSpeech = new Label { Name = "LblSpeech" };
            BtnSpeech = new TextBlock { Name = "BtnSpeech", Text = "Speech" };
            buttonSpeech = NewBlockSetButton("buttonSpeech", LblSpeech, BtnSpeech, 2);
            LblControl = new Label { Name = "LblControl" };
            BtnControl = new TextBlock { Name = "BtnControl", Text = "Control" };
            buttonControl = NewBlockSetButton("buttonControl", LblControl, BtnControl, 3);
            LblSound = new Label { Name = "LblSound" };
            BtnSound = new TextBlock { Name = "BtnSound", Text = "Sound" };
            buttonSound = NewBlockSetButton("buttonSound", LblSound, BtnSound, 4);
            LblSensing = new Label { Name = "LblSensing" };
            BtnSensing = new TextBlock { Name = "BtnSensing", Text = "Sensing" };
            buttonSensing = NewBlockSetButton("buttonSensing", LblSensing, BtnSensing, 5);
            LblData = new Label { Name = "LblData" };
            BtnData = new TextBlock { Name = "BtnData", Text = "Data" };
            buttonData = NewBlockSetButton("buttonData", LblData, BtnData, 6);
            LblOperators = new Label { Name = "LblOperators" };
            BtnOperators = new TextBlock { Name = "BtnOperators", Text = "Operators" };
            buttonOperators = NewBlockSetButton("buttonOperators", LblOperators, BtnOperators, 7);

            blockSourceBorder = new Border { Name = "blockSourceBorder" };
            sourceScrollViewer = new ScrollViewer { Name = "sourceScrollViewer", VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            sourceCanvas = new Canvas { Name = "sourceCanvas" };
            sourceScrollViewer.Content = sourceCanvas;
            blockSourceBorder.Child = sourceScrollViewer;
            blockSourceDockPanel.Children.Add(blockSourceBorder);

            programScrollViewer = new ScrollViewer { Name = "programScrollViewer", HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            programCanvas = new Canvas { Name = "programCanvas", Background = Brushes.White };
            programCanvas.PreviewMouseRightButtonDown += programCanvas_PreviewMouseRightButtonDown;
            cm = new ContextMenu { Name = "cm" };
            MenuAddComment = NewMenuItem("MenuAddComment", "Add Comment");
            MenuAddComment.Click += AddComment_Click;
            cm.Items.Add(MenuAddComment);
            programCanvas.ContextMenu = cm;
            programScrollViewer.Content = programCanvas;
            blockDockPanel.Children.Add(programScrollViewer);

            ZalreVoLogo = new Image { Name = "ZalreVoLogo", Width = 60, Source = new BitmapImage(new Uri("pack://application:,,,/Images/Placeholder.png")) };
            ZalreVoLogo.PreviewMouseDown += logo_MouseDown;
            ZalreVoLogo.PreviewMouseMove += logo_MouseMove;
            ZalreVoLogo.PreviewMouseUp += logo_MouseUp;
            Canvas.SetRight(ZalreVoLogo, 10);
            Canvas.SetTop(ZalreVoLogo, 10);
            blockMainCanvas.Children.Add(ZalreVoLogo);
            tabBlock.Items.Add(tabScripts);

            // text tab
            tabText = NewTabItem("tabText", "Text");
            textScrollViewer = new ScrollViewer { Name = "textScrollViewer", VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            StackPanel textPanel = new StackPanel();
            labelCode = new Label { Name = "labelCode", Content = "Code" };
            textCode = new TextBlock { Name = "textCode", TextWrapping = TextWrapping.Wrap };
            textPanel.Children.Add(labelCode);
            textPanel.Children.Add(textCode);
            textScrollViewer.Content = textPanel;
            tabText.Content = textScrollViewer;
            tabBlock.Items.Add(tabText);

            // debug tab
            tabDebug = NewTabItem("tabDebug", "Debug");
            DockPanel debugPanel = new DockPanel();
            borderWordsRecognized = new Border { Name = "borderWordsRecognized" };
            DockPanel.SetDock(borderWordsRecognized, Dock.Top);
            StackPanel wordsPanel = new StackPanel();
            labelWordsRecognized = new Label { Name = "labelWordsRecognized", Content = "Words recognized" };
            textWords = new TextBlock { Name = "textWords", TextWrapping = TextWrapping.Wrap };
            wordsPanel.Children.Add(labelWordsRecognized);
            wordsPanel.Children.Add(textWords);
            borderWordsRecognized.Child = wordsPanel;
            debugPanel.Children.Add(borderWordsRecognized);
            labelDebugInformation = new Label { Name = "labelDebugInformation", Content = "Debug information" };
            DockPanel.SetDock(labelDebugInformation, Dock.Top);
            debugPanel.Children.Add(labelDebugInformation);
            labelCopyDebugInformationtoClipboard = new Button { Name = "labelCopyDebugInformationtoClipboard", Content = "Copy to clipboard" };
            labelCopyDebugInformationtoClipboard.Click += CopyToClipboardButton_Click;
            DockPanel.SetDock(labelCopyDebugInformationtoClipboard, Dock.Top);
            debugPanel.Children.Add(labelCopyDebugInformationtoClipboard);
            ScrollViewer debugScrollViewer = new ScrollViewer { VerticalScrollBarVisibility = ScrollBarVisibility.Auto };
            textDebug = new TextBlock { Name = "textDebug", TextWrapping = TextWrapping.Wrap };
            debugScrollViewer.Content = textDebug;
            debugPanel.Children.Add(debugScrollViewer);
            tabDebug.Content = debugPanel;
            tabBlock.Items.Add(tabDebug);

            // tips
            splitterTips = new GridSplitter { Name = "splitterTips", Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch, ResizeBehavior = GridResizeBehavior.PreviousAndNext };
            Grid.SetColumn(splitterTips, 1);
            gridRight.Children.Add(splitterTips);

            gridTips = new Grid { Name = "gridTips" };
            gridTips.SizeChanged += gridTips_SizeChanged;
            gridTips.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            gridTips.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetColumn(gridTips, 2);

            DockPanel tipsHeader = new DockPanel();
            Grid.SetRow(tipsHeader, 0);
            ImageTipsExit = new Image { Name = "ImageTipsExit", Width = 20, Source = new BitmapImage(new Uri("pack://application:,,,/Images/Placeholder.png")) };
            ImageTipsExit.MouseDown += ImageTipsExit_MouseDown;
            DockPanel.SetDock(ImageTipsExit, Dock.Right);
            tipsHeader.Children.Add(ImageTipsExit);
            tabTips = new TabControl { Name = "tabTips" };
            tabTips.SelectionChanged += tabTip_SelectionChanged;
            tabTip1 = NewTabItem("tabTip1", "1");
            tabTip2 = NewTabItem("tabTip2", "2");
            tabTip3 = NewTabItem("tabTip3", "3");
            tabTip4 = NewTabItem("tabTip4", "4");
            tabTip5 = NewTabItem("tabTip5", "5");
            tabTip6 = NewTabItem("tabTip6", "6");
            tabTip7 = NewTabItem("tabTip7", "7");
            tabTip8 = NewTabItem("tabTip8", "8");
            tabTips.Items.Add(tabTip1);
            tabTips.Items.Add(tabTip2);
            tabTips.Items.Add(tabTip3);
            tabTips.Items.Add(tabTip4);
            tabTips.Items.Add(tabTip5);
            tabTips.Items.Add(tabTip6);
            tabTips.Items.Add(tabTip7);
            tabTips.Items.Add(tabTip8);
            // Tip tabs stay collapsed until FillTips fills them.
            foreach (TabItem tip in tabTips.Items) tip.Visibility = Visibility.Collapsed;
            tipsHeader.Children.Add(tabTips);
            gridTips.Children.Add(tipsHeader);

            browserTips = new WebBrowser { Name = "browserTips" };
            Grid.SetRow(browserTips, 1);
            gridTips.Children.Add(browserTips);
            gridRight.Children.Add(gridTips);
        }

        private static MenuItem NewMenuItem(string name, string header)
        {
            return new MenuItem { Name = name, Header = header };
        }

        private static StatusBarItem NewStatusItem(string name)
        {
            return new StatusBarItem { Name = name };
        }

        private static TabItem NewTabItem(string name, string header)
        {
            return new TabItem { Name = name, Header = header };
        }

        /// <summary>
        /// Zero stroke keeps the rectangle invisible; top-left alignment pins it to the camera
        /// grid's corner instead of stretching it over the frame.
        /// </summary>
        private static Rectangle NewFrameRect(string name, Brush stroke)
        {
            return new Rectangle
            {
                Name = name,
                Stroke = stroke,
                StrokeThickness = 0,
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalAlignment = VerticalAlignment.Top
            };
        }

        // block set button with its label and text, two per row
        private Button NewBlockSetButton(string name, Label label, TextBlock text, int index)
        {
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(label);
            panel.Children.Add(text);

            // All eight buttons share one click handler.
            Button button = new Button { Name = name, Content = panel, Width = 100, Height = 30 };
            button.Click += buttonBlockSet_Click;
            // Example: index 5 gives left (5 % 2) * 100 = 100 and top (5 / 2) * 30 = 60; index 7
            // lands at (100, 90), the last row of the 120-high canvas.
            Canvas.SetLeft(button, (index % 2) * 100);
            Canvas.SetTop(button, (index / 2) * 30);
            blockMenuCanvas.Children.Add(button);
            return button;
        }

        #endregion
    }
}
