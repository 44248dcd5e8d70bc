/*
 * Shows the connection state through StatusIcon: the IsConnected setter sets the icon's flag,
 * caption and brush together, and the getter reads the flag back from the icon.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace CalnoRel
{
    /// <summary>
    /// Shows whether the controller is connected, with a GPStatusIconControl.
    /// </summary>
    public partial class IsConnectedIndicate : UserControl
    {
        public IsConnectedIndicate()
        {
            InitializeComponent();
            // Goes through the setter so the icon starts red and captioned not connected.
            IsConnected = false;
        }

        public bool IsConnected
        {
            get { return StatusIcon.GPStatus; }
            set
            {
                StatusIcon.GPStatus = value;
                StatusIcon.IconYesNoName = value ? "connected" : "not connected";
                StatusIcon.BackgroundBrush = value ? Brushes.LimeGreen : Brushes.Red;
            }
        }
    }
}
