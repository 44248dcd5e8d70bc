using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace CalnoRel
{
    /// <summary>
    /// Dims the window and shows its content in the middle; a PopupTemplate inside closes it.
    /// </summary>
    public class PopupMask : UserControl
    {
        public PopupMask()
        {
            Focusable = true;
            Background = new SolidColorBrush(Color.FromArgb(0x99, 0, 0, 0));
            HorizontalContentAlignment = HorizontalAlignment.Center;
            VerticalContentAlignment = VerticalAlignment.Center;
        }
    }
}
