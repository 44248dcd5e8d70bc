/*
 * Shows a floating element over a control through WPF's adorner layer. A change to either
 * IsAdornerVisible or AdornerContent tears down the current adorner and builds a new one when both
 * allow it. Loaded and Unloaded do the same, since the layer can only be found while the control
 * is in a visual tree that has one. The private adorner class owns the content as its single
 * logical and visual child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AdornedControl
{
    /// <summary>
    /// Shows its Content, and AdornerContent in the adorner layer over it while IsAdornerVisible
    /// is true.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        /// <summary>
        /// Non-null only while an adorner is in the layer; UpdateAdorner uses it to avoid adding a
        /// second adorner.
        /// </summary>
        private FrameworkElementAdorner adorner;

        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register("IsAdornerVisible",
            typeof(bool), typeof(AdornedControl), new PropertyMetadata(false, AdornerPropertyChanged));

        public static readonly DependencyProperty AdornerContentProperty = DependencyProperty.Register("AdornerContent",
            typeof(FrameworkElement), typeof(AdornedControl), new PropertyMetadata(null, AdornerPropertyChanged));

        public AdornedControl()
        {
            Focusable = false;
            Loaded += delegate { UpdateAdorner(); };
            Unloaded += delegate { HideAdorner(); };
        }

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        public FrameworkElement AdornerContent
        {
            get { return (FrameworkElement)GetValue(AdornerContentProperty); }
            set { SetValue(AdornerContentProperty, value); }
        }

        private static void AdornerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AdornedControl control = (AdornedControl)d;
            // Hiding first lets new AdornerContent replace the old adorner instead of being
            // skipped by the non-null check in UpdateAdorner.
            control.HideAdorner();
            control.UpdateAdorner();
        }

        private void UpdateAdorner()
        {
            if (!IsAdornerVisible || AdornerContent == null || adorner != null)
                return;
            // Null before the control is loaded or when no adorner layer is above it; the Loaded
            // handler tries again.
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;
            adorner = new FrameworkElementAdorner(this, AdornerContent);
            layer.Add(adorner);
        }

        private void HideAdorner()
        {
            if (adorner == null)
                return;
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(this);
            if (layer != null)
                layer.Remove(adorner);
            // Detaching the child lets the same content be given to a new adorner, because an
            // element can have only one logical and one visual parent.
            adorner.DisconnectChild();
            adorner = null;
        }

        /// <summary>
        /// Hosts one element at its own size, from the adorned control's top left corner, or
        /// ending there when the adorned control is right-aligned.
        /// </summary>
        private class FrameworkElementAdorner : Adorner
        {
            private readonly FrameworkElement child;

            public FrameworkElementAdorner(UIElement adornedElement, FrameworkElement child)
                : base(adornedElement)
            {
                this.child = child;
                AddLogicalChild(child);
                AddVisualChild(child);
            }

            public void DisconnectChild()
            {
                RemoveLogicalChild(child);
                RemoveVisualChild(child);
            }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                return child;
            }

            protected override Size MeasureOverride(Size constraint)
            {
                // Measured with unlimited space so the content takes its natural size, whatever
                // the size of the adorned control.
                child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                return child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                // Example: content 120 wide over a right-aligned control is placed from x = -120
                // to 0, so its right edge meets the control's left edge.
                double left = ((FrameworkElement)AdornedElement).HorizontalAlignment == HorizontalAlignment.Right ? -child.DesiredSize.Width : 0;
                child.Arrange(new Rect(new Point(left, 0), child.DesiredSize));
                return finalSize;
            }
        }
    }
}
