/*
 * Shows the running assembly's version in the About control and hands a clicked hyperlink's
 * address to Process.Start, marking the navigation event handled.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.Reflection;

namespace CalnoRel
{
    public partial class About : UserControl
    {
        public About()
        {
            InitializeComponent();
            AppVersionTextBox.Text = "Version: " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            String navigateUri = link.NavigateUri.ToString();
            Process.Start(new ProcessStartInfo(navigateUri));
            // Marks the event handled so the hyperlink does not navigate any further on its own.
            e.Handled = true;
        }
    }
}
