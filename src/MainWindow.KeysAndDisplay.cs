/*
 * Handles drag start, keyboard shortcuts and the status bar and display-value boxes for the main
 * window. A left click on a block moves it, and the blocks attached to it, from programCanvas to
 * blockMainCanvas. CurrentDragstate goes from None to MouseDown to Dragging, and falls back to
 * None when the drag is refused. With Ctrl held, key presses run file commands or move the 3D
 * camera, with every axis clamped; other keys run a key program and set SensorReadings.LastKey
 * until key-up. Display blocks are kept in DisplayBlockList and shown as TextBoxes on
 * programCanvas, 25 pixels apart, which ShowDisplayValues refreshes unless SuspendVariableDisplay
 * is set. Pipe callbacks do not touch controls: they queue messages in PipeStack or store error
 * text in fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using OhDotComNet;
using NamedPipeWrapper;

namespace ZalreVo
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Starts a drag. It returns at once unless the state is None, so a second mouse-down
        /// during a drag is ignored. MouseOffset holds the click point relative to the block's
        /// top-left corner, so the block keeps its place under the pointer when it is placed with x
        /// = MouseClick.X - MouseOffset.X.
        /// </summary>
        private void myBlock_TargetMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // get current position of block in the canvas

                if (CurrentDragstate != Dragstate.None) return;
                // The state is set before the checks so that re-entrant events are rejected. Each
                // rejection path below puts it back to None.
                CurrentDragstate = Dragstate.MouseDown;
                UserControl block = sender as UserControl;
                if (block == null) {
                    StatusLabelError.Content = "myBlock_TargetMouseDown: Usercontrol is null";
                    CurrentDragstate = Dragstate.None;
                    return;
                }
                // Blocks that DontDrag reports leave e.Handled false, so the click keeps routing
                // to other handlers.
                if (BlockHelper.DontDrag(block)) {
                    e.Handled = false;
                    CurrentDragstate = Dragstate.None;
                    return;
                }
                // Only the left button starts a drag. Other buttons reset the state and leave the
                // event alone.
                if (e.ChangedButton != MouseButton.Left)
                {
                    CurrentDragstate = Dragstate.None;
                    return;
                }
                if (SpeakBlockNames) SayBlock(sender);
                // Example: the viewer offset is (10,50), the click is at (300,200), the block is
                // at Left 100 and Top 80, and the view is scrolled 40 across and 0 down. Then
                // MouseOffset is (300-100-10+40, 200-80-50+0) = (230,70), and the new Left is
                // 300-230 = 70, which is the old Left plus the viewer offset minus the scroll.
                Vector vector = VisualTreeHelper.GetOffset(programScrollViewer);
                // A null argument gives the position relative to the window's root, the same frame
                // later used for CommentClick.
                MouseClick = e.GetPosition(null);
                MouseOffset.X = MouseClick.X - Canvas.GetLeft(block) - vector.X + programScrollViewer.HorizontalOffset;
                MouseOffset.Y = MouseClick.Y - Canvas.GetTop(block) - vector.Y + programScrollViewer.VerticalOffset;
                // Capturing the mouse keeps move and release events going to the block even when
                // the pointer slips off it.
                block.CaptureMouse();
                UIElement element = block;

                // remove the block from the program canvas
                
                programCanvas.Children.Remove(element);
                // The helpers take the depth count by value, so it is reset to zero before each call.
                int stackProtect = 0;
                // The operator and child helpers are first called against programCanvas. Further
                // down the matching Add calls use blockMainCanvas, after the parent's new position
                // is set.
                BlockHelper.RemoveOperatorBlocks(element, programCanvas, stackProtect);
                stackProtect = 0;
                BlockHelper.RemoveChildBlocks(element, programCanvas, stackProtect);

                // add block it to the dragging canvas

                double x = MouseClick.X - MouseOffset.X;
                double y = MouseClick.Y - MouseOffset.Y;
                // Left and Top are set before the block is added to blockMainCanvas, so it never
                // appears at a stale spot.
                element.SetValue(Canvas.LeftProperty, x);
                element.SetValue(Canvas.TopProperty, y);
                blockMainCanvas.Children.Add(element);
                stackProtect = 0;
                BlockHelper.AddOperatorBlocks(element, blockMainCanvas, stackProtect);
                // stackProtect is still zero here because the helpers take it by value.
                BlockHelper.RepositionOperatorBlocks(element, stackProtect);
                stackProtect = 0;
                BlockHelper.AddChildBlocks(element, blockMainCanvas, stackProtect);
                // The child blocks are repositioned from y, the parent's new top.
                BlockHelper.RepositionChildBlocks(element, y, stackProtect);

                // remove block from parent

                if (BlockHelper.RemoveFromParent(element, true)) ResizeRequired = true;

                // move the block to top of z-order and add drop shadow, also set to dragstart

                BlockHelper.SetZIndex(programCanvas, element, true);
                if (element != null)
                {
                    // The dragged-start mark and a soft black shadow, offset 4 at 320 degrees,
                    // show which block is being carried.
                    BlockHelper.SetDraggedStart(element);
                    element.Effect = new DropShadowEffect() { Color = Colors.Black, Direction = 320, ShadowDepth = 4, Opacity = 0.5, BlurRadius = 4 };
                }
                // Dragging is reached only after the block and its attached blocks are on
                // blockMainCanvas and marked.
                CurrentDragstate = Dragstate.Dragging;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// Reads the block set from the name of a TextBlock inside the button's StackPanel.
        /// Name.Substring(3) drops the first three characters, so a name such as "abcSensing"
        /// parses to BlockSetType.Sensing. A name shorter than three characters throws and ends in
        /// HandleError.
        /// </summary>
        private void buttonBlockSet_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // get block set type from button stack panel text block
                // if cannot then probably not set, so disable all blocks

                Button button = sender as Button;
                if (button != null)
                {
                    StackPanel stackPanel = button.Content as StackPanel;
                    if (stackPanel != null)
                    {
                        foreach (object control in stackPanel.Children)
                        {
                            TextBlock textBlock = control as TextBlock;
                            if (textBlock != null)
                            {
                                BlockSetType blockSetType;
                                // The first TextBlock whose name parses wins, and the return skips
                                // the None fallback below.
                                if (Enum.TryParse(textBlock.Name.Substring(3), out blockSetType))
                                {
                                    DisplaySubBlocks(Machine.ServoMotors, blockSetType);
                                    CurrentBlockSetType = blockSetType;
                                    return;
                                }
                            }
                        }
                    }
                }
                // Reached when there is no StackPanel or no parsable name. Sub-blocks are shown
                // for None, and CurrentBlockSetType is left unchanged.
                DisplaySubBlocks(Machine.ServoMotors, BlockSetType.None);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// Any key release clears LastKey, whichever key was pressed, so a key program sees a key
        /// only while it is held.
        /// </summary>
        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                SensorReadings.LastKey = Key.None;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// PreviewKeyDown tunnels, so the window sees keys before the focused control does.
        /// </summary>
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                e.Handled = false;

                // see if text box has focus
                // key presses are processed in text boxes, not passed up

                IInputElement element = FocusManager.GetFocusedElement(this);
                // The exact type comparison matches plain TextBox only, not subclasses. Returning
                // with Handled false lets the box receive the key.
                if (element != null && element.GetType() == typeof(TextBox)) return;

                // camera controls on the main form

                if (Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl))
                {
                    // action marks presses that should refresh the debug label.
                    bool action = false;
                    // The camera values are copied into locals so each case can adjust them, and
                    // they are clamped and written back after the switch.
                    double cdx = myPerspectiveCamera.LookDirection.X,
                            cdy = myPerspectiveCamera.LookDirection.Y,
                            cdz = myPerspectiveCamera.LookDirection.Z;
                    double px = myPerspectiveCamera.Position.X,
                            py = myPerspectiveCamera.Position.Y,
                            pz = myPerspectiveCamera.Position.Z;

                    // After the switch the camera is written back even for non-camera keys such as
                    // Ctrl+S, which pulls an out-of-range camera back into range.
                    switch (e.Key)
                    {
                        // open program
                        case Key.W: OpenProgram(Config, string.Empty, true, false, true);break;
                        // open program
                        case Key.O: OpenProgram(Config, string.Empty, true, false, false); break;
                        // save program (same as clicking save button)
                        case Key.S: SaveProgram(false, false, false, true, null, MessageList, VariableList, OhListList, DisplayBlockList); break;
                        // save program as... (same as clicking change names button)
                        case Key.A: SaveProgram(false, true, false, true, null, MessageList, VariableList, OhListList, DisplayBlockList); break;
                        // load program as... (same as clicking change names and load button)
                        case Key.D: OpenProgram(Config, string.Empty, true, true, false); break;
                        // paste block
                        case Key.V: Paste(); break;
                        // restore deleted block
                        case Key.Z: Undelete(); break;
                        // look left
                        case Key.Left: cdx += 0.1; action = true; break;
                        // look right
                        case Key.Right: cdx -= 0.1; action = true; break;
                        // look up
                        case Key.Up: cdy -= 0.1; action = true; break;
                        // look down
                        case Key.Down: cdy += 0.1; action = true; break;
                        // look forward
                        case Key.PageUp: cdz += 0.1; action = true; break;
                        // look back
                        case Key.PageDown: cdz -= 0.1; action = true; break;
                        // zoom in
                        case Key.OemPlus: SetZoom(0.1); break;
                        // zoom out
                        case Key.OemMinus: SetZoom(-0.1); break;
                        // move camera along x
                        case Key.F1: px += 10; action = true; break;
                        // Each position key moves the camera 10 units along one axis, up to the
                        // ±1000 limit applied below.
                        case Key.F2: px -= 10; action = true; break;
                        // move camera along y
                        case Key.F3: py += 10; action = true; break;
                        case Key.F4: py -= 10; action = true; break;
                        // move camera along z
                        case Key.F5: pz += 10; action = true; break;
                        case Key.F6: pz -= 10; action = true; break;
                        // widen field of view
                        case Key.F7: myPerspectiveCamera.FieldOfView += 5; action = true; break;
                        // narrow field of view
                        case Key.F8: myPerspectiveCamera.FieldOfView -= 5; action = true; break;
                        // hide or show the camera and block panels
                        case Key.F9:
                            // F9 toggles between a wide program area and the normal layout with
                            // the camera, stop/go and block tab panels.
                            if (borderCamera.Visibility == Visibility.Visible)
                            {
                                // hide the camera
                                borderCamera.Visibility = Visibility.Hidden;
                                borderStopGo.Visibility = Visibility.Hidden;
                                // effectively removes these lines formally set to 50 and 272
                                borderCamera.Height = 0;
                                borderStopGo.Height = 0;
                                tabBlock.Visibility = Visibility.Hidden;
                                // Hidden panels give dockLeft the full width of dockMain.
                                // Restoring sets it back to 422.
                                dockLeft.Width = dockMain.ActualWidth;
                            }
                            else
                            {
                                // Heights are restored before visibility so the panels reappear at
                                // full size.
                                borderCamera.Height = 272;
                                borderStopGo.Height = 50;
                                borderCamera.Visibility = Visibility.Visible;
                                borderStopGo.Visibility = Visibility.Visible;
                                tabBlock.Visibility = Visibility.Visible;
                                dockLeft.Width = 422;
                            }
                            action = true;
                            break;
                        // auto align camera
                        case Key.F11:
                            // Config.ResetCamera runs first so that the Look, Camera and
                            // FieldOfView values read next are the reset ones.
                            Config.ResetCamera();
                            cdx = Config.LookX;
                            cdy = Config.LookY;
                            cdz = Config.LookZ;
                            px = Config.CameraX;
                            py = Config.CameraY;
                            pz = Config.CameraZ;
                            myPerspectiveCamera.FieldOfView = Config.CameraFieldOfView;
                            action = true;
                            break;
                        // save camera position
                        case Key.F12:
                            // Position and field of view are cast to int, which truncates toward
                            // zero (123.9 becomes 123, -5.7 becomes -5). Look direction keeps its
                            // full double value. action is set even when the answer is No.
                            if (MessageBox.Show(Translator.GetText("Save Camera Position"), "Camera", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                Config.CameraX = (int)myPerspectiveCamera.Position.X;
                                Config.CameraY = (int)myPerspectiveCamera.Position.Y;
                                Config.CameraZ = (int)myPerspectiveCamera.Position.Z;
                                Config.CameraFieldOfView = (int)myPerspectiveCamera.FieldOfView;
                                Config.LookX = myPerspectiveCamera.LookDirection.X;
                                Config.LookY = myPerspectiveCamera.LookDirection.Y;
                                Config.LookZ = myPerspectiveCamera.LookDirection.Z;
                            }
                            action = true;
                            break;
                    }

                    // apply camera controls

                    cdx = cdx < -1 ? -1 : cdx > 1 ? 1 : cdx;
                    // Look components are clamped to [-1,1]. For example, 0.95 plus 0.1 gives
                    // 1.05, which is stored as 1.
                    cdy = cdy < -1 ? -1 : cdy > 1 ? 1 : cdy;
                    cdz = cdz < -1 ? -1 : cdz > 1 ? 1 : cdz;
                    myPerspectiveCamera.LookDirection = new Vector3D(cdx, cdy, cdz);
                    // Position is clamped to ±1000 on each axis. Field of view is not clamped.
                    px = px < -1000 ? -1000 : px > 1000 ? 1000 : px;
                    py = py < -1000 ? -1000 : py > 1000 ? 1000 : py;
                    pz = pz < -1000 ? -1000 : pz > 1000 ? 1000 : pz;
                    myPerspectiveCamera.Position = new Point3D(px, py, pz);
                    if (action)
                    {
                        // When F9 has just shown the panels again, the debug label is cleared.
                        // Every other action, including F9 hiding them, shows the camera values
                        // with two decimals.
                        if (e.Key == Key.F9 && borderCamera.Visibility == Visibility.Visible)
                        {
                            StatusLabelDebug.Content = string.Empty;
                            StatusLabelDebug.BorderThickness = new Thickness(0, 0, 0, 0);
                        }
                        else
                        {
                            StatusLabelDebug.Content = "LookDirection: " + cdx.ToString("0.00") + "," + cdy.ToString("0.00") + "," + cdz.ToString("0.00") + " CameraPosition: " + px.ToString("0.00") + "," + py.ToString("0.00") + "," + pz.ToString("0.00") +" FieldOfView: "+ myPerspectiveCamera.FieldOfView.ToString("0.00");
                            StatusLabelDebug.BorderThickness = new Thickness(0, 0, 2, 0);
                        }
                    }
                    // Every Ctrl combination is marked handled, even keys with no case, so none of
                    // them reach other controls.
                    e.Handled = true;
                }
                else
                {
                    // other keys can start a key program
                     
                    string keyname = SensorReadings.MapKeyName(e.Key);
                    // Keys that MapKeyName turns into an empty name are not consumed. Otherwise
                    // the key program runs and LastKey stays set until key-up.
                    if (!string.IsNullOrEmpty(keyname))
                    {
                        RunKeyProgram(keyname);
                        SensorReadings.LastKey = e.Key;
                        e.Handled = true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        private void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            // copy all debug info to the clipboard

            try
            {
                // Clipboard.SetText can throw when another process holds the clipboard. Any
                // failure is ignored and no error is shown.
                Clipboard.SetText(textDebug.Text);
            }
            catch
            {
            }
        }


        /// <summary>
        /// The flag stops ShowDisplayValues from overwriting text while the user types in a display
        /// box.
        /// </summary>
        private void textBoxDisplay_GotFocus(object sender, RoutedEventArgs e)
        {
            SuspendVariableDisplay = true;
        }
        /// <summary>
        /// On leaving a box, the typed text is written to the variable or list named by the block's
        /// BlockDefault. Only Data blocks of type GenericVariable or GenericList are written; other
        /// blocks are ignored.
        /// </summary>
        private void textBoxDisplay_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                TextBox textBox = sender as TextBox;
                if (textBox != null)
                {
                    Block block = textBox.Tag as Block;
                    if (block != null)
                    {
                        if (block.BlockSetType == BlockSetType.Data)
                        {
                            switch (block.BlockType)
                            { 
                                case BlockType.GenericVariable:
                                    Variable variable = VariableHelper.GetVariable(VariableList, block.BlockDefault);
                                    if (variable != null) variable.SetValueFromPrompt(textBox.Text);
                                    break;
                                case BlockType.GenericList:
                                    OhList list = ListHelper.GetList(OhListList, block.BlockDefault);
                                    if (list != null) list.SetValueFromPrompt(textBox.Text);
                                    break;
                            }
                      }
                    }
                }
            } catch (Exception ex)
            {
                HandleError(ex);
            }
            // The flag is cleared outside the try, so display refresh resumes even after an error.
            SuspendVariableDisplay = false;
        }

        /// <summary>
        /// The position is stored relative to the window for later use when a comment is placed.
        /// </summary>
        private void programCanvas_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // comments can only be entered on the program area

            CommentClick = e.GetPosition(null);
        }
        /// <summary>
        /// Called per pipe message. Messages are queued in PipeStack for the main loop, and once
        /// 100 are waiting new ones are dropped until the queue shrinks.
        /// </summary>
        private void PipeMessage(
            NamedPipeConnection<string, string> connection,
            string message)
        {
            try
            {
                // ignore messages if stack gets too big

                if (PipeStack.Count < 100) PipeStack.Add(new HandyMessage(message));
            }
            catch (Exception ex)
            {
                PipeClientError(ex);
            }
        }
        /// <summary>
        /// Errors are stored in fields instead of going through HandleError. Server and client
        /// share ThreadErrMessage, so a later error replaces an earlier one that has not been
        /// shown.
        /// </summary>
        private void PipeServerError(Exception ex)
        {
            // cannot update the ui from a thread, so it will be updated from the main thread using the message
            ThreadErrMessage = "Pipe Server: " + ex.Message;
            ThreadErrStackTrace = ex.StackTrace;
        }

        private void PipeClientError(Exception ex)
        {
            // cannot update the ui from a thread, so it will be updated from the main thread using the message
            ThreadErrMessage = "Pipe Client: " + ex.Message;
            ThreadErrStackTrace = ex.StackTrace;
        }
        /// <summary>
        /// Shows the largest gap between calls seen in the current window of about five seconds.
        /// For example, with TimerLast at 1000 and a call at 1040, m is 40. If TimerBiggest was 30,
        /// it becomes 40 and the label updates.
        /// </summary>
        private void ShowInterval()
        {
            try
            {
                long m = Stopwatch.ElapsedMilliseconds - TimerLast;
                long n = Stopwatch.ElapsedMilliseconds - TimerLastUpdate;
                // Once more than 5000 ms pass since the last reset, TimerBiggest drops to 0 so the
                // next positive gap is shown. Until then the label keeps the old maximum.
                if (n > 5000)
                {
                    TimerBiggest = 0;
                    TimerLastUpdate = Stopwatch.ElapsedMilliseconds;
                }
                // m > 0 keeps two calls in the same millisecond from counting.
                if (m > 0 && m > TimerBiggest)
                {
                    TimerBiggest = m;
                    StatusLabelTime.Content = Translator.GetText("Timer Interval") + ": " + Convert.ToString(TimerBiggest);
                }
                TimerLast = Stopwatch.ElapsedMilliseconds;
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// The thread count turns red at or above Config.MaxThreadCount, orange-red from 10 up to
        /// that limit, and black below 10. With a limit of 20, 12 threads show orange-red and 20
        /// show red with the limit text.
        /// </summary>
        private void ShowThreads()
        {
            try
            {
                if (ProgramThreadSet.ProgramThreadList.Count >= Config.MaxThreadCount)
                {
                    StatusLabelThreads.Content = Translator.GetText("Thread limit reached") + ": " + Convert.ToString(ProgramThreadSet.ProgramThreadList.Count);
                    StatusLabelThreads.Foreground = new SolidColorBrush(Colors.Red);
                }
                else
                {
                    StatusLabelThreads.Content = Translator.GetText("Threads") + ": " + Convert.ToString(ProgramThreadSet.ProgramThreadList.Count);
                    if (ProgramThreadSet.ProgramThreadList.Count >= 10)
                        StatusLabelThreads.Foreground = new SolidColorBrush(Colors.OrangeRed);
                    else
                        StatusLabelThreads.Foreground = new SolidColorBrush(Colors.Black);
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        private void CleanThreads()
        {
            try
            {
                // Any error from cleaning the thread set goes to HandleError, so the caller is not
                // interrupted.
                ProgramThreadSet.CleanThreads();
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }

        /// <summary>
        /// One face gives a singular label, more than one puts the count first, and zero or fewer
        /// shows the last stored position and size in red.
        /// </summary>
        private void ShowFaceTrack()
        {
            try
            {
                if (SensorReadings.FacesDetected > 0)
                {
                    if (SensorReadings.FacesDetected == 1)
                        StatusLabelInfo.Content = Translator.GetText("Face") + " x:" + SensorReadings.CameraX.ToString("0") + " y:" + SensorReadings.CameraY.ToString("0") + " " + Translator.GetText("size") + ":" + SensorReadings.FaceSize.ToString("0") + " " + Translator.GetText("in") + " " + SensorReadings.FaceDetectMilliseconds + " " + Translator.GetText("ms");
                    else
                        StatusLabelInfo.Content = SensorReadings.FacesDetected + " " + Translator.GetText("faces") + " x:" + SensorReadings.CameraX.ToString("0") + " y:" + SensorReadings.CameraY.ToString("0") + " " + Translator.GetText("size") + ":" + SensorReadings.FaceSize.ToString("0") + " " + Translator.GetText("in") + " " + SensorReadings.FaceDetectMilliseconds + " " + Translator.GetText("ms");
                    StatusLabelInfo.Foreground = new SolidColorBrush(Colors.Black);
                }
                else
                {
                    StatusLabelInfo.Content = Translator.GetText("Last face") + " x:" + SensorReadings.CameraX.ToString("0") + " y:" + SensorReadings.CameraY.ToString("0") + " " + Translator.GetText("size") + ":" + SensorReadings.FaceSize.ToString("0") + " " + Translator.GetText("in") + " " + SensorReadings.FaceDetectMilliseconds + " " + Translator.GetText("ms");
                    StatusLabelInfo.Foreground = new SolidColorBrush(Colors.Red);
                   }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// Called repeatedly to refresh the hover sensing label and every display TextBox.
        /// </summary>
        private void ShowDisplayValues()
        {
            try
            {
                // display sensing value of the block under the mouse

                string textSensing = string.Empty;
                if (OverBlock != null)
                {
                    BlockSensingControl sensorControl = OverBlock as BlockSensingControl;
                    // If OverBlock is both kinds of control, the data reading below replaces the
                    // sensing one.
                    if (sensorControl != null) textSensing = GetSensorReadings(sensorControl.Block, sensorControl.Selected, false);
                    BlockDataControl dataControl = OverBlock as BlockDataControl;
                    if (dataControl != null) textSensing = GetSensorReadings(dataControl.Block, dataControl.Selected, false);
                }
                StatusLabelSensing.Content = textSensing;
                // The right border shows only while there is text, which matches how the debug
                // label is handled.
                if (string.IsNullOrEmpty(textSensing))
                    StatusLabelSensing.BorderThickness = new Thickness(0, 0, 0, 0);
                else
                    StatusLabelSensing.BorderThickness = new Thickness(0, 0, 2, 0);

                // display variables

                if (!SuspendVariableDisplay)
                {
                    // Each TextBox on programCanvas is refilled from its tagged block, with
                    // BlockDefault as the selection that AddDisplayBlock stored.
                    Block b;
                    foreach (TextBox textBox in programCanvas.Children.OfType<TextBox>())
                    {
                        b = textBox.Tag as Block;
                        if (textBox != null) textBox.Text = GetSensorReadings(b, b.BlockDefault, true);
                    }
                }

            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// Removes one matching entry from DisplayBlockList, clears the Data and Sensing boxes from
        /// the canvas and rebuilds them from the list, which closes any gap.
        /// </summary>
        private void RemoveDisplayBlock(object sender)
        {
            try
            {
                Block block = BlockHelper.GetBlock(sender as UIElement);
                if (block != null)
                {
                    if (InDisplayBlockList(block))
                    {
                        // The list is searched from the end and stops at the first Match, so only
                        // the last matching entry is removed.
                        int n = DisplayBlockList.Count - 1;
                        Block b;
                        while (n >= 0)
                        {
                            b = DisplayBlockList[n];
                            if (b != null)
                            {
                                if (b.Match(block))
                                {
                                    DisplayBlockList.RemoveAt(n); break;
                                }
                            }
                            n--;
                        }

                        // Walking backward keeps RemoveAt(n) from shifting children that have not
                        // been visited yet.
                        n = programCanvas.Children.Count - 1;
                        TextBox textBox;
                        while (n >= 0)
                        {
                            textBox = programCanvas.Children[n] as TextBox;
                            if (textBox != null)
                            {
                                b = textBox.Tag as Block;
                                if (b != null)
                                {
                                    // remove from event list
                                    if (IsEditableBlock(b))
                                    {
                                        // Removing a new delegate works because delegates compare
                                        // equal by target and method, so this detaches the
                                        // handlers that DisplayDisplayBlock attached.
                                        textBox.GotFocus -= new RoutedEventHandler(textBoxDisplay_GotFocus);
                                        textBox.LostFocus -= new RoutedEventHandler(textBoxDisplay_LostFocus);
                                    }
                                    if (b.BlockSetType == BlockSetType.Data || b.BlockSetType == BlockSetType.Sensing)
                                        programCanvas.Children.RemoveAt(n);
                                }
                            }
                            n--;
                        }
                        // Cleared here so refresh resumes even if a removed box had set the flag
                        // when it got focus.
                        SuspendVariableDisplay = false;

                        // Rows are renumbered from 0. For example, list A, B, C at tops 0, 25 and
                        // 50 become A at 0 and C at 25 once B is removed.
                        int index = 0;
                        foreach (Block block1 in DisplayBlockList)
                        {
                            b = block1;
                            DisplayDisplayBlock(b, index++);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        private void AddDisplayBlock(Block b, string selected)
        {
            try
            {
                if (b != null)
                {
                    // BlockDefault is set before the duplicate check, so a block that is already
                    // listed still has its selection replaced.
                    b.BlockDefault = selected;
                    if (!InDisplayBlockList(b))
                    {
                        DisplayBlockList.Add(b);
                        // The new box takes the last row. A fourth block gets index 3 and top 75.
                        DisplayDisplayBlock(b, DisplayBlockList.Count - 1);
                    }
                }
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
        /// <summary>
        /// Tag links the box back to its Block, which ShowDisplayValues, the LostFocus handler and
        /// RemoveDisplayBlock all rely on.
        /// </summary>
        private void DisplayDisplayBlock(Block b, int index)
        {
            try
            {
                TextBox textBox = new TextBox();
                textBox.Tag = b;
                // Only editable blocks get the focus handlers and the tooltip. Others are
                // read-only so typed text cannot be lost.
                if (IsEditableBlock(b))
                {
                    textBox.GotFocus += new RoutedEventHandler(textBoxDisplay_GotFocus);
                    textBox.LostFocus += new RoutedEventHandler(textBoxDisplay_LostFocus);
                    textBox.ToolTip = Translator.GetText("Type here to edit the values");
                }
                else textBox.IsReadOnly = true;
                programCanvas.Children.Add(textBox);
                // Boxes sit 4 pixels from the left, one 25-pixel row per index.
                textBox.SetValue(Canvas.LeftProperty, 4.0);
                textBox.SetValue(Canvas.TopProperty, index * 25.0);
            }
            catch (Exception ex)
            {
                HandleError(ex);
            }
        }
    }
}
