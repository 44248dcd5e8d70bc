/*
 * Lays out its children on an ellipse that fills the panel, each child given the same fixed
 * ItemWidth by ItemHeight box and spaced at equal angles starting at the right-hand point. Both
 * size properties are registered to affect measure and arrange, so changing either one lays the
 * panel out again.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace CalnoRel
{
    class EllipticalPanel : Panel
    {
        public static readonly DependencyProperty ItemWidthProperty = DependencyProperty.Register("ItemWidth",
                                                                                         typeof(double),
                                                                                         typeof(EllipticalPanel),
                                                                                         new FrameworkPropertyMetadata(0.0,
                                                                                         FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ItemWidth
        {
            get { return (double)GetValue(ItemWidthProperty); }
            set { SetValue(ItemWidthProperty, value); }
        }

        public static readonly DependencyProperty ItemHeightProperty = DependencyProperty.Register("ItemHeight",
                                                                                          typeof(double),
                                                                                          typeof(EllipticalPanel),
                                                                                          new FrameworkPropertyMetadata(0.0,
                                                                                          FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));

        public double ItemHeight
        {
            get { return (double)GetValue(ItemHeightProperty); }
            set { SetValue(ItemHeightProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            // An unbounded axis, as inside a StackPanel or a ScrollViewer, gives no size for the
            // ellipse, so the panel reports an empty size and measures no children.
            if ((constraint.Width == Double.PositiveInfinity) || (constraint.Height == Double.PositiveInfinity))
            {
                return Size.Empty;
            }

            foreach (UIElement item in InternalChildren)
            {
                item.Measure(new Size(ItemWidth, ItemHeight));
            }

            // The panel claims the whole constraint, because the ellipse is sized from the space
            // it is given and not from its children.
            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The item size is taken off the axes so that items centred on the ellipse stay inside
            // the panel: for 400x200 with 40x20 items the semi-axes are 180 and 90, and item 0
            // lands at x 360, y 90, its right edge at 400.
            double xSemiAxis = (finalSize.Width - ItemWidth) / 2;
            double ySemiAxis = (finalSize.Height - ItemHeight) / 2;

            double NumItems = InternalChildren.Count;
            // With four children the step is a quarter turn; with none it is infinite, but the
            // loop below then never runs.
            double deltaAngle = Math.PI * 2 / NumItems;

            Point Center = new Point((finalSize.Width / 2), (finalSize.Height / 2));

            for (int i = 0; i < NumItems; i++)
            {
                UIElement item = InternalChildren[i];

                double angle = i * deltaAngle;


                double x = Center.X + (xSemiAxis * Math.Cos(angle)) - (ItemWidth / 2);
                // Screen y grows downward, so rising angles place the items clockwise.
                double y = Center.Y + (ySemiAxis * Math.Sin(angle)) - (ItemHeight / 2);

                // Any earlier render transform is cleared so that the item appears exactly at the
                // arranged spot.
                item.RenderTransform = null;

                item.Arrange(new Rect(x, y, ItemWidth, ItemHeight));
            }
            return finalSize;
        }
    }
}
