/*
 * A WPF canvas block for speech commands (say, say until done, set voice, set speech prosody, say
 * from a .csv list, stop all speech). It has three entry points: new from defaults, copied from
 * another control, and rebuilt from a saved ProgramItem. Each ends with SetVisibility, which picks
 * the parts shown for the BlockType, and then clears Block.Edited. SetSize lays the parts out left
 * to right and adds the width of any block embedded in a text slot. IfOnDrop hit-tests a dragged
 * block and SetDraggedDone links it into the stack or a slot. GetProgramItemFromBlock turns the
 * text, embedded blocks and list choice back into a ProgramItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Speech.Recognition;
using Microsoft.Win32;

namespace ZalreVo
{
    public partial class BlockSpeechControl : UserControl
    {
        // MenuClick
        public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent(
            "Duplicate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockSpeechControl));
        /// <summary>
        /// All five routed events use bubble routing, so a handler on any ancestor element receives
        /// them. The context menu click handlers at the end of this class raise them, and this
        /// control does not handle them itself.
        /// </summary>
        public event RoutedEventHandler Duplicate
        {
            add { AddHandler(DuplicateEvent, value); }
            remove { RemoveHandler(DuplicateEvent, value); }
        }
        public static readonly RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent(
            "Copy", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockSpeechControl));
        public event RoutedEventHandler Copy
        {
            add { AddHandler(CopyEvent, value); }
            remove { RemoveHandler(CopyEvent, value); }
        }
        public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent(
            "Help", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockSpeechControl));
        public event RoutedEventHandler Help
        {
            add { AddHandler(HelpEvent, value); }
            remove { RemoveHandler(HelpEvent, value); }
        }
        public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent(
            "Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockSpeechControl));
        public event RoutedEventHandler Delete
        {
            add { AddHandler(DeleteEvent, value); }
            remove { RemoveHandler(DeleteEvent, value); }
        }
        /// <summary>
        /// AddComment_Click raises this event only while CommentControl is null, so a block never
        /// asks for a second comment.
        /// </summary>
        public static readonly RoutedEvent AddCommentEvent = EventManager.RegisterRoutedEvent(
            "AddComment", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockSpeechControl));
        public event RoutedEventHandler AddComment
        {
            add { AddHandler(AddCommentEvent, value); }
            remove { RemoveHandler(AddCommentEvent, value); }
        }

        /// <summary>
        /// This control only writes the flag: the MouseEnter and MouseLeave handlers on the text
        /// boxes and the combo list set and clear it.
        /// </summary>
        public bool DontDrag = false; /*< on enter of text, prevent block drag by mouse >*/
        /// <summary>
        /// Parent and child links chain stacked blocks vertically. OperatorBlockControl and
        /// ParameterBlockControl hold blocks sitting in the TextText and ParameterText slots. While
        /// one is set, SetSize hides the matching text box and uses that block's width instead.
        /// </summary>
        public UIElement ParentBlockControl = null;
        public UIElement ChildBlockControl = null;
        public UIElement OperatorBlockControl = null;
        public UIElement ParameterBlockControl = null;
        /// <summary>
        /// TextValue and ParameterValue are updated by the TextChanged handlers and are the strings
        /// saved by GetProgramItemFromBlock. Selected is the chosen ComboList key, as a Translation
        /// key or the item's ToString.
        /// </summary>
        public string TextValue = string.Empty;
        public string ParameterValue = string.Empty;
        public string Selected = string.Empty;
        public UIElement CommentControl = null;
        public Block Block;

        /// <summary>
        /// The dropdown source depends on the type. DBFile fills ComboList from dataFilePath,
        /// passing ".csv" to FillDropdown. SetVoice uses the installed voices and SetProsody uses
        /// the prosody translations. Whatever FillDropdown returns becomes Selected.
        /// </summary>
        public BlockSpeechControl(List<System.Speech.Synthesis.InstalledVoice> voices,
            List<Translation> prosodies, string dataFilePath, Block block, string defaultText)
        {
            InitializeComponent();
            FillMenuText();

            this.Block = block;
            
            switch (block.BlockType)
            {
                case BlockType.DBFile:
                    Selected = BlockHelper.FillDropdown(dataFilePath, ComboList, string.Empty, ".csv");
                    TextText.Text = string.Empty;
                    break;
                case BlockType.SetVoice:
                    Selected = BlockHelper.FillDropdown(voices, ComboList, string.Empty);
                    TextText.Text = string.Empty;
                    break;
                case BlockType.SetProsody:
                    Selected = BlockHelper.FillDropdown(prosodies, ComboList, string.Empty);
                    // SetProsody starts with "5" in its "to" value box. Other list types start
                    // blank, and the remaining types show defaultText.
                    TextText.Text = "5";
                    break;
                default:
                    TextText.Text = defaultText;
                    break;
            }
            // ParameterText starts empty for every block type. Only DBFile shows it, and SetSize
            // is what makes it visible.
            ParameterText.Text = string.Empty;

            SetVisibility();
            this.Block.Edited = false; /*< we set true later when they modify it >*/
        }

        /// <summary>
        /// Copies only what is visible: Block, the dropdown contents with the source's Selected
        /// preselected (list types only), and both text boxes. Canvas position, parent and child
        /// links, embedded blocks and the comment stay unset.
        /// </summary>
        public BlockSpeechControl(BlockSpeechControl source)
        {
            InitializeComponent();
            FillMenuText();

            this.Block = source.Block;

            switch (this.Block.BlockType)
            {
                case BlockType.DBFile:
                case BlockType.SetVoice:
                case BlockType.SetProsody:
                    Selected = BlockHelper.FillDropdown(source.ComboList, ComboList, source.Selected);
                    break;
            }
            TextText.Text = source.TextText.Text;
            ParameterText.Text = source.ParameterText.Text;

            SetVisibility();
            // Setting the text boxes above can raise TextChanged, whose handlers set Edited, so
            // the flag is cleared only after every assignment.
            this.Block.Edited = false; /*< we set true later when they modify it >*/
        }

        // from save file
        public BlockSpeechControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
        {
            InitializeComponent();
            FillMenuText();
            // Position and z-order come straight from the saved item, so a reloaded block lands
            // where it was saved.
            Canvas.SetLeft(this, pi.Left);
            Canvas.SetTop(this, pi.Top);
            SetValue(Canvas.ZIndexProperty, pi.ZIndex);

            this.Block = pi.Block;

            switch (this.Block.BlockType)
            {
                case BlockType.DBFile:
                    Selected = BlockHelper.FillDropdown(blockParameters.SpeechFilePath, ComboList, pi.ListSelected, ".csv");
                    break;
                case BlockType.SetVoice:
                    Selected = BlockHelper.FillDropdown(blockParameters.VoiceList, ComboList, pi.ListSelected);
                    break;
                case BlockType.SetProsody:
                    Selected = BlockHelper.FillDropdown(blockParameters.ProsodyList, ComboList, pi.ListSelected);
                    break;
            }

            // Value1 holds either a nested ProgramItem or plain text. A nested item is rebuilt
            // recursively through GetBlockFromProgramItem, added to the same canvas and parented
            // to this block. Plain text fills TextText. A null or empty string falls back to
            // pi.SayText.
            ProgramItem op1 = pi.Value1 as ProgramItem;
            if (op1 != null)
            {
                OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, op1, canvas, blockParameters);
                canvas.Children.Add(OperatorBlockControl);
                BlockHelper.SetParentBlock(OperatorBlockControl, this);
            } else
            {
                string sop1 = pi.Value1 as string;
                if (!string.IsNullOrEmpty(sop1))
                    TextText.Text = sop1;
                else
                    TextText.Text = pi.SayText;
            }
            // Value2 is handled like Value1 but for ParameterText and ParameterBlockControl,
            // including the same SayText fallback when it is empty.
            ProgramItem op2 = pi.Value2 as ProgramItem;
            if (op2 != null)
            {
                ParameterBlockControl = BlockHelper.GetBlockFromProgramItem(config, op2, canvas, blockParameters);
                canvas.Children.Add(ParameterBlockControl);
                BlockHelper.SetParentBlock(ParameterBlockControl, this);
            }
            else
            {
                string sop2 = pi.Value2 as string;
                if (!string.IsNullOrEmpty(sop2))
                    ParameterText.Text = sop2;
                else
                    ParameterText.Text = pi.SayText;
            }

            // Value3 is only read as a ProgramItem comment block. Any other value leaves
            // CommentControl null.
            ProgramItem comment = pi.Value3 as ProgramItem;
            if (comment != null)
            {
                CommentControl = BlockHelper.GetBlockFromProgramItem(config, comment, canvas, blockParameters);
                canvas.Children.Add(CommentControl);
                BlockHelper.SetParentBlock(CommentControl, this);
            }

            SetVisibility();
            this.Block.Edited = false; /*< we set true later when they modify it >*/
        }

        /// <summary>
        /// Removes the drop highlight from both slots. DropBorder is passed only with
        /// ParameterText, matching how SetBlur is called for that slot.
        /// </summary>
        public void ClearAllBlur()
        {
            BlockHelper.SetBlur(TextText, null, false);
            BlockHelper.SetBlur(ParameterText, DropBorder, false);
        }

        /// <summary>
        /// Lays the block out in one left-to-right pass. totalWidthComponents is the running x
        /// offset used as each part's left margin. totalWidth is the width given to Mid, MidTop and
        /// MidBottom. totalWidth starts at minus Tag.Width, so the middle strip excludes the Tag
        /// piece. Example for Say with Left.Width 10, Tag.Width 12, LeftLabel 30 and TextText 50:
        /// TextText's margin is 40, the offset ends at 10+30+50+4 = 94, Mid width is -12+30+50+4 =
        /// 72, and Right's margin is 93.
        /// </summary>
        public void SetSize()
        {
            double totalWidth = -Tag.Width;
            double totalWidthComponents = Left.Width;
            totalWidthComponents += LeftLabel.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
            totalWidth += LeftLabel.RenderSize.Width;

            // First pass, after the left label. SetVoice and DBFile place ComboList and add a
            // 4-pixel gap. SetProsody places ComboList followed by MidLabel ("to") with no gap.
            switch (this.Block.BlockType)
            {
                case BlockType.DBFile:
                case BlockType.SetVoice:
                    ComboList.Margin = new Thickness(totalWidthComponents, 2, 0, 0);
                    totalWidthComponents += ComboList.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                    totalWidth += ComboList.RenderSize.Width;

                    totalWidthComponents += 4;
                    totalWidth += 4;
                    break;
                case BlockType.SetProsody:
                    ComboList.Margin = new Thickness(totalWidthComponents, 2, 0, 0);
                    totalWidthComponents += ComboList.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                    totalWidth += ComboList.RenderSize.Width;

                    MidLabel.Margin = new Thickness(totalWidthComponents, 0, 0, 0);
                    totalWidthComponents += MidLabel.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                    totalWidth += MidLabel.RenderSize.Width;
                    break;
            }

            // Second pass places TextText for every type except StopAllSpeech and SetVoice. When
            // an operator block fills that slot, the box is hidden and the embedded block's
            // measured width advances the layout instead.
            switch (this.Block.BlockType)
            {
                case BlockType.StopAllSpeech:
                case BlockType.SetVoice:
                    break;
                // these all use TextText
                default:
                    TextText.Margin = new Thickness(totalWidthComponents, -4, 0, 0);
                    if (OperatorBlockControl != null)
                    {
                        TextText.Visibility = Visibility.Hidden;
                        double operatorBlockWidth = BlockHelper.GetWidth(OperatorBlockControl);
                        totalWidthComponents = totalWidthComponents + operatorBlockWidth; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                        totalWidth += operatorBlockWidth;
                    }
                    else
                    {
                        TextText.Visibility = Visibility.Visible;
                        totalWidthComponents += TextText.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                        totalWidth += TextText.RenderSize.Width;
                    }
                    break;
            }

            // Third pass adds the trailing parts. SayUntilDone gets its MidLabel. DBFile gets a
            // gap, ParameterText or its embedded block, then RightLabel. Every other type,
            // including SetProsody, SetVoice and StopAllSpeech, just gets 4 pixels of padding.
            switch (this.Block.BlockType)
            {
                case BlockType.SayUntilDone:
                    MidLabel.Margin = new Thickness(totalWidthComponents, 0, 0, 0);
                    totalWidthComponents += MidLabel.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                    totalWidth += MidLabel.RenderSize.Width;
                    break;

                case BlockType.DBFile:
                    totalWidthComponents += 4;
                    totalWidth += 4;
                    ParameterText.Margin = new Thickness(totalWidthComponents, -4, 0, 0);
                    if (ParameterBlockControl != null)
                    {
                        ParameterText.Visibility = Visibility.Hidden;
                        double operatorBlockWidth = BlockHelper.GetWidth(ParameterBlockControl);
                        totalWidthComponents = totalWidthComponents + operatorBlockWidth; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                        totalWidth += operatorBlockWidth;
                    }
                    else
                    {
                        ParameterText.Visibility = Visibility.Visible;
                        totalWidthComponents += ParameterText.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                        totalWidth += ParameterText.RenderSize.Width;
                    }
                    RightLabel.Margin = new Thickness(totalWidthComponents, 0, 0, 0);
                    totalWidthComponents += RightLabel.RenderSize.Width; /*< we have to get the width of the text here, because bounds is still the OLD width >*/
                    totalWidth += RightLabel.RenderSize.Width;
                    break;

                case BlockType.Say:
                default:
                    totalWidth += 4;
                    totalWidthComponents += 4;
                    break;
            }
            if (totalWidth > 0)
            {
                // on load, bounds is "0" and this is skipped
                Mid.Width = totalWidth;
                MidTop.Width = totalWidth;
                MidBottom.Width = totalWidth;
            }
            // Right is placed one pixel before the computed end, so it overlaps the middle strip
            // by one pixel.
            Right.Margin = new Thickness(totalWidthComponents - 1, 0, 0, 0);
            // An embedded block taller than the minimum makes this block its height plus 4 pixels
            // above and 4 below. Example: a 30-pixel operator gives 38, while a 16-pixel one
            // leaves 28.
            double height = 28; // the (min) per-block size
            if (OperatorBlockControl != null)
                height = Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
            if (ParameterBlockControl != null)
                height = Math.Max(BlockHelper.GetHeight(ParameterBlockControl) + 4 + 4, height);

            Left.Height = height;
            // Tag and Mid are shortened by their own vertical margins so their margins plus height
            // fit within the block height.
            Tag.Height = height - Tag.Margin.Top - Tag.Margin.Bottom;
            Mid.Height = height - Mid.Margin.Top - Mid.Margin.Bottom;
            Right.Height = height;

            int level = 0;
            // Runs after all slot margins are set, so the embedded blocks are repositioned against
            // the new offsets, starting at level 0.
            BlockHelper.RepositionOperatorBlocks(this, level);

            // set parent's height to self height
            Height = Right.Height;
        }

        /// <summary>
        /// Returns an OverInfo describing where the dragged block would land, or null. Stackable
        /// blocks (IsDroppableOn not None) are tested against this block's top or bottom.
        /// Reporter-style blocks are tested against the TextText and ParameterText slots. Slot hit
        /// areas use this block's canvas position plus the slot's margin.
        /// </summary>
        public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
        {
            // we are a program item being hovered
            // if the hover block is in self's position return self, otherwise return child
            BlockHelper.DropOnType dropOn = BlockHelper.IsDroppableOn(dragBlock, true);
            // For stackable blocks, a Both result first tests the drag's top-left against this
            // block, giving IsTopDropped true. Otherwise the test point moves down by the dragged
            // block's height plus heightOfChildren, so the bottom of the whole dragged stack is
            // checked. That case is rejected when both blocks share the same ultimate parent,
            // which stops a stack from being dropped onto its own chain.
            if (dropOn != BlockHelper.DropOnType.None)
            {
                if (dropOn == BlockHelper.DropOnType.Both &&
                    BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.Margin.Left, Canvas.GetTop(this) + this.Margin.Top, this))
                {
                    /*< we are hovered over 'this' >*/
                    return new OverInfo(this, null, true, 0, xSource, ySource);
                }
                else if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren, Canvas.GetLeft(this) + this.Margin.Left, Canvas.GetTop(this) + this.Margin.Top, this))
                {
                    /*< we are hovered under 'this' >*/
                    // only if it's not a child of this block
                    if (!object.ReferenceEquals(BlockHelper.GetUltimateParent(dragBlockControl), BlockHelper.GetUltimateParent(this)))
                        return new OverInfo(this, null, false, heightOfChildren, xSource, ySource);
                }
                // A stackable block that misses both positions returns null here and is never
                // offered the text slots.
                return null;
            }

            // the only items attached to ourselves 
            switch (dragBlock.BlockSetType)
            {
                case BlockSetType.Operators:
                    switch (dragBlock.BlockType)
                    {
                        case BlockType.Plus:
                        case BlockType.Minus:
                        case BlockType.Multiply:
                        case BlockType.Divide:
                        case BlockType.PickRandom:
                        case BlockType.Mod:
                        case BlockType.Join:
                        case BlockType.Round:
                            // on drop same for all of them
                            if (BlockHelper.IfOnDrop(
                                xSource, ySource,
                                Canvas.GetLeft(this) + TextText.Margin.Left, Canvas.GetTop(this) + TextText.Margin.Top,
                                TextText))
                            {
                                // TextText is tested before ParameterText, so where both areas
                                // contain the point, the main text slot wins. Every slot result
                                // carries DropBorder for highlighting.
                                return new OverInfo(TextText, this.DropBorder, true, 0, xSource, ySource);
                            }
                            else if (BlockHelper.IfOnDrop(
                                xSource, ySource,
                                Canvas.GetLeft(this) + ParameterText.Margin.Left, Canvas.GetTop(this) + ParameterText.Margin.Top,
                                ParameterText))
                            {
                                return new OverInfo(ParameterText, this.DropBorder, true, 0, xSource, ySource);
                            }
                            break;
                    }
                    break;
                case BlockSetType.Sensing:
                    // on drop same for all of them
                    if (BlockHelper.IfOnDrop(
                        xSource, ySource,
                        Canvas.GetLeft(this) + TextText.Margin.Left, Canvas.GetTop(this) + TextText.Margin.Top,
                        TextText))
                    {
                        return new OverInfo(TextText, this.DropBorder, true, 0, xSource, ySource);
                    }
                    else if (BlockHelper.IfOnDrop(
                        xSource, ySource,
                        Canvas.GetLeft(this) + ParameterText.Margin.Left, Canvas.GetTop(this) + ParameterText.Margin.Top,
                        ParameterText))
                    {
                        return new OverInfo(ParameterText, this.DropBorder, true, 0, xSource, ySource);
                    }
                    break;
                case BlockSetType.Data:
                    switch (dragBlock.BlockType)
                    {
                        case BlockType.GenericVariable:
                        case BlockType.GenericList:
                        case BlockType.GenericItemOfList:
                        case BlockType.GenericLengthOfList:
                            // on drop same for all of them
                            if (BlockHelper.IfOnDrop(
                                xSource, ySource,
                                Canvas.GetLeft(this) + TextText.Margin.Left, Canvas.GetTop(this) + TextText.Margin.Top,
                                TextText))
                            {
                                return new OverInfo(TextText, this.DropBorder, true, 0, xSource, ySource);
                            }
                            else if (BlockHelper.IfOnDrop(
                                xSource, ySource,
                                Canvas.GetLeft(this) + ParameterText.Margin.Left, Canvas.GetTop(this) + ParameterText.Margin.Top,
                                ParameterText))
                            {
                                return new OverInfo(ParameterText, this.DropBorder, true, 0, xSource, ySource);
                            }
                            break;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Completes a drop that IfOnDrop located, and uses its OverInfo to choose between stack
        /// insertion and slot filling.
        /// </summary>
        public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
        {
            Block droppedBlock = BlockHelper.GetBlock(droppedBlockControl); /*< the block dropped on us >*/

            //--do stuff based on what it was dropped on

            BlockHelper.DropOnType dropOn = BlockHelper.IsDroppableOn(droppedBlock, false);
            if (dropOn != BlockHelper.DropOnType.None)
            {
                // For a top drop, the dropped stack is inserted between this block and its current
                // child. The old child is reattached under the block returned by
                // SetFirstNullChildBlock for the dropped stack, and the dropped block becomes the
                // direct child. So this→B with C dropped becomes this→C…→B.
                if (droppedOn.IsTopDropped)
                {
                    if (ChildBlockControl != null)
                    {
                        UIElement lastBlock = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, ChildBlockControl);
                        BlockHelper.SetParentBlock(ChildBlockControl, lastBlock);
                    }
                    ChildBlockControl = droppedBlockControl;
                    BlockHelper.SetParentBlock(droppedBlockControl, this);
                    BlockHelper.ResizeBlocks(this);
                    BlockHelper.RepositionBlocks(this);

                }
                else
                {
                    // Otherwise the dropped stack goes above this block. This block is attached
                    // through SetFirstNullChildBlock, the old parent's child link is cleared, and
                    // the returned block becomes ParentBlockControl. Resizing starts from the
                    // dropped block, now the head of the chain.
                    UIElement lastBlock = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this);
                    if (ParentBlockControl != null)
                        BlockHelper.SetChildBlock(ParentBlockControl, null);
                    ParentBlockControl = lastBlock;
                    BlockHelper.ResizeBlocks(droppedBlockControl);
                    BlockHelper.RepositionBlocks(this);
                }
            }
            else
            {
                switch (droppedBlock.BlockSetType)
                {
                    case BlockSetType.Data:
                    case BlockSetType.Sensing:
                    case BlockSetType.Operators:
                        // The slot is chosen by comparing the TextBox name with ParameterText. Any
                        // other target fills OperatorBlockControl, and the slot reference is
                        // simply overwritten.
                        if (droppedOn.Uie is TextBox textBox && textBox.Name == ParameterText.Name)
                            ParameterBlockControl = droppedBlockControl;
                        else
                            OperatorBlockControl = droppedBlockControl;
                        BlockHelper.SetParentBlock(droppedBlockControl, this);
                        BlockHelper.ResizeBlocks(this);
                        BlockHelper.RepositionBlocks(this);
                        break;
                    case BlockSetType.Comment:
                        // Comments are attached using this block's current rendered width. Any
                        // block set not listed here throws, with this block's type in the message.
                        BlockHelper.AttachCommentBlock(this, GetWidth(), droppedBlockControl);
                        break;
                    default:
                        throw new ApplicationException("Unknown object dropped on " + this.Block.BlockType);
                }
            }
        }

        /// <summary>
        /// Mirrors the save-file constructor. Selected, then an empty string, then Value1
        /// (TextValue or the operator block), Value2 (ParameterValue or the parameter block) and
        /// Value3 (the comment). messageList is passed to each helper.
        /// </summary>
        public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
        {
            return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)GetValue(Canvas.ZIndexProperty), this.Block, Selected, string.Empty,
                BlockHelper.GetProgramItemOrString(TextValue, OperatorBlockControl, messageList),
                BlockHelper.GetProgramItemOrString(ParameterValue, ParameterBlockControl, messageList),
                BlockHelper.GetProgramItemFromComment(CommentControl, messageList)
                );
        }

        /// <summary>
        /// Only re-applies the translated context menu headers. ComboList items and the block
        /// labels are left as they are.
        /// </summary>
        public void SetLists()
        {
            FillMenuText();
        }

        /// <summary>
        /// Hides every child of Speechcontainer, then shows the frame pieces and LeftLabel, then
        /// the parts for the block type. "say" is the default label, kept by Say and SayUntilDone.
        /// SetSize may later hide TextText again when an operator block fills it.
        /// </summary>
        public void SetVisibility()
        {
            foreach (UIElement ch in Speechcontainer.Children)
                ch.Visibility = Visibility.Hidden;
            Left.Visibility = Visibility.Visible;
            Tag.Visibility = Visibility.Visible;
            TagTop.Visibility = Visibility.Visible;
            TagBottom.Visibility = Visibility.Visible;
            Mid.Visibility = Visibility.Visible;
            MidTop.Visibility = Visibility.Visible;
            MidBottom.Visibility = Visibility.Visible;
            Right.Visibility = Visibility.Visible;
            LeftLabel.Visibility = Visibility.Visible;

            LeftLabel.Content = Translator.GetText("say");
            switch (this.Block.BlockType)
            {
                // visible(say(text))
                case BlockType.Say:
                    TextText.Visibility = Visibility.Visible;
                    break;

                // visible(set voice(list))
                case BlockType.SetVoice:
                    LeftLabel.Content = Translator.GetText("set voice");
                    ComboList.Visibility = Visibility.Visible;
                    break;

                // visible(set speech(list), to(x))
                case BlockType.SetProsody:
                    LeftLabel.Content = Translator.GetText("set speech");
                    TextText.Visibility = Visibility.Visible;
                    ComboList.Visibility = Visibility.Visible;
                    MidLabel.Content = Translator.GetText("to");
                    MidLabel.Visibility = Visibility.Visible;
                    break;

                // visible(say(file(list)), until done)
                case BlockType.DBFile:
                    LeftLabel.Content = Translator.GetText("say db");
                    TextText.Visibility = Visibility.Visible;
                    ComboList.Visibility = Visibility.Visible;
                    RightLabel.Content = Translator.GetText("until done");
                    RightLabel.Visibility = Visibility.Visible;
                    break;

                // say(text)
                case BlockType.SayUntilDone:
                    TextText.Visibility = Visibility.Visible;
                    MidLabel.Content = Translator.GetText("until done");
                    MidLabel.Visibility = Visibility.Visible;
                    break;

                // stop all speech
                case BlockType.StopAllSpeech:
                    LeftLabel.Content = Translator.GetText("stop all speech");
                    break;
            }
        }

        /// <summary>
        /// RenderSize is zero until the control has been laid out, so a block not yet rendered
        /// reports width 0.
        /// </summary>
        public double GetWidth()
        {
            UIElement uie = this;
            if (uie != null)
                return uie.RenderSize.Width;
            return 0;
        }

        /// <summary>
        /// Re-runs the full layout whenever the text box or list changes size, which lets the block
        /// widen as text is typed or a longer item is chosen.
        /// </summary>
        private void Text_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
        }

        private void List_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
        }

        /// <summary>
        /// The DontDrag flag is held only while the pointer is over the text box or list, so text
        /// editing and list picking are not read as block drags.
        /// </summary>
        private void Text_MouseEnter(object sender, MouseEventArgs e)
        {
            DontDrag = true;
        }

        private void Text_MouseLeave(object sender, MouseEventArgs e)
        {
            DontDrag = false;
        }

        private void List_MouseEnter(object sender, MouseEventArgs e)
        {
            DontDrag = true;
        }

        private void List_MouseLeave(object sender, MouseEventArgs e)
        {
            DontDrag = false;
        }

        /// <summary>
        /// Each menu handler only raises its routed event from this control and leaves all handling
        /// to ancestors.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockSpeechControl.CopyEvent);
            this.RaiseEvent(newEventArgs);
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockSpeechControl.DuplicateEvent);
            this.RaiseEvent(newEventArgs);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockSpeechControl.HelpEvent);
            this.RaiseEvent(newEventArgs);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockSpeechControl.DeleteEvent);
            this.RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// The menu item does nothing while a comment is already attached.
        /// </summary>
        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            if (CommentControl == null)
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockSpeechControl.AddCommentEvent);
                this.RaiseEvent(newEventArgs);
            }
        }

        /// <summary>
        /// Any text change marks the block edited, including ones set in code, which is why the
        /// constructors clear Edited afterwards. The text is mirrored into TextValue for saving.
        /// </summary>
        private void TextText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Block.Edited = true;
            TextBox text = sender as TextBox;
            if (text != null)
                TextValue = text.Text;
        }

        /// <summary>
        /// Same as TextText_TextChanged, but for the DBFile parameter box, mirrored into
        /// ParameterValue.
        /// </summary>
        private void ParameterText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Block.Edited = true;
            TextBox text = sender as TextBox;
            if (text != null)
                ParameterValue = text.Text;
        }

        /// <summary>
        /// On Enter, keyboard focus moves to the first Image found among the parent canvas's
        /// children, which takes focus off the text box. Nothing happens if the parent is not a
        /// Canvas or holds no Image.
        /// </summary>
        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                if (parent != null)
                {
                    Canvas c = parent as Canvas;
                    if (c != null)
                    {
                        foreach (UIElement uie in c.Children)
                        {
                            Image img = uie as Image;
                            if (img != null)
                            {
                                /*< set out focus manually >*/
                                Keyboard.Focus(img);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Translation items store their Key and other items store their ToString. A null selection
        /// leaves Selected and Edited unchanged.
        /// </summary>
        private void ComboList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ComboList.SelectedItem != null)
            {
                Translation tran = ComboList.SelectedItem as Translation;
                if (tran != null)
                    Selected = tran.Key;
                else
                    Selected = ComboList.SelectedItem.ToString();
                Block.Edited = true;
            }
        }

        /// <summary>
        /// The leading underscore makes the first letter of each translated header the menu item's
        /// access key. Every constructor and SetLists call this.
        /// </summary>
        private void FillMenuText()
        {
            // context menu
            MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
            MenuCopy.Header = "_" + Translator.GetText("copy");
            MenuHelp.Header = "_" + Translator.GetText("help");
            MenuAddComment.Header = "_" + Translator.GetText("add comment");
            MenuDelete.Header = "_" + Translator.GetText("delete");
        }

    }
}
