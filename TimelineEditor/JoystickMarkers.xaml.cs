/*
 * Holds two marker rows, Dots and PointDots, on one canvas and keeps their widths in step with
 * this control's xWidth. Setting xWidth raises WidthChanged with the new value, then sizes the
 * canvas and both rows. When a row reports that it has grown, a handler copies that width into
 * xWidth. If the value differs, this runs the same path again. Clearing, listing and adding
 * markers are passed straight to the matching row.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for JoystickMarkers.xaml
    /// </summary>
    public partial class JoystickMarkers : UserControl
    {
        /// <summary>
        /// Sets z-index 200 on the grid holding both marker rows.
        /// </summary>
        public JoystickMarkers()
        {
            InitializeComponent();
            Panel.SetZIndex(ParentGrid, 200);
        }

        public double xWidth
        {
            get { return (double)GetValue(xWidthProperty); }
            set { SetValue(xWidthProperty, value); }
        }

        public static readonly DependencyProperty xWidthProperty = DependencyProperty.Register("xWidth",
                typeof(double), typeof(JoystickMarkers),
                new PropertyMetadata(new PropertyChangedCallback(xWidthPropertyChanged)));

        public event WidthChangedHandler WidthChanged;


        /// <summary>
        /// Same order as in Markers: WidthChanged is raised before the canvases are resized.
        /// </summary>
        private static void xWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            JoystickMarkers jControl = d as JoystickMarkers;
            if (jControl != null && jControl.WidthChanged != null)
            {
                WidthChangedEventArgs args = new WidthChangedEventArgs((double)e.NewValue);
                jControl.WidthChanged(jControl, args);
            }
            // This runs whether or not WidthChanged has subscribers, so the canvas and rows are
            // resized even when nothing listens.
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

        private delegate void AddLinesDelegate(ref Canvas ParentCanvas, double width, double height);

        public delegate void WidthChangedHandler(object sender, WidthChangedEventArgs e);

        void p_WidthChanged(DependencyPropertyChangedEventArgs e)
        {
            // This sets each row's layout Width, not the row's own xWidth.
            ParentCanvas.Width = PointDots.Width = Dots.Width = (double)e.NewValue;
        }

        public void ClearMarkers()
        {
            Dots.ClearMarkers();
            PointDots.ClearMarkers();

        }

        /// <summary>
        /// Markers.MarkersList builds a new list on each read, so the result does not follow later
        /// additions or removals.
        /// </summary>
        public List<Dot> DotsMarkersList
        {
            get
            {
                return Dots.MarkersList;
            }
        }

        public List<DotsContainer> PointDotContainersList
        {
            get
            {
                return PointDots.PointDotContainersList;
            }
        }

        public DotsContainer AddPointDotsContainer(double leftPosition, bool byFrames)
        {
            
            return PointDots.AddDotsContainer(leftPosition, byFrames);
        }

        /// <summary>
        /// The defaults reach PointDots.AddPointDot unchanged; what they mean is decided there.
        /// </summary>
        public void AddPoint(DotsContainer pdc, double left, double X = 75, double Y = 75, double Rotate = -1, bool byFrames = false)
        {
            PointDots.AddPointDot(pdc, left, X, Y, Rotate, byFrames);
        }
        /// <summary>
        /// This takes the same arguments as Markers.AddDot. The new marker becomes the selected
        /// marker in the Dots row, and with byFrames it may widen that row, which raises its
        /// WidthChanged.
        /// </summary>
        public void AddDot(int Frame1, int Frame2, bool byFrames)
        {
            Dots.AddDot(Frame1, Frame2, byFrames);
        }

        /// <summary>
        /// Either row growing widens the other row, the canvas and this control, keeping all track
        /// widths equal.
        /// </summary>
        private void Markers_WidthChanged(object sender, Markers.WidthChangedEventArgs e)
        {
            // The chain assigns from right to left: Dots, then PointDots, then the canvas, and
            // xWidth last. Its callback then sets the same three widths again to the same value.
            xWidth = ParentCanvas.Width = PointDots.Width = Dots.Width = e.Width;
        }

        private void PointMarkers_WidthChanged(object sender, PointDotMarkers.WidthChangedEventArgs e)
        {
            xWidth = ParentCanvas.Width = PointDots.Width = Dots.Width = e.Width;
        }
    }
}
