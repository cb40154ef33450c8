/*
 * Draws one control-flow block (wait seconds, wait until, forever, repeat times, repeat until, if,
 * if-else, stop) on a canvas, arranges its parts to suit the block type, accepts drops of other
 * blocks and writes itself out as a ProgramItem. Each of the three constructors ends with
 * SetVisibility and then SetSize, because SetSize and the drop code read which parts are visible.
 * Links to neighbouring block controls live in the public UIElement fields, which BlockHelper
 * reads and rewires. IfOnDrop hit-tests a drag and returns an OverInfo that SetDraggedDone then
 * acts on. Menu clicks raise bubbling routed events for an ancestor to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalreVo
{
	/// <summary>
	/// Interaction logic for BlockControlControl.xaml
	/// </summary>
	public partial class BlockControlControl : UserControl
	{
		/// <summary>
		/// Bubbling routed event raised by Duplicate_Click. Because it bubbles, a single handler on
		/// an ancestor of the canvas can serve every block control.
		/// </summary>
		public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent(
			"Duplicate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockControlControl));

		// Provide CLR accessors for the event 
		public event RoutedEventHandler Duplicate
		{
			add { AddHandler(DuplicateEvent, value); }
			remove { RemoveHandler(DuplicateEvent, value); }
		}

		/// <summary>
		/// Bubbling routed event raised by Copy_Click. It carries no data, so the handler must find
		/// the block through the event source.
		/// </summary>
		public static readonly RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent(
			"Copy", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockControlControl));

		// Provide CLR accessors for the event 
		public event RoutedEventHandler Copy
		{
			add { AddHandler(CopyEvent, value); }
			remove { RemoveHandler(CopyEvent, value); }
		}

		/// <summary>
		/// Bubbling routed event raised by Help_Click.
		/// </summary>
		public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent(
			"Help", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockControlControl));

		// Provide CLR accessors for the event 
		public event RoutedEventHandler Help
		{
			add { AddHandler(HelpEvent, value); }
			remove { RemoveHandler(HelpEvent, value); }
		}

		/// <summary>
		/// Bubbling routed event raised by Delete_Click.
		/// </summary>
		public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent(
			"Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockControlControl));

		// Provide CLR accessors for the event 
		public event RoutedEventHandler Delete
		{
			add { AddHandler(DeleteEvent, value); }
			remove { RemoveHandler(DeleteEvent, value); }
		}

		/// <summary>
		/// Bubbling routed event raised by AddComment_Click, and only while no comment is attached.
		/// </summary>
		public static readonly RoutedEvent AddCommentEvent = EventManager.RegisterRoutedEvent(
			"AddComment", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockControlControl));

		// Provide CLR accessors for the event 
		public event RoutedEventHandler AddComment
		{
			add { AddHandler(AddCommentEvent, value); }
			remove { RemoveHandler(AddCommentEvent, value); }
		}

		/// <summary>
		/// Set to true by Control_MouseEnter and back to false by Control_MouseLeave. Nothing in
		/// this class reads it.
		/// </summary>
		public bool DontDrag = false;

		/// <summary>
		/// Model object for this control. Its Edited flag is cleared at the end of every
		/// constructor and set again by edits to the text box or the stop list.
		/// </summary>
		public Block Block;
		/// <summary>
		/// Key of the chosen stop option, starting empty. Only GenericStop blocks save it.
		/// </summary>
		public string SelectedStop = string.Empty;

		/// <summary>
		/// Tree links to other block controls, where null means no link. Parent points up. Child is
		/// the block placed after this one (DropType.Outside). TopInside and BottomInside are the
		/// first blocks of the first and second inner bodies. Operator is a reporter block that
		/// fills the input slot.
		/// </summary>
		public UIElement ParentBlockControl = null;
		public UIElement ChildBlockControl = null;
		public UIElement OperatorBlockControl = null;
		public UIElement TopInsideBlockControl = null;
		public UIElement BottomInsideBlockControl = null;

		/// <summary>
		/// Number parsed from ControlText on every text change, or 0 when the text is not a number.
		/// WaitForSecs and RepeatTimes save it when no operator fills the slot.
		/// </summary>
		public double ControlValue = 0;
		/// <summary>
		/// Attached comment block, or null. While it is set, AddComment_Click raises nothing.
		/// </summary>
		public UIElement CommentControl = null;

		/// <summary>
		/// Builds a fresh block from the palette. The default input is "1" for WaitForSecs and "10"
		/// for RepeatTimes; stop blocks fill their drop-down; every other type gets empty text.
		/// </summary>
		public BlockControlControl(Block block, List<Translation> stopList)
		{
			InitializeComponent();

			FillMenuText();

			this.Block = block;

			switch (block.BlockType)
			{
				case BlockType.WaitForSecs:
					ControlText.Text = "1";
					break;

				case BlockType.RepeatTimes:
					ControlText.Text = "10";
					break;

				case BlockType.GenericStop:
					// FillDropdown fills StopList from stopList and returns the selection it ended
					// on. Here it starts from the empty SelectedStop.
					SelectedStop = BlockHelper.FillDropdown(stopList, StopList, this.SelectedStop);
					break;
					
				default:
					ControlText.Text = string.Empty;
					break;
			}

			SetVisibility();
			SetSize();
			// Cleared last, after the defaults above are in place, so that putting them in does
			// not leave the block marked as edited.
			this.Block.Edited = false;
		}

		/// <summary>
		/// Makes a new control from an existing one, taking its Block, its input text and, for stop
		/// blocks, its options and selection. The link fields and CommentControl stay null, so the
		/// copy starts detached from any stack.
		/// </summary>
		public BlockControlControl(BlockControlControl source)
		{
			InitializeComponent();

			FillMenuText();

			this.Block = source.Block;

			this.ControlText.Text = source.ControlText.Text;

			switch (source.Block.BlockType)
			{
				case BlockType.GenericStop:
					// The source control's own StopList supplies the options, so the copy offers
					// the same choices with the same selection.
					SelectedStop = BlockHelper.FillDropdown(source.StopList, StopList, source.SelectedStop);
					break;

				default:
					break;
			}

			SetVisibility();
			SetSize();

			this.Block.Edited = false;
		}

		/// <summary>
		/// Rebuilds a control from a saved ProgramItem. Canvas position and z-order come first,
		/// then the nested controls, then layout. Value1 is either a nested ProgramItem for an
		/// operator block or a plain value shown as text. Value3, when it is a ProgramItem, is the
		/// attached comment.
		/// </summary>
		public BlockControlControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
		{
			InitializeComponent();
			FillMenuText();

			Canvas.SetLeft(this, pi.Left);
			Canvas.SetTop(this, pi.Top);
			this.SetValue(Panel.ZIndexProperty, pi.ZIndex);
			this.Block = pi.Block;

			// Runs for every block type. Types other than GenericStop keep StopList hidden,
			// because SetVisibility only shows it for stops.
			SelectedStop = BlockHelper.FillDropdown(blockParameters.StopList, StopList, pi.ListSelected);

			ProgramItem pi1 = pi.Value1 as ProgramItem;
			if (pi1 != null)
			{
				// The nested operator is created, added to the same canvas and linked back to this
				// control before SetSize runs, so SetSize can measure its width and height.
				OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, pi1, canvas, blockParameters);
				canvas.Children.Add(OperatorBlockControl);
				BlockHelper.SetParentBlock(OperatorBlockControl, this);
			}
			else if (pi.Value1 != null)
			{
				// Any non-ProgramItem value is shown through ToString, so the saved number
				// reappears as the input text.
				ControlText.Text = pi.Value1.ToString();
			}

			ProgramItem pic = pi.Value3 as ProgramItem;
			if (pic != null)
			{
				// The comment is rebuilt in the same way as the operator, added to the canvas and
				// given this control as its parent.
				CommentControl = BlockHelper.GetBlockFromProgramItem(config, pic, canvas, blockParameters);
				canvas.Children.Add(CommentControl);
				BlockHelper.SetParentBlock(CommentControl, this);
			}

			SetVisibility();
			SetSize();
			this.Block.Edited = false;
		}

		/// <summary>
		/// Turns off the drop highlight on each element that IfOnDrop can hand back as a drop
		/// target. Lozenge also passes DropBorder.
		/// </summary>
		public void ClearAllBlur()
		{
			BlockHelper.SetBlur(this.Topcontainer, null, false);
			BlockHelper.SetBlur(this.Midcontainer, null, false);
			BlockHelper.SetBlur(this.Bottomcontainer, null, false);
			BlockHelper.SetBlur(this.ControlText, null, false);
			BlockHelper.SetBlur(this.Lozenge, this.DropBorder, false);
		}

		/// <summary>
		/// Lays out the top row from left to right with two running totals. rightOffset is the x
		/// where the next part starts. midWidth is how wide the stretching middle must be, and it
		/// starts at minus Tag.Width so that only the content beyond the tag widens it. For
		/// example, Forever with Left 20, Tag 30 and a label 50 wide gives midWidth -30+50+60=80
		/// and rightOffset 20+50+60=130.
		/// </summary>
		public void SetSize()
		{
			double midWidth = -this.Tag.Width;
			double rightOffset = this.Left.Width;

			rightOffset += this.LeftLabel.RenderSize.Width;
			midWidth += this.LeftLabel.RenderSize.Width;
			double controlOffset;

			switch (this.Block.BlockType)
			{
				case BlockType.GenericStop:
					midWidth += 5;
					rightOffset += 5;

					// The drop-down is placed at the current offset, and its rendered width is
					// then added. RenderSize is 0 until WPF has laid the control out, which is why
					// Control_SizeChanged runs this method again.
					this.StopList.Margin = new Thickness(rightOffset, 2, 0, 0);
					rightOffset += this.StopList.RenderSize.Width;
					midWidth += this.StopList.RenderSize.Width;

					midWidth += 5;
					rightOffset += 5;
					break;

				case BlockType.WaitForSecs:
					midWidth += 5;
					rightOffset += 5;

					this.ControlText.Margin = new Thickness(rightOffset, 2, 0, 0);
					// When an operator block fills the slot, the text box is hidden and the
					// operator's width takes its place in both totals.
					if (this.OperatorBlockControl != null)
					{
						this.ControlText.Visibility = Visibility.Hidden;
						controlOffset = BlockHelper.GetWidth(this.OperatorBlockControl);
						rightOffset += controlOffset;
						midWidth += controlOffset;
					}
					else
					{
						this.ControlText.Visibility = Visibility.Visible;
						rightOffset += this.ControlText.RenderSize.Width;
						midWidth += this.ControlText.RenderSize.Width;
					}
					this.MidLabel.Margin = new Thickness(rightOffset, 0, 0, 0);
					rightOffset += this.MidLabel.RenderSize.Width;
					midWidth += this.MidLabel.RenderSize.Width;

					break;

				case BlockType.RepeatTimes:
					midWidth += 5;
					rightOffset += 5;

					this.ControlText.Margin = new Thickness(rightOffset, 2, 0, 0);
					if (this.OperatorBlockControl != null)
					{
						this.ControlText.Visibility = Visibility.Hidden;
						controlOffset = BlockHelper.GetWidth(this.OperatorBlockControl);
						rightOffset += controlOffset;
						midWidth += controlOffset;
					}
					else
					{
						this.ControlText.Visibility = Visibility.Visible;
						rightOffset += this.ControlText.RenderSize.Width;
						midWidth += this.ControlText.RenderSize.Width;
					}

					// Leaves 20 extra pixels after the repeat count before the right edge.
					midWidth += 20;
					rightOffset += 20;

					break;

				case BlockType.WaitUntil:
				case BlockType.RepeatUntil:
					// Condition blocks show the hexagon-like Lozenge, or the operator dropped onto
					// it, 10 pixels in, followed by 5 pixels of padding.
					rightOffset += 10;
					midWidth += 10;

					this.Lozenge.Margin = new Thickness(rightOffset, 5, 0, 0);
					if (this.OperatorBlockControl != null)
					{
						this.Lozenge.Visibility = Visibility.Hidden;
						controlOffset = BlockHelper.GetWidth(this.OperatorBlockControl);
						rightOffset += controlOffset;
						midWidth += controlOffset;
					}
					else
					{
						this.Lozenge.Visibility = Visibility.Visible;
						rightOffset += this.Lozenge.Width;
						midWidth += this.Lozenge.Width;
					}

					rightOffset += 5;
					midWidth += 5;

					break;

				case BlockType.If:
				case BlockType.IfElse:
					rightOffset += 10;
					midWidth += 10;

					this.Lozenge.Margin = new Thickness(rightOffset, 5, 0, 0);
					if (this.OperatorBlockControl != null)
					{
						this.Lozenge.Visibility = Visibility.Hidden;
						controlOffset = BlockHelper.GetWidth(this.OperatorBlockControl);
						rightOffset += controlOffset;
						midWidth += controlOffset;
					}
					else
					{
						this.Lozenge.Visibility = Visibility.Visible;
						rightOffset += this.Lozenge.Width;
						midWidth += this.Lozenge.Width;
					}

					rightOffset += 5;
					midWidth += 5;

					// The "then" label follows the condition slot, so its margin uses the offset
					// reached so far.
					this.MidLabel.Margin = new Thickness(rightOffset, 0, 0, 0);
					rightOffset += this.MidLabel.RenderSize.Width;
					midWidth += this.MidLabel.RenderSize.Width;

					break;

				case BlockType.Forever:
					midWidth += 60;
					rightOffset += 60;
					break;

				default:
					break;
			}

			// midWidth can stay at or below zero when the content is narrower than the tag. The
			// three widths are then left unchanged, since WPF rejects negative widths.
			if (midWidth > 0)
			{
				this.Mid.Width = midWidth;
				this.MidTop.Width = midWidth;
				this.MidBottom.Width = midWidth;
			}

			// Right starts one pixel before the total so that it meets the middle part with no
			// gap.
			this.Right.Margin = new Thickness(rightOffset - 1, 0, 0, 0);

			// The row is 28 high unless an operator is present; then it is the operator's height
			// plus 8, and never below 28. An operator 30 high gives 38; one 16 high gives 24,
			// which is raised to 28.
			double maxHeight = 28;
			if (this.OperatorBlockControl != null)
			{
				if (this.OperatorBlockControl != null)
					maxHeight = BlockHelper.GetHeight(this.OperatorBlockControl);

				maxHeight = maxHeight + 8;
				maxHeight = Math.Max(maxHeight, 28);
			}
			this.Left.Height = maxHeight;
			this.LeftIndent.Height = maxHeight;

			// Tag and Mid take the row height minus their own top and bottom margins, and their
			// bottom edges are placed directly under them.
			this.Tag.Height = maxHeight - this.Tag.Margin.Top - this.Tag.Margin.Bottom;

			this.Mid.Height = maxHeight - this.Mid.Margin.Top - this.Mid.Margin.Bottom;
			this.Right.Height = maxHeight;

			this.MidBottom.Margin = new Thickness(this.MidBottom.Margin.Left, this.Mid.Height + this.Mid.Margin.Top, 0, 0);
			this.TagBottom.Margin = new Thickness(this.TagBottom.Margin.Left, this.Tag.Height + this.Tag.Margin.Top, 0, 0);

			this.TagBottomIndent.Margin = new Thickness(this.TagBottomIndent.Margin.Left, this.Tag.Height + this.Tag.Margin.Top, 0, 0);

			int stackProtect = 0;

			// Runs only after all widths and heights are final, so that the nested operator blocks
			// are placed against the new sizes.
			BlockHelper.RepositionOperatorBlocks(this, stackProtect);

			// The height is the top row alone for now. The two switches below add the inner arms.
			this.Height = Right.Height;

			// Do second row
			switch (this.Block.BlockType)
			{
				// If-else gets a middle bar. MidPillar runs down beside the "then" body, sized by
				// GetHeightOfChildren of the first inner stack. MidLeft, MidMid and MidRight then
				// form the bar, with the "else" label 4 pixels above it.
				case BlockType.IfElse:
					double midHeight = this.Height;
					this.MidPillar.Margin = new Thickness(0, midHeight, 0, 0);
					this.MidPillar.Height = BlockHelper.GetHeightOfChildren(this.TopInsideBlockControl);
					midHeight += this.MidPillar.Height;
					double longCentreWidth = this.MidLeft.Width;
					double midCentreWidth = 0;
					this.MidLeft.Margin = new Thickness(0, midHeight, 0, 0);
					this.MidMid.Margin = new Thickness(longCentreWidth, midHeight, 0, 0);
					this.ElseLabel.Margin = new Thickness(this.ElseLabel.Margin.Left, midHeight - 4, 0, 0);
					// The bar's centre spans the top row's width minus the corner pieces. With
					// Left 20, Tag 30, BottomLeft 15, midWidth 80, Right 10 and BottomRightArrow
					// 10, it is 115. A non-positive result keeps the old width.
					midCentreWidth = Left.Width + this.Tag.Width - this.BottomLeft.Width + midWidth + this.Right.Width - this.BottomRightArrow.Width;
					if (midCentreWidth > 0)
						this.MidMid.Width = midCentreWidth;
					longCentreWidth += midCentreWidth;
					this.MidRight.Margin = new Thickness(longCentreWidth, midHeight, 0, 0);
					this.Height = midHeight + this.MidLeft.Height;
					break;

				default:
					break;
			}

			// Adds the closing bottom arm for the C-shaped types. For IfElse the pillar is sized
			// by the second body; the other types use the first. Forever closes with BottomLeft,
			// the others with BottomLeftContinue. If and IfElse end in BottomRight, while loops
			// end in BottomRightArrow.
			switch (this.Block.BlockType)
			{
				case BlockType.RepeatTimes:
				case BlockType.Forever:
				case BlockType.If:
				case BlockType.IfElse:
				case BlockType.RepeatUntil:
					double bottomHeight = this.Height;
					this.BottomPillar.Margin = new Thickness(0, bottomHeight, 0, 0);
					this.BottomPillar.Height = BlockHelper.GetHeightOfChildren(this.Block.BlockType == BlockType.IfElse ? this.BottomInsideBlockControl : this.TopInsideBlockControl);
					bottomHeight += this.BottomPillar.Height;
					double bottomLongCentreWidth = this.BottomLeft.Width;
					double bottomMidCentreWidth = 0;
					if (this.Block.BlockType == BlockType.Forever)
						this.BottomLeft.Margin = new Thickness(0, bottomHeight, 0, 0);
					else
						this.BottomLeftContinue.Margin = new Thickness(0, bottomHeight, 0, 0);

					this.BottomMid.Margin = new Thickness(bottomLongCentreWidth, bottomHeight, 0, 0);
					bottomMidCentreWidth = Left.Width + this.Tag.Width - this.BottomLeft.Width + midWidth + this.Right.Width - this.BottomRightArrow.Width;
					if (bottomMidCentreWidth > 0)
						this.BottomMid.Width = bottomMidCentreWidth;
					bottomLongCentreWidth += bottomMidCentreWidth;
					if (this.Block.BlockType == BlockType.If || this.Block.BlockType == BlockType.IfElse)
						this.BottomRight.Margin = new Thickness(bottomLongCentreWidth, bottomHeight, 0, 0);
					else
						this.BottomRightArrow.Margin = new Thickness(bottomLongCentreWidth, bottomHeight, 0, 0);

					// The final height includes the bottom piece that is in use, so SizeChanged
					// and the drop hit-tests see the whole block.
					if (this.Block.BlockType == BlockType.Forever)
						this.Height = bottomHeight + this.BottomLeft.Height;
					else
						this.Height = bottomHeight + this.BottomLeftContinue.Height;
					break;

				default:
					break;
			}
		}

		/// <summary>
		/// Decides whether a dragged control at (xSource, ySource) would land on this block, and
		/// returns the target or null. Stackable blocks are tested against each visible left-edge
		/// part in a fixed order, and the first hit wins. Reporter and boolean blocks are tested
		/// against the text slot or the Lozenge.
		/// </summary>
		public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
		{
			// First check if we are dropping on a block
			BlockHelper.DropOnType dType = BlockHelper.IsDroppableOn(dragBlock, true);
			
			// Visibility doubles as a shape flag here: SetVisibility shows Left for flat blocks
			// and LeftIndent for C-shaped ones, and MidLeft only for if-else.
			if (dType != BlockHelper.DropOnType.None)
			{
				if (this.Left.Visibility == Visibility.Visible)
				{
					// A top drop tests the dragged block's own top-left point against this part,
					// and only when IsDroppableOn returned Both. It produces OverInfo with
					// IsTopDropped true and no height of children.
					if (dType == BlockHelper.DropOnType.Both &&
						BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.Left.Margin.Left, Canvas.GetTop(this) + this.Left.Margin.Top, this.Topcontainer.RenderSize.Width, this.Left.Height))
					{
						return new OverInfo(this.Topcontainer, null, true, 0, xSource, ySource);
					}

					// A bottom drop moves y down by the dragged control's height plus its
					// children, so the dragged stack fits above this block. It is refused when
					// both controls share an ultimate parent, which stops a stack from attaching
					// to itself.
					if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren, Canvas.GetLeft(this) + this.Left.Margin.Left, Canvas.GetTop(this) + this.Left.Margin.Top, this.Topcontainer.RenderSize.Width, this.Left.Height))
					{
						if (BlockHelper.GetUltimateParent(dragBlockControl) != BlockHelper.GetUltimateParent(this))
							return new OverInfo(this.Topcontainer, null, false, heightOfChildren, xSource, ySource);
					}
				}

				if (this.LeftIndent.Visibility == Visibility.Visible)
				{
					if (dType == BlockHelper.DropOnType.Both &&
						BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.LeftIndent.Margin.Left, Canvas.GetTop(this) + this.LeftIndent.Margin.Top, this.Topcontainer.RenderSize.Width, this.LeftIndent.Height))
					{
						return new OverInfo(this.Topcontainer, null, true, 0, xSource, ySource);
					}

					if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren, Canvas.GetLeft(this) + this.LeftIndent.Margin.Left, Canvas.GetTop(this) + this.LeftIndent.Margin.Top, this.Topcontainer.RenderSize.Width, this.LeftIndent.Height))
					{
						if (BlockHelper.GetUltimateParent(dragBlockControl) != BlockHelper.GetUltimateParent(this))
							return new OverInfo(this.Topcontainer, null, false, heightOfChildren, xSource, ySource);
					}
				}

				// The middle bar and the bottom pieces accept only top drops. Each maps to its own
				// container, which SetDraggedDone uses to pick the body.
				if (this.MidLeft.Visibility == Visibility.Visible)
				{
					if (dType == BlockHelper.DropOnType.Both &&
						BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.MidLeft.Margin.Left, Canvas.GetTop(this) + this.MidLeft.Margin.Top, this.Midcontainer.RenderSize.Width, this.MidLeft.Height))
					{
						return new OverInfo(this.Midcontainer, null, true, 0, xSource, ySource);
					}
				}

				if (this.BottomLeft.Visibility == Visibility.Visible)
				{
					if (dType == BlockHelper.DropOnType.Both &&
							BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.BottomLeft.Margin.Left, Canvas.GetTop(this) + this.BottomLeft.Margin.Top, this.Bottomcontainer.RenderSize.Width, this.BottomLeft.Height))
					{
						return new OverInfo(this.Bottomcontainer, null, true, 0, xSource, ySource);
					}
				}

				
				if (this.BottomLeftContinue.Visibility == Visibility.Visible)
				{
					if (dType == BlockHelper.DropOnType.Both &&
						BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.BottomLeftContinue.Margin.Left, Canvas.GetTop(this) + this.BottomLeftContinue.Margin.Top, this.Bottomcontainer.RenderSize.Width, this.BottomLeftContinue.Height))
					{
						return new OverInfo(this.Bottomcontainer, null, true, 0, xSource, ySource);
					}
				}

				// A stackable block that hits no part gets null, and the Operators, Sensing and
				// Data tests below are not tried.
				return null;
			}
			else
			{
				// We must be dropping something else on this, so determine what, and return the appropriate thing it can be dropped on
				switch (dragBlock.BlockSetType)
				{
					// Value reporters such as Plus or Join target the ControlText slot. Not,
					// LessThanEqualTo and any other operator target the Lozenge. Both return
					// DropBorder as the highlight.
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
								if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.ControlText.Margin.Left, Canvas.GetTop(this) + this.ControlText.Margin.Top, this.ControlText))
								{
									return new OverInfo(this.ControlText, this.DropBorder, true, 0, xSource, ySource);
								}
								break;

							case BlockType.Not:
							case BlockType.LessThanEqualTo:
							default:
								if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.Lozenge.Margin.Left, Canvas.GetTop(this) + this.Lozenge.Margin.Top, this.Lozenge))
								{
									return new OverInfo(this.Lozenge, this.DropBorder, true, 0, xSource, ySource);
								}
								break;
						}
						break;

					case BlockSetType.Sensing:
						switch (dragBlock.BlockType)
						{
							case BlockType.GenericKeyPress:
							case BlockType.GenericBooleanInput:
								if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.Lozenge.Margin.Left, Canvas.GetTop(this) + this.Lozenge.Margin.Top, this.Lozenge))
								{
									return new OverInfo(this.Lozenge, this.DropBorder, true, 0, xSource, ySource);
								}
								break;

							default:
								if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.ControlText.Margin.Left, Canvas.GetTop(this) + this.ControlText.Margin.Top, this.ControlText))
								{
									return new OverInfo(this.ControlText, this.DropBorder, true, 0, xSource, ySource);
								}
								break;
						}
						break;

					// Only the listed Data types have a target. Any other Data block, and any
					// other block set, falls through to null.
					case BlockSetType.Data:
						switch (dragBlock.BlockType)
						{
							case BlockType.GenericVariable:
							case BlockType.GenericList:
							case BlockType.GenericItemOfList:
							case BlockType.GenericLengthOfList:
								if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.ControlText.Margin.Left, Canvas.GetTop(this) + this.ControlText.Margin.Top, this.ControlText))
								{
									return new OverInfo(this.ControlText, this.DropBorder, true, 0, xSource, ySource);
								}
								break;

							case BlockType.GenericListContains:
								if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.Lozenge.Margin.Left, Canvas.GetTop(this) + this.Lozenge.Margin.Top, this.Lozenge))
								{
									return new OverInfo(this.Lozenge, this.DropBorder, true, 0, xSource, ySource);
								}
								break;
						}
						break;
				}

				return null;
			}
		}

		/// <summary>
		/// Applies a drop that IfOnDrop reported, then resizes and repositions the affected stack.
		/// </summary>
		public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
		{
			Block droppedBlock = BlockHelper.GetBlock(droppedBlockControl);
			BlockHelper.DropOnType dType = BlockHelper.IsDroppableOn(droppedBlock, false);
			if (dType != BlockHelper.DropOnType.None)
			{
				// We've dropped a block on a block
				UIElement ude;
				// For a top drop the default is Outside, the child after this block. Forever,
				// which shows BottomLeft, always takes InsideTop. C-shapes with BottomLeftContinue
				// map Topcontainer to InsideTop and Midcontainer to InsideBottom, while
				// Bottomcontainer stays Outside. Flat blocks stay Outside.
				if (droppedOn.IsTopDropped)
				{
					// Work out where on we dropped it
					BlockHelper.DropType dropType = BlockHelper.DropType.Outside;
					if (this.BottomLeft.Visibility == Visibility.Visible)
						dropType = BlockHelper.DropType.InsideTop;

					if (this.BottomLeftContinue.Visibility == Visibility.Visible)
					{
						if (droppedOn.Uie == this.Topcontainer)
							dropType = BlockHelper.DropType.InsideTop;

						if (droppedOn.Uie == this.Midcontainer)
							dropType = BlockHelper.DropType.InsideBottom;
					}

					switch (dropType)
					{
						case BlockHelper.DropType.InsideTop:
							if (this.TopInsideBlockControl != null)
							{
								// Splices the dropped stack in front of any existing body: the old
								// first block is hung under the first free child slot of the
								// dropped stack, which SetFirstNullChildBlock returns.
								ude = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this.TopInsideBlockControl);
								BlockHelper.SetParentBlock(this.TopInsideBlockControl, ude);
							}
							this.TopInsideBlockControl = droppedBlockControl;
							BlockHelper.SetParentBlock(droppedBlockControl, this);
							BlockHelper.ResizeBlocks(this);
							BlockHelper.RepositionBlocks(this);
							break;

						case BlockHelper.DropType.InsideBottom:
							if (this.BottomInsideBlockControl != null)
							{
								ude = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this.BottomInsideBlockControl);
								BlockHelper.SetParentBlock(this.BottomInsideBlockControl, ude);
							}
							this.BottomInsideBlockControl = droppedBlockControl;
							BlockHelper.SetParentBlock(droppedBlockControl, this);
							BlockHelper.ResizeBlocks(this);
							BlockHelper.RepositionBlocks(this);
							break;

						case BlockHelper.DropType.Outside:
							if (this.ChildBlockControl != null)
							{
								ude = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this.ChildBlockControl);
								BlockHelper.SetParentBlock(this.ChildBlockControl, ude);
							}
							this.ChildBlockControl = droppedBlockControl;
							BlockHelper.SetParentBlock(droppedBlockControl, this);
							BlockHelper.ResizeBlocks(this);
							BlockHelper.RepositionBlocks(this);
							break;
					}
				}
				else
				{
					// Bottom drop: this block is attached under the dropped stack's first free
					// child slot. Any former parent has its child link cleared first, so this
					// block is not referenced from two places.
					ude = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this);
					if (this.ParentBlockControl != null)
						BlockHelper.SetChildBlock(this.ParentBlockControl, null);

					this.ParentBlockControl = ude;
					// Resizing starts from the dropped control because it is now the top of the
					// combined stack.
					BlockHelper.ResizeBlocks(droppedBlockControl);
					BlockHelper.RepositionBlocks(this);
				}
			}
			else
			{
				// We've dropped a non-block on a block
				switch (droppedBlock.BlockSetType)
				{
					case BlockSetType.Data:
					case BlockSetType.Sensing:
					case BlockSetType.Operators:
						// Data, Sensing and Operators blocks fill the input slot, replacing the
						// OperatorBlockControl reference. The layout is then rebuilt so the slot
						// widens to fit.
						this.OperatorBlockControl = droppedBlockControl;
						BlockHelper.SetParentBlock(droppedBlockControl, this);
						BlockHelper.ResizeBlocks(this);
						BlockHelper.RepositionBlocks(this);
						break;

					case BlockSetType.Comment:
						// This goes below it
						BlockHelper.AttachCommentBlock(this, GetWidth(), droppedBlockControl);
						break;

					default:
						// Any other block set cannot be dropped here and raises an exception
						// naming this block's type.
						throw new ApplicationException("Unknown object dropped on " + this.Block.BlockType);
				}
			}
		}

		/// <summary>
		/// Writes this block and everything inside it out as a ProgramItem. The input slot holds
		/// the operator's own ProgramItem when one is present. Otherwise WaitForSecs and
		/// RepeatTimes store ControlValue, GenericStop stores SelectedStop, and the rest store
		/// null. Each variant carries the comment's ProgramItem.
		/// </summary>
		public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
		{
			// OperatorBlock
			ProgramItem pi;
			
			if (this.OperatorBlockControl != null)
			{
				pi = new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Panel.ZIndexProperty),
					this.Block, string.Empty, string.Empty, BlockHelper.GetProgramItemFromBlock(this.OperatorBlockControl, messageList), null, BlockHelper.GetProgramItemFromComment(this.CommentControl, messageList));
			}
			else
			{
				switch (this.Block.BlockType)
				{
					case BlockType.WaitForSecs:
					case BlockType.RepeatTimes:
						pi = new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Panel.ZIndexProperty),
							this.Block, string.Empty, string.Empty, this.ControlValue, null, BlockHelper.GetProgramItemFromComment(this.CommentControl, messageList));
						break;

					case BlockType.If:
					case BlockType.IfElse:
					case BlockType.WaitUntil:
					case BlockType.RepeatUntil:
						pi = new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Panel.ZIndexProperty),
							this.Block, string.Empty, string.Empty, null, null, BlockHelper.GetProgramItemFromComment(this.CommentControl, messageList));
						break;

					case BlockType.GenericStop:
						pi = new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Panel.ZIndexProperty),
							this.Block, this.SelectedStop, string.Empty, null, null, BlockHelper.GetProgramItemFromComment(this.CommentControl, messageList));
						break;

					default:
						pi = new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Panel.ZIndexProperty),
							this.Block, string.Empty, string.Empty, null, null, BlockHelper.GetProgramItemFromComment(this.CommentControl, messageList));
						break;
				}
			}

			// TopInsideBlockBlock
			for (UIElement block = this.TopInsideBlockControl; block != null; block = BlockHelper.GetChildBlock(block))
			{
				pi.ProgramItemList.Add(BlockHelper.GetProgramItemFromBlock(block, messageList));
			}

			// Bottom Block
			for (UIElement block = this.BottomInsideBlockControl; block != null; block = BlockHelper.GetChildBlock(block))
			{
				pi.ProgramItemElseList.Add(BlockHelper.GetProgramItemFromBlock(block, messageList));
			}

			return pi;
		}

		/// <summary>
		/// Refreshes the menu text and the stop options. Edited is saved and restored around this,
		/// so a refresh does not mark the block as edited.
		/// </summary>
		public void SetLists()
		{
			FillMenuText();
			bool e = this.Block.Edited;

			BlockHelper.SetList(this.StopList);
			this.Block.Edited = e;
		}

		/// <summary>
		/// Hides every child of the three containers, shows the parts every block shares, then
		/// shows the type's own parts and sets the translated labels. The visible set it leaves is
		/// what IfOnDrop and SetDraggedDone use to tell the block's shape.
		/// </summary>
		public void SetVisibility()
		{
			foreach (UIElement ude in this.Topcontainer.Children)
			{
				ude.Visibility = Visibility.Hidden;
			}

			foreach (UIElement ude in this.Midcontainer.Children)
			{
				ude.Visibility = Visibility.Hidden;
			}

			foreach (UIElement ude in this.Bottomcontainer.Children)
			{
				ude.Visibility = Visibility.Hidden;
			}

			this.Tag.Visibility = Visibility.Visible;
			this.TagTop.Visibility = Visibility.Visible;
			this.Mid.Visibility = Visibility.Visible;
			this.MidTop.Visibility = Visibility.Visible;
			this.MidBottom.Visibility = Visibility.Visible;
			this.LeftLabel.Visibility = Visibility.Visible;
			this.Right.Visibility = Visibility.Visible;

			switch (this.Block.BlockType)
			{
				case BlockType.WaitForSecs:
					this.LeftLabel.Content = Translator.GetText("wait");
					this.Left.Visibility = Visibility.Visible;
					this.ControlText.Visibility = Visibility.Visible;
					this.MidLabel.Content = Translator.GetText("secs");
					this.MidLabel.Visibility = Visibility.Visible;

					this.TagBottom.Visibility = Visibility.Visible;
					break;

				case BlockType.WaitUntil:
					this.Left.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("wait until");
					this.Lozenge.Visibility = Visibility.Visible;

					this.TagBottom.Visibility = Visibility.Visible;
					break;

				case BlockType.Forever:
					this.LeftIndent.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("forever");
					this.BottomPillar.Visibility = Visibility.Visible;
					this.BottomLeft.Visibility = Visibility.Visible;
					this.BottomMid.Visibility = Visibility.Visible;
					this.BottomRightArrow.Visibility = Visibility.Visible;
					this.TagBottomIndent.Visibility = Visibility.Visible;
					break;

				case BlockType.RepeatTimes:
					this.LeftIndent.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("repeat");
					this.ControlText.Visibility = Visibility.Visible;
					this.BottomPillar.Visibility = Visibility.Visible;
					this.BottomLeftContinue.Visibility = Visibility.Visible;
					this.BottomMid.Visibility = Visibility.Visible;
					this.BottomRightArrow.Visibility = Visibility.Visible;
					this.TagBottomIndent.Visibility = Visibility.Visible;
					break;

				case BlockType.RepeatUntil:
					this.LeftIndent.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("repeat until");
					this.BottomPillar.Visibility = Visibility.Visible;
					this.BottomLeftContinue.Visibility = Visibility.Visible;
					this.BottomMid.Visibility = Visibility.Visible;
					this.BottomRightArrow.Visibility = Visibility.Visible;
					this.TagBottomIndent.Visibility = Visibility.Visible;
					this.Lozenge.Visibility = Visibility.Visible;
					break;

				case BlockType.If:
					this.LeftIndent.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("if");
					this.BottomPillar.Visibility = Visibility.Visible;
					this.BottomLeftContinue.Visibility = Visibility.Visible;
					this.BottomMid.Visibility = Visibility.Visible;
					this.BottomRight.Visibility = Visibility.Visible;
					this.MidLabel.Content = Translator.GetText("then");
					this.MidLabel.Visibility = Visibility.Visible;
					this.TagBottomIndent.Visibility = Visibility.Visible;
					this.Lozenge.Visibility = Visibility.Visible;
					break;

				case BlockType.IfElse:
					this.LeftIndent.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("if");
					this.BottomPillar.Visibility = Visibility.Visible;
					this.BottomLeftContinue.Visibility = Visibility.Visible;
					this.BottomMid.Visibility = Visibility.Visible;
					this.BottomRight.Visibility = Visibility.Visible;
					this.MidLabel.Content = Translator.GetText("then");
					this.MidLabel.Visibility = Visibility.Visible;
					this.TagBottomIndent.Visibility = Visibility.Visible;
					this.Lozenge.Visibility = Visibility.Visible;

					this.MidPillar.Visibility = Visibility.Visible;
					this.MidLeft.Visibility = Visibility.Visible;
					this.MidMid.Visibility = Visibility.Visible;
					this.MidRight.Visibility = Visibility.Visible;
					this.ElseLabel.Visibility = Visibility.Visible;
					this.ElseLabel.Content = Translator.GetText("else");
					break;

				case BlockType.GenericStop:
					this.Left.Visibility = Visibility.Visible;
					this.LeftLabel.Content = Translator.GetText("stop");
					this.StopList.Visibility = Visibility.Visible;
					this.TagBottomNone.Visibility = Visibility.Visible;
					break;

				default:
					// Only the types listed above can be hosted. Any other type throws during
					// construction.
					throw new ApplicationException("Unknown type " + this.Block.BlockType);
			}
		}

		/// <summary>
		/// Rendered width, which is 0 before the first layout pass.
		/// </summary>
		public double GetWidth()
		{
			if (this != null)
				return this.RenderSize.Width;
			return 0;
		}

		#region Events
		/// <summary>
		/// Lays out again once WPF knows the real sizes, because SetSize depends on RenderSize
		/// values that are 0 before layout.
		/// </summary>
		private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			SetSize();
		}

		private void Control_MouseEnter(object sender, MouseEventArgs e)
		{
			DontDrag = true;
		}

		private void Control_MouseLeave(object sender, MouseEventArgs e)
		{
			DontDrag = false;
		}

		/// <summary>
		/// Each menu handler raises its routed event from this control. The handlers add no data.
		/// </summary>
		private void Copy_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockControlControl.CopyEvent);
			this.RaiseEvent(newEventArgs);
		}

		private void Duplicate_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockControlControl.DuplicateEvent);
			this.RaiseEvent(newEventArgs);
		}

		private void Help_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockControlControl.HelpEvent);
			this.RaiseEvent(newEventArgs);
		}

		private void Delete_Click(object sender, RoutedEventArgs e)
		{
			RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockControlControl.DeleteEvent);
			this.RaiseEvent(newEventArgs);
		}

        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommentControl == null) // Crude filtering so you can't have two comments
            {
                RoutedEventArgs newEventArgs = new RoutedEventArgs(BlockControlControl.AddCommentEvent);
                this.RaiseEvent(newEventArgs);
            }
        }

		/// <summary>
		/// Stores the Translation's Key when the item is a Translation, otherwise the item's text,
		/// and marks the block as edited. A null selection changes nothing.
		/// </summary>
		private void StopList_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.StopList.SelectedItem != null)
			{
				Translation translation = this.StopList.SelectedItem as Translation;
				if (translation != null)
					this.SelectedStop = translation.Key;
				else
					this.SelectedStop = this.StopList.SelectedItem.ToString();

				this.Block.Edited = true;
			}
		}

		private void UserControl_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
		}

		/// <summary>
		/// Any edit marks the block as edited. The text is parsed with the current culture: "2.5"
		/// gives 2.5, while "" or "abc" gives 0.
		/// </summary>
		private void ControlText_TextChanged(object sender, TextChangedEventArgs e)
		{
			this.Block.Edited = true;
			TextBox tb = sender as TextBox;
			if (tb != null)
			{
				double value;
				if (double.TryParse(tb.Text, out value))
					ControlValue = value;
				else
					ControlValue = 0;
			}
		}

		private void Text_KeyDown(object sender, KeyEventArgs e)
		{
			// Pressing Return moves keyboard focus to the first Image on the parent canvas, so the
			// text box loses focus. Nothing happens if the parent is not a Canvas or holds no
			// Image.
			if (e.Key == Key.Return)
			{
				DependencyObject parent = VisualTreeHelper.GetParent(this);
				if (parent != null)
				{
					Canvas parentCanvas = parent as Canvas;
					if (parentCanvas != null)
					{
						foreach (UIElement uie in parentCanvas.Children)
						{
							Image image = uie as Image;
							if (image != null)
							{
								// TextBox does not support focusable="false" in Xaml.
								Keyboard.Focus(image);
								break;
							}
						}
					}
				}
			}
		}
		#endregion

		/// <summary>
		/// The leading underscore makes the first letter of each translated header the menu item's
		/// access key.
		/// </summary>
		private void FillMenuText()
		{
			this.MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
			this.MenuCopy.Header = "_" + Translator.GetText("copy");
			this.MenuHelp.Header = "_" + Translator.GetText("help");
			this.MenuAddComment.Header = "_" + Translator.GetText("add comment");
			this.MenuDelete.Header = "_" + Translator.GetText("delete");
		}
	}
}
