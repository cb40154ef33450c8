/*
 * Event handlers for the main window, each wrapping its body in try/catch and passing any
 * exception to HandleError rather than letting it escape into WPF. Camera frames arriving from the
 * sensor side are converted into frozen WPF bitmaps and queued onto the UI thread. Comma-separated
 * lines from the location serial port become location readings ('T' lines) or control flags and
 * key presses ('O' lines). Menu clicks are routed by the clicked item's Name. The mouse handlers
 * drag blocks from the palette onto the program canvas, sharing MouseClick, MouseOffset and
 * CurrentDragstate: SourceMouseDown sets Dragging, MouseMove moves the block only while Dragging,
 * and MouseUp drops the block or holds it for undelete.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Reflection;
using ZalreVo.Properties;
using Newtonsoft.Json;
using OhDotComNet;

namespace ZalreVo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Converts each camera frame to a BitmapImage by saving it as BMP into a MemoryStream and
        /// loading that stream. The image is then handed to frameHolder through the dispatcher.
        /// Frames whose FaceUI is null are ignored.
        /// </summary>
        private void SensorReadings_NewFrame(object sender, SensorNewFrameEventArgs eventArgs)
        {
            try
            {
                if (AppShuttingDown) return;  // Wait for thread to close
                if (eventArgs.FaceUI != null)
                {
                    // The stream is kept as the BitmapImage's StreamSource and is not disposed
                    // here.
                    MemoryStream retVal = new MemoryStream();
                    eventArgs.FaceUI.CameraFrame.Save(retVal, System.Drawing.Imaging.ImageFormat.Bmp);
                    // Save leaves the stream position at the end, and BitmapImage reads from the
                    // current position, so the stream must be rewound or the load finds no data.
                    retVal.Seek(0, SeekOrigin.Begin);
                    BitmapImage bi = new BitmapImage();
                    bi.BeginInit();
                    bi.StreamSource = retVal;
                    bi.EndInit();
                    // Freezing makes the bitmap immutable so it can be used on the UI thread even
                    // though it was built on the calling thread. Without it, setting
                    // frameHolder.Source would throw a cross-thread exception.
                    bi.Freeze();
                    // BeginInvoke queues the assignment and returns at once, so the frame source
                    // never waits for the UI thread to draw.
                    Dispatcher.BeginInvoke(new System.Threading.ThreadStart(delegate
                    {
                        // Shutdown may begin between queuing and running, so the flag is checked
                        // again before the control is touched.
                        if (AppShuttingDown) return;
                        frameHolder.Source = bi;
                    }));
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Reads one line from the location serial port and splits it on commas into ss, then maps
        /// the fields by position. A first field starting with 'T' carries location and motion
        /// values. A first field starting with 'O' carries four flags and a key-press string. Lines
        /// of any other kind are read and dropped.
        /// </summary>
        private void LocationSerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                // ReadLine blocks until a newline arrives, so each DataReceived event consumes
                // exactly one line.
                string locationString = LocationSerialPort.ReadLine();  // Poll
                // Slot count is the index of the field being built, and it grows by one at each
                // comma.
                string[] ss = new string[50];
                int count = 0;
                for (int i = 0; i < locationString.Length; i++)
                {
                    if (locationString[i] == ',')
                    {
                        count++;
                        // The index is capped at 40. At each further comma slot 40 is cleared
                        // again, so on very long lines it ends up holding only the last field.
                        if (count > 40) count = 40;
                        // Clearing the slot matters when the cap reuses slot 40. A field that is
                        // empty between two commas stays null.
                        ss[count] = null;
                    }
                    else
                    {
                        // Appending a char to a null string yields a one-character string, so each
                        // slot starts from its first character.
                        ss[count] += locationString[i];
                    }
                }
                // After this step count is the number of fields, not counting an empty trailing
                // one. For example, "T,a,b" leaves count at 2 in the loop and 3 here, while
                // "T,a,b," stays at 3 because ss[3] is null.
                if (ss[count] != null) count++;  // don't forget last line if no terminating comma
                if (count > 40) count = 40;
                // A location line is used only with at least 15 fields and when its first field
                // starts with 'T'.
                if (count >= 15 && ss[0][0] == 'T')
                {
                    // Readings are applied only while a location COM port is configured in the
                    // settings.
                    if (!string.IsNullOrEmpty(Settings.Default.LocationComPort))
                    {
                        // A fresh object is filled for each reading, and the coordinates are
                        // stored as raw strings. Height comes from field 7, temperature from 15,
                        // vertical velocity from 13, horizontal velocity from 11, and course from
                        // 12.
                        OhLocationInfo loc = new OhLocationInfo();
                        loc.Height = UtilsHelper.DoubleFromString(ss[7]);
                        loc.Temperature = UtilsHelper.DoubleFromString(ss[15]);
                        loc.VerticalVelocity = UtilsHelper.DoubleFromString(ss[13]);
                        loc.HorizontalVelocity = UtilsHelper.DoubleFromString(ss[11]);
                        loc.LocationX = ss[5];
                        loc.LocationY = ss[3];
                        loc.CourseDegrees = UtilsHelper.DoubleFromString(ss[12]);
                        // Nothing is applied while SensorReadings has not been created.
                        if (SensorReadings != null) SensorReadings.SetFromOhLocationInfo(loc);
                    }
                }
                // Control lines need at least 5 fields and a first field starting with 'O'. Each
                // flag is true when its field parses to a number above zero. For example,
                // "O,1,0,0,0,ab" sets Close only and stores "ab" as KeyPresses.
                if (count >= 5 && ss[0][0] == 'O')
                {
                    if (!string.IsNullOrEmpty(Settings.Default.LocationComPort))
                    {
                        // These set the window's own OhLocationInfo, which ProcessOhLocationInfo
                        // reads and then replaces, unlike the per-reading instance built above.
                        OhLocationInfo.Close = UtilsHelper.DoubleFromString(ss[1]) > 0.0;
                        OhLocationInfo.Stop = UtilsHelper.DoubleFromString(ss[2]) > 0.0;
                        OhLocationInfo.Start = UtilsHelper.DoubleFromString(ss[3]) > 0.0;
                        OhLocationInfo.Reset = UtilsHelper.DoubleFromString(ss[4]) > 0.0;
                        OhLocationInfo.KeyPresses = ss[5];
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Stretches the palette border to the bottom of blockMainCanvas. Its height is the canvas
        /// height minus the border's vertical offset, plus 4. For example, a canvas 600 high with
        /// the border at Y=50 gives 554. The program canvas and logo are then laid out again for
        /// the new size.
        /// </summary>
        private void blockMainCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                blockSourceBorder.Height = blockMainCanvas.ActualHeight - VisualTreeHelper.GetOffset(blockSourceBorder).Y + 4.0;
                SetProgramCanvasSize();
                SetLogoPosition();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Sizes the tips browser to fill gridTips below the tab header. For example, a grid 400
        /// wide and 500 high with a 30-high tab strip gives a 400 by 470 browser.
        /// </summary>
        private void gridTips_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                UIElement control = gridTips;
                if (control != null)
                {
                    browserTips.Width = control.RenderSize.Width;
                    browserTips.Height = control.RenderSize.Height - tabTips.Height;
                    // The width is stored in the configuration and saved only while the tips
                    // splitter is visible, and this happens on every size change.
                    if (splitterTips.Visibility == Visibility.Visible)
                    {
                        Config.TipsWidth = control.RenderSize.Width;
                        Config.Save();
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Regenerates the text form of the program from the blocks on programCanvas whenever the
        /// selected tab changes.
        /// </summary>
        private void tabBlock_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                textCode.Text = GetTextDescription(programCanvas.Children, MessageList);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Advances the simulation on each graphics timer tick. Nothing happens when there is no
        /// simulation or GraphicsRefresh is zero or less.
        /// </summary>
        private void dispatcherGraphics_Tick(object sender, EventArgs e)
        {
            try
            {
                if (Simulation != null && Config.GraphicsRefresh > 0) Simulation.Update();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        #region Left panel

        /// <summary>
        /// Runs the program through RunFlagProgram.
        /// </summary>
        private void buttonGo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RunFlagProgram();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void buttonStop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                StopRunningPrograms();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Answers a pending question: the typed text becomes SensorReadings.Answer, and Asking is
        /// cleared to mark the question as answered.
        /// </summary>
        private void buttonAsk_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                SensorReadings.Answer = textBoxAsk.Text;
                SensorReadings.Asking = false;
                // A failure to move focus is swallowed so it does not show up as an error.
                try { programScrollViewer.Focus(); } catch { }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void buttonReset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Reset();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        #endregion

        #region Clicks

        private void Fill_Recent(object sender, RoutedEventArgs e)
        {
            try
            {
                FillRecentMenu();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void Fill_Language(object sender, RoutedEventArgs e)
        {
            try
            {
                FillLanguageMenu();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Shared handler for the File menu. The clicked item is taken from OriginalSource and
        /// chosen by its Name, so items with other Names fall to the default branch.
        /// </summary>
        private void File_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = e.OriginalSource as MenuItem;
                if (mi != null)
                {
                    switch (mi.Name)
                    {
                        case "MenuNew":
                            NewProgram();
                            break;
                        case "MenuOpen":
                            // The three OpenProgram calls differ only in their last two flags: Add
                            // sets the fourth argument and Download sets the fifth.
                            OpenProgram(Config, string.Empty, true, false, false);
                            break;
                        case "MenuDownload":
                            OpenProgram(Config, string.Empty, true, false, true);
                            break;
                        case "MenuAdd":
                            OpenProgram(Config, string.Empty, true, true, false);
                            break;
                        case "MenuExit":
                            // Closing asks to save and can be cancelled; it shuts the program down.
                            Close();
                            break;
                        case "MenuSave":
                            // Save and Save As differ only in the second argument. The null fifth
                            // argument is where the block-save handler below passes a single
                            // block.
                            SaveProgram(false, false, false, true, null, MessageList, VariableList, OhListList, DisplayBlockList);
                            break;
                        case "MenuSaveAs":
                            SaveProgram(false, true, false, true, null, MessageList, VariableList, OhListList, DisplayBlockList);
                            break;
                        default:
                            // Every other item except the MenuRecent parent is treated as a
                            // recent-file entry, whose header is a one-character prefix followed
                            // by the path.
                            if (mi.Name != "MenuRecent")
                            {
                                // Drops the first character of the header. For example, a header
                                // "Xprog.txt" yields "prog.txt".
                                string sFile = mi.Header.ToString().Substring(1);
                                if (File.Exists(sFile))
                                {
                                    OpenProgram(Config, sFile, true, false, false);
                                }
                                else
                                {
                                    // A missing recent file is reported in a message box, and
                                    // nothing is opened.
                                    System.Windows.Forms.MessageBox.Show(Translator.GetText("Recent file is missing") + ": " + sFile);
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = e.OriginalSource as MenuItem;
                if (mi != null)
                {
                    switch (mi.Name)
                    {
                        case "MenuPaste":
                            Paste();
                            break;
                        case "MenuUndelete":
                            Undelete();
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Shared handler for the Settings menu, chosen by item Name. Each window item creates a
        /// new modeless window per click and passes it the shared objects it works on.
        /// </summary>
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = e.OriginalSource as MenuItem;
                if (mi != null)
                {
                    switch (mi.Name)
                    {
                        case "MenuMotors":
                            MotorWindow mw = new MotorWindow(Machine, Config);
                            mw.Show();
                            break;
                        case "MenuSensor":
                            SensorWindow sw = new SensorWindow(Config, SensorReadings, SpeechRecognizer);
                            sw.Show();
                            break;
                        case "MenuSimulation":
                            SimulationWindow smw = new SimulationWindow(Config, Simulation, DispatcherGraphics);
                            smw.Show();
                            break;
                        case "MenuAdvanced":
                            AdvancedWindow aw = new AdvancedWindow(Config, Simulation);
                            aw.Show();
                            break;
                        case "MenuInputs":
                            InputWindow iw = new InputWindow(Config, Machine);
                            iw.Show();
                            break;
                        case "MenuDebug":
                            DebugWindow dw = new DebugWindow(Config);
                            dw.Show();
                            break;
                        case "MenuZoomIn":
                            // Zoom changes in steps of 0.1, positive to zoom in and negative to
                            // zoom out.
                            SetZoom(0.1);
                            break;
                        case "MenuZoomOut":
                            SetZoom(-0.1);
                            break;
                        default:
                            // Any other item except the MenuLanguage and MenuZoom parents is a
                            // language entry. Its header minus the first character is stored as
                            // the current language, saved, and then applied through Translator.
                            if (mi.Name != "MenuLanguage" && mi.Name != "MenuZoom")
                            {
                                Config.CurrentLanguage = mi.Header.ToString().Substring(1);
                                Config.Save();
                                Translator.SetLanguage(Config.CurrentLanguage);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Shared handler for the Help menu, chosen by item Name.
        /// </summary>
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = e.OriginalSource as MenuItem;
                if (mi != null)
                {
                    switch (mi.Name)
                    {
                        case "MenuAbout":
                            // The About text is "Not licenced" in demo mode or without an
                            // individual licence.
                            AboutWindow aw = new AboutWindow(GetTitle(false), OhVersion, DemoMode ? "Not licenced" : (UseHelper.HasIndividualLicence(Config) ? StringHandler.AboutProtect("pooh") : "Not licenced"));
                            aw.Show();
                            break;
                        case "MenuLicence":
                            // A null result from the licence window leaves everything unchanged.
                            Licence lc = GetLicenceFromLicenceWindow(GetSiteLicence(), string.Empty);
                            if (lc != null)
                            {
                                StatusLabelDebug.Content = string.Empty;
                                Version v = Assembly.GetEntryAssembly().GetName().Version;
                                // A TrimStart or TrimEnd call with an empty char array trims
                                // whitespace, so the version text is passed on without surrounding
                                // spaces.
                                OhVersion = new OhVersion(lc, UseHelper.GetVersionAndLogUse(lc, StringHandler.Unprotect(Config.Email), v).TrimStart(new char[] { }).TrimEnd(new char[] { }));
                                // The licence menu is disabled only when CheckVersion accepts the
                                // new version.
                                if (CheckVersion(OhVersion)) MenuLicence.IsEnabled = false;
                            }
                            break;
                        case "MenuHelp":
                            SetHelp("main");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Opens the help pages for the Join and Explore items.
        /// </summary>
        private void Ohbiverse_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = e.OriginalSource as MenuItem;
                if (mi != null)
                {
                    switch (mi.Name)
                    {
                        case "MenuJoin":
                            SetHelp("Join");
                            break;
                        case "MenuExplore":
                            SetHelp("Explore");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Fills the tips tabs and starts a tutorial. Tab 0 holds the fallback tutorial in its Tag.
        /// With a licence, a JSON list of TipDefinition is fetched. Tip n (counting from 1) goes to
        /// the tab named "tabTip" + n, and the first tip is started.
        /// </summary>
        private void Tips_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (tabTips.Items.Count > 0)
                {
                    TabItem tiUnlicenced = tabTips.Items[0] as TabItem;
                    if (tiUnlicenced != null)
                    {
                        // Without a version object or any licence, the fallback tutorial in tab 0
                        // is shown directly.
                        if (OhVersion != null && UseHelper.HasAnyLicence(OhVersion.Lic, Config))
                        {
                            Version v = Assembly.GetEntryAssembly().GetName().Version;
                            string licenced = UseHelper.GetOtdInfo(OhVersion.Lic, StringHandler.Unprotect(Config.Email), v).TrimStart(new char[] { }).TrimEnd(new char[] { });
                            if (!string.IsNullOrEmpty(licenced))
                            {
                                try
                                {
                                    // The text is parsed as a JSON array. If parsing throws, the
                                    // raw text goes to HandleError and control falls through to
                                    // the fallback tutorial.
                                    List<TipDefinition> list = JsonConvert.DeserializeObject<List<TipDefinition>>(licenced);
                                    int index = 1;
                                    foreach (TipDefinition tip in list)
                                    {
                                        // Tips with no tab of the matching name are skipped, while
                                        // index still advances, so later tips keep their numbers.
                                        foreach (Control control in tabTips.Items)
                                        {
                                            if (control.Name == "tabTip" + index)
                                            {
                                                TabItem ti = control as TabItem;
                                                ti.Header = tip.Name;
                                                ti.Tag = tip;
                                                ti.Visibility = Visibility.Visible;
                                                break;
                                            }
                                        }
                                        index++;
                                    }
                                    // An empty list also falls through to the fallback tutorial.
                                    if (list.Count > 0)
                                    {
                                        DoTutorial(list[0]);
                                        return;
                                    }
                                }
                                catch (Exception)
                                {
                                    HandleError(licenced);
                                }
                            }
                        }
                        DoTutorial(tiUnlicenced.Tag);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Turns the stored CommentClick point into program-area coordinates by subtracting the
        /// offsets of gridRight and programScrollViewer. For example, a click at (300,200) with
        /// offsets (100,0) and (10,40) gives (190,160).
        /// </summary>
        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Vector v1 = VisualTreeHelper.GetOffset(gridRight);
                Vector v2 = VisualTreeHelper.GetOffset(programScrollViewer);
                AddComment(CommentClick.X - v1.X - v2.X, CommentClick.Y - v1.Y - v2.Y, new Point(0, 0));
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Runs the tutorial stored in the Tag of the selected tips tab, but only while the tips
        /// splitter is not hidden and a tab is selected.
        /// </summary>
        private void tabTip_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (splitterTips.Visibility != Visibility.Hidden)
                {
                    if (tabTips.Items.Count > 0 && tabTips.SelectedIndex >= 0)
                    {
                        TabItem ti = tabTips.Items[tabTips.SelectedIndex] as TabItem;
                        if (ti != null) DoTutorial(ti.Tag);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Passes an empty string to DoTutorial instead of a tip.
        /// </summary>
        private void ImageTipsExit_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DoTutorial(string.Empty);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        #endregion Clicks

        #region Blocks

        #region Mouse drag

        /// <summary>
        /// Hides the cursor while a block holds mouse capture, unless the block is marked not to be
        /// dragged.
        /// </summary>
        private void myBlock_GotMouseCapture(object sender, MouseEventArgs e)
        {
            try
            {
                UserControl block = sender as UserControl;
                if (block != null)
                {
                    if (BlockHelper.DontDrag(block)) return;
                }
                Cursor = Cursors.None;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Losing capture ends any drag, including when capture is taken away rather than released.
        /// It restores the cursor and resets the drag state to None.
        /// </summary>
        private void myBlock_LostMouseCapture(object sender, MouseEventArgs e)
        {
            try
            {
                Cursor = Cursors.Arrow;
                CurrentDragstate = Dragstate.None;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Ends a logo drag by removing the shadow and releasing capture. Capture is also released
        /// in the catch block so the mouse is not left captured after an error.
        /// </summary>
        private void logo_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UIElement myblock = sender as UIElement;
            try
            {
                if (myblock != null)
                {
                    myblock.Effect = null;
                    myblock.ReleaseMouseCapture();
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
                if (myblock != null) myblock.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Starts a logo drag. MouseOffset is the click position minus the logo's top-left on its
        /// canvas. logo_MouseMove subtracts it so the logo stays at the same grab point under the
        /// cursor.
        /// </summary>
        private void logo_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                UIElement myblock = sender as UIElement;
                MouseClick = e.GetPosition(null);
                Vector v1 = VisualTreeHelper.GetOffset(blockSourceBorder);
                Vector v2 = VisualTreeHelper.GetOffset(blockSourceDockPanel);
                MouseClick = e.GetPosition(null);
                MouseOffset.X = MouseClick.X - Canvas.GetLeft(myblock);
                MouseOffset.Y = MouseClick.Y - Canvas.GetTop(myblock);
                // The false argument differs from the palette drag, which passes true for the new
                // copy.
                BlockHelper.SetZIndex(programCanvas, myblock, false);
                if (myblock != null)
                {
                    myblock.CaptureMouse();
                    // The shadow marks the logo as held until logo_MouseUp removes it.
                    myblock.Effect = new DropShadowEffect
                    {
                        Color = Colors.Black,
                        Direction = 320,
                        ShadowDepth = 4,
                        Opacity = 0.5,
                        BlurRadius = 4
                    };
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Moves the logo while it holds capture and the left button is down. Unlike block
        /// dragging, it does not check CurrentDragstate.
        /// </summary>
        private void logo_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed) return;
                UIElement myblock = sender as UIElement;
                if (myblock != null && myblock.IsMouseCaptured)
                {
                    Point position = e.GetPosition(null);
                    double LeftPos = position.X - MouseOffset.X;
                    double TopPos = position.Y - MouseOffset.Y;
                    myblock.SetValue(Canvas.LeftProperty, LeftPos);
                    myblock.SetValue(Canvas.TopProperty, TopPos);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Completes a drag started in myBlock_SourceMouseDown. The block is detached from
        /// blockMainCanvas along with its operator and child blocks. It is re-parented onto
        /// programCanvas if the drop point lies inside it, or kept as the last deleted block
        /// otherwise.
        /// </summary>
        private void myBlock_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UserControl myblock = sender as UserControl;
            try
            {
                if (myblock != null)
                {
                    // Blocks that opt out of dragging leave the event unhandled and do nothing
                    // here.
                    if (BlockHelper.DontDrag(myblock))
                    {
                        e.Handled = false;
                        return;
                    }
                    if (e.ChangedButton != MouseButton.Left) return;
                    // Only a drag in progress is finished. The state becomes MouseUp at once,
                    // before the drop is processed.
                    if (CurrentDragstate == Dragstate.Dragging)
                    {
                        CurrentDragstate = Dragstate.MouseUp;
                        UIElement droppeditem = myblock;
                        if (droppeditem == null)
                        {
                            throw new ApplicationException("Unknown dropped item");
                        }
                        droppeditem.Effect = null;  // Remove halo effect
                        Block block = BlockHelper.GetBlock(droppeditem);
                        // The dropped block is marked as edited whether it lands on the program
                        // canvas or is deleted.
                        block.Edited = true;

                        Point p2 = GetScaledPosition(e);
                        // The program canvas's position is the sum of the offsets of gridRight and
                        // programScrollViewer. The drop test compares p2 against that position and
                        // the canvas's actual size.
                        Vector v1 = VisualTreeHelper.GetOffset(gridRight);
                        Vector v2 = VisualTreeHelper.GetOffset(programScrollViewer);

                        blockMainCanvas.Children.Remove(myblock); // Temporarily remove, for hit testing.

                        // Every helper call starts from depth zero. The value is set again before
                        // each call.
                        int stackProtect = 0;
                        // Attached operator and child blocks are taken off the palette canvas too,
                        // so they move with the dropped block.
                        BlockHelper.RemoveOperatorBlocks(droppeditem, blockMainCanvas, stackProtect);
                        stackProtect = 0;
                        BlockHelper.RemoveChildBlocks(droppeditem, blockMainCanvas, stackProtect);

                        // Is it over the drop target?
                        if (p2.X > (v1.X + v2.X) && p2.X < (v1.X + v2.X + programCanvas.ActualWidth) && p2.Y > (v1.Y + v2.Y) && p2.Y < (v1.Y + v2.Y + programCanvas.ActualHeight))
                        {
                            // Move to new parent.
                            Point p = e.GetPosition(null);
                            // Converts the window position to a canvas position: subtract the grab
                            // offset and the viewer offset, then add the scroll offset. For
                            // example, p=(400,300), grab (20,10), viewer (150,50) and vertical
                            // scroll 100 give (230,340).
                            double x = p.X - MouseOffset.X - v2.X + programScrollViewer.HorizontalOffset;
                            double y = p.Y - MouseOffset.Y - v2.Y + programScrollViewer.VerticalOffset;
                            // Negative positions are clamped to zero, so a block dropped past the
                            // top or left edge lands on the edge.
                            x = x < 0 ? 0 : x;
                            y = y < 0 ? 0 : y;
                            programCanvas.Children.Add(myblock);
                            Canvas.SetLeft(myblock, x);
                            Canvas.SetTop(myblock, y);

                            // The comment offset is updated once the block's new position is set.
                            BlockHelper.SetCommentOffset(myblock);

                            stackProtect = 0;
                            // Attached operator and child blocks are added to the program canvas
                            // and then placed relative to the dropped block's new position.
                            BlockHelper.AddOperatorBlocks(droppeditem, programCanvas, stackProtect);
                            stackProtect = 0;
                            BlockHelper.AddChildBlocks(droppeditem, programCanvas, stackProtect);
                            BlockHelper.RepositionOperatorBlocks(myblock, stackProtect);
                            BlockHelper.RepositionChildBlocks(myblock, y, stackProtect);
                            // The final true marks this as the drop, where the moving handler
                            // passes false.
                            SetDraggedOver(sender as UIElement, x, y, true);
                        }
                        else
                        {
                            // A drop outside the program canvas acts as a delete. The block loses
                            // its comment link and is kept as LastDeleteBlock, and Undelete is
                            // enabled. Only the most recent such block is kept.
                            BlockHelper.ClearCommentParent(myblock);
                            LastDeleteBlock = myblock;
                            MenuUndelete.IsEnabled = true;
                        }

                        // The canvas size is recomputed after either outcome, before capture is
                        // released.
                        SetProgramCanvasSize();
                        myblock.ReleaseMouseCapture();
                        ResizeRequired = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
                // Capture is also released after an error so the mouse is not left captured.
                if (myblock != null) myblock.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Moves the dragged block with the mouse in window coordinates while it holds capture and
        /// the state is Dragging. Its operator and child blocks are moved along with it.
        /// SetDraggedOver gets the program-canvas position, using the same conversion as the drop,
        /// with false to mark the move as not final.
        /// </summary>
        private void myBlock_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (e.LeftButton != MouseButtonState.Pressed) return;
                // Both repositioning calls start from depth zero.
                int stackProtect = 0;
                UIElement myblock = sender as UIElement;
                if (myblock != null && myblock.IsMouseCaptured)
                {
                    if (CurrentDragstate == Dragstate.Dragging) // Only move block when drag and not SourceDrag.
                    {
                        Point position = e.GetPosition(null);
                        double LeftPos = position.X - MouseOffset.X;
                        double TopPos = position.Y - MouseOffset.Y;
                        myblock.SetValue(Canvas.LeftProperty, LeftPos);
                        myblock.SetValue(Canvas.TopProperty, TopPos);
                        BlockHelper.RepositionOperatorBlocks(myblock, stackProtect);
                        BlockHelper.RepositionChildBlocks(myblock, TopPos, stackProtect);
                        Vector v2 = VisualTreeHelper.GetOffset(programScrollViewer);
                        SetDraggedOver(myblock,
                            position.X - MouseOffset.X - v2.X + programScrollViewer.HorizontalOffset,
                            position.Y - MouseOffset.Y - v2.Y + programScrollViewer.VerticalOffset, false);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Remember the block under the cursor.
        /// </summary>
        private void myBlock_SourceMouseEnter(object sender, MouseEventArgs e)
        {
            // OverBlock tracks the palette block under the cursor and is cleared when the mouse
            // leaves.
            try
            {
                OverBlock = sender as UserControl;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// Clears the block remembered on mouse enter.
        /// </summary>
        private void myBlock_SourceMouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                OverBlock = null;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Starts a drag from the palette. The press is ignored unless no drag is in progress, the
        /// sender is a draggable UserControl and the left button is pressed. The handler computes
        /// the block's window position, copies it onto blockMainCanvas under the cursor, and sets
        /// the copy to be captured and shadowed.
        /// </summary>
        private void myBlock_SourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (CurrentDragstate != Dragstate.None) return;
                UserControl myblock = sender as UserControl;
                if (myblock == null)
                {
                    StatusLabelError.Content = "myBlock_SourceMouseDown: Usercontrol is null";
                    CurrentDragstate = Dragstate.None;
                    return;
                }
                if (BlockHelper.DontDrag(myblock))
                {
                    e.Handled = false;
                    CurrentDragstate = Dragstate.None;
                    return;
                }

                if (e.ChangedButton != MouseButton.Left)
                {
                    CurrentDragstate = Dragstate.None;
                    return;
                }

                // The block's name is spoken first when SpeakBlockNames is on.
                if (SpeakBlockNames) SayBlock(sender);
                MouseClick = e.GetPosition(null);
                Vector v1 = VisualTreeHelper.GetOffset(blockSourceBorder);
                Vector v2 = VisualTreeHelper.GetOffset(blockSourceDockPanel);

                // The palette block's window position is the sum of the offsets of the border and
                // dock panel plus its canvas position, minus the palette scroll. For example,
                // offsets (0,60) and (5,10), a canvas position (20,100) and a scroll of 40 give
                // (25,130).
                double x = v1.X + v2.X + Canvas.GetLeft(myblock) - sourceScrollViewer.HorizontalOffset;
                double y = v1.Y + v2.Y + Canvas.GetTop(myblock) - sourceScrollViewer.VerticalOffset;
                // MouseOffset keeps the grab point, so the copy stays under the same spot of the
                // cursor while it moves.
                MouseOffset.X = MouseClick.X - x;
                MouseOffset.Y = MouseClick.Y - y;

                // The copy is placed at the same window position. The palette original stays where
                // it is.
                UIElement newItem = CopyBlock(blockMainCanvas, sender, myblock, x, y);
                if (newItem != null)
                {
                    BlockHelper.SetZIndex(programCanvas, newItem, true);
                    newItem.CaptureMouse();
                    newItem.Effect = new DropShadowEffect
                    {
                        Color = Colors.Black,
                        Direction = 320,
                        ShadowDepth = 4,
                        Opacity = 0.5,
                        BlurRadius = 4
                    };
                }
                // From here on, myBlock_MouseMove moves the captured copy and myBlock_MouseUp
                // drops it.
                CurrentDragstate = Dragstate.Dragging;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        #endregion

        #region Block context menu

        /// <summary>
        /// Copy only remembers the element and enables Paste. Elements without a Block leave the
        /// clipboard unchanged.
        /// </summary>
        private void myBlock_Copy(object sender, RoutedEventArgs e)
        {
            try
            {
                UIElement block = sender as UIElement;
                Block bl = BlockHelper.GetBlock(block);
                if (bl != null)
                {
                    LastCopyBlock = block;
                    MenuPaste.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void myBlock_Duplicate(object sender, RoutedEventArgs e)
        {
            try
            {
                // Duplication starts at depth zero.
                int stackProtect = 0;
                // Duplication starts at depth zero.
                DuplicateBlock(sender, stackProtect, true);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void myBlock_Delete(object sender, RoutedEventArgs e)
        {
            try
            {
                DeleteBlock(sender);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Adds a comment at the block's position, offset to the right by the block's width plus
        /// 20. For example, a block 150 wide gets an offset of (170,0).
        /// </summary>
        private void myBlock_AddComment(object sender, RoutedEventArgs e)
        {
            try
            {
                UIElement elem = sender as UIElement;
                double x = Canvas.GetLeft(elem);
                double y = Canvas.GetTop(elem);
                UIElement addedComment = AddComment(x, y, new Point(elem.RenderSize.Width + 20, 0));
                if (addedComment != null)
                {
                    // Block and comment are linked both ways, so each can find the other.
                    BlockHelper.SetCommentBlock(elem, addedComment);
                    BlockHelper.SetParentBlock(addedComment, elem);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Saves only the clicked block, through Save As, by passing it as the element argument.
        /// </summary>
        private void myBlock_SaveBlock(object sender, RoutedEventArgs e)
        {
            try
            {
                SaveProgram(false, true, false, true, sender as UIElement, MessageList, VariableList, OhListList, DisplayBlockList);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Adds a display block for a sensing or data control. SaturationX, SaturationY and
        /// ColourName pass the control's text value, and other sensing types and data controls pass
        /// the selected item.
        /// </summary>
        private void myBlock_ShowSensor(object sender, RoutedEventArgs e)
        {
            try
            {
                BlockSensingControl bsc = sender as BlockSensingControl;
                if (bsc != null)
                {
                    switch (bsc.Block.BlockType)
                    {
                        case BlockType.SaturationX:
                        case BlockType.SaturationY:
                        case BlockType.ColourName:
                            AddDisplayBlock(bsc.Block, bsc.TextValue);
                            break;
                        default:
                            AddDisplayBlock(bsc.Block, bsc.Selected);
                            break;
                    }
                }
                BlockDataControl bdc = sender as BlockDataControl;
                if (bdc != null) AddDisplayBlock(bdc.Block, bdc.Selected);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Only sensing and data controls have display blocks to remove.
        /// </summary>
        private void myBlock_HideSensor(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is BlockSensingControl || sender is BlockDataControl) RemoveDisplayBlock(sender);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        private void myBlock_AddData(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is BlockDataControl) AddData(sender);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Passes the originating menu item along with the events block.
        /// </summary>
        private void myBlock_AddMessage(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is BlockEventsControl) AddMessage(sender, e.OriginalSource);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// Opens help under the name of the block's type.
        /// </summary>
        private void myBlock_Help(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender is UIElement)
                {
                    Block b = BlockHelper.GetBlock(sender as UIElement);
                    if (b != null) SetHelp(b.BlockType.ToString());
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        #endregion Block context menu

        #endregion Blocks
    }
}
