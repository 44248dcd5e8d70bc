/*
 * Defines a user control with a bindable Text property and a spinner that starts rotating when the
 * control is constructed. The angle goes from 0 to 360 degrees every three seconds and repeats
 * forever.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace CalnoRel
{
    public partial class SyncingPopup : UserControl
    {
        public static DependencyProperty TextProperty =
           DependencyProperty.Register("Text", typeof(string), typeof(SyncingPopup));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public SyncingPopup()
        {
            InitializeComponent();

            DoubleAnimation doubleAnimation = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(3)));
            RotateTransform rotateTransform1 = new RotateTransform();
            RotationControl.RenderTransform = rotateTransform1;
            // The relative point (0.5, 0.5) is the element's centre, so it spins in place and not
            // around its top-left corner.
            RotationControl.RenderTransformOrigin = new Point(0.5, 0.5);
            doubleAnimation.RepeatBehavior = RepeatBehavior.Forever;

            // Animating the transform directly, with no storyboard, starts the spin at once and
            // needs no trigger.
            rotateTransform1.BeginAnimation(RotateTransform.AngleProperty, doubleAnimation);
        }
    }
}
