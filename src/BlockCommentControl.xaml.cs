/*
 * Provides a comment note for the program canvas that can be collapsed, resized by dragging and
 * stored with the program. It can be built fresh, copied from another note, or rebuilt from a
 * saved ProgramItem. GetProgramItemFromBlock packs the size, offset and expanded state into a
 * colon-separated string, which the ProgramItem constructor parses in the same order. Block.Edited
 * marks unsaved changes; each constructor clears it at the end because setting the text fires
 * TextChanged, which sets it. Delete and Duplicate are raised as bubbling routed events, so an
 * ancestor element can handle them without a reference to the note.
 */
namespace ZalreVo {
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Data;

    public partial class BlockCommentControl : UserControl
    {
        /// <summary>
        /// Bubble routing lets any ancestor handle Duplicate with AddHandler or an attached
        /// handler.
        /// </summary>
        public static readonly RoutedEvent DuplicateEvent = EventManager.RegisterRoutedEvent("Duplicate", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockCommentControl));

        public event RoutedEventHandler Duplicate
        {
            add { AddHandler(DuplicateEvent, value); }
            remove { RemoveHandler(DuplicateEvent, value); }
        }

        public static readonly RoutedEvent DeleteEvent = EventManager.RegisterRoutedEvent("Delete", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BlockCommentControl));

        public event RoutedEventHandler Delete
        {
            add { AddHandler(DeleteEvent, value); }
            remove { RemoveHandler(DeleteEvent, value); }
        }

        /// <summary>
        /// True while the pointer is over the element wired to Control_MouseEnter and
        /// Control_MouseLeave.
        /// </summary>
        public bool DontDrag = false;
        public string SelectedSound = string.Empty;
        public Block Block = null;
        public UIElement ParentBlockControl = null;
        /// <summary>
        /// Follows TextComment.Text through TextComment_TextChanged. This copy, not the TextBox, is
        /// what GetProgramItemFromBlock saves.
        /// </summary>
        public string TextValue = string.Empty;
        /// <summary>
        /// The height used whenever the note is expanded. Collapsing replaces it with the live
        /// height once the control is loaded.
        /// </summary>
        public double ExpandedHeight = 200;
        public Point OffsetFromParent = new Point(0, 0);

        /// <summary>
        /// NaN means there is no earlier drag point, so the next MouseMove only records a position.
        /// </summary>
        Point Last = new Point(double.NaN, double.NaN);

        public BlockCommentControl(Block block, Point OffsetFromParent)
        {
            InitializeComponent();
            this.Block = block;
            this.OffsetFromParent = OffsetFromParent;
            FillMenuText();
            this.Block.Edited = false;
        }
        public BlockCommentControl(BlockCommentControl source)
        {
            InitializeComponent();
            FillMenuText();
            this.Block = source.Block;
            this.OffsetFromParent = source.OffsetFromParent;
            this.Width = source.Width;
            ExpandedHeight = source.ExpandedHeight;
            this.TextComment.Text = source.TextValue;
            this.ExpanderComment.IsExpanded = source.ExpanderComment.IsExpanded;                        
            this.Block.Edited = false;
        }
        public BlockCommentControl(Config config, ProgramItem pi, Canvas canvas, BlockParameters blockParameters)
        {
            InitializeComponent();
            this.Block = pi.Block;            
            FillMenuText();
            Canvas.SetLeft(this, pi.Left);
            Canvas.SetTop(this, pi.Top);
            this.SetValue(Canvas.ZIndexProperty, pi.ZIndex);
            if (!String.IsNullOrEmpty(pi.Value1 as string))
                TextComment.Text = (string)pi.Value1;
            else
                TextComment.Text = string.Empty;
            // Value2 holds "height:width:offsetX:offsetY:expanded". For example,
            // "200:150:10:-5:True" gives ExpandedHeight 200, Width 150, offset (10, -5) and an
            // expanded note. Missing or unparseable parts keep their defaults.
            string sSize = pi.Value2 as string;
            if (!String.IsNullOrEmpty(sSize))
            {
                string[] bits = sSize.Split(':');
                double d;
                bool b;
                if (bits.Length > 0)
                {
                    if (double.TryParse(bits[0], out d))
                        ExpandedHeight = d;
                }
                if (bits.Length > 1)
                {
                    if (double.TryParse(bits[1], out d))
                        this.Width = d;
                }
                if (bits.Length > 2)
                {
                    if (double.TryParse(bits[2], out d))
                        OffsetFromParent.X = d;
                }
                if (bits.Length > 3)
                {
                    if (double.TryParse(bits[3], out d))
                        OffsetFromParent.Y = d;
                }
                if (bits.Length > 4)
                {
                    if (bool.TryParse(bits[4], out b))
                        this.ExpanderComment.IsExpanded = b;
                }
            }
            // A collapsed note keeps its current height here; ExpandedHeight waits until the user
            // expands it.
            if (this.ExpanderComment.IsExpanded)
                this.Height = ExpandedHeight;
            this.Block.Edited = false;
        }
        public void ClearAllBlur()
        {

        }
        public void SetSize()
        {
        }
        public OverInfo IfOnDrop(UIElement dragBlockControl, Block dragBlock, double heightOfChildren, double xSource, double ySource)
        {
            return null;
        }
        public void SetDraggedDone(UIElement droppedBlockControl, OverInfo droppedOn)
        {
        }
        public ProgramItem GetProgramItemFromBlock(UIElement uie, List<Message> messageList)
        {
            // Value1 is TextValue, and Value2 is written in the exact order the ProgramItem
            // constructor reads it. Both this ToString and the TryParse calls there use the
            // current culture.
            return new ProgramItem(Canvas.GetLeft(this), Canvas.GetTop(this), (int)this.GetValue(Canvas.ZIndexProperty), this.Block, string.Empty, string.Empty, TextValue, ExpandedHeight.ToString()+":"+this.Width+":"+OffsetFromParent.X.ToString()+":"+OffsetFromParent.Y.ToString()+":"+this.ExpanderComment.IsExpanded, null);
        }        
        public void SetLists()
        {
            // FillMenuText writes the placeholder, so the user's text and edit flag are put back.
            string text = this.TextComment.Text;
            bool edited = this.Block.Edited;
            FillMenuText();
            this.TextComment.Text = text;
            this.Block.Edited = edited;
        }
        public void SetVisibility()
        {
        }

        private void Expander_Expanded(object sender, RoutedEventArgs e)
        {
            if (this.LabelHeader != null)
                this.LabelHeader.Content = string.Empty;
            this.Height = ExpandedHeight;
        }

        private void Expander_Collapsed(object sender, RoutedEventArgs e)
        {
            // The header shows the comment text while collapsed. Once the control is loaded the
            // current height is stored so that expanding again restores it; while a constructor
            // collapses it, the loaded or copied ExpandedHeight is kept.
            this.LabelHeader.Content = this.TextComment.Text;
            if (this.IsLoaded)
                this.ExpandedHeight = this.Height;
            this.Height = 24;
        }

        /// <summary>
        /// Resizes by adding the pointer's movement since the last event to the size. For example,
        /// Width 100 with Last.X 90 and newPoint.X 95 gives 105. Widths of 25 or less and heights
        /// of 50 or less are ignored. A height change is remembered as ExpandedHeight only while
        /// the note is expanded.
        /// </summary>
        private void Image_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                Point newPoint = e.GetPosition(this);
                if (!double.IsNaN(Last.X) && !double.IsNaN(Last.Y))
                {
                    if (newPoint.X != Last.X)
                    {
                        double newWidth = this.Width + (newPoint.X - Last.X);
                        if (newWidth > 25)
                        {
                            this.Width = newWidth;
                            this.Block.Edited = true;
                        }
                    }
                    if (newPoint.Y != Last.Y)
                    {
                        double newHeight = this.Height + (newPoint.Y - Last.Y);
                        if (newHeight > 50)
                        {
                            this.Height = newHeight;
                            if (this.ExpanderComment.IsExpanded)
                                this.ExpandedHeight = newHeight;
                            this.Block.Edited = true;
                        }
                    }
                }
                // Recorded even when the resize was rejected, so the next delta is measured from
                // the pointer and not from the rejected spot.
                Last.X = newPoint.X;
                Last.Y = newPoint.Y;
            }
            else
                Last = new Point(double.NaN, double.NaN);
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing keeps MouseMove coming to the handle when a fast drag moves the pointer
            // off it.
            UIElement uie = sender as UIElement;
            if (uie != null)
                uie.CaptureMouse();
        }

        private void Image_MouseUp(object sender, MouseButtonEventArgs e)
        {
            UIElement uie = sender as UIElement;
            if (uie != null)
                uie.ReleaseMouseCapture();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a note still holding the placeholder gets focus, and its text is selected so
            // that typing replaces it.
            if (this.TextComment.Text == Translator.GetText("add comment here") + "...")
            {
                this.TextComment.Focus();
                this.TextComment.SelectAll();
            }
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(DeleteEvent);
            this.RaiseEvent(args);
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs args = new RoutedEventArgs(DuplicateEvent);
            this.RaiseEvent(args);
        }
        /// <summary>
        /// Overwrites the comment text with the placeholder, so callers that hold real text set it
        /// again afterwards, as SetLists and the constructors do. The "_" prefix makes the next
        /// letter the menu access key.
        /// </summary>
        private void FillMenuText()
        {
            this.MenuDuplicate.Header = "_" + Translator.GetText("duplicate");
            this.MenuDelete.Header = "_" + Translator.GetText("delete");
            this.TextComment.Text = Translator.GetText("add comment here") + "...";
        }
        private void TextComment_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Block is null while the copy constructor's FillMenuText runs, hence the check.
            if (this.Block != null)
                this.Block.Edited = true;
            TextBox txt = sender as TextBox;
            if (txt != null)
                this.TextValue = txt.Text;
        }
        private void Control_MouseEnter(object sender, MouseEventArgs e)
        {
            this.DontDrag = true;
        }

        private void Control_MouseLeave(object sender, MouseEventArgs e)
        {
            this.DontDrag = false;
        }
    }
}
