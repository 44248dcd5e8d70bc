/*
 * Compares a version text downloaded from the web with the running assembly's version and, if the
 * web version is newer, starts an external updater program and shuts the application down.
 * Construction runs a silent check when the per-user registry date says one is due.
 * CheckForUpdates_Click runs an interactive check and reports the outcome in message boxes. Each
 * check that gets past the connectivity test first stores tomorrow's date, so later automatic
 * checks wait until the next day.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Globalization;

namespace CalnoRel
{
    public class Updater
    {
        /// <summary>
        /// Path of the updater executable, started by Process.Start once a newer version is
        /// accepted.
        /// </summary>
        private String _strUpdaterPath;
        private String _strPingUrl;
        private String _strUpdaterUrl;
        /// <summary>
        /// Timeout in milliseconds, assigned to WebRequest.Timeout for the version download.
        /// </summary>
        private int _nTimeout;

        public Updater(String strUpdaterUrl, String strPingUrl, String strUpdaterPath, int nTimeout)
        {
            _strUpdaterUrl = strUpdaterUrl;
            _strPingUrl = strPingUrl;
            _strUpdaterPath = strUpdaterPath;
            _nTimeout = nTimeout;
            // Runs inside the constructor, so a due check may show a prompt, start the updater and
            // request shutdown before construction finishes.
            if (IsScheduledDate())
            {
                CheckForUpdates(true);
            }
        }

        public void CheckForUpdates_Click()
        {
            if (Utils.IsConnectedToInternet(_strPingUrl))
            {
                // A false result covers both "no newer version" and a failed download, because
                // IsNewVersionAvailable swallows errors; both cases show the same up-to-date
                // message.
                if(!CheckForUpdates(false))
                {
                    MessageBox.Show("You have latest version", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            else
            {
                MessageBox.Show("Please check your internet connection and try again", "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// True when no UpdateTime value exists, or when the stored date is today or earlier. A run
        /// on day N stores day N+1, so the automatic check fires the following day or later.
        /// </summary>
        private bool IsScheduledDate()
        {
            bool bRet = true;
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Normevia\CalnoRel", false);
                if (key == null)
                {
                    // A missing key is created and bRet stays true, so the first run triggers a
                    // check.
                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Normevia\CalnoRel");
                }
                else
                {
                    String strDate = (String)key.GetValue("UpdateTime", "No value");
                    if (strDate != "No value")
                    {
                        // Parsed with en-US culture to match the format that
                        // ScheduleNextUpdatePromptForTomorrow writes; only the date part is
                        // compared, so the time of day is ignored.
                        DateTime scheduledDate = DateTime.Parse(strDate, new CultureInfo("en-US", true));
                        if (scheduledDate.Date > DateTime.Now.Date)
                        {
                            bRet = false;
                        }
                    }                    
                }
            }
            catch (Exception)
            {
                // Any failure, such as an unparsable stored value, suppresses the automatic check.
                bRet = false;
            }
            finally
            {
                key.Close();
            }
            return bRet;
        }

        private void ScheduleNextUpdatePromptForTomorrow()
        {
            RegistryKey key = null;
            try
            {
                key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Normevia\CalnoRel", true);

                if (key == null)
                {
                    key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Normevia\CalnoRel");
                }
                // Stores the current time plus one day, formatted with en-US culture, for
                // IsScheduledDate to read back.
                key.SetValue("UpdateTime", DateTime.Now.AddDays(1).ToString(new CultureInfo("en-US", true)));
            }
            catch (Exception)
            {
            }
            finally
            {
                key.Close();
            }
        }

        private bool CheckForUpdates(bool blnSilentMode)
        {
            bool bRet = true;
            // Connectivity is tested here only in silent mode, because CheckForUpdates_Click has
            // already tested it before calling with false.
            if (blnSilentMode && !Utils.IsConnectedToInternet(_strPingUrl))
            {
                bRet = false;
            }
            else
            {
                // Rescheduling happens before the download, so a failed or declined check still
                // postpones the next automatic prompt until tomorrow.
                ScheduleNextUpdatePromptForTomorrow();
                bRet = IsNewVersionAvailable();
                if (bRet)
                {
                    // Only silent mode asks for confirmation, and declining returns false. An
                    // interactive check that finds a newer version starts the updater straight
                    // away.
                    if (blnSilentMode && Confirm("The new version of Normevia Valhalla Software is available. Do you want to download and install it now?") == MessageBoxResult.No)
                    {
                        bRet = false;
                    }
                    else
                    {
                        //New Version found; Start the Updater
                        Process.Start(_strUpdaterPath);
                        Application.Current.Shutdown();
                    }
                }
            }
            
            return bRet;
        }

        private MessageBoxResult Confirm(String message)
        {
            return MessageBox.Show(message, "CalnoRel", MessageBoxButton.YesNo, MessageBoxImage.Question);
        }

        /// <summary>
        /// Reads the response one byte at a time into a list and decodes it as ASCII. Any network
        /// or parse error is swallowed and leaves the result false.
        /// </summary>
        private bool IsNewVersionAvailable()
        {
            bool bRet = false;
            Uri baseUri = new Uri(_strUpdaterUrl);
            WebRequest requestTXT = null;
            WebResponse responseTXT = null;
            requestTXT = WebRequest.Create(baseUri);
            requestTXT.Timeout = _nTimeout;
            string strWeb = "";

            Stream recieveStreamTXT = null;
            try
            {
                responseTXT = requestTXT.GetResponse();
                recieveStreamTXT = responseTXT.GetResponseStream();
                List<byte> readbytes = new List<byte>();
                byte[] readBufferTXT = new byte[1];
                while (recieveStreamTXT.Read(readBufferTXT, 0, 1) > 0)
                {
                    readbytes.AddRange(readBufferTXT);
                }
                strWeb = Encoding.ASCII.GetString(readbytes.ToArray());

                recieveStreamTXT.Close();
                responseTXT.Close();
                requestTXT = null;

                String strEXEVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString().Replace(".", "");
                // The first nine characters of the downloaded text are skipped before the version
                // is read.
                String strWebVersion = strWeb.Substring(9).Replace(".", "");

                //Parse Version
                Utils.ParseVersion(ref strEXEVersion);
                Utils.ParseVersion(ref strWebVersion);
                // If either string is not numeric, long.Parse throws and the catch leaves bRet
                // false.
                if (long.Parse(strEXEVersion) < long.Parse(strWebVersion))
                {
                    bRet = true;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // The stream and response are closed again here in case an exception skipped the
                // closes inside the try block.
                if (recieveStreamTXT != null)
                {
                    recieveStreamTXT.Close();
                }
                if (responseTXT != null)
                {
                    responseTXT.Close();
                }

                requestTXT = null;
            }
            return bRet;
        }

        
    }
}
