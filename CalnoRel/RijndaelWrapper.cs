using System.Security.Cryptography;
using System.Text;

namespace AESEncryption
{
    /// <summary>
    /// The encryption of .vks and .vkm files: Rijndael with the key size, padding and mode given,
    /// a 128-bit block and the UTF-8 bytes of the key text.
    /// </summary>
    public class RijndaelWrapper
    {
        private readonly int keySize;
        private readonly PaddingMode padding;
        private readonly CipherMode mode;

        public RijndaelWrapper(int keySize, PaddingMode padding, CipherMode mode)
        {
            this.keySize = keySize;
            this.padding = padding;
            this.mode = mode;
        }

        public byte[] Encrypt(byte[] data, string key)
        {
            using (RijndaelManaged rijndael = Create(key))
            using (ICryptoTransform encryptor = rijndael.CreateEncryptor())
            {
                return encryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Throws CryptographicException on data that is not such a cipher text.
        /// </summary>
        public byte[] Decrypt(byte[] data, string key)
        {
            using (RijndaelManaged rijndael = Create(key))
            using (ICryptoTransform decryptor = rijndael.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(data, 0, data.Length);
            }
        }

        private RijndaelManaged Create(string key)
        {
            RijndaelManaged rijndael = new RijndaelManaged();
            rijndael.KeySize = keySize;
            rijndael.BlockSize = 128;
            rijndael.Padding = padding;
            rijndael.Mode = mode;
            rijndael.Key = Encoding.UTF8.GetBytes(key);
            rijndael.IV = new byte[16];
            return rijndael;
        }
    }
}
