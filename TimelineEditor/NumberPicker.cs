/*
 * Edits a float within a fixed range using plus and minus repeat buttons and a text box. Value is
 * a dependency property whose coerce callback clamps it between Minimum and Maximum, and whose
 * change callback rewrites the text. Typed text is read only when the box loses focus.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace TimelineEditor
{
    /// <summary>
    /// Up/down box for the speed multiplier: 0.1 to 10.0 in steps of 0.1, the range that
    /// VKMHelper.ValidateVKMHeader accepts.
    /// </summary>
    public class NumberPicker : UserControl
    {
        public const float Minimum = 0.1f;
        public const float Maximum = 10.0f;
        public const float Step = 0.1f;

        private readonly TextBox valueText = new TextBox();

        public NumberPicker()
        {
            RepeatButton up = new RepeatButton { Content = "+", Width = 22 };
            RepeatButton down = new RepeatButton { Content = "-", Width = 22 };
            // Rounding to one decimal keeps float error from building up over repeated clicks.
            up.Click += delegate { Value = (float)Math.Round(Value + Step, 1); };
            down.Click += delegate { Value = (float)Math.Round(Value - Step, 1); };
            valueText.LostFocus += delegate { ReadText(); };
            DockPanel.SetDock(up, Dock.Right);
            DockPanel.SetDock(down, Dock.Right);
            DockPanel panel = new DockPanel();
            panel.Children.Add(up);
            panel.Children.Add(down);
            panel.Children.Add(valueText);
            Content = panel;
            ShowValue();
        }

        public float Value
        {
            get { return (float)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value",
            typeof(float), typeof(NumberPicker),
            new PropertyMetadata(1.0f, new PropertyChangedCallback(ValuePropertyChanged), new CoerceValueCallback(CoerceValue)));

        private static object CoerceValue(DependencyObject d, object value)
        {
            // Clamps without rounding: 12 becomes 10.0 and 0.05 becomes 0.1, but 2.37 is kept as
            // typed and only shown rounded, as 2.4.
            return Math.Max(Minimum, Math.Min(Maximum, (float)value));
        }

        private static void ValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumberPicker)d).ShowValue();
        }

        private void ShowValue()
        {
            // The invariant culture keeps the dot separator on any system locale; ReadText parses
            // with the same culture.
            valueText.Text = Value.ToString("0.0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes a typed number; anything else puts the current value back.
        /// </summary>
        private void ReadText()
        {
            float typed;
            if (float.TryParse(valueText.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out typed))
                Value = typed;
            // Runs even after a successful parse. Coercing to an unchanged value fires no change
            // callback, so without this a typed 15 at value 10 would stay on screen.
            ShowValue();
        }
    }
}
