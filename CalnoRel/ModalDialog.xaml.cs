/*
 * Emulates a blocking message box inside the window. ShowHandlerDialog sets the text and which
 * buttons show, disables the parent given by SetParent, and pushes a nested dispatcher frame so
 * input keeps being processed while the caller waits. A button click runs Close, which stores the
 * answer, re-enables the parent and ends the frame, so ShowHandlerDialog returns that answer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CalnoRel
{
    /// <summary>
    /// A message over the window. ShowHandlerDialog disables the parent and blocks, running the
    /// dispatcher, until a button is pressed; it returns true for Yes or OK.
    /// </summary>
    public partial class ModalDialog : UserControl
    {
        private UIElement parent;
        private DispatcherFrame frame;
        private bool result;

        public ModalDialog()
        {
            InitializeComponent();
        }

        public bool IsShowed { get; private set; }

        public void SetParent(UIElement parent)
        {
            this.parent = parent;
        }

        public bool ShowHandlerDialog(string message, MessageBoxButton buttons, MessageBoxImage image)
        {
            MessageText.Text = message;
            // Button mapping, for example: YesNoCancel shows Yes, No and Cancel and hides OK,
            // while OK shows only the OK button.
            OkButton.Visibility = buttons == MessageBoxButton.OK || buttons == MessageBoxButton.OKCancel ? Visibility.Visible : Visibility.Collapsed;
            YesButton.Visibility = NoButton.Visibility = buttons == MessageBoxButton.YesNo || buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;
            CancelButton.Visibility = buttons == MessageBoxButton.OKCancel || buttons == MessageBoxButton.YesNoCancel ? Visibility.Visible : Visibility.Collapsed;

            Visibility = Visibility.Visible;
            IsShowed = true;
            // With no parent set, the rest of the window stays enabled.
            if (parent != null)
                parent.IsEnabled = false;

            // The nested frame keeps the UI responsive, and PushFrame returns only after Close
            // sets Continue to false.
            frame = new DispatcherFrame();
            Dispatcher.PushFrame(frame);
            return result;
        }

        private void Close(bool answer)
        {
            result = answer;
            Visibility = Visibility.Collapsed;
            IsShowed = false;
            if (parent != null)
                parent.IsEnabled = true;
            frame.Continue = false;
        }

        private void PositiveButton_Click(object sender, RoutedEventArgs e)
        {
            Close(true);
        }

        private void NegativeButton_Click(object sender, RoutedEventArgs e)
        {
            Close(false);
        }
    }
}
