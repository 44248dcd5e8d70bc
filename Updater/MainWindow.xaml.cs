/*
 * Downloads a setup program into a folder under the user's application data and shows the
 * download's progress. One button then either cancels the download or starts the downloaded setup.
 * The constructor starts the download at once. The progress and completion handlers update the
 * window. The click handler checks whether the shared WebClient is still busy to choose between
 * cancelling and running the file at fileName.
 */
using System;
using System.Net;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows;
using System.IO;
using System.Diagnostics;

namespace Updater
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Kept as a field so the click handler can check IsBusy and cancel the download the
        /// constructor started.
        /// </summary>
        public WebClient wc;
        public string fileName = "";
        public MainWindow()
        {
            InitializeComponent();
            Button1.Content = "Cancel";
            // Fetched over HTTPS, so the setup that is run is the one the update host sent.
            System.Uri URI = new Uri("https://updates.example/downloads/product/product_setup.exe");
            string[] segments = URI.Segments;
            string mainPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\Example Software\\";
            if (!Directory.Exists(mainPath)) { Directory.CreateDirectory(mainPath); }
            // The last URI segment names the local file, so ".../product/product_setup.exe"
            // becomes mainPath + "product_setup.exe".
            fileName = mainPath +segments[segments.Length - 1];
            wc = new WebClient();
            wc.Headers.Add("user-agent", "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705;)");
            wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
            wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
            wc.DownloadFileAsync(URI, fileName);
        }
        void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A cancel only comes from the click handler, which has already closed the window.
            if (e.Cancelled)
                return;
            // A failed download leaves no setup to run: say why and close.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message,"Example Software Updater",MessageBoxButton.OK,MessageBoxImage.Error);
                this.Close();
                return;
            }
            Button1.Content = "Install";
            this.UpdateLayout();
        }
        public void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Progress.Value = e.ProgressPercentage;
            StatusText.Text = "Progress: " + e.ProgressPercentage.ToString() + " %";
        }
        private void Button1_Click(object sender, RoutedEventArgs e)
        {
            // While the download runs, the button reads "Cancel" and nothing is started.
            if (wc.IsBusy)
            {
                wc.CancelAsync();
                this.Close();
                return;
            }
            try
            {
                ProcessStartInfo Info = new ProcessStartInfo(fileName);
                Info.WindowStyle = ProcessWindowStyle.Normal;
                Process.Start(Info);
                this.Close();
            }
            catch (Exception ex)
            {
                // If the start fails, the window stays open, so the user can press Install again.
                MessageBox.Show(ex.Message,"Example Software Updater",MessageBoxButton.OK,MessageBoxImage.Error);
            }
        }

    }
}
