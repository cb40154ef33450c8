/*
 * Draws and edits one data block on a WPF canvas: set or change a variable, a variable or list
 * reporter, the list commands and reporters, and the make-variable and make-list buttons. One
 * constructor builds a palette block from name lists and a default selection, one copies another
 * control, and one rebuilds a saved ProgramItem, putting any nested value, position or comment
 * blocks onto the canvas as separate controls linked back to this one. SetVisibility shows only
 * the parts that belong to the block type, and SetSize then places them left to right. IfOnDrop
 * hit-tests a block being dragged and SetDraggedDone links the dropped block in, while
 * GetProgramItemFromBlock turns the current state back into a ProgramItem. User edits set
 * Block.Edited, and each constructor clears that flag as its last step.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalreVo {

	/// <summary>
	/// Interaction logic for BlockDataControl.xaml
	/// </summary>
	public partial class BlockDataControl : UserControl {
		/// <summary>
		/// Name of the chosen variable or list. It comes from NameList's return value, from the
		/// saved item, or from the MakeButton dialog; for GenericVariable and GenericList it is
		/// also the text shown in LeftLabel.
		/// </summary>
		public string Selected;
		/// <summary>
		/// Position text for list blocks. It holds a Translation's Key when one is picked from
		/// PositionList, and the raw box text when the user types.
		/// </summary>
		public string Position;
		public Block Block;
		/// <summary>
		/// Set while the pointer is over an element wired to Control_MouseEnter, and cleared on
		/// Control_MouseLeave.
		/// </summary>
		public bool DontDrag = false;
		/// <summary>
		/// Stack links to the controls above and below this one. SetDraggedDone rewires them when a
		/// stack block is dropped.
		/// </summary>
		public UIElement ParentBlockControl = null;
		public UIElement ChildBlockControl = null;
		/// <summary>
		/// Nested reporter that takes the value slot. When it is non-null, SetSize collapses
		/// ValueText and uses the nested block's width in its place.
		/// </summary>
		public UIElement OperatorBlockControl = null;
		/// <summary>
		/// Nested reporter that takes the position slot. When it is non-null, SetSize collapses
		/// PositionList.
		/// </summary>
		public UIElement PositionBlockControl = null;
		/// <summary>
		/// Mirror of ValueText's text, kept by ValueText_TextChanged. GetProgramItemFromBlock saves
		/// it together with OperatorBlockControl.
		/// </summary>
		public string ValueValue = string.Empty;
		/// <summary>
		/// Decides whether the Show checkbox is visible and whether SetSize reserves its width
		/// (plus 4) at the left of reporter shapes.
		/// </summary>
		public bool CheckBoxVisible = true;
		/// <summary>
		/// Reference to the variable list this control was built with. UserControl_MouseEnter
		/// refills NameList from it, so variables added to that list later show up.
		/// </summary>
		private List<Variable> LatestVariableList = null;
		/// <summary>
		/// Attached comment block. AddComment_Click raises AddComment only while this is null, so a
		/// block carries at most one comment through that menu.
		/// </summary>
		public UIElement CommentControl = null;

		#region Events

		/// <summary>
		/// Bubbling routed events let a container up the element tree handle menu actions without
		/// knowing this control. Each of the events below is raised by one click or checkbox
		/// handler further down.
		/// </summary>
		public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent("Duplicate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler Duplicate {
			add { AddHandler(DuplicateEvent, value); }
			remove { RemoveHandler(DuplicateEvent, value); }
		}

		public static readonly RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent("Copy", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler Copy {
			add { AddHandler(CopyEvent, value); }
			remove { RemoveHandler(CopyEvent, value); }
		}

		/// <summary>
		/// Raised when the Show checkbox becomes checked; HideSensor is its counterpart for
		/// unchecking.
		/// </summary>
		public static readonly RoutedEvent ShowSensorEvent = EventManager.RegisterRoutedEvent("ShowSensor", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler ShowSensor {
			add { AddHandler(ShowSensorEvent, value); }
			remove { RemoveHandler(ShowSensorEvent, value); }
		}

		public static readonly RoutedEvent HideSensorEvent = EventManager.RegisterRoutedEvent("HideSensor", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler HideSensor {
			add { AddHandler(HideSensorEvent, value); }
			remove { RemoveHandler(HideSensorEvent, value); }
		}

		/// <summary>
		/// Raised by MakeButton_Click only after the name dialog returns true, with Selected
		/// already set to the new name.
		/// </summary>
		public static readonly RoutedEvent AddDataEvent = EventManager.RegisterRoutedEvent("AddData", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler AddData {
			add { AddHandler(AddDataEvent, value); }
			remove { RemoveHandler(AddDataEvent, value); }
		}

		public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler Help {
			add { AddHandler(HelpEvent, value); }
			remove { RemoveHandler(HelpEvent, value); }
		}

		public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler Delete {
			add { AddHandler(DeleteEvent, value); }
			remove { RemoveHandler(DeleteEvent, value); }
		}

		/// <summary>
		/// Raised only when no CommentControl is attached yet.
		/// </summary>
		public static readonly RoutedEvent AddCommentEvent = EventManager.RegisterRoutedEvent("AddComment", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockDataControl));
		public event RoutedEventHandler AddComment {
			add { AddHandler(AddCommentEvent, value); }
			remove { RemoveHandler(AddCommentEvent, value); }
		}

		#endregion

		/// <summary>
		/// Palette constructor. It fills NameList from variables or ohlists depending on the block
		/// type and stores FillDropdown's return value as Selected. It gives each type a starting
		/// value: "1" for change, "0" for set, and the translated "thing" for list add, insert,
		/// replace and contains. Reporter types turn on CheckBoxVisible, and the position types
		/// fill PositionList starting from "1".
		/// </summary>
		public BlockDataControl(List<Variable> variables, List<OhList> ohlists, List<Translation> listPositions, Block block, string selected) {
			InitializeComponent();
			FillMenuText();
			CheckBoxVisible = false;
			Block = block;
			LatestVariableList = variables;
			Position = string.Empty;
			// Cleared before the switch so types that set no default, such as GenericItemOfList or
			// GenericDeleteOfList, start with an empty value box.
			ValueText.Text = string.Empty;
			switch (block.BlockType) {
			case BlockType.GenericChangeVariable:
				Selected = BlockHelper.FillDropdown(variables, NameList, selected);
				ValueText.Text = "1";
				break;
			case BlockType.GenericSetVariable:
				Selected = BlockHelper.FillDropdown(variables, NameList, selected);
				ValueText.Text = "0";
				break;
			case BlockType.GenericVariable:
				// Variable and list reporters have no dropdown. The name is stored as given and
				// later shown as the label by SetVisibility.
				Selected = selected;
				CheckBoxVisible = true;
				break;
			case BlockType.GenericList:
				Selected = selected;
				ValueText.Text = string.Empty;
				CheckBoxVisible = true;
				break;
			case BlockType.GenericAddToList:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				ValueText.Text = Translator.GetText("thing");
				break;
			case BlockType.GenericDeleteOfList:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				// GenericDeleteOfList passes "random" as the last argument to FillDropdown, while
				// the insert, replace and item cases below pass "all".
				Position = BlockHelper.FillDropdown(listPositions, PositionList, "1", "random");
				break;
			case BlockType.GenericInsertAtOfList:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				ValueText.Text = Translator.GetText("thing");
				Position = BlockHelper.FillDropdown(listPositions, PositionList, "1", "all");
				break;
			case BlockType.GenericReplaceItemOfWithList:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				ValueText.Text = Translator.GetText("thing");
				Position = BlockHelper.FillDropdown(listPositions, PositionList, "1", "all");
				break;
			case BlockType.GenericItemOfList:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				Position = BlockHelper.FillDropdown(listPositions, PositionList, "1", "all");
				CheckBoxVisible = true;
				break;
			case BlockType.GenericLengthOfList:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				CheckBoxVisible = true;
				break;
			case BlockType.GenericListContains:
				Selected = BlockHelper.FillDropdown(ohlists, NameList, selected);
				ValueText.Text = Translator.GetText("thing");
				break;
			}
			// SetVisibility must run first, because SetSize only measures and places parts whose
			// visibility matches the block type.
			SetVisibility();
			SetSize();
			// Setting ValueText.Text and the dropdown selections above fires the change handlers
			// that set Edited, so the flag is cleared last to mark a fresh block as unedited.
			Block.Edited = false;
		}

		/// <summary>
		/// Copy constructor. It assigns the source's Block and variable list, copies the NameList
		/// entries and selection, and for position types copies PositionList through
		/// FillEditableDropdown so typed positions are kept. The nested block fields keep their
		/// null defaults here; only the visible values are carried over.
		/// </summary>
		public BlockDataControl(BlockDataControl source) {
			InitializeComponent();
			FillMenuText();
			CheckBoxVisible = false;
			Block = source.Block;
			LatestVariableList = source.LatestVariableList;
			switch (source.Block.BlockType) {
			case BlockType.GenericDeleteOfList:
			case BlockType.GenericInsertAtOfList:
			case BlockType.GenericReplaceItemOfWithList:
			case BlockType.GenericItemOfList:
				Selected = BlockHelper.FillDropdown(source.NameList, NameList, source.Selected);
				Position = BlockHelper.FillEditableDropdown(source.PositionList, PositionList, source.Position);
				break;
			case BlockType.GenericChangeVariable:
			case BlockType.GenericSetVariable:
			case BlockType.GenericAddToList:
			case BlockType.GenericLengthOfList:
			case BlockType.GenericListContains:
				Selected = BlockHelper.FillDropdown(source.NameList, NameList, source.Selected);
				break;
			case BlockType.GenericVariable:
			case BlockType.GenericList:
				// Reporter types have no dropdown, so the name is copied directly.
				Selected = source.Selected;
				break;
			}
			// Copied after the switch. This fires ValueText_TextChanged, which fills ValueValue;
			// the Edited flag that handler sets is cleared two lines below.
			ValueText.Text = source.ValueText.Text;
			SetVisibility();
			Block.Edited = false;
		}

		#region Constructor
		/// <summary>
		/// Load constructor. It places the control at the saved canvas position and z-order, then
		/// restores the name, value, position and comment from the ProgramItem.
		/// </summary>
		public BlockDataControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters) {
			InitializeComponent();
			FillMenuText();
			CheckBoxVisible = false;
			Canvas.SetLeft(this, pi.Left);
			Canvas.SetTop(this, pi.Top);
			this.SetValue(Canvas.ZIndexProperty, pi.ZIndex);
			Block = pi.Block;
			LatestVariableList = blockParameters.Variables;
			switch (Block.BlockType) {
			case BlockType.GenericChangeVariable:
			case BlockType.GenericSetVariable:
				// A saved name not found in blockParameters.Variables is added to that shared list
				// with value "0" before filling the dropdown, so the selection can succeed and
				// other blocks see the variable.
				if (VariableHelper.GetVariable(blockParameters.Variables, pi.ListSelected) == null) blockParameters.Variables.Add(new Variable(pi.ListSelected, "0"));
				Selected = BlockHelper.FillDropdown(blockParameters.Variables, NameList, pi.ListSelected);
				break;
			case BlockType.GenericAddToList:
			case BlockType.GenericDeleteOfList:
			case BlockType.GenericInsertAtOfList:
			case BlockType.GenericReplaceItemOfWithList:
			case BlockType.GenericItemOfList:
			case BlockType.GenericLengthOfList:
			case BlockType.GenericListContains:
				// The same rule applies to lists: a missing list name is added to
				// blockParameters.Ohlists as a new OhList.
				if (ListHelper.GetList(blockParameters.Ohlists, pi.ListSelected) == null) blockParameters.Ohlists.Add(new OhList(pi.ListSelected));
				Selected = BlockHelper.FillDropdown(blockParameters.Ohlists, NameList, pi.ListSelected);
				break;
			case BlockType.GenericVariable:
			case BlockType.GenericList:
				Selected = pi.ListSelected;
				break;
			}
			// Value1 is either a nested ProgramItem or a plain value. A nested item is built
			// recursively, added to the same canvas and parented to this control; anything else
			// non-null goes into ValueText through ToString.
			ProgramItem value1 = pi.Value1 as ProgramItem;
			if (value1 != null) {
				OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, value1, canvas, blockParameters);
				canvas.Children.Add(OperatorBlockControl);
				BlockHelper.SetParentBlock(OperatorBlockControl, this);
			} else if (pi.Value1 != null) ValueText.Text = pi.Value1.ToString();
			ProgramItem value2 = pi.Value2 as ProgramItem;
			if (value2 != null) {
				// Value2 works the same way for the position slot. A nested position block still
				// gets PositionList filled with an empty selection, ending with "random" for
				// delete and "all" for other types.
				PositionBlockControl = BlockHelper.GetBlockFromProgramItem(config, value2, canvas, blockParameters);
				canvas.Children.Add(PositionBlockControl);
				BlockHelper.SetParentBlock(PositionBlockControl, this);
				Position = BlockHelper.FillDropdown(blockParameters.ListPositions, PositionList, string.Empty, Block.BlockType == BlockType.GenericDeleteOfList ? "random" : "all");
			} else if (pi.Value2 != null) {
				// An editable dropdown keeps a saved position that is not one of the list entries,
				// such as a typed number.
				Position = BlockHelper.FillEditableDropdown(blockParameters.ListPositions, PositionList, pi.Value2.ToString());
			}
			ProgramItem value3 = pi.Value3 as ProgramItem;
			if (value3 != null) {
				// Value3, when it is a ProgramItem, is the attached comment block. It is built and
				// parented the same way as the nested value and position blocks.
				CommentControl = BlockHelper.GetBlockFromProgramItem(config, value3, canvas, blockParameters);
				canvas.Children.Add(CommentControl);
				BlockHelper.SetParentBlock(CommentControl, this);
			}
			SetVisibility();
			Block.Edited = false;
		}
		#endregion

		public void ClearAllBlur() {
			// Removes the drop highlight from both drop targets. ValueText is passed without a
			// border, and PositionList with DropBorder.
			BlockHelper.SetBlur(ValueText, null, false);
			BlockHelper.SetBlur(PositionList, DropBorder, false);
		}

		/// <summary>
		/// Lays out the visible parts left to right. width is the running x position, and each
		/// part's left margin is set to it before that part's RenderSize width is added. addtomid
		/// is the middle shape's width: for stack shapes it starts at minus the tag width, because
		/// the tag sits inside the middle span. For example, with DataLeft 10, tag 20, LeftLabel
		/// 30, NameList 60, MidLabel 20 and ValueText 40, width ends at 160, where DataRight is
		/// placed, and addtomid ends at 130.
		/// </summary>
		public void SetSize() {
			UIElement size = Show;
			// Passed unchanged as 0 to each RepositionOperatorBlocks call below.
			int stackProtect = 0;
			// Default height for stack shapes. The reporter cases for list items and length reset
			// it to 24.
			double height = 28;
			double width = 0;
			// Only the round reporter cases start from this offset. The stack and ListContains
			// cases overwrite width with their left piece's width, so the checkbox never shifts
			// them.
			if (CheckBoxVisible) width = size.RenderSize.Width + 4;
			double addtomid = 0;

			switch (Block.BlockType) {
			case BlockType.GenericChangeVariable:
			case BlockType.GenericSetVariable:
				addtomid = -DataTag.Width;
				width = DataLeft.Width;
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				ValueText.Margin = new Thickness(width, -4, 0, 0);
				// A nested reporter replaces the text box. Its width comes from
				// BlockHelper.GetWidth and is added to both totals so the shape wraps around it.
				if (OperatorBlockControl != null) {
					ValueText.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(OperatorBlockControl);
					width += x;
					addtomid += x;
				} else {
					ValueText.Visibility = Visibility.Visible;
					size = ValueText;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				// A zero or negative total leaves the middle pieces at their previous width
				// instead of applying a negative or zero size.
				if (addtomid > 0) {
					DataMid.Width = addtomid;
					DataMidTop.Width = addtomid;
					DataMidBottom.Width = addtomid;
				}
				DataRight.Margin = new Thickness(width, 0, 0, 0);
				if (OperatorBlockControl != null) {
					// The block grows to the nested block's height plus 4 above and 4 below, and
					// never goes under 28. A nested block 30 high gives 38.
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				DataLeft.Height = height;
				// Tag and middle pieces are shortened by their own vertical margins, so they fit
				// inside the outer height instead of sticking out.
				DataTag.Height = height - DataTag.Margin.Top - DataTag.Margin.Bottom;
				DataMid.Height = height - DataMid.Margin.Top - DataMid.Margin.Bottom;
				DataRight.Height = height;
				// Runs after the margins and heights are set, so nested blocks are positioned
				// against the new layout.
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				// The control's height follows the right end piece, which has just been set to the
				// computed height.
				Height = DataRight.Height;
				break;
			case BlockType.GenericVariable:
				// Variable reporter: the rounded left end sits after the checkbox offset, and the
				// middle is exactly as wide as the name label. With a 16 wide checkbox, the left
				// end starts at 20.
				DataLeftRound.Margin = new Thickness(width, 0, 0, 0);
				width += DataLeftRound.Width;
				DataRoundMid.Margin = new Thickness(width, 2, 0, 1);
				DataRoundMidTop.Margin = new Thickness(width, 0, 0, 0);
				DataRoundMidBottom.Margin = new Thickness(width, 0, 0, 0);
				LeftLabel.Margin = new Thickness(width, 0, 0, 0);
				size = LeftLabel;
				addtomid = size.RenderSize.Width;
				DataRoundMid.Width = addtomid;
				DataRoundMidTop.Width = addtomid;
				DataRoundMidBottom.Width = addtomid;
				width += addtomid;
				DataRightRound.Margin = new Thickness(width, 0, 0, 0);
				Height = DataRightRound.Height;
				break;
			// Add-to-list order: label, value slot, "to" label, list name.
			case BlockType.GenericAddToList:
				addtomid = -ListTag.Width;
				width = ListLeft.Width;
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				ValueText.Margin = new Thickness(width, -4, 0, 0);
				if (OperatorBlockControl != null) {
					ValueText.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(OperatorBlockControl);
					width += x;
					addtomid += x;
				} else {
					ValueText.Visibility = Visibility.Visible;
					size = ValueText;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				if (addtomid > 0) {
					ListMid.Width = addtomid;
					ListMidTop.Width = addtomid;
					ListMidBottom.Width = addtomid;
				}
				ListRight.Margin = new Thickness(width, 0, 0, 0);
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				ListLeft.Height = height;
				ListTag.Height = height - ListTag.Margin.Top - ListTag.Margin.Bottom;
				ListMid.Height = height - ListMid.Margin.Top - ListMid.Margin.Bottom;
				ListRight.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRight.Height;
				break;
			// Delete order: label, position slot, "of" label, list name. The height takes the
			// larger of the nested value and position blocks.
			case BlockType.GenericDeleteOfList:
				addtomid = -ListTag.Width;
				width = ListLeft.Width;
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				PositionList.Margin = new Thickness(width, -4, 0, 0);
				if (PositionBlockControl != null) {
					PositionList.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(PositionBlockControl);
					width += x;
					addtomid += x;
				} else {
					PositionList.Visibility = Visibility.Visible;
					size = PositionList;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				if (addtomid > 0) {
					ListMid.Width = addtomid;
					ListMidTop.Width = addtomid;
					ListMidBottom.Width = addtomid;
				}
				ListRight.Margin = new Thickness(width, 0, 0, 0);
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				if (PositionBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(PositionBlockControl) + 4 + 4, height);
				}
				ListLeft.Height = height;
				ListTag.Height = height - ListTag.Margin.Top - ListTag.Margin.Bottom;
				ListMid.Height = height - ListMid.Margin.Top - ListMid.Margin.Bottom;
				ListRight.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRight.Height;
				break;
			// Insert order: label, value slot, "at" label, position slot, "of" label, list name.
			// Both slots can be replaced by nested blocks.
			case BlockType.GenericInsertAtOfList:
				addtomid = -ListTag.Width;
				width = ListLeft.Width;
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				ValueText.Margin = new Thickness(width, -4, 0, 0);
				if (OperatorBlockControl != null) {
					ValueText.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(OperatorBlockControl);
					width += x;
					addtomid += x;
				} else {
					ValueText.Visibility = Visibility.Visible;
					size = ValueText;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				PositionList.Margin = new Thickness(width, -4, 0, 0);
				if (PositionBlockControl != null) {
					PositionList.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(PositionBlockControl);
					width += x;
					addtomid += x;
				} else {
					PositionList.Visibility = Visibility.Visible;
					size = PositionList;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				RightLabel.Margin = new Thickness(width, 0, 0, 0);
				size = RightLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				NameList.Visibility = Visibility.Visible;
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				if (addtomid > 0) {
					ListMid.Width = addtomid;
					ListMidTop.Width = addtomid;
					ListMidBottom.Width = addtomid;
				}
				ListRight.Margin = new Thickness(width, 0, 0, 0);
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				if (PositionBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(PositionBlockControl) + 4 + 4, height);
				}
				ListLeft.Height = height;
				ListTag.Height = height - ListTag.Margin.Top - ListTag.Margin.Bottom;
				ListMid.Height = height - ListMid.Margin.Top - ListMid.Margin.Bottom;
				ListRight.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRight.Height;
				break;
			// Replace order: label, position slot, "of" label, list name, "with" label, value
			// slot.
			case BlockType.GenericReplaceItemOfWithList:
				addtomid = -ListTag.Width;
				width = ListLeft.Width;
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				PositionList.Margin = new Thickness(width, -4, 0, 0);
				if (PositionBlockControl != null) {
					PositionList.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(PositionBlockControl);
					width += x;
					addtomid += x;
				} else {
					PositionList.Visibility = Visibility.Visible;
					size = PositionList;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				NameList.Visibility = Visibility.Visible;
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				RightLabel.Margin = new Thickness(width, 0, 0, 0);
				size = RightLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				ValueText.Margin = new Thickness(width, -4, 0, 0);
				if (OperatorBlockControl != null) {
					ValueText.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(OperatorBlockControl);
					width += x;
					addtomid += x;
				} else {
					ValueText.Visibility = Visibility.Visible;
					size = ValueText;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}

				// Two extra units at the end, so the value slot, which is the last part here, does
				// not touch the right end piece.
				addtomid += 2;
				width += 2;

				if (addtomid > 0) {
					ListMid.Width = addtomid;
					ListMidTop.Width = addtomid;
					ListMidBottom.Width = addtomid;
				}
				ListRight.Margin = new Thickness(width, 0, 0, 0);
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				if (PositionBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(PositionBlockControl) + 4 + 4, height);
				}
				ListLeft.Height = height;
				ListTag.Height = height - ListTag.Margin.Top - ListTag.Margin.Bottom;
				ListMid.Height = height - ListMid.Margin.Top - ListMid.Margin.Bottom;
				ListRight.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRight.Height;
				break;
			case BlockType.GenericItemOfList:
				// Item-of reporter uses the rounded list shape. Its left end starts after the
				// checkbox offset, and the position slot follows the label.
				ListLeftRound.Margin = new Thickness(width, 0, 0, 0);
				width += ListLeftRound.Width;
				ListRoundMid.Margin = new Thickness(width, 2, 0, 1);
				ListRoundMidTop.Margin = new Thickness(width, 0, 0, 0);
				ListRoundMidBottom.Margin = new Thickness(width, 0, 0, 0);
				LeftLabel.Margin = new Thickness(width, 0, 0, 0);
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				PositionList.Margin = new Thickness(width, -4, 0, 0);
				if (PositionBlockControl != null) {
					PositionList.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(PositionBlockControl);
					width += x;
					addtomid += x;
				} else {
					PositionList.Visibility = Visibility.Visible;
					size = PositionList;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				if (addtomid > 0) {
					ListRoundMid.Width = addtomid;
					ListRoundMidTop.Width = addtomid;
					ListRoundMidBottom.Width = addtomid;
				}
				ListRightRound.Margin = new Thickness(width, 0, 0, 0);
				// Round reporters use a base height of 24 instead of the 28 used by stack shapes.
				height = 24;
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				if (PositionBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(PositionBlockControl) + 4 + 4, height);
				}
				ListLeftRound.Height = height;
				ListRoundMid.Height = height - ListRoundMid.Margin.Top - ListRoundMid.Margin.Bottom;
				ListRightRound.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRightRound.Height;
				break;
			case BlockType.GenericLengthOfList:
				// Length-of reporter: rounded list shape with only a label and the list name.
				ListLeftRound.Margin = new Thickness(width, 0, 0, 0);
				width += ListLeftRound.Width;
				ListRoundMid.Margin = new Thickness(width, 2, 0, 1);
				ListRoundMidTop.Margin = new Thickness(width, 0, 0, 0);
				ListRoundMidBottom.Margin = new Thickness(width, 0, 0, 0);
				LeftLabel.Margin = new Thickness(width, 0, 0, 0);
				size = LeftLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				if (addtomid > 0) {
					ListRoundMid.Width = addtomid;
					ListRoundMidTop.Width = addtomid;
					ListRoundMidBottom.Width = addtomid;
				}
				ListRightRound.Margin = new Thickness(width, 0, 0, 0);
				height = 24;
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				if (PositionBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(PositionBlockControl) + 4 + 4, height);
				}
				ListLeftRound.Height = height;
				ListRoundMid.Height = height - ListRoundMid.Margin.Top - ListRoundMid.Margin.Bottom;
				ListRightRound.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRightRound.Height;
				break;
			case BlockType.GenericListContains:
				// Contains uses the ListLeftTest and ListRightTest end pieces with the
				// ListRoundMid middle. It starts directly with the list name, and LeftLabel is not
				// placed.
				width = ListLeftTest.Width;
				NameList.Margin = new Thickness(width, -4, 0, 0);
				size = NameList;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				MidLabel.Margin = new Thickness(width, 0, 0, 0);
				size = MidLabel;
				width += size.RenderSize.Width;
				addtomid += size.RenderSize.Width;
				ValueText.Margin = new Thickness(width, -4, 0, 0);
				if (OperatorBlockControl != null) {
					ValueText.Visibility = Visibility.Collapsed;
					double x = BlockHelper.GetWidth(OperatorBlockControl);
					width += x;
					addtomid += x;
				} else {
					ValueText.Visibility = Visibility.Visible;
					size = ValueText;
					width += size.RenderSize.Width;
					addtomid += size.RenderSize.Width;
				}
				// Two extra units of padding after the value slot, the last part here, as in the
				// replace case.
				addtomid += 2;
				width += 2;
				if (addtomid > 0) {
					ListRoundMid.Width = addtomid;
					ListRoundMidTop.Width = addtomid;
					ListRoundMidBottom.Width = addtomid;
				}
				ListRightTest.Margin = new Thickness(width, 0, 0, 0);
				height = 24;
				if (OperatorBlockControl != null) {
					height = System.Math.Max(BlockHelper.GetHeight(OperatorBlockControl) + 4 + 4, height);
				}
				ListLeftTest.Height = height;
				ListRoundMid.Height = height - ListRoundMid.Margin.Top - ListRoundMid.Margin.Bottom;
				ListRightTest.Height = height;
				BlockHelper.RepositionOperatorBlocks(this, stackProtect);
				Height = ListRightTest.Height;
				break;
			case BlockType.GenericList:
				// List reporter: the same rounded layout as the variable reporter, built from the
				// List pieces.
				ListLeftRound.Margin = new Thickness(width, 0, 0, 0);
				width += ListLeftRound.Width;
				ListRoundMid.Margin = new Thickness(width, 2, 0, 1);
				ListRoundMidTop.Margin = new Thickness(width, 0, 0, 0);
				ListRoundMidBottom.Margin = new Thickness(width, 0, 0, 0);
				LeftLabel.Margin = new Thickness(width, 0, 0, 0);
				size = LeftLabel;
				addtomid = size.RenderSize.Width;
				ListRoundMid.Width = addtomid;
				ListRoundMidTop.Width = addtomid;
				ListRoundMidBottom.Width = addtomid;
				width += addtomid;
				ListRightRound.Margin = new Thickness(width, 0, 0, 0);
				Height = ListRightRound.Height;
				break;
			}
		}

		/// <summary>
		/// Sums the end and middle pieces of reporter shapes; for example 10 + 50 + 10 gives 70.
		/// Stack-shaped types fall through and return 0. SetDraggedDone passes this value when
		/// attaching a comment.
		/// </summary>
		public double GetWidth() {
			switch (Block.BlockType) {
			case BlockType.GenericVariable:
				return DataLeftRound.Width + DataRoundMid.Width + DataRightRound.Width;
			case BlockType.GenericList:
			case BlockType.GenericItemOfList:
			case BlockType.GenericLengthOfList:
				return ListLeftRound.Width + ListRoundMid.Width + ListRightRound.Width;
			case BlockType.GenericListContains:
				return ListLeftTest.Width + ListRoundMid.Width + ListRightTest.Width;
			}
			return 0;
		}

		#region If of and set dragged
		/// <summary>
		/// Hit-tests a dragged block against this one and returns an OverInfo describing the drop
		/// target, or null. Only stack blocks and the item-of reporter accept drops; other reporter
		/// types and ListContains return null. Stack blocks are tested against the whole control,
		/// and reporters are tested against the value box first and then the position box.
		/// </summary>
		public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource) {
			switch (Block.BlockType) {
			case BlockType.GenericChangeVariable:
			case BlockType.GenericSetVariable:
			case BlockType.GenericAddToList:
			case BlockType.GenericDeleteOfList:
			case BlockType.GenericInsertAtOfList:
			case BlockType.GenericReplaceItemOfWithList:
			case BlockType.GenericItemOfList:
				// A dragged stack block is handled first and never reaches the reporter tests
				// below.
				BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(dragBlock, true);
				if (dropOnType != BlockHelper.DropOnType.None) {
					// For stack blocks that can connect on both sides, a drag point inside this
					// control is a top drop, and the method returns this control with the flag set
					// and zero child height.
					if (dropOnType == BlockHelper.DropOnType.Both && BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + Margin.Left, Canvas.GetTop(this) + Margin.Top, this)) {
						return new OverInfo(this, null, true, 0, xSource, ySource);
					}
					// Otherwise the bottom of the dragged stack is tested: its y position plus its
					// own height plus heightOfChildren. For example, a stack at y 100 with height
					// 28 and 56 of children tests y 184.
					if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren, Canvas.GetLeft(this) + Margin.Left, Canvas.GetTop(this) + Margin.Top, this)) {
						// A stack is not offered as a drop above a block in the same tree, so a
						// chain cannot be attached to itself.
						if (BlockHelper.GetUltimateParent(dragBlockControl) != BlockHelper.GetUltimateParent(this)) {
							return new OverInfo(this, null, false, heightOfChildren, xSource, ySource);
						}
					}
					// A stack block that hits neither edge gets no target; it is not tested
					// against the value or position boxes.
					return null;
				}
				switch (dragBlock.BlockSetType) {
				case BlockSetType.Operators:
					switch (dragBlock.BlockType) {
					// Only these operator reporters can fill a slot. The value box is tested
					// before the position box, so where the two overlap, the value box wins.
					case BlockType.Plus:
					case BlockType.Minus:
					case BlockType.Multiply:
					case BlockType.Divide:
					case BlockType.PickRandom:
					case BlockType.Mod:
					case BlockType.Join:
					case BlockType.Round:
						if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + ValueText.Margin.Left, Canvas.GetTop(this) + ValueText.Margin.Top, ValueText)) {
							return new OverInfo(ValueText, DropBorder, true, 0, xSource, ySource);
						}
						if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + PositionList.Margin.Left, Canvas.GetTop(this) + PositionList.Margin.Top, PositionList)) {
							return new OverInfo(PositionList, DropBorder, true, 0, xSource, ySource);
						}
						break;
					}
					break;
				case BlockSetType.Sensing:
					switch (dragBlock.BlockType) {
					// Key-press and boolean-input sensing blocks are excluded; every other sensing
					// block can fill a slot.
					case BlockType.GenericKeyPress:
					case BlockType.GenericBooleanInput:
						break;
					default:
						if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + ValueText.Margin.Left, Canvas.GetTop(this) + ValueText.Margin.Top, ValueText)) {
							return new OverInfo(ValueText, DropBorder, true, 0, xSource, ySource);
						}
						if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + PositionList.Margin.Left, Canvas.GetTop(this) + PositionList.Margin.Top, PositionList)) {
							return new OverInfo(PositionList, DropBorder, true, 0, xSource, ySource);
						}
						break;
					}
					break;
				case BlockSetType.Data:
					switch (dragBlock.BlockType) {
					// Data reporters that can fill a slot: variable, list, item-of and length-of.
					// ListContains is not among them.
					case BlockType.GenericVariable:
					case BlockType.GenericList:
					case BlockType.GenericItemOfList:
					case BlockType.GenericLengthOfList:
						if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + ValueText.Margin.Left, Canvas.GetTop(this) + ValueText.Margin.Top, ValueText)) {
							return new OverInfo(ValueText, DropBorder, true, 0, xSource, ySource);
						}
						if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + PositionList.Margin.Left, Canvas.GetTop(this) + PositionList.Margin.Top, PositionList)) {
							return new OverInfo(PositionList, DropBorder, true, 0, xSource, ySource);
						}
						break;
					}
					break;
				}
				break;
			}
			return null;
		}

		/// <summary>
		/// Links a dropped block into this one after IfOnDrop has chosen a target. Stack blocks are
		/// linked into the chain, reporters fill the value or position slot, and comments are
		/// attached beside the block.
		/// </summary>
		public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn) {
			Block droppedBlock = BlockHelper.GetBlock(droppedBlockControl);
			BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(droppedBlock, false);
			if (dropOnType != BlockHelper.DropOnType.None) {
				// Top drop: the dropped block becomes this block's child. Any previous child is
				// moved to the first free child link at the end of the dropped chain, so nothing
				// is cut off.
				if (droppedOn.IsTopDropped) {
					if (ChildBlockControl != null) {
						UIElement parentRealChild = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, ChildBlockControl);
						BlockHelper.SetParentBlock(ChildBlockControl, parentRealChild);
					}
					ChildBlockControl = droppedBlockControl;
					BlockHelper.SetParentBlock(droppedBlockControl, this);
					BlockHelper.ResizeBlocks(this);
					BlockHelper.RepositionBlocks(this);
				} else {
					// Bottom drop: this block is hung under the end of the dropped chain. The old
					// parent's child link is cleared before ParentBlockControl is overwritten,
					// because afterwards the old parent could no longer be reached.
					UIElement parentRealChild = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this);
					if (ParentBlockControl != null) BlockHelper.SetChildBlock(ParentBlockControl, null);
					ParentBlockControl = parentRealChild;
					// Resizing starts from the dropped block, which is now the top of the merged
					// chain.
					BlockHelper.ResizeBlocks(droppedBlockControl);
					BlockHelper.RepositionBlocks(this);
				}
			} else {
				switch (droppedBlock.BlockSetType) {
				case BlockSetType.Data:
				case BlockSetType.Sensing:
				case BlockSetType.Operators:
					// PositionList is the only ComboBox target IfOnDrop returns, so a ComboBox
					// means the position slot and anything else means the value slot.
					ComboBox droppedOnTarget = droppedOn.Uie as ComboBox;
					if (droppedOnTarget != null) PositionBlockControl = droppedBlockControl;
					else OperatorBlockControl = droppedBlockControl;
					BlockHelper.SetParentBlock(droppedBlockControl, this);
					BlockHelper.ResizeBlocks(this);
					BlockHelper.RepositionBlocks(this);
					break;
				case BlockSetType.Comment:
					// The comment is placed using GetWidth, which gives 0 for stack-shaped blocks.
					BlockHelper.AttachCommentBlock(this, GetWidth(), droppedBlockControl);
					break;
				default:
					// Any other block set reaching this point is unexpected and stops with an
					// exception naming this block's type.
					throw new System.ApplicationException("Unknown object dropped on " + Block.BlockType);
				}
			}
		}
		#endregion

		/// <summary>
		/// Builds a ProgramItem from the current canvas position, the z-index cast to int, Block
		/// and Selected. Value and position are each saved either as their text or as the nested
		/// block, and the attached comment is saved last. This is the reverse of the load
		/// constructor's Value1, Value2 and Value3 handling.
		/// </summary>
		public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList) {
			return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)GetValue(Canvas.ZIndexProperty),
				Block, Selected, string.Empty,
				BlockHelper.GetProgramItemOrString(ValueValue, OperatorBlockControl, messageList),
				BlockHelper.GetProgramItemOrString(Position, PositionBlockControl, messageList),
				BlockHelper.GetProgramItemFromComment(CommentControl, messageList)
			);
		}

		#region Event handlers
		/// <summary>
		/// Only refreshes the context menu headers.
		/// </summary>
		public void SetLists() {
			FillMenuText();
		}

		/// <summary>
		/// Collapses every child of DataContainer, then turns on only the pieces and labels for
		/// this block type and sets their translated text. SetSize later collapses ValueText or
		/// PositionList again when a nested block fills that slot.
		/// </summary>
		public void SetVisibility() {
			foreach (UIElement element in DataContainer.Children) element.Visibility = Visibility.Collapsed;

			switch (Block.BlockType) {
			case BlockType.GenericChangeVariable:
			case BlockType.GenericSetVariable:
				DataLeft.Visibility = Visibility.Visible;
				DataTag.Visibility = Visibility.Visible;
				DataTagTop.Visibility = Visibility.Visible;
				DataTagBottom.Visibility = Visibility.Visible;
				DataMid.Visibility = Visibility.Visible;
				DataMidTop.Visibility = Visibility.Visible;
				DataMidBottom.Visibility = Visibility.Visible;
				NameList.Visibility = Visibility.Visible;
				MidLabel.Visibility = Visibility.Visible;
				ValueText.Visibility = Visibility.Visible;
				DataRight.Visibility = Visibility.Visible;
				LeftLabel.Visibility = Visibility.Visible;
				switch (Block.BlockType) {
				case BlockType.GenericSetVariable:
					LeftLabel.Content = Translator.GetText("set");
					MidLabel.Content = Translator.GetText("to");
					break;
				case BlockType.GenericChangeVariable:
					LeftLabel.Content = Translator.GetText("change");
					MidLabel.Content = Translator.GetText("by");
					break;
				}
				break;
			case BlockType.GenericAddToList:
			case BlockType.GenericDeleteOfList:
			case BlockType.GenericInsertAtOfList:
			case BlockType.GenericReplaceItemOfWithList:
				ListLeft.Visibility = Visibility.Visible;
				ListTag.Visibility = Visibility.Visible;
				ListTagTop.Visibility = Visibility.Visible;
				ListTagBottom.Visibility = Visibility.Visible;
				ListMid.Visibility = Visibility.Visible;
				ListMidTop.Visibility = Visibility.Visible;
				ListMidBottom.Visibility = Visibility.Visible;
				MidLabel.Visibility = Visibility.Visible;
				NameList.Visibility = Visibility.Visible;
				ListRight.Visibility = Visibility.Visible;
				LeftLabel.Visibility = Visibility.Visible;
				switch (Block.BlockType) {
				case BlockType.GenericAddToList:
					ValueText.Visibility = Visibility.Visible;
					LeftLabel.Content = Translator.GetText("add");
					MidLabel.Content = Translator.GetText("to");
					break;
				case BlockType.GenericDeleteOfList:
					PositionList.Visibility = Visibility.Visible;
					LeftLabel.Content = Translator.GetText("delete");
					MidLabel.Content = Translator.GetText("of");
					break;
				case BlockType.GenericInsertAtOfList:
					ValueText.Visibility = Visibility.Visible;
					PositionList.Visibility = Visibility.Visible;
					RightLabel.Visibility = Visibility.Visible;
					LeftLabel.Content = Translator.GetText("insert");
					MidLabel.Content = Translator.GetText("at");
					RightLabel.Content = Translator.GetText("of");
					break;
				case BlockType.GenericReplaceItemOfWithList:
					ValueText.Visibility = Visibility.Visible;
					PositionList.Visibility = Visibility.Visible;
					RightLabel.Visibility = Visibility.Visible;
					LeftLabel.Content = Translator.GetText("replace item");
					MidLabel.Content = Translator.GetText("of");
					RightLabel.Content = Translator.GetText("with");
					break;
				}
				break;
			case BlockType.GenericItemOfList:
			case BlockType.GenericLengthOfList:
				ListLeftRound.Visibility = Visibility.Visible;
				ListRoundMid.Visibility = Visibility.Visible;
				ListRoundMidTop.Visibility = Visibility.Visible;
				ListRoundMidBottom.Visibility = Visibility.Visible;
				NameList.Visibility = Visibility.Visible;
				ListRightRound.Visibility = Visibility.Visible;
				LeftLabel.Visibility = Visibility.Visible;
				// Hidden rather than Collapsed, so the checkbox keeps its place in layout when it
				// is not shown.
				Show.Visibility = CheckBoxVisible ? Visibility.Visible : Visibility.Hidden;
				switch (Block.BlockType) {
				case BlockType.GenericItemOfList:
					PositionList.Visibility = Visibility.Visible;
					LeftLabel.Content = Translator.GetText("item");
					MidLabel.Content = Translator.GetText("of");
					MidLabel.Visibility = Visibility.Visible;
					break;
				case BlockType.GenericLengthOfList:
					LeftLabel.Content = Translator.GetText("length of");
					break;
				}
				break;
			case BlockType.GenericListContains:
				ListLeftTest.Visibility = Visibility.Visible;
				ListRoundMid.Visibility = Visibility.Visible;
				ListRoundMidTop.Visibility = Visibility.Visible;
				ListRoundMidBottom.Visibility = Visibility.Visible;
				MidLabel.Visibility = Visibility.Visible;
				NameList.Visibility = Visibility.Visible;
				ListRightTest.Visibility = Visibility.Visible;
				ValueText.Visibility = Visibility.Visible;
				MidLabel.Content = Translator.GetText("contains");
				break;
			// Make buttons show nothing but the button.
			case BlockType.MakeVariable:
				MakeButton.Content = Translator.GetText("Make a Variable");
				MakeButton.Visibility = Visibility.Visible;
				break;
			case BlockType.MakeList:
				MakeButton.Content = Translator.GetText("Make a List");
				MakeButton.Visibility = Visibility.Visible;
				break;
			case BlockType.GenericVariable:
				DataLeftRound.Visibility = Visibility.Visible;
				DataRoundMid.Visibility = Visibility.Visible;
				DataRoundMidTop.Visibility = Visibility.Visible;
				DataRoundMidBottom.Visibility = Visibility.Visible;
				DataRightRound.Visibility = Visibility.Visible;
				LeftLabel.Visibility = Visibility.Visible;
				// The reporter's label is the variable name itself, not a translated word.
				LeftLabel.Content = Selected;
				Show.Visibility = CheckBoxVisible ? Visibility.Visible : Visibility.Hidden;
				break;
			case BlockType.GenericList:
				ListLeftRound.Visibility = Visibility.Visible;
				ListRoundMid.Visibility = Visibility.Visible;
				ListRoundMidTop.Visibility = Visibility.Visible;
				ListRoundMidBottom.Visibility = Visibility.Visible;
				ListRightRound.Visibility = Visibility.Visible;
				LeftLabel.Visibility = Visibility.Visible;
				LeftLabel.Content = Selected;
				Show.Visibility = CheckBoxVisible ? Visibility.Visible : Visibility.Hidden;
				break;
			}
		}

		/// <summary>
		/// Re-lays out whenever the control's size changes, for example after a label or the value
		/// text gets wider.
		/// </summary>
		private void Control_SizeChanged(object sender, SizeChangedEventArgs e) {
			SetSize();
		}

		private void Control_MouseEnter(object sender, MouseEventArgs e) {
			DontDrag = true;
		}

		private void Control_MouseLeave(object sender, MouseEventArgs e) {
			DontDrag = false;
		}

		private void Copy_Click(object sender, RoutedEventArgs e) {
			RoutedEventArgs se = new RoutedEventArgs(CopyEvent);
			RaiseEvent(se);
		}

		private void Duplicate_Click(object sender, RoutedEventArgs e) {
			RoutedEventArgs se = new RoutedEventArgs(DuplicateEvent);
			RaiseEvent(se);
		}

		private void Help_Click(object sender, RoutedEventArgs e) {
			RoutedEventArgs se = new RoutedEventArgs(HelpEvent);
			RaiseEvent(se);
		}

		private void Delete_Click(object sender, RoutedEventArgs e) {
			RoutedEventArgs se = new RoutedEventArgs(DeleteEvent);
			RaiseEvent(se);
		}

		/// <summary>
		/// Menu item does nothing when a comment is already attached.
		/// </summary>
		private void AddComment_Click(object sender, RoutedEventArgs e) {
			if (CommentControl == null) {
				RoutedEventArgs se = new RoutedEventArgs(AddCommentEvent);
				RaiseEvent(se);
			}
		}

		private void NameList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			// Skips a null selection, which happens when Items is cleared during refilling, so
			// Selected keeps its last name.
			if (NameList.SelectedItem != null) {
				Selected = NameList.SelectedItem.ToString();
				Block.Edited = true;
			}
		}

		private void PositionList_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (PositionList.SelectedItem != null) {
				string theValue = string.Empty;

				// is it a translation?
				Translation translation = PositionList.SelectedItem as Translation;
				// A Translation entry stores its Key rather than its ToString text; other items
				// are stored as their string.
				if (translation != null) theValue = translation.Key;
				else theValue = PositionList.SelectedItem.ToString();
				Position = theValue;
				Block.Edited = true;
			}
		}

		/// <summary>
		/// The position box is editable, so typed text is captured on each key release, not only on
		/// selection.
		/// </summary>
		private void PositionList_KeyUp(object sender, KeyEventArgs e) {
			Position = PositionList.Text;
			Block.Edited = true;
		}

		private void ValueText_TextChanged(object sender, TextChangedEventArgs e) {
			Block.Edited = true;
			TextBox textbox = (sender as TextBox);
			// Keeps ValueValue in step with the box, so GetProgramItemFromBlock saves the latest
			// text.
			if (textbox != null) ValueValue = textbox.Text;
		}

		/// <summary>
		/// Return moves keyboard focus to the first Image on the parent canvas, which takes focus
		/// out of the text box. Nothing happens if the direct parent is not a Canvas or holds no
		/// Image.
		/// </summary>
		private void Text_KeyDown(object sender, KeyEventArgs e) {
			if (e.Key == Key.Return) {
				DependencyObject dependencyObject = VisualTreeHelper.GetParent(this);
				if (dependencyObject != null) {
					Canvas canvas = dependencyObject as Canvas;
					if (canvas != null)
						foreach (UIElement element in canvas.Children) {
							Image image = element as Image;
							if (image != null) {
								Keyboard.Focus(image);
								break;
							}
						}
				}
			}
		}

		private void Show_Checked(object sender, RoutedEventArgs e) {
			RoutedEventArgs se = new RoutedEventArgs(ShowSensorEvent);
			RaiseEvent(se);
		}

		private void Show_Unchecked(object sender, RoutedEventArgs e) {
			RoutedEventArgs se = new RoutedEventArgs(HideSensorEvent);
			RaiseEvent(se);
		}

		private void MakeButton_Click(object sender, RoutedEventArgs e) {
			// Opens the name dialog in list or variable mode depending on the button type. A
			// cancelled or closed dialog returns false or null and changes nothing.
			VariableNameWindow vnw = new VariableNameWindow(Block.BlockType == BlockType.MakeList ? VariableNameWindow.NameWindowType.List : VariableNameWindow.NameWindowType.Variable, null);
			bool? result = vnw.ShowDialog();
			if (result.HasValue && result.Value) {
				Selected = vnw.VariableName;
				RoutedEventArgs se = new RoutedEventArgs(AddDataEvent);
				RaiseEvent(se);
			}
		}

		/// <summary>
		/// For set and change blocks, NameList is rebuilt from LatestVariableList each time the
		/// pointer enters, so newly made variables show up. The Edited flag is saved and restored
		/// because refilling the list fires NameList_SelectionChanged, which would otherwise mark
		/// the block edited.
		/// </summary>
		private void UserControl_MouseEnter(object sender, MouseEventArgs e) {
			switch (Block.BlockType) {
			case BlockType.GenericChangeVariable:
			case BlockType.GenericSetVariable:
				bool edited = Block.Edited;
				NameList.Items.Clear();
				Selected = BlockHelper.FillDropdown(LatestVariableList, NameList, Selected);
				Block.Edited = edited;
				break;
			}
		}
		#endregion

		/// <summary>
		/// The leading underscore makes the first letter of each header the WPF access key for that
		/// menu item.
		/// </summary>
		private void FillMenuText() {
			MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
			MenuCopy.Header = "_" + Translator.GetText("copy");
			MenuHelp.Header = "_" + Translator.GetText("help");
			MenuAddComment.Header = "_" + Translator.GetText("add comment");
			MenuDelete.Header = "_" + Translator.GetText("delete");
		}
	}

}
