/*
 * Declares a WPF user control with five dependency properties: two brushes, two strings and a
 * bool, which its markup or its users can bind or style against. The constructor only loads the
 * XAML content. Each CLR property only wraps GetValue and SetValue on its registered field, so WPF
 * bindings and styles reach the values without going through the wrappers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace CalnoRel
{
    public partial class GPStatusIconControl : UserControl
    {
        public GPStatusIconControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Registered with no metadata, so an unset value is null and no change callback runs in
        /// this class.
        /// </summary>
        public static DependencyProperty BackgroundBrushProperty = DependencyProperty.Register("BackgroundBrush",
            typeof(Brush), typeof(GPStatusIconControl));
        public Brush BackgroundBrush
        {
            get { return (Brush)GetValue(BackgroundBrushProperty); }
            set { SetValue(BackgroundBrushProperty, value); }
        }

        public static DependencyProperty StrokeBrushProperty =
            DependencyProperty.Register("StrokeBrush", typeof(Brush), typeof(GPStatusIconControl));

        public Brush StrokeBrush
        {
            get { return (Brush)GetValue(StrokeBrushProperty); }
            set { SetValue(StrokeBrushProperty, value); }
        }

        public static DependencyProperty IconNameProperty =
            DependencyProperty.Register("IconName", typeof(string), typeof(GPStatusIconControl));

        public string IconName
        {
            get { return (string)GetValue(IconNameProperty); }
            set { SetValue(IconNameProperty, value); }
        }

        public static DependencyProperty IconYesNoNameProperty =
            DependencyProperty.Register("IconYesNoName", typeof(string), typeof(GPStatusIconControl));

        public string IconYesNoName
        {
            get { return (string)GetValue(IconYesNoNameProperty); }
            set { SetValue(IconYesNoNameProperty, value); }
        }

        /// <summary>
        /// With no metadata, an unset GPStatus reads false, so the bool cast in the getter has a
        /// value to unbox.
        /// </summary>
        public static DependencyProperty GPStatusProperty = DependencyProperty.Register("GPStatus", typeof(bool),
            typeof(GPStatusIconControl));

        public bool GPStatus
        {
            get { return (bool)GetValue(GPStatusProperty); }
            set { SetValue(GPStatusProperty, value); }
        }
    }
}
