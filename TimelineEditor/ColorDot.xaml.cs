/*
 * Shows a timeline span as two end ellipses joined by a line, sharing one fill color and outlined
 * to mark selection. Its stored pixel positions turn into frame numbers by dividing by
 * Settings.OneDivision.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Media.Effects;

namespace TimelineEditor
{
    public partial class ColorDot : UserControl
    {
        // Initiate color to Yellow
        private Color _Color = (Color)(ColorConverter.ConvertFromString("#FFFFFF00"));
        /// <summary>
        /// The 4.5 offset is added before the cast, then integer division truncates, so every left
        /// position inside one division gives the same frame; Frame2 subtracts the offset instead.
        /// </summary>
        public int Frame1 { get { return ((int)((LeftPosition + 4.5))) / Settings.OneDivision; } }
        public int Frame2 { get { return ((int)((RightPosition - 4.5))) / Settings.OneDivision; } }
        public Color Color
        {
            get { return _Color; }
            set
            {
                _Color = value;
                // One brush instance is shared by both ellipses and the line, so all three always
                // show the same color.
                SolidColorBrush fillEffect = new SolidColorBrush();
                fillEffect.Color = _Color;
                ColorDot1.Fill = ColorDot2.Fill = fillEffect;
                HLine.Background = fillEffect;
            }
        }
        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                if (_IsSelected == true)
                {
                    // White outline when selected, black otherwise, reapplied on every assignment
                    // even if the value is unchanged.
                    ColorDot1.Stroke = ColorDot2.Stroke =
                    HLine.BorderBrush =
                    Brushes.White;
                }
                else
                {
                    ColorDot1.Stroke = ColorDot2.Stroke =
                    HLine.BorderBrush =
                    Brushes.Black;
                }
            }
        }

        public Border HorizontalLine { get { return HLine; } }
        public Ellipse ColorDot1Element { get { return ColorDot1; } }
        public Ellipse ColorDot2Element { get { return ColorDot2; } }

        public ColorDot()
        {
            InitializeComponent();
            
        }
        /// <summary>
        /// Stored only; changing it moves nothing on screen and just feeds Frame1 and Frame2.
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
