/*
 * Edits a horizontal row of dot groups on a canvas: each DotsContainer holds PointDot children,
 * positions snap to a 10-unit grid, and one shared DirectionalPicker edits the X, Y and Rotate of
 * the selected dot. Clicking empty canvas adds a container, left-dragging a container moves it,
 * right-dragging a dot moves it or stretches a one-dot container, left-clicking a dot toggles the
 * picker, and Delete removes a dot or its container. The mouse handlers share CurrentPDC,
 * CurrentPointDot and the doDrag, doRightDrag and isMoved flags. Down handlers set them, move
 * handlers read them, and up handlers snap positions, refresh LeftPosition and RightPosition and
 * merge overlapping containers. Content near the right edge grows xWidth, which resizes the canvas
 * and raises WidthChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Collections.Generic;
using System.Linq;

namespace TimelineEditor
{
    public partial class PointDotMarkers : UserControl
    {
        /// <summary>
        /// Subtracted from snapped grid positions when a container is placed, so a container's left
        /// edge sits 3 units before the grid line.
        /// </summary>
        private const double leftShift = 3;

        /// <summary>
        /// Set when a container gets a left press and cleared on its release; pdc_MouseMove moves
        /// the container only while it is set.
        /// </summary>
        private bool doDrag = false;
        /// <summary>
        /// Set by a right press on a dot and cleared on its release; pd_MouseMove drags only while
        /// it is set.
        /// </summary>
        private bool doRightDrag = false;
        /// <summary>
        /// Set during either drag and read by the release handlers to tell a click from a drag;
        /// both release handlers reset it to false.
        /// </summary>
        private bool isMoved = false;

        /// <summary>
        /// Container that most handlers act on; GetMaxRightDot reads it, so it must be assigned
        /// before that method runs.
        /// </summary>
        private DotsContainer CurrentPDC;
        private DotsContainer PrevPDC;
        private DirectionalPicker directionalPicker = new DirectionalPicker();
        /// <summary>
        /// Dot that the picker edits and that selection keeps highlighted; AddPointDot and the
        /// left-press handler replace it.
        /// </summary>
        private PointDot CurrentPointDot;
        private PointDot PrevPointDot;
        /// <summary>
        /// Kept in step by OpenPopup and ClosePopup; pd_MouseLeftButtonUp reads it to toggle the
        /// picker.
        /// </summary>
        public bool PopupIsOpened;
        private bool _IsDpad = false;
        private bool _IsShowBackground = false;

        /// <summary>
        /// Last pointer position in parent-canvas coordinates during a container drag; each move
        /// shifts the container by the change since this point.
        /// </summary>
        private Point pointDotP;

        /// <summary>
        /// Places the picker at (0, 50), hides it, hooks its angle event and adds it to the same
        /// canvas as the containers.
        /// </summary>
        public PointDotMarkers()
        {
            InitializeComponent();
            Focusable = true;
            Canvas.SetLeft(directionalPicker, 0);
            Canvas.SetTop(directionalPicker, 50);
            ClosePopup();
            directionalPicker.AngleChanged += new DirectionalPicker.AngleChangedHandler(directionalPicker_AngleChanged);
            PointDotsParentCanvas.Children.Add(directionalPicker);
        }

        /// <summary>
        /// Copies the picker's angle and coordinates onto CurrentPointDot, with one reset case for
        /// Dpad mode.
        /// </summary>
        void directionalPicker_AngleChanged(object sender, DirectionalPicker.AngleEventArgs e)
        {
            // True when the dot is not the rightmost of CurrentPDC or sits at left 0. With one
            // dot, GetMaxRightDot returns a placeholder at 0, so the lone dot matches too. In Dpad
            // mode only the rightmost dot of a multi-dot container may keep angle -1.
            if (Canvas.GetLeft(CurrentPointDot) != Canvas.GetLeft(GetMaxRightDot()) || Canvas.GetLeft(CurrentPointDot) == 0)
            {
                // The reset is written to both the picker and the dot so the two stay in
                // agreement.
                if (e.Angle.Value == -1 && IsDpad == true)
                {
                    CurrentPointDot.Rotate = 0;
                    directionalPicker.X = CurrentPointDot.X = 75;
                    directionalPicker.Y = CurrentPointDot.Y = 0;
                    directionalPicker.Angle = 0;
                    return;
                }
            }

            // Rotate, X and Y are written in that order, overwriting the dot's previous values.
            CurrentPointDot.Rotate = e.Angle.Value;
            CurrentPointDot.X = e.X;
            CurrentPointDot.Y = e.Y;
        }

        /// <summary>
        /// Forwarded to the picker. It also decides the default direction of new dots and which dot
        /// keeps Rotate -1 after merges.
        /// </summary>
        public bool IsDpad
        {
            get { return _IsDpad; }
            set
            {
                _IsDpad = value;
                directionalPicker.IsDpad = value;
            }
        }

        /// <summary>
        /// When false, BackgroundGrid becomes transparent; when true, it uses the BGBrush resource
        /// of this control.
        /// </summary>
        public bool IsShowBackground
        {
            get { return _IsShowBackground; }
            set
            {
                if (value == false)
                {                    
                    BackgroundGrid.Background = Brushes.Transparent;
                } else
                {                    
                    BackgroundGrid.Background = (ImageBrush)this.Resources["BGBrush"];                    
                }
                _IsShowBackground = value;
            }
        }

        /// <summary>
        /// Backed by a dependency property, so assigning it runs xWidthPropertyChanged. Several
        /// methods enlarge the canvas through it.
        /// </summary>
        public double xWidth
        {
            get { return (double)GetValue(xWidthProperty); }
            set { SetValue(xWidthProperty, value); }
        }

        /// <summary>
        /// Reads and writes the canvas height directly. Containers are placed vertically at half
        /// this height minus 8.5.
        /// </summary>
        public double xHeight
        {
            get { return PointDotsParentCanvas.Height; }
            set
            {
                PointDotsParentCanvas.Height = value;
            }
        }

        // Using a DependencyProperty as the backing store for xWidth.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty xWidthProperty =
            DependencyProperty.Register("xWidth", typeof(double), typeof(PointDotMarkers), new PropertyMetadata(xWidthPropertyChanged));

        /// <summary>
        /// Raised with the new width each time xWidth changes, before the canvas itself is resized.
        /// </summary>
        public event WidthChangedHandler WidthChanged;
        public delegate void WidthChangedHandler(object sender, WidthChangedEventArgs e);
        public class WidthChangedEventArgs : EventArgs
        {
            public readonly double Width;
            public WidthChangedEventArgs(double Width)
            {
                this.Width = Width;
            }
        }

        /// <summary>
        /// Raises WidthChanged when it has subscribers, then passes the change to p_WidthChanged to
        /// resize the canvas.
        /// </summary>
        private static void xWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var uControl = d as PointDotMarkers;
            if (uControl != null && uControl.WidthChanged != null)
            {
                var ev = new WidthChangedEventArgs((double)e.NewValue);
                uControl.WidthChanged(uControl, ev);
            }
            uControl.p_WidthChanged(e);
        }

        private void p_WidthChanged(DependencyPropertyChangedEventArgs e)
        {
            PointDotsParentCanvas.Width = (double)e.NewValue;
        }

        /// <summary>
        /// Walks the children backwards so each removal leaves the indexes still to be visited
        /// unchanged. Only exact DotsContainer children are removed, so the picker stays.
        /// </summary>
        public void ClearMarkers()
        {
            int count = PointDotsParentCanvas.Children.Count - 1;
            for (int i = count; i >= 0; i--)
            {
                if (PointDotsParentCanvas.Children[i].GetType() == typeof(DotsContainer))
                {
                    DotsContainer pdc = (DotsContainer)PointDotsParentCanvas.Children[i];
                    PointDotsParentCanvas.Children.Remove(pdc);
                }
            }
        }

        /// <summary>
        /// Builds a new list on every read by exact type match, so it is a snapshot that later
        /// removals from the canvas do not change.
        /// </summary>
        public List<DotsContainer> PointDotContainersList
        {
            get
            {
                var result = new List<DotsContainer>();
                foreach (UIElement item in PointDotsParentCanvas.Children)
                {
                    if (item.GetType() == typeof(DotsContainer))
                    {
                        result.Add((DotsContainer)item);
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Hit-tests at the click's X on the row's container top edge. Only a hit on the bare
        /// canvas, with no container there, goes on.
        /// </summary>
        private void ParentCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Point pos = e.GetPosition(PointDotsParentCanvas);
            Point p = new Point(pos.X, PointDotsParentCanvas.Height / 2 - 8.5);
            HitTestResult result = VisualTreeHelper.HitTest(PointDotsParentCanvas, p);

            if (result != null)
            {
                string strName = (result.VisualHit as FrameworkElement).Name;
                if (strName == "PointDotsParentCanvas")
                {
                    TimelineEditorControl TimeLineEditor = Utils.GetTimeLineEditor(Parent);
                    // An open editor popup turns the click into a close action, and no container
                    // is added.
                    if (TimeLineEditor.IsOpenedPopup) { 
                        Focus();
                        TimeLineEditor.ClosePopups();
                        return;
                    }
                    else
                    {
                        // Snaps the click X, then applies leftShift. For example, X 47 snaps to
                        // 50, giving left 47.
                        AddDotsContainer(GetPointDotShiftPosition(e.GetPosition(PointDotsParentCanvas).X) - leftShift, false);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a 17-by-17 container with one dot at 0, places it and adds it to the canvas.
        /// With byFrames the position is a frame index at 10 units per frame minus 3.5. For
        /// example, frame 12 gives left 116.5.
        /// </summary>
        public DotsContainer AddDotsContainer(double leftPosition, bool byFrames)
        {
            var pdc = new DotsContainer();
            pdc.Name = "pointdotcontainer_" + Guid.NewGuid().ToString().Replace("-", "");
            pdc.MouseMove += new MouseEventHandler(pdc_MouseMove);
            pdc.MouseLeftButtonDown += new MouseButtonEventHandler(pdc_MouseLeftButtonDown);
            pdc.MouseLeftButtonUp += new MouseButtonEventHandler(pdc_MouseLeftButtonUp);
            pdc.xHeight = pdc.xWidth = 17;
            // Runs before the container is placed or added. With byFrames false, AddPointDot does
            // not read the container's left. It also makes this dot current and selected.
            AddPointDot(pdc, 0, 75, 75, -1, false);

            if (byFrames)
            {
                Canvas.SetLeft(pdc, leftPosition * 10 - 3.5);
                pdc.LeftPosition = Canvas.GetLeft(pdc);
            }
            else
            {
                Canvas.SetLeft(pdc, leftPosition);
                pdc.LeftPosition = leftPosition;
            }
            // Half the height minus half of 17 centres the container vertically, and the row hit
            // test in ParentCanvas_MouseLeftButtonDown uses the same Y.
            Canvas.SetTop(pdc, PointDotsParentCanvas.Height / 2 - 8.5);
            Panel.SetZIndex(pdc, 103);
            pdc.RightPosition = pdc.LeftPosition + pdc.DotsContainerCanvas.Width;
            // Grows xWidth to the right edge plus 20 once the edge comes within 10 of the canvas
            // width. For example, right 500 on a 505-wide canvas gives xWidth 520.
            if (pdc.RightPosition + 10 > PointDotsParentCanvas.Width)
            {
                xWidth += pdc.RightPosition - xWidth + 20;
            }
            PointDotsParentCanvas.Children.Add(pdc);
            return pdc;
        }

        /// <summary>
        /// Creates a dot, wires its mouse, key and focus handlers and adds it to the container,
        /// then makes it the single selected, focused dot. With byFrames, left is a frame index
        /// converted to a position relative to the container.
        /// </summary>
        public void AddPointDot(DotsContainer pdc, double left, double X = 75.0, double Y = 75.0, double Rotate = -1, bool byFrames = false)
        {
            var pd = new PointDot();
            pd.Name = "pointdot_" + Guid.NewGuid().ToString().Replace("-", "");
            pd.X = X;
            pd.Y = Y;
            pd.Focusable = true;
            pd.MouseMove += new MouseEventHandler(pd_MouseMove);
            pd.MouseRightButtonDown += new MouseButtonEventHandler(pd_MouseRightButtonDown);
            pd.MouseRightButtonUp += new MouseButtonEventHandler(pd_MouseRightButtonUp);
            pd.MouseLeftButtonUp += new MouseButtonEventHandler(pd_MouseLeftButtonUp);
            pd.MouseLeftButtonDown += new MouseButtonEventHandler(pd_MouseLeftButtonDown);
            pd.KeyDown += new KeyEventHandler(pd_KeyDown);
            pd.LostFocus += new RoutedEventHandler(pd_LostFocus);
            pd.Focusable = true;
            Panel.SetZIndex(pd, 203);
            if (byFrames)
            {
                // The frame index maps to an absolute X using the same formula as
                // AddDotsContainer; subtracting the container's left makes it relative to the
                // container.
                Canvas.SetLeft(pd, left * 10 - 3.5 - Canvas.GetLeft(pdc));
                pd.LeftPosition = Canvas.GetLeft(pd);
                if (Canvas.GetLeft(pdc) + Canvas.GetLeft(pd) + 10 > PointDotsParentCanvas.Width)
                {
                    xWidth += Canvas.GetLeft(pdc) + Canvas.GetLeft(pd) - xWidth + 20;
                }
            }
            else
            {
                Canvas.SetLeft(pd, left);
                pd.LeftPosition = left;
            }
            pdc.DotsContainerCanvas.Children.Add(pd);

            // GetMaxRightDot reads CurrentPDC, so the container is made current before the width
            // is set to the rightmost dot plus 17. Without byFrames the caller adjusts the width.
            if (byFrames)
            {
                CurrentPDC = pdc;
                pdc.DotsContainerCanvas.Width = Canvas.GetLeft(GetMaxRightDot()) + 17;
                pdc.RightPosition = pdc.LeftPosition + pdc.DotsContainerCanvas.Width;
            }
            // In Dpad mode every dot added without byFrames, including dots copied by merges, gets
            // Rotate 0, X 75, Y 0 instead of the passed values. UnionPointContainersDots restores
            // -1 on the rightmost dot afterwards.
            if (IsDpad && byFrames == false)
            {
                pd.Rotate = 0;
                pd.X = 75;
                pd.Y = 0;
            }
            else
                pd.Rotate = Rotate;
            CurrentPointDot = pd;
            CurrentPointDot.IsSelected = true;
            CurrentPointDot.Focus();
            UpdateSelection();
        }

        /// <summary>
        /// Clears the selection of CurrentPointDot, which may differ from the dot losing focus, and
        /// hides the picker.
        /// </summary>
        private void pd_LostFocus(object sender, RoutedEventArgs e)
        {
            CurrentPointDot.IsSelected = false;
            ClosePopup();
        }

        /// <summary>
        /// Records the pressed dot and its container. Capture moves from the container to the dot
        /// so the release reaches pd_MouseLeftButtonUp.
        /// </summary>
        private void pd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PrevPointDot = CurrentPointDot;
            CurrentPointDot = (PointDot)sender;
            CurrentPDC = Utils.FindVisualParent<DotsContainer>(sender as UIElement);
            CurrentPDC.ReleaseMouseCapture();
            CurrentPointDot.CaptureMouse();
        }

        /// <summary>
        /// Ends a container drag. A click without movement may add a dot; a drag snaps the
        /// container and merges overlaps.
        /// </summary>
        private void pdc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CurrentPDC = (DotsContainer)sender;
            doDrag = false;
            CurrentPDC.ReleaseMouseCapture();            
            if (!isMoved)
            {
                Point pos = e.GetPosition(CurrentPDC);
                Point p = new Point(pos.X, e.GetPosition(CurrentPDC).Y);
                HitTestResult result = VisualTreeHelper.HitTest(CurrentPDC, p);
                if (result != null)
                {
                    string strName = (result.VisualHit as FrameworkElement).Name;
                    // Clicks that land on an element named Grid or on a Path or Ellipse add
                    // nothing. Other hits add a dot at the snapped X relative to the container.
                    if (strName != "Grid" && result.VisualHit.GetType() != typeof(Path) && result.VisualHit.GetType() != typeof(Ellipse))
                    {
                        AddPointDot(CurrentPDC, GetPointDotShiftPosition(e.GetPosition(CurrentPDC).X));
                    }
                }
            }
            else
            {
                // The container's left snaps the same way as a new container, so a left of 57
                // snaps to 60, minus 3, and stays 57.
                double curX = GetPointDotShiftPosition(Canvas.GetLeft(CurrentPDC)) - leftShift;
                if ((int)curX > -5)
                {
                    ClosePopup();
                    Canvas.SetLeft(CurrentPDC, GetPointDotShiftPosition(Canvas.GetLeft(CurrentPDC)) - leftShift);
                    // LeftPosition and RightPosition are not kept current during the drag; they
                    // are refreshed here before the merge checks read them.
                    CurrentPDC.LeftPosition = Canvas.GetLeft(CurrentPDC);
                    CurrentPDC.RightPosition = CurrentPDC.LeftPosition + CurrentPDC.DotsContainerCanvas.Width;
                    UnionPointContainersDots();
                }
            }
            isMoved = false;
        }

        /// <summary>
        /// Stores the start point for delta dragging, arms doDrag and lifts this container above
        /// the others.
        /// </summary>
        private void pdc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PrevPDC = CurrentPDC;
            CurrentPDC = (DotsContainer)sender;
            pointDotP = e.GetPosition(PointDotsParentCanvas);
            doDrag = true;
            UpdatePointContainerZindex();
        }

        /// <summary>
        /// Delete removes the whole container when it has one dot. Otherwise it removes any dot
        /// except the one at left 0 and shrinks the container to the rightmost remaining dot plus
        /// 17.
        /// </summary>
        private void pd_KeyDown(object sender, KeyEventArgs e)
        {
            CurrentPointDot = (PointDot)sender;
            CurrentPDC = Utils.FindVisualParent<DotsContainer>(sender as UIElement);
            if (e.Key == Key.Delete)
            {
                if (CurrentPDC.PointDotsList.Count == 1)
                {
                    PointDotsParentCanvas.Children.Remove(CurrentPDC);
                }
                if (CurrentPDC.PointDotsList.Count > 1 && Canvas.GetLeft(CurrentPointDot) != 0)
                {
                    CurrentPDC.DotsContainerCanvas.Children.Remove(CurrentPointDot);
                    // For example, deleting 40 from dots at 0, 20 and 40 gives width 37. Deleting
                    // 20 from 0 and 20 leaves one dot, so the placeholder at 0 gives width 17.
                    CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(GetMaxRightDot()) + 17;
                    CurrentPDC.RightPosition = CurrentPDC.LeftPosition + CurrentPDC.DotsContainerCanvas.Width;
                }
                ClosePopup();
            }
        }

        /// <summary>
        /// Ends a left click on a dot: releases capture, focuses it, then selects it and toggles
        /// the picker.
        /// </summary>
        private void pd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            CurrentPDC = Utils.FindVisualParent<DotsContainer>(sender as UIElement);
            CurrentPointDot.ReleaseMouseCapture();
            CurrentPointDot.Focus();
            // In Dpad mode, a release on the last dot of a multi-dot container leaves selection
            // and picker unchanged.
            if (IsDpad == true && CurrentPDC.PointDotsList.Count > 1 && CurrentPDC.PointDotsList.Last() == CurrentPointDot)
            {
                return;
            }
            UpdateSelection();
            if (PopupIsOpened)
            {
                ClosePopup();
            }
            else
            {
                // The picker gets the dot's absolute X: container left plus dot left.
                OpenPopup(Canvas.GetLeft(CurrentPDC)+Canvas.GetLeft(CurrentPointDot));
            }
        }

        /// <summary>
        /// Marks the current dot selected and deselects every other dot in all containers. Matching
        /// is by the GUID-based names set in AddPointDot.
        /// </summary>
        private void UpdateSelection()
        {
            CurrentPointDot.IsSelected = true;
            foreach (var item in PointDotContainersList)
            {
                foreach (var pd in item.PointDotsList)
                {
                    if (pd.Name != CurrentPointDot.Name)
                    {
                        pd.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a right drag. A moved non-anchor dot snaps to the grid, the container's edges are
        /// refreshed, a one-dot container gets its end dot, and overlaps merge.
        /// </summary>
        private void pd_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            doRightDrag = false;
            CurrentPDC = Utils.FindVisualParent<DotsContainer>(sender as UIElement);
            if (isMoved && CurrentPDC.PointDotsList.Count > 1 && Canvas.GetLeft((PointDot)sender) != 0)
            {
                double diff = GetPointDotShiftPosition(e.GetPosition(CurrentPDC).X);
                // The minimum of 10 keeps a dropped dot off the anchor at 0. For example, release
                // X 34 snaps to 30, and X 3 snaps to 0, which becomes 10.
                diff = diff >= 10 ? diff : 10;
                Canvas.SetLeft((PointDot)sender, diff);
                ((PointDot)sender).LeftPosition = Canvas.GetLeft((PointDot)sender);
                CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(GetMaxRightDot()) + 17;
                // In Dpad mode, a dot still at Rotate -1 that is no longer rightmost gets the
                // default Rotate 0, X 75, Y 0.
                if (IsDpad == true && Canvas.GetLeft((PointDot)sender) != Canvas.GetLeft(GetMaxRightDot())&&((PointDot)sender).Rotate==-1)
                {
                    ((PointDot)sender).Y = 0;
                    ((PointDot)sender).X = 75;
                    ((PointDot)sender).Rotate = 0;
                }
            }
            ((PointDot)sender).ReleaseMouseCapture();
            CurrentPDC.LeftPosition = Canvas.GetLeft(CurrentPDC);
            CurrentPDC.RightPosition = CurrentPDC.LeftPosition + CurrentPDC.DotsContainerCanvas.Width;
            // Only a drag adds the end dot; AddRightDot acts only when the container still holds
            // one dot.
            if (isMoved)
                AddRightDot();
            isMoved = false;
            UnionPointContainersDots();
        }

        /// <summary>
        /// Capture lets moves and the release reach this dot even when the pointer leaves it.
        /// </summary>
        private void pd_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((PointDot)sender).CaptureMouse();
            doRightDrag = true;
            CurrentPDC = Utils.FindVisualParent<DotsContainer>(sender as UIElement);
            UpdatePointContainerZindex();
        }

        /// <summary>
        /// During a right drag, moves a non-anchor dot to the pointer, or stretches the width of a
        /// one-dot container for AddRightDot to use.
        /// </summary>
        private void pd_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed && doRightDrag == true)
            {
                ClosePopup();
                // Within 10 of the right edge, the canvas grows by Utils.IncreaseWidth on each
                // move, so a long drag keeps extending it.
                if (e.GetPosition(PointDotsParentCanvas).X + 10 > PointDotsParentCanvas.Width)
                {
                    xWidth += Utils.IncreaseWidth;
                }
                isMoved = doRightDrag;
                if (e.GetPosition(PointDotsParentCanvas).X < PointDotsParentCanvas.Width)
                {
                    // Pointer distance from the container's left edge. Negative values, left of
                    // the container, change nothing.
                    double width = e.GetPosition(PointDotsParentCanvas).X - Canvas.GetLeft(CurrentPDC);
                    PointDot pointDot = GetMaxRightDot();
                    if (width >= 0)
                    {
                        if (CurrentPDC.PointDotsList.Count > 1)
                        {
                            if (Canvas.GetLeft((PointDot)sender) != 0)
                            {
                                Canvas.SetLeft((PointDot)sender, e.GetPosition(CurrentPDC).X);
                                // A dot dragged exactly onto 0 is removed from the container.
                                if (Canvas.GetLeft((PointDot)sender) == 0)
                                {
                                    CurrentPDC.DotsContainerCanvas.Children.Remove((PointDot)sender);
                                }
                                CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(GetMaxRightDot()) + 17;
                            }
                        }
                        else
                        {
                            CurrentPDC.DotsContainerCanvas.Width = width;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Moves the dragged container by the pointer change since the last move event, growing the
        /// canvas when its right edge nears the end.
        /// </summary>
        private void pdc_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && doDrag == true)
            {
                ClosePopup();
                CurrentPDC.CaptureMouse();
                isMoved = doDrag;
                Point pos = e.GetPosition(PointDotsParentCanvas);

                // A move is applied only while the new left stays above -5, so the container
                // cannot go past the canvas's left edge. pointDotP updates either way.
                if (Canvas.GetLeft(CurrentPDC) + pos.X - pointDotP.X > -5)
                {
                    Canvas.SetLeft(CurrentPDC, Canvas.GetLeft(CurrentPDC) + (pos.X - pointDotP.X));
                }

                if (Canvas.GetLeft(CurrentPDC) + CurrentPDC.DotsContainerCanvas.Width + 10 > PointDotsParentCanvas.Width)
                {
                    // Same growth rule as AddDotsContainer: canvas width becomes the container's
                    // right edge plus 20.
                    xWidth += Canvas.GetLeft(CurrentPDC) + CurrentPDC.DotsContainerCanvas.Width - xWidth + 20;
                }

                pointDotP = pos;
            }
        }

        /// <summary>
        /// Turns a stretched one-dot container into a two-dot span by adding a dot whose 17-wide
        /// body ends at the container's edge.
        /// </summary>
        private void AddRightDot()
        {
            if (Canvas.GetLeft(GetMaxRightDot()) == 0 && CurrentPDC.PointDotsList.Count == 1)
            {
                // Width minus 17, snapped, with minimum 10. For example, width 64 gives 47, which
                // snaps to 50, and the container ends at 67.
                double diff = CurrentPDC.DotsContainerCanvas.Width - 17;
                diff = GetPointDotShiftPosition(diff);
                diff = diff >= 10 ? diff : 10;

                AddPointDot(CurrentPDC, diff);
                PrevPointDot = CurrentPointDot;
                CurrentPointDot = GetMaxRightDot();
                CurrentPointDot.LeftPosition = Canvas.GetLeft(CurrentPointDot);
                CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(GetMaxRightDot()) + 17;
                CurrentPDC.RightPosition = CurrentPDC.LeftPosition + CurrentPDC.DotsContainerCanvas.Width;
                // In Dpad mode the new rightmost dot takes Rotate -1, X 75, Y 75, replacing the
                // defaults AddPointDot set, and the picker stays closed.
                if(IsDpad)
                {
                    CurrentPointDot.X = 75;
                    CurrentPointDot.Y = 75;
                    CurrentPointDot.Rotate = -1;
                }
                
                if (!IsDpad)
                {
                    OpenPopup(Canvas.GetLeft(CurrentPDC) + Canvas.GetLeft(CurrentPointDot));
                }
            }
        }

        /// <summary>
        /// Returns the dot of CurrentPDC with the greatest left. With fewer than two dots it
        /// returns a new detached PointDot at left 0, so callers mostly compare only its left.
        /// </summary>
        private PointDot GetMaxRightDot()
        {
            var result = new PointDot();
            Canvas.SetLeft(result, 0);
            if (CurrentPDC.PointDotsList.Count > 1)
            {
                foreach (PointDot pd in CurrentPDC.PointDotsList)
                {
                    // The placeholder at 0 is the starting value, and on ties the first dot found
                    // with the largest left wins.
                    if (Canvas.GetLeft(pd) > Canvas.GetLeft(result))
                    {
                        result = pd;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Puts CurrentPDC at z-index 101 and all other containers at 100, so the active container
        /// draws on top. Containers are matched by name.
        /// </summary>
        private void UpdatePointContainerZindex()
        {
            if (CurrentPDC != null)
            {
                Canvas.SetZIndex(CurrentPDC, 101);
                foreach (DotsContainer pdc in PointDotContainersList)
                {
                    if (pdc.Name != CurrentPDC.Name)
                    {
                        Canvas.SetZIndex(pdc, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Compares CurrentPDC with every other container and merges overlapping pairs. Right edges
        /// use RightPosition minus 8.5, half a 17-wide dot, so the centre of each container's last
        /// dot counts.
        /// </summary>
        private void UnionPointContainersDots()
        {
            if (CurrentPDC != null)
            {
                int count = PointDotContainersList.Count - 1;
                // Goes backwards, reading a fresh snapshot on each pass, because merges remove
                // containers from the canvas.
                for (int i = count; i >= 0; i--)
                {
                    DotsContainer pdc = PointDotContainersList[i];
                    if (CurrentPDC.Name != pdc.Name)
                    {
                        if (pdc.LeftPosition > CurrentPDC.LeftPosition && pdc.LeftPosition < CurrentPDC.RightPosition - 8.5 && (pdc.RightPosition - 8.5) >= (CurrentPDC.RightPosition - 8.5))
                        {
                            // The other container starts inside the current one and reaches at
                            // least as far. The current container extends over it, takes its dots
                            // and stays current.
                            MergePointDotContainers(CurrentPDC, pdc);
                            PointDotsParentCanvas.Children.Remove(pdc);
                        }
                        else if (CurrentPDC.LeftPosition > pdc.LeftPosition && CurrentPDC.LeftPosition < pdc.RightPosition - 8.5 && CurrentPDC.RightPosition - 8.5 > pdc.RightPosition - 8.5)
                        {
                            // The current container starts inside the other and reaches past it.
                            // Its dots go into the other container, which becomes current.
                            MergePointDotContainers(pdc, CurrentPDC);
                            PointDotsParentCanvas.Children.Remove(CurrentPDC);
                            CurrentPDC = pdc;
                        }
                        else if(CurrentPDC.LeftPosition <= pdc.LeftPosition && CurrentPDC.RightPosition - 8.5>pdc.RightPosition- 8.5)
                        {
                            // The current container encloses pdc. Each dot of pdc is re-based by
                            // the gap between the two left edges and then copied into the current
                            // container, unless a dot already stands there.
                            double diff = pdc.LeftPosition - CurrentPDC.LeftPosition;
                            foreach (var item in pdc.PointDotsList)
                            {
                                if (!IsExistDot(CurrentPDC, Canvas.GetLeft(item) + diff))
                                    AddPointDot(CurrentPDC, Canvas.GetLeft(item) + diff, item.X, item.Y, item.Rotate,false);
                            }
                            PointDotsParentCanvas.Children.Remove(pdc);
                        }
                        else if (CurrentPDC.LeftPosition >= pdc.LeftPosition && CurrentPDC.RightPosition - 8.5 <= pdc.RightPosition - 8.5)
                        {

                            double diff = CurrentPDC.LeftPosition - pdc.LeftPosition;
                            // Both remaining branches cover one container lying wholly inside the
                            // other. Here the stationary container pdc encloses the current one,
                            // so the current dots are re-based by diff and copied into pdc where
                            // none stands yet. For example, current Left 120 and pdc Left 100 give
                            // diff 20, so a dot at 30 lands at 50.
                            foreach (var item in CurrentPDC.PointDotsList)
                            {
                                if (!IsExistDot(pdc, Canvas.GetLeft(item) + diff))
                                    AddPointDot(pdc, Canvas.GetLeft(item) + diff, item.X, item.Y, item.Rotate,false);
                            }
                            PointDotsParentCanvas.Children.Remove(CurrentPDC);
                            CurrentPDC = pdc;
                        }
                    }
                }
                // Restores the Dpad rule after merging: the rightmost dot has Rotate -1 with X and
                // Y 75, and any other dot still at -1 becomes Rotate 0, X 75, Y 0.
                if (IsDpad == true)
                {
                    PointDot pointDot = GetMaxRightDot();
                    foreach (var item in CurrentPDC.PointDotsList)
                    {
                        if (item.Name != pointDot.Name && item.Rotate == -1)
                        {
                            item.X = 75;
                            item.Y = 0;
                            item.Rotate = 0;
                        }
                    }
                    pointDot.Rotate = -1;
                    pointDot.Y = pointDot.X = 75;
                }
                UpdatePointContainerZindex();
            }
        }

        /// <summary>
        /// Extends source to end where result ends, then copies result's dots shifted by result's
        /// offset inside source, skipping positions already taken.
        /// </summary>
        private void MergePointDotContainers(DotsContainer source, DotsContainer result)
        {
            // For example, source left 100 and width 57 with result left 140 and width 37 give
            // overlap 17 and extension 20. Source becomes 77 wide, offset 40, so result's dot at
            // 20 lands at 60, still absolute 160.
            double diff1 = Canvas.GetLeft(source) + (source.DotsContainerCanvas.Width) - Canvas.GetLeft(result);
            double diff2 = result.DotsContainerCanvas.Width - diff1;
            source.DotsContainerCanvas.Width = source.DotsContainerCanvas.Width + diff2;
            source.RightPosition = source.LeftPosition + source.DotsContainerCanvas.Width;
            double diff3 = source.DotsContainerCanvas.Width - result.DotsContainerCanvas.Width;
            // AddPointDot makes each copied dot current and selected, so the last copied dot ends
            // up selected.
            foreach (var item in result.PointDotsList)
            {
                if (!IsExistDot(source, Canvas.GetLeft(item) + diff3))
                {
                    AddPointDot(source, Canvas.GetLeft(item) + diff3, item.X, item.Y, item.Rotate, false);
                }
            }
        }

        /// <summary>
        /// Checks for a dot at exactly this left by comparing LeftPosition; any differing value
        /// counts as a free spot.
        /// </summary>
        private bool IsExistDot(DotsContainer container, double left)
        {
            foreach (PointDot item in container.PointDotsList)
            {
                if (item.LeftPosition == left)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Truncates toward zero and rounds to tens: remainders up to 5 go down, 6 to 9 go up. For
        /// example, 45 gives 40, 46 gives 50, 47.9 gives 50 and -7 gives 0.
        /// </summary>
        private int GetPointDotShiftPosition(double currentX)
        {
            int xV = (int)currentX;
            if (xV % 10 <= 5)
            {
                return ((int)currentX / 10) * 10;
            }
            return ((int)currentX / 10) * 10 + 10;
        }

        /// <summary>
        /// Shows the picker 82 units left of the given absolute X, or at 0 when that would be 20 or
        /// less. For example, 150 gives 68 and 90 gives 0. The picker is loaded with the current
        /// dot's X and Y.
        /// </summary>
        private void OpenPopup(double left)
        {
            if (left - 82 > 20)
            {
                Canvas.SetLeft(directionalPicker, left - 82);
            }
            else
            {
                Canvas.SetLeft(directionalPicker, 0);
            }


            directionalPicker.AdornerElement.IsAdornerVisible = true;
            directionalPicker.Visibility = System.Windows.Visibility.Visible;
            directionalPicker.X = CurrentPointDot.X;
            directionalPicker.Y = CurrentPointDot.Y;
            PopupIsOpened = true;
        }
        /// <summary>
        /// Hides the picker and its adorner and clears PopupIsOpened. The constructor calls it
        /// before the picker is on the canvas, so it starts hidden.
        /// </summary>
        public void ClosePopup()
        {
            directionalPicker.AdornerElement.IsAdornerVisible = false;
            directionalPicker.Visibility = System.Windows.Visibility.Hidden;
            PopupIsOpened = false;
        }
    }
}
