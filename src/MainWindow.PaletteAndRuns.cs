/*
 * Builds the block palette of a visual script editor, lays it out on a side canvas, and starts,
 * stops, saves and resets the scripts built from it. InitialiseBlocksList fills a Block list for
 * every category. The list depends on the motors, inputs, I2C and webcall lists and the location
 * COM port setting. DisplaySubBlocks highlights one category button and rebuilds sourceCanvas from
 * this.BlockList through ShowDataHeaderBlocks and ShowBlocks, which stack controls with AddBlock
 * using a running top offset passed by ref. RunProgram starts one thread per matching hat block on
 * programCanvas, tracked in ProgramThreadSet. The stop, reset, new and save paths share Machine,
 * ProgramModel, SensorReadings, VariableList and OhListList.
 */
namespace ZalreVo {
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Media3D;
    using System.Windows.Shapes;
    using HelixToolkit.Wpf;
    using System.IO;
    using System.Windows.Documents;
    using System.Speech.Synthesis;
    using System.Speech.Recognition;
    using System.Speech.AudioFormat;
    using AForge.Video;
    using AForge.Video.DirectShow;
    using OhDotComNet;
    using ZalreVo.Properties;

    public partial class MainWindow : Window {
        #region Initialise blocks list

        /// <summary>
        /// Appends to Blocks without clearing it, so a second call on the same list adds every
        /// entry again. Within a category, the order of these calls is the order ShowBlocks draws
        /// them, because ShowBlocks walks the list front to back. If anything throws, HandleError
        /// gets the exception and the list keeps whatever was added before that point.
        /// </summary>
        private void InitialiseBlocksList(List<ServoMotor> motorList, List<Block> Blocks) {
            try {
                // One set-motor block per motor, each defaulting to that motor's Translation.Key,
                // so the palette offers a ready block for every motor.
                foreach(ServoMotor motor in motorList) {
                    Blocks.Add(new Block(BlockSetType.Motion, BlockType.GenericSetMotor, motor.Translation.Key));
                }
                Blocks.Add(new Block(BlockSetType.Motion, BlockType.GenericChangeMotor));
                Blocks.Add(new Block(BlockSetType.Motion, BlockType.GenericSpeed));
                Blocks.Add(new Block(BlockSetType.Motion, BlockType.GenericAcceleration));
                Blocks.Add(new Block(BlockSetType.Motion, BlockType.SetLED));
                Blocks.Add(new Block(BlockSetType.Motion, BlockType.GenericSetLED));
                Blocks.Add(new Block(BlockSetType.Motion, BlockType.GenericChangeLED));
                // The sensing motor block needs a default motor, so it is added only when there is
                // at least one motor, and it takes the first motor's key. With an empty motorList,
                // indexing [0] would throw.
                if(motorList.Count > 0) Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericMotor, motorList[0].Translation.Key));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericLED));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.MouseX));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.MouseY));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericKeyPress));
                // Default prompt texts go through Translator so the palette shows them in the
                // current language.
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.AskAndWait, Translator.GetText("What's your name?")));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.AskAndListen, Translator.GetText("Say your name")));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Answer));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Loudness));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.TopLip));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.BottomLip));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Speech));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.CameraX));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.CameraY));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.FacesDetected));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.FaceSize));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Movement));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.CameraColour));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.SaturationX));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.SaturationY));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.ColourName));
                // Records whether the loop below added any per-channel block, so a single generic
                // fallback block can be added when none was shown.
                bool anyShown = false;

                // Each input with Show set and Boolean clear gets its own GenericInput block,
                // defaulting to its channel number as text.
                foreach(Input curInput in this.InputList) {
                    if(curInput.Show && !curInput.Boolean) {
                        Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericInput, curInput.Channel.ToString()));
                        anyShown = true;
                    }
                }
                // If no numeric input was marked Show but at least one non-Boolean input exists, a
                // single GenericInput with no default is added. AnyBooleans with false finds
                // inputs whose Boolean is false. Example: input A has Show false and Boolean
                // false, and input B has Show true and Boolean true. This loop adds nothing,
                // AnyBooleans(false) finds A, and one plain GenericInput is added.
                if(!anyShown && AnyBooleans(this.InputList, false)) Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericInput));
                    
                // The same flag is reused for the Boolean pass, so it must be cleared first, or a
                // numeric block shown above would suppress the Boolean fallback.
                anyShown = false;
                foreach(Input curInput in this.InputList) {
                    if(curInput.Show && curInput.Boolean) {
                        Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericBooleanInput, curInput.Channel.ToString()));
                        anyShown = true;
                    }
                }
                // Mirrors the numeric fallback: with no Boolean input marked Show but some Boolean
                // input present, one GenericBooleanInput without a channel default is added.
                if(!anyShown && AnyBooleans(this.InputList, true)) 
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericBooleanInput));

                // I2C and webservice sensing blocks appear only when their lists have entries. The
                // webservice block starts with an empty default.
                if(this.I2CList.Count > 0) Blocks.Add(new Block(BlockSetType.Sensing, BlockType.I2CInput));

                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.ResetTimer));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Timer));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.GenericTime));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Weather));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Temperature));
                if(this.WebcallList.Count > 0) Blocks.Add(new Block(BlockSetType.Sensing, BlockType.Webservice, string.Empty));
				Blocks.Add(new Block(BlockSetType.Sensing, BlockType.MessageParameter));
                Blocks.Add(new Block(BlockSetType.Sensing, BlockType.MessageID));
                // The seven OPI sensing blocks depend on a non-empty LocationComPort setting. The
                // same setting gates ProcessOhLocationInfo.
                if(!string.IsNullOrEmpty(Settings.Default.LocationComPort)) {
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPIHeight));
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPITemperature));
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPIVerticalVelocity));
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPIHorizontalVelocity));
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPILocationX));
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPILocationY));
                    Blocks.Add(new Block(BlockSetType.Sensing, BlockType.OPICourseDegrees));
                }

                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Plus));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Minus));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Multiply));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Divide));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.PickRandom));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.LessThan));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.EqualTo));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.GreaterThan));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.LessThanEqualTo));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.GreaterThanEqualTo));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.And));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Or));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Not));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Join));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Mod));
                Blocks.Add(new Block(BlockSetType.Operators, BlockType.Round));

                Blocks.Add(new Block(BlockSetType.Speech, BlockType.Say));
                Blocks.Add(new Block(BlockSetType.Speech, BlockType.SayUntilDone));
                Blocks.Add(new Block(BlockSetType.Speech, BlockType.DBFile));
                Blocks.Add(new Block(BlockSetType.Speech, BlockType.SetVoice));
                Blocks.Add(new Block(BlockSetType.Speech, BlockType.SetProsody));
                Blocks.Add(new Block(BlockSetType.Speech, BlockType.StopAllSpeech));

                Blocks.Add(new Block(BlockSetType.Events, BlockType.WhenFlagClicked));
                Blocks.Add(new Block(BlockSetType.Events, BlockType.WhenGenericKeyPressed));
                Blocks.Add(new Block(BlockSetType.Events, BlockType.WhenWordHeard));
                Blocks.Add(new Block(BlockSetType.Events, BlockType.MakeMessage));
                Blocks.Add(new Block(BlockSetType.Events, BlockType.WhenIReceive));
                Blocks.Add(new Block(BlockSetType.Events, BlockType.Broadcast));
                Blocks.Add(new Block(BlockSetType.Events, BlockType.BroadcastAndWait));

                Blocks.Add(new Block(BlockSetType.Control, BlockType.WaitForSecs));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.WaitUntil));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.Forever));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.RepeatTimes));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.RepeatUntil));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.If));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.IfElse));
                Blocks.Add(new Block(BlockSetType.Control, BlockType.GenericStop));

                Blocks.Add(new Block(BlockSetType.Sound, BlockType.PlaySound));
                Blocks.Add(new Block(BlockSetType.Sound, BlockType.PlaySoundUntilDone));
                Blocks.Add(new Block(BlockSetType.Sound, BlockType.StopAllSounds));

                // For the Data set, ShowDataHeaderBlocks draws MakeVariable and MakeList as
                // section headers. ShowBlocks draws the remaining list and variable operations
                // only when variables or lists exist.
                Blocks.Add(new Block(BlockSetType.Data, BlockType.MakeVariable));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericSetVariable));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericChangeVariable));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.MakeList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericAddToList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericDeleteOfList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericInsertAtOfList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericReplaceItemOfWithList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericItemOfList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericLengthOfList));
                Blocks.Add(new Block(BlockSetType.Data, BlockType.GenericListContains));
            }catch(Exception e){
                HandleError(e);
            }
        }

        #endregion

        /// <summary>
        /// Repaints the palette for one category. Every call clears sourceCanvas and restarts the
        /// layout at top 0, so the canvas never keeps blocks from the previously chosen category.
        /// </summary>
        private void DisplaySubBlocks(List<ServoMotor> motorList, BlockSetType blockSetType) {
            try {
                // All eight category buttons are cleared first so that, after the switch, only the
                // selected one carries its label's colour. MoreBlocks matches no button and leaves
                // all of them transparent.
                BtnMotion.Background = new SolidColorBrush(Colors.Transparent);
                BtnSpeech.Background = new SolidColorBrush(Colors.Transparent);
                BtnSound.Background = new SolidColorBrush(Colors.Transparent);
                BtnData.Background = new SolidColorBrush(Colors.Transparent);
                BtnEvents.Background = new SolidColorBrush(Colors.Transparent);
                BtnControl.Background = new SolidColorBrush(Colors.Transparent);
                BtnSensing.Background = new SolidColorBrush(Colors.Transparent);
                BtnOperators.Background = new SolidColorBrush(Colors.Transparent);
                switch(blockSetType) {
                    case BlockSetType.Motion:
                        BtnMotion.Background = this.LblMotion.Background;
                        break;
                    case BlockSetType.Speech:
                        BtnSpeech.Background = this.LblSpeech.Background;
                        break;
                    case BlockSetType.Sound:
                        BtnSound.Background = this.LblSound.Background;
                        break;
                    case BlockSetType.Data:
                        BtnData.Background = this.LblData.Background;
                        break;
                    case BlockSetType.Events:
                        BtnEvents.Background = this.LblEvents.Background;
                        break;
                    case BlockSetType.Control:
                        BtnControl.Background = this.LblControl.Background;
                        break;
                    case BlockSetType.Sensing:
                        BtnSensing.Background = this.LblSensing.Background;
                        break;
                    case BlockSetType.Operators:
                        BtnOperators.Background = this.LblOperators.Background;
                        break;
                    case BlockSetType.MoreBlocks:
                        break;
                }
                sourceCanvas.Children.Clear();
                double top = 0;
                string firstVar = string.Empty;
                string firstList = string.Empty;
                // Data is drawn in four steps: the variable header, then variable operations, then
                // the list header, then list operations. The first ShowBlocks call passes a null
                // list collection, so list operations are skipped, and the second passes a null
                // variable collection, so variable operations are skipped. Each header pass fills
                // firstVar or firstList, which then becomes the default of the blocks below it.
                if(blockSetType == BlockSetType.Data) {
                    // Make blocks
                    ShowDataHeaderBlocks(blockSetType, BlockType.MakeVariable, BlockType.GenericVariable, ref top, ref firstVar);
                    ShowBlocks(motorList, blockSetType, VariableList, null, ref top, firstVar);
                    ShowDataHeaderBlocks(blockSetType, BlockType.MakeList, BlockType.GenericList, ref top, ref firstList);
                    ShowBlocks(motorList, blockSetType, null, OhListList, ref top, firstList);
                } else {
                    // Other blocks
                    ShowBlocks(motorList, blockSetType, VariableList, OhListList, ref top, string.Empty);
                }
            }catch(Exception e){
                HandleError(e);
            }
        }

        /// <summary>
        /// Two passes over BlockList. The forward pass adds only the header block of type
        /// makeBlock. The backward pass adds every genericBlock of this set, so those entries
        /// appear in reverse list order. Neither pass calls BlockSupportedInThisVersion.
        /// </summary>
        private void ShowDataHeaderBlocks(BlockSetType blockSetType, BlockType makeBlock, BlockType genericBlock, ref double top, ref string first) {
            try {
                foreach(Block block in this.BlockList) {
                    UserControl bc = null;
                    if(block.BlockSetType == blockSetType) {
                        if(block.BlockType == makeBlock) bc = new BlockDataControl(VariableList, OhListList, ListPositions, block, block.BlockDefault);
                    }
                    if(bc != null) AddBlock(bc, ref top);
                }
                // Walking from the end means the first genericBlock met is the last one in
                // BlockList. Its BlockDefault becomes first, but only if first was still empty on
                // entry, as it is from DisplaySubBlocks.
                for(int i = this.BlockList.Count - 1; i >= 0; i--) {
                    UserControl bc = null;
                    Block block = BlockList[i];
                    if(block.BlockSetType == blockSetType) {
                        if(block.BlockType == genericBlock) {
                            if(string.IsNullOrEmpty(first)) first = block.BlockDefault;
                            bc = new BlockDataControl(VariableList, OhListList, ListPositions, block, block.BlockDefault);
                            // Now check if any variable is checked to show
                            BlockDataControl bdc = bc as BlockDataControl;
                            if(bdc != null) {
                                // The Show checkbox is ticked when DisplayBlockList holds a block
                                // that Match accepts for this one. Only the first match matters,
                                // so the loop stops there.
                                foreach(Block curBlock in this.DisplayBlockList) {
                                    if(curBlock.Match(bdc.Block)) {
                                        bdc.Show.IsChecked = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    if(bc != null) AddBlock(bc, ref top);
                }
                
            }catch(Exception e){
                HandleError(e);
            }
        }
        /// <summary>
        /// Creates one control per block of the chosen set that BlockSupportedInThisVersion
        /// accepts, choosing the control class by set. Fixed defaults are passed to the controls:
        /// "Hello!" for speech, "space" and "hello" for events, and "0" and "10" for operators.
        /// </summary>
        private void ShowBlocks(List<ServoMotor> motorList, BlockSetType blockSetType, List<Variable> variableList, List<OhList> ohListList, ref double top, string first) {
            try {
                foreach(Block block in this.BlockList) {
                    if(block.BlockSetType == blockSetType) {
                        if(BlockSupportedInThisVersion(this.Config, block)) {
                            UserControl bc = null;
                            switch(block.BlockSetType) {
                                case BlockSetType.Sensing:
                                    bc = new BlockSensingControl(block, motorList, KeyList, InputList, TimeList, WebcallList, I2CList, CameraList, LedList, block.BlockDefault, this.Config);
                                    break;
                                case BlockSetType.Motion:
                                    bc = new BlockMotionControl(motorList, ColourList, this.LedList, block, block.BlockDefault, this.Config);
                                    break;
                                case BlockSetType.Sound:
                                    bc = new BlockSoundControl(UtilsHelper.GetSoundPath(), block, string.Empty);
                                    break;
                                case BlockSetType.Speech:
                                    // GetInstalledVoices is queried again for every Speech block
                                    // drawn, and the resulting list is handed to that control.
                                    bc = new BlockSpeechControl(SpeechSynthesizer.GetInstalledVoices().ToList(), ProsodyList, UtilsHelper.GetSpeechPath(), block, Translator.GetText("Hello!"));
                                    break;
                                case BlockSetType.Events:
                                    bc = new BlockEventsControl(this.Config, block, KeyList, MessageList, RemoteControlNameList, "space", Translator.GetText("hello"));
                                    break;
                                case BlockSetType.Control:
                                    bc = new BlockControlControl(block, StopList);
                                    break;
                                case BlockSetType.Operators:
                                    bc = new BlockOperatorsControl(block, "0", "10");
                                    break;
                                case BlockSetType.Data:
                                    switch(block.BlockType) {
                                        case BlockType.MakeVariable:
                                        // These four types are headers drawn by
                                        // ShowDataHeaderBlocks, so they are skipped here to avoid
                                        // drawing them twice.
                                        case BlockType.GenericVariable:
                                        case BlockType.MakeList:
                                        case BlockType.GenericList:
                                            break;
                                        case BlockType.GenericChangeVariable:
                                        case BlockType.GenericSetVariable:
                                            // The variableList parameter only decides whether
                                            // set/change blocks appear. The control is built from
                                            // the VariableList and OhListList fields, with first
                                            // as its default.
                                            if(variableList != null && variableList.Count > 0) bc = new BlockDataControl(VariableList, OhListList, ListPositions, block, first);
                                            break;
                                        case BlockType.GenericAddToList:
                                        case BlockType.GenericDeleteOfList:
                                        case BlockType.GenericInsertAtOfList:
                                        case BlockType.GenericReplaceItemOfWithList:
                                        case BlockType.GenericItemOfList:
                                        case BlockType.GenericLengthOfList:
                                        case BlockType.GenericListContains:
                                            if(ohListList != null && ohListList.Count > 0) bc = new BlockDataControl(VariableList, OhListList, ListPositions, block, first);
                                            break;
                                    }
                                    break;
                                default:
                                    // A block of any other set, such as MoreBlocks, reaches this
                                    // throw. The catch below hands it to HandleError, which ends
                                    // the loop, so later blocks of the set are not drawn.
                                    throw new ApplicationException("Unknown generic block" + block.BlockSetType);
                            }
                            if(bc != null) AddBlock(bc, ref top);
                        }
                    }
                }
            }catch(Exception e){
                HandleError(e);
            }
        }

        /// <summary>
        /// Places one control at the current top and advances top by the control's height plus a
        /// 5-unit gap. Separator lines, when NeedsLineOver or NeedsLineUnder ask for them, add a
        /// further 10 each.
        /// </summary>
        private void AddBlock(UserControl bc, ref double top) {
            try {
                if(NeedsLineOver(bc)) DrawLine(ref top);
                InitSourceBlock(bc, top);
                top += bc.Height + 5;
                // The canvas is never shorter than the border minus 12, and it grows with top once
                // the blocks go past that. Example: with a border of 400, a control 30 high at top
                // 0 gives top 35 and a canvas height of 388. When top reaches 390, the canvas
                // height becomes 390, so the scroll range covers every block.
                if(top > this.blockSourceBorder.Height - 12) sourceCanvas.Height = top;
                else sourceCanvas.Height = this.blockSourceBorder.Height - 12;
                sourceCanvas.Children.Add(bc);
                if(NeedsLineUnder(bc)) DrawLine(ref top);
            }catch(Exception e){
                HandleError(e);
            }
        }

        /// <summary>
        /// Draws a 3-unit light grey rule 7 units below top, across the canvas's laid-out width,
        /// then reserves 10 units so the next control starts below it.
        /// </summary>
        private void DrawLine(ref double top) {
            Line separator = new Line();
            separator.StrokeThickness = 3;
            separator.Stroke = Brushes.LightGray;
            separator.X1 = 0;
            separator.Y1 = top + 7;
            separator.X2 = sourceCanvas.ActualWidth;
            separator.Y2 = top + 7;
            sourceCanvas.Children.Add(separator);
            top += 10;
        }

        /// <summary>
        /// Hides blocks the configured version or machine cannot use. A ZalrevoVersion of exactly
        /// "Version 1" hides TopLip and BottomLip. Any other value is treated as version 2 and
        /// hides Speech. GenericAcceleration is shown only if UtilsHelper.HasAcceleration accepts
        /// the machine type, or if there is no Machine. If this method throws, it returns false,
        /// which hides the block.
        /// </summary>
        private bool BlockSupportedInThisVersion(Config config, Block block) {
            try {
                switch(block.BlockSetType) {
                    case BlockSetType.Sensing:
                        if(config.ZalrevoVersion == "Version 1") {
                            if(block.BlockType == BlockType.TopLip || block.BlockType == BlockType.BottomLip) return false;
                                return true;
                        } else { // Version 2
                            if(block.BlockType == BlockType.Speech) return false;
                        }
                        return true;
                    case BlockSetType.Motion:
                        if(block.BlockType == BlockType.GenericAcceleration) {
                            if(this.Machine != null) return UtilsHelper.HasAcceleration(this.Machine.MachType);
                        }
                        return true;
                    default:
                        return true;
                }
            }catch(Exception e){
                HandleError(e);
            }
            return false;
        }

        /// <summary>
        /// Returns true as soon as any input's Boolean flag equals state. An empty list, or one
        /// where every input has the other flag, gives false.
        /// </summary>
        private bool AnyBooleans(List<Input> inpList, bool state) {
            try {
                foreach(Input curInput in inpList) {
                    if(curInput.Boolean == state) return true;
                }
            }catch(Exception e){
                HandleError(e);
            }
            return false;
        }

        /// <summary>
        /// Acts on one pending request, then discards it, and does nothing while LocationComPort is
        /// empty. The checks run in priority order: Close ends the process with exit code 0, then
        /// Stop, Start and Reset, then key presses, and otherwise messages. So at most one kind of
        /// request is handled per call.
        /// </summary>
        private void ProcessOhLocationInfo() {
            if(!string.IsNullOrEmpty(Settings.Default.LocationComPort)) {
                if(this.OhLocationInfo.Close) Environment.Exit(0);
                else if (this.OhLocationInfo.Stop) StopRunningPrograms();
                else if (this.OhLocationInfo.Start) RunFlagProgram();
                else if (this.OhLocationInfo.Reset) Reset();
                else if (!string.IsNullOrEmpty(this.OhLocationInfo.KeyPresses)) {
                    // Each character runs its key script in turn, with a 500 ms pause on the
                    // calling thread. Example: "ab" runs the "a" scripts, waits, runs the "b"
                    // scripts and waits again, for about a second in all.
                    foreach(char key in this.OhLocationInfo.KeyPresses) {
                        RunKeyProgram(key.ToString());
                        Thread.Sleep(500);
                    }
                } else {
                    foreach(HandyMessage curMsg in this.OhLocationInfo.Messages) {
                        foreach(Message message in MessageList) {
                            // Names are compared after ToUpper, so matching ignores case. A
                            // message already Active is left alone and keeps its current
                            // Parameter. Each newly activated message is followed by a 500 ms
                            // pause.
                            if(message.Name.ToUpper() == curMsg.Name.ToUpper()) {
                                if(message.State != Message.MessageState.Active) {
                                    message.State = Message.MessageState.Active;
                                    message.Parameter = curMsg.Parameter;
                                    Thread.Sleep(500);
                                }
                            }
                        }
                    }
                }
                // Replacing the info object clears the request flags, so the same request is not
                // acted on again on the next call. Close never reaches this line because the
                // process has already exited.
                this.OhLocationInfo = new OhLocationInfo();
            }
        }

        /// <summary>
        /// Zooms only when the layout transform is a ScaleTransform, applying step v and keeping
        /// ScaleX within 0.5 to 2.0 inclusive. Example: 1.0 + 0.25 gives 1.25, which is applied,
        /// saved to Config.ScreenScale and shown in the status bar. 1.9 + 0.25 gives 2.15, which is
        /// rejected with no change. ScaleY moves by the same step from its own value.
        /// </summary>
        private void SetZoom(double v) {
            try {
                ScaleTransform scale = dockMain.LayoutTransform as ScaleTransform;
                if(scale != null) {
                    if(scale.ScaleX + v <= 2.0 && scale.ScaleX + v >= 0.5) {
                        dockMain.LayoutTransform = new ScaleTransform(scale.ScaleX + v, scale.ScaleY + v);
                        this.Config.ScreenScale = (scale.ScaleX + v);
                        StatusLabelDebug.Content = "Scale: " + this.Config.ScreenScale;
                        StatusLabelDebug.BorderThickness = new Thickness(0, 0, 2, 0);
                    }
                }
            }catch(Exception e){
                HandleError(e);
            }
        }

        /// <summary>
        /// Fits the scroll viewer into the space below and to the right of its position in
        /// blockMainCanvas, adding 4 to the height and clamping both sizes at 0. Then sizes
        /// programCanvas to the larger of the viewer and the furthest child edge plus a 20-unit
        /// margin.
        /// </summary>
        private void SetProgramCanvasSize() {
            try {
                double totalHeight = blockMainCanvas.ActualHeight - VisualTreeHelper.GetOffset(programScrollViewer).Y + 4;
                if(totalHeight >= 0) programScrollViewer.Height = totalHeight;
                else programScrollViewer.Height = 0;

                double totalWidth = blockMainCanvas.ActualWidth - VisualTreeHelper.GetOffset(programScrollViewer).X;
                if(totalWidth >= 0) programScrollViewer.Width = totalWidth;
                else programScrollViewer.Width = 0;

                double programHeight = 0;
                double programWidth = 0;
                foreach(UIElement container in programCanvas.Children) {
                    // A child with no Canvas.Top or Canvas.Left set yields NaN, which fails the
                    // comparison and so does not affect the size. Example: a viewer height of 500
                    // and a child at top 600 that is 40 high give 660, so the canvas becomes 660
                    // and scrolls.
                    double height = Canvas.GetTop(container) + container.RenderSize.Height + 20;
                    if(height > programHeight) programHeight = height;
                    double width = Canvas.GetLeft(container) + container.RenderSize.Width + 20;
                    if(width > programWidth) programWidth = width;
                }
                if(programHeight > programScrollViewer.Height) programCanvas.Height = programHeight;
                else programCanvas.Height = programScrollViewer.Height;
                if(programWidth > programScrollViewer.Width) programCanvas.Width = programWidth;
                else programCanvas.Width = programScrollViewer.Width;
            }catch(Exception e){
                HandleError(e);
            }
        }

        private void SetLogoPosition() {
            try {
                // Keeps the logo 24 units in from the right edge of the scroll viewer, so it has
                // to be called again when the viewer's width changes.
                Canvas.SetLeft(ZalreVoLogo, programScrollViewer.ActualWidth - this.ZalreVoLogo.Width - 24);
            }catch(Exception e){
                HandleError(e);
            }
        }

        #region Program execution

        /// <summary>
        /// Halts the machine and all script threads without closing the machine. Then it drops the
        /// program's overrides and clears sensor readings, so a later run starts from fresh
        /// readings.
        /// </summary>
        private void StopRunningPrograms() {
            try {
				StopMachineAndAllProgramThreads(false);
                this.ProgramModel.ClearOverrides();
				this.SensorReadings.Reset();
            }catch(Exception e){
                HandleError(e);
            }
        }

		/// <summary>
		/// These wrappers pick the hat block type and pass only the matching key, word or message.
		/// The other arguments are empty or null, so CheckSameType matches on the one that applies.
		/// </summary>
		private void RunFlagProgram() {
            RunProgram(this.programCanvas, BlockType.WhenFlagClicked, string.Empty, string.Empty, null);
		}

        private void RunKeyProgram(string selectedKey) {
            RunProgram(this.programCanvas, BlockType.WhenGenericKeyPressed, selectedKey, string.Empty, null);
        }

        private void RunWordProgram(string selectedWord) {
            RunProgram(this.programCanvas, BlockType.WhenWordHeard, string.Empty, selectedWord, null);
        }
        private void RunMessageProgram(Message selectedMessage) {
            RunProgram(this.programCanvas, BlockType.WhenIReceive, string.Empty, string.Empty, selectedMessage);
        }

        private void RunRemoteControlProgram(Message selectedMessage) {
            RunProgram(this.programCanvas, BlockType.RemoteControl, string.Empty, string.Empty, selectedMessage);
        }

        /// <summary>
        /// Starts a thread for every script on the canvas whose hat block matches the event. The
        /// thread count is checked before the scan and again for each match, because every start
        /// adds an entry. Example: with MaxThreadCount 3, two threads running and two matching flag
        /// scripts, the first script starts and brings the count to 3, and the second fails the
        /// inner check.
        /// </summary>
        private void RunProgram(Canvas programCanvas, BlockType blockType, string selectedKey, string selectedWord, Message selectedMessage) {
            try {
                bool started = false;
                if(this.ProgramThreadSet.ProgramThreadList.Count < this.Config.MaxThreadCount) {
                    foreach(UIElement container in programCanvas.Children) {
                        string id;
                        if(BlockHelper.CheckSameType(container, blockType, selectedKey, selectedWord, selectedMessage, out id)) {
                            // With PreventDuplicateThreads set, a script whose id still has a
                            // live, non-Deleted thread is not started a second time.
                            if((!this.Config.PreventDuplicateThreads || !ThreadRunning(id)) && this.ProgramThreadSet.ProgramThreadList.Count < this.Config.MaxThreadCount) {
                                RunStartTime = DateTime.Now;
                                Running = true;
                                started = true;
                                this.Config.MotorsOn = true;
                                ProgramThread prog = new ProgramThread(id);
                                this.ProgramThreadSet.ProgramThreadList.Add(prog);
                                // Each thread runs its script once; loops live inside the script.
                                // Errors go to ThreadErrMessage, which the timer shows, because the
                                // window cannot be touched from this thread. The finally block always
                                // marks the entry deleted, so ThreadRunning stops seeing it, and frees
                                // the message so that it can be received again.
                                new Thread(() => {
                                    try {
                                        prog.RunProgram(this.ProgramThreadSet, container, this.Config, this.CurrentModel, this.ProgramModel, this.SensorReadings, this.MessageList, this.VariableList, this.OhListList, this.PipeServer, this.LocationSerialPort, this.SpeechSynthesizer, this.SoundPlayer, this.SpeechRecognizer, this.Machine, selectedMessage, this.Prosody, this.RandomGenerator);
                                    } catch(Exception exc) {
                                        ThreadErrMessage = exc.Message;
                                        ThreadErrStackTrace = exc.StackTrace;
                                    } finally {
                                        prog.Deleted = true;
                                        if(selectedMessage != null) selectedMessage.State = Message.MessageState.None;
                                    }
                                }
                                ).Start();
                            }
                        }
                    }
                }
                // A message that started no script is reported, and its State is put back to None
                // so it can be received again. The catch below does the same when starting fails.
                if(!started) {
                    if(selectedMessage != null) {
                        HandleError(Translator.GetText("Can't start message: ") + selectedMessage.Name);
                        selectedMessage.State = Message.MessageState.None;
                    }
                }
            } catch(Exception e) {
                HandleError(e);
                if(selectedMessage != null) selectedMessage.State = Message.MessageState.None;
            }
        }

        /// <summary>
        /// Only entries with this id that are not marked Deleted count as running. The thread's
        /// finally block sets Deleted when the script ends.
        /// </summary>
        private bool ThreadRunning(string id) {
            try {
                foreach(ProgramThread thread in this.ProgramThreadSet.ProgramThreadList) {
                    if(thread.id == id && !thread.Deleted) return true;
                }
            }catch(Exception e){
                HandleError(e);
            }
            return false;
        }

        #endregion

        #region Program management

        /// <summary>
        /// Offers to save through SaveProgram with ask set. The program is cleared only when that
        /// returns true: threads stop, the canvas is emptied and resized, and the palette is
        /// redrawn. LastFilePathName is then emptied, so the next save has no file name of its own.
        /// The title is refreshed in both cases.
        /// </summary>
        private void NewProgram() {
            try {
                if(SaveProgram(false, false, true, false, null, MessageList, VariableList, OhListList, DisplayBlockList)) {
                    StopMachineAndAllProgramThreads(false);
                    this.ProgramModel.ClearOverrides();
                    this.SensorReadings.Reset();
                    ClearCanvas();
                    SetProgramCanvasSize();
                    DisplaySubBlocks(this.Machine.ServoMotors, this.CurrentBlockSetType);
                    this.Config.LastFilePathName = string.Empty;
                    this.Title = GetTitle(true);
                }
                this.Title = GetTitle(true);
            }catch(Exception e){
                HandleError(e);
            }
        }

        /// <summary>
        /// Returns true when there is nothing to save or saving succeeded, and false when a save
        /// fails, so callers such as NewProgram can stop. Demo mode always returns true without
        /// writing, warning only when warnDemo is set. Nothing is written unless the canvas is
        /// edited or saveAs is set.
        /// </summary>
        private bool SaveProgram(bool autoSave, bool saveAs, bool ask, bool warnDemo, UIElement block, List<Message> messageList, List<Variable> vars, List<OhList> ohlists, List<Block> displayBlockList) {
            try {
                if(this.DemoMode) {
                    if(warnDemo) MessageBox.Show(Translator.GetText("Sorry - you can't save in Demo mode"), "Licence");
                    return true;
                }
                if(this.ProgramThreadSet.IsEdited(this.programCanvas) || saveAs) {
                    // Paths containing ".ohb", in any case, are renamed to ".xml" and forced into
                    // save-as. Example: "robot.OHB" becomes "robot.xml" with a save-as.
                    if(this.Config.LastFilePathName.ToUpper().Contains(".ohb".ToUpper())) {
                        this.Config.LastFilePathName = System.IO.Path.ChangeExtension(this.Config.LastFilePathName, ".xml");
                        saveAs = true;
                    }
                    ProgramSet PSet = null;
                    // With no block given, the whole canvas is saved along with the messages,
                    // variables, lists and displayed blocks. A single block is saved with the
                    // messages only.
                    if(block == null) {
                        PSet = new ProgramSet(Config.LastFilePathName, programCanvas, messageList, vars, ohlists, displayBlockList);
                    }
                    else {
                        PSet = new ProgramSet(Config.LastFilePathName, block, messageList);
                    }

                    // An autosave always goes to _AutoSave.xml in the local data folder. It
                    // records which file it shadows in LastAutoSaveFilePathName and leaves the
                    // edited flags and title unchanged.
                    if(autoSave) {
                        string autoSaveFilePathName = System.IO.Path.Combine(UtilsHelper.GetLocalDataPath(), "_AutoSave.xml");
                        ProgramSetHelper.SaveProgram(null, autoSaveFilePathName, PSet, ask, saveAs, true);
                        this.Config.LastAutoSaveFilePathName = this.Config.LastFilePathName;
                    } else {
                        // A saved block does not become the program's file.
                        if(!ProgramSetHelper.SaveProgram(block == null ? this.Config : null, Config.LastFilePathName, PSet, ask, saveAs, false)) return false;
                    }

                    // Only a full manual save clears the edited flags and refreshes the title.
                    // Autosaves and single-block saves leave the program marked as edited.
                    if(block == null && !autoSave) {
                        this.Title = GetTitle(true);
                        this.ProgramThreadSet.ClearEdited(programCanvas);
                    }
                }
                return true;
            }catch(Exception e){
                HandleError(e);
            }
            return false;
        }

        /// <summary>
        /// LastCopyBlock is kept after pasting, so the same copy can be pasted again. stackProtect
        /// starts the count at 0.
        /// </summary>
        private void Paste() {
            try {
                if(this.LastCopyBlock != null) {
                    int stackProtect = 0;
                    DuplicateBlock(this.LastCopyBlock, stackProtect, true);
                }
            } catch(Exception e) {
                HandleError(e);
            }
        }

        /// <summary>
        /// Restores the most recently deleted block once. Clearing LastDeleteBlock and disabling
        /// the menu item stop a second undelete of the same block.
        /// </summary>
        private void Undelete() {
            try {
                if(this.LastDeleteBlock != null) {
                    int stackProtect = 0;
                    DuplicateBlock(this.LastDeleteBlock, stackProtect, false);
                    this.LastDeleteBlock = null;
                    this.MenuUndelete.IsEnabled = false;
                }
            } catch(Exception e) {
                HandleError(e);
            }
        }

        /// <summary>
        /// Returns everything to the start state. It stops threads, resets prosody and voice,
        /// builds a fresh model and moves the machine to it. It then stops the machine and empties
        /// every variable and list.
        /// </summary>
        private void Reset() {
            try {
                this.ProgramThreadSet.StopProgramThreadSet(this.SpeechSynthesizer, this.SoundPlayer);
                this.Prosody = new Prosody();
                // The loop breaks after the first installed voice, so that voice is selected. With
                // no voices installed, the current selection stays.
                foreach(InstalledVoice v in this.SpeechSynthesizer.GetInstalledVoices()) {
                    this.SpeechSynthesizer.SelectVoice(v.VoiceInfo.Name);
                    break;
                }
                this.ProgramModel = new Model(this.Machine, true);
                this.ProgramModel.ClearOverrides();
                this.SensorReadings.Reset();
                CurrentModel.SetPositionAndOverrides(this.Machine, this.ProgramModel);
                if(this.Machine != null) {
                    this.Config.MotorsOn = true;
                    this.Machine.Move(CurrentModel, this.Config.MotorsOn, this.Config.IlluminatedEyesRGBOrder);
                    if(!string.IsNullOrEmpty(this.Machine.ErrorString)) HandleError(this.Machine.ErrorString);
                }
                // The 500 ms pause comes between the move command and StopMachine, which sets
                // MotorsOn back to false and stops the machine.
                Thread.Sleep(500);
                StopMachine(false);
                foreach(Variable variable in this.VariableList) variable.Value = string.Empty;
                foreach(OhList list in this.OhListList) list.DeleteFromList("all");
                this.StatusLabelError.Content = string.Empty;
            }catch(Exception e){
                HandleError(e);
            }
        }

        #endregion

        #region Threads

        /// <summary>
        /// The machine is stopped before the script threads. The closing flag goes to StopMachine,
        /// which closes the machine only when it is true.
        /// </summary>
        private void StopMachineAndAllProgramThreads(bool closing) {
            try {
                StopMachine(closing);
                this.ProgramThreadSet.StopProgramThreadSet(this.SpeechSynthesizer, this.SoundPlayer);
            }catch(Exception e){
                HandleError(e);
            }
        }

        /// <summary>
        /// Running and SensorReadings.Asking are reset even when there is no Machine. MotorsOn is
        /// set false first, before the machine is stopped.
        /// </summary>
        private void StopMachine(bool closing) {
            try {
                this.Config.MotorsOn = false;
                if(this.Machine != null) {
                    this.Machine.Stop();
                    if(closing) this.Machine.Close();
                }
                Running = false;
                this.SensorReadings.Asking = false;
            }catch(Exception e){
                HandleError(e);
            }
        }
        #endregion

    }
}
