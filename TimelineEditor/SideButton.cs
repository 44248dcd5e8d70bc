/*
 * A fixed-size toggle used as a timeline row header. Assigning GridRow sets its caption from the
 * static table. Checking or unchecking it raises IsCheckedChanged with the new state, after the
 * base ToggleButton handling has run.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace TimelineEditor
{
    /// <summary>
    /// Row header of the timeline; toggling it raises IsCheckedChanged, whose handler clears the
    /// markers of row GridRow.
    /// </summary>
    public class SideButton : ToggleButton
    {
        /// <summary>
        /// Captions by GridRow, in the row order of TimelineEditorControl.xaml.
        /// </summary>
        private static readonly string[] Captions = { "LS", "RS", "D-pad", "A", "B", "X", "Y", "LB", "RB", "LT", "RT",
                                                      "LED1", "LED2", "LED3", "LED4", "Back", "Start", "Sync", "Guide" };

        public SideButton()
        {
            Width = 50;
            // The height comes from Settings.RowHeight, read once when the button is created.
            Height = Settings.RowHeight;
            Focusable = false;
        }

        public int GridRow
        {
            get { return (int)GetValue(GridRowProperty); }
            set { SetValue(GridRowProperty, value); }
        }

        /// <summary>
        /// The default of -1 is never used as an index, because the callback runs only on a change
        /// and the default is not a change.
        /// </summary>
        public static readonly DependencyProperty GridRowProperty = DependencyProperty.Register("GridRow",
            typeof(int), typeof(SideButton), new PropertyMetadata(-1, new PropertyChangedCallback(GridRowPropertyChanged)));

        private static void GridRowPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SideButton)d).Content = Captions[(int)e.NewValue];
        }

        public class CheckedChangedEventArgs : EventArgs
        {
            public readonly bool? IsChecked;

            public CheckedChangedEventArgs(bool? isChecked)
            {
                this.IsChecked = isChecked;
            }
        }

        public delegate void CheckedChangedHandler(Object sender, CheckedChangedEventArgs e);
        public event CheckedChangedHandler IsCheckedChanged;

        protected override void OnChecked(RoutedEventArgs e)
        {
            // The base runs first, so the Checked routed event has been raised before
            // IsCheckedChanged.
            base.OnChecked(e);
            RaiseIsCheckedChanged();
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            base.OnUnchecked(e);
            RaiseIsCheckedChanged();
        }

        private void RaiseIsCheckedChanged()
        {
            if (IsCheckedChanged != null)
            {
                // IsChecked is passed as it is. An indeterminate state calls neither override, so
                // it never arrives here.
                IsCheckedChanged(this, new CheckedChangedEventArgs(IsChecked));
            }
        }
    }
}
