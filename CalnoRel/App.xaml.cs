/*
 * Starts the WPF application from its own Main, so that a dated debug log file is attached as a
 * Debug trace listener before the App object is built. The constructor fills
 * Application.Properties with a page count, AES settings and an encryption flag, then hooks the
 * startup and dispatcher-exception handlers. At startup the main window is picked by pack URI, and
 * a first command-line argument that mentions .vks or .vkm is stored under ActionStartItem.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.IO;
using System.Security.Policy;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace CalnoRel
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        [STAThread]
        static void Main()
        {
            // The file name pads the year to four digits and the month and day to two each, so
            // there is one log file per calendar day in the assembly's directory.
            string dateStr = string.Format(@"{0}\debug_log_{1:D04}_{2:D02}_{3:D02}.txt", System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase), DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            // CodeBase is a URI, so the directory keeps its scheme prefix; the first six
            // characters are cut so that the listener gets a plain file path.
            TextWriterTraceListener listener = new TextWriterTraceListener(dateStr.Substring(6));

            Debug.Listeners.Add(listener);
            // With AutoFlush on, each Debug write reaches the file at once, so the log is complete
            // even if the process dies.
            Debug.AutoFlush = true;

            App app = new App();
            app.InitializeComponent();
            // Closing the main window ends the application even if other windows are still open.
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run();
        }

        public App()
        {
            Current.Properties["NUM_PAGES_ENABLED"] = 1;

            Current.Properties["AES_KEY"] = "PLACEHOLDER_KEY!";
            Current.Properties["AES_KEY_SIZE"] = 128;
            Current.Properties["AES_PADDING_MODE"] = System.Security.Cryptography.PaddingMode.PKCS7;
            Current.Properties["AES_CIPHER_MODE"] = System.Security.Cryptography.CipherMode.ECB;

            Current.Properties["IsEncryptEnabled"] = true;
            Startup += new StartupEventHandler(OnStartup);
            DispatcherUnhandledException += App_DispatcherUnhandledException;
        }

        /// <summary>
        /// e.Handled is left false, so once the box is closed WPF still treats the exception as
        /// unhandled.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(string.Format("An unhandled exception has occurred.\n{0}", e.Exception.ToString()), Assembly.GetExecutingAssembly().GetName().CodeBase, MessageBoxButton.OK, MessageBoxImage.Hand);
        }

        void OnStartup(object sender, StartupEventArgs e)
        {
            StartupUri = new Uri("pack://application:,,,/MainWindow.xaml");

            if (e.Args.Length > 0)
            {
                // Only the first argument is checked, and Contains matches the extension anywhere
                // in the text, not just at its end.
                if (e.Args[0].Contains(".vks") || e.Args[0].Contains(".vkm"))
                {
                    Current.Properties["ActionStartItem"] = e.Args[0];
                }
            }
        }
    }
}
