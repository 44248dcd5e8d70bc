/*
 * Stateless helpers used around the VKS format and the update check. Each method works only on its
 * arguments, except that the button map reads UIHelper.ButtonsText and the reachability probe
 * makes a web request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Media;
using TimelineEditor;

namespace CalnoRel
{
    /// <summary>
    /// Helpers of the VKS format, the button lists and the update check.
    /// </summary>
    public static class Utils
    {
        /// <summary>
        /// Every Buttons value with its long caption from UIHelper.ButtonsText.
        /// </summary>
        public static Dictionary<TKey, TValue> ButtonsEnumToDictionary<TKey, TValue>()
        {
            var result = new Dictionary<TKey, TValue>();
            foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
            {
                // The double cast through object lets the caller choose TKey and TValue. Any types
                // other than Buttons and string, or their base types, throw InvalidCastException.
                result.Add((TKey)(object)button, (TValue)(object)UIHelper.ButtonsText[button].Long);
            }
            return result;
        }

        public static void InitializeArray(ref byte[] array, byte value)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = value;
        }

        public static void InitializeArray(ref ushort[] array, ushort value)
        {
            for (int i = 0; i < array.Length; i++)
                array[i] = value;
        }

        /// <summary>
        /// Fills each row in turn; a null row throws NullReferenceException.
        /// </summary>
        public static void InitializeArray(ref byte[][] array, byte value)
        {
            for (int i = 0; i < array.Length; i++)
                InitializeArray(ref array[i], value);
        }

        public static void InitializeArray(ref ulong[][] array, ulong value)
        {
            foreach (ulong[] row in array)
                for (int i = 0; i < row.Length; i++)
                    row[i] = value;
        }

        /// <summary>
        /// For example, 0x12345678 gives a low word of 0x5678 and a high word of 0x1234.
        /// </summary>
        public static ushort LowWord(uint value)
        {
            return (ushort)(value & 0xFFFF);
        }

        public static ushort HighWord(uint value)
        {
            return (ushort)(value >> 16);
        }

        /// <summary>
        /// Inverse of LowWord and HighWord: CreateInt(0x5678, 0x1234) gives 0x12345678.
        /// </summary>
        public static int CreateInt(ushort lowWord, ushort highWord)
        {
            return (int)((uint)highWord << 16 | lowWord);
        }

        /// <summary>
        /// Alpha is dropped; the three bytes are in R, G, B order.
        /// </summary>
        public static byte[] SolidColorBrushToBytes(SolidColorBrush brush)
        {
            return new byte[] { brush.Color.R, brush.Color.G, brush.Color.B };
        }

        /// <summary>
        /// True when the server at url answers a short request, whatever its status.
        /// </summary>
        public static bool IsConnectedToInternet(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                // A limit of five seconds, in milliseconds, on getting the response.
                request.Timeout = 5000;
                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException ex)
            {
                // An error status such as 404 still arrives as a response, so the server counts as
                // reachable, and the response is closed to free the connection. Timeouts and
                // refused connections have no response and give false.
                if (ex.Response != null)
                {
                    ex.Response.Close();
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Keeps only the digits, so "1010&lt;/version&gt;" becomes "1010".
        /// </summary>
        public static void ParseVersion(ref string version)
        {
            // A null version throws ArgumentNullException from Where.
            version = new string(version.Where(char.IsDigit).ToArray());
        }
    }
}
