/*
 * Checks the library round trip and two Utils helpers. A built .vks image is encrypted and
 * decrypted with the application's cipher settings, and its header is parsed back. Decryption must
 * reject unencrypted and truncated input. ParseVersion is given a trimmed version answer, and the
 * reachability probe runs against a short-lived local server and then against the same port once
 * it is closed.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using AESEncryption;
using CalnoRel;
using TimelineEditor;
using Xunit;

namespace CalnoRel.Tests
{
    public class VKSFileTests
    {
        // The file settings that App.xaml.cs puts in the application properties.
        private const string Key = "PLACEHOLDER_KEY!";
        private static RijndaelWrapper AppWrapper()
        {
            // A 128-bit key, PKCS7 padding and ECB mode, as the application uses for its files.
            return new RijndaelWrapper(128, PaddingMode.PKCS7, CipherMode.ECB);
        }

        /// <summary>
        /// Laid out as MainWindow.GetVKSStream writes it: header sector, one page sector, the macro.
        /// </summary>
        private static byte[] VksImage(VKSHeader header)
        {
            // The page sector is filled with 0xFF, and one macro header with a one-byte body
            // follows it.
            byte[] page = new byte[VKS.VKS_PAGE_SIZE];
            Utils.InitializeArray(ref page, 0xFF);
            VKMHeader macroHeader = new VKMHeader { FileName = "jump.vkm", MacroDataSize = 1 };
            return header.Serialize().Concat(page).Concat(macroHeader.Serialize()).Concat(new byte[] { 0xFF }).ToArray();
        }

        [Fact]
        public void EncryptedLibraryDecryptsToTheSameImageAndHeader()
        {
            VKSHeader header = new VKSHeader
            {
                version = VKS.VKS_VERSION, date = "12/14/2026", author = "Author", file_name = "macros.vks", comments = "Comments",
                num_pages_enabled = 1, num_macros_loaded = 1, address_library = 8192, address_free_space = 8192 + 513
            };
            byte[] image = VksImage(header);

            byte[] cipher = AppWrapper().Encrypt(image, Key);
            // Compares only the first block, which is enough to show the output is not the plain
            // image.
            Assert.NotEqual(image.Take(16), cipher.Take(16));
            byte[] plain = AppWrapper().Decrypt(cipher, Key);
            Assert.Equal(image, plain);

            VKSHeader read = new VKSHeader();
            read.Deserialize(plain);
            Assert.Equal(new object[] { header.version, header.date, header.author, header.file_name, header.comments,
                                        header.num_pages_enabled, header.num_macros_loaded, header.address_library, header.address_free_space },
                         new object[] { read.version, read.date, read.author, read.file_name, read.comments,
                                        read.num_pages_enabled, read.num_macros_loaded, read.address_library, read.address_free_space });
        }

        [Fact]
        public void DecryptRejectsPlainAndCutFiles()
        {
            byte[] image = VksImage(new VKSHeader { date = "", author = "", file_name = "", comments = "" });
            byte[] cipher = AppWrapper().Encrypt(image, Key);

            Assert.ThrowsAny<CryptographicException>(() => AppWrapper().Decrypt(image, Key));
            // The cut cipher is no longer a whole number of 16-byte blocks, which
            // TransformFinalBlock rejects.
            Assert.ThrowsAny<CryptographicException>(() => AppWrapper().Decrypt(cipher.Take(cipher.Length - 1).ToArray(), Key));
        }

        [Fact]
        public void ParseVersionKeepsTheDigitsOfTheVersionAnswer()
        {
            // Updater.IsNewVersionAvailable hands over the answer from character 9 on, dots removed.
            string web = "<version>1.0.12.0</version>".Substring(9).Replace(".", "");
            Utils.ParseVersion(ref web);
            Assert.Equal("10120", web);
        }

        [Fact]
        public void IsConnectedToInternetIsTrueOnlyWhenTheServerAnswers()
        {
            // Port 0 lets the system pick a free port, which is then read back from LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Thread server = new Thread(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    // Reads the request once, without parsing it, and then sends a 404. The probe
                    // must still report true because the WebException carries a response.
                    stream.Read(new byte[4096], 0, 4096);
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 404 Not Found\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            });
            server.Start();
            try
            {
                Assert.True(Utils.IsConnectedToInternet("http://127.0.0.1:" + port + "/"));
            }
            finally
            {
                // Joined with a timeout, so a server thread still waiting for a connection cannot
                // hang the test; Stop then ends its wait.
                server.Join(5000);
                listener.Stop();
            }
            // The same port, now closed.
            Assert.False(Utils.IsConnectedToInternet("http://127.0.0.1:" + port + "/"));
        }
    }
}
