/*
 * Gives editor code one way to work with nine kinds of block control (motion, sound, speech,
 * events, control, operators, sensing, data and comment). Almost every method tries the given
 * element against each control class with an `as` cast and forwards to the first that matches;
 * some throw ApplicationException for an unknown type and others do nothing. Blocks form a tree
 * through links held on the controls: parent, a stacked child below, top and bottom inside slots
 * on control blocks, left and right operator slots, and one attached comment. The recursive
 * helpers walk those links to lay blocks out on a Canvas, order their z-index, add or remove them,
 * and resize their ancestors, each stopping with an exception after more than 1000 steps.
 * Overloads of FillDropdown fill a ComboBox from several kinds of source and pick the entry that
 * matches a saved string.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.IO;
using System.Speech.Recognition;
using System.Speech.Recognition.SrgsGrammar;
using System.Speech.Synthesis;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace ZalreVo
{
    /// <summary>
    /// Holds only static members and no state of its own; all link, size and position state lives
    /// on the block controls and the Canvas, so every call reads and writes those controls
    /// directly.
    /// </summary>
    public class BlockHelper
    {
        /// <summary>
        /// Answer from IsStackable and IsDroppableOn about where another block may attach: None
        /// when nothing can, BottomOnly when a block may attach underneath but not on top (every
        /// Events block except the two broadcast types), Both when either side is allowed.
        /// </summary>
        public enum DropOnType
        {
            None,
            BottomOnly,
            Both
        }

        /// <summary>
        /// Picks which offset GetBlockHeight measures: Outside for a child stacked under a block,
        /// InsideTop for the first slot of a container block, InsideBottom for the second slot,
        /// which only IfElse gives its own offset.
        /// </summary>
        public enum DropType
        {
            Outside,
            InsideTop,
            InsideBottom
        }

        /// <summary>
        /// A null element stands for "no comment attached" and gives null, so it never reaches the
        /// type dispatch in GetProgramItemFromBlock.
        /// </summary>
        public static ProgramItem GetProgramItemFromComment(UIElement uie, List<Message> messageList)
        {
            if (uie == null) return null;
            return GetProgramItemFromBlock(uie, messageList);
        }

        /// <summary>
        /// Gives back either the literal text typed into a field or, when a block is plugged into
        /// that slot, the program item built from that block. The caller receives an object and
        /// must test its type; for example s = "hello" with uie null returns the string "hello".
        /// </summary>
        public static object GetProgramItemOrString(string s, UIElement uie, List<Message> messageList)
        {
            if (uie == null) return s;
            return GetProgramItemFromBlock(uie, messageList);
        }

        /// <summary>
        /// Same choice as GetProgramItemOrString for numeric fields: with nothing plugged in, d is
        /// returned boxed as a double (for example 2.5); otherwise the plugged block's program item
        /// is returned.
        /// </summary>
        public static object GetProgramItemOrDouble(double d, UIElement uie, List<Message> messageList)
        {
            if (uie == null) return d;
            return GetProgramItemFromBlock(uie, messageList);
        }

        /// <summary>
        /// Converts a block control into its program item by handing the element back to that
        /// control's own GetProgramItemFromBlock, together with the message list. An element that
        /// is none of the nine control types raises ApplicationException naming its type.
        /// </summary>
        public static ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
        {
            BlockMotionControl oc1 = uie as BlockMotionControl;
            if (oc1 != null)
            {
                return oc1.GetProgramItemFromBlock(uie, messageList);
            }

            BlockSoundControl oc2 = uie as BlockSoundControl;
            if (oc2 != null)
            {
                return oc2.GetProgramItemFromBlock(uie, messageList);
            }

            BlockSpeechControl oc3 = uie as BlockSpeechControl;
            if (oc3 != null)
            {
                return oc3.GetProgramItemFromBlock(uie, messageList);
            }

            BlockEventsControl oc4 = uie as BlockEventsControl;
            if (oc4 != null)
            {
                return oc4.GetProgramItemFromBlock(uie, messageList);
            }

            BlockControlControl oc5 = uie as BlockControlControl;
            if (oc5 != null)
            {
                return oc5.GetProgramItemFromBlock(uie, messageList);
            }

            BlockOperatorsControl oc6 = uie as BlockOperatorsControl;
            if (oc6 != null)
            {
                return oc6.GetProgramItemFromBlock(uie, messageList);
            }

            BlockSensingControl oc7 = uie as BlockSensingControl;
            if (oc7 != null)
            {
                return oc7.GetProgramItemFromBlock(uie, messageList);
            }

            BlockDataControl oc8 = uie as BlockDataControl;
            if (oc8 != null)
            {
                return oc8.GetProgramItemFromBlock(uie, messageList);
            }

            BlockCommentControl oc9 = uie as BlockCommentControl;
            if (oc9 != null)
            {
                return oc9.GetProgramItemFromBlock(uie, messageList);
            }

            throw new ApplicationException("Unknown control type in GetProgramItemFromBlock " + uie.ToString());
        }

        /// <summary>
        /// Reverse of GetProgramItemFromBlock: the control class is chosen from
        /// pi.Block.BlockSetType, not from any runtime type, and every constructor receives the
        /// same config, canvas and parameters. A set type with no case here raises
        /// ApplicationException.
        /// </summary>
        public static UIElement GetBlockFromProgramItem(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
        {
            switch (pi.Block.BlockSetType)
            {
                case BlockSetType.Motion:
                    return new BlockMotionControl(config, pi, canvas, blockParameters);
                case BlockSetType.Sound:
                    return new BlockSoundControl(config, pi, canvas, blockParameters);
                case BlockSetType.Speech:
                    return new BlockSpeechControl(config, pi, canvas, blockParameters);
                case BlockSetType.Events:
                    return new BlockEventsControl(config, pi, canvas, blockParameters);
                case BlockSetType.Control:
                    return new BlockControlControl(config, pi, canvas, blockParameters);
                case BlockSetType.Operators:
                    return new BlockOperatorsControl(config, pi, canvas, blockParameters);
                case BlockSetType.Sensing:
                    return new BlockSensingControl(config, pi, canvas, blockParameters);
                case BlockSetType.Data:
                    return new BlockDataControl(config, pi, canvas, blockParameters);
                case BlockSetType.Comment:
                    return new BlockCommentControl(config, pi, canvas, blockParameters);
                default:
                    throw new ApplicationException("Unknown control type in GetBlockFromProgramItem " + pi.Block.BlockSetType);
            }
        }

        /// <summary>
        /// Adds each motor's Translation to the combo (shown through Alt, valued by Key) and
        /// selects the entry whose key ends the saved string, ignoring case. If none does, the
        /// saved name goes through MapMotorForVersion and is matched again; if that also fails, the
        /// first entry is chosen. Returns the selected key, or an empty string for an empty motor
        /// list.
        /// </summary>
        public static string FillDropdown(List<ServoMotor> listSource, ComboBox cbTarget, string selected, Config config)
        {
            // Items are appended without clearing the combo, so a caller that reuses a combo
            // clears it first, as SetList does.
            cbTarget.DisplayMemberPath = "Alt";
            cbTarget.SelectedValuePath = "Key";
            int iIndex = -1;

            foreach (ServoMotor l in listSource)
            {
                cbTarget.Items.Add(l.Translation);
                // The loop keeps going after a hit, so the last matching motor wins; for saved
                // text "HEADTOPLIP" both keys "Lip" and "TopLip" match, and whichever of them is
                // later in the list is chosen.
                if (selected.ToUpper().EndsWith(l.Translation.Key.ToUpper())) iIndex = cbTarget.Items.Count - 1;
            }
            if (iIndex <0)
            {
                iIndex = 0;
                // Only a name containing LIP or MOUTH is rewritten, so for any other name this
                // second pass repeats the first and the index stays 0.
                selected = MapMotorForVersion(config, selected);
                foreach (ServoMotor l in listSource)
                {
                    if (selected.ToUpper().EndsWith(l.Translation.Key.ToUpper())) iIndex = cbTarget.Items.IndexOf(l.Translation);
                }
            }
            // When listSource is empty no index is set and the method falls through to the empty
            // string.
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = iIndex;
                Translation t = cbTarget.SelectedItem as Translation;
                if (t != null) return t.Key;
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists only the inputs whose Boolean flag equals boolValue, so digital and analogue
        /// inputs can fill separate combos; each Input object is added itself, shown through
        /// InputName and valued by Channel. Returns the selected channel as text, or an empty
        /// string.
        /// </summary>
        public static string FillDropdown(List<Input> listSource, ComboBox cbTarget, string selected, bool boolValue)
        {
            cbTarget.DisplayMemberPath = "InputName";
            cbTarget.SelectedValuePath = "Channel";
            int iIndex = -1;

            foreach (Input l in listSource)
            {
                if (l.Boolean == boolValue) cbTarget.Items.Add(l);
                // Exact, case-sensitive text comparison of the channel number: saved "3" selects
                // channel 3, but "03" does not match and selection falls back to index 0.
                if (l.Boolean == boolValue && selected == l.Channel.ToString()) iIndex = cbTarget.Items.Count - 1;
            }
            if (iIndex < 0) iIndex = 0;
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = iIndex;
                // The cast to Input is null when nothing could be selected, which makes the method
                // return an empty string rather than a channel.
                Input  i = cbTarget.SelectedItem as Input;
                if (i != null) return i.Channel.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Web calls are added by name as plain strings with no display or value path, so
        /// SelectedValue is the name string itself. The last name that ends the saved text
        /// (ignoring case) is selected, otherwise index 0.
        /// </summary>
        public static string FillDropdown(List<WebCall> listSource, ComboBox cbTarget, string selected)
        {
            int selectedIndex = 0;

            foreach (WebCall l in listSource)
            {
                cbTarget.Items.Add(l.Name);
                if (selected.ToUpper().EndsWith(l.Name.ToUpper())) selectedIndex = cbTarget.Items.Count - 1;
            }
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                // SelectedValue is read after the count check because with no items there is no
                // selection to convert to text.
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same pattern as the web call overload, applied to I2C device names: suffix match
        /// ignoring case, last match wins, default index 0, and the selected name is returned.
        /// </summary>
        public static string FillDropdown(List<I2C> listSource, ComboBox cbTarget, string selected)
        {
            int selectedIndex = 0;

            foreach (I2C l in listSource)
            {
                cbTarget.Items.Add(l.Name);
                if (selected.ToUpper().EndsWith(l.Name.ToUpper())) selectedIndex = cbTarget.Items.Count - 1;
            }
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same pattern for variable names; for example saved text "MYSCORE" with variables "core"
        /// and "score" selects "score", since both match and it comes later.
        /// </summary>
        public static string FillDropdown(List<Variable> listSource, ComboBox cbTarget, string selected)
        {
            int selectedIndex = 0;

            foreach (Variable v in listSource)
            {
                cbTarget.Items.Add(v.Name);
                if (selected.ToUpper().EndsWith(v.Name.ToUpper())) selectedIndex = cbTarget.Items.Count - 1;
            }
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same pattern for list names, returning the chosen name or an empty string when there are
        /// no lists.
        /// </summary>
        public static string FillDropdown(List<OhList> listSource, ComboBox cbTarget, string selected)
        {
            int selectedIndex = 0;

            foreach (OhList v in listSource)
            {
                cbTarget.Items.Add(v.Name);
                if (selected.ToUpper().EndsWith(v.Name.ToUpper())) selectedIndex = cbTarget.Items.Count - 1;
            }
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Messages with an empty name are left out of the list, so the empty check further down
        /// tests the list itself.
        /// </summary>
        public static string FillDropdown(List<Message> listSource, ComboBox cbTarget, string selected)
        {
            int selectedIndex = 0;

            foreach (Message m in listSource)
            {
                if (!string.IsNullOrEmpty(m.Name))
                {
                    cbTarget.Items.Add(m.Name);
                    // Suffix match ignoring case, so a saved value that ends with a message name
                    // selects that message; the last such message wins.
                    if (selected.ToUpper().EndsWith(m.Name.ToUpper())) selectedIndex = cbTarget.Items.Count - 1;
                }
            }
            if (cbTarget.Items.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Fills the combo with installed voice names, skipping voices without a name, and returns
        /// the chosen name or an empty string.
        /// </summary>
        public static string FillDropdown(List<InstalledVoice> voices, ComboBox cbTarget, string selected)
        {
            int selectedIndex = 0;

            foreach (InstalledVoice v in voices)
            {
                if (!string.IsNullOrEmpty(v.VoiceInfo.Name))
                {
                    cbTarget.Items.Add(v.VoiceInfo.Name);
                    // Unlike the other name lists this needs the whole name to be equal, ignoring
                    // case; a name that only ends the saved text is not chosen, and index 0 is
                    // used instead.
                    if (selected.ToUpper() == v.VoiceInfo.Name.ToUpper()) selectedIndex = cbTarget.Items.Count - 1;
                }
            }
            if (cbTarget.Items.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Two passes over plain strings: the first looks for a whole-string match ignoring case
        /// and stops at the first; only if that fails does the second accept any item that ends the
        /// saved text, keeping the last one. Example: items "A" and "BA" with saved "ba" pick index
        /// 1 in the first pass; saved "xba" fails the first pass, both items match the second, and
        /// index 1 is kept.
        /// </summary>
        public static string FillDropdown(List<string> listSource, ComboBox cbTarget, string selected)
        {
            int selectedIndex = -1;

            foreach (string s in listSource) cbTarget.Items.Add(s);

            for (int i = 0; i < cbTarget.Items.Count; i++)
            {
                if (selected.ToUpper() == cbTarget.Items[i].ToString().ToUpper())
                {
                    selectedIndex = i;
                    break;
                }
            }
            if (selectedIndex == -1) // not found by value - do a little heuristic as last used in Zalrevo
            {
                // With no exact match the first item is the default if no suffix matches either.
                selectedIndex = 0;
                for (int i = 0; i < cbTarget.Items.Count; i++)
                {
                    if (selected.ToUpper().EndsWith(cbTarget.Items[i].ToString().ToUpper())) selectedIndex = i;
                }
            }
            // The check uses the source list's count; the combo was filled from that same list
            // just above.
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                return cbTarget.SelectedValue.ToString();
            }
            return string.Empty;
        }

        /// <summary>
        /// Same as the four-argument overload with no key excluded.
        /// </summary>
        public static string FillDropdown(List<Translation> listSource, ComboBox cbTarget, string selected)
        {
            return FillDropdown(listSource, cbTarget, selected, null);
        }

        /// <summary>
        /// For an editable combo the raw saved text is put back into the edit box and returned as
        /// is, so a value the user typed that matches no entry is kept; for a non-editable combo
        /// the matched key is returned.
        /// </summary>
        public static string FillEditableDropdown(List<Translation> listSource, ComboBox cbTarget, string selected)
        {
            string s = FillDropdown(listSource, cbTarget, selected, null);
            if (cbTarget.IsEditable)
            {
                cbTarget.Text = selected;
                return selected;
            }
            return s;
        }

        /// <summary>
        /// Fills a combo with Translation entries (shown through Alt, valued by Key), leaving out
        /// the entry whose key equals exclusion ignoring case; a null or empty exclusion leaves
        /// nothing out. Selection is an exact key match first, then the last key that ends the
        /// saved text, then index 0. Returns the selected key.
        /// </summary>
        public static string FillDropdown(List<Translation> listSource, ComboBox cbTarget, string selected, string exclusion)
        {
            cbTarget.DisplayMemberPath = "Alt";
            cbTarget.SelectedValuePath = "Key";
            int selectedIndex = -1;

            foreach (Translation t in listSource)
            {
                // Example: exclusion "left" drops an entry with key "LEFT" but keeps "TopLeft".
                if (string.IsNullOrEmpty(exclusion) || t.Key.ToUpper() != exclusion.ToUpper()) cbTarget.Items.Add(t);
            }
            for (int i = 0; i < cbTarget.Items.Count; i++)
            {
                // Only Translation items are compared; anything else in the combo is skipped by
                // the null check.
                Translation t = cbTarget.Items[i] as Translation;
                if (t != null)
                {
                    if (selected.ToUpper() == t.Key.ToUpper())
                    {
                        selectedIndex = i;
                        break;
                    }
                }
            }
            if (selectedIndex == -1) // not found by value - do a little heuristic as last used in Zalrevo
            {
                // With no exact match the first entry is the default if no key ends the saved text
                // either.
                selectedIndex = 0;
                for (int i = 0; i < cbTarget.Items.Count; i++)
                {
                    Translation t = cbTarget.Items[i] as Translation; // clumsy, I know but how to unify 7 different datatypes going into the list?
                    if (t != null)
                    {
                        if (selected.ToUpper().EndsWith(t.Key.ToUpper())) selectedIndex = i;
                    }
                }
            }
            if (listSource.Count > 0)
            {
                cbTarget.SelectedIndex = selectedIndex;
                // The key is taken from the selected Translation rather than SelectedValue, and an
                // empty string comes back when the selection is not a Translation.
                Translation t = cbTarget.SelectedItem as Translation;
                if (t != null) return t.Key;
            }
            return string.Empty;
        }

        /// <summary>
        /// Copies entries from another combo and then, for an editable target, shows and returns
        /// the raw saved text instead of the matched value.
        /// </summary>
        public static string FillEditableDropdown(ComboBox cbSource, ComboBox cbTarget, string selected)
        {
            string s = FillDropdown(cbSource, cbTarget, selected);
            if (cbTarget.IsEditable)
            {
                cbTarget.Text = selected;
                return selected;
            }
            return s;
        }

        /// <summary>
        /// Copies every item of cbSource into cbTarget (the same objects, not copies) and takes
        /// over its display and value paths when these are set. Each item is compared according to
        /// its type: a Translation by Key, an Input by Channel, anything else by ToString, all
        /// ignoring case. A null source leaves the target unchanged and returns an empty string.
        /// </summary>
        public static string FillDropdown(ComboBox cbSource, ComboBox cbTarget, string selected)
        {
            if (cbSource != null)
            {
                if (!string.IsNullOrEmpty(cbSource.DisplayMemberPath)) cbTarget.DisplayMemberPath = cbSource.DisplayMemberPath;
                if (!string.IsNullOrEmpty(cbSource.SelectedValuePath)) cbTarget.SelectedValuePath = cbSource.SelectedValuePath;
                int selectedIndex = -1;

                // Items are appended to whatever the target already holds, so indexes found below
                // count any earlier items too.
                foreach (var i in cbSource.Items) cbTarget.Items.Add(i);
                for (int i = 0; i < cbTarget.Items.Count; i++)
                {

                    Translation t = cbTarget.Items[i] as Translation;
                    if (t != null)
                    {
                        // The exact pass stops at the first item whose value equals the saved
                        // text, whatever its type.
                        if (selected.ToUpper() == t.Key.ToUpper())
                        {
                            selectedIndex = i;
                            break;
                        }
                    }
                    else
                    {
                        Input ip = cbTarget.Items[i] as Input;
                        if (ip != null)
                        {
                            if (selected.ToUpper() == ip.Channel.ToString().ToUpper())
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                        else
                        {
                            if (selected.ToUpper() == cbTarget.Items[i].ToString().ToUpper())
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                    }
                }
                if (selectedIndex == -1) // not found by value - do a little heuristic as last used in Zalrevo
                {
                    // With no exact match the first item is the default if no suffix match is
                    // found.
                    selectedIndex = 0;
                    for (int i = 0; i < cbTarget.Items.Count; i++)
                    {
                        Translation t = cbTarget.Items[i] as Translation; // clumsy, I know but how to unify 7 different datatypes going into the list?
                        if (t != null)
                        {
                            if (selected.ToUpper().EndsWith(t.Key.ToUpper())) selectedIndex = i;
                        }
                        else
                        {
                            Input ip = cbTarget.Items[i] as Input;
                            if (ip != null)
                            {
                                // For Input items the suffix pass stops at the first match, while
                                // Translation and plain items keep looking and the last match
                                // wins; for example saved "IN12" ends with channel "2" and stops
                                // at the first such input.
                                if (selected.ToUpper().EndsWith(ip.Channel.ToString().ToUpper())) 
                                {
                                    selectedIndex = i;
                                    break;
                                }
                            }
                            else
                            {
                                if (selected.ToUpper().EndsWith(cbTarget.Items[i].ToString().ToUpper())) selectedIndex = i;
                            }
                        }
                    }
                }
                if (cbSource.Items.Count > 0)
                {
                    // The return value follows the selected item's type: a Translation gives its
                    // key, an Input gives its channel number as text, and anything else gives
                    // SelectedValue as text.
                    cbTarget.SelectedIndex = selectedIndex;
                    Translation t = cbTarget.SelectedItem as Translation;
                    if (t != null) return t.Key;
                    Input ip = cbTarget.SelectedItem as Input;
                    if (ip != null) return ip.Channel.ToString();
                    return cbTarget.SelectedValue.ToString();
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Lists the files directly in filePath (subfolders are not searched) whose names end with
        /// ext, ignoring case, shown without folder or extension. The last name that ends the saved
        /// text is selected, otherwise the first; a missing folder, an empty path or no matching
        /// files gives an empty string.
        /// </summary>
        public static string FillDropdown(string filePath, ComboBox cbTarget, string selected, string ext)
        {
            if (!string.IsNullOrEmpty(filePath))
            {
                int selectedIndex = 0;
                if (Directory.Exists(filePath))
                {
                    var files = Directory.GetFiles(filePath);
                    foreach (string f in files)
                    {
                        if (f.ToUpper().EndsWith(ext.ToUpper()))
                        {
                            // Cuts off ext by length and then everything up to the last backslash;
                            // for example "sounds\bark.wav" with ext ".wav" becomes "bark".
                            string s = f.Substring(0, f.Length - ext.Length);
                            int z = s.LastIndexOf('\\');
                            if (z >= 0) s = s.Substring(z + 1);
                            cbTarget.Items.Add(s);
                            if (selected.ToUpper().EndsWith(s.ToUpper())) selectedIndex = cbTarget.Items.Count - 1;
                        }
                    }

                    if (cbTarget.Items.Count > 0)
                    {
                        cbTarget.SelectedIndex = selectedIndex;
                        return cbTarget.SelectedValue.ToString();
                    }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Adds comments to the stacking rules: a block that can take stacked blocks answers as
        /// IsStackable does; otherwise, and only when allowComments is true, a comment block
        /// accepts a drop on either side.
        /// </summary>
        public static DropOnType IsDroppableOn(Block blk, bool allowComments)
        {
            DropOnType isStackable = IsStackable(blk);
            if (isStackable != DropOnType.None) return isStackable;

            if (allowComments)
            {
                switch (blk.BlockSetType)
                {
                    case BlockSetType.Comment:
                        {
                            if (blk.BlockType == BlockType.Comment) return DropOnType.Both;
                            break;
                        }
                }
            }
            return DropOnType.None;
        }

        /// <summary>
        /// Looks up the Block model of a control and applies the model rules below.
        /// </summary>
        public static DropOnType IsStackable(UIElement droppedBlockControl)
        {
            Block blk = GetBlock(droppedBlockControl);
            return IsStackable(blk);
        }

        /// <summary>
        /// Rules by block set: Motion, Speech, Sound and Control blocks take blocks on both sides;
        /// Sensing and Data only for the listed command types; Events allow attaching below but not
        /// on top except for the two broadcast types. Operators, Comment and any other set fall
        /// through to None.
        /// </summary>
        public static DropOnType IsStackable(Block blk)
        {
            switch (blk.BlockSetType)
            {
                case BlockSetType.Motion:
                case BlockSetType.Speech:
                case BlockSetType.Sound:
                case BlockSetType.Control:
                    {
                        return DropOnType.Both;
                    }
                case BlockSetType.Sensing:
                    {
                        // Only these three sensing types can join a stack; every other sensing
                        // type falls through to None.
                        switch (blk.BlockType)
                        {
                            case BlockType.ResetTimer:
                            case BlockType.AskAndWait:
                            case BlockType.AskAndListen:
                                return DropOnType.Both;
                        }
                        break;
                    }
                case BlockSetType.Events:
                    {
                        switch (blk.BlockType)
                        {
                            case BlockType.Broadcast:
                            case BlockType.BroadcastAndWait:
                                return DropOnType.Both;
                            default:
                                return DropOnType.BottomOnly; // blocks cannot be dropped on the top of event blocks
                        }
                    }
                case BlockSetType.Data:
                    {
                        // Only these six data commands join a stack; any other data type falls
                        // through to None.
                        switch (blk.BlockType)
                        {
                            case BlockType.GenericChangeVariable:
                            case BlockType.GenericSetVariable:
                            case BlockType.GenericAddToList:
                            case BlockType.GenericDeleteOfList:
                            case BlockType.GenericInsertAtOfList:
                            case BlockType.GenericReplaceItemOfWithList:
                                return DropOnType.Both;
                        }
                        break;
                    }
            }
            return DropOnType.None;
        }

        /// <summary>
        /// Reads the DontDrag flag of whichever control type the element is; any other UserControl
        /// raises ApplicationException.
        /// </summary>
        public static bool DontDrag(UserControl cntrl)
        {
            BlockSensingControl osc1 = cntrl as BlockSensingControl;
            if (osc1 != null) return osc1.DontDrag;

            BlockMotionControl osc2 = cntrl as BlockMotionControl;
            if (osc2 != null) return osc2.DontDrag;

            BlockSoundControl osc3 = cntrl as BlockSoundControl;
            if (osc3 != null) return osc3.DontDrag;

            BlockSpeechControl osc4 = cntrl as BlockSpeechControl;
            if (osc4 != null) return osc4.DontDrag;

            BlockEventsControl osc5 = cntrl as BlockEventsControl;
            if (osc5 != null) return osc5.DontDrag;

            BlockControlControl osc6 = cntrl as BlockControlControl;
            if (osc6 != null) return osc6.DontDrag;

            BlockOperatorsControl osc7 = cntrl as BlockOperatorsControl;
            if (osc7 != null) return osc7.DontDrag;

            BlockDataControl osc8 = cntrl as BlockDataControl;
            if (osc8 != null) return osc8.DontDrag;

            BlockCommentControl osc9 = cntrl as BlockCommentControl;
            if (osc9 != null) return osc9.DontDrag;

            throw new ApplicationException("Unknown control type in dontdrag " + cntrl.ToString());
        }

        /// <summary>
        /// Returns a new control of the same class built from the given one through that class's
        /// constructor taking an instance of itself; a sender of any other type raises
        /// ApplicationException.
        /// </summary>
        public static UserControl GetUserControl(object sender)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null)
            {
                return new BlockSensingControl(osc1);
            }

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null)
            {
                return new BlockMotionControl(osc2);
            }

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null)
            {
                return new BlockSoundControl(osc3);
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                return new BlockSpeechControl(osc4);
            }

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null)
            {
                return new BlockEventsControl(osc5);
            }

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null)
            {
                return new BlockControlControl(osc6);
            }

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                return new BlockOperatorsControl(osc7);
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                return new BlockDataControl(osc8);
            }

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null)
            {
                return new BlockCommentControl(osc9);
            }

            throw new ApplicationException("Unknown control type in getusercontrol " + sender.ToString());
        }


        /// <summary>
        /// Reads the parent link of a block control. Every control type has one, comments included;
        /// any other element raises ApplicationException. GetUltimateParent, ResizeBlocks and
        /// GetHierarchy walk upward by calling this repeatedly.
        /// </summary>
        public static UIElement GetParentBlock(UIElement sender)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return osc1.ParentBlockControl;

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) return osc2.ParentBlockControl;

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null) return osc3.ParentBlockControl;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) return osc4.ParentBlockControl;

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) return osc5.ParentBlockControl;

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.ParentBlockControl;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return osc7.ParentBlockControl;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return osc8.ParentBlockControl;

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null) return osc9.ParentBlockControl;

            throw new ApplicationException("Unknown control type in getparentblock " + sender.ToString());
        }

        /// <summary>
        /// Follows top-inside links down from sender until an element has none, stores newChild in
        /// that element's top-inside slot and returns the element so the caller can link newChild's
        /// parent to it. Only BlockControlControl has that slot, so if the last element is of
        /// another type the store changes nothing. newChild's own parent link is not set here.
        /// </summary>
        public static UIElement SetFirstNullTopInsideBlock(UIElement sender, UIElement newChild)
        {
            UIElement child = GetTopInsideBlock(sender);
            UIElement last = sender;
            while (child != null)
            {
                last = child;
                child = GetTopInsideBlock(child);
            }
            SetTopInsideBlock(last, newChild); // it may override if childs parent does not accurately trace back to original block so checking childs parent policed at callers
            return last;
        }

        /// <summary>
        /// Same walk as SetFirstNullTopInsideBlock but through bottom-inside slots, which again
        /// only BlockControlControl holds.
        /// </summary>
        public static UIElement SetFirstNullBottomInsideBlock(UIElement sender, UIElement newChild)
        {
            UIElement child = GetBottomInsideBlock(sender);
            UIElement last = sender;
            while (child != null)
            {
                last = child;
                child = GetBottomInsideBlock(child);
            }
            SetBottomInsideBlock(last, newChild);
            return last;
        }

        /// <summary>
        /// Walks the stack of blocks below sender to its bottom and hangs newChild there, returning
        /// the block that received it. A comment block reports no child, so the walk ends at a
        /// comment, and SetChildBlock leaves that comment unchanged.
        /// </summary>
        public static UIElement SetFirstNullChildBlock(UIElement sender, UIElement newChild)
        {
            UIElement child = GetChildBlock(sender);
            UIElement last = sender;
            while (child != null)
            {
                last = child;
                child = GetChildBlock(child);
            }
            SetChildBlock(last, newChild);
            return last;
        }

        /// <summary>
        /// Writes the stacked-child link of a block control; a comment block is accepted and
        /// ignored, and any other element raises ApplicationException. The reverse parent link must
        /// be set separately with SetParentBlock.
        /// </summary>
        public static void SetChildBlock(UIElement sender, UIElement child)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null)
            {
                osc1.ChildBlockControl = child;
                return;
            }

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null)
            {
                osc2.ChildBlockControl = child;
                return;
            }

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null)
            {
                osc3.ChildBlockControl = child;
                return;
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                osc4.ChildBlockControl = child;
                return;
            }

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null)
            {
                osc5.ChildBlockControl = child;
                return;
            }

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null)
            {
                osc6.ChildBlockControl = child;
                return;
            }

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                osc7.ChildBlockControl = child;
                return;
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                osc8.ChildBlockControl = child;
                return;
            }

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null)
            {
                return; // a parent cannot have a child - they are register as a comment block, not a child block - only blocks can have child blocks
            }

            throw new ApplicationException("Unknown control type in setchildblock " + sender.ToString());
        }

        /// <summary>
        /// Writes the parent link for any of the nine types, comments included, which is how a
        /// comment knows the block it belongs to; any other element raises ApplicationException.
        /// </summary>
        public static void SetParentBlock(UIElement sender, UIElement parent)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null)
            {
                osc1.ParentBlockControl = parent;
                return;
            }

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null)
            {
                osc2.ParentBlockControl = parent;
                return;
            }

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null)
            {
                osc3.ParentBlockControl = parent;
                return;
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                osc4.ParentBlockControl = parent;
                return;
            }

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null)
            {
                osc5.ParentBlockControl = parent;
                return;
            }

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null)
            {
                osc6.ParentBlockControl = parent;
                return;
            }

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                osc7.ParentBlockControl = parent;
                return;
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                osc8.ParentBlockControl = parent;
                return;
            }

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null)
            {
                osc9.ParentBlockControl = parent;
                return;
            }

            throw new ApplicationException("Unknown control type in setparentblock " + sender.ToString());
        }

        /// <summary>
        /// Asks the control to recompute its size. An element of any other type is passed over with
        /// no exception, unlike the link accessors.
        /// </summary>
        public static void SetSize(UIElement uie)
        {
            BlockEventsControl osc5 = uie as BlockEventsControl;
            if (osc5 != null)
            {
                osc5.SetSize();
                return;
            }

            BlockMotionControl osc2 = uie as BlockMotionControl;
            if (osc2 != null)
            {
                osc2.SetSize();
                return;
            }

            BlockSpeechControl osc4 = uie as BlockSpeechControl;
            if (osc4 != null)
            {
                osc4.SetSize();
                return;
            }

            BlockControlControl osc6 = uie as BlockControlControl;
            if (osc6 != null)
            {
                osc6.SetSize();
                return;
            }

            BlockOperatorsControl osc7 = uie as BlockOperatorsControl;
            if (osc7 != null)
            {
                osc7.SetSize();
                return;
            }

            BlockDataControl osc8 = uie as BlockDataControl;
            if (osc8 != null)
            {
                osc8.SetSize();
                return;
            }

            BlockCommentControl osc9 = uie as BlockCommentControl;
            if (osc9 != null)
            {
                osc9.SetSize();
                return;
            }

            BlockSensingControl osc1 = uie as BlockSensingControl;
            if (osc1 != null)
            {
                osc1.SetSize();
                return;
            }

            BlockSoundControl osc3 = uie as BlockSoundControl;
            if (osc3 != null)
            {
                osc3.SetSize();
                return;
            }
        }

        /// <summary>
        /// Rebuilds a combo of Translation entries: the Translation items are gathered, the combo
        /// is cleared and refilled through FillDropdown with the current key selected again. Items
        /// of other types are dropped, and a combo with nothing selected, or with a selection that
        /// is not a Translation, is left unchanged.
        /// </summary>
        public static void SetList(ComboBox cb)
        {
            Translation t = cb.SelectedItem as Translation;
            List<Translation> listSource = new List<Translation>();
            if (t != null)
            {
                foreach (var v in cb.Items)
                {
                    Translation i = v as Translation;
                    if (i != null) listSource.Add(i);
                }
                if (listSource.Count > 0)
                {
                    cb.Items.Clear();
                    BlockHelper.FillDropdown(listSource, cb, t.Key);
                }
            }
        }

        /// <summary>
        /// Asks the control to refill its own drop-down lists; an element of any other type is
        /// passed over with no exception.
        /// </summary>
        public static void SetLists(UIElement uie)
        {
            BlockEventsControl osc5 = uie as BlockEventsControl;
            if (osc5 != null)
            {
                osc5.SetLists();
                return;
            }

            BlockSensingControl osc1 = uie as BlockSensingControl;
            if (osc1 != null)
            {
                osc1.SetLists();
                return;
            }

            BlockMotionControl osc2 = uie as BlockMotionControl;
            if (osc2 != null)
            {
                osc2.SetLists();
                return;
            }

            BlockControlControl osc6 = uie as BlockControlControl;
            if (osc6 != null)
            {
                osc6.SetLists();
                return;
            }

            BlockSpeechControl osc4 = uie as BlockSpeechControl;
            if (osc4 != null)
            {
                osc4.SetLists();
                return;
            }

            BlockOperatorsControl osc7 = uie as BlockOperatorsControl;
            if (osc7 != null)
            {
                osc7.SetLists();
                return;
            }

            BlockDataControl osc8 = uie as BlockDataControl;
            if (osc8 != null)
            {
                osc8.SetLists();
                return;
            }

            BlockCommentControl osc9 = uie as BlockCommentControl;
            if (osc9 != null)
            {
                osc9.SetLists();
                return;
            }

            BlockSoundControl osc3 = uie as BlockSoundControl;
            if (osc3 != null)
            {
                osc3.SetLists();
                return;
            }
        }

        /// <summary>
        /// Asks the control to refresh which of its parts are shown; an element of any other type
        /// is passed over with no exception.
        /// </summary>
        public static void SetVisibility(UIElement uie)
        {
            BlockEventsControl osc5 = uie as BlockEventsControl;
            if (osc5 != null)
            {
                osc5.SetVisibility();
                return;
            }

            BlockMotionControl osc2 = uie as BlockMotionControl;
            if (osc2 != null)
            {
                osc2.SetVisibility();
                return;
            }

            BlockSpeechControl osc4 = uie as BlockSpeechControl;
            if (osc4 != null)
            {
                osc4.SetVisibility();
                return;
            }

            BlockControlControl osc6 = uie as BlockControlControl;
            if (osc6 != null)
            {
                osc6.SetVisibility();
                return;
            }

            BlockOperatorsControl osc7 = uie as BlockOperatorsControl;
            if (osc7 != null)
            {
                osc7.SetVisibility();
                return;
            }

            BlockDataControl osc8 = uie as BlockDataControl;
            if (osc8 != null)
            {
                osc8.SetVisibility();
                return;
            }

            BlockCommentControl osc9 = uie as BlockCommentControl;
            if (osc9 != null)
            {
                osc9.SetVisibility();
                return;
            }

            BlockSensingControl osc1 = uie as BlockSensingControl;
            if (osc1 != null)
            {
                osc1.SetVisibility();
                return;
            }

            BlockSoundControl osc3 = uie as BlockSoundControl;
            if (osc3 != null)
            {
                osc3.SetVisibility();
                return;
            }
        }

        /// <summary>
        /// True for the five block types that start a script; null, or an element that is not a
        /// block control, gives false because GetBlock returns null for them.
        /// </summary>
        public static bool IsStarterBlock(UIElement uie)
        {
            Block blk = GetBlock(uie);
            if (blk != null)
            {
                switch (blk.BlockType)
                {
                    case BlockType.WhenFlagClicked:
                    case BlockType.WhenGenericKeyPressed:
                    case BlockType.WhenWordHeard:
                    case BlockType.WhenIReceive:
                    case BlockType.RemoteControl:
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the Block model behind a control, or null for null or any other element, so
        /// callers can use it as a test for "is this a block" without an exception.
        /// </summary>
        public static Block GetBlock(UIElement sender)
        {
            if (sender != null)
            {
                BlockSensingControl osc1 = sender as BlockSensingControl;
                if (osc1 != null) return osc1.Block;

                BlockMotionControl osc2 = sender as BlockMotionControl;
                if (osc2 != null) return osc2.Block;

                BlockSoundControl osc3 = sender as BlockSoundControl;
                if (osc3 != null) return osc3.Block;

                BlockSpeechControl osc4 = sender as BlockSpeechControl;
                if (osc4 != null) return osc4.Block;

                BlockEventsControl osc5 = sender as BlockEventsControl;
                if (osc5 != null) return osc5.Block;

                BlockControlControl osc6 = sender as BlockControlControl;
                if (osc6 != null) return osc6.Block;

                BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
                if (osc7 != null) return osc7.Block;

                BlockDataControl osc8 = sender as BlockDataControl;
                if (osc8 != null) return osc8.Block;

                BlockCommentControl osc9 = sender as BlockCommentControl;
                if (osc9 != null) return osc9.Block;
            }
            return null;
        }

        /// <summary>
        /// Decides whether a starter block answers a given event and, when it does, builds
        /// threadName from the event type, the key, word or message, and the block's canvas
        /// position, so two identical starter blocks at different places get different names. The
        /// block type must equal blockType before anything else is checked, and threadName is empty
        /// whenever false is returned.
        /// </summary>
        public static bool CheckSameType(UIElement uie, BlockType blockType, string selectedKey, string selectedWord, Message selectedMessage, out string threadName)
        {
            Block blk = BlockHelper.GetBlock(uie);
            threadName = string.Empty;
            if (blk == null) return false;
            if (blk.BlockType != blockType) return false;

            if (blk.BlockType == BlockType.WhenGenericKeyPressed)
            {
                BlockEventsControl oc5 = uie as BlockEventsControl;
                if (oc5 != null)
                {
                    // The key comparison is exact and case-sensitive.
                    if (oc5.SelectedKey == selectedKey)
                    {
                        // Example: key "A" on a block at left 40, top 100 gives
                        // "WhenGenericKeyPressed:A:40:100", since the enum value is written as its
                        // name.
                        threadName =
                            BlockType.WhenGenericKeyPressed + ":" +
                            selectedKey + ":" +
                            Canvas.GetLeft(uie) + ":" +
                            Canvas.GetTop(uie);
                        return true;
                    }
                    return false;
                }
            }
            if (blockType == BlockType.WhenWordHeard)
            {
                BlockEventsControl oc5 = uie as BlockEventsControl;
                if (oc5 != null)
                {
                    // The heard phrase only has to contain the block's word, ignoring case; heard
                    // "please wave now" fires a block whose word is "Wave", and the name holds the
                    // upper-case word, e.g. "WhenWordHeard:WAVE:40:100".
                    if (selectedWord.ToUpper().Contains(oc5.WordValue.ToUpper()))
                    {
                        threadName =
                            BlockType.WhenWordHeard + ":" +
                            oc5.WordValue.ToUpper() + ":" +
                            Canvas.GetLeft(uie) + ":" +
                            Canvas.GetTop(uie);
                        return true;
                    }
                    return false;
                }
            }
            if (blockType == BlockType.WhenIReceive)
            {
                BlockEventsControl bec = uie as BlockEventsControl;
                if (bec != null)
                {
                    // Message names are compared ignoring case, and selectedMessage must not be
                    // null for this block type.
                    if (bec.SelectedKey.ToUpper() == selectedMessage.Name.ToUpper())
                    {
                        threadName =
                            BlockType.WhenIReceive + ":" +
                            selectedMessage.Name + ":" +
                            Canvas.GetLeft(uie) + ":" +
                            Canvas.GetTop(uie);
                        return true;
                    }
                    return false;
                }
            }
            if (blockType == BlockType.RemoteControl)
            {
                BlockEventsControl bec = uie as BlockEventsControl;
                if (bec != null)
                {
                    // Remote control events use the same message-name comparison and naming scheme
                    // as WhenIReceive.
                    if (bec.SelectedKey.ToUpper() == selectedMessage.Name.ToUpper())
                    {
                        threadName =
                            BlockType.RemoteControl + ":" +
                            selectedMessage.Name + ":" +
                            Canvas.GetLeft(uie) + ":" +
                            Canvas.GetTop(uie);
                        return true;
                    }
                    return false;
                }
            }
            // Any other type that passed the type check, including WhenFlagClicked, and any of the
            // types above on an element that is not a BlockEventsControl, ends here: it is treated
            // as a match and named without a key, e.g. "WhenFlagClicked:40:100".
            threadName =
                BlockType.WhenFlagClicked + ":" +
                Canvas.GetLeft(uie) + ":" +
                Canvas.GetTop(uie);
            return true;
        }

        /// <summary>
        /// Reads the block stacked under sender. A comment block has none and gives null; any other
        /// element raises ApplicationException.
        /// </summary>
        public static UIElement GetChildBlock(UIElement sender)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return osc1.ChildBlockControl;

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) return osc2.ChildBlockControl;

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null) return osc3.ChildBlockControl;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) return osc4.ChildBlockControl;

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) return osc5.ChildBlockControl;

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.ChildBlockControl;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return osc7.ChildBlockControl;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return osc8.ChildBlockControl;

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null) return null;

            throw new ApplicationException("Unknown control type in getchildblock " + sender.ToString());
        }

        /// <summary>
        /// Reads the comment attached to a block. A comment block, and any element that is not a
        /// block control, give null with no exception.
        /// </summary>
        public static UIElement GetCommentBlock(UIElement sender)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return osc1.CommentControl;

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) return osc2.CommentControl;

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null) return osc3.CommentControl;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) return osc4.CommentControl;

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) return osc5.CommentControl;

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.CommentControl;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return osc7.CommentControl;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return osc8.CommentControl;

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null) return null;

            return null; // this is fine 
        }

        /// <summary>
        /// Only BlockControlControl has inside slots; for every other element there is no
        /// top-inside block.
        /// </summary>
        public static UIElement GetTopInsideBlock(UIElement sender)
        {
            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.TopInsideBlockControl;
            return null; // this is fine
        }

        /// <summary>
        /// Same as GetTopInsideBlock for the second inside slot.
        /// </summary>
        public static UIElement GetBottomInsideBlock(UIElement sender)
        {
            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.BottomInsideBlockControl;
            return null; // this is fine
        }

        /// <summary>
        /// Reads the first value slot of a block. Operators blocks keep it as
        /// LeftOperatorBlockControl, the other five types as OperatorBlockControl; sound and
        /// comment blocks, and any other element, give null.
        /// </summary>
        public static UIElement GetLeftOperatorBlock(UIElement sender)
        {
            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) return osc5.OperatorBlockControl;

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) return osc2.OperatorBlockControl;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) return osc4.OperatorBlockControl;

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.OperatorBlockControl;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return osc7.LeftOperatorBlockControl;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return osc8.OperatorBlockControl;

            BlockSensingControl osc9 = sender as BlockSensingControl;
            if (osc9 != null) return osc9.OperatorBlockControl;

            return null; // this is fine
        }

        /// <summary>
        /// Reads the second value slot, which only three types have: the right operand of an
        /// operators block, the parameter of a speech block and the position of a data block. An
        /// empty slot, or any other type, gives null.
        /// </summary>
        public static UIElement GetRightOperatorBlock(UIElement sender)
        {
            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                if (osc7.RightOperatorBlockControl != null) return osc7.RightOperatorBlockControl;
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                if (osc4.ParameterBlockControl != null) return osc4.ParameterBlockControl;
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                if (osc8.PositionBlockControl != null) return osc8.PositionBlockControl;
            }

            return null; // this is fine
        }

        /// <summary>
        /// Writes the comment link; each assignment is guarded by its own type test, so at most one
        /// applies, and a comment block or an unknown element is passed over.
        /// </summary>
        public static void SetCommentBlock(UIElement sender, UIElement comment)
        {
            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) osc5.CommentControl = comment;

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) osc2.CommentControl = comment;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) osc4.CommentControl = comment;

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) osc6.CommentControl = comment;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) osc7.CommentControl = comment;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) osc8.CommentControl = comment;

            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) osc1.CommentControl = comment;

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null) osc3.CommentControl = comment;

        }

        /// <summary>
        /// Mirrors GetLeftOperatorBlock: sound and comment blocks, and any other element, are
        /// passed over.
        /// </summary>
        public static void SetLeftOperatorBlock(UIElement sender, UIElement op)
        {
            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) osc2.OperatorBlockControl = op;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) osc4.OperatorBlockControl = op;

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) osc6.OperatorBlockControl = op;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) osc7.LeftOperatorBlockControl = op;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) osc8.OperatorBlockControl = op;

            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) osc1.OperatorBlockControl = op;

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) osc5.OperatorBlockControl = op;
        }

        /// <summary>
        /// Mirrors GetRightOperatorBlock; every other type is passed over.
        /// </summary>
        public static void SetRightOperatorBlock(UIElement sender, UIElement op)
        {
            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) osc7.RightOperatorBlockControl = op;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) osc4.ParameterBlockControl = op;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) osc8.PositionBlockControl = op;
        }

        /// <summary>
        /// Only a control block has a top-inside slot; the call does nothing for other elements.
        /// </summary>
        public static void SetTopInsideBlock(UIElement sender, UIElement op)
        {
            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) osc6.TopInsideBlockControl = op;
        }

        /// <summary>
        /// Only a control block has a bottom-inside slot; the call does nothing for other elements.
        /// </summary>
        public static void SetBottomInsideBlock(UIElement sender, UIElement op)
        {
            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) osc6.BottomInsideBlockControl = op;
        }

        /// <summary>
        /// Returns the control's Height property, which GetBlockHeight uses when laying out stacks;
        /// any other element raises ApplicationException.
        /// </summary>
        public static double GetHeight(UIElement sender)
        {
            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.Height;

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) return osc5.Height;

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) return osc4.Height;

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) return osc2.Height;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return osc7.Height;

            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return osc1.Height;

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null) return osc3.Height;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return osc8.Height;

            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null) return osc9.Height;

            throw new ApplicationException("Unknown control type in GetHeight " + sender.ToString());
        }

        /// <summary>
        /// Returns the width each control computes for itself; a comment block is not among the
        /// types here and, like any unknown element, raises ApplicationException.
        /// </summary>
        public static double GetWidth(UIElement sender)
        {
            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null) return osc6.GetWidth();

            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null) return osc5.GetWidth();

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null) return osc4.GetWidth();

            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return osc1.GetWidth();

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return osc7.GetWidth();

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null) return osc2.GetWidth();

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return osc8.GetWidth();

            BlockSoundControl osc3 = sender as BlockSoundControl;
            if (osc3 != null) return osc3.GetWidth();

            throw new ApplicationException("Unknown control type in GetWidth " + sender.ToString());
        }

        /// <summary>
        /// A comment remembers its offset from its block; every other element reports no offset.
        /// </summary>
        public static Point GetCommentOffset(UIElement sender)
        {
            BlockCommentControl osc9 = sender as BlockCommentControl;
            if (osc9 != null) return osc9.OffsetFromParent;

            return new Point(0, 0); // this is fine
        }

        /// <summary>
        /// Horizontal inset of a block sitting in a value slot. Only sensing, operators and data
        /// blocks are handled, so RepositionOperatorBlocks raises ApplicationException if any other
        /// type occupies a value slot.
        /// </summary>
        public static double GetLeftBorder(UIElement sender)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return 0;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return 0;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return 0;

            throw new ApplicationException("Unknown control type in GetLeftBorder " + sender.ToString());
        }

        /// <summary>
        /// Vertical inset added to the slot's top when placing a value block: 3 for sensing and
        /// operators blocks, 5 for data blocks; other types raise ApplicationException.
        /// </summary>
        public static double GetTopBorder(UIElement sender)
        {
            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null) return 3;

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null) return 3;

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null) return 5;

            throw new ApplicationException("Unknown control type in GetTopBorder " + sender.ToString());
        }

        /// <summary>
        /// X position of a block's first value slot: the host's canvas left plus the left margin of
        /// the element marking that slot. Example: a motion block at left 100 whose MotionText has
        /// left margin 60 puts the slot at 160; a control block uses ControlText for WaitForSecs
        /// and RepeatTimes and Lozenge for every other type.
        /// </summary>
        public static double GetOperatorLeft(UIElement sender)
        {
            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null)
            {
                // For events blocks one extra unit is added to the margin.
                return Canvas.GetLeft(osc5) + osc5.WordText.Margin.Left + 1;
            }

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null)
            {
                return Canvas.GetLeft(osc2) + osc2.MotionText.Margin.Left;
            }

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null)
            {
                double d = Canvas.GetLeft(osc6);
                switch (osc6.Block.BlockType)
                {
                    case BlockType.WaitForSecs:
                    case BlockType.RepeatTimes: return d + osc6.ControlText.Margin.Left;
                    default: return d + osc6.Lozenge.Margin.Left;
                }
            }

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                return Canvas.GetLeft(osc7) + osc7.LeftTestText.Margin.Left;
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                return Canvas.GetLeft(osc8) + osc8.ValueText.Margin.Left;
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                return Canvas.GetLeft(osc4) + osc4.TextText.Margin.Left;
            }

            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null)
            {
                return Canvas.GetLeft(osc1) + osc1.TextText.Margin.Left;
            }

            throw new ApplicationException("Unknown control type in getoperatorleft " + sender.ToString());
        }

        /// <summary>
        /// X position of the second value slot, from the margin of the element that marks it on
        /// operators, speech and data blocks; any other type raises ApplicationException.
        /// </summary>
        public static double GetOperatorRight(UIElement sender)
        {
            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                return Canvas.GetLeft(osc7) + osc7.RightTestText.Margin.Left;
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                return Canvas.GetLeft(osc4) + osc4.ParameterText.Margin.Left;
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                return Canvas.GetLeft(osc8) + osc8.PositionList.Margin.Left;
            }

            throw new ApplicationException("Unknown control type in getoperatorright " + sender.ToString());
        }

        /// <summary>
        /// Y position shared by both value slots: the host's canvas top plus the slot element's top
        /// margin, adjusted by a fixed amount per type. An events block of any type other than the
        /// three listed matches none of the later tests and raises ApplicationException.
        /// </summary>
        public static double GetOperatorTop(UIElement sender)
        {
            BlockEventsControl osc5 = sender as BlockEventsControl;
            if (osc5 != null)
            {
                switch (osc5.Block.BlockType)
                {
                    case BlockType.WhenWordHeard:
                        return Canvas.GetTop(osc5) + osc5.WordText.Margin.Top - 3;
                    case BlockType.Broadcast:
                    case BlockType.BroadcastAndWait:
                        return Canvas.GetTop(osc5) + osc5.WordText.Margin.Top - 4;
                }
            }

            BlockMotionControl osc2 = sender as BlockMotionControl;
            if (osc2 != null)
            {
                return Canvas.GetTop(osc2) + osc2.MotionText.Margin.Top + 2;
            }

            BlockControlControl osc6 = sender as BlockControlControl;
            if (osc6 != null)
            {
                double d = Canvas.GetTop(osc6);
                switch (osc6.Block.BlockType)
                {
                    case BlockType.WaitForSecs:
                    // Example: a RepeatTimes block at top 200 whose ControlText has top margin 10
                    // places its value slot at 206.
                    case BlockType.RepeatTimes: return d + osc6.ControlText.Margin.Top - 4;
                    default: return d + osc6.Lozenge.Margin.Top - 7;
                }
            }

            BlockOperatorsControl osc7 = sender as BlockOperatorsControl;
            if (osc7 != null)
            {
                return Canvas.GetTop(osc7) + osc7.LeftTestText.Margin.Top;
            }

            BlockDataControl osc8 = sender as BlockDataControl;
            if (osc8 != null)
            {
                return Canvas.GetTop(osc8) + osc8.ValueText.Margin.Top + 2;
            }

            BlockSpeechControl osc4 = sender as BlockSpeechControl;
            if (osc4 != null)
            {
                return Canvas.GetTop(osc4) + osc4.TextText.Margin.Top + 2;
            }

            BlockSensingControl osc1 = sender as BlockSensingControl;
            if (osc1 != null)
            {
                return Canvas.GetTop(osc1) + osc1.TextText.Margin.Top;
            }

            throw new ApplicationException("Unknown control type in getoperatortop " + sender.ToString());
        }

        /// <summary>
        /// Ordering value made of a base per block set (operators 1000 down to events 300, anything
        /// else 0) plus one per ancestor. Example: an operators block inside two enclosing blocks
        /// gives 1002, and a top-level events block gives 300.
        /// </summary>
        public static int GetHierarchy(UIElement uie)
        {
            int i = 0;

            switch (GetBlock(uie).BlockSetType)
            {
                case BlockSetType.Operators:
                    i = 1000;
                    break;
                case BlockSetType.Sensing:
                    i = 900;
                    break;
                case BlockSetType.Motion:
                    i = 800;
                    break;
                case BlockSetType.Data:
                    i = 700;
                    break;
                case BlockSetType.Speech:
                    i = 600;
                    break;
                case BlockSetType.Sound:
                    i = 500;
                    break;
                case BlockSetType.Control:
                    i = 400;
                    break;
                case BlockSetType.Events:
                    i = 300;
                    break;
                default:
                    i = 0;
                    break;
            }

            for (UIElement u = BlockHelper.GetParentBlock(uie); u != null; u = BlockHelper.GetParentBlock(u))
            {
                i++;
            }

            return i;
        }

        // find over which, if any, block that the item being dragged was dropped on (the x & y back) are the x and y coordinates of the item being dragged
        public static OverInfo GetDraggedOver(UIElement sender, Block senderBlock, UIElement uie, double x, double y)
        {
            // Asks the element under the pointer whether the dragged block landed on it, passing
            // the height of the stack hanging below the dragged block so the target can allow for
            // the whole group. GetHeightOfChildren returns 8 when nothing hangs below.
            if (uie != null)
            {
                // GetChildBlock raises ApplicationException if sender is not a block control.
                UIElement childBlock = BlockHelper.GetChildBlock(sender);
                double differenceInY = BlockHelper.GetHeightOfChildren(childBlock);

                BlockSensingControl osc1 = uie as BlockSensingControl;
                if (osc1 != null) return osc1.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockOperatorsControl osc2 = uie as BlockOperatorsControl;
                if (osc2 != null) return osc2.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockMotionControl osc3 = uie as BlockMotionControl;
                if (osc3 != null) return osc3.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockSpeechControl osc4 = uie as BlockSpeechControl;
                if (osc4 != null) return osc4.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockSoundControl osc5 = uie as BlockSoundControl;
                if (osc5 != null) return osc5.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockControlControl osc6 = uie as BlockControlControl;
                if (osc6 != null) return osc6.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockEventsControl osc7 = uie as BlockEventsControl;
                if (osc7 != null) return osc7.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockDataControl osc8 = uie as BlockDataControl;
                if (osc8 != null) return osc8.IfOnDrop(sender, senderBlock, differenceInY, x, y);

                BlockCommentControl osc9 = uie as BlockCommentControl;
                if (osc9 != null) return osc9.IfOnDrop(sender, senderBlock, differenceInY, x, y);
            }
            return null;
        }

        /// <summary>
        /// At the start of a drag the block is cut loose from the block above: the parent's
        /// stacked-child link and the block's own parent link are cleared. A comment keeps its link
        /// to the block it belongs to. Only the stacked-child slot of the parent is cleared here;
        /// inside and value slots are not touched.
        /// </summary>
        public static void SetDraggedStart(UIElement uie)
        {
            if (uie != null)
            {
                Block b = GetBlock(uie);
                UIElement parentBlock = BlockHelper.GetParentBlock(uie);
                // The test passes for every block except one whose set and type are both Comment.
                if (parentBlock != null && (b.BlockSetType != BlockSetType.Comment || b.BlockType != BlockType.Comment))
                {
                    BlockHelper.SetChildBlock(parentBlock, null);
                    BlockHelper.SetParentBlock(uie, null);
                }
            }
        }

        /// <summary>
        /// Hands the end of a drag, with the drop target found by GetDraggedOver, to the control
        /// itself; each call is guarded by its own type test, so at most one runs and unknown
        /// elements are passed over.
        /// </summary>
        public static void SetDraggedDone(UIElement sender, UIElement uie, OverInfo droppedOn)
        {
            if (uie != null)
            {
                BlockSensingControl osc1 = uie as BlockSensingControl;
                if (osc1 != null) osc1.SetDraggedDone(sender, droppedOn);

                BlockOperatorsControl osc2 = uie as BlockOperatorsControl;
                if (osc2 != null) osc2.SetDraggedDone(sender, droppedOn);

                BlockMotionControl osc3 = uie as BlockMotionControl;
                if (osc3 != null) osc3.SetDraggedDone(sender, droppedOn);

                BlockSpeechControl osc4 = uie as BlockSpeechControl;
                if (osc4 != null) osc4.SetDraggedDone(sender, droppedOn);

                BlockSoundControl osc5 = uie as BlockSoundControl;
                if (osc5 != null) osc5.SetDraggedDone(sender, droppedOn);

                BlockControlControl osc6 = uie as BlockControlControl;
                if (osc6 != null) osc6.SetDraggedDone(sender, droppedOn);

                BlockEventsControl osc7 = uie as BlockEventsControl;
                if (osc7 != null) osc7.SetDraggedDone(sender, droppedOn);

                BlockDataControl osc8 = uie as BlockDataControl;
                if (osc8 != null) osc8.SetDraggedDone(sender, droppedOn);

                BlockCommentControl osc9 = uie as BlockCommentControl;
                if (osc9 != null) osc9.SetDraggedDone(sender, droppedOn);
            }
        }


        /// <summary>
        /// A null or non-visible target cannot receive a drop; otherwise its rendered size is used
        /// for the hit test.
        /// </summary>
        public static bool IfOnDrop(double xSource, double ySource, double xTarget, double yTarget, UIElement uie)
        {
            if (uie != null && uie.Visibility == Visibility.Visible)
            {
                return IfOnDrop(xSource, ySource, xTarget, yTarget, uie.RenderSize.Width, uie.RenderSize.Height);
            }
            return false;
        }

        /// <summary>
        /// Hit test with slack of 10 units to either side and 5 above and below, using strict
        /// comparisons. Example: a target at (100, 50) sized 80 by 20 accepts x strictly between 90
        /// and 190 and y strictly between 45 and 75, so x = 90 misses.
        /// </summary>
        public static bool IfOnDrop(double xSource, double ySource, double xTarget, double yTarget, double width, double height)
        {
            if (xSource > (xTarget - 10) && ySource > (yTarget - 5) && xSource < (xTarget + width + 10) && ySource < (yTarget + height + 5)) return true;

            return false;
        }

        /// <summary>
        /// Marks an element as a drop candidate with a blur effect, turning text boxes and combos
        /// grey with white text; clearing it removes the effect, restores white with black text and
        /// hides the border. The border is shown only when SetBlurBorder managed to size it.
        /// </summary>
        public static void SetBlur(UIElement uie, UIElement border, bool state)
        {
            if (state)
            {
                uie.Effect = new BlurEffect();

                TextBox tb = uie as TextBox;
                if (tb != null)
                {
                    tb.Background = new SolidColorBrush(Colors.Gray);
                    tb.Foreground = new SolidColorBrush(Colors.White);
                }

                ComboBox cb = uie as ComboBox;
                if (cb != null)
                {
                    cb.Background = new SolidColorBrush(Colors.Gray);
                    cb.Foreground = new SolidColorBrush(Colors.White);
                }

                // if there is a relative border block then size it according to the blur size

                if (border != null)
                {
                    if (SetBlurBorder(uie, tb, cb, uie as Image, border)) border.Visibility = Visibility.Visible;
                }
            }
            else // remove the blur
            {
                uie.Effect = null;

                TextBox tb = uie as TextBox;
                if (tb != null)
                {
                    tb.Background = new SolidColorBrush(Colors.White);
                    tb.Foreground = new SolidColorBrush(Colors.Black);
                }

                ComboBox cb = uie as ComboBox;
                if (cb != null)
                {
                    cb.Background = new SolidColorBrush(Colors.White);
                    cb.Foreground = new SolidColorBrush(Colors.Black);
                }

                if (border != null) border.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Clears the highlight from the block control itself and then lets the control clear its
        /// inner parts; the control is chosen by blk.BlockSetType, so blk must describe uie. Sound
        /// blocks have no case, so only their outer highlight is cleared.
        /// </summary>
        public static void ClearAllBlur(UIElement uie, Block blk)
        {
            if (uie != null)
            {
                BlockHelper.SetBlur(uie, null, false);

                switch (blk.BlockSetType)
                {
                    case BlockSetType.Control:
                        BlockControlControl osc1 = uie as BlockControlControl;
                        if (osc1 != null) osc1.ClearAllBlur();
                        break;
                    case BlockSetType.Operators:
                        BlockOperatorsControl osc2 = uie as BlockOperatorsControl;
                        if (osc2 != null) osc2.ClearAllBlur();
                        break;
                    case BlockSetType.Speech:
                        BlockSpeechControl osc4 = uie as BlockSpeechControl;
                        if (osc4 != null) osc4.ClearAllBlur();
                        break;
                    case BlockSetType.Motion:
                        BlockMotionControl osc5 = uie as BlockMotionControl;
                        if (osc5 != null) osc5.ClearAllBlur();
                        break;
                    case BlockSetType.Data:
                        BlockDataControl osc6 = uie as BlockDataControl;
                        if (osc6 != null) osc6.ClearAllBlur();
                        break;
                    case BlockSetType.Sensing:
                        BlockSensingControl osc7 = uie as BlockSensingControl;
                        if (osc7 != null) osc7.ClearAllBlur();
                        break;
                    case BlockSetType.Comment:
                        BlockCommentControl osc8 = uie as BlockCommentControl;
                        if (osc8 != null) osc8.ClearAllBlur();
                        break;
                    case BlockSetType.Events:
                        BlockEventsControl osc9 = uie as BlockEventsControl;
                        if (osc9 != null) osc9.ClearAllBlur();
                        break;
                }
            }
        }

        /// <summary>
        /// Walks upward from parent to the root and resizes each block on the way, so a container
        /// grows or shrinks after something inside it changes. More than 1000 steps raises
        /// ApplicationException; a sound block has no case in the switch and is passed over.
        /// </summary>
        public static void ResizeBlocks(UIElement parent)
        {
            int j = 0;
            while (parent != null)
            {
                Block blk = BlockHelper.GetBlock(parent);
                if (blk != null)
                {
                    switch (blk.BlockSetType)
                    {
                        case BlockSetType.Events:
                            {
                                BlockEventsControl oc1 = parent as BlockEventsControl;
                                if (oc1 != null) oc1.SetSize();
                                break;
                            }
                        case BlockSetType.Control:
                            {
                                BlockControlControl oc2 = parent as BlockControlControl;
                                if (oc2 != null) oc2.SetSize();
                                break;
                            }
                        case BlockSetType.Operators:
                            {
                                BlockOperatorsControl oc3 = parent as BlockOperatorsControl;
                                if (oc3 != null) oc3.SetSize();
                                break;
                            }
                        case BlockSetType.Speech:
                            {
                                BlockSpeechControl oc4 = parent as BlockSpeechControl;
                                if (oc4 != null) oc4.SetSize();
                                break;
                            }
                        case BlockSetType.Motion:
                            {
                                BlockMotionControl oc5 = parent as BlockMotionControl;
                                if (oc5 != null) oc5.SetSize();
                                break;
                            }
                        case BlockSetType.Data:
                            {
                                BlockDataControl oc6 = parent as BlockDataControl;
                                if (oc6 != null) oc6.SetSize();
                                break;
                            }
                        case BlockSetType.Sensing:
                            {
                                BlockSensingControl oc7 = parent as BlockSensingControl;
                                if (oc7 != null) oc7.SetSize();
                                break;
                            }
                        case BlockSetType.Comment:
                            {
                                BlockCommentControl oc8 = parent as BlockCommentControl;
                                if (oc8 != null) oc8.SetSize();
                                break;
                            }
                    }
                }
                // Moving to the parent ends the loop at the root, whose parent link is null.
                parent = BlockHelper.GetParentBlock(parent);
                if (j++ > 1000) 
                    throw new ApplicationException("BrokeResizeBlocks");
            }
        }

        /// <summary>
        /// Lays out the whole tree that contains uie: first the value blocks of the root, then
        /// everything stacked under or inside it, starting from the root's top. The counter is
        /// passed by value, so each recursion level counts its own depth rather than total work.
        /// </summary>
        public static void RepositionBlocks(UIElement uie)
        {
            int stackProtect=0;
            UIElement parent = BlockHelper.GetUltimateParent(uie);
            BlockHelper.RepositionOperatorBlocks(parent, stackProtect);
            BlockHelper.RepositionChildBlocks(parent, Canvas.GetTop(parent), stackProtect);
        }

        /// <summary>
        /// Follows parent links to the top and returns that block, uie itself when it has no
        /// parent, or null for null. More than 1000 steps raises ApplicationException.
        /// </summary>
        public static UIElement GetUltimateParent(UIElement uie)
        {
            UIElement parent = uie; // in case child has no parent
            if (uie != null)
            {
                UIElement ultimateparent = null;
                int stackProtect = 0;
                do
                {
                    ultimateparent = BlockHelper.GetParentBlock(parent);
                    if (ultimateparent != null) parent = ultimateparent;
                    if (stackProtect++ > 1000)
                        throw new ApplicationException("BrokeGetUltimateParent");
                }
                while (ultimateparent != null); // repeat until all ascendents are determined
            }
            return parent;
        }

        /// <summary>
        /// Places the blocks hanging from parent and recurses into each: the stacked child goes
        /// directly under at the same left, inside blocks are indented by the container's pillar
        /// width, and a comment keeps its stored offset. The offset is measured from the child's
        /// own parent link, so that link must point back at parent. Because stackProtect is passed
        /// by value, the guard limits the depth of nesting to 1000.
        /// </summary>
        public static void RepositionChildBlocks(UIElement parent, double masterTop, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackRepositionChildBlocks");
            UIElement child = BlockHelper.GetChildBlock(parent);

            // A block recorded as its own child would recurse forever, so that case stops here.
            if (child == parent)
                return; // LOOP 

            double x;
            if (child != null)
            {
                x = masterTop;
                child.SetValue(Canvas.LeftProperty, Canvas.GetLeft(parent)); // inherit the left position of the parent
                // Example: parent top 100 with height 40 puts the child at 100 + 40 - 4 = 136.
                x += BlockHelper.GetBlockHeight(BlockHelper.GetParentBlock(child), BlockHelper.DropType.Outside);
                child.SetValue(Canvas.TopProperty, x);
                BlockHelper.RepositionOperatorBlocks(child, stackProtect); // reposition any child operator sub-blocks only if this child has moved.
                BlockHelper.RepositionChildBlocks(child, x, stackProtect);
            }
            child = BlockHelper.GetTopInsideBlock(parent);
            if (child != null)
            {
                x = masterTop;
                child.SetValue(Canvas.LeftProperty, Canvas.GetLeft(parent) + BlockHelper.GetBlockInsideIndent(parent)); // indent the left position of the left extent of the parent container block
                // For a repeat, forever, if or until container this adds the height of its left
                // arm less 4, so the first inside block starts just below the header; for other
                // types it falls back to the full height less 4.
                x += BlockHelper.GetBlockHeight(BlockHelper.GetParentBlock(child), BlockHelper.DropType.InsideTop);
                child.SetValue(Canvas.TopProperty, x);
                BlockHelper.RepositionOperatorBlocks(child, stackProtect); // reposition any child operator sub-blocks only if this child has moved.
                BlockHelper.RepositionChildBlocks(child, x, stackProtect);
            }
            child = BlockHelper.GetBottomInsideBlock(parent);
            if (child != null)
            {
                x = masterTop;
                child.SetValue(Canvas.LeftProperty, Canvas.GetLeft(parent) + BlockHelper.GetBlockInsideIndent(parent)); // indent the left position of the left extent of the parent container block
                // Only IfElse has its own second-slot offset (middle arm top margin plus its
                // height, less 4); for any other type the full height less 4 is used.
                x += BlockHelper.GetBlockHeight(BlockHelper.GetParentBlock(child), BlockHelper.DropType.InsideBottom);
                child.SetValue(Canvas.TopProperty, x);
                BlockHelper.RepositionOperatorBlocks(child, stackProtect); // reposition any child operator sub-blocks only if this child has moved.
                BlockHelper.RepositionChildBlocks(child, x, stackProtect);
            }
            child = BlockHelper.GetCommentBlock(parent);
            if (child != null)
            {
                // Comments are placed relative to the parent's top, not masterTop, and are not
                // recursed into because they hold no blocks.
                Point p = BlockHelper.GetCommentOffset(child);
                child.SetValue(Canvas.LeftProperty, Canvas.GetLeft(parent) + p.X);
                child.SetValue(Canvas.TopProperty, Canvas.GetTop(parent) + p.Y);
            }
        }

        /// <summary>
        /// Places the blocks in the value slots of parent at the slot positions from
        /// GetOperatorLeft/GetOperatorRight and GetOperatorTop, plus the inserted block's own
        /// insets, then places the blocks nested inside those. Example: a data block in the first
        /// slot of a motion block at (100, 200) whose MotionText margin is (60, 8) lands at left
        /// 160 + 0 and top 200 + 8 + 2 + 5 = 215.
        /// </summary>
        public static void RepositionOperatorBlocks(UIElement parent, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackRepositionOperatorBlocks");
            UIElement child = BlockHelper.GetLeftOperatorBlock(parent);
            if (child != null)
            {
                child.SetValue(Canvas.LeftProperty, BlockHelper.GetOperatorLeft(parent) + BlockHelper.GetLeftBorder(child));
                child.SetValue(Canvas.TopProperty, BlockHelper.GetOperatorTop(parent) + BlockHelper.GetTopBorder(child));
                BlockHelper.RepositionOperatorBlocks(child, stackProtect);
            }
            child = BlockHelper.GetRightOperatorBlock(parent);
            if (child != null)
            {
                child.SetValue(Canvas.LeftProperty, BlockHelper.GetOperatorRight(parent) + BlockHelper.GetLeftBorder(child));
                child.SetValue(Canvas.TopProperty, BlockHelper.GetOperatorTop(parent) + BlockHelper.GetTopBorder(child));
                BlockHelper.RepositionOperatorBlocks(child, stackProtect);
            }
        }

        /// <summary>
        /// Gives each level of nested value blocks a z-index one higher than its host, so an inner
        /// value block is drawn over the block that holds it.
        /// </summary>
        public static void SetOperatorBlocksZIndex(UIElement parent, int newZIndex, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackSetOperatorBlocksZIndex");
            UIElement child = BlockHelper.GetLeftOperatorBlock(parent);
            if (child != null)
            {
                child.SetValue(Canvas.ZIndexProperty, newZIndex + 1);
                BlockHelper.SetOperatorBlocksZIndex(child, newZIndex + 1, stackProtect);
            }
            child = BlockHelper.GetRightOperatorBlock(parent);
            if (child != null)
            {
                child.SetValue(Canvas.ZIndexProperty, newZIndex + 1);
                BlockHelper.SetOperatorBlocksZIndex(child, newZIndex + 1, stackProtect);
            }
        }

        /// <summary>
        /// Records where a comment sits relative to its block, so RepositionChildBlocks can put it
        /// back in the same relative place after the block moves; a comment with no parent, or any
        /// other element, is left unchanged.
        /// </summary>
        public static void SetCommentOffset(UIElement uie) 
        {
            BlockCommentControl comment = uie as BlockCommentControl;
            if (comment != null)
            {
                if (comment.ParentBlockControl != null)
                {
                    comment.OffsetFromParent.X = Canvas.GetLeft(uie) - Canvas.GetLeft(comment.ParentBlockControl);
                    comment.OffsetFromParent.Y = Canvas.GetTop(uie) - Canvas.GetTop(comment.ParentBlockControl);
                }
            }
        }

        /// <summary>
        /// Clears the block's link to this comment; the comment's own parent link is left as it is.
        /// </summary>
        public static void ClearCommentParent(UIElement uie)
        {
            BlockCommentControl comment = uie as BlockCommentControl;
            if (comment != null)
            {
                if (comment.ParentBlockControl != null)
                {
                    SetCommentBlock(comment.ParentBlockControl, null);
                }
            }
        }

        /// <summary>
        /// Brings uie in front of everything on the canvas by giving it one more than the highest
        /// z-index found. When that highest value exceeds 32000 every child is reset to 1 first, so
        /// uie gets 2. With setConnected, the blocks stacked under uie share its value and value
        /// blocks are placed above.
        /// </summary>
        public static void SetZIndex(Canvas canvas, UIElement uie, bool setConnected)
        {
          int stackProtect = 0;
          int newZIndex = 0;
            foreach (UIElement b in canvas.Children)
            {
                int z = (int)b.GetValue(Canvas.ZIndexProperty);
                if (z > newZIndex) newZIndex = z;
            }
            // Example: a highest value of 32001 resets every child to 1 and uie to 2, keeping the
            // numbers from growing without end.
            if (newZIndex > 32000) 
            {
                foreach (UIElement b in canvas.Children)
                {
                    b.SetValue(Canvas.ZIndexProperty, 1);
                }
                newZIndex = 1;
            }
            uie.SetValue(Canvas.ZIndexProperty, newZIndex + 1);
 
            // Example: with a highest value of 10, uie and the blocks stacked under it get 11, the
            // value blocks of those stacked blocks get 12, and uie's own value blocks get 13.
            if (setConnected) // on the first pass ensure the child blocks are properly ordered and again at the end ensure the operator blocks are ordered
            {
                SetChildBlocksZIndex(uie, newZIndex + 1, stackProtect);
                SetOperatorBlocksZIndex(uie, newZIndex + 2, stackProtect);
            }
        }

        /// <summary>
        /// Gives every block down the stack under parent the same z-index and lifts their value
        /// blocks one above it; blocks in inside slots are not visited.
        /// </summary>
        public static void SetChildBlocksZIndex(UIElement parent, int newZIndex, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackSetChildBlocksZIndex");
            UIElement child = BlockHelper.GetChildBlock(parent);
            if (child != null)
            {
                child.SetValue(Canvas.ZIndexProperty, newZIndex);
                BlockHelper.SetOperatorBlocksZIndex(child, newZIndex, stackProtect);
                BlockHelper.SetChildBlocksZIndex(child, newZIndex, stackProtect);
            }
        }

        /// <summary>
        /// Puts the value blocks of parent, and those nested inside them, onto the canvas; parent
        /// itself is not added, so its caller adds it.
        /// </summary>
        public static void AddOperatorBlocks(UIElement parent, Canvas canvas, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackAddOperatorBlocks");
            UIElement child = BlockHelper.GetLeftOperatorBlock(parent);
            if (child != null)
            {
                canvas.Children.Add(child);
                BlockHelper.AddOperatorBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetRightOperatorBlock(parent);
            if (child != null)
            {
                canvas.Children.Add(child);
                BlockHelper.AddOperatorBlocks(child, canvas, stackProtect);
            }
        }

        /// <summary>
        /// Puts everything hanging from parent onto the canvas: the stacked child, both inside
        /// blocks with their value blocks and descendants, and the attached comment. Parent itself
        /// and its own value blocks are not added here, so a caller adds those separately.
        /// </summary>
        public static void AddChildBlocks(UIElement parent, Canvas canvas, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackAddChildBlocks");
            UIElement child = BlockHelper.GetChildBlock(parent);
            if (child != null)
            {
                canvas.Children.Add(child);
                BlockHelper.AddOperatorBlocks(child, canvas, stackProtect); // find out if there are any operator blocks on the child block and trace back
                BlockHelper.AddChildBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetTopInsideBlock(parent);
            if (child != null)
            {
                canvas.Children.Add(child);
                BlockHelper.AddOperatorBlocks(child, canvas, stackProtect); // find out if there are any operator blocks on the child block and trace back
                BlockHelper.AddChildBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetBottomInsideBlock(parent);
            if (child != null)
            {
                canvas.Children.Add(child);
                BlockHelper.AddOperatorBlocks(child, canvas, stackProtect); // find out if there are any operator blocks on the child block and trace back
                BlockHelper.AddChildBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetCommentBlock(parent);
            if (child != null)
            {
                canvas.Children.Add(child);
            }
        }

        /// <summary>
        /// Takes the value blocks of parent, and those nested inside them, off the canvas; the
        /// links between blocks are kept.
        /// </summary>
        public static void RemoveOperatorBlocks(UIElement parent, Canvas canvas, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackRemoveOperatorBlocks");
            UIElement child = BlockHelper.GetLeftOperatorBlock(parent);
            if (child != null)
            {
                canvas.Children.Remove(child);
                BlockHelper.RemoveOperatorBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetRightOperatorBlock(parent);
            if (child != null)
            {
                canvas.Children.Remove(child);
                BlockHelper.RemoveOperatorBlocks(child, canvas, stackProtect);
            }
        }

        /// <summary>
        /// Mirror of AddChildBlocks: takes every descendant and the attached comment off the canvas
        /// while keeping all links, so the same tree can be added again later.
        /// </summary>
        public static void RemoveChildBlocks(UIElement parent, Canvas canvas, int stackProtect)
        {
            if (stackProtect++ > 1000)
                throw new ApplicationException("StackRemoveChildBlocks");
            UIElement child = BlockHelper.GetChildBlock(parent);
            if (child != null)
            {
                canvas.Children.Remove(child);
                BlockHelper.RemoveOperatorBlocks(child, canvas, stackProtect);
                BlockHelper.RemoveChildBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetTopInsideBlock(parent);
            if (child != null)
            {
                canvas.Children.Remove(child);
                BlockHelper.RemoveOperatorBlocks(child, canvas, stackProtect);
                BlockHelper.RemoveChildBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetBottomInsideBlock(parent);
            if (child != null)
            {
                canvas.Children.Remove(child);
                BlockHelper.RemoveOperatorBlocks(child, canvas, stackProtect);
                BlockHelper.RemoveChildBlocks(child, canvas, stackProtect);
            }
            child = BlockHelper.GetCommentBlock(parent);
            if (child != null)
            {
                canvas.Children.Remove(child);
            }
        }

        /// <summary>
        /// Left indent for blocks inside the five container types, equal to the width of the
        /// container's bottom pillar; every other element gives 0.
        /// </summary>
        public static double GetBlockInsideIndent(UIElement parent)
        {
            BlockControlControl bcc = parent as BlockControlControl;
            if (bcc != null)
            {
                switch (bcc.Block.BlockType)
                {
                    case BlockType.RepeatTimes:
                    case BlockType.Forever:
                    case BlockType.If:
                    case BlockType.IfElse:
                    case BlockType.RepeatUntil:
                        return bcc.BottomPillar.Width;
                }
            }
            return 0;
        }

        /// <summary>
        /// Vertical distance from a block's top to where a block in the given slot begins. The
        /// InsideTop and InsideBottom cases only apply to the listed container types; everything
        /// else falls through to the full height less 4, which for a container already includes
        /// what it holds.
        /// </summary>
        public static double GetBlockHeight(UIElement parent, DropType blockLocation)
        {
            BlockControlControl bcc = parent as BlockControlControl;
            switch (blockLocation)
            {
                case BlockHelper.DropType.InsideTop:
                    if (bcc != null)
                    {
                        switch (bcc.Block.BlockType)
                        {
                            case BlockType.RepeatTimes:
                            case BlockType.Forever:
                            case BlockType.If:
                            case BlockType.IfElse:
                            case BlockType.RepeatUntil:
                                // Example: a Forever block whose left arm is 30 high puts its
                                // first inside block 26 below its top.
                                return bcc.Left.Height-4;
                        }
                    }
                    break;
                case BlockHelper.DropType.InsideBottom:
                    if (bcc != null)
                    {
                        switch (bcc.Block.BlockType)
                        {
                            case BlockType.IfElse:
                                return bcc.MidLeft.Margin.Top + bcc.MidLeft.Height - 4;
                        }
                    }
                    break;
            }
            return BlockHelper.GetHeight(parent) - 4; // already includes any nested child/parent control heights - 4 is magic number (margins)
        }

        /// <summary>
        /// Total height of a stack starting at child itself and following stacked-child links, each
        /// counted as its Outside height. Example: two blocks 40 and 30 high give 36 + 26 = 62; a
        /// null child gives 8. More than 1000 blocks raises ApplicationException.
        /// </summary>
        public static double GetHeightOfChildren(UIElement child)
        {
            int stackProtect = 0;
            double tot = 0;
            for (; child != null; child = BlockHelper.GetChildBlock(child))
            {
                tot += BlockHelper.GetBlockHeight(child, BlockHelper.DropType.Outside);
                if (stackProtect++ > 1000)
                    throw new ApplicationException("BrokeGetHeightOfChildren");
            }
            return (stackProtect == 0 ? 8 : tot); // 8 is magic number (margins)
        }

        /// <summary>
        /// Cuts uie loose from its parent, whichever slot held it, and resizes the ancestors. With
        /// ignoreCommentBlocks set, a comment is left attached and false is returned. Returns true
        /// only when there was a parent to detach from.
        /// </summary>
        public static bool RemoveFromParent(UIElement uie, bool ignoreCommentBlocks)
        {
            Block b;
            if (ignoreCommentBlocks)
            {
                b = BlockHelper.GetBlock(uie);
                if (b.BlockSetType == BlockSetType.Comment && b.BlockType == BlockType.Comment) return false; // if this is a comment, cannot remove
            }
            UIElement parent = BlockHelper.GetParentBlock(uie);
            if (parent != null)
            {
                BlockHelper.SetParentBlock(uie, null);
                // Each slot is compared by reference, so only the slot that actually holds uie is
                // cleared.
                if (BlockHelper.GetChildBlock(parent) == uie) BlockHelper.SetChildBlock(parent, null);
                if (BlockHelper.GetTopInsideBlock(parent) == uie) BlockHelper.SetTopInsideBlock(parent, null);
                if (BlockHelper.GetBottomInsideBlock(parent) == uie) BlockHelper.SetBottomInsideBlock(parent, null);
                if (BlockHelper.GetLeftOperatorBlock(parent) == uie) BlockHelper.SetLeftOperatorBlock(parent, null);
                if (BlockHelper.GetRightOperatorBlock(parent) == uie) BlockHelper.SetRightOperatorBlock(parent, null);

                if (BlockHelper.GetCommentBlock(parent) == uie) BlockHelper.SetCommentBlock(parent, null);

                // Resizing starts at the old parent so every container above it shrinks to fit.
                BlockHelper.ResizeBlocks(parent);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Text shown to the left of a value block, looked up through the Translator by an English
        /// key; the OPI types show their enum name untranslated, and any other type gets no label.
        /// </summary>
        public static string GetLeftLabelForBlock(Block b)
        {
            switch (b.BlockType)
            {
                case BlockType.MouseX: return Translator.GetText("mouse x");
                case BlockType.MouseY: return Translator.GetText("mouse y");
                case BlockType.FaceSize: return Translator.GetText("size");
                case BlockType.FacesDetected: return Translator.GetText("detected");
                case BlockType.CameraX: return Translator.GetText("camera x");
                case BlockType.CameraY: return Translator.GetText("camera y");
                case BlockType.CameraColour: return Translator.GetText("camera colour");
                case BlockType.Movement: return Translator.GetText("change");
                case BlockType.SaturationX: return Translator.GetText("camera saturation x");
                case BlockType.SaturationY: return Translator.GetText("camera saturation y");
                case BlockType.ColourName: return Translator.GetText("colour name");
                case BlockType.Temperature: return Translator.GetText("temperature");
                case BlockType.Timer: return Translator.GetText("timer");
                case BlockType.Weather: return Translator.GetText("weather");
                case BlockType.Answer: return Translator.GetText("answer");
                case BlockType.Speech: return Translator.GetText("speech");
                case BlockType.TopLip: return Translator.GetText("toplip");
                case BlockType.BottomLip: return Translator.GetText("bottomlip");
                case BlockType.Loudness: return Translator.GetText("loudness");
                case BlockType.MessageParameter: return Translator.GetText("message parameter");
                case BlockType.MessageID: return Translator.GetText("message id");
                case BlockType.GenericMotor: return Translator.GetText("motor");
                case BlockType.GenericLED: return Translator.GetText("eyes");
                case BlockType.GenericInput: return Translator.GetText("input");
                case BlockType.GenericBooleanInput: return Translator.GetText("input");
                case BlockType.GenericTime: return Translator.GetText("current");
                case BlockType.GenericKeyPress: return Translator.GetText("key");
                case BlockType.Webservice: return Translator.GetText("webservice");
                case BlockType.I2CInput: return Translator.GetText("sensor");
                case BlockType.ResetTimer: return Translator.GetText("reset timer");
                case BlockType.AskAndWait: 
                case BlockType.AskAndListen: return Translator.GetText("ask");
                case BlockType.OPIHeight:
                case BlockType.OPITemperature:
                case BlockType.OPIVerticalVelocity:
                case BlockType.OPIHorizontalVelocity:
                case BlockType.OPILocationX:
                case BlockType.OPILocationY:
                case BlockType.OPICourseDegrees:
                    return b.BlockType.ToString(); // label not translated
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Attaches a comment to a block: the comment is placed 20 units right of the block's given
        /// width at the same top, any old links on both sides are undone, the new links are made
        /// both ways, and the offset is recorded. The offset is taken after positioning, so a block
        /// at (100, 50) with width 150 puts the comment at (270, 50) with offset (170, 0).
        /// </summary>
        public static void AttachCommentBlock(UIElement uie, double width, UIElement droppedBlockControl)
        {
            Canvas.SetLeft(droppedBlockControl, Canvas.GetLeft(uie) + width + 20);
            Canvas.SetTop(droppedBlockControl, Canvas.GetTop(uie));

            UIElement oldparent = BlockHelper.GetParentBlock(droppedBlockControl);
            // A comment moved from another block is first removed from that block's comment slot.
            if (oldparent != null) BlockHelper.SetCommentBlock(oldparent, null); // decouple the old parent if there is one
            UIElement oldchild = BlockHelper.GetCommentBlock(uie);
            // The comment this block held before loses its parent link, so it stands alone on the
            // canvas.
            if (oldchild != null) BlockHelper.SetParentBlock(oldchild, null); // decouple the old child if there is one

            BlockHelper.SetCommentBlock(uie, droppedBlockControl);
            BlockHelper.SetParentBlock(droppedBlockControl, uie);
            BlockHelper.SetCommentOffset(droppedBlockControl);
        }

        /// <summary>
        /// Rewrites a saved motor name between the two configuration versions: with "Version 1" any
        /// name containing LIP becomes "MouthOpen", otherwise any name containing MOUTH becomes
        /// "TopLip"; other names come back unchanged.
        /// </summary>
        private static string MapMotorForVersion(Config config, string name)
        {
            if (config.ZalrevoVersion == "Version 1")
            {
                if (name.ToUpper().Contains("LIP")) return "MouthOpen";
                return name;
            }
            else
            {
                if (name.ToUpper().Contains("MOUTH")) return "TopLip";
                return name;
            }
        }

        /// <summary>
        /// Sizes the highlight border around a blurred text box, combo or image; returns false when
        /// border is not a Border or the element is none of those three. When more than one is
        /// given, the image margin takes precedence, then the combo's.
        /// </summary>
        private static bool SetBlurBorder(UIElement uie, TextBox tb, ComboBox cb, Image ib, UIElement border)
        {
            Border b = border as Border;
 
            if (b == null) return false;
            if (ib == null && cb == null && tb == null) return false;

            Thickness t = new Thickness(0);
            if (tb != null) t = tb.Margin;
            if (cb != null) t = cb.Margin;
            if (ib != null) t = ib.Margin;

            // Example: an element margin of (10, 5) with a border thickness of 4 moves the border
            // to (8, 3), and the width and height below grow by 4 over the rendered size.
            b.Margin = new Thickness(t.Left - b.BorderThickness.Right/2, t.Top - b.BorderThickness.Top / 2, 0, 0); // blur effect makes the border at the right and bottom larger so move it equally
            b.Width = uie.RenderSize.Width + b.BorderThickness.Right;
            b.Height = uie.RenderSize.Height + b.BorderThickness.Top;
            return true;
        }
    }
}
