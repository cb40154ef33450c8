/*
 * A WPF user control for one sound block on a program canvas, showing "play sound", "play sound
 * until done" or "stop all sounds" with a dropdown of sound files. Its three constructors build a
 * new block, clone another control, or rebuild one from a saved ProgramItem. Each constructor
 * fills the translated menu headers, takes the Block, fills SoundList and sets visibility, then
 * clears Block.Edited. IfOnDrop and SetDraggedDone take part in drag and drop by linking
 * ParentBlockControl, ChildBlockControl and CommentControl through BlockHelper. Menu clicks raise
 * bubbling routed events for an enclosing element to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ZalreVo
{
    /// <summary>
    /// Interaction logic for BlockSoundControl.xaml
    /// </summary>
    public partial class BlockSoundControl : UserControl
    {
        #region Control properties

        /// <summary>
        /// Set true while the pointer is over SoundList and false when it leaves, through the two
        /// mouse handlers below.
        /// </summary>
        public bool DontDrag = false;
        /// <summary>
        /// Name of the chosen sound, set from what FillDropdown returns and then updated on every
        /// SoundList selection change; GetProgramItemFromBlock saves it.
        /// </summary>
        public string SelectedSound = string.Empty;
        public Block Block;

        #endregion

        #region Blockmanagement properties

        // Variables for stacking/order of blocks
        public UIElement ParentBlockControl = null;
        /// <summary>
        /// SetDraggedDone sets this to a block dropped on top of this one; any child already here
        /// is pushed down below the dropped stack.
        /// </summary>
        public UIElement ChildBlockControl = null;
        /// <summary>
        /// The single attached comment block, if any; AddComment_Click raises its event only while
        /// this is null, and saving passes it to GetProgramItemFromComment.
        /// </summary>
        public UIElement CommentControl = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a fresh block: the dropdown is filled from soundFilePath with the ".wav" filter,
        /// and selectedSound is preselected.
        /// </summary>
        public BlockSoundControl(string soundFilePath, Block block, string selectedSound)
        {
            InitializeComponent();
            FillMenuText();

            Block = block;

            // The value FillDropdown returns becomes the current selection, not the selectedSound
            // argument.
            SelectedSound = BlockHelper.FillDropdown(soundFilePath, this.SoundList, selectedSound, ".wav");

            // SoundList_SelectionChanged sets Edited to true, so the reset below must come after
            // FillDropdown and SetVisibility.
            SetVisibility();
            // on was selected on next 2, here now cause otherwise it marked it as changed block propertie
            this.Block.Edited = false;
        }

        // clone method
        public BlockSoundControl(BlockSoundControl source)
        {
            InitializeComponent();
            FillMenuText();

            Block = source.Block;

            // Copies the items from the source dropdown instead of reading the sound folder again,
            // keeping the source's selection.
            SelectedSound = BlockHelper.FillDropdown(source.SoundList, this.SoundList, source.SelectedSound);
            SetVisibility();
            // on was selected on next 2, here now cause otherwise it marked it as changed
            this.Block.Edited = false;
        }

        /// <summary>
        /// Rebuilds a saved block: restores canvas position and z-order, the sound choice from
        /// pi.ListSelected and any nested comment.
        /// </summary>
        public BlockSoundControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
        {
            InitializeComponent();
            FillMenuText();

            Canvas.SetLeft(this, pi.Left);
            Canvas.SetTop(this, pi.Top);
            this.SetValue(Canvas.ZIndexProperty, pi.ZIndex);

            Block = pi.Block;

            SelectedSound = BlockHelper.FillDropdown(blockParameters.SoundFilePath, this.SoundList, pi.ListSelected, ".wav");

            // The `as` cast yields null when Value3 is empty or not a ProgramItem, and in that
            // case no comment is rebuilt.
            ProgramItem piC = pi.Value3 as ProgramItem;
            if (piC != null)
            {
                CommentControl = BlockHelper.GetBlockFromProgramItem(config, piC, canvas, blockParameters);
                canvas.Children.Add(CommentControl);
                // The comment is added to the same canvas as a sibling element, so this parent
                // link is what ties it to this block.
                BlockHelper.SetParentBlock(CommentControl, this);
            }

            SetVisibility();
            // on was selected on next 2, here now cause otherwise it marked it as changed block propertie
            this.Block.Edited = false;
        }

        #endregion

        #region Event declaration

        /// <summary>
        /// All five events bubble, so a handler on any ancestor such as the canvas receives them
        /// when a menu item is clicked.
        /// </summary>
        public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent(
          name: "Duplicate",
          routingStrategy: RoutingStrategy.Bubble,
          handlerType: typeof(RoutedEventHandler),
          ownerType: typeof(BlockSoundControl));

        public static readonly RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent(
          name: "Copy",
          routingStrategy: RoutingStrategy.Bubble,
          handlerType: typeof(RoutedEventHandler),
          ownerType: typeof(BlockSoundControl));

        public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent(
          name: "Help",
          routingStrategy: RoutingStrategy.Bubble,
          handlerType: typeof(RoutedEventHandler),
          ownerType: typeof(BlockSoundControl));

        public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent(
          name: "Delete",
          routingStrategy: RoutingStrategy.Bubble,
          handlerType: typeof(RoutedEventHandler),
          ownerType: typeof(BlockSoundControl));

        public static readonly RoutedEvent AddCommentEvent = EventManager.RegisterRoutedEvent(
          name: "AddComment",
          routingStrategy: RoutingStrategy.Bubble,
          handlerType: typeof(RoutedEventHandler),
          ownerType: typeof(BlockSoundControl));

        #endregion
        #region Event definition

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

        #endregion
        #region Helper methods

        // these methods are needed for blocks like if and
        // while, see singular blockcontrol for usage description
        public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
        {
            // Null is returned at once when the dragged block cannot be dropped here at all.
            BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(dragBlock, true);

            if (dropOnType == BlockHelper.DropOnType.None)
                return null;

            // block should be dropped inside "children", both positions allowed
            if (dropOnType == BlockHelper.DropOnType.Both)
            {
                // With DropOnType.Both, the drag point itself is tested first; a hit returns an
                // OverInfo marked as a top drop with zero child height.
                if (BlockHelper.IfOnDrop(xSource, ySource,
                     Canvas.GetLeft(this) + this.Margin.Left,
                     Canvas.GetTop(this) + this.Margin.Top, this))
                {
                    return new OverInfo(this, null, true, 0, xSource, ySource);
                }
            }

            // allow drop above this, or inside/below if its not in the same stack
            if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren,
                                    Canvas.GetLeft(this) + this.Margin.Left,
                                    Canvas.GetTop(this) + this.Margin.Top, this))
            {
                // The second test moves y down by the dragged block's height plus
                // heightOfChildren; for example ySource 100, height 30 and children 60 test y =
                // 190. A hit is refused when both controls share the same ultimate parent, so a
                // stack cannot be dropped onto itself.
                if (BlockHelper.GetUltimateParent(dragBlockControl) != BlockHelper.GetUltimateParent(this))
                    return new OverInfo(this, null, false, heightOfChildren, xSource, ySource);
            }
            // Null tells the caller this control is not a drop target at this position.
            return null;
        }

        /// <summary>
        /// Completes a drop chosen from an earlier IfOnDrop result; droppedOn.IsTopDropped picks
        /// which way the stack is linked.
        /// </summary>
        public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
        {
            Block droppedBlock = BlockHelper.GetBlock(droppedBlockControl);

            // Are we dropped on a container block ?
            BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(droppedBlock, false);
            if (dropOnType != BlockHelper.DropOnType.None)
            {
                // Are we dropped on top or below ...

                // dropped on children's canvas
                if (droppedOn.IsTopDropped)
                {
                    // When a child already exists, it is hung on the first empty child slot at the
                    // end of the dropped chain, and its parent is set to that element before this
                    // block takes the dropped block as its new child.
                    if (this.ChildBlockControl != null)
                    {
                        // additional toplevel movement - attach to topmost
                        UIElement attachedElement = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this.ChildBlockControl);
                        BlockHelper.SetParentBlock(ChildBlockControl, attachedElement);
                    }
                    this.ChildBlockControl = droppedBlockControl;
                    BlockHelper.SetParentBlock(droppedBlockControl, this);
                    // Sizes are recalculated before positions are laid out again from this block.
                    BlockHelper.ResizeBlocks(this);
                    BlockHelper.RepositionBlocks(this);
                }
                else
                {
                    // Otherwise this block is attached below the dropped stack's first free child
                    // slot, and the element it ended up under becomes its parent.
                    UIElement attachedelement = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this);

                    // update element we dragged out? (above)
                    if (this.ParentBlockControl != null)
                        BlockHelper.SetChildBlock(this.ParentBlockControl, null);

                    // The old parent's child link has already been cleared above, so the stack
                    // this block left no longer points to it.
                    this.ParentBlockControl = attachedelement;
                    BlockHelper.ResizeBlocks(droppedBlockControl);
                    BlockHelper.RepositionBlocks(this);
                }
            }

            // Dropped on a block that is not a container block
            else
            {
                // For a non-container drop, only a Comment block of Comment type is accepted;
                // anything else throws.
                BlockSetType blockSetType = droppedBlock.BlockSetType;
                switch (blockSetType)
                {
                    case BlockSetType.Comment:
                        switch (droppedBlock.BlockType)
                        {
                            case BlockType.Comment:
                                // The comment is attached using this control's current rendered
                                // width.
                                BlockHelper.AttachCommentBlock(this, this.GetWidth(), droppedBlockControl);
                                break;
                            default:
                                throw new ApplicationException("Unknown object dropped on " + this.Block.BlockType);
                        }
                        break;
                    default:
                        throw new ApplicationException("Unknown object dropped on " + this.Block.BlockType);
                }
            }
        }

        //Save
        public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
        {
            // Stores canvas position, z-index, Block, SelectedSound and the comment's own
            // ProgramItem.
            return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Canvas.ZIndexProperty),
                                        Block, SelectedSound, string.Empty, null, null, BlockHelper.GetProgramItemFromComment(CommentControl, messageList));
        }

        // Change size for content
        public void SetSize()
        {
            // width runs along the block as items are placed; midWidth tracks the width of Mid, which
            // starts after the Left image.
            double width = this.LeftLabel.Margin.Left + this.LeftLabel.RenderSize.Width;
            // Example: LeftLabel margin 10 and width 60 give width 70; with Left.Width 20,
            // midWidth is 50. For PlaySound with SoundList 80 wide, SoundList sits at 70, width
            // becomes 150 and Mid.Width 130.
            double midWidth = width - (this.Left.Width);

            switch (this.Block.BlockType)
            {
                case BlockType.PlaySound:
                    {
                        SoundList.Margin = new Thickness(width, 2, 0, 0);
                        width += SoundList.RenderSize.Width;
                        midWidth += SoundList.RenderSize.Width;
                        Mid.Width = midWidth;
                    }
                    break;
                case BlockType.PlaySoundUntilDone:
                    {
                        SoundList.Margin = new Thickness(width, 2, 0, 0);
                        width += SoundList.RenderSize.Width;
                        midWidth += SoundList.RenderSize.Width;

                        // MidLabel follows SoundList at the updated width; its width is added to
                        // Mid only, since no element is placed after it.
                        this.MidLabel.Margin = new Thickness(width, -2, 0, 0);
                        midWidth += this.MidLabel.RenderSize.Width;

                        Mid.Width = midWidth;
                        break;
                    }
                case BlockType.StopAllSounds:
                    {
                        // StopAllSounds has no dropdown, so Mid covers only the label.
                        Mid.Width = midWidth;
                        break;
                    }
                default:
                    // Only the three sound types are handled here, the same set as in
                    // SetVisibility.
                    throw new ApplicationException("Unknown type " + this.Block.BlockType);
            }
            // Right is placed where Mid ends, which closes the block shape.
            this.Right.Margin = new Thickness(this.Mid.Margin.Left + this.Mid.Width, 0, 0, 0);
        }

        public void SetLists()
        {
            // Only re-translates the context menu headers; the sound list is left as it is.
            FillMenuText();
        }

        public void SetVisibility()
        {
            // first make all invisible
            foreach (UIElement ui in this.Soundcontainer.Children)
            {
                // Hidden keeps each element's layout space, unlike Collapsed.
                ui.Visibility = Visibility.Hidden;
            }
            // then set left and right and text always visible
            this.Left.Visibility = Visibility.Visible;
            this.Right.Visibility = Visibility.Visible;
            this.LeftLabel.Visibility = Visibility.Visible;

            this.Mid.Visibility = Visibility.Visible;

            // then manage other choices
            switch (this.Block.BlockType)
            {
                // Each case makes visible only the parts that SetSize positions for that type.
                case BlockType.PlaySound:
                    this.LeftLabel.Content = Translator.GetText("play sound");
                    this.SoundList.Visibility = Visibility.Visible;
                    break;
                case BlockType.PlaySoundUntilDone:
                    this.LeftLabel.Content = Translator.GetText("play sound");
                    this.MidLabel.Visibility = Visibility.Visible;
                    this.MidLabel.Content = Translator.GetText("until done");
                    this.SoundList.Visibility = Visibility.Visible;
                    break;
                case BlockType.StopAllSounds:
                    this.LeftLabel.Content = Translator.GetText("stop all sounds");
                    break;
                default:
                    throw new ApplicationException("Unknown type " + this.Block.BlockType);
            }
        }

        /// <summary>
        /// this is never null, so the result is RenderSize.Width, which stays 0 until the control
        /// has been laid out.
        /// </summary>
        public double GetWidth()
        {
            UIElement uie = this;
            if (uie != null)
                return uie.RenderSize.Width;
            else
                return 0;
        }

        #endregion

        #region UI event handling

        private void SoundList_MouseEnter(object sender, MouseEventArgs e)
        {
            this.DontDrag = true;
        }

        private void SoundList_MouseLeave(object sender, MouseEventArgs e)
        {
            this.DontDrag = false;
        }

        #region Menu item click handlers

        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs eve = new RoutedEventArgs(BlockSoundControl.CopyEvent);
            RaiseEvent(eve);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs eve = new RoutedEventArgs(BlockSoundControl.DeleteEvent);
            RaiseEvent(eve);
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs eve = new RoutedEventArgs(BlockSoundControl.DuplicateEvent);
            RaiseEvent(eve);
        }

        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            // A second comment is not requested while one is attached.
            if (CommentControl == null)
            {
                RoutedEventArgs eve = new RoutedEventArgs(BlockSoundControl.AddCommentEvent);
                RaiseEvent(eve);
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs eve = new RoutedEventArgs(BlockSoundControl.HelpEvent);
            RaiseEvent(eve);
        }


        #endregion

        #endregion
        /// <summary>
        /// Layout is recalculated whenever the dropdown changes size, for example after a longer
        /// sound name is chosen.
        /// </summary>
        private void SoundList_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            this.SetSize();
        }

        private void SoundList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the string form of the selected item and flags the block as changed.
            this.SelectedSound = this.SoundList.SelectedItem.ToString();
            this.Block.Edited = true;
        }

        #region Menu
        /// <summary>
        /// The leading underscore makes the first letter of each translated header the menu item's
        /// access key.
        /// </summary>
        private void FillMenuText()
        {
            MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
            MenuAddComment.Header = "_" + Translator.GetText("add comment");
            MenuDelete.Header = "_" + Translator.GetText("delete");
            MenuCopy.Header = "_" + Translator.GetText("copy");
            MenuHelp.Header = "_" + Translator.GetText("help");
        }
        #endregion




    }
}
