/*
 * Settings panel: hyperlink clicks open their target outside the app, and the update button reuses
 * the main window's update check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Ink;

namespace CalnoRel
{
    public partial class Settings : UserControl
    {
        public Settings()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(Object sender, RequestNavigateEventArgs e)
        {
            var link = (Hyperlink)sender;
            var uri = link.NavigateUri.ToString();
            // Hands the link's URI to Process.Start instead of navigating inside the control.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(uri));
            // Marking the event handled stops WPF navigating the link itself.
            e.Handled = true;
        }

        private void btnCheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            MainWindow main = Application.Current.MainWindow as MainWindow;
            // Passes on the original sender and arguments unchanged.
            main.btnCheckForUpdates_Click(sender, e);
        }
    }
}
