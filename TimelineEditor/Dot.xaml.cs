/*
 * Holds a timeline marker's left and right pixel edges and turns them into frame numbers by
 * dividing by Settings.OneDivision. It also recolours or swaps its XAML parts whenever its
 * selected or digital state is assigned. AddDigitalPackets reads Frame1 and Frame2 as the frames
 * where a press starts and ends.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for Dot.xaml
    /// </summary>
    public partial class Dot : UserControl
    {
        /// <summary>
        /// These fields back IsSelected and IsDigital. The recolouring and visibility changes
        /// happen only in the property setters, so writing a field directly leaves the drawing as
        /// it was.
        /// </summary>
        private bool _IsSelected = false;
        private bool _IsDigital = false;
        private double _LeftPosition = 0;
        private double _RightPosition = 0;

        public System.Windows.Shapes.Line HorizontalLine
        {
            get
            {
                return this.HLine;
            }
        }
        /// <summary>
        /// Adds 6.5 to the left edge, divides by the pixels per frame and truncates toward zero;
        /// with OneDivision 10, a LeftPosition of 93.5 gives (93.5 + 6.5) / 10 = frame 10.
        /// </summary>
        public int Frame1
        {
            get
            {
                return (int)(((this.LeftPosition + 6.5) / Settings.OneDivision));
            }
        }
        /// <summary>
        /// Mirror of Frame1 from the right edge: a RightPosition of 126.5 gives (126.5 - 6.5) / 10
        /// = frame 12. The value is computed fresh on each read, so it follows any change to
        /// RightPosition.
        /// </summary>
        public int Frame2
        {
            get
            {
                return (int)(((this.RightPosition - 6.5) / Settings.OneDivision));
            }
        }
        public bool IsSelected
        {
            get
            {
                return this._IsSelected;
            }
            set
            {
                this._IsSelected = value;
                // A selected marker is drawn white and any other black; both branches change the
                // same four parts.
                if (this._IsSelected)
                {
                    this.HLine.Stroke = Brushes.White;
                    this.Dot1.Fill = Brushes.White;
                    this.Dot2.Stroke = Brushes.White;
                    this.LeftDot.Stroke = Brushes.White;
                }
                else
                {
                    this.HLine.Stroke = Brushes.Black;
                    this.Dot1.Fill = Brushes.Black;
                    this.Dot2.Stroke = Brushes.Black;
                    this.LeftDot.Stroke = Brushes.Black;
                }
            }
        }
        public bool IsDigital
        {
            get
            {
                return this._IsDigital;
            }
            set
            {
                this._IsDigital = value;
                // Exactly one of Dot1 and Dot2 is visible after each assignment, chosen by the
                // flag.
                if (value)
                {
                    this.Dot1.Visibility = Visibility.Hidden;
                    this.Dot2.Visibility = Visibility.Visible;
                }
                else
                {
                    this.Dot1.Visibility = Visibility.Visible;
                    this.Dot2.Visibility = Visibility.Hidden;
                }
            }
        }
        public Grid RightDotControl
        {
            get
            {
                return this.RightDot;
            }
        }
        /// <summary>
        /// Plain storage with no redraw; the frame properties derive from it when read.
        /// </summary>
        public double LeftPosition
        {
            get
            {
                return this._LeftPosition;
            }
            set
            {
                this._LeftPosition = value;
            }
        }
        public double RightPosition
        {
            get
            {
                return this._RightPosition;
            }
            set
            {
                this._RightPosition = value;
            }
        }
        /// <summary>
        /// Public field that starts at 100 and triggers no redraw when changed.
        /// </summary>
        public double SliderValue = 100;

        public Dot()
        {
            InitializeComponent();
        }
    }
}
