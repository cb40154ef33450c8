/*
 * Implements a canvas block that sets or changes a motor, speed or LED value. It shows a leading
 * label, a dropdown (MotionList) and either a typed number or an embedded value block. The
 * constructors fill the dropdown and default text, then SetVisibility sets the labels, and each
 * SizeChanged reruns SetSize to lay the parts out. During a drag, IfOnDrop hit-tests the dragged
 * block and returns an OverInfo or null. SetDraggedDone then links the block into the Parent/Child
 * chain or into the value slot. GetProgramItemFromBlock stores the same state that the ProgramItem
 * constructor reads back, and context menu clicks surface as bubbling routed events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalreVo
{
	/// <summary>
	/// Interaction logic for BlockMotionControl.xaml
	/// </summary>
	public partial class BlockMotionControl : UserControl
	{
        /// <summary>
		/// Allows us to publish a Duplicate event when a duplicate context menu is clicked.
		/// </summary>
		public static readonly RoutedEvent DuplicateEvent =
			EventManager.RegisterRoutedEvent("Duplicate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockMotionControl));
		/// <summary>
		/// The CLR event only wraps the routed event store, so handlers on any ancestor can also
		/// listen for the bubbling Duplicate event.
		/// </summary>
		public event RoutedEventHandler Duplicate
		{
			add { AddHandler(DuplicateEvent, value); }
			remove { RemoveHandler(DuplicateEvent, value); }
		}

        /// <summary>
		/// Allows us to publish a Copy event when a copy context menu is clicked.
		/// </summary>
		public static readonly RoutedEvent CopyEvent =
            EventManager.RegisterRoutedEvent("Copy", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockMotionControl));
		public event RoutedEventHandler Copy
		{
			add { AddHandler(CopyEvent, value); }
			remove { RemoveHandler(CopyEvent, value); }
		}

		/// <summary>
		/// Allows us to publish a Help event when a Help context menu is clicked.
		/// </summary>
		public static readonly RoutedEvent HelpEvent =
			EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockMotionControl));
		public event RoutedEventHandler Help
		{
			add { AddHandler(HelpEvent, value); }
			remove { RemoveHandler(HelpEvent, value); }
		}

		/// <summary>
		/// Allows us to publish a Delete event when a Delete context menu is clicked.
		/// </summary>
		public static readonly RoutedEvent DeleteEvent =
			EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockMotionControl));
		public event RoutedEventHandler Delete
		{
			add { AddHandler(DeleteEvent, value); }
			remove { RemoveHandler(DeleteEvent, value); }
		}

		/// <summary>
		/// Allows us to publish a AddComment event when a AddComment context menu is clicked.
		/// </summary>
		public static readonly RoutedEvent AddCommentEvent =
			EventManager.RegisterRoutedEvent("AddComment", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockMotionControl));
		/// <summary>
		/// Raised only while no comment is attached; see AddComment_Click.
		/// </summary>
		public event RoutedEventHandler AddComment
		{
			add { AddHandler(AddCommentEvent, value); }
			remove { RemoveHandler(AddCommentEvent, value); }
		}

		public Block Block;

        /// <summary>
        /// True while the pointer is over the element wired to Motion_MouseEnter, so a press there
        /// edits instead of starting a drag.
        /// </summary>
        public bool DontDrag = false;
        /// <summary>
        /// Key of the chosen dropdown item, or its ToString when it is not a Translation; stored as
        /// the ProgramItem's list selection.
        /// </summary>
        public string Selected = string.Empty;
		/// <summary>
		/// ParentBlockControl and ChildBlockControl link stacked blocks into a vertical chain; null
		/// marks the top or the end.
		/// </summary>
		public UIElement ParentBlockControl = null;
		public UIElement ChildBlockControl = null;
        /// <summary>
        /// Block embedded in the value slot; while set, SetSize hides MotionText and sizes the slot
        /// to this block instead.
        /// </summary>
        public UIElement OperatorBlockControl = null;
		/// <summary>
		/// Parsed from MotionText; zero when the text is not a number.
		/// </summary>
		public double MotionValue = 0;
        /// <summary>
        /// Non-null once a comment block is attached.
        /// </summary>
        public UIElement CommentControl = null;


        /// <summary>
        /// Builds a fresh block: the block type picks the source list and the starting text, and
        /// selectedMotor is the preferred selection.
        /// </summary>
        public BlockMotionControl(List<ServoMotor> motorList, List<Translation> colourList, List<Translation> ledList, Block block, string selectedMotor, Config config)
		{
			InitializeComponent();
            FillMenuText();

			this.Block = block;
			switch (block.BlockType)
			{
                case BlockType.GenericChangeMotor:
					Selected = BlockHelper.FillDropdown(motorList, MotionList, selectedMotor, config);
					MotionText.Text = "1";
					break;

                case BlockType.GenericSetMotor:
					Selected = BlockHelper.FillDropdown(motorList, MotionList, selectedMotor, config);
                    // Looks up the motor whose key matches the selection, to start a set-motor
                    // block at that motor's rest position, e.g. 90.4 shows as "90".
                    ServoMotor tsm = motorList.Find(x => x.Translation.Key == selectedMotor);
					if (tsm != null)
                        MotionText.Text = tsm.RestPosition.ToString("0");
					else
						MotionText.Text = "0";
					break;

				case BlockType.SetLED:
					// The eye-colour block ignores selectedMotor and preselects the translated
					// "red"; its text stays empty because SetVisibility hides it.
					Selected = BlockHelper.FillDropdown(colourList, MotionList, Translator.GetText("red"));
					MotionText.Text = string.Empty;
					break;

                case BlockType.GenericSetLED:
					Selected = BlockHelper.FillDropdown(ledList, MotionList, selectedMotor);
					MotionText.Text = "0";
					break;

				case BlockType.GenericChangeLED:
					Selected = BlockHelper.FillDropdown(ledList, MotionList, selectedMotor);
					MotionText.Text = "1";
					break;

                case BlockType.GenericSpeed:
					Selected = BlockHelper.FillDropdown(motorList, MotionList, selectedMotor, config);
					MotionText.Text = "10";
					break;

				default:
					Selected = BlockHelper.FillDropdown(motorList, MotionList, selectedMotor, config);
					MotionText.Text = "0";
					break;

			}

			// Labels are set only after the type is known, since SetVisibility switches on
			// Block.BlockType.
			SetVisibility();

			// Filling the list and text can trigger the change handlers that mark the block
			// edited, so the flag is cleared last.
			this.Block.Edited = false;
		}

        // dragging a new block
        public BlockMotionControl(BlockMotionControl source)
        {
            // Copy used while dragging: it takes the source's list items, selection and text, but
            // no links, operator or comment.
            InitializeComponent();
            FillMenuText();
            this.Block = source.Block;
            Selected = BlockHelper.FillDropdown(source.MotionList, MotionList, source.Selected);
            MotionText.Text = source.MotionText.Text;
            SetVisibility();
            this.Block.Edited = false;
        }

		// set the block to the programItem properties
		public BlockMotionControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
		{
			// Rebuilds a saved block at its stored canvas position and z-order; the block type
			// decides which list the stored selection is matched against.
			InitializeComponent();
            FillMenuText();
			Canvas.SetLeft(this, pi.Left);
			Canvas.SetTop(this, pi.Top);
			this.SetValue(Canvas.ZIndexProperty, pi.ZIndex);

			this.Block = pi.Block;

			switch (this.Block.BlockType)
			{
				case BlockType.SetLED:
					Selected = BlockHelper.FillDropdown(blockParameters.ColourList, MotionList, pi.ListSelected);
					break;

				case BlockType.GenericSetLED:
				case BlockType.GenericChangeLED:
					Selected = BlockHelper.FillDropdown(blockParameters.LedList, MotionList, pi.ListSelected);
					break;

				default:
					Selected = BlockHelper.FillDropdown(blockParameters.MotorList, MotionList, pi.ListSelected, config);
					break;
			}

			// should we expect a block here
			var tpi = pi.Value1 as ProgramItem;
			// Value1 holds either a nested value block, rebuilt through the same factory and added
			// to this canvas, or a plain value shown as text.
			if (tpi != null)
			{
				OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, tpi, canvas, blockParameters);
				canvas.Children.Add(OperatorBlockControl);
				BlockHelper.SetParentBlock(OperatorBlockControl, this);
			}
			else if (pi.Value1 != null)
				MotionText.Text = pi.Value1.ToString();

			// should we expect a comment here
			tpi = pi.Value3 as ProgramItem;
			// Value3 holds an optional comment block that is rebuilt and linked in the same way.
			if (tpi != null)
			{
				CommentControl = BlockHelper.GetBlockFromProgramItem(config, tpi, canvas, blockParameters);
				canvas.Children.Add(CommentControl);
				BlockHelper.SetParentBlock(CommentControl, this);
			}

			SetVisibility();

			this.Block.Edited = false;
		}

        public void ClearAllBlur()
        {
            // Removes the drop highlight that a hover over the value slot may have left on the
            // text and its border.
            BlockHelper.SetBlur(MotionText, DropBorder, false);
        }

		/// <summary>
		/// Lays the parts out left to right. w is the running x offset and tw the width of the
		/// middle strip, which starts at minus Tag.Width. For example, with Tag 10, Left 20,
		/// LeftLabel 40, list 60, MidLabel 20 and text 30, the list sits at 60, MidLabel at 120 and
		/// the text at 140, w ends at 170, tw is 140 and Right is placed at 169.
		/// </summary>
		public void SetSize()
		{
			double tw = -Tag.Width;
			double w = Left.Width;
			w += LeftLabel.RenderSize.Width;
			tw += LeftLabel.RenderSize.Width;
			MotionList.Margin = new Thickness(w, -4, 0, 0);
			w += MotionList.RenderSize.Width;
			tw += MotionList.RenderSize.Width;

			// Every block type but SetLED, which hides them, lays out the mid label and text here.
			switch (this.Block.BlockType)
			{
				case BlockType.SetLED:
					break;
				default:
					MidLabel.Margin = new Thickness(w, 0, 0, 0);
					w += MidLabel.RenderSize.Width;
					tw += MidLabel.RenderSize.Width;

					// Text
					MotionText.Margin = new Thickness(w, -4, 0, 0);
					if (OperatorBlockControl != null)
					{
						MotionText.Visibility = Visibility.Hidden;
						double iw = BlockHelper.GetWidth(OperatorBlockControl);
						w += iw;
						tw += iw;
					}
					else
					{
						MotionText.Visibility = Visibility.Visible;
						w += MotionText.RenderSize.Width;
						tw += MotionText.RenderSize.Width;
					}
					break;
			}

			// Widths are applied only when positive, since WPF rejects a negative Width.
			if (tw > 0)
			{
				Mid.Width = tw;
				MidTop.Width = tw;
				MidBottom.Width = tw;
			}

			Right.Margin = new Thickness(w-1, 0, 0, 0);

			// for adding a comment block
			double ch = 28;
			// The default height is 28. An embedded block adds 4 pixels above and below, so one 30
			// high makes the control 38.
			if (OperatorBlockControl != null)
				ch = Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, ch);

			Left.Height = ch;
			Tag.Height = ch - Tag.Margin.Top - Tag.Margin.Bottom;
			Mid.Height = ch - Mid.Margin.Top - Mid.Margin.Bottom;
			Right.Height = ch;

			int stackProtect = 0;
			// Nested value blocks are moved to match the new layout; the counter starts at zero
			// for that walk.
			BlockHelper.RepositionOperatorBlocks(this, stackProtect);

			this.Height = Right.Height;
		}

		/// <summary>
		/// Tests where a dragged block would land on this one and returns null for no match.
		/// </summary>
		public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
		{
			BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(dragBlock, true);
			if (dropOnType != BlockHelper.DropOnType.None)
			{
				// For a stackable block that may go either way, a drop point inside this block
				// means it attaches beneath it (IsTopDropped true).
				if (dropOnType == BlockHelper.DropOnType.Both && BlockHelper.IfOnDrop(xSource, ySource,
					Canvas.GetLeft(this) + this.Margin.Left, Canvas.GetTop(this) + this.Margin.Top, this))
					return new OverInfo(this, null, true, 0, xSource, ySource);
				else
				{

					// Otherwise the dragged block's bottom edge, its own height plus its
					// children's, is tested against this block so the dragged chain can go above
					// it. This is refused when both already share the same topmost parent.
					if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren,
						Canvas.GetLeft(this) + this.Margin.Left, Canvas.GetTop(this) + this.Margin.Top, this))
					{
						if (BlockHelper.GetUltimateParent(dragBlockControl) != BlockHelper.GetUltimateParent(this))
							return new OverInfo(this, null, false, heightOfChildren, xSource, ySource);
					}
				}

				// A stackable block never falls through to the value-slot tests below.
				return null;
			}

			// Value blocks are hit-tested against MotionText at its offset inside this control.
			// Only the listed operator and data types qualify, while any sensing block does. The
			// OverInfo names the text and its border so the slot can be highlighted.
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
							if (BlockHelper.IfOnDrop(xSource, ySource,
								Canvas.GetLeft(this) + MotionText.Margin.Left, Canvas.GetTop(this) + MotionText.Margin.Top, MotionText))
								return new OverInfo(MotionText, DropBorder, true, 0, xSource, ySource);
							break;
					}
					break;
				case BlockSetType.Sensing:
					if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + MotionText.Margin.Left, Canvas.GetTop(this) + MotionText.Margin.Top, MotionText))
						return new OverInfo(MotionText, DropBorder, true, 0, xSource, ySource);
					break;
				case BlockSetType.Data:
					switch (dragBlock.BlockType)
					{
						case BlockType.GenericVariable:
						case BlockType.GenericList:		
						case BlockType.GenericItemOfList:
						case BlockType.GenericLengthOfList:						 
							if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + MotionText.Margin.Left, Canvas.GetTop(this) + MotionText.Margin.Top, MotionText))
								return new OverInfo(MotionText, DropBorder, true, 0, xSource, ySource);
							break;
					}
					break;
			}
			return null;
		}

		/// <summary>
		/// Applies the drop that IfOnDrop reported for the same dragged block.
		/// </summary>
		public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
		{
			Block dragBlock = BlockHelper.GetBlock(droppedBlockControl);
			BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(dragBlock, false);

            // addition of a block
            if (dropOnType != BlockHelper.DropOnType.None)
            {
                if (droppedOn.IsTopDropped)
                {
                    if (ChildBlockControl != null)
                    {
                        // Inserting below: the old child chain is reattached after the last block
                        // of the dropped chain, which SetFirstNullChildBlock returns.
                        UIElement lastBlockControl = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, ChildBlockControl);
                        BlockHelper.SetParentBlock(ChildBlockControl, lastBlockControl);
                    }
                    ChildBlockControl = droppedBlockControl;
                    BlockHelper.SetParentBlock(droppedBlockControl, this);
                    BlockHelper.ResizeBlocks(this);
                    BlockHelper.RepositionBlocks(this);
                }
                else
                {
                    // Inserting above: this block goes under the end of the dropped chain, and the
                    // former parent's child link is cleared so it no longer points here.
                    UIElement lastBlockControl = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this);
                    if (ParentBlockControl != null)
                        BlockHelper.SetChildBlock(ParentBlockControl, null);
                    ParentBlockControl = lastBlockControl;
                    BlockHelper.ResizeBlocks(droppedBlockControl);
                    BlockHelper.RepositionBlocks(this);
                }
                return;
            }

			switch (dragBlock.BlockSetType)
			{
				case BlockSetType.Data:
				case BlockSetType.Sensing:
				case BlockSetType.Operators:
					// A value block fills the slot; the resize then runs SetSize, which hides the
					// text in favour of this block.
					OperatorBlockControl = droppedBlockControl;
					BlockHelper.SetParentBlock(droppedBlockControl, this);
					BlockHelper.ResizeBlocks(this);
					BlockHelper.RepositionBlocks(this);
					break;
				case BlockSetType.Comment:
					// The comment is placed using the current rendered width of this control.
					BlockHelper.AttachCommentBlock(this, GetWidth(), droppedBlockControl);
					break;
				default:
					// Any other block set cannot be dropped here.
					throw new ApplicationException("Unknown object dropped on " + this.Block.BlockType.ToString());
			}
		}

		public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
		{
			// Value1 carries the operator block or MotionValue, Value2 is null and Value3 the
			// comment, which is the layout the loading constructor reads.
			return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Canvas.ZIndexProperty),
				this.Block, Selected, string.Empty, BlockHelper.GetProgramItemOrDouble(MotionValue, OperatorBlockControl, messageList),
				null, BlockHelper.GetProgramItemFromComment(CommentControl, messageList));
		}

		public void SetLists()
		{
			FillMenuText();
			// Refilling the list fires SelectionChanged, which sets Edited, so the earlier flag is
			// saved and restored.
			bool edited = Block.Edited;
			BlockHelper.SetList(MotionList);
			Block.Edited = edited;
		}
        
		public void SetVisibility()
		{
			// Only the listed types change the labels; others keep the XAML defaults. Only the
			// eye-colour block hides the mid label and text.
			switch (Block.BlockType)
			{
				case BlockType.GenericSetMotor:
					LeftLabel.Content = Translator.GetText("set");
					MidLabel.Content = Translator.GetText("to");
					break;
				case BlockType.GenericChangeMotor:
					LeftLabel.Content = Translator.GetText("change");
					MidLabel.Content = Translator.GetText("by");
					break;			
				case BlockType.GenericSpeed:
					LeftLabel.Content = Translator.GetText("set");
					MidLabel.Content = Translator.GetText("speed to");
					break;		
				case BlockType.GenericAcceleration:
					LeftLabel.Content = Translator.GetText("set");
					MidLabel.Content = Translator.GetText("acceleration to");
					break;    
				case BlockType.SetLED:
					LeftLabel.Content = Translator.GetText("set eyes to");
					MidLabel.Visibility = Visibility.Hidden;
					MotionText.Visibility = Visibility.Hidden;
					break;
				case BlockType.GenericSetLED:
					LeftLabel.Content = Translator.GetText("set eyes");
					MidLabel.Content = Translator.GetText("to");
					break;
				case BlockType.GenericChangeLED:
					LeftLabel.Content = Translator.GetText("change eyes");
					MidLabel.Content = Translator.GetText("by");
					break;
			}

			// The drop highlight always starts hidden.
			DropBorder.Visibility = Visibility.Hidden;
		}

		public double GetWidth()
		{
			UIElement uie = this;
			// Returns the rendered width, which is zero before the first layout pass.
			return uie != null ? uie.RenderSize.Width : 0;
		}

        #region events

        private void Motion_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Any size change, such as the dropdown or text growing, reruns the layout.
			SetSize();
		}

		// MouseEnter/Leave, MouseDown/ResetDrag handles drag in MainWindow
		private void Motion_MouseEnter(object sender, MouseEventArgs e)
		{
			DontDrag = true;
		}

		private void Motion_MouseLeave(object sender, MouseEventArgs e)
		{
			DontDrag = false;
		}

		// ^C
		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			// Menu clicks only raise bubbling events; ancestors decide what copy, duplicate, help
			// and delete do.
			RoutedEventArgs re = new RoutedEventArgs(BlockMotionControl.CopyEvent);
			RaiseEvent(re);

		}

		// Context menu items
		private void Duplicate_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs re = new RoutedEventArgs(BlockMotionControl.DuplicateEvent);
			RaiseEvent(re);
		}

		private void Help_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs re = new RoutedEventArgs(BlockMotionControl.HelpEvent);
			RaiseEvent(re);
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs re = new RoutedEventArgs(BlockMotionControl.DeleteEvent);
			RaiseEvent(re);
		}

		private void AddComment_Click(object sender, RoutedEventArgs e)
		{
			// Only one comment per block: the menu item does nothing once a comment is attached.
			if (CommentControl == null)
			{
				RoutedEventArgs re = new RoutedEventArgs(BlockMotionControl.AddCommentEvent);
				RaiseEvent(re);
			}
		}

		private void MotionList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (MotionList.SelectedItem != null)
			{
				// List items may be Translation objects or plain values, so both forms yield a
				// key.
				Translation t = MotionList.SelectedItem as Translation;
				if (t != null)
					Selected = t.Key;
				else
					Selected = MotionList.SelectedItem.ToString();

				Block.Edited = true;
			}
		}

		private void MotionText_TextChanged(object sender, TextChangedEventArgs e)
		{
			Block.Edited = true;

			TextBox tb = sender as TextBox;
			if (tb != null)
			{
				double d; 
				// TryParse uses the current culture; text such as "abc" or an empty box gives a
				// value of 0.
				if (double.TryParse(tb.Text, out d))
					MotionValue = d;
				else
					MotionValue = 0;
			}
		}

		private void Text_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return)
			{
				// Return moves keyboard focus to the first Image on the parent canvas, which takes
				// it out of the text box. This happens only when the direct visual parent is a
				// Canvas.
				DependencyObject dop = VisualTreeHelper.GetParent(this);
				if (dop != null)
				{
					Canvas c = dop as Canvas;
					if (c != null)
					{
						foreach (UIElement uie in c.Children)
						{
                            Image imageControl = uie as Image;
                            if (imageControl != null)
							{
								Keyboard.Focus(imageControl);
								break;
							}
						}
					}
				}
			}
		}
        #endregion

        private void FillMenuText()
        {
            // The leading underscore makes the first letter of each translated header the menu
            // access key.
            MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
            MenuCopy.Header = "_" + Translator.GetText("copy");
            MenuHelp.Header = "_" + Translator.GetText("help");
            MenuAddComment.Header = "_" + Translator.GetText("add comment");
            MenuDelete.Header = "_" + Translator.GetText("delete");
        }
    }
}
