/*
 * Lets the user place trigger markers on a horizontal canvas. A left click on empty canvas creates
 * a container snapped to a 10-unit grid, and a left click inside a container adds a dot to it.
 * Dragging a container with the left button moves it; dragging a dot with the right button moves
 * that dot or stretches the container. The mouse handlers share the current container and dot, the
 * drag flags, isMoved and the last drag point, so each down handler must run before its move and
 * up handlers. A finished drag snaps positions to the grid and merges overlapping containers, and
 * clicking a dot toggles a slider popup that edits the selected dot's value.
 */
namespace TimelineEditor
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;

    /// <summary>
    /// Interaction logic for TriggerMarkers.xaml
    /// </summary>
    public partial class TriggerMarkers : UserControl
    {
        /// <summary>
        /// Subtracted from snapped container positions, so a click snapped to X 30 places the
        /// container at 29.
        /// </summary>
        private const double leftShift = 1;
        /// <summary>
        /// Set by a container's left-button-down and cleared on its left-button-up; pdc_MouseMove
        /// only moves the container while it is set.
        /// </summary>
        private bool doDrag;
        /// <summary>
        /// Set by a dot's right-button-down and cleared on its right-button-up; pd_MouseMove only
        /// acts while it is set.
        /// </summary>
        private bool doRightDrag;
        /// <summary>
        /// Set by either move handler during a drag; the up handlers read it to tell a click from a
        /// drag, then reset it to false.
        /// </summary>
        private bool isMoved;
        /// <summary>
        /// Container that most handlers act on; GetMaxRightDot reads it, so it must be assigned
        /// before that call, and merging may replace it with the surviving container.
        /// </summary>
        private DotsContainer CurrentPDC;
        private DotsContainer PrevPDC;
        private Dot CurrentPointDot;
        private Dot PrevPointDot;
        /// <summary>
        /// Mirrors the popup state set by OpenPopup and ClosePopup; a left-button-up on a dot
        /// toggles the popup based on it.
        /// </summary>
        public bool PopupIsOpened;
        /// <summary>
        /// Popup whose Slider writes into CurrentPointDot.SliderValue; the constructor adds it to
        /// DotsParentCanvas, where it sits beside the containers.
        /// </summary>
        public TriggerIntensity triggerIntensity = new TriggerIntensity();

        public TriggerMarkers()
        {
            this.InitializeComponent();

            // Lets the control take keyboard focus, so Focus() in ParentCanvas_MouseLeftButtonDown
            // can move focus off a dot.
            this.Focusable = true;

            // Negative margin places the popup up and to the left of the Canvas.Left that
            // OpenPopup gives it.
            this.triggerIntensity.Margin = new Thickness(-20, -55, 0, 0);

            // Keeps the popup above the containers, which use Z indexes 100 to 103.
            Panel.SetZIndex(this.triggerIntensity, 200);

            this.triggerIntensity.Slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(this.Slider_ValueChanged);
            this.triggerIntensity.Focusable = false;

            this.DotsParentCanvas.Children.Add(this.triggerIntensity);

            // The popup starts collapsed until a dot is clicked.
            this.ClosePopup();
        }

        /// <summary>
        /// Any change runs xWidthPropertyChanged, which resizes DotsParentCanvas; the add and drag
        /// paths grow this value whenever content nears the right edge.
        /// </summary>
        public double xWidth
        {
            get { return (double)GetValue(xWidthProperty); }
            set { SetValue(xWidthProperty, value); }
        }

        // You can hook a callback method here for when the value of the property has changed
        private static void xWidthPropertyChanged(DependencyObject d,
          DependencyPropertyChangedEventArgs e)
        {
            // The event is raised only when it has subscribers, but the canvas is resized in every
            // case.
            if (d is TriggerMarkers p && p.WidthChanged != null)
            {
                WidthChangedEventArgs args = new WidthChangedEventArgs((double)e.NewValue);
                p.WidthChanged(p, args);
            }
            ((TriggerMarkers)d).p_WidthChanged(e);
        }

        private void p_WidthChanged(DependencyPropertyChangedEventArgs e)
        {
            // Every right-edge check in the class compares against DotsParentCanvas.Width, so it
            // sees the grown width from this point on.
            this.DotsParentCanvas.Width = (double)e.NewValue;
        }

        // Register the property as part of the Xamlspace.
        public static readonly DependencyProperty xWidthProperty =
      DependencyProperty.Register("xWidth", typeof(double),
      typeof(TriggerMarkers), new PropertyMetadata(new PropertyChangedCallback(xWidthPropertyChanged)));

        // Declare the event (you can do this inside or outside the class).
        public event WidthChangedHandler WidthChanged;

        // Define the delegate signature – this is the prototype for the
        // event handlers that you will add to handle the event.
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
        /// Walks backwards so removing a child does not shift the indexes still to be visited; the
        /// popup is not removed, only hidden.
        /// </summary>
        public void ClearMarkers()
        {
            for (int i = this.DotsParentCanvas.Children.Count - 1; i >= 0; i--)
            {
                if (this.DotsParentCanvas.Children[i].GetType() == typeof(DotsContainer))
                {
                    DotsContainer p = (DotsContainer)this.DotsParentCanvas.Children[i];
                    this.DotsParentCanvas.Children.Remove(p);
                }
            }

            this.triggerIntensity.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Builds a new list on each read, holding only children whose exact type is DotsContainer,
        /// so the popup and any subclass are left out; loops that remove containers read it again
        /// on each access.
        /// </summary>
        public List<DotsContainer> DotContainersList
        {
            get
            {
                List<DotsContainer> _dotsContainersList = new List<DotsContainer>();
                foreach (UIElement child in this.DotsParentCanvas.Children)
                {
                    if (child.GetType() == typeof(DotsContainer))
                    {
                        _dotsContainersList.Add((DotsContainer)child);
                    }
                }

                return _dotsContainersList;
            }
        }

        /// <summary>
        /// Parent-canvas mouse position from the previous container drag step; each move shifts the
        /// container by the distance from this point.
        /// </summary>
        private Point pointDotP;
        
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            double currentValue = e.NewValue;
            // Writes to whichever dot is current; OpenPopup loads that dot's value into the
            // slider, so opening the popup writes the same value back.
            this.CurrentPointDot.SliderValue = currentValue;
        }

        private void ParentCanvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Hit-tests at the clicked X but at the top edge of the container row, so a click
            // above or below an existing container still counts as hitting it.
            Point pointDot = e.GetPosition(this.DotsParentCanvas);
            Point point = new Point(pointDot.X, ((this.DotsParentCanvas.Height / 2) - 6.5));

            HitTestResult result = VisualTreeHelper.HitTest(this.DotsParentCanvas, point);
            if (result != null)
            {
                string _hitTestResultName = (result.VisualHit as FrameworkElement).Name;
                // Only a hit on the bare canvas, with no container at that X, creates a container.
                if (_hitTestResultName == "DotsParentCanvas")
                {
                    TimelineEditorControl tc = Utils.GetTimeLineEditor(this.Parent);
                    // While a popup is open in the timeline editor, the click only closes it and
                    // adds nothing.
                    if (tc.IsOpenedPopup)
                    {
                        this.Focus();
                        tc.ClosePopups();
                    }
                    else
                    {
                        // For example, X 37 snaps to 40 and, less leftShift, the container lands
                        // at 39.
                        this.AddDotsContainer(this.GetPointDotShiftPosition(e.GetPosition(this.DotsParentCanvas).X) - leftShift, false);
                    }
                }
            }
        }

        /// <summary>
        /// Creates a 13-wide container holding one dot at left 0 and adds it to the canvas. With
        /// byFrames, leftPosition is a frame index: frame 4 gives 4 * 10 - 1.5 = 38.5. Otherwise it
        /// is already a canvas X.
        /// </summary>
        public DotsContainer AddDotsContainer(double leftPosition, bool byFrames)
        {
            DotsContainer pdc = new DotsContainer();
            pdc.Name = "dotcontainer_" + Guid.NewGuid().ToString().Replace("-", string.Empty);

            pdc.MouseMove += this.pdc_MouseMove;
            pdc.MouseLeftButtonDown += this.pdc_MouseLeftButtonDown;
            pdc.MouseLeftButtonUp += this.pdc_MouseLeftButtonUp;

            // The size 13 matches the "+ 13" widths and the 6.5 half-width used for centring and
            // overlap tests.
            pdc.xHeight = pdc.xWidth = 13;

            // The first dot sits at left 0; Delete, right-drag and snapping all treat a dot at 0
            // as the fixed first dot. AddDot also makes it the current, selected dot.
            this.AddDot(pdc, 0d, 100, false);

            if (byFrames)
            {
                Canvas.SetLeft(pdc, (leftPosition * 10) - 1.5f);
                pdc.LeftPosition = Canvas.GetLeft(pdc);

                // Grows the canvas so it extends 20 past the container's left. Example: left 498.5
                // with width 500 gives 508.5 > 500, so xWidth becomes 500 + (498.5 - 500 + 20) =
                // 518.5.
                if (Canvas.GetLeft(pdc) + 10 > this.DotsParentCanvas.Width)
                {
                    this.xWidth += Canvas.GetLeft(pdc) - this.xWidth + 20;
                }
            }
            else
            {
                Canvas.SetLeft(pdc, leftPosition);
                pdc.LeftPosition = leftPosition;
            }

            // Centres the 13-high container vertically.
            Canvas.SetTop(pdc, (this.DotsParentCanvas.Height / 2) - 6.5);
            Panel.SetZIndex(pdc, 103);
            // UnionPointContainersDots compares these cached positions, not the live Canvas
            // values, so they must be refreshed whenever the left edge or width changes.
            pdc.RightPosition = pdc.LeftPosition + pdc.DotsContainerCanvas.Width;
            this.DotsParentCanvas.Children.Add(pdc);

            return pdc;
        }

        /// <summary>
        /// Adds a dot to the container's canvas, wires its handlers, and makes it the focused, sole
        /// selected dot. With byFrames, left is a frame index made relative to the container: frame
        /// 6 in a container at 38.5 gives 60 - 1.5 - 38.5 = 20.
        /// </summary>
        public void AddDot(DotsContainer pdc, double left, double sliderValue = 100, bool byFrames = false)
        {
            Dot pd = new Dot();
            pd.Name = "dot_" + Guid.NewGuid().ToString().Replace("-", string.Empty);
            pd.Focusable = true;
            pd.SliderValue = sliderValue;

            pd.MouseMove += this.pd_MouseMove;
            pd.MouseRightButtonDown += this.pd_MouseRightButtonDown;
            pd.MouseRightButtonUp += this.pd_MouseRightButtonUp;
            pd.MouseLeftButtonUp += this.pd_MouseLeftButtonUp;
            pd.MouseLeftButtonDown += this.pd_MouseLeftButtonDown;
            pd.LostFocus += this.pd_LostFocus;
            pd.KeyDown += this.pd_KeyDown;

            Panel.SetZIndex(pd, 203);

            if (byFrames)
            {
                Canvas.SetLeft(pd, (left * 10) - 1.5f - Canvas.GetLeft(pdc));
                pd.LeftPosition = Canvas.GetLeft(pd);

                // Same canvas growth as in AddDotsContainer, using the dot's absolute X (container
                // left plus dot left).
                if (Canvas.GetLeft(pdc) + Canvas.GetLeft(pd) + 10 > this.DotsParentCanvas.Width)
                {
                    this.xWidth += Canvas.GetLeft(pdc) + Canvas.GetLeft(pd) - this.xWidth + 20;
                }
            }
            else
            {
                Canvas.SetLeft(pd, left);
                pd.LeftPosition = left;
            }

            pdc.DotsContainerCanvas.Children.Add(pd);

            // CurrentPDC is set first because GetMaxRightDot reads it; the container then widens
            // to reach its rightmost dot plus 13. Without byFrames, the width is left to the
            // caller.
            if (byFrames)
            {
                this.CurrentPDC = pdc;
                pdc.DotsContainerCanvas.Width = Canvas.GetLeft(this.GetMaxRightDot()) + 13;
                pdc.RightPosition = pdc.LeftPosition + pdc.DotsContainerCanvas.Width;
            }

            // Focus lets a Delete key reach pd_KeyDown, and UpdateSelection clears the flag on
            // every other dot.
            this.CurrentPointDot = pd;
            this.CurrentPointDot.IsSelected = true;
            this.CurrentPointDot.Focus();
            this.UpdateSelection();
        }

        /// <summary>
        /// Deselects the current dot, which may not be the sender, and hides the popup.
        /// </summary>
        private void pd_LostFocus(object sender, RoutedEventArgs e)
        {
            this.CurrentPointDot.IsSelected = false;
            this.ClosePopup();
        }

        /// <summary>
        /// Moves mouse capture from the container to the dot, so the matching button-up is raised
        /// on the dot.
        /// </summary>
        private void pd_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.PrevPointDot = this.CurrentPointDot;
            this.CurrentPointDot = (Dot)sender;
            this.CurrentPDC = Utils.FindVisualParent<DotsContainer>((UIElement)sender);
            this.CurrentPDC.ReleaseMouseCapture();
            this.CurrentPointDot.CaptureMouse();
        }

        /// <summary>
        /// Ends a container press. Without movement, it is a click that may add a dot at the
        /// snapped X inside the container. After a drag, the container snaps to the grid and is
        /// merged with any container it now overlaps.
        /// </summary>
        private void pdc_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CurrentPDC = (DotsContainer)sender;
            this.doDrag = false;
            this.CurrentPDC.ReleaseMouseCapture();

            if (!this.isMoved)
            {
                Point point = e.GetPosition(this.CurrentPDC);
                Point mPoint = new Point(point.X, e.GetPosition(this.CurrentPDC).Y);

                HitTestResult result = VisualTreeHelper.HitTest(this.CurrentPDC, mPoint);

                if (result != null)
                {
                    string _hitTestResultName = (result.VisualHit as FrameworkElement).Name;

                    // Hits on an element named Grid, or on a Path or Ellipse shape, add nothing;
                    // any other hit adds a dot.
                    if (_hitTestResultName != "Grid" && result.VisualHit.GetType() != typeof(System.Windows.Shapes.Path)
                        && result.VisualHit.GetType() != typeof(System.Windows.Shapes.Ellipse))
                    {
                        this.AddDot(this.CurrentPDC, this.GetPointDotShiftPosition(e.GetPosition(this.CurrentPDC).X), 100, false);
                    }
                }
            }
            else
            {
                // Example: a container dragged to 43.2 truncates to 43, snaps down to 40, and
                // lands at 39 after leftShift.
                double tmpLeft = this.GetPointDotShiftPosition(Canvas.GetLeft(this.CurrentPDC)) - leftShift;

                if (tmpLeft > -5)
                {
                    Canvas.SetLeft(this.CurrentPDC, this.GetPointDotShiftPosition(Canvas.GetLeft(this.CurrentPDC)) - leftShift);
                    this.CurrentPDC.LeftPosition = Canvas.GetLeft(this.CurrentPDC);
                    this.CurrentPDC.RightPosition = this.CurrentPDC.LeftPosition + this.CurrentPDC.DotsContainerCanvas.Width;
                    this.UnionPointContainersDots();
                }
            }

            // Reset so the next press starts out as a click.
            this.isMoved = false;
        }

        /// <summary>
        /// Starts a container drag from the current pointer position and raises this container
        /// above the others.
        /// </summary>
        private void pdc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.PrevPDC = this.CurrentPDC;
            this.CurrentPDC = (DotsContainer)sender;
            this.pointDotP = e.GetPosition(this.DotsParentCanvas);
            this.doDrag = true;
            this.UpdatePointContainerZindex();
        }

        /// <summary>
        /// Delete on a container's only dot removes the whole container. Otherwise a dot away from
        /// left 0 is removed and the container shrinks to the remaining rightmost dot plus 13. The
        /// first dot at 0 stays while others remain.
        /// </summary>
        private void pd_KeyDown(object sender, KeyEventArgs e)
        {
            this.CurrentPointDot = (Dot)sender;
            this.CurrentPDC = Utils.FindVisualParent<DotsContainer>((UIElement)sender);

            if (e.Key == Key.Delete)
            {
                if (this.CurrentPDC.DotsList.Count == 1)
                {
                    this.DotsParentCanvas.Children.Remove(this.CurrentPDC);
                }

                if (this.CurrentPDC.DotsList.Count > 1 && Canvas.GetLeft(this.CurrentPointDot) != 0)
                {
                    this.CurrentPDC.DotsContainerCanvas.Children.Remove(this.CurrentPointDot);
                    this.CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(this.GetMaxRightDot()) + 13;
                    this.CurrentPDC.RightPosition = this.CurrentPDC.LeftPosition + this.CurrentPDC.DotsContainerCanvas.Width;
                }
            }
        }

        /// <summary>
        /// A click on a dot focuses and selects it, then toggles the popup at the dot's absolute X
        /// (container left plus dot left).
        /// </summary>
        private void pd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.CurrentPDC = Utils.FindVisualParent<DotsContainer>((UIElement)sender);
            this.CurrentPointDot.ReleaseMouseCapture();
            this.CurrentPointDot.Focus();
            this.UpdateSelection();

            if (this.PopupIsOpened)
            {
                this.ClosePopup();
            }
            else
            {
                this.OpenPopup(Canvas.GetLeft(this.CurrentPDC) + Canvas.GetLeft(this.CurrentPointDot));
            }
        }

        /// <summary>
        /// Names come from a fresh Guid, so comparing names picks out the one current dot.
        /// </summary>
        private void UpdateSelection()
        {
            this.CurrentPointDot.IsSelected = true;

            foreach (DotsContainer dc in this.DotContainersList)
            {
                foreach (Dot pd in dc.DotsList)
                {
                    if (pd.Name != this.CurrentPointDot.Name)
                    {
                        pd.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a right drag. A moved dot other than the first is snapped and kept at 10 or more,
        /// so it never lands on the first dot at 0: X 4 snaps to 0 and becomes 10. Positions are
        /// then refreshed, a stretched single-dot container gets its second dot, and overlaps are
        /// merged.
        /// </summary>
        private void pd_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            this.doRightDrag = false;
            this.CurrentPDC = Utils.FindVisualParent<DotsContainer>((UIElement)sender);

            if (this.isMoved && this.CurrentPDC.DotsList.Count > 1 && Canvas.GetLeft((Dot)sender) != 0)
            {
                double p = this.GetPointDotShiftPosition(e.GetPosition(this.CurrentPDC).X);
                p = (p >= 10) ? p : 10;
                Canvas.SetLeft((Dot)sender, p);
                ((Dot)sender).LeftPosition = Canvas.GetLeft((Dot)sender);
                this.CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(this.GetMaxRightDot()) + 13;
            }

            ((Dot)sender).ReleaseMouseCapture();
            this.CurrentPDC.LeftPosition = Canvas.GetLeft(this.CurrentPDC);
            this.CurrentPDC.RightPosition = this.CurrentPDC.LeftPosition + this.CurrentPDC.DotsContainerCanvas.Width;

            if (this.isMoved)
                this.AddRightDot();
            this.isMoved = false;

            this.UnionPointContainersDots();
        }

        /// <summary>
        /// Turns the width stretched by pd_MouseMove on a single-dot container into a second dot.
        /// Example: width 57 gives 57 - 13 = 44, which snaps to 40. GetMaxRightDot returns its
        /// left-0 placeholder when only one dot exists, so the count decides.
        /// </summary>
        private void AddRightDot()
        {
            if (Canvas.GetLeft(this.GetMaxRightDot()) == 0 && this.CurrentPDC.DotsList.Count == 1)
            {
                double p = this.GetPointDotShiftPosition(this.CurrentPDC.DotsContainerCanvas.Width - 13);
                p = (p >= 10) ? p : 10;

                this.AddDot(this.CurrentPDC, p);
                // With two dots present, GetMaxRightDot now returns the new dot rather than its
                // placeholder.
                this.CurrentPointDot = this.GetMaxRightDot();
                this.CurrentPointDot.LeftPosition = Canvas.GetLeft(this.CurrentPointDot);
                this.CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(this.GetMaxRightDot()) + 13;
                this.CurrentPDC.RightPosition = this.CurrentPDC.LeftPosition + this.CurrentPDC.DotsContainerCanvas.Width;
                this.OpenPopup(Canvas.GetLeft(this.CurrentPDC) + Canvas.GetLeft(this.CurrentPointDot));
            }
        }

        /// <summary>
        /// Capturing the mouse keeps move and up events on this dot even when the pointer leaves
        /// it.
        /// </summary>
        private void pd_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ((Dot)sender).CaptureMouse();
            this.doRightDrag = true;
            this.CurrentPDC = Utils.FindVisualParent<DotsContainer>((UIElement)sender);
            this.UpdatePointContainerZindex();
        }

        /// <summary>
        /// During a right drag, grows the canvas by Utils.IncreaseWidth once the pointer is within
        /// 10 of the right edge. Inside the canvas and right of the container's left, a non-first
        /// dot follows the pointer unsnapped and the container resizes. A single-dot container
        /// instead stretches its width to the pointer.
        /// </summary>
        private void pd_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.RightButton == MouseButtonState.Pressed && this.doRightDrag)
            {
                this.ClosePopup();

                if (e.GetPosition(this.DotsParentCanvas).X + 10 > this.DotsParentCanvas.Width)
                {
                    this.xWidth += Utils.IncreaseWidth;
                }

                this.isMoved = this.doRightDrag;
                if (e.GetPosition(this.DotsParentCanvas).X < this.DotsParentCanvas.Width)
                {
                    double currentX = e.GetPosition(this.DotsParentCanvas).X - Canvas.GetLeft(this.CurrentPDC);
                    this.GetMaxRightDot();

                    if (currentX >= 0)
                    {
                        if (this.CurrentPDC.DotsList.Count > 1)
                        {
                            if (Canvas.GetLeft((Dot)sender) != 0)
                            {
                                Canvas.SetLeft((Dot)sender, e.GetPosition(this.CurrentPDC).X);
                                if (Canvas.GetLeft((Dot)sender) == 0)
                                {
                                    this.CurrentPDC.DotsContainerCanvas.Children.Remove((Dot)sender);
                                }

                                this.CurrentPDC.DotsContainerCanvas.Width = Canvas.GetLeft(this.GetMaxRightDot()) + 13;
                            }
                        }
                        else
                        {
                            this.CurrentPDC.DotsContainerCanvas.Width = currentX;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the container by the pointer travel since the last step, refusing any left at or
        /// below -5, and grows the canvas to the container's right edge plus 20 when it comes
        /// within 10 of the edge.
        /// </summary>
        private void pdc_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && this.doDrag)
            {
                this.ClosePopup();
                this.CurrentPDC.CaptureMouse();

                this.isMoved = this.doDrag;

                Point point = e.GetPosition(this.DotsParentCanvas);

                if (Canvas.GetLeft(this.CurrentPDC) + (point.X - this.pointDotP.X) > -5)
                {
                    Canvas.SetLeft(this.CurrentPDC, Canvas.GetLeft(this.CurrentPDC) + (point.X - this.pointDotP.X));
                }

                if (Canvas.GetLeft(this.CurrentPDC) + this.CurrentPDC.DotsContainerCanvas.Width + 10 > this.DotsParentCanvas.Width)
                {
                    this.xWidth += Canvas.GetLeft(this.CurrentPDC) + this.CurrentPDC.DotsContainerCanvas.Width - this.xWidth + 20;
                }

                this.pointDotP = point;
            }
        }

        /// <summary>
        /// Finds the dot in CurrentPDC with the largest Canvas.Left. The search starts from a new,
        /// unattached Dot at 0, so with one dot, or none right of 0, that placeholder is returned
        /// and callers compute a width of 0 + 13.
        /// </summary>
        private Dot GetMaxRightDot()
        {
            Dot pMax = new Dot();
            Canvas.SetLeft(pMax, 0);

            if (this.CurrentPDC.DotsList.Count > 1)
            {
                foreach (Dot point in this.CurrentPDC.DotsList)
                {
                    if (Canvas.GetLeft(point) > Canvas.GetLeft(pMax))
                    {
                        pMax = point;
                    }
                }
            }

            return pMax;
        }

        /// <summary>
        /// The active container gets 101 and the others 100; a new container keeps 103 until the
        /// next reordering.
        /// </summary>
        private void UpdatePointContainerZindex()
        {
            if (this.CurrentPDC != null)
            {
                Panel.SetZIndex(this.CurrentPDC, 101);

                foreach (DotsContainer otherPdc in this.DotContainersList)
                {
                    if (otherPdc.Name != this.CurrentPDC.Name)
                    {
                        Panel.SetZIndex(otherPdc, 100);
                    }
                }
            }
        }

        /// <summary>
        /// Compares the current container with each other one by cached positions, with right edges
        /// reduced by 6.5. If the other starts inside and ends further right, its dots merge into
        /// the current one; the reverse case merges the current one into it. If one covers the
        /// other, the inner one's dots are copied across and the inner one is removed; a removed
        /// current is replaced by the survivor.
        /// </summary>
        private void UnionPointContainersDots()
        {
            if (this.CurrentPDC != null)
            {
                for (int i = this.DotContainersList.Count - 1; i >= 0; i--)
                {
                    DotsContainer otherPdc = this.DotContainersList[i];
                    if (this.CurrentPDC.Name != otherPdc.Name)
                    {
                        // a|bc|d
                        if (otherPdc.LeftPosition > this.CurrentPDC.LeftPosition && otherPdc.LeftPosition < this.CurrentPDC.RightPosition - 6.5 &&
                            otherPdc.RightPosition - 6.5 >= this.CurrentPDC.RightPosition - 6.5)
                        {
                            this.MergePointDotContainers(this.CurrentPDC, otherPdc);
                            this.DotsParentCanvas.Children.Remove(otherPdc);
                        }
                        else if (this.CurrentPDC.LeftPosition > otherPdc.LeftPosition && this.CurrentPDC.LeftPosition < otherPdc.RightPosition - 6.5 &&
                            this.CurrentPDC.RightPosition - 6.5 > otherPdc.RightPosition - 6.5)
                        {
                            this.MergePointDotContainers(otherPdc, this.CurrentPDC);
                            this.DotsParentCanvas.Children.Remove(this.CurrentPDC);
                            this.CurrentPDC = otherPdc;
                        }
                        else if (this.CurrentPDC.LeftPosition <= otherPdc.LeftPosition && this.CurrentPDC.RightPosition - 6.5 > otherPdc.RightPosition - 6.5)
                        {
                            // Offset of the inner container within the outer one; with the other
                            // at 59 and the current at 39, a dot at 10 is copied to 30.
                            double leftNewPosition = otherPdc.LeftPosition - this.CurrentPDC.LeftPosition;
                            foreach (Dot pd in otherPdc.DotsList)
                            {
                                // Skips positions already occupied, so overlapping dots are not
                                // duplicated.
                                if (!this.IsExistDot(this.CurrentPDC, Canvas.GetLeft(pd) + leftNewPosition))
                                    this.AddDot(this.CurrentPDC, Canvas.GetLeft(pd) + leftNewPosition, pd.SliderValue);
                            }

                            this.DotsParentCanvas.Children.Remove(otherPdc);
                        }
                        else if (this.CurrentPDC.LeftPosition >= otherPdc.LeftPosition && this.CurrentPDC.RightPosition - 6.5 <= otherPdc.RightPosition - 6.5)
                        {
                            double leftNewPosition = this.CurrentPDC.LeftPosition - otherPdc.LeftPosition;
                            foreach (Dot pd in this.CurrentPDC.DotsList)
                            {
                                if (!this.IsExistDot(otherPdc, Canvas.GetLeft(pd) + leftNewPosition))
                                    this.AddDot(otherPdc, Canvas.GetLeft(pd) + leftNewPosition, pd.SliderValue);
                            }

                            this.DotsParentCanvas.Children.Remove(this.CurrentPDC);
                            this.CurrentPDC = otherPdc;
                        }
                    }
                }

                this.UpdatePointContainerZindex();
            }
        }

        private void MergePointDotContainers(DotsContainer source, DotsContainer result)
        {
            // Example: source at left 0 with width 50 and result at left 30 with width 40 gives
            // overlapWidth 20 and diffWidth 20, so source grows to 70 and reaches result's
            // right edge at 30 + 40.
            double overlapWidth = Canvas.GetLeft(source) + source.DotsContainerCanvas.Width - Canvas.GetLeft(result);
            // diffWidthPoints is result's left measured within the extended source: in the example
            // above, 70 - 40 = 30, so a result dot at 10 moves to 40.
            double diffWidth = result.DotsContainerCanvas.Width - overlapWidth;

            source.DotsContainerCanvas.Width = source.DotsContainerCanvas.Width + diffWidth;
            source.RightPosition = source.LeftPosition + source.DotsContainerCanvas.Width;

            double diffWidthPoints = source.DotsContainerCanvas.Width - result.DotsContainerCanvas.Width;
            foreach (Dot pd in result.DotsList)
            {
                // Left шагов добавляется к каждой точке, если текущей точки разность между шагом и предыдущей точкой не существует
                if (!this.IsExistDot(source, Canvas.GetLeft(pd) + diffWidthPoints))
                {
                    this.AddDot(source, Canvas.GetLeft(pd) + diffWidthPoints, pd.SliderValue);
                }
            }
        }

        /// <summary>
        /// Uses exact equality on LeftPosition with no tolerance, so dots only count as duplicates
        /// at exactly the same position.
        /// </summary>
        private bool IsExistDot(DotsContainer container, double left)
        {
            foreach (Dot dot in container.DotsList)
            {
                if (dot.LeftPosition == left)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Rounds to the nearest multiple of 10 after truncating, with a remainder of 5 going down:
        /// 45 gives 40, 46 gives 50, 37.9 gives 40, and -7 gives 0.
        /// </summary>
        private int GetPointDotShiftPosition(double currentX)
        {
            int p = (int)currentX;
            return p % 10 <= 5 ? ((int)currentX / 10) * 10 : ((int)currentX / 10) * 10 + 10;
        }

        /// <summary>
        /// Places the popup 65 left of the dot's X but never below 20: X 50 gives 20, and X 200
        /// gives 135. The slider gets the dot's value before the popup shows.
        /// </summary>
        private void OpenPopup(double left)
        {
            if (left - 65 > 20)
            {
                Canvas.SetLeft(this.triggerIntensity, left - 65);
            }
            else
            {
                Canvas.SetLeft(this.triggerIntensity, 20);
            }

            this.triggerIntensity.Slider.Value = this.CurrentPointDot.SliderValue;

            this.triggerIntensity.Visibility = Visibility.Visible;
            this.PopupIsOpened = true;
        }

        public void ClosePopup()
        {
            this.triggerIntensity.Visibility = Visibility.Collapsed;
            this.PopupIsOpened = false;
        }
    }
}
