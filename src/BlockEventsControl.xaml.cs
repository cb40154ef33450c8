/*
 * Shows and edits one Events-set block (green flag, key press, remote control, message receive,
 * word heard, broadcast, broadcast and wait, or the new-message button) as a WPF control placed on
 * a canvas. Each of the three constructors fills the dropdown for the block type, then runs
 * SetVisibility and SetSize, then clears Block.Edited. Drag and drop is two-step: IfOnDrop tests
 * whether a dragged block is over this control or its word slot, and SetDraggedDone then links the
 * dropped control through the ChildBlockControl, OperatorBlockControl or CommentControl fields.
 * GetProgramItemFromBlock turns the current state back into a ProgramItem. Context-menu clicks
 * raise bubbling routed events for an ancestor to handle.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZalreVo {
  /// <summary>
  /// A control holding an Events block from the Scratch editor.
  /// </summary>
  public partial class BlockEventsControl: UserControl {
    /// <summary>
    /// The model block behind this control; its BlockType picks which parts are shown and how they
    /// are laid out, and its Edited flag records user changes.
    /// </summary>
    public Block Block;

    #region Routed events

    /// <summary>
    /// Each event is registered with the Bubble strategy, so when the click handlers below raise
    /// it, it travels from this control up through its visual ancestors until a handler marks it
    /// handled.
    /// </summary>
    public static readonly RoutedEvent DuplicateEvent = 
      EventManager.RegisterRoutedEvent("Duplicate", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));
    public static readonly RoutedEvent CopyEvent = 
      EventManager.RegisterRoutedEvent("Copy", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));
    public static readonly RoutedEvent SaveBlockEvent = 
      EventManager.RegisterRoutedEvent("SaveBlock", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));
    public static readonly RoutedEvent AddMessageEvent = 
      EventManager.RegisterRoutedEvent("AddMessage", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));
    public static readonly RoutedEvent HelpEvent = 
      EventManager.RegisterRoutedEvent("Help", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));
    public static readonly RoutedEvent DeleteEvent = 
      EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));
    public static readonly RoutedEvent AddCommentEvent = 
      EventManager.RegisterRoutedEvent("AddComment", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(BlockEventsControl));

    /// <summary>
    /// CLR wrappers that forward to AddHandler and RemoveHandler, so a container can subscribe with
    /// += in code or by name in XAML.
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

    public event RoutedEventHandler SaveBlock
    {
      add { AddHandler(SaveBlockEvent, value); }
      remove { RemoveHandler(SaveBlockEvent, value); }
    }

    public event RoutedEventHandler AddMessage
    {
      add { AddHandler(AddMessageEvent, value); }
      remove { RemoveHandler(AddMessageEvent, value); }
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

    #endregion Routed events

    #region Public fields

    /// <summary>
    /// In this control it is set to true by Control_MouseEnter and back to false by
    /// Control_MouseLeave.
    /// </summary>
    public bool DontDrag = false;
    /// <summary>
    /// Key of the item chosen in KeyList: a key name, remote-control name or message name. It is
    /// set from the value FillDropdown returns, by KeyList_SelectionChanged and by
    /// MakeButton_Click, and it is saved into the ProgramItem.
    /// </summary>
    public string SelectedKey = string.Empty;
    public UIElement ParentBlockControl = null;
    /// <summary>
    /// The block stacked under this one; SetDraggedDone replaces it and pushes any previous child
    /// further down the new chain.
    /// </summary>
    public UIElement ChildBlockControl = null;
    /// <summary>
    /// Reporter block placed in the word slot. While it is set, WordText is hidden and the slot
    /// takes the reporter's width and height.
    /// </summary>
    public UIElement OperatorBlockControl = null;
    /// <summary>
    /// Mirror of WordText.Text kept by WordText_TextChanged; GetProgramItemFromBlock saves this
    /// value, not the text box directly.
    /// </summary>
    public string WordValue = string.Empty;
    private Config Config = null;
    /// <summary>
    /// The message list given at construction; UserControl_MouseEnter refills the dropdown from it.
    /// </summary>
    private List<Message> MessageList = null;
    /// <summary>
    /// Attached comment block; while it is non-null, AddComment_Click raises nothing.
    /// </summary>
    public UIElement CommentControl = null;

    #endregion Public fields

    /// <summary>
    /// "when green flag clicked" etc.
    /// </summary>
    #region Public methods
    public BlockEventsControl(Config config, Block block,
      List<Translation> keyList, List<Message> messageList,
      List<Translation> remoteControlNameList,
      string selectedKey, string defaultText)
    {
      // InitializeComponent has to run first, because FillMenuText and the switch below use the
      // named elements it creates.
      InitializeComponent();
      FillMenuText();
      Block = block;
      Config = config;
      MessageList = messageList;
      // Cleared here, so only a WhenWordHeard block starts with defaultText.
      WordText.Text = string.Empty;
      // Block types not listed here, such as WhenFlagClicked, leave SelectedKey empty and ignore
      // the selectedKey argument.
      switch (block.BlockType)
      {
        case BlockType.RemoteControl:
          SelectedKey = BlockHelper.FillDropdown(remoteControlNameList, KeyList, 
                        selectedKey);
          break;
        case BlockType.WhenGenericKeyPressed:
          SelectedKey = BlockHelper.FillDropdown(keyList, KeyList, selectedKey);
          break;
        case BlockType.WhenIReceive:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          SelectedKey = BlockHelper.FillDropdown(messageList, KeyList, 
                        selectedKey);
          break;
        case BlockType.WhenWordHeard:
          WordText.Text = defaultText;
          break;
      }
      // SetVisibility and then SetSize throw ApplicationException for any block type outside the
      // Events types they handle, so an unsupported type fails here.
      SetVisibility();
      SetSize();
      // KeyList_SelectionChanged and WordText_TextChanged set Edited to true. Clearing it last
      // keeps a freshly built block from counting as edited if they fired during setup.
      Block.Edited = false;
    } // BlockEventsControl

    /// <summary>
    /// The key and remote-control cases take their entries from the source's own KeyList dropdown,
    /// while the message cases use the shared MessageList; in each case the source's selection is
    /// reapplied.
    /// </summary>
    public BlockEventsControl(BlockEventsControl source)
    {
      InitializeComponent();
      FillMenuText();
      Block = source.Block;
      Config = source.Config;
      MessageList = source.MessageList;
      switch (source.Block.BlockType)
      {
        case BlockType.WhenGenericKeyPressed:
        case BlockType.RemoteControl:
          SelectedKey = BlockHelper.FillDropdown(source.KeyList, KeyList,
                        source.SelectedKey);
          break;
        case BlockType.WhenIReceive:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          SelectedKey = BlockHelper.FillDropdown(source.MessageList, KeyList, 
                        source.SelectedKey);
          break;
      }
      // Copied for every type; for block types without a word slot the text stays hidden.
      WordText.Text = source.WordText.Text;
      SetVisibility();
      SetSize();
      Block.Edited = false;
    } // BlockEventsControl - duplicate one

    /// <summary>
    /// Rebuilds a saved block. Value1 holds either a nested reporter item or plain text, and Value3
    /// holds an optional comment item.
    /// </summary>
    public BlockEventsControl(Config config, ProgramItem pi, Canvas canvas, 
      BlockParameters blockParameters)
    {
      InitializeComponent();
      FillMenuText();
      Config = config;
      MessageList = blockParameters.MessageList;
      // Canvas position and z-order come back from the saved item, so the block reappears where it
      // was saved.
      Canvas.SetLeft(this, pi.Left);
      Canvas.SetTop(this, pi.Top);
      SetValue(Panel.ZIndexProperty, pi.ZIndex);
      Block = pi.Block;
      switch (pi.Block.BlockType)
      {
        case BlockType.RemoteControl:
          SelectedKey = BlockHelper.FillDropdown(blockParameters.RemoteControlNameList, KeyList, 
                        pi.ListSelected);
          break;
        case BlockType.WhenGenericKeyPressed:
          SelectedKey = BlockHelper.FillDropdown(blockParameters.KeyList, KeyList,
                        pi.ListSelected);
          break;
        case BlockType.WhenIReceive:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          // A saved message name missing from the current list is added first, using pi.Extra as
          // the second Message argument, so the dropdown can still select it.
          if (MessageHelper.GetMessage(blockParameters.MessageList,
                     pi.ListSelected) == null)
            blockParameters.MessageList.Add(new Message(pi.ListSelected,
                                         pi.Extra));
          SelectedKey = BlockHelper.FillDropdown(blockParameters.MessageList, 
                        KeyList, pi.ListSelected);
          break;
      }
      // A nested ProgramItem in Value1 means a reporter filled the slot; otherwise Value1 is
      // treated as text. For example, Value1 "hello" sets WordText to "hello", while a null or
      // empty Value1 falls back to pi.SayText.
      var pi2 = pi.Value1 as ProgramItem;
      if(pi2 != null)
      {
        OperatorBlockControl = BlockHelper.GetBlockFromProgramItem(config, pi2, 
                               canvas, blockParameters);
        // The reporter is added to the same canvas as a sibling of this control, not inside it;
        // SetParentBlock links it back to this block.
        canvas.Children.Add(OperatorBlockControl);
        BlockHelper.SetParentBlock(OperatorBlockControl, this);
      }
      else
      {
        var valText = pi.Value1 as string;
        if(!string.IsNullOrEmpty(valText))
          WordText.Text = valText;
        else
          WordText.Text = pi.SayText;
      }
      var comment = pi.Value3 as ProgramItem;
      if(comment != null)
      {
        // Built and added to the canvas the same way as the reporter, then linked to this block as
        // its parent.
        CommentControl = BlockHelper.GetBlockFromProgramItem(config, comment, canvas, 
						 blockParameters);
        canvas.Children.Add(CommentControl);
        BlockHelper.SetParentBlock(CommentControl, this);
      }
      SetVisibility();
      SetSize();
      Block.Edited = false;
    } // BlockEventsControl - load

    /// <summary>
    /// User has dragged one control over another; see if we can drop it.
    /// </summary>
    public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock,
                        double heightOfChildren, double xSource,
                        double ySource)
    {
      // A block that can stack (DropOnType.Both) is tested against the whole control, and a miss
      // returns null at once without trying the word slot.
      if (BlockHelper.IsDroppableOn(dragBlock, true) 
                                     == BlockHelper.DropOnType.Both)
      {
        // The hit test uses this control's canvas position, so xSource and ySource must be canvas
        // coordinates too.
        if (BlockHelper.IfOnDrop(xSource, ySource, Canvas.GetLeft(this),
                          Canvas.GetTop(this), this))
          return new OverInfo(this, null, true, 0, xSource, ySource);
        return null;
      }
      // Reporters target only the WordText slot, whose hit box is the control's canvas position
      // offset by WordText's margin. For example, a control at (100, 50) with a margin of (60, 11)
      // is tested at (160, 61).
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
			  // Only these operator types are accepted. This case passes null where the Sensing
			  // and Data cases pass DropBorder.
			  if (BlockHelper.IfOnDrop(xSource, ySource,
                             Canvas.GetLeft(this) + WordText.Margin.Left,
                             Canvas.GetTop(this) + WordText.Margin.Top, WordText))
                return new OverInfo(WordText, null, true, 0, xSource, ySource);
              break;
          }
          break;
        case BlockSetType.Sensing:
          // Every Sensing block is accepted, whatever its type.
          if (BlockHelper.IfOnDrop(xSource, ySource,
                           Canvas.GetLeft(this) + WordText.Margin.Left,
                           Canvas.GetTop(this) + WordText.Margin.Top, WordText))
            return new OverInfo(WordText, DropBorder, true, 0, xSource,
                                ySource);
          break;
        case BlockSetType.Data:
          switch (dragBlock.BlockType)
          {
            // Of the Data blocks, only these four reporter types may go in the slot.
            case BlockType.GenericVariable:
            case BlockType.GenericList:
            case BlockType.GenericItemOfList:
            case BlockType.GenericLengthOfList:
              if (BlockHelper.IfOnDrop(xSource, ySource,
                               Canvas.GetLeft(this) + WordText.Margin.Left,
                               Canvas.GetTop(this) + WordText.Margin.Top,
                               WordText))
                return new OverInfo(WordText, DropBorder, true, 0, xSource,
                                    ySource);
              break;
          }
          break;
      }
      return null;
    } // IfOnDropEvents

    /// <summary>
    /// The dragged object has been successfully dropped. Finish the process.
    /// </summary>
    public void SetDraggedDone(UIElement droppedBlockControl,
                               OverInfo droppedOn)
    {
      var droppedBlock = BlockHelper.GetBlock(droppedBlockControl);
      // Here IsDroppableOn is called with false, unlike the true in IfOnDrop; any result other
      // than None is treated as a stack drop.
      var dropOnType = BlockHelper.IsDroppableOn(droppedBlock, false);
      if (dropOnType != BlockHelper.DropOnType.None)
      {
        // Inserting between this block and an existing child. If A holds child C and B is dropped
        // on A, C is hung from the first free child slot in B's chain, and B becomes A's child.
        if(ChildBlockControl != null)
        {
          var firstNull = BlockHelper.SetFirstNullChildBlock(droppedBlockControl,
                                                   ChildBlockControl);
          BlockHelper.SetParentBlock(ChildBlockControl, firstNull);
        }
        ChildBlockControl = droppedBlockControl;
        BlockHelper.SetParentBlock(droppedBlockControl, this);
        // RepositionBlocks runs after all links are set, so the whole stack is laid out again from
        // this block down.
        BlockHelper.RepositionBlocks(this);
        return;
      }
      switch(droppedBlock.BlockSetType)
      {
        case BlockSetType.Data:
        case BlockSetType.Sensing:
        case BlockSetType.Operators:
          // A dropped reporter replaces any previous one in the slot. ResizeBlocks runs before
          // RepositionBlocks, because the new reporter changes this block's width and height.
          OperatorBlockControl = droppedBlockControl;
          BlockHelper.SetParentBlock(droppedBlockControl, this);
          BlockHelper.ResizeBlocks(this);
          BlockHelper.RepositionBlocks(this);
          break;
        case BlockSetType.Comment:
          // The comment is attached using this block's current rendered width.
          BlockHelper.AttachCommentBlock(this, GetWidth(),
                          droppedBlockControl);
          break;
        default:
          // Any other set type, for example a Control block that cannot stack here, is a
          // programming error and throws.
          throw new ApplicationException("Unknown object dropped on " 
                                     + Block.BlockType);
      }
    } // SetDraggedDoneEvents

    /// <summary>
    /// Generate a ProgramItem for this Block.
    /// </summary>
    public ProgramItem GetProgramItemFromBlock(UIElement uie,
                        List<Message> messageList)
    {
      // The message path is filled only for message blocks whose SelectedKey matches an entry in
      // messageList; otherwise an empty string is saved.
      string path = string.Empty;
      switch (Block.BlockType)
      {
        case BlockType.WhenIReceive:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          var message = MessageHelper.GetMessage(messageList, SelectedKey);
          if(message != null)
            path = message.Path;
          break;
      }
      // Only WhenWordHeard and the two broadcast types save slot content: either the reporter item
      // or WordValue as text. All types save the optional comment item.
      switch (Block.BlockType)
      {
        case BlockType.WhenWordHeard:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), 
            (int)GetValue(Panel.ZIndexProperty), Block, SelectedKey, path,
            BlockHelper.GetProgramItemOrString(WordValue,
                             OperatorBlockControl, messageList), null, 
            BlockHelper.GetProgramItemFromComment(CommentControl, messageList));
        default:
          return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), 
            (int)GetValue(Panel.ZIndexProperty), Block, SelectedKey, path, 
            null, null, BlockHelper.GetProgramItemFromComment(CommentControl, 
      					 messageList));
      }
    } // GetProgramItemFromBlockEvents

    /// <summary>
    /// Make sure that the blur from a prior drag is cleared.
    /// </summary>
    public void ClearAllBlur()
    {
      // Removes any blur left on the word slot or DropBorder by a drag that ended over this block.
      BlockHelper.SetBlur(WordText, DropBorder, false);
    } // ClearAllBlurEvents

    /// <summary>
    /// Resize the block.
    /// </summary>
    public void SetSize()
    {
      // Layout runs in three passes: find the width of the word slot, place parts left to right by
      // margins, then set heights. RenderSize is zero before WPF has laid an element out, so
      // values read on the first call can be zero until Control_SizeChanged runs this again.
      UIElement uie;
      double width = 0;
      double wordWidth = 0;
      switch (Block.BlockType)
      {
        case BlockType.WhenWordHeard:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          // A reporter in the slot hides the text box and supplies the slot width; otherwise the
          // text box's own rendered width is used.
          if (OperatorBlockControl != null)
          {
            WordText.Visibility = Visibility.Hidden; // Don't show this children
            double operatorBlockWidth =
                    BlockHelper.GetWidth(OperatorBlockControl);
            wordWidth += operatorBlockWidth;
          }
          else
          {
            WordText.Visibility = Visibility.Visible; // Show this children
            uie = WordText;
            wordWidth += uie.RenderSize.Width;
          }
          break;
      }
      // In this pass `width` is the running x position. Each part's margin is set from the parts
      // before it, and Mid or MidBroad is stretched to fill the gap.
      switch (Block.BlockType)
      {
        case BlockType.MakeMessage:
          // No sizing needed
          break;
        case BlockType.WhenFlagClicked:
          width += Left.Width;
          uie = LeftLabel;
          Flag.Margin = new Thickness(uie.RenderSize.Width + 5, 11, 0, 0);
          RightLabel.Margin = new Thickness(Flag.Margin.Left 
                              + Flag.Width + 2, 7, 0, 0);
          // Worked example: if Left is 20 wide, LeftLabel 40 and Flag 20, then Flag sits at 45 and
          // RightLabel at 67. wordWidth is 45+20+5-20 = 50, and adding a RightLabel of 50 gives a
          // Mid of 100 and a Right margin of 20+100-1 = 119.
          wordWidth = Flag.Margin.Left + Flag.Width + 5 - Left.Width;
          uie = RightLabel;
          wordWidth += uie.RenderSize.Width;
          // A non-positive result leaves Mid at its earlier width instead of giving it a negative
          // or zero width.
          if (wordWidth > 0)
            Mid.Width = wordWidth;
          width += Mid.Width - 1;
          Right.Margin = new Thickness(width, 0, 0, 0);
          break;
        case BlockType.WhenGenericKeyPressed:
          width += Left.Width;
          uie = LeftLabel;
          // Same as the flag case, with the key dropdown's rendered width in place of the fixed
          // Flag width.
          KeyList.Margin = new Thickness(uie.RenderSize.Width + 5, 11, 0, 0);
          uie = KeyList;
          RightLabel.Margin = new Thickness(KeyList.Margin.Left 
                              + uie.RenderSize.Width + 2, 7, 0, 0);
          wordWidth = KeyList.Margin.Left + uie.RenderSize.Width 
                      + 5 - Left.Width;
          uie = RightLabel;
          wordWidth += uie.RenderSize.Width;
          if (wordWidth > 0)
            Mid.Width = wordWidth;
          width += Mid.Width - 1;
          Right.Margin = new Thickness(width, 0, 0, 0);
          break;
        case BlockType.WhenIReceive:
        case BlockType.RemoteControl:
          uie = LeftLabel;
          // These types have no RightLabel, so the end cap comes right after the dropdown plus a
          // 5-pixel gap.
          width += uie.RenderSize.Width + 6;
          KeyList.Margin = new Thickness(width, 11, 0, 0);
          uie = KeyList;
          width += uie.RenderSize.Width;
          wordWidth = width - Left.Width + 5;
          if (wordWidth > 0)
            Mid.Width = wordWidth;
          Right.Margin = new Thickness(width + 5 - 1, 0, 0, 0);
          break;
        case BlockType.WhenWordHeard:
          width += Left.Width;
          uie = LeftLabel;
          WordText.Margin = new Thickness(uie.RenderSize.Width + 5, 11, 0, 0);
          // Provisional Mid width; it is replaced below whenever the full computed width is
          // positive.
          Mid.Width = wordWidth + 10;
          // Uses the slot width from the first pass, so the label moves right when a reporter
          // widens the slot.
          RightLabel.Margin = new Thickness(WordText.Margin.Left + wordWidth + 2, 7, 0, 0);
          wordWidth = WordText.Margin.Left + wordWidth + 5 - Left.Width;
          uie = RightLabel;
          wordWidth += uie.RenderSize.Width;
          if (wordWidth > 0)
            Mid.Width = wordWidth;
          width += Mid.Width - 1;
          Right.Margin = new Thickness(width, 0, 0, 0);
          break;
        case BlockType.Broadcast:
          // Broadcast shapes use the LeftBroad, MidBroad and RightBroad parts. Each element starts
          // 1 pixel after the previous one, and the word slot follows the dropdown.
          width += 5;
          LeftLabel.Margin = new Thickness(width, 0, 0, 0);
          uie = LeftLabel;
          width += uie.RenderSize.Width + 1;
          KeyList.Margin = new Thickness(width, 2, 0, 0);
          uie = KeyList;
          width += uie.RenderSize.Width + 1;
          WordText.Margin = new Thickness(width, 2, 0, 0);
          width += wordWidth;
          wordWidth = width - LeftBroad.Width + 5;
          if (wordWidth > 0)
            MidBroad.Width = wordWidth;
          RightBroad.Margin = new Thickness(width + 5 - 1, 0, 0, 0);
          // Provisional; the height pass below sets Height again from RightBroad.
          Height = LeftBroad.Height;
          break;
        case BlockType.BroadcastAndWait:
          width += 5;
          LeftLabel.Margin = new Thickness(width, 0, 0, 0);
          uie = LeftLabel;
          width += uie.RenderSize.Width + 1;
          KeyList.Margin = new Thickness(width, 2, 0, 0);
          uie = KeyList;
          width += uie.RenderSize.Width + 1;
          WordText.Margin = new Thickness(width, 2, 0, 0);
          width += wordWidth;
          wordWidth = width - LeftBroad.Width + 5;
          // The "and wait" label adds a 5-pixel gap and its own width, both to the running
          // position and to the middle width.
          width += 5;
          wordWidth += 5;
          RightLabel.Margin = new Thickness(width, 0, 0, 0);
          uie = RightLabel;
          width += uie.RenderSize.Width;
          wordWidth += uie.RenderSize.Width;
          if (wordWidth > 0)
            MidBroad.Width = wordWidth;
          RightBroad.Margin = new Thickness(width + 5 - 1, 0, 0, 0);
          Height = LeftBroad.Height;
          break;
        default:
          throw new ApplicationException("Unknown type " + Block.BlockType);
      }
      // Minimum heights are 36 for the word-heard shape and 26 for broadcast shapes. A reporter
      // raises this to its height plus 4, so a 40-tall reporter gives 44.
      double maxHeight = 0;
      int stackProtect = 0;
      switch (Block.BlockType)
      {
        case BlockType.WhenWordHeard:
          maxHeight = 36;
          if(OperatorBlockControl != null)
            maxHeight = Math.Max(BlockHelper.GetHeight(OperatorBlockControl) 
                                + 4, maxHeight);
          Left.Height = maxHeight;
          Mid.Height = maxHeight;
          Right.Height = maxHeight;
          // The reporter is moved into place only after the shape has its new height.
          BlockHelper.RepositionOperatorBlocks(this, stackProtect);
          Height = Right.Height;
          break;
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          maxHeight = 26;
          if (OperatorBlockControl != null)
            maxHeight = Math.Max(BlockHelper.GetHeight(OperatorBlockControl) 
                                + 4, maxHeight);
          LeftBroad.Height = maxHeight;
          MidBroad.Height = maxHeight;
          RightBroad.Height = maxHeight;
          BlockHelper.RepositionOperatorBlocks(this, stackProtect);
          Height = RightBroad.Height;
          break;
      }
    } // SetSizeEvents

    /// <summary>
    /// Reset the list contents.
    /// </summary>
    public void SetLists()
    {
      // Refreshes the menu text and the dropdown contents. Edited is saved and restored, so a
      // refresh alone does not mark the block as changed.
      FillMenuText();
      bool edited = Block.Edited;
      BlockHelper.SetList(KeyList);
      Block.Edited = edited;
    } // SetListsEvents

    /// <summary>
    /// Hide all parts of this block, then make visible the parts that its
    /// type needs.
    /// </summary>
    public void SetVisibility()
    {
      // Everything in GridContainer is hidden first, so switching type never leaves parts from a
      // previous layout showing.
      foreach (UIElement uie in GridContainer.Children)
        uie.Visibility = Visibility.Hidden; // Don't show any children
      switch (Block.BlockType)
      {
        case BlockType.MakeMessage:
          MakeButton.Content = Translator.GetText("New Message");
          MakeButton.Visibility = Visibility.Visible;
          break;
        case BlockType.WhenFlagClicked:
          Left.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("when");
          Mid.Visibility = Visibility.Visible;
          Right.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          RightLabel.Visibility = Visibility.Visible;
          RightLabel.Content = Translator.GetText("clicked");
          Flag.Visibility = Visibility.Visible;
          break;
        case BlockType.WhenGenericKeyPressed:
          Left.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("when");
          Mid.Visibility = Visibility.Visible;
          Right.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          RightLabel.Visibility = Visibility.Visible;
          RightLabel.Content = Translator.GetText("key pressed");
          KeyList.Visibility = Visibility.Visible;
          break;
        case BlockType.RemoteControl:
          Left.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("remote control");
          Mid.Visibility = Visibility.Visible;
          Right.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          KeyList.Visibility = Visibility.Visible;
          break;
        case BlockType.WhenIReceive:
          Left.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("when I receive");
          Mid.Visibility = Visibility.Visible;
          Right.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          KeyList.Visibility = Visibility.Visible;
          break;
        case BlockType.WhenWordHeard:
          Left.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("when");
          Mid.Visibility = Visibility.Visible;
          Right.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          RightLabel.Content = Translator.GetText("word heard");
          RightLabel.Visibility = Visibility.Visible;
          // The text box is shown only while no reporter fills the slot; the same rule holds for
          // both broadcast types.
          if (OperatorBlockControl == null)
            WordText.Visibility = Visibility.Visible;
          break;
        case BlockType.Broadcast:
          LeftBroad.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("broadcast");
          MidBroad.Visibility = Visibility.Visible;
          RightBroad.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          KeyList.Visibility = Visibility.Visible;
          if (OperatorBlockControl == null)
            WordText.Visibility = Visibility.Visible;
          break;
        case BlockType.BroadcastAndWait:
          LeftBroad.Visibility = Visibility.Visible;
          LeftLabel.Content = Translator.GetText("broadcast");
          MidBroad.Visibility = Visibility.Visible;
          RightBroad.Visibility = Visibility.Visible;
          LeftLabel.Visibility = Visibility.Visible;
          RightLabel.Content = Translator.GetText("and wait");
          RightLabel.Visibility = Visibility.Visible;
          KeyList.Visibility = Visibility.Visible;
          if (OperatorBlockControl == null)
            WordText.Visibility = Visibility.Visible;
          break;
        default:
          // An unsupported block type throws here, as it does in SetSize.
          throw new ApplicationException("Unknown type " + Block.BlockType);
      }
    } // SetVisibilityEvents

    /// <summary>
    /// Get the width of this block.
    /// </summary>
    public double GetWidth()
    {
      // Returns the rendered width, which is zero until WPF has laid this control out.
      UIElement uie = this;
      if (uie != null)
        return uie.RenderSize.Width;
      return 0;
    } // GetWidthEvents

    #endregion Public methods

    /// <summary>
    /// Used to see if we're over this control, to find drop targets.
    /// </summary>
    private void Control_MouseEnter(object sender, MouseEventArgs e)
    {
      DontDrag = true;  // Don't drag this block, we're trying to copy inside
    } // Control_MouseEnterEvents

    /// <summary>
    /// Make sure that we can drag the object we're over.
    /// </summary>
    private void Control_MouseLeave(object sender, MouseEventArgs e)
    {
      DontDrag = false; // We have left this object, go back to dragging it
    } // Control_MouseLeaveEvents

    #region Events raised by code

    /// <summary>
    /// Trigger a copy event.
    /// </summary>
    private void Copy_Click(object sender, RoutedEventArgs e)
    {
      // Each click handler raises its routed event from this control with no payload, and the
      // bubbling handlers find the block through the event source.
      var newEventArgs = new RoutedEventArgs(CopyEvent); 
      RaiseEvent(newEventArgs);
    } // Copy_ClickEvents

    /// <summary>
    /// Trigger a duplicate event.
    /// </summary>
    private void Duplicate_Click(object sender, RoutedEventArgs e)
    {
      var newEventArgs = new RoutedEventArgs(DuplicateEvent); 
      RaiseEvent(newEventArgs);
    } // Duplicate_ClickEvents

    /// <summary>
    /// Save THIS block.
    /// </summary>
    private void SaveBlock_Click(object sender, RoutedEventArgs e)
    {
      var newEventArgs = new RoutedEventArgs(SaveBlockEvent);
      RaiseEvent(newEventArgs);
    } // SaveBlock_ClickEvents

    /// <summary>
    /// Show help for THIS text.
    /// </summary>
    private void Help_Click(object sender, RoutedEventArgs e)
    {
      var newEventArgs = new RoutedEventArgs(HelpEvent);
      RaiseEvent(newEventArgs);
    } // Help_ClickEvents

    /// <summary>
    /// Delete THIS block.
    /// </summary>
    private void Delete_Click(object sender, RoutedEventArgs e)
    {
      var newEventArgs = new RoutedEventArgs(DeleteEvent);
      RaiseEvent(newEventArgs);
    } // Delete_ClickEvents

    /// <summary>
    /// Add a comment block to this one.
    /// </summary>
    private void AddComment_Click(object sender, RoutedEventArgs e)
    {
      // A block holds at most one comment, so the request is raised only when none is attached.
      if(CommentControl == null)
      {
        var newEventArgs = new RoutedEventArgs(AddCommentEvent);
        RaiseEvent(newEventArgs);
      }
    } // AddComment_ClickEvents

    /// <summary>
    /// Resize block when sizing changes.
    /// </summary>
    private void Control_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      // Rendered sizes change after layout, so margins and widths are computed again from the new
      // values.
      SetSize();
    } // Control_SizeChangedEvents

    /// <summary>
    /// Keep track of what key has been selected.
    /// </summary>
    private void KeyList_SelectionChanged(object sender, 
				 SelectionChangedEventArgs e)
    {
      // A null selection, such as after Items.Clear in UserControl_MouseEnter, is ignored, so
      // SelectedKey keeps its last value.
      if (KeyList.SelectedItem == null)
        return;
      // Translation items give their Key, not the translated text shown; any other item uses its
      // ToString text.
      var translation = KeyList.SelectedItem as Translation;
      if (translation != null)
        SelectedKey = translation.Key;
      else
        SelectedKey = KeyList.SelectedItem.ToString();
      Block.Edited = true;
    } // KeyList_SelectionChangedEvents

    /// <summary>
    /// See if the user wants to make a new message for this list.
    /// </summary>
    private void MakeButton_Click(object sender, RoutedEventArgs e)
    {
      var vw = new VariableNameWindow(VariableNameWindow.NameWindowType.Message,
                 Config);
      var ok = vw.ShowDialog();
      // ShowDialog returns a nullable bool, and only an explicit true counts as a confirmed name.
      if (ok != null && (bool)ok == true)
      {
        SelectedKey = vw.VariableName; // Show the variable name
        // Send the messsage to add it
        var newEventArgs = new RoutedEventArgs(AddMessageEvent, vw.Path);
        RaiseEvent(newEventArgs);
      }
    } // MakeButton_ClickEvents

    /// <summary>
    /// Edit text replacement.
    /// </summary>
    private void WordText_TextChanged(object sender, TextChangedEventArgs e)
    {
      Block.Edited = true;
      var uie = sender as TextBox;
      if (uie != null)
        WordValue = WordText.Text;
    } // WordText_TextChangedEvents

    /// <summary>
    /// Intercept keystrokes that we want to use as navigating away from text 
    /// field.
    /// </summary>
    private void Text_KeyDown(object sender, KeyEventArgs e)
    {
      // Return moves keyboard focus to the first Image on the parent canvas, taking focus out of
      // the text box. Nothing happens if the parent is not a Canvas or holds no Image.
      if (e.Key == Key.Return)
      {
        var parent = VisualTreeHelper.GetParent(this);
        if (parent != null)
        {
          var pc = parent as Canvas;
          if (pc != null)
          {
            foreach (UIElement uie in pc.Children)
            {
              var ie = uie as Image;
              if (ie != null)
              {
                Keyboard.Focus(ie);
                break;
              }
            }
          }
        }
      }
    } // Text_KeyDownEvents

    /// <summary>
    /// Message blocks rebuild their dropdown each time the pointer enters, so messages added since
    /// the last fill appear. The current key stays selected, and Edited is restored afterwards
    /// because the refill could set it.
    /// </summary>
    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
      switch (Block.BlockType)
      {
        case BlockType.WhenIReceive:
        case BlockType.Broadcast:
        case BlockType.BroadcastAndWait:
          var edited = Block.Edited; // Save state for an MouseEnters
          KeyList.Items.Clear();
          SelectedKey = BlockHelper.FillDropdown(MessageList, 
                     KeyList, SelectedKey);
          Block.Edited = edited;
          break;
      }
    }

    #endregion Events raised by code

    #region Private methods

    /// <summary>
    /// Set up the right-click menu in the right language.
    /// </summary>
    private void FillMenuText()
    {
      // In WPF menu headers, the leading underscore makes the next character the item's access
      // key.
      MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
      MenuCopy.Header = "_" + Translator.GetText("copy");
      MenuSaveBlock.Header = "_" + Translator.GetText("save block") + "...";
      MenuHelp.Header = "_" + Translator.GetText("help");
      MenuAddComment.Header = "_" + Translator.GetText("add comment");
      MenuDelete.Header = "_" + Translator.GetText("delete");
    } // FillMenuText

    #endregion Private methods
  } // BlockEventsControl
} // ZalreVo
