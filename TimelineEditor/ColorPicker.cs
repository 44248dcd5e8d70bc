/*
 * Keeps SelectedColor and three sliders ranging from 0 to 255 in step, in both directions. Moving
 * a slider rebuilds SelectedColor from all three slider values. Any change to SelectedColor,
 * whether from a slider or from outside, moves the sliders, repaints the preview and raises
 * SelectedColorChanged. The updatingSliders flag breaks the loop that moving the sliders would
 * otherwise start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TimelineEditor
{
    /// <summary>
    /// Picks a colour with red, green and blue sliders over a preview. Neither it nor its sliders
    /// take focus, so opening it does not move focus off the marker that opened it.
    /// </summary>
    public class ColorPicker : UserControl
    {
        /// <summary>
        /// Index 0 is red, 1 is green and 2 is blue, as both UpdateSliders and slider_ValueChanged
        /// assume.
        /// </summary>
        private readonly Slider[] sliders = new Slider[3];
        private readonly Border preview = new Border { Height = 35, Margin = new Thickness(0, 0, 0, 5) };
        private bool updatingSliders;

        public ColorPicker()
        {
            Width = 160;
            Height = 140;
            Focusable = false;
            StackPanel panel = new StackPanel { Margin = new Thickness(5) };
            panel.Children.Add(preview);
            for (int i = 0; i < sliders.Length; i++)
            {
                sliders[i] = new Slider { Minimum = 0, Maximum = 255, Focusable = false, Margin = new Thickness(0, 2, 0, 2) };
                sliders[i].ValueChanged += slider_ValueChanged;
                panel.Children.Add(sliders[i]);
            }
            Content = new Border { Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = panel };
            // The default Black raises no change callback, so the sliders and the preview are set
            // here explicitly.
            UpdateSliders(SelectedColor);
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor",
            typeof(Color), typeof(ColorPicker),
            new PropertyMetadata(Colors.Black, new PropertyChangedCallback(SelectedColorPropertyChanged)));

        /// <summary>
        /// Runs for any change of SelectedColor, including values set through bindings, so the
        /// sliders and subscribers follow those changes too.
        /// </summary>
        private static void SelectedColorPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ColorPicker picker = d as ColorPicker;
            if (picker != null)
            {
                picker.UpdateSliders((Color)e.NewValue);
                if (picker.SelectedColorChanged != null)
                {
                    picker.SelectedColorChanged(picker, new SelectedColorEventArgs((Color)e.NewValue));
                }
            }
        }

        public class SelectedColorEventArgs : EventArgs
        {
            public readonly Color SelectedColor;

            public SelectedColorEventArgs(Color selectedColor)
            {
                this.SelectedColor = selectedColor;
            }
        }

        public delegate void SelectedColorChangedHandler(Object sender, SelectedColorEventArgs e);
        public event SelectedColorChangedHandler SelectedColorChanged;

        private void UpdateSliders(Color color)
        {
            // Without this flag, setting R would fire slider_ValueChanged and build a colour from
            // the new R with the old G and B, briefly setting a wrong SelectedColor.
            updatingSliders = true;
            sliders[0].Value = color.R;
            sliders[1].Value = color.G;
            sliders[2].Value = color.B;
            updatingSliders = false;
            preview.Background = new SolidColorBrush(color);
        }

        private void slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!updatingSliders)
                SelectedColor = Color.FromRgb((byte)sliders[0].Value, (byte)sliders[1].Value, (byte)sliders[2].Value);
        }
    }
}
