/*
 * Displays one program block on a WPF canvas and manages its data. The block's Block.BlockType
 * decides which of its named parts are shown: a dropdown (SensorList), a text slot (TextText) and
 * an optional Show checkbox. The control can be built three ways: from option lists, as a copy of
 * another control, or from a saved ProgramItem. Each constructor fills the dropdown or text, calls
 * SetVisibility and then clears Block.Edited. SetSize lays the parts out left to right from their
 * rendered sizes, runs again whenever the control's size changes, and then asks the parent block
 * to resize. During a drag, IfOnDrop reports where a dragged block would land, and SetDraggedDone
 * makes that link by updating ParentBlockControl, ChildBlockControl, OperatorBlockControl or the
 * comment. GetProgramItemFromBlock saves Selected, the text or operator, and the comment in a form
 * the canvas constructor can read back. Menu clicks and the checkbox raise bubbling routed events
 * for outer code to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalreVo
{
    public partial class BlockSensingControl : UserControl
    {
        #region Public Declarations

        // Declare an event
        public event RoutedEventHandler Duplicate
        {
            // Handlers are stored by the WPF routed-event system under DuplicateEvent rather than
            // in a delegate field, so any element the event bubbles through can subscribe the same
            // way.
            add { AddHandler(DuplicateEvent, value); }
            remove { RemoveHandler(DuplicateEvent, value); }
        }
        /// <summary>
        /// Bubble routing means that once Duplicate_Click raises the event on this control, it
        /// travels up the element tree, where a container can handle it.
        /// </summary>
        public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent("Duplicate", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BlockSensingControl));

        // Declare an event
        public event RoutedEventHandler Copy
        {
            // Raised by Copy_Click; like the other events here it carries plain RoutedEventArgs,
            // so a handler finds the block through the event source.
            add { AddHandler(CopyEvent, value); }
            remove { RemoveHandler(CopyEvent, value); }
        }
        /// <summary>
        /// Registered once per type; every instance raises this same static identifier.
        /// </summary>
        public static readonly RoutedEvent CopyEvent = EventManager.RegisterRoutedEvent("Copy", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BlockSensingControl));

        // Declare an event
        public event RoutedEventHandler ShowSensor
        {
            // Raised when the Show checkbox becomes checked, by Show_Checked.
            add { AddHandler(ShowSensorEvent, value); }
            remove { RemoveHandler(ShowSensorEvent, value); }
        }
        /// <summary>
        /// Paired with HideSensorEvent, so a handler can follow the checkbox state without reading
        /// the checkbox itself.
        /// </summary>
        public static readonly RoutedEvent ShowSensorEvent = EventManager.RegisterRoutedEvent("ShowSensor", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BlockSensingControl));

        // Declare an event
        public event RoutedEventHandler HideSensor
        {
            // Raised when the Show checkbox is unchecked, by Show_Unchecked.
            add { AddHandler(HideSensorEvent, value); }
            remove { RemoveHandler(HideSensorEvent, value); }
        }
        public static readonly RoutedEvent HideSensorEvent = EventManager.RegisterRoutedEvent("HideSensor", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BlockSensingControl));

        // Declare an event
        public event RoutedEventHandler Help
        {
            // Raised by Help_Click with no further data; the handler decides what help to show for
            // this block.
            add { AddHandler(HelpEvent, value); }
            remove { RemoveHandler(HelpEvent, value); }
        }
        public static readonly RoutedEvent HelpEvent = EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BlockSensingControl));

        // Declare an event
        public event RoutedEventHandler Delete
        {
            // Raised by Delete_Click; removing the control and its linked blocks is left to
            // whoever handles it.
            add { AddHandler(DeleteEvent, value); }
            remove { RemoveHandler(DeleteEvent, value); }
        }
        public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(BlockSensingControl));

        // Declare an event
        public event RoutedEventHandler AddComment
        {
            // Raised by AddComment_Click only while CommentControl is null.
            add { AddHandler(AddCommentEvent, value); }
            remove { RemoveHandler(AddCommentEvent, value); }
        }
        /// <summary>
        /// Registered with the same bubbling strategy as the other menu events.
        /// </summary>
        public static readonly RoutedEvent AddCommentEvent = EventManager.RegisterRoutedEvent("AddComment",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockSensingControl));

        /// <summary>
        /// Every constructor sets this, and every switch in this class branches on its BlockType.
        /// The change handlers below set its Edited flag, and each constructor clears that flag
        /// last.
        /// </summary>
        public Block Block;

        /// <summary>
        /// Set to true by Control_MouseEnter and back to false by Control_MouseLeave, so it is true
        /// only while the pointer is over the element those handlers are attached to.
        /// </summary>
        public bool DontDrag = false;

        /// <summary>
        /// Key of the current dropdown choice. SensorList_SelectionChanged sets it to a
        /// Translation's Key, an Input's channel as text, or the item's ToString(). The
        /// FillDropdown calls in the constructors also set it. It is saved by
        /// GetProgramItemFromBlock.
        /// </summary>
        public string Selected = string.Empty;

        /// <summary>
        /// The block this one hangs under. SetSize ends by resizing it, and a bottom drop in
        /// SetDraggedDone replaces it.
        /// </summary>
        public UIElement ParentBlockControl = null;

        /// <summary>
        /// The block stacked directly below this one. It is set when a stackable block is dropped
        /// on top of this one.
        /// </summary>
        public UIElement ChildBlockControl = null;

        /// <summary>
        /// Decides whether the Show checkbox is visible, and whether SetSize reserves its rendered
        /// width plus 4 before the first part.
        /// </summary>
        public bool CheckBoxVisible = true;

        /// <summary>
        /// A value block placed in the text slot. When it is set, SetSize hides TextText and uses
        /// this block's width and height instead. GetProgramItemFromBlock saves it in place of
        /// TextValue.
        /// </summary>
        public UIElement OperatorBlockControl = null;

        /// <summary>
        /// Kept equal to TextText.Text by TextText_TextChanged. This copy, not the text box, is
        /// what gets saved.
        /// </summary>
        public string TextValue = string.Empty;

        /// <summary>
        /// The attached comment block. AddComment_Click raises its event only while this is null,
        /// so a block gets at most one comment through the menu.
        /// </summary>
        public UIElement CommentControl = null;

        #endregion

        #region Constructors

        /// <summary>
        /// Builds a fresh block from the supplied option lists. BlockType chooses which list fills
        /// SensorList and what the default choice or text is. The selected argument is used only as
        /// the motor default and as the prompt text of the Ask blocks.
        /// </summary>
        public BlockSensingControl(Block block, List<ServoMotor> motorList, List<Translation> keyList, List<Input> inputList,
            List<Translation> timeList, List<WebCall> webcallList, List<I2C> i2cList, List<Translation> cameraList,
            List<Translation> ledList, string selected, Config config)
        {
            // Must run before anything else, because it creates the named parts (SensorList,
            // TextText, the menu items) that the following lines use.
            this.InitializeComponent();
            this.FillMenuText();
            // New blocks show the checkbox. ResetTimer and the Ask types turn it off below, and
            // the other two constructors always start with it off.
            this.CheckBoxVisible = true;
            this.Block = block;

            // Each dropdown type keeps FillDropdown's return value as Selected. Text types only
            // seed TextText, and any type not listed keeps the values from XAML.
            switch (block.BlockType)
            {
                case BlockType.CameraX:
                case BlockType.CameraY:
                case BlockType.FacesDetected:
                case BlockType.FaceSize:
                case BlockType.Movement:
                    // Camera-based types all share cameraList and pass an empty default.
                    this.Selected = BlockHelper.FillDropdown(cameraList, SensorList, string.Empty);
                    break;
                case BlockType.GenericMotor:
                    // Only the motor overload also receives config. The caller's selected value is
                    // its default.
                    this.Selected = BlockHelper.FillDropdown(motorList, SensorList, selected, config);
                    break;
                case BlockType.GenericLED:
                    // The default is looked up through Translator, so it matches the translated
                    // entry text rather than a fixed key.
                    this.Selected = BlockHelper.FillDropdown(ledList, SensorList, Translator.GetText("red"));
                    break;
                case BlockType.GenericKeyPress:
                    this.Selected = BlockHelper.FillDropdown(keyList, SensorList, string.Empty);
                    break;
                case BlockType.GenericInput:
                    // GenericInput and GenericBooleanInput share inputList and the block's own
                    // BlockDefault. They differ only in the trailing flag, which is false here and
                    // true for the boolean type.
                    this.Selected = BlockHelper.FillDropdown(inputList, SensorList, this.Block.BlockDefault, false);
                    break;
                case BlockType.GenericBooleanInput:
                    this.Selected = BlockHelper.FillDropdown(inputList, SensorList, this.Block.BlockDefault, true);
                    break;
                case BlockType.GenericTime:
                    this.Selected = BlockHelper.FillDropdown(timeList, SensorList, "minute");
                    break;
                case BlockType.ResetTimer:
                    // ResetTimer has no dropdown or text slot, so only the checkbox is switched
                    // off.
                    this.CheckBoxVisible = false;
                    break;
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    // Ask blocks show the caller's selected string as their prompt instead of
                    // choosing a list entry.
                    this.TextText.Text = selected;
                    this.CheckBoxVisible = false;
                    break;
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                    // These types start with the text "5" in the slot. The user can edit it, or
                    // replace it with an operator block.
                    this.TextText.Text = "5";
                    break;
                case BlockType.Webservice:
                    // Webservice is the only type with both a default list entry and a default
                    // text.
                    this.Selected = BlockHelper.FillDropdown(webcallList, SensorList, "wikipedia");
                    this.TextText.Text = "robot";
                    break;
                case BlockType.I2CInput:
                    // I2CInput also fills both parts: a default device entry and the text "X".
                    this.Selected = BlockHelper.FillDropdown(i2cList, SensorList, "HMC5883");
                    this.TextText.Text = "X";
                    break;
            }

            // Runs after the content is set, so that the parts chosen for this type and their
            // labels are shown together.
            this.SetVisibility();
            // The dropdown and text assignments above can run the change handlers, which set
            // Edited to true. Clearing the flag last keeps a newly built block unedited.
            this.Block.Edited = false;
        }

        /// <summary>
        /// Builds a copy of another control, with the checkbox hidden. Only the Block, the dropdown
        /// items and choice, and the text are taken from source. The parent, child, operator and
        /// comment links start out null.
        /// </summary>
        public BlockSensingControl(BlockSensingControl source)
        {
            this.InitializeComponent();
            this.FillMenuText();
            this.CheckBoxVisible = false;
            // The copy refers to the same value held in source.Block and does not build a new one.
            this.Block = source.Block;

            switch (this.Block.BlockType)
            {
                case BlockType.CameraX:
                case BlockType.CameraY:
                case BlockType.GenericMotor:
                case BlockType.FacesDetected:
                case BlockType.FaceSize:
                case BlockType.Movement:
                case BlockType.GenericKeyPress:
                case BlockType.GenericInput:
                case BlockType.GenericTime:
                case BlockType.GenericBooleanInput:
                case BlockType.GenericLED:
                    // Here the items are read from the source's SensorList control rather than
                    // from option lists, with source.Selected as the choice.
                    this.Selected = BlockHelper.FillDropdown(source.SensorList, this.SensorList, source.Selected);
                    break;
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    // Only the text is copied for these types. ResetTimer matches no case, so
                    // nothing beyond the Block is taken for it.
                    this.TextText.Text = source.TextText.Text;
                    break;
                case BlockType.Webservice:
                    // Webservice and I2CInput copy both the dropdown choice and the text.
                    this.Selected = BlockHelper.FillDropdown(source.SensorList, this.SensorList, source.Selected);
                    this.TextText.Text = source.TextText.Text;
                    break;
                case BlockType.I2CInput:
                    this.Selected = BlockHelper.FillDropdown(source.SensorList, this.SensorList, source.Selected);
                    this.TextText.Text = source.TextText.Text;
                    break;
            }

            this.SetVisibility();
            this.Block.Edited = false;
        }

        /// <summary>
        /// Rebuilds a saved block on a canvas. It restores the position, the z-order, the dropdown
        /// choice from pi.ListSelected, the text slot from pi.Value1 and the comment from
        /// pi.Value3. Nested saved blocks are rebuilt through BlockHelper.GetBlockFromProgramItem.
        /// </summary>
        public BlockSensingControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
        {
            this.InitializeComponent();
            this.FillMenuText();
            this.CheckBoxVisible = false;

            // These are the values GetProgramItemFromBlock wrote from Canvas.GetLeft,
            // Canvas.GetTop and ZIndex, so a saved block reopens in the same place.
            Canvas.SetLeft(this, pi.Left);
            Canvas.SetTop(this, pi.Top);
            this.SetValue(Canvas.ZIndexProperty, pi.ZIndex);
            this.Block = pi.Block;

            switch (this.Block.BlockType)
            {
                case BlockType.CameraX:
                case BlockType.CameraY:
                case BlockType.FacesDetected:
                case BlockType.FaceSize:
                case BlockType.Movement:
                    // Unlike the first constructor, every dropdown type here uses the saved choice
                    // rather than a fixed default.
                    this.Selected = BlockHelper.FillDropdown(blockParameters.CameraList, SensorList, pi.ListSelected);
                    break;
                case BlockType.GenericMotor:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.MotorList, SensorList, pi.ListSelected, config);
                    break;
                case BlockType.GenericLED:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.LedList, SensorList, pi.ListSelected);
                    break;
                case BlockType.GenericKeyPress:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.KeyList, SensorList, pi.ListSelected);
                    break;
                case BlockType.GenericInput:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.InputList, SensorList, pi.ListSelected, false);
                    break;
                case BlockType.GenericBooleanInput:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.InputList, SensorList, pi.ListSelected, true);
                    break;
                case BlockType.GenericTime:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.TimeList, SensorList, pi.ListSelected);
                    break;
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    // Value1 holds either a nested ProgramItem (an operator block sitting in the
                    // text slot) or a plain string.
                    var pi2 = pi.Value1 as ProgramItem;
                    if (pi2 != null)
                    {
                        // The rebuilt operator becomes a separate child of the canvas, not part of
                        // this control. SetParentBlock then links it back to this block, and
                        // SetSize later uses it through OperatorBlockControl.
                        this.OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, pi2, canvas, blockParameters);
                        canvas.Children.Add(this.OperatorBlockControl);
                        BlockHelper.SetParentBlock(this.OperatorBlockControl, this);
                    }
                    else
                    {
                        var s = pi.Value1 as string;
                        // A null or empty saved string leaves the text set in XAML unchanged.
                        if (!string.IsNullOrEmpty(s)) this.TextText.Text = s;
                    }
                    break;
                case BlockType.Webservice:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.WebcallList, SensorList, pi.ListSelected);
                    // Same string-or-ProgramItem handling as above, done after restoring the
                    // dropdown choice.
                    var pi3 = pi.Value1 as ProgramItem;
                    if (pi3 != null)
                    {
                        this.OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, pi3, canvas, blockParameters);
                        canvas.Children.Add(this.OperatorBlockControl);
                        BlockHelper.SetParentBlock(this.OperatorBlockControl, this);
                    }
                    else
                    {
                        var s = pi.Value1 as string;
                        if (!string.IsNullOrEmpty(s)) this.TextText.Text = s;
                    }
                    break;
                case BlockType.I2CInput:
                    this.Selected = BlockHelper.FillDropdown(blockParameters.I2cList, SensorList, pi.ListSelected);
                    // Same handling again for I2CInput, after its device choice is restored.
                    var pi4 = pi.Value1 as ProgramItem;
                    if (pi4 != null)
                    {
                        this.OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, pi4, canvas, blockParameters);
                        canvas.Children.Add(this.OperatorBlockControl);
                        BlockHelper.SetParentBlock(this.OperatorBlockControl, this);
                    }
                    else
                    {
                        var s = pi.Value1 as string;
                        if (!string.IsNullOrEmpty(s)) this.TextText.Text = s;
                    }
                    break;
            }

            // Any block type can carry a comment. It is rebuilt as its own canvas child and linked
            // back to this block.
            var comment = pi.Value3 as ProgramItem;
            if (comment != null)
            {
                this.CommentControl = BlockHelper.GetBlockFromProgramItem(config, comment, canvas, blockParameters);
                canvas.Children.Add(this.CommentControl);
                BlockHelper.SetParentBlock(this.CommentControl, this);
            }

            // Clearing Edited last undoes the change handlers triggered by the restored text and
            // selection.
            this.SetVisibility();
            this.Block.Edited = false;
        }
        #endregion

        #region GetWidth
        /// <summary>
        /// Adds the fixed widths of the two end caps to Mid's rendered width, so the result
        /// reflects the last layout pass. For example, caps 10 wide and a Mid rendered at 80 give
        /// 100. SetDraggedDone passes this to AttachCommentBlock.
        /// </summary>
        public double GetWidth()
        {
            switch (this.Block.BlockType)
            {
                // GenericKeyPress and GenericBooleanInput use the LeftTest/RightTest caps, which
                // SetVisibility shows for these types.
                case BlockType.GenericKeyPress:
                case BlockType.GenericBooleanInput:
                    return this.LeftTest.Width + this.Mid.RenderSize.Width + this.RightTest.Width;
                case BlockType.ResetTimer:
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    // The square-shaped types measure MidSquare between the square caps.
                    return this.LeftSquare.Width + this.MidSquare.RenderSize.Width + this.RightSquare.Width;
                default:
                    return this.Left.Width + this.Mid.RenderSize.Width + this.Right.Width;
            }
        }
        #endregion

        #region BlockCode
        /// <summary>
        /// Given a dragged block, its drop point and the height of the blocks under it, this
        /// returns where the drop would land, or null if it would not land here. Only the listed
        /// types accept drops. Stackable blocks may attach above or below, and value blocks may go
        /// into the text slot.
        /// </summary>
        public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
        {
            switch (this.Block.BlockType)
            {
                case BlockType.ResetTimer:
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                case BlockType.Webservice:
                case BlockType.I2CInput:
                    // Any result other than None means the dragged block is a stackable one. Such
                    // blocks never go into the text slot: this branch either returns a result or
                    // returns null.
                    var dropOnType = BlockHelper.IsDroppableOn(dragBlock, true);
                    if (dropOnType != BlockHelper.DropOnType.None)
                    {
                        // With DropOnType.Both, a drag point over this control counts as a top
                        // drop: the result has IsTopDropped true and zero extra height.
                        if (dropOnType == BlockHelper.DropOnType.Both && BlockHelper.IfOnDrop(xSource, ySource,
                            Canvas.GetLeft(this), Canvas.GetTop(this), this))
                            return new OverInfo(this, null, true, 0.0, xSource, ySource);

                        // Tests the bottom edge of the whole dragged stack. For example, with
                        // ySource 100, a dragged height of 24 and 48 for its children, y = 172 is
                        // tested against this control.
                        if (BlockHelper.IfOnDrop(xSource, ySource + dragBlockControl.RenderSize.Height + heightOfChildren,
                            Canvas.GetLeft(this), Canvas.GetTop(this), this))
                            if (BlockHelper.GetUltimateParent(dragBlockControl) != BlockHelper.GetUltimateParent(this))
                                return new OverInfo(this, null, false, heightOfChildren, xSource, ySource);
                        return null;
                    }

                    // For value blocks, only the listed operators, any Sensing block and the
                    // variable or list Data blocks can land in the slot. The hit test uses
                    // TextText's rectangle, offset by its margin inside this control.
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
                                        Canvas.GetLeft(this) + this.TextText.Margin.Left, Canvas.GetTop(this) + this.TextText.Margin.Top,
                                        this.TextText))
                                        return new OverInfo(this.TextText, this.DropBorder, true, 0.0, xSource, ySource);
                                    break;
                            }
                            break;
                        case BlockSetType.Sensing:
                            if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this) + this.TextText.Margin.Left,
                                Canvas.GetTop(this) + this.TextText.Margin.Top, this.TextText))
                                return new OverInfo(this.TextText, this.DropBorder, true, 0.0, xSource, ySource);
                            break;
                        case BlockSetType.Data:
                            switch (dragBlock.BlockType)
                            {
                                case BlockType.GenericVariable:
                                case BlockType.GenericList:
                                case BlockType.GenericItemOfList:
                                case BlockType.GenericLengthOfList:
                                    if (BlockHelper.IfOnDrop(xSource, ySource,
                                        Canvas.GetLeft(this) + this.TextText.Margin.Left, Canvas.GetTop(this) + this.TextText.Margin.Top,
                                        this.TextText))
                                        return new OverInfo(this.TextText, this.DropBorder, true, 0.0, xSource, ySource);
                                    break;
                            }
                            break;
                    }
                    break;
            }
            return null;
        }

        /// <summary>
        /// Makes the link that IfOnDrop reported. Stackable blocks change the parent and child
        /// links. Data, Sensing and Operators blocks become the operator in the slot. Comment
        /// blocks are attached as the comment. Any other set throws.
        /// </summary>
        public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
        {
            switch (this.Block.BlockType)
            {
                case BlockType.ResetTimer:
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                case BlockType.Webservice:
                case BlockType.I2CInput:

                    Block dropped = BlockHelper.GetBlock(droppedBlockControl);
                    // Uses false here, where IfOnDrop passed true for the same kind of test.
                    BlockHelper.DropOnType dropOnType = BlockHelper.IsDroppableOn(dropped, false);
                    if (dropOnType != BlockHelper.DropOnType.None)
                    {
                        UIElement puie;
                        // Top drop: the dropped block becomes this block's child.
                        if (droppedOn.IsTopDropped)
                        {
                            if (this.ChildBlockControl != null)
                            {
                                // Any child already below this block is moved under the control
                                // returned for the dropped stack, so it stays in the chain instead
                                // of being dropped.
                                puie = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this.ChildBlockControl);
                                BlockHelper.SetParentBlock(this.ChildBlockControl, puie);
                            }

                            this.ChildBlockControl = droppedBlockControl;
                            BlockHelper.SetParentBlock(droppedBlockControl, this);
                            // Sizes are updated before positions, so the repositioning uses the
                            // new heights.
                            BlockHelper.ResizeBlocks(this);
                            BlockHelper.RepositionBlocks(this);
                        }
                        else
                        {
                            // Bottom drop: this block becomes the child of the control returned
                            // for the dropped stack. The old parent's child link is cleared first,
                            // so no two parents point to this block.
                            puie = BlockHelper.SetFirstNullChildBlock(droppedBlockControl, this);
                            if (this.ParentBlockControl != null) BlockHelper.SetChildBlock(this.ParentBlockControl, null);
                            this.ParentBlockControl = puie;
                            // The dropped stack is now on top, so resizing starts from it, while
                            // repositioning starts from this block.
                            BlockHelper.ResizeBlocks(droppedBlockControl);
                            BlockHelper.RepositionBlocks(this);
                        }
                    }
                    else
                    {
                        switch (dropped.BlockSetType)
                        {
                            case BlockSetType.Data:
                            case BlockSetType.Sensing:
                            case BlockSetType.Operators:
                                // The dropped value block fills the text slot. On the next
                                // SetSize, TextText is hidden and the block's width and height are
                                // used.
                                this.OperatorBlockControl = droppedBlockControl;
                                BlockHelper.SetParentBlock(droppedBlockControl, this);
                                BlockHelper.ResizeBlocks(this);
                                BlockHelper.RepositionBlocks(this);
                                break;

                            case BlockSetType.Comment:
                                // The current width from GetWidth is passed along with the comment
                                // block.
                                BlockHelper.AttachCommentBlock(this, GetWidth(), droppedBlockControl);
                                break;

                            default:
                                // Only Data, Sensing, Operators and Comment blocks may land in the
                                // slot; any other set is treated as an error.
                                throw new ApplicationException("Unknown object dropped on " + this.Block.BlockType);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates the save record: position, z-order, the Block, Selected, the text-or-operator
        /// value and the comment. The canvas constructor reads back ListSelected, Value1 (a string
        /// or a ProgramItem) and Value3 (the comment).
        /// </summary>
        public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
        {
            return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this),
                   (int)this.GetValue(Canvas.ZIndexProperty),
                   this.Block, this.Selected, string.Empty, BlockHelper.GetProgramItemOrString(this.TextValue, this.OperatorBlockControl, messageList),
                   null, BlockHelper.GetProgramItemFromComment(this.CommentControl, messageList));
        }

        /// <summary>
        /// Calls SetBlur with false on the same TextText/DropBorder pair that IfOnDrop reports as a
        /// drop target.
        /// </summary>
        public void ClearAllBlur()
        {
            BlockHelper.SetBlur(this.TextText, this.DropBorder, false);
        }
        #endregion

        #region Size
        /// <summary>
        /// Lays parts out left to right. xPos is the next left margin and width is the running
        /// width of the middle section, both built from rendered sizes. Height is then set from any
        /// operator block, and the parent is resized. It reads RenderSize, so results depend on a
        /// completed layout pass, and Control_SizeChanged runs it again after each resize.
        /// </summary>
        public void SetSize()
        {
            UIElement u = this.Show;

            double xPos = 0.0;
            double textXPos = 0.0;

            if (this.CheckBoxVisible)
            {
                // The checkbox's rendered width plus a gap of 4 is reserved only while it is
                // shown. Otherwise the first part starts at 0.
                xPos = u.RenderSize.Width + 4;
            }

            double width = 0.0;

            switch (this.Block.BlockType)
            {
                case BlockType.GenericKeyPress:
                case BlockType.GenericBooleanInput:
                    // Example: with the checkbox hidden, LeftTest starts at 0. If LeftTest is 10
                    // wide and the labels and list render at 30, 60 and 50, Mid is 140 wide at x =
                    // 10, and RightTest sits at 10 + 140 − 1 = 149.
                    this.LeftTest.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.LeftTest.Width;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    this.SensorList.Margin = new Thickness(xPos + width, 1.0, 0, 0);
                    u = this.SensorList;
                    width += u.RenderSize.Width;
                    this.RightLabel.Margin = new Thickness(xPos + width, -4.0, 0, 0);
                    u = this.RightLabel;
                    width += u.RenderSize.Width;
                    this.Mid.Width = width;
                    this.Mid.Margin = new Thickness(xPos, 0.0, 0, 0);
                    // Subtracting 1 makes the right cap overlap Mid by one unit.
                    xPos += this.Mid.Width - 1.0;
                    this.RightTest.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                case BlockType.CameraX:
                case BlockType.CameraY:
                case BlockType.GenericMotor:
                case BlockType.GenericInput:

                case BlockType.GenericTime:
                case BlockType.GenericLED:
                    this.Left.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Left.Width;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    this.SensorList.Margin = new Thickness(xPos + width, 1.0, 0, 0);
                    u = this.SensorList;
                    // The dropdown types without a right label add 5 units of padding after the
                    // list.
                    width += u.RenderSize.Width + 5.0;
                    this.Mid.Width = width;
                    this.Mid.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Mid.Width - 1.0;
                    this.Right.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                case BlockType.FacesDetected:
                case BlockType.FaceSize:
                case BlockType.Movement:
                    this.Left.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Left.Width;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    this.SensorList.Margin = new Thickness(xPos + width, 1.0, 0, 0);
                    // Mid is placed before its width is known; its width is set once the right
                    // label has been measured.
                    this.Mid.Margin = new Thickness(xPos, 0.0, 0, 0);
                    u = this.SensorList;
                    width += u.RenderSize.Width;
                    this.RightLabel.Margin = new Thickness(xPos + width, -4.0, 0, 0);
                    // Here xPos moves by the measured widths, not by Mid.Width − 1, so Right
                    // starts exactly at the end of the right label.
                    xPos += width;
                    u = this.RightLabel;
                    xPos += u.RenderSize.Width;
                    width += u.RenderSize.Width;
                    this.Mid.Width = width;
                    this.Right.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                case BlockType.Webservice:
                case BlockType.I2CInput:
                    this.Left.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Left.Width;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    textXPos = xPos + width;
                    this.SensorList.Margin = new Thickness(textXPos, 1.0, 0, 0);
                    u = this.SensorList;
                    // The text slot starts 10 units after the dropdown, and the same 10 counts
                    // toward Mid's width.
                    textXPos += u.RenderSize.Width + 10;
                    width += u.RenderSize.Width + 10;
                    this.TextText.Margin = new Thickness(textXPos, -2.0, 0, 0);
                    // An operator in the slot hides the text box and adds the operator's width
                    // instead. The text box keeps its margin, so it reappears in place if the
                    // operator is removed.
                    if (this.OperatorBlockControl != null)
                    {
                        this.TextText.Visibility = Visibility.Hidden;
                        double operatorBlockWidth = BlockHelper.GetWidth(this.OperatorBlockControl);
                        width += operatorBlockWidth;
                    }
                    else
                    {
                        this.TextText.Visibility = Visibility.Visible;
                        u = this.TextText;
                        width += u.RenderSize.Width;
                    }
                    this.Mid.Margin = new Thickness(xPos, 0.0, 0, 0);
                    this.Mid.Width = width + 5.0;
                    xPos += this.Mid.Width - 1.0;
                    this.Right.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    this.LeftSquare.Margin = new Thickness(xPos, 0.0, 0, 0);
                    // A fixed step of 4 places the label inside the square left cap.
                    xPos += 4.0;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    this.TextText.Margin = new Thickness(xPos + width, -4.0, 0, 0);
                    if (this.OperatorBlockControl != null)
                    {
                        this.TextText.Visibility = Visibility.Hidden;
                        double operatorBlockWidth = BlockHelper.GetWidth(this.OperatorBlockControl);
                        width += operatorBlockWidth;
                    }
                    else
                    {
                        this.TextText.Visibility = Visibility.Visible;
                        u = this.TextText;
                        width += u.RenderSize.Width;
                    }
                    this.RightLabel.Margin = new Thickness(xPos + width, -4.0, 0, 0);
                    u = this.RightLabel;
                    width += u.RenderSize.Width;
                    // MidSquare begins after LeftSquare and Tag, so their widths, less the 4-unit
                    // step, are removed from the content width. For example, content 120 with
                    // LeftSquare 20 and Tag 10 gives 120 − 20 + 4 − 10 = 94.
                    width = width - this.LeftSquare.Width + 4 - this.Tag.Width;
                    // A zero or negative result leaves the three middle widths as they were, so a
                    // short label cannot shrink them to nothing.
                    if (width > 0.0)
                    {
                        this.MidSquare.Width = width;
                        this.MidTop.Width = width;
                        this.MidBottom.Width = width;
                    }
                    // Moves xPos from the label position to where MidSquare begins, matching the
                    // amount taken off the width above.
                    xPos += this.LeftSquare.Width - 4 + this.Tag.Width;
                    this.MidSquare.Margin = new Thickness(xPos, 2.0, 0, 5.0);
                    xPos += this.MidSquare.Width - 1.0;
                    this.RightSquare.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                    this.Left.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Left.Width;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    textXPos = xPos + width;
                    // Without a dropdown, the text slot follows the left label directly.
                    this.TextText.Margin = new Thickness(textXPos, -2.0, 0, 0);
                    if (this.OperatorBlockControl != null)
                    {
                        this.TextText.Visibility = Visibility.Hidden;
                        double operatorBlockWidth = BlockHelper.GetWidth(this.OperatorBlockControl);
                        width += operatorBlockWidth;
                    }
                    else
                    {
                        this.TextText.Visibility = Visibility.Visible;
                        u = this.TextText;
                        width += u.RenderSize.Width;
                    }
                    this.Mid.Margin = new Thickness(xPos, 0, 0, 0);
                    this.Mid.Width = width + 5.0;
                    xPos += this.Mid.Width - 1.0;
                    this.Right.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                // Only a label sits between the square caps, using the same width correction as
                // the Ask blocks.
                case BlockType.ResetTimer:
                    this.LeftSquare.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += 4;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    width = width - this.LeftSquare.Width + 4 - this.Tag.Width;
                    if (width > 0.0)
                    {
                        this.MidSquare.Width = width;
                        this.MidTop.Width = width;
                        this.MidBottom.Width = width;
                    }
                    xPos += this.LeftSquare.Width - 4 + this.Tag.Width;
                    this.MidSquare.Margin = new Thickness(xPos, 2.0, 0, 5.0);
                    xPos += this.MidSquare.Width - 1.0;
                    this.RightSquare.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
                // Any type not listed gets a left cap, a label and 5 units of padding before the
                // right cap.
                default:
                    this.Left.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Left.Width;
                    this.LeftLabel.Margin = new Thickness(xPos, -4.0, 0, 0);
                    u = this.LeftLabel;
                    width += u.RenderSize.Width;
                    this.Mid.Width = width + 5.0;
                    this.Mid.Margin = new Thickness(xPos, 0.0, 0, 0);
                    xPos += this.Mid.Width - 1.0;
                    this.Right.Margin = new Thickness(xPos, 0.0, 0, 0);
                    break;
            }

            double h = 0.0;
            // Passed as 0 to start RepositionOperatorBlocks from the top level.
            int stackProtect = 0;
            switch (this.Block.BlockType)
            {
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    // Ask blocks are at least 24 high, or the operator's height plus 4 if that is
                    // larger. For example, an operator 30 high gives 34.
                    h = 24.0;
                    if (this.OperatorBlockControl != null) h = Math.Max(BlockHelper.GetHeight(this.OperatorBlockControl) + 4, h);
                    this.LeftSquare.Height = h;
                    // Tag and MidSquare get the full height less their own vertical margins, so
                    // they stay inside the caps.
                    this.Tag.Height = h - this.Tag.Margin.Top - this.Tag.Margin.Bottom;
                    this.MidSquare.Height = h - this.MidSquare.Margin.Top - this.MidSquare.Margin.Bottom;
                    this.RightSquare.Height = h;
                    BlockHelper.RepositionOperatorBlocks(this, stackProtect);
                    this.Height = this.RightSquare.Height;
                    break;
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                case BlockType.Webservice:
                case BlockType.I2CInput:
                    // Rounded blocks with a slot are at least 22 high, or the operator's height
                    // plus 2.
                    h = 22.0;
                    if (this.OperatorBlockControl != null) h = Math.Max(BlockHelper.GetHeight(this.OperatorBlockControl) + 2, h);
                    this.Left.Height = h;
                    this.Mid.Height = h - this.Mid.Margin.Top - this.Mid.Margin.Bottom;
                    this.Right.Height = h;
                    // Runs after the heights are set, so the operator is positioned within the new
                    // height.
                    BlockHelper.RepositionOperatorBlocks(this, stackProtect);
                    this.Height = this.Right.Height;
                    break;
            }

            // Resizing the parent makes an enclosing block grow or shrink along with a nested
            // block.
            if (this.ParentBlockControl != null) BlockHelper.SetSize(this.ParentBlockControl);
        }
        #endregion

        #region Lists
        /// <summary>
        /// Rendered sizes change after text, selection or content changes, so the layout is
        /// recomputed on each size change.
        /// </summary>
        private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            SetSize();
        }

        /// <summary>
        /// Refreshes the menu captions and the dropdown, for example after a language change.
        /// </summary>
        public void SetLists()
        {
            this.FillMenuText();
            // SetList may change the selection, and SensorList_SelectionChanged then sets Edited
            // to true. Saving the flag and restoring it afterwards keeps a refresh from marking
            // the block edited.
            bool edited = this.Block.Edited;
            BlockHelper.SetList(this.SensorList);
            this.Block.Edited = edited;
        }
        #endregion

        #region Display
        /// <summary>
        /// Hides every part in Sensingcontainer, then shows only the parts this BlockType uses and
        /// sets its labels and Height. Calling it again after a type change therefore leaves no
        /// stray parts visible.
        /// </summary>
        public void SetVisibility()
        {
            foreach (UIElement uie in this.Sensingcontainer.Children) uie.Visibility = Visibility.Hidden;
            this.Show.Visibility = this.CheckBoxVisible ? Visibility.Visible : Visibility.Hidden;
            // Set for all types first; the camera types below override it with the translated word
            // "camera".
            this.LeftLabel.Content = BlockHelper.GetLeftLabelForBlock(this.Block);
            switch (this.Block.BlockType)
            {
                case BlockType.CameraX:
                case BlockType.CameraY:
                case BlockType.GenericMotor:
                case BlockType.GenericInput:
                case BlockType.GenericTime:
                case BlockType.GenericLED:
                    this.Left.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.Mid.Visibility = Visibility.Visible;
                    this.SensorList.Visibility = Visibility.Visible;
                    this.Right.Visibility = Visibility.Visible;
                    // Height follows the rounded cap's designed height. SetSize later overrides it
                    // only for the types that have a slot.
                    this.Height = this.Left.Height;
                    break;
                case BlockType.FacesDetected:
                case BlockType.FaceSize:
                case BlockType.Movement:
                    this.Left.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.LeftLabel.Content = Translator.GetText("camera");
                    this.Mid.Visibility = Visibility.Visible;
                    this.SensorList.Visibility = Visibility.Visible;
                    switch (this.Block.BlockType)
                    {
                        case BlockType.FacesDetected:
                            this.RightLabel.Content = Translator.GetText("detected");
                            break;
                        case BlockType.FaceSize:
                            this.RightLabel.Content = Translator.GetText("size");
                            break;
                        case BlockType.Movement:
                            this.RightLabel.Content = Translator.GetText("change");
                            break;
                    }
                    this.RightLabel.Visibility = Visibility.Visible;
                    this.Right.Visibility = Visibility.Visible;
                    this.Height = this.Left.Height;
                    break;
                case BlockType.GenericKeyPress:
                case BlockType.GenericBooleanInput:
                    this.LeftTest.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.Mid.Visibility = Visibility.Visible;
                    this.SensorList.Visibility = Visibility.Visible;
                    this.RightTest.Visibility = Visibility.Visible;
                    // GenericBooleanInput shows an empty right label, while key press shows
                    // "pressed?".
                    this.RightLabel.Content = this.Block.BlockType == BlockType.GenericKeyPress ? Translator.GetText("pressed?") : string.Empty;
                    this.RightLabel.Visibility = Visibility.Visible;
                    this.Height = this.Left.Height;
                    break;
                case BlockType.Webservice:
                case BlockType.I2CInput:
                    this.Left.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.SensorList.Visibility = Visibility.Visible;
                    this.Mid.Visibility = Visibility.Visible;
                    this.Right.Visibility = Visibility.Visible;
                    this.TextText.Visibility = Visibility.Visible;
                    this.Height = this.Left.Height;
                    break;
                case BlockType.ResetTimer:
                    this.LeftSquare.Visibility = Visibility.Visible;
                    this.Tag.Visibility = Visibility.Visible;
                    this.TagTop.Visibility = Visibility.Visible;
                    this.TagBottom.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.MidSquare.Visibility = Visibility.Visible;
                    this.MidTop.Visibility = Visibility.Visible;
                    this.MidBottom.Visibility = Visibility.Visible;
                    this.RightSquare.Visibility = Visibility.Visible;
                    // The square types take their height from LeftSquare instead.
                    this.Height = this.LeftSquare.Height;
                    break;
                case BlockType.AskAndWait:
                case BlockType.AskAndListen:
                    this.LeftSquare.Visibility = Visibility.Visible;
                    this.Tag.Visibility = Visibility.Visible;
                    this.TagTop.Visibility = Visibility.Visible;
                    this.TagBottom.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.MidSquare.Visibility = Visibility.Visible;
                    this.MidTop.Visibility = Visibility.Visible;
                    this.MidBottom.Visibility = Visibility.Visible;
                    this.TextText.Visibility = Visibility.Visible;
                    // The trailing label depends on the Ask type: "and wait" for AskAndWait, "and
                    // listen" otherwise.
                    this.RightLabel.Content = Translator.GetText(this.Block.BlockType == BlockType.AskAndWait ? "and wait" : "and listen");
                    this.RightLabel.Visibility = Visibility.Visible;
                    this.RightSquare.Visibility = Visibility.Visible;
                    this.Height = this.LeftSquare.Height;
                    break;
                case BlockType.SaturationX:
                case BlockType.SaturationY:
                case BlockType.ColourName:
                    this.Left.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.Mid.Visibility = Visibility.Visible;
                    this.Right.Visibility = Visibility.Visible;
                    this.TextText.Visibility = Visibility.Visible;
                    this.Height = this.Left.Height;
                    break;
                default:
                    this.Left.Visibility = Visibility.Visible;
                    this.LeftLabel.Visibility = Visibility.Visible;
                    this.Mid.Visibility = Visibility.Visible;
                    this.Right.Visibility = Visibility.Visible;
                    this.Height = this.Left.Height;
                    break;
            }
        }
        #endregion

        #region More Events
        /// <summary>
        /// A null selection, as can happen while the list is refilled, changes neither Selected nor
        /// Edited. Otherwise the key depends on the item type. For example, an Input on channel 3
        /// gives "3".
        /// </summary>
        private void SensorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SensorList.SelectedItem != null)
            {
                var t = this.SensorList.SelectedItem as Translation;
                if (t != null) this.Selected = t.Key;
                else
                {
                    var i = this.SensorList.SelectedItem as Input;
                    if (i != null) this.Selected = i.Channel.ToString();
                    else this.Selected = this.SensorList.SelectedItem.ToString();
                }

                this.Block.Edited = true;
            }
        }

        /// <summary>
        /// DontDrag is true only while the pointer is over the element this handler is attached to.
        /// </summary>
        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            this.DontDrag = true;
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            this.DontDrag = false;
        }


        /// <summary>
        /// Each menu handler raises its routed event from this control; the bubbling handlers do
        /// the actual work.
        /// </summary>
        private void Copy_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(BlockSensingControl.CopyEvent);
            RaiseEvent(newEventArgs);
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(BlockSensingControl.DuplicateEvent);
            RaiseEvent(newEventArgs);
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(BlockSensingControl.HelpEvent);
            RaiseEvent(newEventArgs);
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(BlockSensingControl.DeleteEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Does nothing while a comment is attached, so one block never gets two comments from the
        /// menu.
        /// </summary>
        private void AddComment_Click(object sender, RoutedEventArgs e)
        {
            if (this.CommentControl == null)
            {
                var newEventArgs = new RoutedEventArgs(BlockSensingControl.AddCommentEvent);
                RaiseEvent(newEventArgs);
            }
        }

        /// <summary>
        /// Checking and unchecking raise separate events, ShowSensor and HideSensor.
        /// </summary>
        private void Show_Checked(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(BlockSensingControl.ShowSensorEvent);
            RaiseEvent(newEventArgs);
        }

        private void Show_Unchecked(object sender, RoutedEventArgs e)
        {
            var newEventArgs = new RoutedEventArgs(BlockSensingControl.HideSensorEvent);
            RaiseEvent(newEventArgs);
        }

        /// <summary>
        /// Runs for both typed and code-set text, which is why the constructors clear Edited
        /// afterwards.
        /// </summary>
        private void TextText_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.Block.Edited = true;
            TextBox t = sender as TextBox;
            if (t != null) this.TextValue = t.Text;
        }

        /// <summary>
        /// Return moves keyboard focus to the first Image among the parent canvas's children,
        /// taking it out of the text box. Nothing happens if the direct visual parent is not a
        /// Canvas or the canvas holds no Image.
        /// </summary>
        private void Text_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                DependencyObject parent = VisualTreeHelper.GetParent(this);
                if (parent != null)
                {
                    Canvas p = parent as Canvas;
                    if (p != null)
                    {
                        foreach (UIElement uie in p.Children)
                        {
                            Image img = uie as Image;
                            if (img != null)
                            {
                                Keyboard.Focus(img);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The leading underscore marks the first letter of each translated caption as the menu
        /// access key. Every constructor and SetLists call this, so captions follow the current
        /// language.
        /// </summary>
        void FillMenuText()
        {
            this.MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
            this.MenuCopy.Header = "_" + Translator.GetText("copy");
            this.MenuHelp.Header = "_" + Translator.GetText("help");
            this.MenuAddComment.Header = "_" + Translator.GetText("add comment");
            this.MenuDelete.Header = "_" + Translator.GetText("delete");
        }
        #endregion
    }
}
