/*
 * Reads the screen's horizontal and vertical pixels per logical inch through GDI and caches each
 * value in a static field. Each property gets a device context, asks GetDeviceCaps for one index,
 * then releases the context. Zero marks a value as not yet read, so a zero result is fetched again
 * on the next access.
 */
using System;
using System.Media;
using System.Runtime.InteropServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.TextFormatting;


namespace CalnoRel
{
    #region DeviceResolution

    public class DeviceResolution
    {
        /// <summary>
        /// Capability indices passed to GetDeviceCaps to select horizontal or vertical pixels per
        /// logical inch.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        [DllImport("User32.dll")]
        private static extern IntPtr GetDC(HandleRef hWnd);

        [DllImport("User32.dll")]
        private static extern int ReleaseDC(HandleRef hWnd, HandleRef hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(HandleRef hdc, int capindex);

        IntPtr hdc;

        private static int _LogPixelsX = 0;
        static int _LogPixelsY = 0;

        public static int LogPixelsX
        {
            get
            {
                if (_LogPixelsX == 0)
                {
                    // A zero window handle makes GetDC return the device context for the whole
                    // screen.
                    HandleRef h1 = new HandleRef(null, IntPtr.Zero);
                    HandleRef h2 = new HandleRef(null, DeviceResolution.GetDC(h1));
                    _LogPixelsX = DeviceResolution.GetDeviceCaps(h2, LOGPIXELSX);
                    // Releases the context from GetDC right after the one query.
                    DeviceResolution.ReleaseDC(h1, h2);
                }
                return _LogPixelsX;
            }
        }

        public static int LogPixelsY
        {
            get
            {
                if (_LogPixelsY == 0)
                {
                    HandleRef h1 = new HandleRef(null, IntPtr.Zero);
                    HandleRef h2 = new HandleRef(null, DeviceResolution.GetDC(h1));
                    _LogPixelsY = DeviceResolution.GetDeviceCaps(h2, LOGPIXELSY);
                    DeviceResolution.ReleaseDC(h1, h2);
                }
                return _LogPixelsY;
            }
        }
    }
    #endregion


}
