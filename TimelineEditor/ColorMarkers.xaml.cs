/*
 * Manages colored range markers on a timeline canvas and edits them with the mouse and keyboard.
 * Left-dragging a dot moves it, right-dragging stretches its width, and releasing the left button
 * toggles one shared color picker that recolors the current dot. The handlers share CurrentDot,
 * the drag flags, isMoved and the last point p. On release the dot's position or width is snapped
 * to a 10-unit grid, and UnionDots merges any overlapping dots. The xWidth dependency property
 * drives the canvas width and raises WidthChanged, and dragging past the right edge increases it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace TimelineEditor
{
    public partial class ColorMarkers
    {
        /// <summary>
        /// The dot that most handlers act on; nearly every dot event reassigns it, and UnionDots
        /// may replace it with the dot that survives a merge.
        /// </summary>
        private ColorDot CurrentDot;
        private ColorDot PrevDot;
        /// <summary>
        /// Set on left button down and cleared on left button up or mouse leave; dot_MouseMove only
        /// moves the dot while it is true.
        /// </summary>
        private bool doDrag;
        private bool doRightDrag;
        /// <summary>
        /// Becomes true once a drag actually changes something, so a button release only snaps and
        /// merges after real movement.
        /// </summary>
        private bool isMoved;
        /// <summary>
        /// Last mouse position in canvas coordinates during a left drag; each move shifts the dot
        /// by the distance from this point, then overwrites it.
        /// </summary>
        private Point p;
        /// <summary>
        /// Changes go through xWidthPropertyChanged, which raises WidthChanged and resizes
        /// ParentCanvas.
        /// </summary>
        public static readonly DependencyProperty xWidthProperty = DependencyProperty.Register("xWidth",
            typeof (double), typeof (ColorMarkers), new PropertyMetadata(xWidthPropertyChanged));

        public double xWidth
        {
            get { return (double) this.GetValue(xWidthProperty); }
            set { this.SetValue(xWidthProperty, value); }
        }

        /// <summary>
        /// Visibility flag for the picker that dot_MouseLeftButtonUp reads to toggle between
        /// opening and closing it.
        /// </summary>
        public bool PopupIsOpened;

        public class WidthChangedEventArgs : EventArgs
        {
            public WidthChangedEventArgs(double Width)
            {
                this.Width = Width;
            }

            public readonly double Width;
        }

        public delegate void WidthChangedHandler(object sender, WidthChangedEventArgs e);

        public event WidthChangedHandler WidthChanged;

        private static void xWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var MyUserControl = d as ColorMarkers;
            if (MyUserControl != null)
            {
                if (MyUserControl.WidthChanged != null)
                {
                    var args = new WidthChangedEventArgs((double) e.NewValue);
                    MyUserControl.WidthChanged(MyUserControl, args);
                }
            }
            MyUserControl.p_WidthChanged(e);
        }


        private void p_WidthChanged(DependencyPropertyChangedEventArgs e)
        {
            // The mouse handlers compare positions against ParentCanvas.Width, so keeping it equal
            // to xWidth is what makes the growth checks work.
            this.ParentCanvas.Width = (double) e.NewValue;
        }

        /// <summary>
        /// Builds a new list on every call from the canvas children whose exact type is ColorDot.
        /// Because it is a copy, UnionDots can remove children from the canvas while looping over
        /// it.
        /// </summary>
        public List<ColorDot> MarkersList
        {
            get
            {
                var _list = new List<ColorDot>();
                foreach (UIElement child in ParentCanvas.Children)
                    if (child.GetType() == typeof (ColorDot))
                        _list.Add((ColorDot) child);

                return _list;
            }
        }

        public void ClearMarkers()
        {
            // Walks the children backwards so that removing one does not shift the indices still
            // to be visited.
            var count = ParentCanvas.Children.Count - 1;
            for (var index = count; index > 0; index--)
                if (ParentCanvas.Children[index].GetType() == typeof (ColorDot))
                {
                    var dot = (ColorDot) ParentCanvas.Children[index];
                    ParentCanvas.Children.Remove(dot);
                }

            colorPicker.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// One picker shared by every dot and placed on the same canvas; its color changes are
        /// written into whichever dot is CurrentDot.
        /// </summary>
        private ColorPicker colorPicker = new ColorPicker();

        public ColorMarkers()
        {
            this.InitializeComponent();
            this.Focusable = true;
            // The negative top margin lifts the picker 140 units above the canvas top so it sits
            // over the marker row.
            this.colorPicker.Margin = new Thickness(-5.0, -140.0, 0.0, 0.0);
            CloseColorPicker();

            this.colorPicker.SelectedColorChanged += colorPicker_SelectedColorChanged;

            ParentCanvas.Children.Add(colorPicker);
        }

        private void colorPicker_SelectedColorChanged(object sender, ColorPicker.SelectedColorEventArgs e)
        {
            if (CurrentDot != null)
            {
                CurrentDot.Color = e.SelectedColor;
            }
        }

        /// <summary>
        /// Creates a dot where the empty canvas is clicked, snapped with GetShiftPosition; for
        /// example, a click at x 47 puts the dot at left 51. No dot is created if the hit visual is
        /// an Ellipse or Grid, or if a dot already starts at the snapped x. If the timeline editor
        /// reports an open popup, the click only closes popups.
        /// </summary>
        private void ParentCanvas_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The hit test uses the fixed y 15.5, the Top every dot gets, so a click at any height
            // tests the dot row at that x.
            var x = new Point(e.GetPosition(this.ParentCanvas).X, 15.5);
            var hitResults = VisualTreeHelper.HitTest(this.ParentCanvas, x);
            if (hitResults != null)
            {
                if (e.GetPosition(this.ParentCanvas).Y > 0.0)
                {
                    var ElementName = hitResults.VisualHit.GetType().Name;
                    if (ElementName != "Ellipse" && ElementName != "Grid" &&
                        !IsExistsDot(GetShiftPosition(e.GetPosition(this.ParentCanvas).X)))
                    {
                        var control = Utils.GetTimeLineEditor(this.Parent);
                        if (control.IsOpenedPopup)
                        {
                            this.Focus();
                            control.ClosePopups();
                            return;
                        }
                        var dot = new ColorDot();
                        dot.MouseRightButtonDown += dot_MouseRightButtonDown;
                        dot.MouseLeftButtonDown += dot_MouseLeftButtonDown;
                        dot.MouseLeftButtonUp += dot_MouseLeftButtonUp;
                        dot.MouseRightButtonUp += dot_MouseRightButtonUp;
                        dot.MouseDoubleClick += dot_MouseDoubleClick;
                        dot.MouseMove += dot_MouseMove;
                        dot.MouseLeave += dot_MouseLeave;
                        dot.KeyDown += dot_KeyDown;
                        dot.FocusableChanged += dot_FocusableChanged;
                        dot.LostFocus += dot_LostFocus;
                        dot.Focusable = true;
                        dot.SetValue(Panel.ZIndexProperty, 100);
                        // The name must be unique because UpdateZindex and UnionDots tell dots
                        // apart by comparing Name.
                        dot.Name = "colordot_" + Guid.NewGuid().ToString().Replace("-", "");
                        dot.SetValue(Canvas.TopProperty, 15.5);
                        dot.SetValue(Canvas.LeftProperty, (double) GetShiftPosition(e.GetPosition(this.ParentCanvas).X));
                        dot.LeftPosition = Canvas.GetLeft(dot);
                        // LeftPosition and RightPosition are cached values that UnionDots
                        // compares, so they must be refreshed after every move or resize.
                        dot.RightPosition = dot.LeftPosition + dot.Grid.Width;
                        ParentCanvas.Children.Add(dot);
                        // Giving keyboard focus lets Delete reach dot_KeyDown, and later lets
                        // LostFocus deselect the dot.
                        dot.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// Deselects CurrentDot rather than the sender and hides the picker.
        /// </summary>
        private void dot_LostFocus(object sender, RoutedEventArgs e)
        {
            CurrentDot.IsSelected = false;
            CloseColorPicker();
        }

        /// <summary>
        /// Adds a dot covering a frame range at 10 units per frame, without the +1 grid offset used
        /// for mouse-created dots. For Frame1 3 and Frame2 7, Left is 30 and Grid.Width is 70 + 9 -
        /// 30 = 49. When both frames are equal, the default grid width is kept.
        /// </summary>
        public void AddDot(int Frame1, int Frame2, Color color)
        {
            ColorDot dot = new ColorDot();
            dot.MouseRightButtonDown += dot_MouseRightButtonDown;
            dot.MouseLeftButtonDown += dot_MouseLeftButtonDown;
            dot.MouseLeftButtonUp += dot_MouseLeftButtonUp;
            dot.MouseRightButtonUp += dot_MouseRightButtonUp;
            dot.MouseDoubleClick += dot_MouseDoubleClick;
            dot.MouseMove += dot_MouseMove;
            dot.MouseLeave += dot_MouseLeave;
            dot.KeyDown += dot_KeyDown;
            dot.FocusableChanged += dot_FocusableChanged;
            dot.LostFocus += dot_LostFocus;
            dot.Focusable = true;
            dot.SetValue(Panel.ZIndexProperty, 100);
            dot.Name = "colordot_" + Guid.NewGuid().ToString().Replace("-", "");
            dot.SetValue(Canvas.TopProperty, 15.5);
            dot.SetValue(Canvas.LeftProperty, Frame1*10.0);
            dot.Color = color;

            if (Frame1 != Frame2)
            {
                dot.Grid.Width = Frame2*10 + 9.0 - Canvas.GetLeft(dot);
                // The horizontal line is 14 units narrower than the grid and is clamped at 0.
                var width = dot.Grid.Width - 14;
                dot.HLine.Width = (width > 0 ? width : 0);
            }

            dot.LeftPosition = Canvas.GetLeft(dot);
            dot.RightPosition = dot.LeftPosition + dot.Grid.Width;
            // If the dot comes within 10 units of the canvas edge, xWidth is set to RightPosition
            // + 20, because the added amount cancels out the old width.
            if (dot.RightPosition + 10 > ParentCanvas.Width)
                xWidth += (dot.RightPosition - xWidth + 20.0);
            ParentCanvas.Children.Add(dot);
        }

        private void dot_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CurrentDot = (ColorDot) sender;
            UpdateZindex();
        }

        private void dot_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentDot = (ColorDot) sender;
        }

        /// <summary>
        /// Only the left drag is cancelled here; a right drag continues because the mouse is
        /// captured.
        /// </summary>
        private void dot_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.doDrag = false;
        }

        /// <summary>
        /// During a right drag the grid width follows the mouse: the dot at left 51 with the mouse
        /// at 100 gets width 49 and a line of 35. Widths under 9 are ignored, and the canvas grows
        /// by Utils.IncreaseWidth near its edge.
        /// </summary>
        private void dot_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            CurrentDot = (ColorDot) sender;
            if (e.RightButton == System.Windows.Input.MouseButtonState.Pressed && doRightDrag)
            {
                CloseColorPicker();
                isMoved = doRightDrag;
                if (e.GetPosition(ParentCanvas).X + 10 > ParentCanvas.Width)
                    xWidth += Utils.IncreaseWidth;
                if (e.GetPosition(ParentCanvas).X < ParentCanvas.Width)
                {
                    var w = e.GetPosition(ParentCanvas).X - Canvas.GetLeft(CurrentDot);
                    double width = (e.GetPosition(ParentCanvas).X - Canvas.GetLeft(CurrentDot) - 14);
                    CurrentDot.HLine.Width = (width > 0 ? width : 0);
                    if (w >= 9)
                        CurrentDot.Grid.Width = w;
                }
            }
            // During a left drag the dot moves by the distance the mouse travelled, except when
            // that would put its left at 0 or below. p is updated even when the move is refused.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed && this.doDrag)
            {
                CloseColorPicker();
                isMoved = doDrag;
                var p = e.GetPosition(ParentCanvas);
                // This is the same sum later written to Canvas.LeftProperty, so the dot only moves
                // if its new left stays above 0.
                if ((Canvas.GetLeft(CurrentDot) + (p.X - this.p.X) > 0.0))
                    CurrentDot.SetValue(Canvas.LeftProperty,
                        Canvas.GetLeft(CurrentDot) + (p.X - this.p.X));
                if (Canvas.GetLeft(CurrentDot) + (p.X - this.p.X) + CurrentDot.Grid.Width > ParentCanvas.Width)
                    xWidth += Utils.IncreaseWidth;
                this.p = p;
            }
        }

        /// <summary>
        /// Releases capture and toggles the picker at the release x. After a real drag it snaps
        /// Left, refreshes the cached edges and merges overlaps.
        /// </summary>
        private void dot_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            CurrentDot = (ColorDot) sender;
            CurrentDot.ReleaseMouseCapture();

            if (PopupIsOpened)
                CloseColorPicker();
            else
                OpenColorPicker(e.GetPosition(this.ParentCanvas).X);

            if (isMoved)
            {
                CurrentDot.SetValue(Canvas.LeftProperty, (double) GetShiftPosition(Canvas.GetLeft(CurrentDot)));
                CurrentDot.LeftPosition = Canvas.GetLeft(CurrentDot);
                CurrentDot.RightPosition = CurrentDot.LeftPosition + CurrentDot.Grid.Width;
                UnionDots();
            }
            isMoved = false;
            doDrag = false;
        }

        /// <summary>
        /// Mouse capture keeps move events coming to this dot even when the pointer leaves it.
        /// </summary>
        private void dot_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PrevDot = CurrentDot;
            CurrentDot = (ColorDot) sender;
            CurrentDot.Focus();
            UpdateZindex();
            CurrentDot.CaptureMouse();
            doDrag = true;
            p = e.GetPosition(this.ParentCanvas);
        }

        /// <summary>
        /// Snaps the width after a real stretch to GetShiftPosition(width) - 2; for example, 43
        /// becomes 41 - 2 = 39 and 49 stays 49. The line shrinks by the same amount as the grid,
        /// but only if the result is not negative.
        /// </summary>
        private void dot_MouseRightButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            doRightDrag = false;
            CurrentDot = (ColorDot) sender;
            CurrentDot.ReleaseMouseCapture();
            // The width is only applied when the snapped value is above 0, so a dot never
            // collapses to zero width.
            if (isMoved && (GetShiftPosition(CurrentDot.Grid.Width) - 2 > 0))
            {
                var width = CurrentDot.Grid.Width;
                CurrentDot.Grid.Width = GetShiftPosition(CurrentDot.Grid.Width) - 2;

                var hwidth = CurrentDot.HLine.Width - (width - CurrentDot.Grid.Width);

                if (hwidth >= 0)
                    CurrentDot.HLine.Width = hwidth;

                CurrentDot.LeftPosition = Canvas.GetLeft(CurrentDot);
                CurrentDot.RightPosition = CurrentDot.LeftPosition + CurrentDot.Grid.Width;
                UnionDots();
            }
            isMoved = false;
        }

        private void dot_MouseRightButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            PrevDot = CurrentDot;
            CurrentDot = (ColorDot) sender;
            CurrentDot.CaptureMouse();
            this.doRightDrag = true;
            UpdateZindex();
        }


        private void dot_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Delete)
            {
                // Removes the dot that received the key, not CurrentDot.
                this.ParentCanvas.Children.Remove((ColorDot) sender);
                CloseColorPicker();
            }
        }

        public void CloseColorPicker()
        {
            colorPicker.Visibility = Visibility.Hidden;
            PopupIsOpened = false;
        }

        /// <summary>
        /// For an x of 60 or less the picker is pinned at left 10. Otherwise it is aligned to the
        /// 10-unit column left of x, minus 48; for example, x 137 gives 130 - 48 = 82.
        /// </summary>
        private void OpenColorPicker(double left)
        {
            if ((left - 50.0) > 10.0)
                colorPicker.SetValue(Canvas.LeftProperty, (double) (int) (left/10)*10 - 48);
            else
                colorPicker.SetValue(Canvas.LeftProperty, (double) 10);
            // Loads the current dot's color; this may raise SelectedColorChanged, which writes the
            // same color back.
            colorPicker.SelectedColor = CurrentDot.Color;
            colorPicker.Visibility = Visibility.Visible;
            PopupIsOpened = true;
        }

        /// <summary>
        /// Snaps x to the grid of positions ending in 1. A remainder of 5 or less rounds down and a
        /// larger one rounds up, so 45 gives 41, 47 gives 51 and 123.4 gives 121.
        /// </summary>
        private int GetShiftPosition(double currentX)
        {
            var mod = (int) currentX%10;
            if (mod <= 5)
                return ((int) currentX/10)*10 + 1;
            return ((int) currentX/10)*10 + 11;
        }

        /// <summary>
        /// Puts CurrentDot on top at ZIndex 101 and selects it, while every other dot drops to 100
        /// and is deselected.
        /// </summary>
        private void UpdateZindex()
        {
            if (CurrentDot != null)
            {
                CurrentDot.SetValue(Panel.ZIndexProperty, 101);
                CurrentDot.IsSelected = true;
                foreach (ColorDot dot in MarkersList)
                {
                    if (dot.Name != CurrentDot.Name)
                    {
                        dot.IsSelected = false;
                        dot.SetValue(Panel.ZIndexProperty, 100);
                    }
                }
                CurrentDot.Focus();
            }
        }

        /// <summary>
        /// Merges the current dot with any dot it overlaps by more than 10 units, comparing the
        /// cached edges. If another dot starts inside the current one and ends past it, the current
        /// dot grows to that dot's end and the other is removed; a dot fully inside is simply
        /// removed. If the current dot starts inside another, the merge is mirrored and the other
        /// dot becomes CurrentDot.
        /// </summary>
        private void UnionDots()
        {
            if (CurrentDot != null)
            {
                foreach (ColorDot dot in MarkersList)
                {
                    if (dot.Name != CurrentDot.Name && dot.LeftPosition >= CurrentDot.LeftPosition &&
                        dot.LeftPosition < (CurrentDot.RightPosition - 10))
                    {
                        if (CurrentDot.RightPosition < dot.RightPosition)
                        {
                            // Example: current 51 to 100 and other 81 to 130 with width 49. The
                            // overlap x is 51 + 49 - 81 = 19 and w is 49 - 19 = 30, so the current
                            // dot grows to width 79 and ends at 130.
                            var x = Canvas.GetLeft(CurrentDot) + CurrentDot.Grid.Width - Canvas.GetLeft(dot);
                            var w = dot.Grid.Width - x;
                            var width = CurrentDot.Grid.Width;
                            CurrentDot.Grid.Width = CurrentDot.Grid.Width + w;
                            CurrentDot.HLine.Width = CurrentDot.HLine.Width - (width - CurrentDot.Grid.Width);
                            CurrentDot.RightPosition = CurrentDot.LeftPosition + CurrentDot.Grid.Width;
                            ParentCanvas.Children.Remove(dot);
                        }
                        else
                            ParentCanvas.Children.Remove(dot);
                    }
                    else if (CurrentDot.LeftPosition > dot.LeftPosition &&
                             CurrentDot.LeftPosition < (dot.RightPosition - 10))
                    {
                        if (dot.RightPosition < CurrentDot.RightPosition)
                        {
                            var x = Canvas.GetLeft(dot) + dot.Grid.Width - Canvas.GetLeft(CurrentDot);
                            var w = CurrentDot.Grid.Width - x;
                            var width = dot.Grid.Width;
                            dot.Grid.Width = dot.Grid.Width + w;
                            dot.HLine.Width = dot.HLine.Width - (width - dot.Grid.Width);
                            dot.RightPosition = dot.LeftPosition + dot.Grid.Width;
                            ParentCanvas.Children.Remove(CurrentDot);
                            CurrentDot = dot;
                        }
                        else
                        {
                            this.ParentCanvas.Children.Remove(CurrentDot);
                            CurrentDot = dot;
                        }
                    }
                }
                // Re-selects the surviving dot and raises it above the rest.
                UpdateZindex();
            }
        }

        /// <summary>
        /// Uses exact equality on Left, which is only reliable because mouse-created dots are all
        /// snapped to the same grid.
        /// </summary>
        private bool IsExistsDot(double x)
        {
            foreach (ColorDot dot in MarkersList)
            {
                if (Canvas.GetLeft(dot) == x)
                    return true;
            }

            return false;
        }
    }
}
