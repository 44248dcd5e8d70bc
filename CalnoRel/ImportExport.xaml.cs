/*
 * Shows a mask over its content while disconnected; setting IsConnected switches the mask's
 * visibility before storing the flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace CalnoRel
{
    public partial class ImportExport : UserControl
    {
        bool _IsConnected;
        public bool IsConnected
        {
            get { return _IsConnected; }
            set
            {
                if (value)
                {
                    // Hidden, unlike Collapsed, keeps the mask's layout space while not drawing
                    // it.
                    DisconectedMask.Visibility = Visibility.Hidden;
                }
                else
                {
                    DisconectedMask.Visibility = Visibility.Visible;
                }
                _IsConnected = value;
            }
        }


        public ImportExport()
        {
            InitializeComponent();
        }
    }
}
