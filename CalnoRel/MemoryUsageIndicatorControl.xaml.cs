/*
 * Code-behind that only loads the control's XAML layout and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace CalnoRel
{
    public partial class MemoryUsageIndicatorControl : UserControl
    {
        public MemoryUsageIndicatorControl()
        {
            InitializeComponent();
        }
    }
}
