/*
 * Lets the user pick a direction by clicking or dragging a thumb within a 150-pixel square,
 * measuring the angle clockwise from straight up around the point (75,75). Clicks and drags both
 * move the thumb through UpdateCoordinateDomain and then compute the angle in UpdatePoint, which
 * writes the Angle dependency property. Its change callback raises AngleChanged when the new value
 * is not null, and finishing a drag raises AngleChanged again whether or not the angle changed. In
 * d-pad mode the thumb snaps to one of eight positions and the angle to a multiple of 45, while a
 * small square at the center yields -1.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for DirectionalPicker.xaml
    /// </summary>
    public partial class DirectionalPicker : UserControl
    {
        public DirectionalPicker()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When true, UpdatePoint snaps the thumb and angle to eight directions instead of
        /// reporting the exact angle.
        /// </summary>
        public bool IsDpad { get; set; }
        private double _X;
        /// <summary>
        /// Setting X or Y moves the thumb and line end at once but does not recompute Angle; each
        /// setter pairs the new value with the other coordinate's current value.
        /// </summary>
        public double X
        {
            get { return _X; }
            set
            {
                _X = value;
                this.UpdateCoordinateDomain(this._X, this._Y);
            }
        }

        private double _Y;
        public double Y
        {
            get { return _Y; }
            set
            {
                _Y = value;
                this.UpdateCoordinateDomain(this._X, this._Y);
            }
        }

        /// <summary>
        /// Center of the picker and the half-width of the square around it that means no direction:
        /// positions with 60 &lt; X &lt; 90 and 60 &lt; Y &lt; 90 give Angle -1.
        /// </summary>
        private double XCenter = 75;
        private double YCenter = 75;
        private short CenterStep = 15;

        [DefaultValue(0)]
        public int? Angle
        {
            get { return (int?)GetValue(AngleProperty); }
            set { SetValue(AngleProperty, value); }
        }

        public static readonly DependencyProperty AngleProperty = DependencyProperty.Register("Angle",
           typeof(int?), typeof(DirectionalPicker),
           new PropertyMetadata(new PropertyChangedCallback(AnglePropertyChanged)));

        /// <summary>
        /// WPF calls this only when the stored value actually changes, so picking the same angle
        /// again raises nothing here; onDragCompleted raises the event in that case. Setting Angle
        /// to null returns without raising anything.
        /// </summary>
        private static void AnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DirectionalPicker ds = d as DirectionalPicker;
            

            if (ds != null)
            {
                
                AngleEventArgs args;
                
                if (ds.Angle != null)
                {
                    args = new AngleEventArgs((int?)e.NewValue, ds.X, ds.Y);
                }
                else
                {
                    return;
                }
                
                // Execute the event
                if (ds.AngleChanged != null)
                {
                    ds.AngleChanged(ds, args);
                }


            }
        }

        public class AngleEventArgs : EventArgs
        {
            public readonly int? Angle;
            public readonly double X;
            public readonly double Y;

            public AngleEventArgs(int? angle, double X, double Y)
            {
                this.Angle = angle;
                this.X = X;
                this.Y = Y;
            }
        }

        public delegate void AngleChangedHandler(Object sender, AngleEventArgs e);
        public event AngleChangedHandler AngleChanged;

        /// <summary>
        /// Clicks outside the open range 0 to 150 on either axis are ignored; otherwise the thumb
        /// jumps to the click point and the angle is recomputed.
        /// </summary>
        private void Ellipse_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double tempX = e.GetPosition(CanvasControl).X;
            double tempY = e.GetPosition(CanvasControl).Y;

            if (tempX > 0 && tempX < 150 && tempY > 0 && tempY < 150)
            {
                this.UpdateCoordinateDomain(e.GetPosition(CanvasControl).X, e.GetPosition(CanvasControl).Y);
                this.UpdatePoint(_X, _Y);
            }
        }

        /// <summary>
        /// Hit-tests CoordinateDomain at the proposed point and 10 pixels right and down from it;
        /// returns true if either hit is an Ellipse, and false whenever either test finds nothing.
        /// </summary>
        private bool IsEllipse(double x, double y)
        {
            var point = new Point(x, y);
            var hitTestResult = VisualTreeHelper.HitTest(CoordinateDomain, point);

            Point point1 = new Point(x + 10, y + 10);
            var hitTestResult1 = VisualTreeHelper.HitTest(CoordinateDomain, point1);
            if (hitTestResult != null && hitTestResult1 != null)
            {
                string visualHit = hitTestResult.VisualHit.GetType().FullName;
                string visualHit1 = hitTestResult1.VisualHit.GetType().FullName;
                if (visualHit == "System.Windows.Shapes.Ellipse" || visualHit1 == "System.Windows.Shapes.Ellipse")
                    return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// A drag step is applied only when IsEllipse accepts the new top-left position, so the
        /// thumb stops where neither probe lands on an ellipse.
        /// </summary>
        private void onDragDelta(object sender, DragDeltaEventArgs e)
        {
            if (IsEllipse(Canvas.GetLeft(myThumb) + e.HorizontalChange, Canvas.GetTop(myThumb) + e.VerticalChange ))
            {
                this.UpdateCoordinateDomain(Canvas.GetLeft(myThumb) + e.HorizontalChange, Canvas.GetTop(myThumb) + e.VerticalChange);

                this.UpdatePoint(_X, _Y);
            }
        }

        /// <summary>
        /// Keeps the thumb position, the stored _X and _Y, and the line end in step; the line end
        /// sits 5 pixels right and down from the thumb's top-left corner.
        /// </summary>
        private void UpdateCoordinateDomain(double X, double Y)
        {
            Canvas.SetLeft(myThumb, X);
            Canvas.SetTop(myThumb, Y);
            _X = X;
            _Y = Y;
            LineControl.X2 = X + 5;
            LineControl.Y2 = Y + 5;
        }

        private void UpdatePoint(double X, double Y)
        {
            //First positioning is the center
            Point p1 = new Point(75, 75);
            // tempVec always points straight up with screen Y flipped, and tempVec2 runs from the
            // center to the point; AngleBetween gives the signed turn from tempVec2 to up, within
            // -180 to 180. For (150,75), tempVec2 is (75,0) and tempVec is (0,75), giving 90; for
            // (0,75) it gives -90.
            Point tempPoint = new Point(X, Y);

            //Create first Vector
            Vector tempVec = new Vector(0, Math.Abs((p1.Y != tempPoint.Y) ? p1.Y - tempPoint.Y : tempPoint.Y));

            //Create second Vector
            Vector tempVec2 = new Vector(tempPoint.X - p1.X, p1.Y - tempPoint.Y);

            //Get the Angle
            double angle = Vector.AngleBetween(tempVec2, tempVec);


            // Negative turns are shifted into 0 to 360, so (0,75) becomes 270: 0 is up, 90 right,
            // 180 down.
            double result = (angle < 0) ? 360 + angle : angle;

            if (this.IsDpad == false)
            {
                // The center test runs before any snapping, so a point near the center reports -1
                // and leaves the thumb where it is.
                if (X > XCenter - CenterStep && X < XCenter + CenterStep && Y > YCenter - CenterStep && Y < YCenter + CenterStep)
                {
                    Angle = -1;
                    return;
                }
                // The cast truncates, so 89.9 becomes 89.
                this.Angle = (int)(result);
                return;
            }
            else
            {
                if (X > XCenter - CenterStep && X < XCenter + CenterStep && Y > YCenter - CenterStep && Y < YCenter + CenterStep)
                {
                    Angle = -1;
                    return;
                }

                // Each 45-degree sector around a compass direction moves the thumb to a fixed
                // position for that direction; checks return on the first match, and boundary
                // values such as exactly 67.5 fall into the 45 sector.
                if (result < 22.5 || result > 337.5)
                {
                    this.UpdateCoordinateDomain(75, 0);
                    this.Angle = 0;
                    return;
                }
                if (result > 67.5 && result < 112.5)
                {
                    this.UpdateCoordinateDomain(150, 75);
                    this.Angle = 90;
                    return;
                }

                if (result >= 157.5 && result <= 202.5)
                {
                    this.UpdateCoordinateDomain(75, 150);
                    this.Angle = 180;
                    return;
                }

                if (result > 247.5 && result <= 292.5)
                {
                    this.UpdateCoordinateDomain(0, 75);
                    this.Angle = 270;
                    return;
                }

                if (result >= 22.5 && result <= 67.5)
                {
                    // Diagonal positions are fixed canvas coordinates rather than computed from
                    // the angle.
                    this.UpdateCoordinateDomain(130, 21);
                    this.Angle = 45;
                    return;
                }

                if (result >= 112.5 && result < 157.5)
                {
                    this.UpdateCoordinateDomain(126, 127);
                    this.Angle = 135;
                    return;
                }

                if (result > 202.5 && result <= 247.5)
                {
                    this.UpdateCoordinateDomain(21, 128);
                    this.Angle = 225;
                    return;
                }

                if (result > 292.5 && result <= 337.5)
                {
                    this.UpdateCoordinateDomain(24, 23);
                    this.Angle = 315;
                    return;
                }
            }


        }

        private void onDragStarted(object sender, DragStartedEventArgs e)
        {
        }

        private void onDragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Raised at the end of every drag even if Angle did not change, so listeners get the
            // final X and Y; Angle may still be null or -1 here.
            AngleEventArgs args = new AngleEventArgs(this.Angle, this._X, this._Y);
            // Execute the event
            if (this.AngleChanged != null)
            {
                this.AngleChanged(this, args);
            }
        }
    }
}
