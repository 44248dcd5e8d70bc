/*
 * Draws a horizontal time ruler on a canvas whose width follows the xWidth dependency property.
 * Each change of xWidth first raises the public WidthChanged event with the new width. It then
 * resizes the canvas, removes all its children and redraws the ticks and labels from scratch, so
 * the ruler always matches the latest width.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace TimelineEditor
{
    public partial class ScaleControl : UserControl
    {
        public ScaleControl()
        {
            InitializeComponent();
        }
        /// <summary>
        /// The change callback runs whenever xWidth takes a new value, whether through the property
        /// wrapper or a binding.
        /// </summary>
        public static readonly DependencyProperty xWidthProperty =
            DependencyProperty.Register("xWidth", typeof(double), typeof(ScaleControl),
            new PropertyMetadata(new PropertyChangedCallback(xWidthPropertyChanged)));
        public double xWidth
        {
            set { SetValue(xWidthProperty, value); }
            get { return (double)GetValue(xWidthProperty); }
        }

        public class WidthChangedEventArgs : EventArgs
        {
            public readonly double Width;
            public WidthChangedEventArgs(double Width)
            {
                this.Width = Width;
            }
        }
        public delegate void WidthChangedHandler(object sender, WidthChangedEventArgs e);
        public event WidthChangedHandler WidthChanged;

        /// <summary>
        /// Subscribers are notified before the ruler is redrawn, so a handler that reads the canvas
        /// still sees the old ticks.
        /// </summary>
        static void xWidthPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScaleControl oScale = d as ScaleControl;
            if (oScale != null && oScale.WidthChanged != null)
            {
                WidthChangedEventArgs arg = new WidthChangedEventArgs((double)e.NewValue);
                oScale.WidthChanged(oScale, arg);
            }
            oScale.p_WidthChanged(e);
        }

        private void p_WidthChanged(DependencyPropertyChangedEventArgs e)
        {
            ParentCanvas.Width = (double)e.NewValue;
            // Clearing first keeps repeated width changes from stacking duplicate ticks; it also
            // removes any other child placed on this canvas.
            DeleteDigits();
            AddDigits();
        }

        /// <summary>
        /// The loop runs one iteration per 10 px of width, but only every tenth iteration (every
        /// 100 px) gets a tick and a label, and each label is 0.1 higher than the one before. For
        /// xWidth 250, i runs from 0 to 24, giving ticks at X 5, 105 and 205, labelled 0.0, 0.1 and
        /// 0.2.
        /// </summary>
        private void AddDigits()
        {
            double Step = 0.1;      //дельта времени для обозначения линий
            double Digit = 0;       //счетчик цифр
            double TempDigitX = 5;  //Координата Х цифры
            SolidColorBrush GridColor = new SolidColorBrush();//Цвет сетки
            SolidColorBrush TextColor = new SolidColorBrush();//Цвет цифр

            GridColor.Color = Color.FromArgb(255, 102, 41, 125);
            TextColor.Color = Color.FromArgb(255, 194, 188, 181);

            for (int i = 0; i < xWidth / 10; i++)
            {
                if (i % 10 == 0)
                {
                    Line TempLine = new Line();                                //основная вертикальная линия
                    Panel.SetZIndex(TempLine, 1);
                    TempLine.X1 = TempLine.X2 = TempDigitX;
                    TempLine.Y1 = 11;
                    TempLine.Y2 = 18;
                    TempLine.StrokeThickness = 1;
                    TempLine.Stroke = GridColor;
                    ParentCanvas.Children.Add(TempLine);                   //добавляем на Canvas

                    TextBlock TempTextBlock = new TextBlock();             //пишем текст
                    TempTextBlock.FontSize = 10;
                    TempTextBlock.Foreground = TextColor;
                    TempTextBlock.Text = string.Format("{0:0.0}", Digit);  //задаем форматируемой строке значение цифры
                    // Wider labels (fractional or two-digit) are shifted 6 px left instead of 3 so
                    // they sit roughly centred on their tick; for example, 0.0 is shifted by 3 and
                    // 0.1 by 6.
                    if (Digit % 1 != 0 || Digit >= 10)                     //условия сдвига для десятых дробей и начала цифр из 2-го разряда  
                        Canvas.SetLeft(TempTextBlock, TempDigitX - 6);
                    else
                        Canvas.SetLeft(TempTextBlock, TempDigitX - 3); 
                    Canvas.SetTop(TempTextBlock, -3);

                    ParentCanvas.Children.Add(TempTextBlock);              //добавляем цифру на Canvas
                    Digit += Step;
                }
                // X advances on every iteration, not only on ticks, which is what spaces the ticks
                // 100 px apart.
                TempDigitX += 10;
            }
        }

        private void DeleteDigits()
        {
            ParentCanvas.Children.RemoveRange(0, ParentCanvas.Children.Count);
        }
    }
}
