/*
 * Draws a point marker that is either a plain dot or a rotated shape, plus an ellipse shown while
 * selected. A Rotate of -1 means no direction, the same value DirectionalPicker reports for its
 * center zone. Two stored pixel positions convert to frame numbers through Settings.OneDivision.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for PointDot.xaml
    /// </summary>
    public partial class PointDot : UserControl
    {
        /// <summary>
        /// With -1, PointCanvas is hidden and PointDotCanvas shown; any other value does the
        /// reverse and is written to RotateControl.Angle as well as stored.
        /// </summary>
        private double _Rotate = -1;
        public double Rotate
        {
            get { return _Rotate; }
            set
            {
                if (value != -1)
                {
                    PointCanvas.Visibility = Visibility.Visible;
                    PointDotCanvas.Visibility = Visibility.Hidden;
                }
                else
                {
                    PointCanvas.Visibility = Visibility.Hidden;
                    PointDotCanvas.Visibility = Visibility.Visible;
                }
                
                _Rotate = RotateControl.Angle = value;
            }
        }
        /// <summary>
        /// Same truncating division as the timeline span, with an 8.5 pixel offset added here and
        /// subtracted in Frame2.
        /// </summary>
        public int Frame1 { get { return ((int)((LeftPosition + 8.5))) / Settings.OneDivision; } }
        public int Frame2 { get { return ((int)((RightPosition - 8.5))) / Settings.OneDivision; } }
        /// <summary>
        /// Public fields defaulting to the center coordinate 75; nothing in this class reads them.
        /// </summary>
        public double X = 75;
        public double Y = 75;

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                if (_IsSelected == true)
                {
                    // Hidden keeps the selection ellipse's layout space when it is not shown.
                    this.SelectedEllipse.Visibility = Visibility.Visible;
                }
                else
                {
                    this.SelectedEllipse.Visibility = Visibility.Hidden;
                }
            }
        }
        public PointDot()
        {
            InitializeComponent();
            // The field initializer does not touch the canvases, so assigning -1 here after
            // InitializeComponent is what applies the initial visibility.
            this.Rotate = -1;
            
        }
        /// <summary>
        /// Stored only; changing it moves nothing and just feeds Frame1 and Frame2.
        /// </summary>
        private double _LeftPosition;
        public double LeftPosition
        {
            get { return _LeftPosition; }
            set { _LeftPosition = value; }
        }
        private double _RightPosition;
        public double RightPosition
        {
            get { return _RightPosition; }
            set { _RightPosition = value; }
        }
    }
}
