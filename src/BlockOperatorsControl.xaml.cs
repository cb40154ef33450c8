/*
 * Displays and edits one two-slot expression block on a canvas, such as a comparison, and/or/not,
 * arithmetic, join, pick random or round. There are three ways to build it: from a fresh Block, as
 * a copy of another control, or from a saved ProgramItem; the last one also rebuilds nested slot
 * blocks and the comment through BlockHelper. SetVisibility picks the template parts for the
 * BlockType, and SetSize then lays them out left to right from their rendered widths and pushes
 * the new size up to the parent block. During a drag, IfOnDrop hit-tests the slots, SetDraggedDone
 * attaches the dropped block, and GetProgramItemFromBlock turns the control back into a
 * ProgramItem. Context-menu clicks are re-raised as bubbling routed events for an enclosing
 * element to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;

namespace ZalreVo
{
    public partial class BlockOperatorsControl : UserControl
    {
        /// <summary>
        /// Registered as bubbling events so any ancestor of the control can handle the menu
        /// commands; the *_Click handlers below raise them.
        /// </summary>
        public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent("Duplicate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockOperatorsControl));
        public static readonly RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent("Copy", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockOperatorsControl));
        public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockOperatorsControl));
        public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockOperatorsControl));
        public static readonly RoutedEvent AddCommentEvent = EventManager.RegisterRoutedEvent("AddComment", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockOperatorsControl));

        /// <summary>
        /// Model for this control. Every constructor sets its Edited flag back to false as the last
        /// step.
        /// </summary>
        public Block Block;

        /// <summary>
        /// True while the pointer is inside an element wired to Operator_MouseEnter, and false
        /// again after Operator_MouseLeave.
        /// </summary>
        public bool DontDrag = false;
        /// <summary>
        /// When set, SetSize ends by calling BlockHelper.SetSize on this element, so a change in
        /// this block's size carries on up to its parent.
        /// </summary>
        public UIElement ParentBlockControl = null;
        public UIElement ChildBlockControl = null;
        /// <summary>
        /// Blocks nested in the left and right slots. When one is non-null, SetSize hides that
        /// slot's text box and lozenge and uses the nested block's width in their place.
        /// </summary>
        public UIElement LeftOperatorBlockControl = null;
        public UIElement RightOperatorBlockControl = null;
        /// <summary>
        /// Kept equal to the slot text boxes by the TextChanged handlers. GetProgramItemFromBlock
        /// passes each value to BlockHelper.GetProgramItemOrString together with the matching
        /// nested block.
        /// </summary>
        public string LeftTestValue = string.Empty;
        public string RightTestValue = string.Empty;

        /// <summary>
        /// Comment block attached to this block. AddComment_Click raises AddComment only while this
        /// is null, which keeps it to one comment.
        /// </summary>
        public UIElement CommentControl = null;

        /// <summary>
        /// CLR event wrapper over the routed event, so callers can subscribe with += just as with a
        /// normal event.
        /// </summary>
        public event RoutedEventHandler Duplicate
        {
            add { AddHandler(DuplicateEvent, value); }
            remove { RemoveHandler(DuplicateEvent, value); }
        }

        public event RoutedEventHandler Copy
        {
            add { AddHandler(CopyEvent, value); }
            remove { RemoveHandler(CopyEvent, value); }
        }

        public event RoutedEventHandler Help
        {
            add { AddHandler(HelpEvent, value); }
            remove { RemoveHandler(HelpEvent, value); }
        }

        public event RoutedEventHandler Delete
        {
            add { AddHandler(DeleteEvent, value); }
            remove { RemoveHandler(DeleteEvent, value); }
        }

        public event RoutedEventHandler AddComment
        {
            add { AddHandler(AddCommentEvent, value); }
            remove { RemoveHandler(AddCommentEvent, value); }
        }

        /// <summary>
        /// Creates a new block. The slot text depends on the type: Join gets fixed sample words,
        /// PickRandom gets the caller's leftDefault and rightDefault, and every other type starts
        /// empty. Edited is cleared last because the text-changed handlers below set it to true
        /// when the assignments above change the text.
        /// </summary>
        public BlockOperatorsControl(Block block, string leftDefault, string rightDefault)
        {
            InitializeComponent();

            FillMenuText();

            Block = block;

            switch (block.BlockType)
            {
                case BlockType.Join:
                    LeftTestText.Text = "hello ";
                    RightTestText.Text = "world";
                    break;

                case BlockType.PickRandom:
                    LeftTestText.Text = leftDefault;
                    RightTestText.Text = rightDefault;
                    break;

                default:
                    LeftTestText.Text = string.Empty;
                    RightTestText.Text = string.Empty;
                    break;
            }

            // SetVisibility throws for any BlockType it does not list, so this constructor cannot
            // build such a block.
            SetVisibility();

            Block.Edited = false;
        }

        /// <summary>
        /// Builds a copy that takes only the Block and the two slot texts from source. Nested
        /// blocks, the comment and the canvas position are not copied, and SetSize is not called
        /// here.
        /// </summary>
        public BlockOperatorsControl(BlockOperatorsControl source)
        {
            InitializeComponent();

            FillMenuText();

            Block = source.Block;
            LeftTestText.Text = source.LeftTestText.Text;
            RightTestText.Text = source.RightTestText.Text;

            SetVisibility();

            Block.Edited = false;
        }

        /// <summary>
        /// Rebuilds a saved block. It places the control at the stored Left, Top and ZIndex, then
        /// fills each slot from Value1 and Value2. A ProgramItem value becomes a nested block
        /// control, which is created, added to the same canvas and parented to this block. Any
        /// other non-null value is shown through its ToString in the slot text box. Value3 is used
        /// only when it is a ProgramItem, and it becomes the comment.
        /// </summary>
        public BlockOperatorsControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
        {
            InitializeComponent();

            FillMenuText();

            Canvas.SetLeft(this, pi.Left);
            Canvas.SetTop(this, pi.Top);
            SetValue(Panel.ZIndexProperty, pi.ZIndex);

            Block = pi.Block;

            ProgramItem val1PI = pi.Value1 as ProgramItem;
            if (val1PI != null)
            {
                // The nested block goes on the canvas as a sibling, not as a child of this
                // control. SetSize and BlockHelper.RepositionOperatorBlocks then position it over
                // the hidden slot.
                LeftOperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, val1PI, canvas, blockParameters);
                canvas.Children.Add(LeftOperatorBlockControl);
                BlockHelper.SetParentBlock(LeftOperatorBlockControl, this);
            }
            else
            {
                // A null Value1 leaves the text box with whatever text the markup gave it.
                if (pi.Value1 != null)
                    LeftTestText.Text = pi.Value1.ToString();
            }

            ProgramItem val2PI = pi.Value2 as ProgramItem;
            if (val2PI != null)
            {
                RightOperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, val2PI, canvas, blockParameters);
                canvas.Children.Add(RightOperatorBlockControl);
                BlockHelper.SetParentBlock(RightOperatorBlockControl, this);
            }
            else
            {
                if (pi.Value2 != null)
                    RightTestText.Text = pi.Value2.ToString();
            }

            ProgramItem val3PI = pi.Value3 as ProgramItem;
            if (val3PI != null)
            {
                CommentControl = BlockHelper.GetBlockFromProgramItem(config, val3PI, canvas, blockParameters);
                canvas.Children.Add(CommentControl);
                BlockHelper.SetParentBlock(CommentControl, this);
            }

            SetVisibility();

            // Only this constructor calls SetSize, because only here can nested blocks exist whose
            // widths must be taken into the layout.
            SetSize();

            Block.Edited = false;
        }

        /// <summary>
        /// Removes the drop highlight from all four slot targets. Only the call for RightLozenge
        /// passes DropBorder as its second argument.
        /// </summary>
        public void ClearAllBlur()
        {
            // Clear all blurs
            BlockHelper.SetBlur(LeftTestText, null, false);
            BlockHelper.SetBlur(RightTestText, null, false);
            BlockHelper.SetBlur(LeftLozenge, null, false);
            BlockHelper.SetBlur(RightLozenge, DropBorder, false);
        }

        /// <summary>
        /// Lays the parts out left to right. placementWidth is the x offset of the next part;
        /// totalWidth is the width of the middle band and leaves out the left cap. Example for Join
        /// with left cap 10, label 40, left text 30, empty MidLabel 0 and right text 30: placement
        /// goes 10, 50, 80, 80, 110 and total goes 40, 70, 70, 100. Mid is then 101 wide, and
        /// RightRound sits at 110.
        /// </summary>
        public void SetSize()
        {
            double placementWidth = 0.0;
            double totalWidth = 0.0;

            // Left block
            switch (Block.BlockType)
            {
                case BlockType.Plus:
                case BlockType.Minus:
                case BlockType.Multiply:
                case BlockType.Divide:
                case BlockType.PickRandom:
                case BlockType.Mod:
                case BlockType.Join:
                case BlockType.Round:
                    placementWidth = LeftRound.Width;
                    break;

                default:
                    placementWidth = LeftTest.Width;
                    break;
            }

            Mid.Margin = new Thickness(placementWidth, 0, 0, 0);
            MidTop.Margin = new Thickness(placementWidth, 0, 0, 0);
            MidBottom.Margin = new Thickness(placementWidth, 0, 0, 0);

            UIElement uie;

            // Only these three types have a leading word, and it is placed right after the left
            // cap.
            if (Block.BlockType == BlockType.PickRandom || Block.BlockType == BlockType.Join || Block.BlockType == BlockType.Round)
            {
                LeftLabel.Margin = new Thickness(placementWidth, 0, 0, 0);
                uie = LeftLabel;
                // RenderSize is zero until WPF has laid the element out, so widths read here are
                // only right once a layout pass has run. Text_SizeChanged calls SetSize again when
                // sizes change.
                placementWidth += uie.RenderSize.Width;
                totalWidth += uie.RenderSize.Width;
            }

            // Middle left
            LeftTestText.Margin = new Thickness(placementWidth, -2, 0, 0);
            LeftLozenge.Margin = new Thickness(placementWidth, 4, 0, 0);

            if (LeftOperatorBlockControl != null)
            {
                LeftTestText.Visibility = Visibility.Hidden;
                LeftLozenge.Visibility = Visibility.Hidden;

                double blockWidth = BlockHelper.GetWidth(LeftOperatorBlockControl);
                totalWidth += blockWidth;
                placementWidth += blockWidth;
            }
            else
            {
                // Not has no left operand, so nothing is added. And and Or take a boolean operand,
                // which uses the lozenge; every other type takes text.
                switch (Block.BlockType)
                {
                    case BlockType.Not:
                        uie = null;
                        break;

                    case BlockType.And:
                    case BlockType.Or:
                        LeftLozenge.Visibility = Visibility.Visible;
                        uie = LeftLozenge;
                        break;

                    default:
                        LeftTestText.Visibility = Visibility.Visible;
                        uie = LeftTestText;
                        break;
                }

                if (uie != null)
                {
                    double width = uie.RenderSize.Width;
                    totalWidth += width;
                    placementWidth += width;
                }
            }

            // Round and Join put their word in LeftLabel and leave MidLabel empty. LeftLabel's
            // width was read before this assignment, so the width used here comes from the last
            // finished layout.
            switch (Block.BlockType)
            {
                case BlockType.Not:
                    MidLabel.Content = Translator.GetText("not");
                    break;

                case BlockType.And:
                    MidLabel.Content = Translator.GetText("and");
                    break;

                case BlockType.Or:
                    MidLabel.Content = Translator.GetText("or");
                    break;

                case BlockType.LessThan:
                    MidLabel.Content = "<";
                    break;

                case BlockType.GreaterThan:
                    MidLabel.Content = ">";
                    break;

                case BlockType.EqualTo:
                    MidLabel.Content = "=";
                    break;

                case BlockType.LessThanEqualTo:
                    MidLabel.Content = "<=";
                    break;

                case BlockType.GreaterThanEqualTo:
                    MidLabel.Content = ">=";
                    break;

                case BlockType.Round:
                    LeftLabel.Content = Translator.GetText("round");
                    MidLabel.Content = string.Empty;
                    break;

                case BlockType.Plus:
                    MidLabel.Content = "+";
                    break;

                case BlockType.Minus:
                    MidLabel.Content = "-";
                    break;

                case BlockType.Multiply:
                    MidLabel.Content = "*";
                    break;

                case BlockType.Divide:
                    MidLabel.Content = "/";
                    break;

                case BlockType.Join:
                    LeftLabel.Content = Translator.GetText("join");
                    MidLabel.Content = string.Empty;
                    break;

                case BlockType.PickRandom:
                    LeftLabel.Content = Translator.GetText("pick random");
                    MidLabel.Content = Translator.GetText("random", "to");
                    break;

                case BlockType.Mod:
                    MidLabel.Content = Translator.GetText("mod");
                    break;

                default:
                    break;
            }

            // MidLabel's width is always added. An empty label for Round or Join adds only
            // whatever its RenderSize still reports.
            MidLabel.Margin = new Thickness(placementWidth, 0, 0, 0);
            uie = MidLabel;
            {
                double width = uie.RenderSize.Width;
                totalWidth += width;
                placementWidth += width;
            }

            // Right block
            RightTestText.Margin = new Thickness(placementWidth, -2, 0, 0);
            RightLozenge.Margin = new Thickness(placementWidth, 4, 0, 0);

            if (RightOperatorBlockControl != null)
            {
                RightTestText.Visibility = Visibility.Hidden;
                RightLozenge.Visibility = Visibility.Hidden;

                double rightTotalWidth = BlockHelper.GetWidth(RightOperatorBlockControl);
                totalWidth += rightTotalWidth;
                placementWidth += rightTotalWidth;
            }
            else
            {
                // Round has no right operand, so instead of adding a slot width it takes 10 off
                // both running widths.
                switch (Block.BlockType)
                {
                    case BlockType.Round:
                        totalWidth -= 10;
                        placementWidth -= 10;
                        break;

                    case BlockType.And:
                    case BlockType.Or:
                    // Not's single operand is shown as the right lozenge, even though
                    // SetVisibility leaves that lozenge hidden.
                    case BlockType.Not:
                        RightLozenge.Visibility = Visibility.Visible;
                        uie = RightLozenge;
                        {
                            double width = uie.RenderSize.Width;
                            totalWidth += width;
                            placementWidth += width;
                        }
                        break;

                    default:
                        RightTestText.Visibility = Visibility.Visible;
                        uie = RightTestText;
                        {
                            double width = uie.RenderSize.Width;
                            totalWidth += width;
                            placementWidth += width;
                        }
                        break;
                }
            }

            // The middle band gets one extra unit beyond the summed widths.
            Mid.Width = totalWidth + 1;
            MidTop.Width = totalWidth + 1;
            MidBottom.Width = totalWidth + 1;

            switch (Block.BlockType)
            {
                case BlockType.Plus:
                case BlockType.Minus:
                case BlockType.Multiply:
                case BlockType.Divide:
                case BlockType.PickRandom:
                case BlockType.Mod:
                case BlockType.Join:
                case BlockType.Round:
                    RightRound.Margin = new Thickness(placementWidth, 0, 0, 0);
                    break;

                default:
                    RightTest.Margin = new Thickness(placementWidth, 0, 0, 0);
                    break;
            }

            // Height is 21 when there are no nested blocks. Otherwise it is the taller nested
            // block plus 4; for example, nested heights of 25 and 30 give 34.
            double height = 21;

            // Get max of left and right blocks
            if (LeftOperatorBlockControl != null || RightOperatorBlockControl != null)
            {
                double leftBlockHeight = 0;
                double rightBlockHeight = 0;
                if (LeftOperatorBlockControl != null)
                    leftBlockHeight = BlockHelper.GetHeight(LeftOperatorBlockControl);
                if (RightOperatorBlockControl != null)
                    rightBlockHeight = BlockHelper.GetHeight(RightOperatorBlockControl);
                height = leftBlockHeight > rightBlockHeight ? leftBlockHeight : rightBlockHeight;
                height += 4;
            }

            LeftTest.Height = height;
            LeftRound.Height = height;
            // Mid's margins were set at the top of this method with 0 top and 0 bottom, so here
            // Mid.Height equals height.
            Mid.Height = height - Mid.Margin.Top - Mid.Margin.Bottom;
            RightTest.Height = height;
            RightRound.Height = height;

            int stackProtect = 0;
            // After the caps and middle band are sized, nested blocks are moved to line up with
            // the new slot offsets.
            BlockHelper.RepositionOperatorBlocks(this, stackProtect);

            // Final height of block container
            Height = RightRound.Height;

            // Resize parent
            if (ParentBlockControl != null)
                BlockHelper.SetSize(ParentBlockControl);
        }

        /// <summary>
        /// Returns the full width as left cap plus middle band plus right cap, using the caps that
        /// match the BlockType. Using the earlier Join example with a RightRound of 10, that is 10
        /// + 101 + 10 = 121. Types not listed here return 0.
        /// </summary>
        public double GetWidth()
        {
            double leftWidth;
            double rightWidth;

            switch (Block.BlockType)
            {
                case BlockType.LessThan:
                case BlockType.GreaterThan:
                case BlockType.EqualTo:
                case BlockType.And:
                case BlockType.Or:
                case BlockType.Not:
                case BlockType.GreaterThanEqualTo:
                case BlockType.LessThanEqualTo:
                    leftWidth = LeftTest.Width;
                    rightWidth = RightTest.Width;
                    break;

                case BlockType.Plus:
                case BlockType.Minus:
                case BlockType.Multiply:
                case BlockType.Divide:
                case BlockType.PickRandom:
                case BlockType.Mod:
                case BlockType.Join:
                case BlockType.Round:
                    leftWidth = LeftRound.Width;
                    rightWidth = RightRound.Width;
                    break;

                default:
                    return 0;
            }

            double width = leftWidth + Mid.Width + rightWidth;

            return width;
        }

        /// <summary>
        /// Reports which slot the drag point (xSource, ySource) is over, or null if none. Each
        /// target's canvas position is this control's canvas position plus the target's margin, as
        /// set by SetSize. The dragged block's set and type choose the kind of target.
        /// Value-producing operators, most sensing blocks and variable or list data blocks aim at
        /// the text slots. Other operators, key-press and boolean-input sensing blocks and
        /// list-contains aim at the lozenges. A comment aims at the whole control. The left slot is
        /// tested first, so it wins where the two overlap.
        /// </summary>
        public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
        {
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
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + LeftTestText.Margin.Left, Canvas.GetTop(this) + LeftTestText.Margin.Top, LeftTestText))
                                return new OverInfo(LeftTestText, DropBorder, true, 0, xSource, ySource);
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + RightTestText.Margin.Left, Canvas.GetTop(this) + RightTestText.Margin.Top, RightTestText))
                                return new OverInfo(RightTestText, DropBorder, true, 0, xSource, ySource);
                            break;

                        default:
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + LeftLozenge.Margin.Left, Canvas.GetTop(this) + LeftLozenge.Margin.Top, LeftLozenge))
                                return new OverInfo(LeftLozenge, DropBorder, true, 0, xSource, ySource);
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + RightLozenge.Margin.Left, Canvas.GetTop(this) + RightLozenge.Margin.Top, RightLozenge))
                                return new OverInfo(RightLozenge, DropBorder, true, 0, xSource, ySource);
                            break;
                    }
                    break;

                case BlockSetType.Sensing:
                    switch (dragBlock.BlockType)
                    {
                        case BlockType.GenericKeyPress:
                        case BlockType.GenericBooleanInput:
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + LeftLozenge.Margin.Left, Canvas.GetTop(this) + LeftLozenge.Margin.Top, LeftLozenge))
                                return new OverInfo(LeftLozenge, DropBorder, true, 0, xSource, ySource);
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + RightLozenge.Margin.Left, Canvas.GetTop(this) + RightLozenge.Margin.Top, RightLozenge))
                                return new OverInfo(RightLozenge, DropBorder, true, 0, xSource, ySource);
                            break;

                        default:
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + LeftTestText.Margin.Left, Canvas.GetTop(this) + LeftTestText.Margin.Top, LeftTestText))
                                return new OverInfo(LeftTestText, DropBorder, true, 0, xSource, ySource);
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + RightTestText.Margin.Left, Canvas.GetTop(this) + RightTestText.Margin.Top, RightTestText))
                                return new OverInfo(RightTestText, DropBorder, true, 0, xSource, ySource);
                            break;
                    }
                    break;

                case BlockSetType.Data:
                    // Data block types not listed here fall through and produce no drop target.
                    switch (dragBlock.BlockType)
                    {
                        case BlockType.GenericVariable:
                        case BlockType.GenericList:
                        case BlockType.GenericItemOfList:
                        case BlockType.GenericLengthOfList:
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + LeftTestText.Margin.Left, Canvas.GetTop(this) + LeftTestText.Margin.Top, LeftTestText))
                                return new OverInfo(LeftTestText, DropBorder, true, 0, xSource, ySource);
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + RightTestText.Margin.Left, Canvas.GetTop(this) + RightTestText.Margin.Top, RightTestText))
                                return new OverInfo(RightTestText, DropBorder, true, 0, xSource, ySource);
                            break;

                        case BlockType.GenericListContains:
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + LeftLozenge.Margin.Left, Canvas.GetTop(this) + LeftLozenge.Margin.Top, LeftLozenge))
                                return new OverInfo(LeftLozenge, DropBorder, true, 0, xSource, ySource);
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + RightLozenge.Margin.Left, Canvas.GetTop(this) + RightLozenge.Margin.Top, RightLozenge))
                                return new OverInfo(RightLozenge, DropBorder, true, 0, xSource, ySource);
                            break;
                    }
                    break;

                case BlockSetType.Comment:
                    // Comments hit-test the whole control, and the OverInfo they get carries no
                    // border to highlight.
                    if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this), Canvas.GetTop(this), this))
                        return new OverInfo(this, null, true, 0, xSource, ySource);
                    break;
            }

            return null;
        }

        /// <summary>
        /// Attaches a block dropped on a target found by IfOnDrop. Text slots arrive as TextBox and
        /// lozenges as Image. The side is chosen by matching the element's Name against the left
        /// element, and any other name counts as the right slot. Once a slot is filled, the block
        /// is parented, then the block chain is resized and repositioned.
        /// </summary>
        public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
        {
            Block droppedBlock = BlockHelper.GetBlock(droppedBlockControl);

            TextBox droppedTextBox = droppedOn.Uie as TextBox;
            Image droppedImage = droppedOn.Uie as Image;

            switch (droppedBlock.BlockSetType)
            {
                case BlockSetType.Data:
                case BlockSetType.Sensing:
                case BlockSetType.Operators:
                    if (droppedTextBox != null)
                    {
                        if (droppedTextBox.Name == LeftTestText.Name)
                            LeftOperatorBlockControl = droppedBlockControl;
                        else
                            RightOperatorBlockControl = droppedBlockControl;
                    }

                    if (droppedImage != null)
                    {
                        if (droppedImage.Name == LeftLozenge.Name)
                            LeftOperatorBlockControl = droppedBlockControl;
                        else
                            RightOperatorBlockControl = droppedBlockControl;
                    }

                    if (droppedTextBox != null || droppedImage != null)
                    {
                        BlockHelper.SetParentBlock(droppedBlockControl, this);
                        BlockHelper.ResizeBlocks(this);
                        BlockHelper.RepositionBlocks(this);
                        return;
                    }
                    break;

                case BlockSetType.Comment:
                    // A comment is placed 20 units to the right of this block's full width, at the
                    // same top, and is not put into a slot.
                    Canvas.SetLeft(droppedBlockControl, Canvas.GetLeft(this) + GetWidth() + 20.0);
                    Canvas.SetTop(droppedBlockControl, Canvas.GetTop(this));
                    CommentControl = droppedBlockControl;
                    BlockHelper.SetParentBlock(droppedBlockControl, this);
                    BlockHelper.SetCommentOffset(droppedBlockControl);
                    return;
            }

            // Reached when a data, sensing or operator block lands on something that is neither a
            // TextBox nor an Image, and for any other block set.
            throw new ApplicationException("Unknown object dropped on " + Block.BlockType);
        }

        /// <summary>
        /// Saves the block as a ProgramItem. Left slot, right slot and comment go in the same order
        /// that the loading constructor reads back as Value1, Value2 and Value3, so a saved block
        /// reloads with the same slots.
        /// </summary>
        public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
        {
            return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)GetValue(Panel.ZIndexProperty), Block, string.Empty, string.Empty,
                BlockHelper.GetProgramItemOrString(LeftTestValue, LeftOperatorBlockControl, messageList),
                BlockHelper.GetProgramItemOrString(RightTestValue, RightOperatorBlockControl, messageList),
                BlockHelper.GetProgramItemFromComment(CommentControl, messageList));
        }

        /// <summary>
        /// Refreshes only the translated menu headers; this control has no other lists.
        /// </summary>
        public void SetLists()
        {
            FillMenuText();
        }

        /// <summary>
        /// Hides every child of the container, then shows the parts for this BlockType. The middle
        /// band and its label are shown for every type. Not shows neither a text box nor a lozenge
        /// here; SetSize later makes RightLozenge visible for it. Any unlisted type throws.
        /// </summary>
        public void SetVisibility()
        {
            foreach (UIElement uie in Operatorscontainer.Children)
            {
                uie.Visibility = Visibility.Hidden;
            }

            switch (Block.BlockType)
            {
                case BlockType.LessThan:
                case BlockType.GreaterThan:
                case BlockType.EqualTo:
                case BlockType.GreaterThanEqualTo:
                case BlockType.LessThanEqualTo:
                    LeftTest.Visibility = Visibility.Visible;
                    RightTest.Visibility = Visibility.Visible;
                    LeftTestText.Visibility = Visibility.Visible;
                    RightTestText.Visibility = Visibility.Visible;
                    break;

                case BlockType.And:
                case BlockType.Or:
                    LeftTest.Visibility = Visibility.Visible;
                    RightTest.Visibility = Visibility.Visible;
                    LeftLozenge.Visibility = Visibility.Visible;
                    RightLozenge.Visibility = Visibility.Visible;
                    break;

                case BlockType.Not:
                    LeftTest.Visibility = Visibility.Visible;
                    RightTest.Visibility = Visibility.Visible;
                    break;

                case BlockType.Round:
                    LeftLabel.Visibility = Visibility.Visible;
                    LeftRound.Visibility = Visibility.Visible;
                    RightRound.Visibility = Visibility.Visible;
                    LeftTestText.Visibility = Visibility.Visible;
                    break;

                case BlockType.Plus:
                case BlockType.Minus:
                case BlockType.Multiply:
                case BlockType.Divide:
                case BlockType.Mod:
                    LeftRound.Visibility = Visibility.Visible;
                    RightRound.Visibility = Visibility.Visible;
                    LeftTestText.Visibility = Visibility.Visible;
                    RightTestText.Visibility = Visibility.Visible;
                    break;

                case BlockType.PickRandom:
                case BlockType.Join:
                    LeftLabel.Visibility = Visibility.Visible;
                    LeftRound.Visibility = Visibility.Visible;
                    RightRound.Visibility = Visibility.Visible;
                    LeftTestText.Visibility = Visibility.Visible;
                    RightTestText.Visibility = Visibility.Visible;
                    break;

                default:
                    throw new ApplicationException("Unknown blocktype:" + Block.BlockType);
            }

            MidLabel.Visibility = Visibility.Visible;
            Mid.Visibility = Visibility.Visible;
            MidTop.Visibility = Visibility.Visible;
            MidBottom.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// SetSize depends on rendered widths, so it runs again each time a text element changes
        /// size, for example while the user types.
        /// </summary>
        private void Text_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
        }
        private void Operator_MouseEnter(object sender, MouseEventArgs e)
        {
            DontDrag = true;
        }

        private void Operator_MouseLeave(object sender, MouseEventArgs e)
        {
            DontDrag = false;
        }
        /// <summary>
        /// Each menu handler only raises the matching bubbling event from this control; the actual
        /// work is done by whatever handles that event higher in the tree.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(CopyEvent);
            RaiseEvent(args);
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(DuplicateEvent);
            RaiseEvent(args);
        }
        
        private void Help_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(HelpEvent);
            RaiseEvent(args);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(DeleteEvent);
            RaiseEvent(args);
        }

        /// <summary>
        /// A second comment cannot be requested while one is attached.
        /// </summary>
        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            if (CommentControl == null)
            {
                RoutedEventArgs args = new RoutedEventArgs(AddCommentEvent);
                RaiseEvent(args);
            }
        }

        /// <summary>
        /// Marks the block as edited and copies the new text into LeftTestValue, which is the value
        /// that saving uses.
        /// </summary>
        private void LeftTestText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Block.Edited = true;

            TextBox textBox = sender as TextBox;

            if (textBox != null)
                LeftTestValue = textBox.Text;
        }

        private void RightTestText_TextChanged(object sender, TextChangedEventArgs e)
        {
            Block.Edited = true;

            TextBox textBox = sender as TextBox;

            if (textBox != null)
                RightTestValue = textBox.Text;
        }

        /// <summary>
        /// On Return, moves keyboard focus to the first Image among the children of the parent
        /// canvas, which takes focus away from the text box. Nothing happens if the parent is not a
        /// Canvas or it has no Image child.
        /// </summary>
        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                var parent = System.Windows.Media.VisualTreeHelper.GetParent(this);
                if (parent != null)
                {
                    Canvas c = parent as Canvas;
                    if (c != null)
                    {
                        foreach (UIElement uie in c.Children)
                        {
                            Image image = uie as Image;

                            if (image != null)
                            {
                                Keyboard.Focus(image);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The leading underscore makes the first letter of each translated header the menu access
        /// key in WPF.
        /// </summary>
        private void FillMenuText()
        {
            MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
            MenuCopy.Header = "_" + Translator.GetText("copy");
            MenuHelp.Header = "_" + Translator.GetText("help");
            MenuAddComment.Header = "_" + Translator.GetText("add comment");
            MenuDelete.Header = "_" + Translator.GetText("delete");
        }
    }
}
