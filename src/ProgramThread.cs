/*
 * Runs a script made of visual blocks, one block at a time, on whatever thread calls RunProgram.
 * RunProgram attaches speech events, sets the running flag and hands the top block to
 * DoRunProgram. DoRunProgram carries out a block by its set and type, then calls itself on that
 * block's child, so a chain of blocks becomes nested calls. Slot values come from Evaluate,
 * EvaluateValue and EvaluateString, and conditions from DoOperator; each recurses through nested
 * operator, sensing and data blocks. Speech goes through Speak, which turns <sound> and {prosody}
 * markup into sounds and SSML, sets Speaking while a prompt runs, and updates the lip fields from
 * viseme events. IsRunning is the shared stop signal, and every polling loop in the class checks
 * it.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Media;
using System.Speech.Synthesis;
using System.Text;
using System.Threading;
using NamedPipeWrapper;
using System.Diagnostics;
using System.Windows;
namespace ZalreVo
{
    /// <summary>
    /// Holds the state of one running script: the stop flag, a timer, the Speaking flag, and lip
    /// values that sensing blocks can read. The fields are public. They are written by the running
    /// thread, by StopProgram and by the synthesizer's event handlers.
    /// </summary>
    public class ProgramThread
    {
        /// <summary>
        /// Identifier given to the constructor. Within this class it is only stored.
        /// </summary>
        public string id = String.Empty;
        /// <summary>
        /// Top block of the script, stored when RunProgram starts. DoRunProgram works from its own
        /// uie argument and never changes this field.
        /// </summary>
        public UIElement ParentUie = null;
        /// <summary>
        /// Stop signal for the run. It is set true only in RunProgram. It is cleared in
        /// RunProgram's finally, by StopProgram and by a stop block. DoRunProgram returns at once
        /// while it is false, so the rest of the chain is skipped. Each wait loop checks it before
        /// every 20 ms sleep, so a stop takes effect within one pause. A call that blocks, such as
        /// a synchronous sound, finishes first.
        /// </summary>
        public bool IsRunning = false;
        /// <summary>
        /// Restarted when a run starts and by the ResetTimer block. It is passed to
        /// sensorReadings.GetValueForType on every sensing evaluation, so readings there are
        /// measured from the last restart.
        /// </summary>
        public Stopwatch Stopwatch = new Stopwatch();
        public bool Deleted = false;
        /// <summary>
        /// Derived from BottomLipOpen in the viseme handler as (BottomLipOpen - 5) * 2. It starts
        /// at 0, which matches the starting lip value of 5.
        /// </summary>
        public double MouthOpen = 0;
        /// <summary>
        /// Lip value set by the viseme handler. It ranges from 5 to 10 and starts at 5. It is
        /// passed to sensing evaluations together with MouthOpen and BottomLipOpen.
        /// </summary>
        public double TopLipOpen = 5;
        /// <summary>
        /// Lip value set by the viseme handler. It ranges from 5 to 10 and starts at 5. MouthOpen
        /// is computed from this field, not from the top lip.
        /// </summary>
        public double BottomLipOpen = 5;
        /// <summary>
        /// True from just before a prompt is queued in the private Speak until SpeakCompleted
        /// fires. SayUntilDone, DBFile, the ask blocks and the markup splitter poll it to wait for
        /// speech to end.
        /// </summary>
        public bool Speaking = false;

        /// <summary>
        /// Stores only the identifier. Running state is set up by RunProgram, not here.
        /// </summary>
        public ProgramThread(string id)
        {
            this.id = id;
        }

        /// <summary>
        /// Runs the whole script synchronously and returns only when the chain ends, a stop clears
        /// IsRunning, or a block throws. Blocks act directly on the passed model, lists, variables,
        /// synthesizer, player and port, so their changes stay visible to the caller afterwards.
        /// Both synthesizer handlers are attached for the length of this call.
        /// </summary>
        public void RunProgram(ProgramThreadSet programThreadSet, UIElement uie, Config config, Model currentModel, Model programModel, SensorReadings sensorReadings, List<Message> messages, List<Variable> variables, List<OhList> ohlists, NamedPipeServer<string> pipe, SerialPort port, SpeechSynthesizer speechSynthesizer, SoundPlayer soundPlayer, SpeechRecognizer speechRecognizer, Machine machine, Message message, Prosody prosody, Random random)
        {
            ParentUie = uie;

            // SpeakCompleted is what clears Speaking. Every waiting loop depends on it, so it has
            // to be attached before any block speaks. A synthesizer shared by several threads
            // raises this event on every attached instance for any prompt it completes.
            speechSynthesizer.SpeakCompleted += new EventHandler<SpeakCompletedEventArgs>(SpeechSynthesizer_SpeakCompleted);
            // Viseme events drive the lip fields while this run is active. Sensing blocks read
            // those fields through Evaluate.
            speechSynthesizer.VisemeReached += new EventHandler<VisemeReachedEventArgs>(SpeechSynthesizer_VisemeReached);

            // Must be set before DoRunProgram, which returns at once while the flag is false.
            IsRunning = true;
            // Restarting here makes timer readings start from zero for each run.
            Stopwatch.Restart();
            try
            {
                // Exceptions are not caught here. An unknown block type, a missing sound file or a
                // missing variable ends the run and reaches the caller after the finally block has
                // run.
                DoRunProgram(programThreadSet, uie, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
            }
            finally
            {
                // Cleared even when a block throws, so outside code never sees a finished run as
                // still running.
                IsRunning = false;

                // Removing a handler with a new delegate works because delegates that target the
                // same method on the same instance compare equal. A block that throws still ends
                // here, so the handlers never stay attached to the shared synthesizer.
                speechSynthesizer.SpeakCompleted -= new EventHandler<SpeakCompletedEventArgs>(SpeechSynthesizer_SpeakCompleted);
                speechSynthesizer.VisemeReached -= new EventHandler<VisemeReachedEventArgs>(SpeechSynthesizer_VisemeReached);
            }
        }

        /// <summary>
        /// Only clears the flag. Speech and sound already playing carry on. The running thread
        /// notices at its next check, leaves its loops, and every later DoRunProgram call returns
        /// without running anything.
        /// </summary>
        public void StopProgram()
        {
            IsRunning = false;
        }
        /// <summary>
        /// Cancels prompts one at a time until GetCurrentlySpokenPrompt returns null. Any queued
        /// prompt that becomes current is cancelled in turn. It acts on the whole synthesizer, so
        /// prompts from other threads that share it are stopped as well.
        /// </summary>
        public void StopSpeech(SpeechSynthesizer speechSynthesizer)
        {
            Prompt current = speechSynthesizer.GetCurrentlySpokenPrompt();
            while (current != null)
            {
                speechSynthesizer.SpeakAsyncCancel(current);
                current = speechSynthesizer.GetCurrentlySpokenPrompt();
            }
        }
        /// <summary>
        /// Runs one block and then, as its last step, the same method on the block's
        /// ChildBlockControl. A chain of N blocks is therefore N nested calls deep. Loop and branch
        /// bodies recurse into TopInsideBlockControl or BottomInsideBlockControl. The method does
        /// nothing for a null element, for an element without a block, or once IsRunning is false.
        /// If the element is not the control class its set type expects, the block and everything
        /// chained after it are skipped.
        /// </summary>
        private void DoRunProgram(ProgramThreadSet programThreadSet, UIElement uie, Config config, Model currentModel, Model programModel, SensorReadings sensorReadings, List<Message> messages, List<Variable> variables, List<OhList> ohlists, NamedPipeServer<string> pipe, SerialPort port, SpeechSynthesizer speechSynthesizer, SoundPlayer soundPlayer, SpeechRecognizer speechRecognizer, Machine machine, Message message, Prosody prosody, Random random)
        {
            if (uie != null && IsRunning)
            {
                // A null result means the element is not a block. The call then returns without
                // running it or its chain.
                Block block = BlockHelper.GetBlock(uie);
                if (block != null)
                {
                    // The block stays highlighted while it runs, including the whole body of a
                    // loop or branch. It is cleared before the call moves on to the child.
                    block.Highlighted = true;

                    // The optional pause before every block is given in seconds and converted to
                    // milliseconds with rounding. For example, 0.5 waits 500 ms, and 0.0004 rounds
                    // to 0, so no pause happens. The 20 ms polling lets a stop end the pause
                    // early.
                    if (config.WaitBetweenBlocks > 0 )
                    {
                        Stopwatch newWatch = new Stopwatch();
                        newWatch.Start();
                        while (newWatch.ElapsedMilliseconds < Convert.ToInt32(config.WaitBetweenBlocks * 1000) && IsRunning) Thread.Sleep(20);
                    }

                    // Each set type casts uie to its own control class. Inside it, the block type
                    // picks the action. An unknown type in any set throws and ends the run.
                    switch (block.BlockSetType)
                    {
                        case BlockSetType.Events:
                            {
                                BlockEventsControl blockControl = uie as BlockEventsControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {
                                        // Event trigger blocks and the remote control block have
                                        // no action when reached. Execution goes straight on to
                                        // their child.
                                        case BlockType.WhenFlagClicked:
                                        case BlockType.WhenGenericKeyPressed:
                                        case BlockType.WhenWordHeard:
                                        case BlockType.WhenIReceive:
                                        case BlockType.RemoteControl:
                                            break;
                                        // Sends the selected message and continues without
                                        // waiting.
                                        case BlockType.Broadcast:
                                            {
                                                BroadCast(false, messages, blockControl, config, currentModel, sensorReadings, variables, ohlists, pipe, speechRecognizer, machine, message, random);
                                                break;
                                            }
                                        // The same as Broadcast, except that BroadCast waits until
                                        // a local message is handled.
                                        case BlockType.BroadcastAndWait:
                                            {
                                                BroadCast(true, messages, blockControl, config, currentModel, sensorReadings, variables, ohlists, pipe, speechRecognizer, machine, message, random);
                                                break;
                                            }
                                        default:
                                            {
                                                // The message names both the set and the type so
                                                // that a script with an unsupported block can be
                                                // identified.
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    // Continues with the next block in the chain. The same step
                                    // ends every set below.
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        case BlockSetType.Control:
                            {
                                BlockControlControl blockControl = uie as BlockControlControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {
                                        // Waits for a number of seconds from the nested block or
                                        // the literal value.
                                        case BlockType.WaitForSecs:
                                            {
                                                // Seconds are multiplied by 1000 and rounded. For
                                                // example, 1.25 gives 1250 ms. A zero or negative
                                                // value means the polling loop below does not wait
                                                // at all.
                                                int delayInMSecs = Convert.ToInt32(EvaluateValue(blockControl.OperatorBlockControl, blockControl.ControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) * 1000);
                                                Stopwatch newWatch = new Stopwatch();
                                                newWatch.Start();
                                                while (newWatch.ElapsedMilliseconds < delayInMSecs  && IsRunning) Thread.Sleep(20);
                                                break;
                                            }
                                        case BlockType.RepeatTimes:
                                            {
                                                // Convert.ToInt32 rounds the count, so 2.5 runs
                                                // twice and 3.5 runs four times. Zero or a negative
                                                // count skips the body. A stop ends the loop.
                                                int times = Convert.ToInt32(EvaluateValue(blockControl.OperatorBlockControl, blockControl.ControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                for (int i = 0; i < times && IsRunning; i++)
                                                {
                                                    DoRunProgram(programThreadSet, blockControl.TopInsideBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                                    // The 20 ms pause after each pass keeps an empty
                                                    // body from spinning. It also adds time, so ten
                                                    // passes take at least 200 ms beyond the body
                                                    // itself.
                                                    Thread.Sleep(20);
                                                }
                                                break;
                                            }
                                        // Ends only when IsRunning is cleared. The child call
                                        // after the loop then returns at once, so blocks chained
                                        // below Forever never run.
                                        case BlockType.Forever:
                                            {
                                                while (IsRunning)
                                                {
                                                    DoRunProgram(programThreadSet, blockControl.TopInsideBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                                    Thread.Sleep(20);
                                                }
                                                break;
                                            }
                                        case BlockType.If:
                                            {
                                                // The condition is evaluated once. An empty
                                                // condition slot makes DoOperator throw, because
                                                // null matches none of its accepted types.
                                                if (DoOperator(blockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random)) DoRunProgram(programThreadSet, blockControl.TopInsideBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                                break;
                                            }
                                        case BlockType.IfElse:
                                            {
                                                // Exactly one of the two bodies runs, chosen by a
                                                // single evaluation. The chain below continues after
                                                // that body.
                                                if (DoOperator(blockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random))
                                                    DoRunProgram(programThreadSet, blockControl.TopInsideBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                                else
                                                    DoRunProgram(programThreadSet, blockControl.BottomInsideBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                                break;
                                            }
                                        // Re-evaluates the whole condition tree every 20 ms,
                                        // including any sensor or key reads inside it, until it is
                                        // true or the run stops.
                                        case BlockType.WaitUntil:
                                            {
                                                while (IsRunning && !DoOperator(blockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random)) Thread.Sleep(20);
                                                break;
                                            }
                                        // The condition is checked before each pass. If it is
                                        // already true on entry, the body never runs.
                                        case BlockType.RepeatUntil:
                                            {
                                                while (IsRunning && !DoOperator(blockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random))
                                                {
                                                    DoRunProgram(programThreadSet, blockControl.TopInsideBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                                    Thread.Sleep(20);
                                                }
                                                break;
                                            }
                                        // Choosing "all" stops the whole set of threads through
                                        // programThreadSet, which is also given the synthesizer
                                        // and player. Any other choice ends only this thread.
                                        // Either way IsRunning becomes false, so the chain below
                                        // does not run.
                                        case BlockType.GenericStop:
                                            {
                                                if (blockControl.SelectedStop == "all")
                                                    programThreadSet.StopProgramThreadSet(speechSynthesizer, soundPlayer);
                                                this.IsRunning = false;
                                                break;
                                            }
                                        default:
                                            {
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        // Motion blocks act on programModel. currentModel is used only as an input
                        // to evaluations.
                        case BlockSetType.Motion:
                            {
                                BlockMotionControl blockControl = uie as BlockMotionControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {

                                        // Passes the selected name and an evaluated amount to
                                        // ChangeColourBy.
                                        case BlockType.GenericChangeLED:
                                            {
                                                programModel.ChangeColourBy(blockControl.Selected, EvaluateValue(blockControl.OperatorBlockControl, blockControl.MotionValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // Passes the selected name and an evaluated value to
                                        // SetColour.
                                        case BlockType.GenericSetLED:
                                            {
                                                programModel.SetColour(blockControl.Selected, EvaluateValue(blockControl.OperatorBlockControl, blockControl.MotionValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // Uses only the selected name. No value slot is evaluated
                                        // for this block.
                                        case BlockType.SetLED:
                                            {
                                                programModel.SetColourByName(blockControl.Selected);
                                                break;
                                            }
                                        // If no position has the selected name, the block does
                                        // nothing, and its value slot is not evaluated either.
                                        case BlockType.GenericChangeMotor:
                                            {
                                                // The lookup is by the name chosen in the block.
                                                ModelPosition modelPosition = programModel.FindByName(blockControl.Selected);
                                                // ChangeBy gets the machine and the model's full
                                                // position list along with the evaluated amount.
                                                if (modelPosition != null) modelPosition.ChangeBy(EvaluateValue(blockControl.OperatorBlockControl, blockControl.MotionValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), machine, programModel.ModelPositions);
                                                break;
                                            }
                                        // Like GenericChangeMotor, an unknown position name skips
                                        // the block without error.
                                        case BlockType.GenericSetMotor:
                                            {
                                                ModelPosition modelPosition = programModel.FindByName(blockControl.Selected);
                                                if (modelPosition != null)
                                                {
                                                    // MoveTo gets the evaluated target together with the
                                                    // machine and all model positions.
                                                    modelPosition.MoveTo(EvaluateValue(blockControl.OperatorBlockControl, blockControl.MotionValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), machine, programModel.ModelPositions);
                                                }
                                                break;
                                            }
                                        // Sets a speed override on the named position. An unknown
                                        // name skips the block.
                                        case BlockType.GenericSpeed:
                                            {
                                                ModelPosition modelPosition = programModel.FindByName(blockControl.Selected);
                                                if (modelPosition != null) modelPosition.SetSpeedOverride(EvaluateValue(blockControl.OperatorBlockControl, blockControl.MotionValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // Sets an acceleration override on the named position. An
                                        // unknown name skips the block.
                                        case BlockType.GenericAcceleration:
                                            {
                                                ModelPosition modelPosition = programModel.FindByName(blockControl.Selected);
                                                if (modelPosition != null) modelPosition.SetAccelerationOverride(EvaluateValue(blockControl.OperatorBlockControl, blockControl.MotionValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        default:
                                            {
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        // Speech blocks share one synthesizer. Every new utterance first cancels
                        // whatever is being spoken.
                        case BlockSetType.Speech:
                            {
                                BlockSpeechControl blockControl = uie as BlockSpeechControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {
                                        // Cancels the synthesizer's current prompts, including
                                        // prompts started by other threads that share it.
                                        case BlockType.StopAllSpeech:
                                            {
                                                StopSpeech(speechSynthesizer);
                                                break;
                                            }
                                        // Does not wait for speech to end. The next block starts
                                        // right after a 20 ms pause. If that block also speaks,
                                        // StopSpeech cuts off this utterance.
                                        case BlockType.Say:
                                            {
                                                // The public Speak handles <sound> and {prosody}
                                                // markup in the evaluated text.
                                                Speak(port, speechSynthesizer, prosody, soundPlayer, EvaluateString(blockControl.OperatorBlockControl, blockControl.TextValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                Thread.Sleep(20);
                                                break;
                                            }
                                        case BlockType.SetVoice:
                                            {
                                                // The voice is matched by part of its name. See
                                                // SetVoice.
                                                SetVoice(speechSynthesizer, blockControl.Selected);
                                                break;
                                            }
                                        case BlockType.SetProsody:
                                            {
                                                // Selected chooses pitch, rate or volume, and the
                                                // evaluated text becomes that setting's value. The
                                                // value lasts for later prompts in this run.
                                                SetProsody(prosody, blockControl.Selected, EvaluateString(blockControl.OperatorBlockControl, blockControl.TextValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // Like Say, but the block waits on Speaking, so the chain
                                        // resumes only after SpeakCompleted or a stop.
                                        case BlockType.SayUntilDone:
                                            {
                                                Speak(port, speechSynthesizer, prosody, soundPlayer, EvaluateString(blockControl.OperatorBlockControl, blockControl.TextValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                while (IsRunning && Speaking) Thread.Sleep(20);
                                                break;
                                            }
                                        // Selected is the phrase file. The text slot gives the set
                                        // and the parameter slot gives the parameter used to
                                        // filter phrases.
                                        case BlockType.DBFile:
                                            {
                                                // DBSpeak may find no phrase. Speaking then stays as
                                                // it was, and the following loop does not wait.
                                                DBSpeak(port, speechSynthesizer, prosody, soundPlayer, blockControl.Selected, EvaluateString(blockControl.OperatorBlockControl, blockControl.TextValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), EvaluateString(blockControl.ParameterBlockControl, blockControl.ParameterValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), random);
                                                while (IsRunning && Speaking) Thread.Sleep(20);
                                                break;
                                            }
                                        default:
                                            {
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        // Sound blocks use the single player, so starting a sound stops the one
                        // already playing.
                        case BlockSetType.Sound:
                            {
                                BlockSoundControl blockControl = uie as BlockSoundControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {
                                        // Starts the sound and continues at once. A missing file
                                        // throws and ends the run.
                                        case BlockType.PlaySound:
                                            {
                                                PlaySound(soundPlayer, blockControl.SelectedSound.ToString(), false);
                                                break;
                                            }
                                        // Blocks this thread until the sound finishes. A stop
                                        // signal does not interrupt it.
                                        case BlockType.PlaySoundUntilDone:
                                            {
                                                PlaySound(soundPlayer, blockControl.SelectedSound.ToString(), true);
                                                break;
                                            }
                                        // Stops the player, which every thread sharing it uses.
                                        case BlockType.StopAllSounds:
                                            {
                                                soundPlayer.Stop();
                                                break;
                                            }
                                        default:
                                            {
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        case BlockSetType.Sensing:
                            {
                                BlockSensingControl blockControl = uie as BlockSensingControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {
                                        // Restarts only this thread's timer, which later sensing
                                        // reads measure from.
                                        case BlockType.ResetTimer:
                                            {
                                                Stopwatch.Restart();
                                                break;
                                            }
                                        // Speaks the question from a nested block or from the
                                        // literal text, then waits for the speech to finish.
                                        case BlockType.AskAndWait:
                                            {
                                                // A nested block wins over the literal text. Its
                                                // result is turned into a string before it is
                                                // spoken.
                                                if (blockControl.OperatorBlockControl != null)
                                                {
                                                    object value = Evaluate(blockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                                    Speak(port, speechSynthesizer, prosody, soundPlayer, VariableHelper.GetString(value));
                                                }
                                                else
                                                    Speak(port, speechSynthesizer, prosody, soundPlayer, blockControl.TextValue);
                                                while (IsRunning && Speaking) Thread.Sleep(20);
                                                // This class never clears Asking, so the loop below
                                                // ends only when other code clears it or the run
                                                // stops.
                                                sensorReadings.Asking = true;
                                                while (IsRunning && sensorReadings.Asking) Thread.Sleep(20);
                                                break;
                                            }
                                        // Instead of listening, this block stores an explanatory
                                        // answer when speech is turned off or no recognizer
                                        // exists. The script then continues without asking.
                                        case BlockType.AskAndListen:
                                            {
                                                // This check comes before the null check, so with
                                                // speech turned off the recognizer is never used.
                                                if (!config.SpeechOn)
                                                    sensorReadings.Answer = "Turn speech on?";
                                                else if (speechRecognizer == null)
                                                    sensorReadings.Answer = "Speechrecognizer is not running.  Please restart the program.";
                                                else
                                                {
                                                    // Listening is set before the recognizer restarts
                                                    // and the question is spoken. It is cleared only
                                                    // after a word arrives or the run stops.
                                                    sensorReadings.Listening = true;
                                                    // The recognizer is restarted before the question is
                                                    // spoken.
                                                    speechRecognizer.Restart();
                                                    // The question text is chosen in the same way as in
                                                    // AskAndWait.
                                                    if (blockControl.OperatorBlockControl != null)
                                                    {
                                                        object value = Evaluate(blockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                                        Speak(port, speechSynthesizer, prosody, soundPlayer, VariableHelper.GetString(value));
                                                    }
                                                    else
                                                        Speak(port, speechSynthesizer, prosody, soundPlayer, blockControl.TextValue);
                                                    while (IsRunning && Speaking) Thread.Sleep(20);
                                                    // An empty word counts as no answer yet, so the loop
                                                    // keeps reading until the recognizer returns text.
                                                    string word = string.Empty;
                                                    // A stop ends the wait early. The answer then keeps
                                                    // the empty string.
                                                    while (IsRunning && string.IsNullOrEmpty(word)) 
                                                    {
                                                        // Polled every 20 ms. A null or empty result keeps
                                                        // the loop going.
                                                        word = speechRecognizer.ReadSpeech();
                                                        Thread.Sleep(20);
                                                    }
                                                    // Cleared on both outcomes, a word or a stop, before
                                                    // the answer is stored.
                                                    sensorReadings.Listening = false;
                                                    // The stored answer is what the script can read back
                                                    // through sensing.
                                                    sensorReadings.Answer = word;
                                                }
                                                break;
                                            }
                                        default:
                                            {
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        // Data blocks find variables and lists by the selected name. A missing one
                        // skips the block without error, unlike Evaluate, which throws for a
                        // missing variable or list.
                        case BlockSetType.Data:
                            {
                                BlockDataControl blockControl = uie as BlockDataControl;
                                if (blockControl != null)
                                {
                                    switch (block.BlockType)
                                    {

                                        // The amount is evaluated as a number and passed to
                                        // AddToValue.
                                        case BlockType.GenericChangeVariable:
                                            {
                                                Variable var = VariableHelper.GetVariable(variables, blockControl.Selected);
                                                if (var != null) var.AddToValue(EvaluateValue(blockControl.OperatorBlockControl, blockControl.ValueValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // The value is stored in its string form even when it is
                                        // numeric. For example, an evaluated 3 is stored as
                                        // VariableHelper.GetString(3).
                                        case BlockType.GenericSetVariable:
                                            {
                                                Variable var = VariableHelper.GetVariable(variables, blockControl.Selected);
                                                if (var != null) var.Value = EvaluateString(blockControl.OperatorBlockControl, blockControl.ValueValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                                break;
                                            }
                                        // The item to add is evaluated as a string.
                                        case BlockType.GenericAddToList:
                                            {
                                                OhList list = ListHelper.GetList(ohlists, blockControl.Selected);
                                                if (list != null) list.AddToList(EvaluateString(blockControl.OperatorBlockControl, blockControl.ValueValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // The position is evaluated as a string and passed
                                        // unchanged to DeleteFromList.
                                        case BlockType.GenericDeleteOfList:
                                            {
                                                OhList list = ListHelper.GetList(ohlists, blockControl.Selected);
                                                if (list != null) list.DeleteFromList(EvaluateString(blockControl.PositionBlockControl, blockControl.Position, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // The position and the item are both evaluated as strings.
                                        // The position is evaluated first.
                                        case BlockType.GenericInsertAtOfList:
                                            {
                                                OhList list = ListHelper.GetList(ohlists, blockControl.Selected);
                                                if (list != null) list.InsertInList(EvaluateString(blockControl.PositionBlockControl, blockControl.Position, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), EvaluateString(blockControl.OperatorBlockControl, blockControl.ValueValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        // Like insert, the position and the new item are passed to
                                        // ReplaceInList as strings.
                                        case BlockType.GenericReplaceItemOfWithList:
                                            {
                                                OhList list = ListHelper.GetList(ohlists, blockControl.Selected);
                                                if (list != null) list.ReplaceInList(EvaluateString(blockControl.PositionBlockControl, blockControl.Position, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), EvaluateString(blockControl.OperatorBlockControl, blockControl.ValueValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                                break;
                                            }
                                        default:
                                            {
                                                throw new ApplicationException("Unknown blocktype " + block.BlockSetType + ":" + block.BlockType);
                                            }
                                    }
                                    block.Highlighted = false;
                                    DoRunProgram(programThreadSet, blockControl.ChildBlockControl, config, currentModel, programModel, sensorReadings, messages, variables, ohlists, pipe, port, speechSynthesizer, soundPlayer, speechRecognizer, machine, message, prosody, random);
                                };
                                break;
                            }
                        default:
                            // An unknown set type throws before the child is reached, which ends
                            // the run.
                            throw new ApplicationException("Unknown blocksettype" + block.BlockSetType);
                    }
                    // Clears the highlight when the cast above failed, because none of the set
                    // cases cleared it then.
                    block.Highlighted = false;
                }
            }
        }
        /// <summary>
        /// Returns the truth value of a condition slot. It accepts operator blocks, key-press and
        /// boolean-input sensing blocks, and the list-contains block. Anything else, including
        /// null, throws. Not uses only the right slot. And and Or use the non-short-circuit
        /// operators &amp; and |, so both sides are always evaluated, including any sensor reads
        /// they make.
        /// </summary>
        private bool DoOperator(object value, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            BlockOperatorsControl blockControl = value as BlockOperatorsControl;
            if (blockControl != null)
            {
                // Logic operators return here. Any other operator type falls through to the
                // comparison branch below.
                switch (blockControl.Block.BlockType)
                {
                    case BlockType.Not:
                        return !DoOperator(blockControl.RightOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                    case BlockType.And:
                        return DoOperator(blockControl.LeftOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) & DoOperator(blockControl.RightOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                    case BlockType.Or:
                        return DoOperator(blockControl.LeftOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) | DoOperator(blockControl.RightOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                }
            }
            // Comparisons evaluate each side from a nested block when one is present, or otherwise
            // from the literal test value. Both sides are then converted to doubles.
            if (blockControl != null)
            {
                object leftControlValue = null;
                if (blockControl.LeftOperatorBlockControl != null) leftControlValue = Evaluate(blockControl.LeftOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                else leftControlValue = Evaluate(blockControl.LeftTestValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                double dblLeftControlValue = VariableHelper.GetValue(leftControlValue);

                object rightControlValue = null;
                if (blockControl.RightOperatorBlockControl != null) rightControlValue = Evaluate(blockControl.RightOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                else rightControlValue = Evaluate(blockControl.RightTestValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                double dblRightControlValue = VariableHelper.GetValue(rightControlValue);

                switch (blockControl.Block.BlockType)
                {
                    // Numeric comparison of the two converted values. The other ordering operators
                    // below work the same way.
                    case BlockType.GreaterThan:
                        {
                            return (dblLeftControlValue > dblRightControlValue);
                        }
                    case BlockType.GreaterThanEqualTo:
                        {
                            return (dblLeftControlValue >= dblRightControlValue);
                        }
                    case BlockType.LessThan:
                        {
                            return (dblLeftControlValue < dblRightControlValue);
                        }
                    case BlockType.LessThanEqualTo:
                        {
                            return (dblLeftControlValue <= dblRightControlValue);
                        }
                    case BlockType.EqualTo:
                        {
                            // When both raw values are strings, they are compared as strings,
                            // which is case-sensitive, so "abc" and "ABC" are unequal. In any
                            // other case the numbers are compared, so a string "3" and a double 3
                            // are compared as numbers.
                            if (leftControlValue.GetType() == typeof(string) && rightControlValue.GetType() == typeof(string))
                                return ((string)leftControlValue == (string)rightControlValue);
                            else
                                return (dblLeftControlValue == dblRightControlValue);
                        }
                    default:
                        {
                            // Reached for any operator block that is neither logic nor comparison.
                            throw new ApplicationException("Unknown blocktype " + blockControl.Block.BlockType); 
                        }
                }
            }
            BlockSensingControl sensorBlockControl = value as BlockSensingControl;
            if (sensorBlockControl != null)
            {
                switch (sensorBlockControl.Block.BlockType)
                {
                    // True while the selected key is down, as reported by sensorReadings.
                    case BlockType.GenericKeyPress:
                        return sensorReadings.IsKeyDown(sensorBlockControl.Selected);
                    case BlockType.GenericBooleanInput:
                        // Treats the reading as true from 5 upward. For example, 4.9 is false and
                        // 5 is true.
                        return sensorReadings.GetInput(machine, sensorBlockControl.Selected, true) >= 5;
                    default:
                        {
                            throw new ApplicationException("Unknown blocktype " + sensorBlockControl.Block.BlockType); 
                        }

                }
            }
            BlockDataControl listBlockControl = value as BlockDataControl;
            if (listBlockControl != null)
            {
                switch (listBlockControl.Block.BlockType)
                {
                    // A missing list gives false here instead of throwing.
                    case BlockType.GenericListContains:
                        {
                            OhList list = ListHelper.GetList(ohlists, listBlockControl.Selected);
                            if (list != null) return list.IsInList(EvaluateString(listBlockControl.OperatorBlockControl, listBlockControl.ValueValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                            return false;
                        }
                    default:
                        {
                            throw new ApplicationException("Unknown blocktype " + listBlockControl.Block.BlockType); 
                        }
                }
            }
            // Reached when the value is none of the three accepted block kinds.
            throw new ApplicationException("Operator must be of operator, sensing or list type");                   
        }
        /// <summary>
        /// A nested block in the slot wins over the literal. Only when objValue is null is the
        /// literal number used. The result goes through Evaluate, so a NaN literal becomes 0, and
        /// is then converted to a double by VariableHelper.GetValue.
        /// </summary>
        private double EvaluateValue(object objValue, double dblValue, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            object value = null;
            if (objValue != null) value = Evaluate(objValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            else value = Evaluate(dblValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            return VariableHelper.GetValue(value);
        }
        /// <summary>
        /// Used by the arithmetic operators. A plain double passes through Evaluate's final branch,
        /// which turns NaN into 0.0, before the conversion.
        /// </summary>
        private double EvaluateValue(double dblValue, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            object value = Evaluate(dblValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            return VariableHelper.GetValue(value);
        }
        /// <summary>
        /// The same choice as the other overload, with a string literal as the fallback. The result
        /// is always converted to a number.
        /// </summary>
        private double EvaluateValue(object objValue, string strValue, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            object value = null;
            if (objValue != null) value = Evaluate(objValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            else value = Evaluate(strValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            return VariableHelper.GetValue(value);
        }
        /// <summary>
        /// The same slot rule, nested block first and literal second, but the result is converted
        /// to text with VariableHelper.GetString.
        /// </summary>
        private string EvaluateString(object objValue, string strValue, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            object value = null;
            if (objValue != null) value = Evaluate(objValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            else value = Evaluate(strValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
            return VariableHelper.GetString(value);
        }
        /// <summary>
        /// Returns the raw value of a slot. For sensing blocks it asks sensorReadings. For data
        /// blocks it returns a variable's value, list text, a list item or the list length. For
        /// operator blocks it returns a joined string or a number. Any other object is returned as
        /// it is, except that a NaN double becomes 0.0 and null becomes 0. Unknown data or operator
        /// types and missing variables or lists throw.
        /// </summary>
        private object Evaluate(object value, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            BlockSensingControl sensorBlockControl = value as BlockSensingControl;
            if (sensorBlockControl != null)
            {
                string text = string.Empty;
                switch (sensorBlockControl.Block.BlockType)
                {
                    // Only these sensing types take a text argument, read from a nested block or
                    // the literal text. All other sensing types get an empty string.
                    case BlockType.SaturationX:
                    case BlockType.SaturationY:
                    case BlockType.ColourName:
                    case BlockType.Webservice:
                    case BlockType.I2CInput:
                        if (sensorBlockControl.OperatorBlockControl != null)
                        {
                            object evalValue = Evaluate(sensorBlockControl.OperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                            text = VariableHelper.GetString(evalValue);
                        }
                        else
                            text = sensorBlockControl.TextValue;
                        break;
                }
                // Gives the sensing lookup this thread's timer and current lip values, so mouth
                // readings reflect this run's speech events.
                object dblValue = sensorReadings.GetValueForType(sensorBlockControl.Block, sensorBlockControl.Selected, text, currentModel, Stopwatch, MouthOpen, TopLipOpen, BottomLipOpen, speechRecognizer, machine, message, true);
                if (dblValue != null && dblValue.GetType() == typeof(double))
                    return (double)dblValue;
                else
                    return dblValue;
            }
            else
            {
                BlockDataControl listBlockControl = value as BlockDataControl;
                if (listBlockControl != null)
                {
                    switch (listBlockControl.Block.BlockType)
                    {
                        // A missing variable throws here and ends the run, whereas data command
                        // blocks skip a missing one.
                        case BlockType.GenericVariable:
                            {
                                Variable variable = VariableHelper.GetVariable(variables, listBlockControl.Selected);
                                if (variable != null)
                                {
                                    return variable.Value;
                                }
                                else throw new ApplicationException("Can't find variable " + listBlockControl.Selected);
                            }
                        // Returns what GetAllFromList produces with a single space as its
                        // argument.
                        case BlockType.GenericList:
                            {
                                OhList list = ListHelper.GetList(ohlists, listBlockControl.Selected);
                                if (list != null)
                                {
                                    return list.GetAllFromList(" ");
                                }
                                else throw new ApplicationException("Can't find list " + listBlockControl.Selected);
                            }
                        // The position is evaluated as a string and given to GetFromList
                        // unchanged.
                        case BlockType.GenericItemOfList:
                            {
                                OhList list = ListHelper.GetList(ohlists, listBlockControl.Selected);
                                if (list != null)
                                {
                                    return list.GetFromList(EvaluateString(listBlockControl.PositionBlockControl, listBlockControl.Position, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random));
                                }
                                else throw new ApplicationException("Can't find list " + listBlockControl.Selected);
                            }
                        // Returns whatever GetLengthOfList gives for the named list.
                        case BlockType.GenericLengthOfList:
                            {
                                OhList list = ListHelper.GetList(ohlists, listBlockControl.Selected);
                                if (list != null)
                                {
                                    return list.GetLengthOfList();
                                }
                                else throw new ApplicationException("Can't find list " + listBlockControl.Selected);
                            }
                        default:
                            {
                                throw new ApplicationException("Unknown blocktype " + listBlockControl.Block.BlockType);
                            }
                    }
                }
                else
                {
                    // Operator blocks reached here are the value-producing ones. The logic and
                    // comparison types are handled by DoOperator and would throw in this switch.
                    BlockOperatorsControl blockControl = value as BlockOperatorsControl;
                    if (blockControl != null)
                    {
                        // Both sides are always evaluated before the type is checked, even for
                        // Round, which uses only the left side. Each side comes from a nested
                        // block or a literal test value.
                        double dblLeftControlValue = double.NaN;
                        object leftControlValue;
                        if (blockControl.LeftOperatorBlockControl != null) leftControlValue = Evaluate(blockControl.LeftOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                        else leftControlValue = Evaluate(blockControl.LeftTestValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                        dblLeftControlValue = VariableHelper.GetValue(leftControlValue);

                        double dblRightControlValue = double.NaN;
                        object rightControlValue;
                        if (blockControl.RightOperatorBlockControl != null) rightControlValue = Evaluate(blockControl.RightOperatorBlockControl, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                        else rightControlValue = Evaluate(blockControl.RightTestValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                        dblRightControlValue = VariableHelper.GetValue(rightControlValue);

                        switch (blockControl.Block.BlockType)
                        {
                            // Join works on the raw values, not the doubles. For example, "ab"
                            // joined with 3 gives "ab" followed by GetString(3).
                            case BlockType.Join:
                                {
                                    string text = VariableHelper.GetString(leftControlValue);
                                    text += VariableHelper.GetString(rightControlValue);
                                    return text;
                                }
                            // Bounds are scaled by 10 so the result has one decimal place. Bounds
                            // 1 and 3 become Next(10, 30), which returns 10 to 29, so the result
                            // is 1.0 to 2.9. Reversed bounds are swapped. Equal bounds such as 2
                            // and 2 give 2.0. A bound like 1.25 scales to 12.5, which does not
                            // parse as an integer, so the result stays 0.
                            case BlockType.PickRandom:
                                {
                                    double result = 0;
                                    double dblStart = EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) * 10;
                                    double dblEnd = EvaluateValue(dblRightControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) * 10;
                                    int start = 0;
                                    int end = 0;
                                    // The scaled doubles go through their string form to become
                                    // integers. Parsing fails unless the scaled value is a whole
                                    // number.
                                    if (Int32.TryParse(dblStart.ToString(), out start) && Int32.TryParse(dblEnd.ToString(), out end))
                                    {
                                        if (start > end)
                                            result = random.Next(end, start);
                                        else
                                            result = random.Next(start, end);
                                    }
                                    return result / 10;
                                }
                            // Each side passes through EvaluateValue, so a NaN side counts as 0
                            // before adding.
                            case BlockType.Plus:
                                {
                                    return EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) + EvaluateValue(dblRightControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                }
                            // Only the left side counts. Convert.ToInt32 rounds halves to the even
                            // number, so 2.5 gives 2 and 3.5 gives 4.
                            case BlockType.Round:
                                {
                                    double dblLeft = EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                    return (double)Convert.ToInt32(dblLeft);
                                }
                            // Left minus right, with NaN sides counted as 0.
                            case BlockType.Minus:
                                {
                                    return EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) - EvaluateValue(dblRightControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                }
                            // Product of both sides, with NaN sides counted as 0.
                            case BlockType.Multiply:
                                {
                                    return EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) * EvaluateValue(dblRightControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                }
                            // A zero divisor gives 0, and the left side is not evaluated in that
                            // case. For example, 6 / 0 gives 0 and 6 / 4 gives 1.5.
                            case BlockType.Divide:
                                {
                                    double rightValue = EvaluateValue(dblRightControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                    if (rightValue == 0) return 0d;
                                    return EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) / rightValue;
                                }
                            // The C# remainder on doubles keeps the sign of the left side. For
                            // example, -7 mod 3 gives -1 and 7.5 mod 2 gives 1.5.
                            case BlockType.Mod:
                                {
                                    return EvaluateValue(dblLeftControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random) % EvaluateValue(dblRightControlValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                                }
                            default:
                                {
                                    throw new ApplicationException("Unknown blocktype " + blockControl.Block.BlockType);
                                }
                        }
                    }
                }
                // Literal values from slots land here, as do objects that are not blocks.
                if (value != null)
                {
                    if (value.GetType() == typeof(double))
                    {
                        if (Double.IsNaN((double)value))
                            return 0.0;
                        else
                            return value;
                    }
                    else
                        return value;
                }
                else
                    return 0d;
            }
        }

        /// <summary>
        /// Splits text on the first '&lt;' and the first '&gt;'. The text before '&lt;' is spoken
        /// to the end, the name between them is played as a .wav file synchronously, and the rest
        /// is handled by calling this method again. For example, "Hi &lt;beep&gt; there" speaks "Hi
        /// ", plays beep.wav, then processes " there". Text without both brackets goes straight to
        /// the private Speak.
        /// </summary>
        public void Speak(SerialPort port, SpeechSynthesizer speechSynthesizer, Prosody prosody, SoundPlayer soundPlayer, string what)
        {
            int indexLeftBracket = -1;
            int indexRightBracket = -1;
            if (what.Contains("<")) indexLeftBracket = what.IndexOf("<");
            if (what.Contains(">")) indexRightBracket = what.IndexOf(">");
            // Both characters must be present. A lone '<' or '>' is spoken as ordinary text.
            if (indexRightBracket != -1 && indexLeftBracket != -1)
            {  
                // If '>' comes before '<', the Substring calls throw. A missing sound file throws
                // as well. Either way the catch below handles it.
                try
                {
                    // Nothing is spoken before the sound when '<' is the first character.
                    if (indexLeftBracket > 0)
                    {
                        Speak(port, speechSynthesizer, prosody, what.Substring(0, indexLeftBracket));
                        while (IsRunning && Speaking) Thread.Sleep(20);
                    }
                    // Empty brackets "<>" play nothing.
                    if (indexRightBracket - indexLeftBracket > 1)
                        PlaySound(soundPlayer, what.Substring(indexLeftBracket + 1, indexRightBracket - indexLeftBracket - 1), true);
                    // The remainder is processed only when at least two characters follow '>'.
                    if (indexRightBracket < (what.Length - 2))
                        Speak(port, speechSynthesizer, prosody, soundPlayer, what.Substring(indexRightBracket + 1));
                }
                catch(Exception)
                {
                    // Speaks the entire original text, markup included. Any part already spoken
                    // before the failure is heard again.
                    Speak(port, speechSynthesizer, prosody, what);
                }

            }
            else
                Speak(port, speechSynthesizer, prosody, what);
        }
        /// <summary>
        /// Matches case-insensitively on part of the installed voice names. Each match is selected
        /// in turn, so the last matching voice wins. No match leaves the voice unchanged, and an
        /// empty name matches every voice.
        /// </summary>
        private void SetVoice(SpeechSynthesizer speechSynthesizer, string voiceName)
        {
            foreach (InstalledVoice voice in speechSynthesizer.GetInstalledVoices())
            {
                if (voice.VoiceInfo.Name.ToUpper().Contains(voiceName.ToUpper()))
                    speechSynthesizer.SelectVoice(voice.VoiceInfo.Name);
            }
        }
        /// <summary>
        /// Keys are case-sensitive. Any other type is ignored, and the prosody object keeps its
        /// values.
        /// </summary>
        private void SetProsody(Prosody prosody, string prosodyType, string val)
        {
            switch (prosodyType)
            {
                case "pitch":
                    {
                        prosody.Pitch = val;
                        break;
                    }
                case "rate":
                    {
                        prosody.Rate = val;
                        break;
                    }
                case "volume":
                    {
                        prosody.Volume = val;
                        break;
                    }
            }
        }
        /// <summary>
        /// Chooses a phrase from the file in two filtering passes, first by set and then by
        /// parameter, and speaks one surviving phrase picked at random. An empty set or parameter
        /// keeps every entry at that stage. If nothing survives, nothing is spoken and Speaking is
        /// left as it was.
        /// </summary>
        public void DBSpeak(SerialPort port, SpeechSynthesizer speechSynthesizer, Prosody prosody, SoundPlayer soundPlayer, string fileName, string set, string parameter, Random random)
        {
            List<SpeechDB> speechSet = SpeechDBHelper.GetSpeechSet(fileName);
            List<SpeechDB> results = new List<SpeechDB>();
            List<SpeechDB> resultsParams = new List<SpeechDB>();

            SpeechDB speech;
            if (string.IsNullOrEmpty(set))
            {
                foreach (SpeechDB check in speechSet)
                {
                    speech = check;
                    results.Add(speech);
                }
            }
            else
            {
                // A numeric set keeps the entries whose SetVal is nearest to it, and ties are all
                // kept. For example, set 7 with values 5, 8 and 9 gives distances 2, 1 and 2, so
                // only the entry with 8 remains.
                double number = 0;
                if (double.TryParse(set, out number))
                {
                    // The first loop finds the smallest distance and the second collects every
                    // entry at that distance, so it takes two passes over the set.
                    double closest = Double.MaxValue;
                    foreach (SpeechDB check in speechSet)
                    {
                        speech = check;
                        double diff = Math.Abs(number - speech.SetVal(number));
                        if (diff < closest) closest = diff;
                    }
                    foreach (SpeechDB check in speechSet)
                    {
                        speech = check;
                        double diff = Math.Abs(number - speech.SetVal(number));
                        if (diff == closest)
                            results.Add(speech);
                    }
                }
                else
                {
                    // A text set keeps entries whose Set matches it case-insensitively, as well as
                    // entries with an empty Set, which match any set.
                    foreach (SpeechDB check in speechSet)
                    {
                        speech = check;
                        if (string.IsNullOrEmpty(speech.Set) || speech.Set.ToUpper() == set.ToUpper())
                            results.Add(speech);
                    }
                }
            }
            if (string.IsNullOrEmpty(parameter))
            {
                foreach (SpeechDB check in results)
                {
                    speech = check;
                    resultsParams.Add(speech);
                }
            }
            else
            {
                // The parameter stage filters the set results with the same rules: nearest
                // ParameterVal for a number, otherwise a case-insensitive match or an empty
                // Parameter.
                double number = 0;
                if (double.TryParse(parameter, out number))
                {
                    double closest = Double.MaxValue;
                    foreach (SpeechDB check in results)
                    {
                        speech = check;
                        double diff = Math.Abs(number - speech.ParameterVal(number));
                        if (diff < closest) closest = diff;
                    }
                    foreach (SpeechDB check in results)
                    {
                        speech = check;
                        double diff = Math.Abs(number - speech.ParameterVal(number));
                        if (diff == closest)
                            resultsParams.Add(speech);
                    }
                }
                else
                {
                    foreach (SpeechDB check in results)
                    {
                        speech = check;
                        if (string.IsNullOrEmpty(speech.Parameter) || speech.Parameter.ToUpper() == parameter.ToUpper())
                            resultsParams.Add(speech);
                    }
                }
            }
            // Phrases go through the public Speak, so <sound> and {prosody} markup inside them
            // works. A phrase with empty text is not spoken.
            if (resultsParams.Count > 0)
            {
                SpeechDB phrase = GetOneFromSpeechSet(resultsParams, random);
                if (phrase != null && !string.IsNullOrEmpty(phrase.Phrase))
                    Speak(port, speechSynthesizer, prosody, soundPlayer, phrase.Phrase);
            }

        }
        /// <summary>
        /// Builds the path from the sound folder and the name, adding ".wav" unless the path
        /// already ends with it. The check is case-sensitive, so "x.WAV" becomes "x.WAV.wav". The
        /// current sound is stopped first because the player is shared. SoundLocation is reassigned
        /// only when it differs. A missing file throws with the name that was given.
        /// </summary>
        public void PlaySound(SoundPlayer soundPlayer, string fileName, bool waitUntilDone)
        {
            string path = System.IO.Path.Combine(UtilsHelper.GetSoundPath(), fileName);
            if (!path.EndsWith(".wav")) path += ".wav";
            if (System.IO.File.Exists(path))
            {
                soundPlayer.Stop();
                if (soundPlayer.SoundLocation != path) soundPlayer.SoundLocation = path;
                // PlaySync blocks this thread until the sound ends. Play returns at once.
                if (waitUntilDone) soundPlayer.PlaySync(); else soundPlayer.Play();
            }
            else throw new ApplicationException(fileName + " is missing");
        }
        /// <summary>
        /// Picks uniformly. Next(count) returns 0 to count - 1, so every entry is a valid index. An
        /// empty list gives null.
        /// </summary>
        private SpeechDB GetOneFromSpeechSet(List<SpeechDB> speechSet, Random random)
        {
            if (speechSet.Count > 0)
            {
                int number = random.Next(speechSet.Count);
                return speechSet[number];
            }
            return null;
        }

        #region RemoteControl
        /// <summary>
        /// Handles only the first message whose name matches the selected key, ignoring case. No
        /// match does nothing. A message with a Path is passed on through Message.Broadcast with
        /// the shared path, the evaluated word, the remote ID and the pipe, and no waiting is done.
        /// A local message that is already Active is left alone, even in wait mode.
        /// </summary>
        private void BroadCast(bool wait, List<Message> messages, BlockEventsControl bec, Config config, Model currentModel, SensorReadings sensorReadings, List<Variable> variables, List<OhList> ohlists, NamedPipeServer<string> pipe, SpeechRecognizer speechRecognizer, Machine machine, Message message, Random random)
        {
            foreach(Message check in messages)
            {
                if (check.Name.ToUpper() == bec.SelectedKey.ToUpper())
                {
                    if (!string.IsNullOrEmpty(check.Path))
                        check.Broadcast(config.SharedMessagePath, EvaluateString(bec.OperatorBlockControl, bec.WordValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random), config.RemoteControlID, pipe, check.Name);
                    else if (!(check.State == Message.MessageState.Active))
                    {
                        // Marks the message Active, then sets its parameter and ID. Nothing in
                        // this class sets it back to None.
                        check.State = Message.MessageState.Active;
                        check.Parameter = EvaluateString(bec.OperatorBlockControl, bec.WordValue, currentModel, sensorReadings, variables, ohlists, speechRecognizer, machine, message, random);
                        check.Id = config.RemoteControlID;
                    
                        // In wait mode, polls until other code returns the message to None or the
                        // run stops.
                        while (wait && IsRunning && !(check.State == Message.MessageState.None)) 
                             Thread.Sleep(20);
                    }
                    break;
                }
            }
        }
        #endregion
        #region TTS
        /// <summary>
        /// Starts one prompt asynchronously after cancelling any current speech. SSML is used when
        /// any prosody value is set or the text contains both '{' and '}'. Otherwise the text is
        /// spoken as it is. When a serial port is configured, the raw text, markup included, is
        /// also written to it.
        /// </summary>
        private void Speak(SerialPort port, SpeechSynthesizer speechSynthesizer, Prosody prosody, string what)
        {
            StopSpeech(speechSynthesizer);
            // Speaking is set before SpeakAsync is called, so a very short prompt that completes
            // at once still clears it.
            Speaking = true;
            if (!string.IsNullOrEmpty(prosody.Pitch) || !string.IsNullOrEmpty(prosody.Rate) || !string.IsNullOrEmpty(prosody.Volume) || (what.Contains("{") && what.Contains("}")))
            {
                // The language attribute comes from the current voice's culture, so SSML follows
                // whichever voice SetVoice selected.
                string comp = @"<speak version=""1.0"" ";
                comp += @"xmlns=""http://www.w3.org/2001/10/synthesis"" xml:lang=""" + speechSynthesizer.Voice.Culture.ToString() +  @""">";
                // The text is escaped for XML; the {…} markup holds no character that changes.
                comp += ProsodySpeak(speechSynthesizer, prosody, System.Security.SecurityElement.Escape(what));
                comp += @"</speak>";
                // The SSML path also returns at once. Speaking is cleared later by SpeakCompleted,
                // just as on the plain path.
                speechSynthesizer.SpeakSsmlAsync(comp);
            }
            else
                speechSynthesizer.SpeakAsync(what);
            // The serial line gets the text exactly as given, before any escaping or prosody
            // markup.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.LocationComPort)) SerialSpeech(port, what);
        }
        /// <summary>
        /// Writes a line only when a port is configured, the port object exists and it is open. Any
        /// exception is discarded, so a serial fault never stops speech or the script.
        /// </summary>
        private void SerialSpeech(SerialPort port, string what)
        {
            try
            {
                if (!string.IsNullOrEmpty(Properties.Settings.Default.LocationComPort))
                { 
                    if (port != null && port.IsOpen) port.WriteLine(what);
                }
            }
            catch (Exception)
            {}

        }
        /// <summary>
        /// Turns the first {...} segment into a prosody element, keeps the text before it
        /// unwrapped, and handles the rest by calling itself again. Parts inside the braces are
        /// split on ':'. The first part is the pitch, the second is the rate when there are at
        /// least three parts, the third is the volume when there are at least four, and the last
        /// part is the spoken text. The default rate is "1" and the default volume is "100".
        /// </summary>
        private string ProsodySpeak(SpeechSynthesizer speechSynthesizer, Prosody prosody, string what)
        {
            string comp = string.Empty;
            int indexLeftBracket = -1;
            int indexRightBracket = -1;
            if (what.Contains("{")) indexLeftBracket = what.IndexOf("{");
            if (what.Contains("}")) indexRightBracket = what.IndexOf("}");
            if (indexRightBracket != -1 && indexLeftBracket != -1)
            {
                if (indexLeftBracket > 0)
                {
                    comp += what.Substring(0, indexLeftBracket);
                }
                if (indexRightBracket - indexLeftBracket > 1)
                {
                    // For example, "{high:fast:loud:Hello}" gives pitch high, rate fast, volume
                    // loud and the text Hello. "{low:Hi}" gives pitch low, rate 1, volume 100 and
                    // the text Hi. "{a:b:c}" gives rate b, volume 100 and the text c.
                    string[] prosodySplit = what.Substring(indexLeftBracket + 1, indexRightBracket - indexLeftBracket - 1).Split(':');
                    if (prosodySplit.Length > 1)
                    {
                        string rate = prosodySplit.Length > 2 ? prosodySplit[1] : "1";
                        string volume = prosodySplit.Length > 3 ? prosodySplit[2] : "100";
                        comp += @"<prosody pitch=""" + prosodySplit[0] + "\" rate=\"" + rate + "\" volume = \"" + volume + "\">";
                        comp += (prosodySplit[prosodySplit.Length - 1]);
                    }
                    else
                    {
                        // Braces without a colon wrap the whole content in a prosody element whose
                        // attributes come from the SSMLEmphasis setting.
                        comp += "<prosody " + Properties.Settings.Default.SSMLEmphasis + ">";
                        comp += what.Substring(indexLeftBracket + 1, indexRightBracket - indexLeftBracket - 1);
                    }
                    comp += "</prosody>";
                }
                // The remainder is processed only when at least two characters follow '}', the
                // same rule as in Speak. Text before a brace group gets no global prosody, while a
                // remainder without braces does.
                if (indexRightBracket < (what.Length - 2))
                    comp += ProsodySpeak(speechSynthesizer, prosody, what.Substring(indexRightBracket + 1));
                return comp;
            }
            else
            {
                // With no braces, the text is wrapped only when at least one of pitch, rate or
                // volume is set. The three attribute values come from the prosody object's mapping
                // methods.
                if (!string.IsNullOrEmpty(prosody.Pitch) || !string.IsNullOrEmpty(prosody.Rate) || !string.IsNullOrEmpty(prosody.Volume))
                {
                    comp += "<prosody";
                    comp += " pitch=\"" + prosody.MappedProsodyPitch() + "\"";
                    comp += " rate=\"" + prosody.MappedProsodyRate() + "\"";
                    comp += " volume=\"" + prosody.MappedProsodyVolume() + "\"";
                    comp += ">";
                    comp += what;
                    comp += "</prosody>";
                }
                else
                    comp = what;
                return comp;
            }
        }

        /// <summary>
        /// Clears Speaking for any prompt this synthesizer completes, which is what ends every wait
        /// on speech.
        /// </summary>
        private void SpeechSynthesizer_SpeakCompleted(object sender, SpeakCompletedEventArgs eventArgs)
        {
            Speaking = false;
        }

        /// <summary>
        /// Maps each viseme number to fixed lip values between 5 and 10. Viseme numbers without a
        /// case leave the previous values in place. MouthOpen is recomputed after every event, even
        /// an unmatched one.
        /// </summary>
        private void SpeechSynthesizer_VisemeReached(object sender, VisemeReachedEventArgs eventArgs)
        {
            switch (eventArgs.Viseme)
            {
                // Puts both lips back to 5, the values the fields start with.
                case 0:
                case 21:
                    {
                        BottomLipOpen = 5;
                        TopLipOpen = 5;
                        break;
                    }
                case 1:
                    {
                        BottomLipOpen = 8;
                        TopLipOpen = 7;
                        break;
                    }
                case 2:
                case 3:
                case 8:
                    {
                        BottomLipOpen = 10;
                        TopLipOpen = 10;
                        break;
                    }
                case 4:
                case 11:
                case 12:
                    {
                        BottomLipOpen = 7;
                        TopLipOpen = 7;
                        break;
                    }
                case 5:
                case 13:
                    {
                        BottomLipOpen = 8;
                        TopLipOpen = 8;
                        break;
                    }
                case 6:
                    {
                        BottomLipOpen = 6;
                        TopLipOpen = 6;
                        break;
                    }
                case 7:
                case 10:
                    {
                        BottomLipOpen = 6;
                        TopLipOpen = 6;
                        break;
                    }
                case 9:
                    {
                        BottomLipOpen = 5;
                        TopLipOpen = 10;
                        break;
                    }
                case 14:
                    {
                        BottomLipOpen = 8;
                        TopLipOpen = 8;
                        break;
                    }
                case 15:
                case 16:
                case 17:
                case 19:
                case 20:
                    {
                        BottomLipOpen = 6;
                        TopLipOpen = 5;
                        break;
                    }
                case 18:
                    {
                        BottomLipOpen = 5;
                        TopLipOpen = 6;
                        break;
                    }
            }
            // The bottom lip alone sets the mouth value. For example, viseme 2 sets the bottom lip
            // to 10, giving (10 - 5) * 2 = 10. Viseme 9 sets the bottom lip to 5, giving 0 even
            // though the top lip is 10. The result therefore ranges from 0 to 10.
            MouthOpen = (BottomLipOpen - 5) * 2;
        }
        #endregion
    }
}
