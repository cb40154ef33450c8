/*
 * Holds the main window's helper routines for translating menu and button text, filling drop-down
 * lists and menus, reporting errors, opening help and tutorials, copying sample files, polling for
 * event messages and checking the licence and version. The Fill methods write into lists and menu
 * items that other code binds to, and FillMenuText can be rerun after a language change because it
 * rewrites the Alt text of the entries that FillDropDownLists created. Every error funnels through
 * HandleError, which appends to the debug tab, shows a trimmed copy on the status bar and logs it.
 * Licence checking runs in stages: CheckLicenceAndUpdates gathers a licence and starts a thread,
 * and DisplayLicenceState later reads the OhVersion result, with CheckVersion and
 * GetLicenceFromLicenceWindow as shared steps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Threading;
using static ZalreVo.Machine;
using AForge.Imaging;
using AForge.Video;
using System.Diagnostics;
using System.Timers;
using AForge.Imaging.Filters;
using NamedPipeWrapper;
using System.Speech.Recognition;
using System.Speech.AudioFormat;
using OhDotComNet;

namespace ZalreVo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Rewrites the visible text of menus, palette buttons, tabs, labels and tooltips in the
        /// current language, then refreshes the Alt text of each translatable list entry, input and
        /// servo motor so that drop-downs follow the same language.
        /// </summary>
        private void FillMenuText()
        {
            try
            {
                // The leading underscore makes the first letter of each header its WPF access key,
                // so Alt+F opens the File menu in English.
                MenuFileMain.Header = "_" + Translator.GetText("File");
                MenuNew.Header = "_" + Translator.GetText("New");
                MenuOpen.Header = "_" + Translator.GetText("Open");
                MenuRecent.Header = "_" + Translator.GetText("Open Recent");
                MenuDownload.Header = "_" + Translator.GetFormat1Text("Open {0} Download", "OhBiverse");
                MenuAdd.Header = "_" + Translator.GetText("Add");
                MenuSave.Header = "_" + Translator.GetText("Save");
                MenuSaveAs.Header = "_" + Translator.GetText("Save As");
                MenuExit.Header = "_" + Translator.GetText("Exit");
                MenuEditMain.Header = "_" + Translator.GetText("Edit");
                MenuPaste.Header = "_" + Translator.GetText("Paste");
                MenuUndelete.Header = "_" + Translator.GetText("Undelete");
                MenuSettingsMain.Header = "_" + Translator.GetText("Settings");
                MenuMotors.Header = "_" + Translator.GetText("Motors") + "...";
                MenuSensor.Header = "_" + Translator.GetText("Sensor") + "...";
                MenuSimulation.Header = "_" + Translator.GetText("Simulation") + "...";
                MenuAdvanced.Header = "_" + Translator.GetText("Advanced") + "...";
                MenuInputs.Header = "_" + Translator.GetText("Inputs") + "...";
                MenuLanguage.Header = "_" + Translator.GetText("Language");
                MenuZoom.Header = "_" + Translator.GetText("Zoom");
                MenuZoomIn.Header = "_" + Translator.GetText("In");
                MenuZoomOut.Header = "_" + Translator.GetText("Out");
                MenuDebug.Header = "_" + Translator.GetText("Debug") + "...";
                MenuTipsMain.Header = "_" + Translator.GetText("Tips");
                MenuHelpMain.Header = "_" + Translator.GetText("Help");
                MenuHelp.Header = "_" + Translator.GetText("Help") + "...";
                MenuLicence.Header = "_" + Translator.GetText("Licence") + "...";
                MenuOhbiverseMain.Header = "_" + MainWindow.Ohbiverse;
                MenuJoin.Header = "_" + Translator.GetText("Join") + "...";
                MenuExplore.Header = "_" + Translator.GetText("Explore") + "...";
                MenuAbout.Header = "_" + Translator.GetText("About") + " " + MainWindow.WhoAmI + "...";

                // Each palette label is cut or padded to exactly 18 characters and given one
                // leading space, so every button text is 19 characters wide.
                BtnMotion.Text = " " + PadTo18(Translator.GetText("Motion"));
                BtnEvents.Text = " " + PadTo18(Translator.GetText("Events"));
                BtnSpeech.Text = " " + PadTo18(Translator.GetText("Speech"));
                BtnControl.Text = " " + PadTo18(Translator.GetText("Control"));
                BtnSound.Text = " " + PadTo18(Translator.GetText("Sound"));
                BtnSensing.Text = " " + PadTo18(Translator.GetText("Sensing"));
                BtnData.Text = " " + PadTo18(Translator.GetText("Data"));
                BtnOperators.Text = " " + PadTo18(Translator.GetText("Operators"));

                tabScripts.Header= Translator.GetText("Scripts");
                tabText.Header= Translator.GetText("Text");
                tabDebug.Header= Translator.GetText("Debug");

                labelCode.Content = Translator.GetText("Here's how your code looks as a text-based programming language");
                labelWordsRecognized.Content = Translator.GetText("Words Recognized");
                labelDebugInformation.Content = Translator.GetText("Debug Information");
                labelCopyDebugInformationtoClipboard.Content = Translator.GetText("Copy Debug Information to Clipboard");

                buttonGo.ToolTip = Translator.GetText("Start program");
                buttonStop.ToolTip = Translator.GetText("Stop program");
                buttonReset.ToolTip = Translator.GetText("Reset")+" Zalrevo";

                // The translation lists hold Translation objects built in FillDropDownLists; only
                // Alt is rewritten here, while Key keeps its untranslated value.
                foreach(Translation t in StopList)
                t.Alt = Translator.GetText(t.Key);

                foreach (Translation t in KeyList)
                    t.Alt = Translator.GetText(t.Key);

                foreach (Translation t in RemoteControlNameList)
                    t.Alt = Translator.GetText(t.Key);

                foreach (Translation t in TimeList)
                    t.Alt = Translator.GetText(t.Key);

                foreach (Translation t in ColourList)
                    t.Alt = Translator.GetText(t.Key);

                foreach (Translation t in LedList)
                    t.Alt = Translator.GetText(t.Key);

                foreach (Translation t in ProsodyList)
                    t.Alt = Translator.GetText(t.Key);

                foreach (Input input in InputList)
                   input.Translation.Alt = Translator.GetText(input.Translation.Key);

                // Machine may not be loaded yet when this runs, in which case servo motor names
                // are simply left untranslated.
                if (Machine != null)
                {
                    foreach (var servoMotor in Machine.ServoMotors)
                        servoMotor.Translation.Alt = Translator.GetText(servoMotor.Translation.Key);
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Builds the fixed choices offered by block drop-downs; it appends without clearing, so
        /// each call adds another copy of every entry.
        /// </summary>
        private void FillDropDownLists()
        {
            try
            {
                StopList.Add(new Translation("all"));
                StopList.Add(new Translation("this script"));

                string key = string.Empty;
                KeyList.Add(new Translation("up arrow"));
                KeyList.Add(new Translation("down arrow"));
                KeyList.Add(new Translation("right arrow"));
                KeyList.Add(new Translation("left arrow"));
                KeyList.Add(new Translation("space"));
                // Adds one entry for each code from 65 to 90, which Convert.ToChar turns into the
                // capital letters A to Z; for example 65 gives "A".
                for (int i = 65; i < 91; i++)
                {
                    key = new string(Convert.ToChar(i), 1);
                    // Letters and digits pass the same character as both arguments, unlike the
                    // named keys above, which pass only a key.
                    KeyList.Add(new Translation(key,key));
                }
                // Codes 48 to 57 give the digit keys "0" to "9".
                for (int i = 48; i < 58; i++)
                {
                    key = new string(Convert.ToChar(i), 1);
                    KeyList.Add(new Translation(key, key));
                }

                RemoteControlNameList.Add(new Translation("HeadTurnLeft"));
                RemoteControlNameList.Add(new Translation("HeadTurnRight"));
                RemoteControlNameList.Add(new Translation("HeadNodUp"));
                RemoteControlNameList.Add(new Translation("HeadNodDown"));
                RemoteControlNameList.Add(new Translation("EyeTurnLeft"));
                RemoteControlNameList.Add(new Translation("EyeTurnRight"));
                RemoteControlNameList.Add(new Translation("EyeTiltUp"));
                RemoteControlNameList.Add(new Translation("EyeTiltDown"));
                RemoteControlNameList.Add(new Translation("MouthOpenUp"));
                RemoteControlNameList.Add(new Translation("MouthOpenDown"));
                RemoteControlNameList.Add(new Translation("LidBlinkUp"));
                RemoteControlNameList.Add(new Translation("LidBlinkDown"));
                RemoteControlNameList.Add(new Translation("Remote1"));
                RemoteControlNameList.Add(new Translation("Remote2"));
                RemoteControlNameList.Add(new Translation("Remote3"));

                TimeList.Add(new Translation("year"));
                TimeList.Add(new Translation("month"));
                TimeList.Add(new Translation("date"));
                TimeList.Add(new Translation("day of week"));
                TimeList.Add(new Translation("hour"));
                TimeList.Add(new Translation("minute"));
                TimeList.Add(new Translation("second"));
                TimeList.Add(new Translation("day name"));
                TimeList.Add(new Translation("month name"));

                CameraList.Add(new Translation("face"));
                CameraList.Add(new Translation("movement"));

                ColourList.Add(new Translation("off"));
                ColourList.Add(new Translation("red"));
                ColourList.Add(new Translation("green"));
                ColourList.Add(new Translation("blue"));
                ColourList.Add(new Translation("yellow"));
                ColourList.Add(new Translation("orange"));
                ColourList.Add(new Translation("purple"));
                ColourList.Add(new Translation("white"));

                LedList.Add(new Translation("red"));
                LedList.Add(new Translation("green"));
                LedList.Add(new Translation("blue"));

                ProsodyList.Add(new Translation("pitch"));
                ProsodyList.Add(new Translation("rate"));
                ProsodyList.Add(new Translation("volume"));

                ListPositions.Add(new Translation("1"));
                ListPositions.Add(new Translation("last"));
                ListPositions.Add(new Translation("all"));
                ListPositions.Add(new Translation("random"));
            }
            catch (Exception ex) { HandleError(ex); }
        } 

        /// <summary>
        /// Rebuilds the Open Recent submenu from Config.Recent, clearing it first so that repeated
        /// calls never duplicate items; an empty list leaves the submenu empty.
        /// </summary>
        private void FillRecentMenu()
        {
            try
            {
                MenuRecent.Items.Clear();
                MenuItem mItem;
                foreach (string path in this.Config.Recent)
                {
                    mItem = new MenuItem();
                    mItem.Header = "_" +  path;
                    MenuRecent.Items.Add(mItem);
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Rebuilds the Language submenu with one item per language that Translator finds under the
        /// data path, clearing old items first.
        /// </summary>
        private void FillLanguageMenu()
        {
            try
            {
                MenuLanguage.Items.Clear();                
                MenuItem mItem;
                foreach (string lang in Translator.GetAllLanguages(UtilsHelper.GetDataPath()))
                {
                    mItem = new MenuItem();
                    mItem.Header = "_" + lang;
                    MenuLanguage.Items.Add(mItem);
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }
     
        /// <summary>
        /// Seeds MessageList with one message, named message1, whose second argument is empty.
        /// </summary>
        private void FillMessages()
        {
            try
            {
                // ProcessMessages skips a message whose Path is empty, so this entry is never
                // triggered by the polling loop.
                MessageList.Add(new Message("message1", string.Empty));
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Places an overlay rectangle over a detected region by using the region's X and Y as the
        /// left and top margin and copying its size.
        /// </summary>
        private void SetFrame(System.Windows.Shapes.Rectangle frameRect, HandyRect  faceRect)
        {
            try
            {
                frameRect.Margin = new Thickness(faceRect.X, faceRect.Y, 0, 0);
                frameRect.Width = faceRect.Width;
                frameRect.Height = faceRect.Height;
                frameRect.StrokeThickness = 2;
            }
            catch(Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Draws a fixed 20 by 20 marker whose left and top margin are set to the given
        /// coordinates.
        /// </summary>
        private void SetEllipse(System.Windows.Shapes.Ellipse frameEllipse, double centreX, double centreY)
        {
            try
            {
                frameEllipse.Margin = new Thickness(centreX, centreY, 0, 0);
                frameEllipse.Width = 20;
                frameEllipse.Height = 20;
                frameEllipse.StrokeThickness = 2;
            }
            catch(Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Moves the triangle marker by its left and top margin, keeping the shape's own points
        /// unchanged.
        /// </summary>
        private void SetPolygon(System.Windows.Shapes.Polygon frameTriangle, double centreX, double centreY)
        {
            try
            {
                frameTriangle.Margin = new Thickness(centreX, centreY, 0, 0);
                frameTriangle.StrokeThickness = 2;
            }
            catch(Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// The three HandleError overloads chain down to the string version, so an exception is
        /// shown as its message, a colon, then its stack trace.
        /// </summary>
        private void HandleError(Exception ex)
        {
            HandleError(ex.Message, ex.StackTrace);
        }
        private void HandleError (string message, string stackTrace)
        {
            HandleError(message + ":" + stackTrace);
        }
        /// <summary>
        /// Reports an error in three places: appended to the debug tab, shown on the status bar and
        /// written to the log under the name mainwindow.
        /// </summary>
        private void HandleError(string message)
        {
            textDebug.Text += "Error is: " + message + "\n";
            // The status bar text is always 80 characters plus an optional ellipsis: a
            // 10-character message is padded with 70 spaces, while a 100-character one shows its
            // first 80 characters followed by "...".
            StatusLabelError.Content = message.PadRight(80, ' ').Substring(0, 80) + (message.Length > 80 ? "..." : string.Empty);
            LogHelper.LogError("mainwindow", message,string.Empty);

        }

        /// <summary>
        /// Same reporting as HandleError, but prefixes the debug line and the log entry with the
        /// module name passed in.
        /// </summary>
        private void StartupError(string module, string message)
        {
            textDebug.Text += module + " error is: " + message + "\n";
            StatusLabelError.Content = message.PadRight(80, ' ').Substring(0, 80) + (message.Length > 80 ? "..." : string.Empty);
            LogHelper.LogError(module, message, string.Empty);
        }

        /// <summary>
        /// Returns true as soon as any displayed block matches b according to Block.Match; an empty
        /// list, or an exception during the scan, gives false.
        /// </summary>
        private bool InDisplayBlockList(Block b)
        {
            try
            {
                foreach (Block item in this.DisplayBlockList)
                {
                    if (b.Match(item))
                    return true;
                }
            }
            catch (Exception ex) { HandleError(ex); }
            return false;
        }

        /// <summary>
        /// Handles a make-variable or make-list request from a data block control, creating the
        /// named item only if no item of that name exists yet.
        /// </summary>
        private void AddData(object sender)
        {
            try {
                BlockDataControl bdc = sender as BlockDataControl;
                if (bdc != null)
                {
                    string name = bdc.Selected;
                    // Block types other than MakeVariable and MakeList fall through the switch and
                    // change nothing.
                    switch (bdc.Block.BlockType)
                    {
                        case BlockType.MakeVariable:
                            if (VariableHelper.GetVariable(VariableList, name) == null)
                            {
                                // A new variable starts with the value "0", and a matching
                                // GenericVariable block is added so that it appears in the Data
                                // palette.
                                VariableList.Add(new Variable(name, "0"));
                                this.BlockList.Add(new Block(BlockSetType.Data, BlockType.GenericVariable, name));
                                // The palette is redrawn only when something was added; a
                                // duplicate name leaves the lists and the display untouched.
                                DisplaySubBlocks(this.Machine.ServoMotors, this.CurrentBlockSetType);
                            }
                            break;
                        case BlockType.MakeList:
                            if (ListHelper.GetList(OhListList, name) == null)
                            {
                                OhListList.Add(new OhList(name));
                                this.BlockList.Add(new Block(BlockSetType.Data, BlockType.GenericList, name));
                                DisplaySubBlocks(this.Machine.ServoMotors, this.CurrentBlockSetType);
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Registers a new broadcast message named by the event control's selected key, sending it
        /// once on creation, and redraws the palette whether or not the key already existed.
        /// </summary>
        private void AddMessage(object sender, object originalSource)
        {
            try
            {
                BlockEventsControl bec = sender as BlockEventsControl;
                if (bec != null)
                {
                    string key = bec.SelectedKey;
                    if (MessageHelper.GetMessage(MessageList, key) == null)
                    {
                        // The originalSource argument is passed as text through ToString, so a
                        // null originalSource throws and ends up in HandleError.
                        Message message = new Message(key, originalSource.ToString());
                        this.MessageList.Add(message);
                        // The new message is broadcast at once through the shared message path,
                        // the remote control ID and the pipe server.
                        message.Broadcast(this.Config.SharedMessagePath, string.Empty, this.Config.RemoteControlID, this.PipeServer, message.Name);
                    }
                    DisplaySubBlocks(this.Machine.ServoMotors, this.CurrentBlockSetType);
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }

        // *************************************************Help text*************************************************
        private Block GetBlock(List<Block> blocks,BlockType blockType, string key)
        {
            try
            {
                // Returns the first block whose type and default text both equal the arguments, or
                // null when none matches or the search throws.
                return blocks.Find(delegate (Block c) { return c.BlockType == blockType && c.BlockDefault == key; });                
            }
            catch { return null; }
        }

        /// <summary>
        /// Opens help for a block name, trying the online page in the current language first and
        /// then falling back to local and English copies; Join and Explore instead open community
        /// pages that need a licence.
        /// </summary>
        private void SetHelp(string block)
        {
            try
            {
                string URL = HelpSite;
                // English maps to an empty language part, so the English help file name is
                // HelpFile formatted with an empty string.
                string lang = this.Config.CurrentLanguage== "English"? string.Empty : this.Config.CurrentLanguage;
                if(block == "Join" || block == "Explore") //we need to log in for these ones
                {
                    // The community link is built only when not in demo mode and the last version
                    // check reached the server without an error message.
                    if(!DemoMode && this.OhVersion != null && !this.OhVersion.NoInternet && string.IsNullOrEmpty(this.OhVersion.ErrorMessage))
                    {
                        // The stored email is unprotected and then re-encoded for use as the id
                        // query value.
                        string id = StringHandler.EmailURLProtect(StringHandler.Unprotect(this.Config.Email));
                        URL = HelpSite + block + "?id=" + id + "&lang=" + lang;
                    }
                    else
                    {
                        HandleError("This software is not licenced");
                        return;
                    }
                }
                else
                    URL = HelpSite + HelpFolder + string.Format(HelpFile, lang) + "#" + block;
                // Join and Explore have no local copy, so when they are unavailable online the
                // only outcome is an error message.
                if (UseHelper.URLAvailable(URL))
                        Process.Start(URL);
                else if(block=="Join" || block == "Explore")
                    HandleError("Online community "+ block +" is not available."); //doesn't have a local
                else
                { 
                    // Local help files are looked for in a help subfolder next to the running
                    // assembly.
                    string folder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    string path = folder +"\\help\\" + string.Format(HelpFile,  lang);
                    if (File.Exists(path))
                    { 
                        HandleError("Using local help for " + URL);
                        Process.Start("file:///" + path +"#"+block);
                    }
                    else
                    {
                        // An empty lang means the missing file was already the English one, so
                        // there is nothing further to fall back to.
                        if (string.IsNullOrEmpty(lang))
                            HandleError("Missing local help for " + path);
                        else
                        {
                            // For other languages the fallback order is online English help, then
                            // local English help, then an error.
                            string englishURL = HelpSite + HelpFolder + string.Format(HelpFile, string.Empty) + "#" + block;
                            if (UseHelper.URLAvailable(englishURL))
                            {
                                HandleError("Using English help for " + URL);
                                Process.Start(englishURL);
                            }
                            else
                            {
                                path = folder + "\\help\\" + string.Format(HelpFile, string.Empty);
                                if (File.Exists(path))
                                {
                                    HandleError("Using local English help for " + URL);
                                    Process.Start("file:///" + path + "#" + block);
                                }
                                else
                                    HandleError("Missing local English help for " + path);
                            }
                        }
                    }
                }
            }
            catch(Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Copies the three bundled sample programs into the user's data folder, leaving any that
        /// are already there.
        /// </summary>
        private void CopySamplePrograms()
        {
            CopyToData("ResetAll.xml");
            CopyToData("Welcome.xml");
            CopyToData("AllBlocksCommented.xml");
        }
       
        /// <summary>
        /// Copies a named file, or a wildcard pattern, from the application folder into the sound
        /// folder.
        /// </summary>
        private void CopyToSounds(string name)
        {
            DoCopy(UtilsHelper.GetSoundPath(), UtilsHelper.GetApplicationPath(), name);
        }

        private void CopyToData(string name)
        {
            DoCopy(UtilsHelper.GetDataPath(), UtilsHelper.GetApplicationPath(), name);
        }

        /// <summary>
        /// Copies from sourcePath into targetPath, creating the target folder if needed; existing
        /// files are never overwritten, so user changes survive a later copy.
        /// </summary>
        private void DoCopy(string targetPath, string sourcePath, string name)
        {
            try
            {
                string targetFile = Path.Combine(targetPath, name);
                string sourceFile = Path.Combine(sourcePath, name);
                if (!Directory.Exists(targetPath))
                    Directory.CreateDirectory(targetPath);
                // A name containing * is treated as a search pattern, and each matching file
                // missing from the target is copied; for example "*.wav" would copy every wav file
                // not already present.
                if (name.Contains("*"))
                {
                    DirectoryInfo folder = new DirectoryInfo(sourcePath);
                    DirectoryInfo target = new DirectoryInfo(targetPath);
                    FileInfo[] files = folder.GetFiles(name);
                    foreach (FileInfo fileInfo in files)
                    {
                        string tempPath = Path.Combine(target.FullName, fileInfo.Name);
                        if (!File.Exists(tempPath))
                            fileInfo.CopyTo(tempPath, false);
                    }
                }
                else
                {
                    // A single file is skipped quietly when the target already exists or the
                    // source is missing.
                    if (File.Exists(targetFile)) return;
                    if (!File.Exists(sourceFile)) return;
                    File.Copy(sourceFile, targetFile, false);
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Polls every message in MessageList once per call, marking a message Active when its
        /// trigger has arrived and then starting its program; both pipe triggers and shared-file
        /// triggers are handled.
        /// </summary>
        private void ProcessMessages()
        {
            try
            {
                foreach (Message message in this.MessageList)
                {
                    // Only idle messages look for a new trigger, so a message whose program is
                    // still running cannot be triggered again.
                    if (message.State == Message.MessageState.None)
                    { //idle and ready to receive event trigger
                        if (!string.IsNullOrEmpty(message.Path))
                        {
                            // A path of "|" means the trigger arrives over the named pipe: the
                            // first queued PipeStack entry with the same name is consumed and
                            // supplies the parameter and id.
                            if (message.Path == "|") //examine stack
                            {
                                HandyMessage item = PipeStack.Find(delegate (HandyMessage m) { return m.Name == message.Name; });
                                if (item != null)
                                {
                                    message.State= Message.MessageState.Active;
                                    message.Parameter = item.Parameter;
                                    message.Id = item.Id;
                                    // Removing the entry ensures each pipe trigger starts the
                                    // program once.
                                    PipeStack.Remove(item);
                                }
                            }
                            else if (File.Exists(message.FilePath(this.Config.SharedMessagePath)))
                            {
                                int time = DateTime.Now.Second;
                                bool ok = false;
                                string text = string.Empty;
                                // Retries the read while the file may be locked by its writer,
                                // giving up when the current second differs from the start second
                                // by 2 or more; if every attempt fails, text stays empty.
                                while(!ok && Math.Abs(DateTime.Now.Second-time) < 2)
                                {
                                    try
                                    {
                                        text = File.ReadAllText(message.FilePath(this.Config.SharedMessagePath)); //2022-09-27 11:56:06,5678,foobar
                                        ok = true;
                                    }
                                    catch
                                    {
                                    }
                                }
                                // The file text is comma separated: a timestamp, then an optional
                                // parameter, then an optional id.
                                string[] parts = text.Split(',');
                                // When the first part is not a valid date, the file's last write
                                // time is used as the trigger time.
                                if(parts.Count() < 1 || !DateTime.TryParse(parts[0],out DateTime modified))
                                    modified = File.GetLastWriteTime(message.FilePath(this.Config.SharedMessagePath));
                                // On the first sighting the current timestamp is only recorded, so
                                // a file left over from earlier does not fire at startup.
                                if (message.LastTriggerTime == DateTime.MinValue)
                                    message.LastTriggerTime = modified;
                                if (parts.Count()> 1)
                                    message.Parameter = parts[1];
                                if (parts.Count()>2)
                                    message.Id = parts[2];
                                // A timestamp different from the last one recorded means the file
                                // was written again, which activates the message.
                                if (modified != message.LastTriggerTime)
                                {
                                    message.LastTriggerTime = modified;
                                    message.State = Message.MessageState.Active;
                                }
                            }
                        }
                    }
                    // Active becomes Running before the program starts, so the next pass does not
                    // start it again. The thread that runs the program resets it to None when it ends.
                    if (message.State == Message.MessageState.Active)
                    { //do the secondary program
                        message.State= Message.MessageState.Running;
                        this.RunMessageProgram(message);
                    }
                };                
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Builds the text-language view of the script by converting each starter block on the
        /// canvas, and the blocks TextHelper reaches from it, into text.
        /// </summary>
        private string GetTextDescription(UIElementCollection children, List<Message> messageList)
        {
            string textCode = string.Empty;
            try
            {
                foreach (UIElement child in children)
                {
                    if (BlockHelper.IsStarterBlock(child))
                    {
                        textCode += TextHelper.GetTextCode(child, messageList,0);
                        // Each starter block's text is closed with a brace and a blank line;
                        // children that are not starter blocks add nothing here.
                        textCode += "}\n\n";
                    }
                }
            }
            catch (Exception ex) { HandleError(ex); }
            return textCode;
        }

        /// <summary>
        /// Returns source cut or space-padded to exactly 18 characters; for example "Motion" gains
        /// 12 spaces.
        /// </summary>
        private string PadTo18(string source)
        {
            string dest = source;
            try
            {
                if (source.Length > 18)
                    dest = source.Substring(0, 18);
                while (dest.Length < 18)
                    dest += " ";
            }
            catch (Exception ex) { HandleError(ex); }
            return dest;
        }

        /// <summary>
        /// Shows on the status bar whether the machine is connected; any other ConnStatus value
        /// leaves the label as it was.
        /// </summary>
        private void ShowConnectionStatus()
        {
            try
            {
                switch (this.ConnStatus)
                {
                    case ConnectedStatus.Connected:
                        StatusLabelServo.Content = WhoAmI + " " + Translator.GetText("is okay");
                        break;
                    case ConnectedStatus.NotConnected:
                        StatusLabelServo.Content = WhoAmI+ " " + Translator.GetText("is not connected");
                        break;
                }
            }
            catch (Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Starts the licence check: marks it as in progress, requires the configuration to contain
        /// a servo motor with key HEADNOD, finds or asks for a licence, then starts a thread with
        /// that licence and returns without waiting for it.
        /// </summary>
        private void CheckLicenceAndUpdates()
        {
            LicenceState = LicenceCheckedstate.Checking;
            try
            {
                // Without this servo motor the configuration is treated as faulty and the software
                // is reported as running in demo mode.
                ServoMotor testSM = Machine.ServoMotors.Find(s => s.Translation.Key.ToUpper() == "HEADNOD");
                if(testSM == null)
                {
                    ReportLicenceProblem(string.Format("Your {0} software will run in demo mode due to configuration errors", WhoAmI), true, true, true);
                    return;
                }
                Licence lic = GetSiteLicence();
                // If the site licence file and the stored settings hold no usable licence, the
                // user is asked for one; cancelling stops the check here.
                if(UseHelper.HasAnyLicence(lic,Config) == false)
                {
                    lic = GetLicenceFromLicenceWindow(lic,string.Empty);
                    if (lic == null)
                        return;
                }
                // DPI awareness is only requested when the OS major version is 6 or higher.
                if (Environment.OSVersion.Version.Major >= 6) SetProcessDPIAware();
                Thread checkerThread = new Thread(new au { dq = this, lic = lic }.dt);
                checkerThread.Start();                
             }
            catch(Exception ex) { HandleError(ex); }
        }

        /// <summary>
        /// Acts on the OhVersion result of the licence check: it reports a missing result, a
        /// missing connection or an error, may ask the user for a licence, and finally shows an
        /// update notice and the total start time.
        /// </summary>
        private void DisplayLicenceState()
        {
            System.Version version = System.Reflection.Assembly.GetEntryAssembly().GetName().Version;
            
            if (OhVersion == null) //there was a problem
            {
                ReportLicenceProblem("Error P1414", false, true, true);
                return;
            }
            else if(OhVersion.NoInternet)
            {
                // Without internet access, having any licence is enough; only when none exists is
                // the problem reported and the Licence menu enabled.
                if (!UseHelper.HasAnyLicence(OhVersion.Lic,Config))
                { 
                    ReportLicenceProblem("This software needs to be connected to the internet for licencing",false, false, false);
                    this.MenuLicence.IsEnabled = true;
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(OhVersion.ErrorMessage))
                {
                    // Error messages starting with X, in either case, are reported with a fixed
                    // code and do not offer the licence window.
                    if(OhVersion.ErrorMessage.ToUpper().StartsWith("X"))
                    {
                        ReportLicenceProblem("Error X3752", false, true, true);
                        return;
                    }
                    Licence lic = GetLicenceFromLicenceWindow(OhVersion.Lic,OhVersion.ErrorMessage);
                    if (lic == null)
                        return;
                    // we were not licenced, but the user entered a valid licence just now
                    OhVersion = new OhVersion(OhVersion.Lic,UseHelper.GetVersionAndLogUse(lic, StringHandler.Unprotect(Config.Email),version).TrimStart(new char[] { }).TrimEnd(new char[] { }));
                    if (!CheckVersion(OhVersion))
                        return;
                }
                if (version.Major != OhVersion.Major || version.MajorRevision != OhVersion.MajorRevision || version.Minor != OhVersion.Minor || version.Revision < OhVersion.Revision)
                    this.StatusLabelDebug.Content = Translator.GetFormat1Text("There's an updated version of this software available on the {0} website", MainWindow.WhoAmI);
                textDebug.Text += "Total start time: " + Stopwatch.ElapsedMilliseconds.ToString("#,##0") + "ms\n";
            }
        }

        /// <summary>
        /// Returns true only when a result exists, the server was reached and no error message came
        /// back; each failure is reported, and the cases other than a null result also enable the
        /// Licence menu.
        /// </summary>
        private bool CheckVersion (OhVersion ohVersion)
        {
            if (ohVersion == null) //there was a problem
            {
                ReportLicenceProblem("Error N1414", false, true, true);
                return false;
            }
            else if (ohVersion.NoInternet)
            {
                ReportLicenceProblem("Licence registration failure", false, false, true);
                this.MenuLicence.IsEnabled = true;
                return false;
            }
            else
            {
                if (!string.IsNullOrEmpty(ohVersion.ErrorMessage))
                {
                    if (ohVersion.ErrorMessage.ToUpper().StartsWith("X"))
                    {
                        ReportLicenceProblem("Error X3852", false, true,true);
                        return false;
                    }
                    // there was a problem while getting the build/licence state
                    ReportLicenceProblem(ohVersion.ErrorMessage, false, false, true);
                    this.MenuLicence.IsEnabled = true;
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Shows the licence dialog prefilled from lic, or from the stored organisation name when
        /// lic is null, and returns the entered licence on OK; cancelling or an exception reports
        /// the software as unlicensed and returns null.
        /// </summary>
        private Licence GetLicenceFromLicenceWindow(Licence lic,string message)
        {
            try
            {
                LicenceWindow w = new LicenceWindow();
                w.Message = message;
                w.EmailAddress = StringHandler.Unprotect(Config.Email);
                if(lic != null)
                {
                    w.OrgName = lic.OrgName;
                    w.LicenceNumber= lic.LicenceNumber;
                }
                else
                {
                    w.OrgName = StringHandler.Unprotect(Config.OrgName);
                    w.LicenceNumber= string.Empty;
                }
                bool? retval = w.ShowDialog();
                if (retval.HasValue && retval.Value)
                {
                    // With no licence number the licence is tied to the organisation and the
                    // current domain; a licence number clears both stored values.
                    if(string.IsNullOrEmpty(w.LicenceNumber))
                    {
                        Config.Domain = UseHelper.GetDomain();
                        Config.OrgName = StringHandler.Protect(w.OrgName);
                    }
                    else
                    {
                        Config.Domain = string.Empty;
                        Config.OrgName = string.Empty;
                    }
                    Config.Email = StringHandler.Protect(w.EmailAddress);
                    // The entered details are saved before the new licence is returned, and demo
                    // mode is turned off.
                    Config.Save();
                    DemoMode = false;
                    return new Licence(w.OrgName,w.LicenceNumber);
                }
            }
            catch(Exception ex) { HandleError(ex); }
            ReportLicenceProblem("This software is not licenced", false, false, false);
            this.MenuLicence.IsEnabled = true;
            return null;
        }

        /// <summary>
        /// Reads a site licence from zalrevo.olc in the application or data folder and returns null
        /// when no such file is found.
        /// </summary>
        private Licence GetSiteLicence()
        {
            Licence lic = new Licence();
            try
            {
                string licencePath = UtilsHelper.GetAppOrDataPath("zalrevo.olc");
                if (string.IsNullOrEmpty(licencePath))
                    return null;
                using (StreamReader sr = File.OpenText(licencePath))
                {
                    string line;
                    line = sr.ReadLine();
                    // Each line ends in a three-character key, and the text before it is passed
                    // with that key to LicenceUnprotect; a line under three characters throws.
                    string key = line.Substring(line.Length - 3);
                    string org = line.Substring(0, line.Length - 3);
                    lic.OrgName = StringHandler.LicenceUnprotect(org, key);
                    // The licence number line is optional: if it is missing or cannot be read, the
                    // licence keeps only the organisation name.
                    try
                    {
                        line = sr.ReadLine();
                        key = line.Substring(line.Length - 3);
                        org = line.Substring(0, line.Length - 3);
                        lic.LicenceNumber= StringHandler.LicenceUnprotect(org, key);
                    }
                    catch { }
                    sr.Close();
                }
            }
            catch (Exception ex) { HandleError(ex); }
            // An error on the first line is reported, but the partly filled licence is still
            // returned rather than null.
            return lic;
        }
        /// <summary>
        /// Opens a tip page in the side pane, optionally loading and running a program; tag is
        /// either a TipDefinition or a URL string, and an empty URL hides the pane.
        /// </summary>
        private void DoTutorial(object tag)
        {
            try
            {
                // Tips are ignored while a tutorial program is being opened, so a second request
                // cannot reopen the program.
                if (DoingTutorial)
                    return;
                string url = string.Empty;
                string program = string.Empty;
                bool autoStart = false;
                TipDefinition td = tag as TipDefinition;
                if (td != null)
                {
                    url = td.Url;
                    program = td.Program;
                    autoStart = td.AutoStart;
                }
                else
                {
                    string t = tag as string;
                    if (t != null)
                        url = t;
                }
                try
                {
                    if (!string.IsNullOrEmpty(url))
                    {
                        // The pane is sized only when it first becomes visible, using the saved
                        // width or 540 pixels when none is saved or the saved one fails.
                        if (splitterTips.Visibility != Visibility.Visible)
                        {
                            if (this.Config.TipsWidth != 0)
                            {
                                try /* this may fail on persisted values on different monitors */
                                {
                                    gridRight.ColumnDefinitions[2].Width = new GridLength(this.Config.TipsWidth);
                                }
                                catch
                                {
                                    gridRight.ColumnDefinitions[2].Width = new GridLength(540);
                                }
                            }
                            else
                                gridRight.ColumnDefinitions[2].Width = new GridLength(540);
                            gridRight.ColumnDefinitions[2].MinWidth = 400;
                            // The pane may not grow beyond the right grid's current width less 20
                            // pixels.
                            gridRight.ColumnDefinitions[2].MaxWidth = gridRight.ActualWidth - 20;
                            splitterTips.Visibility = Visibility.Visible;
                        }
                        // When the URL cannot be reached online, a file with the same name next to
                        // the running assembly is shown instead.
                        if (UseHelper.URLAvailable(url))
                            this.browserTips.Navigate(url);
                        else
                        {
                            string folder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                            string file = Path.GetFileName(url);
                            string path = Path.Combine(folder, file);
                            if (File.Exists(path))
                                this.browserTips.Navigate("file:///" + path);
                            else
                                HandleError("Missing: " + file);
                        }
                        if (!string.IsNullOrEmpty(program))
                        {
                            // DoingTutorial is set only while the program is being opened and
                            // started, then cleared.
                            this.DoingTutorial = true;
                            string programPath = Path.Combine(UtilsHelper.GetDataPath(), program);
                            if (File.Exists(programPath))
                            {
                                // The program is taken from the data folder by name; if it is
                                // missing, the tip page still shows but no program loads.
                                OpenProgram(Config, programPath, true, false, false);
                                if (autoStart)
                                    RunFlagProgram();
                            }
                            this.DoingTutorial = false;
                        }
                    }
                    else
                    {
                        // Hiding the pane needs its MinWidth set to zero first, or the 400-pixel
                        // minimum would keep the column visible.
                        gridRight.ColumnDefinitions[2].MinWidth = 0;
                        gridRight.ColumnDefinitions[2].Width = new GridLength(0);
                        splitterTips.Visibility = Visibility.Collapsed;
                    }
                    // LogoMoved is set whether the pane was shown or hidden.
                    LogoMoved = true;
                }
                catch (Exception ex1) { HandleError(ex1); }
            }
            catch (Exception ex2) { HandleError(ex2); }
        }
    }
}
