/*
 * Hosts a horizontal row of Dot markers on a canvas whose width follows the xWidth dependency
 * property, and lets the mouse create, move, stretch, delete and merge them. A left click on an
 * empty spot of the row adds a dot snapped by GetShiftPosition. Left-dragging a dot moves it and
 * right-dragging stretches it; on release the dot is snapped, then UnionDots merges it with any
 * dot it overlaps. AddDot can also place dots from frame numbers at 10 px per frame. The handlers
 * share CurrentDot, the drag flags and the last mouse point p, so a button-down must come before
 * its moves and button-up.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for Markers.xaml
    /// </summary>
    public partial class Markers : UserControl
    {
        /// <summary>
        /// The dot that dragging, resizing, snapping and merging act on; AddDot and the dot mouse
        /// handlers set it, and UnionDots replaces it when the current dot is absorbed into
        /// another.
        /// </summary>
        Dot CurrentDot;

        Dot PrevDot;

        /// <summary>
        /// False clears the background grid to transparent; true applies the ImageBrush from the
        /// control's BGBrush resource.
        /// </summary>
        public bool IsShowBackground
        {
            get { return _IsShowBackground; }
            set 
            {
                if (!value)
                    BackgroundGrid.Background = Brushes.Transparent;
                else
                    BackgroundGrid.Background = (ImageBrush)Resources["BGBrush"];
                _IsShowBackground = value;
            }
        }

        /// <summary>
        /// Reads and writes the canvas height directly; dots take their vertical position from it
        /// only when they are added, so changing it later does not move existing dots.
        /// </summary>
        public double xHeight
        {
            get { return DotsParentCanvas.Height; }
            set { DotsParentCanvas.Height = value; }
        }

        public double xWidth
        {
            get { return (double)GetValue(xWidthProperty); }
            set { SetValue(xWidthProperty, value); }
        }

        /// <summary>
        /// Copied onto each dot only in AddDot, so a change affects later dots but not those
        /// already on the canvas.
        /// </summary>
        public bool IsDigital
        {
            get { return _IsDigital; }
            set
            {
                _IsDigital = value;
            }
        }

        /// <summary>
        /// Changing xWidth resizes the dot canvas and raises WidthChanged through
        /// xWidthPropertyChanged; this control sets it to grow the canvas when a dot nears the
        /// right edge.
        /// </summary>
        public static readonly DependencyProperty xWidthProperty = DependencyProperty.Register("xWidth",
                typeof(double), typeof(Markers),
                new PropertyMetadata(new PropertyChangedCallback(xWidthPropertyChanged)));

        private bool doDrag = false;
        private bool doRightDrag = false;

        /// <summary>
        /// Set only while a drag actually moves the mouse, so a plain click releases without
        /// snapping or merging.
        /// </summary>
        private bool isMoved = false;
        private bool _IsShowBackground;
        private bool _IsDigital;

        public event WidthChangedHandler WidthChanged;


        /// <summary>
        /// Subscribers to WidthChanged see the new width before p_WidthChanged applies it to the
        /// canvas.
        /// </summary>
        private static void xWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Markers jControl = d as Markers;
            if (jControl != null && jControl.WidthChanged != null)
            {
                WidthChangedEventArgs args = new WidthChangedEventArgs((double)e.NewValue);
                jControl.WidthChanged(jControl, args);
            }
            jControl.p_WidthChanged(e);
        }

        public class WidthChangedEventArgs : EventArgs
        {

            public readonly double Width;

            public WidthChangedEventArgs(double Width)
            {
                this.Width = Width;
            }
        }

        public delegate void WidthChangedHandler(object sender, WidthChangedEventArgs e);

        void p_WidthChanged(DependencyPropertyChangedEventArgs e)
        {
            DotsParentCanvas.Width = (double)e.NewValue;
        }

        /// <summary>
        /// Builds a fresh list on each read, holding only children whose exact type is Dot; because
        /// it is a copy, UnionDots can remove children from the canvas while looping over it.
        /// </summary>
        public List<Dot> MarkersList
        {
            get
            {
                List<Dot> OutListOfDots = new List<Dot>();
                foreach (UIElement item in DotsParentCanvas.Children)
                    if(item.GetType() == typeof(Dot))
                        OutListOfDots.Add((Dot)item);
                return OutListOfDots;
            }
        }
        private bool _ShowSlider;
        /// <summary>
        /// Last mouse position on the canvas during a left drag; each move shifts the dot by the
        /// distance from this point and then replaces it.
        /// </summary>
        Point p;

        public bool ShowSlider
        {
            get { return _ShowSlider; }
            set { _ShowSlider = value; }
        }

        public void ClearMarkers()
        {
            // Walks from the end so that removing a dot does not shift the indices still to be
            // visited.
            int lastIndex = DotsParentCanvas.Children.Count - 1;
            for (int ix = lastIndex; ix >= 0; ix--)
            {
                if (DotsParentCanvas.Children[ix].GetType() == typeof(Dot))
                {
                    Dot item = (Dot)DotsParentCanvas.Children[ix];
                    DotsParentCanvas.Children.Remove(item);
                }
            }
        }

        public Markers()
        {
            InitializeComponent();
            Focusable = true;
        }

        private void DotsParentCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            var parentEditor = Utils.GetTimeLineEditor(this.Parent);
            // An open popup takes the click: the handler only focuses this control and closes the
            // popups, adding no dot.
            if (parentEditor.IsOpenedPopup)
            {
                this.Focus();
                parentEditor.ClosePopups();
                return;
            }
            Point p2 = e.GetPosition(DotsParentCanvas);
            // Hit-tests at the click's X but at the dots' own Top, so a click anywhere vertically
            // checks the dot row itself.
            Point rowPoint = new Point(p2.X, DotsParentCanvas.Height / 2 - 6.5);
            HitTestResult htr = VisualTreeHelper.HitTest(DotsParentCanvas, rowPoint);

            if (htr != null)
            {
                Point p1 = e.GetPosition(DotsParentCanvas);
                if (p1.Y >0) {
                    Type t = htr.VisualHit.GetType();
                    // A null hit, or a hit on a Path or Grid visual, adds nothing; otherwise a dot
                    // is added at the snapped X, with byFrames false so that value is a pixel left
                    // edge.
                    if (t != typeof(Path) && t != typeof(Grid))
                        AddDot(GetShiftPosition(e.GetPosition(DotsParentCanvas).X), 0, false); 
                }
            }
        }

        /// <summary>
        /// Creates a dot, wires its mouse, key and focus handlers to this control, places it, and
        /// makes it the selected, focused current dot. With byFrames false, Frame1 is a pixel left
        /// edge and Frame2 is ignored.
        /// </summary>
        public void AddDot(int Frame1, int Frame2, bool byFrames)
        {
            Dot newDot = new Dot();

            newDot.MouseRightButtonDown += dot_MouseRightButtonDown;
            newDot.MouseRightButtonUp += dot_MouseRightButtonUp;
            newDot.MouseLeftButtonDown += dot_MouseLeftButtonDown;
            newDot.MouseLeftButtonUp += dot_MouseLeftButtonUp;
            newDot.MouseDoubleClick += dot_MouseDoubleClick;
            newDot.MouseMove += dot_MouseMove;
            newDot.MouseLeave += dot_MouseLeave;
            newDot.KeyDown += dot_KeyDown;
            newDot.LostFocus += dot_LostFocus;

            newDot.Focusable = true;
            newDot.IsDigital = this.IsDigital;
            Panel.SetZIndex(newDot, 100);
            // The GUID-based name gives each dot a distinct Name, which UpdateZindex and UnionDots
            // compare to tell other dots from the current one.
            newDot.Name = "dot_" + Guid.NewGuid().ToString().Replace("-", "");
            Canvas.SetTop(newDot, DotsParentCanvas.Height / 2 - 6.5);

            if (byFrames)
            {
                // Each frame is 10 px: Frame1 = 2 gives a left edge of 18.5.
                Canvas.SetLeft(newDot, Frame1 * 10 - 1.5);
                if (Frame1 != Frame2)
                {
                    // Stretches the dot to frame Frame2: with Frame1 = 2 and Frame2 = 5, width =
                    // 50 + 13 − 18.5 = 44.5 and the line ends at 38.5; equal frames keep the
                    // default width.
                    newDot.Grid.Width = Frame2 * 10 + 13 - Canvas.GetLeft(newDot);
                    newDot.HLine.X2 = newDot.Grid.Width - 6;
                }
                // When the dot ends within 10 px of the canvas edge, xWidth becomes left + width +
                // 20; a dot ending at 63 gives 83.
                if (Canvas.GetLeft(newDot) + newDot.Grid.Width + 10 > DotsParentCanvas.Width)
                    xWidth = xWidth + (Canvas.GetLeft(newDot) + newDot.Grid.Width - (xWidth) + 20);
            }
            else
                Canvas.SetLeft(newDot, Frame1);

            // LeftPosition and RightPosition are cached bounds that UnionDots compares, so they
            // must be refreshed after every move or resize.
            newDot.LeftPosition = Canvas.GetLeft(newDot);
            newDot.RightPosition = newDot.LeftPosition + newDot.Grid.Width;

            DotsParentCanvas.Children.Add(newDot);
            CurrentDot = newDot;
            CurrentDot.IsSelected = true;
            CurrentDot.Focus();
            UpdateZindex();
        }

        /// <summary>
        /// Clears the selection on CurrentDot, not on the sender.
        /// </summary>
        private void dot_LostFocus(object sender, RoutedEventArgs e)
        {
            CurrentDot.IsSelected = false;
        }

        private void dot_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CurrentDot = (Dot)sender;
        }

        private void dot_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        private void dot_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed)
            {
                if (doRightDrag)
                {
                    isMoved = doRightDrag;
                    // Right drag resizes; the canvas grows by Utils.IncreaseWidth when the pointer
                    // comes within 10 px of its right edge.
                    if (e.GetPosition(DotsParentCanvas).X + 10 > DotsParentCanvas.Width)
                        xWidth = xWidth + Utils.IncreaseWidth;

                    if (e.GetPosition(DotsParentCanvas).X < DotsParentCanvas.Width)
                    {
                        double MouseMove = e.GetPosition(DotsParentCanvas).X - Canvas.GetLeft(CurrentDot);
                        // The new width is the pointer's distance from the dot's left edge,
                        // applied only when it is at least 13 px, so dragging never shrinks a dot
                        // below that.
                        if (MouseMove >= 13)
                        {
                            CurrentDot.Grid.Width = MouseMove;
                            CurrentDot.HLine.X2 = MouseMove - 6;
                        }
                    }
                }
            }
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (doDrag)
                {
                    isMoved = doDrag;
                    Point newPoint = e.GetPosition(DotsParentCanvas);

                    // Moves the dot by the pointer's change since the last event, refusing any
                    // step that would put its left edge at or before 0.
                    if (Canvas.GetLeft(CurrentDot) + (newPoint.X - p.X) > 0)
                        Canvas.SetLeft(CurrentDot, Canvas.GetLeft(CurrentDot) + (newPoint.X - p.X));

                    if (Canvas.GetLeft(CurrentDot) + (newPoint.X - p.X) + CurrentDot.Grid.Width > DotsParentCanvas.Width)
                        xWidth = xWidth + Utils.IncreaseWidth;

                    p = newPoint;

                }
            }
        }

        private void dot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CurrentDot = (Dot)sender;
            CurrentDot.ReleaseMouseCapture();
            // After a real move, snaps the left edge, refreshes the cached bounds and merges
            // overlaps.
            if (isMoved)
            {
                Canvas.SetLeft(CurrentDot, GetShiftPosition(Canvas.GetLeft(CurrentDot)));
                CurrentDot.LeftPosition = Canvas.GetLeft(CurrentDot);
                CurrentDot.RightPosition = CurrentDot.LeftPosition + CurrentDot.Grid.Width;

                UnionDots();
            }
            isMoved = false;
            doDrag = false;
        }

        private void dot_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PrevDot = CurrentDot;
            CurrentDot = (Dot)sender;
            CurrentDot.Focus();
            CurrentDot.CaptureMouse();
            doDrag = true;
            p = e.GetPosition(DotsParentCanvas);
            UpdateZindex();
        }

        private void dot_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            PrevDot = CurrentDot;
            CurrentDot = (Dot)sender;
            doRightDrag = true;
            CurrentDot.CaptureMouse();
            UpdateZindex();
        }

        private void dot_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            doRightDrag = false;
            CurrentDot.ReleaseMouseCapture();
            if (isMoved)
            {
                if (CurrentDot.Grid.Width >= 13)
                {
                    // Snaps the width so the dot's end lands on the grid: 58 gives
                    // GetShiftPosition(45) + 14 = 53, and 13 stays 13.
                    CurrentDot.Grid.Width = GetShiftPosition(CurrentDot.Grid.Width - 13) + 14;
                    CurrentDot.HLine.X2 = CurrentDot.Grid.Width - 6;
                    CurrentDot.LeftPosition = Canvas.GetLeft(CurrentDot);
                    CurrentDot.RightPosition = CurrentDot.LeftPosition + CurrentDot.Grid.Width;

                    UnionDots();
                }
            }
            isMoved = false;
        }

        private void dot_KeyDown(object sender, KeyEventArgs e)
        {
            // Removes the dot that received the Delete key from the canvas.
            if (e.Key == Key.Delete)
                DotsParentCanvas.Children.Remove((Dot)sender);
        }

        #region
        /// <summary>
        /// Snaps an X to a 10 px grid offset by −1, rounding up only when the remainder is above 5:
        /// 47 gives 49, while 44 and 45 give 39.
        /// </summary>
        int GetShiftPosition(double currentX)
        {
            int ix = (int)currentX;
            if (ix % 10 > 5)
                return ((int)currentX / 10 * 10 - 1) + (10);
            else
                return ((int)currentX / 10 * 10) - 1;
        }

        /// <summary>
        /// Raises the current dot above the rest (101 against 100), marks it as the only selected
        /// dot, and gives it focus.
        /// </summary>
        void UpdateZindex()
        {
            if (CurrentDot != null)
            {
                Panel.SetZIndex(CurrentDot, 101);
                CurrentDot.IsSelected = true;

                foreach (var dot in MarkersList)
                {
                    if (dot.Name != CurrentDot.Name)
                    {
                        dot.IsSelected = false;
                        Panel.SetZIndex(dot, 100);
                    }
                }
                CurrentDot.Focus();
            }
        }

        /// <summary>
        /// Merges the current marker with every marker whose start falls inside its span (an equal
        /// start included), or whose span holds its start, with a 6.5 px tolerance on the right
        /// edges.
        /// </summary>
        void UnionDots()
        {
            if (CurrentDot != null)
            {
                // CurrentDot may change inside this loop, so later dots are compared against
                // whichever dot survived the last merge.
                foreach (var dot in MarkersList)
                    if (dot.Name != CurrentDot.Name && dot.LeftPosition >= CurrentDot.LeftPosition && dot.LeftPosition < CurrentDot.RightPosition - 6.5)
                    {
                        // Extends the current dot to the other dot's right edge: current at 39
                        // with width 43 (right 82) and other at 69 with width 33 (right 102)
                        // overlap by 13, leaving 20 to add for width 63 and right 102. A dot
                        // already inside the span, within 6.5 px, is just removed.
                        if (CurrentDot.RightPosition < dot.RightPosition - 6.5)
                        {
                            double diffWidth = Canvas.GetLeft(CurrentDot) + CurrentDot.Grid.Width - Canvas.GetLeft(dot);
                            double newWidth = dot.Grid.Width - diffWidth;
                            CurrentDot.Grid.Width = CurrentDot.Grid.Width + newWidth;
                            CurrentDot.HLine.X2 = CurrentDot.Grid.Width - 6;
                            CurrentDot.RightPosition = CurrentDot.LeftPosition + CurrentDot.Grid.Width;
                            DotsParentCanvas.Children.Remove(dot);
                        }
                        else
                            DotsParentCanvas.Children.Remove(dot);
                    }
                    else if (CurrentDot.LeftPosition > dot.LeftPosition && CurrentDot.LeftPosition < dot.RightPosition - 6.5)
                    {
                        // Here the current dot starts inside the other, so the other survives: it
                        // is stretched to the current dot's right edge if that lies further right,
                        // and then becomes CurrentDot.
                        if (dot.RightPosition - 6.5 < CurrentDot.RightPosition - 6.5)
                        {
                            double diffWidth = Canvas.GetLeft(dot) + dot.Grid.Width - Canvas.GetLeft(CurrentDot);
                            double newWidth = CurrentDot.Grid.Width - diffWidth;
                            dot.Grid.Width = dot.Grid.Width + newWidth;
                            dot.HLine.X2 = dot.Grid.Width - 6;
                            dot.RightPosition = dot.LeftPosition + dot.Grid.Width;
                            DotsParentCanvas.Children.Remove(CurrentDot);
                            CurrentDot = dot;
                        }
                        else
                        {
                            DotsParentCanvas.Children.Remove(CurrentDot);
                            CurrentDot = dot;
                        }
                    }

                // Restores selection, z-order and focus to whichever dot is current after the
                // merges.
                UpdateZindex();
            }
        }
        #endregion

    }

}
