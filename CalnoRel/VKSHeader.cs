/*
 * Converts a header record to and from a fixed 4096-byte block. Serialize prepares the block
 * through Utils.InitializeArray with 0xff and then writes each field at a fixed offset;
 * Deserialize reads the same offsets back. Text fields are UTF-8, cut or zero-padded to fixed
 * widths, and numbers use BitConverter's machine byte order.
 */
using System;
using System.Text;

namespace CalnoRel
{
    public class VKSHeader
    {
        public const ushort VKS_HEADER_SIZE = 4096;

        public byte version;
        public String date;
        public String author;
        public String file_name;
        public String comments;
        public byte num_pages_enabled;
        public UInt16 num_macros_loaded;
        public UInt32 address_library;
        public UInt32 address_free_space;

        public VKSHeader()
        {
        }

        /// <summary>
        /// date, author, file_name and comments must be non-null, because each is passed to
        /// GetBytes or Replace.
        /// </summary>
        public Byte[] Serialize()
        {
            #region Intitial other header variables
            Byte[] bStream = new Byte[VKS_HEADER_SIZE];
            Byte[] bStreamTemp = null;
            UTF8Encoding utfStr = new System.Text.UTF8Encoding();

            //Initialize the whole Array
            Utils.InitializeArray(ref bStream, 0xff);
            #endregion

            #region Serialize Out Header
            // Layout: version at 0, date at 1–10, author at 11–42, file_name at 43–106, comments
            // at 107–362, pages at 363, macro count at 364–365, library address at 366–369 and
            // free-space address at 370–373.
            bStreamTemp = new Byte[] { this.version };
            Array.Copy(bStreamTemp, 0, bStream, 0, bStreamTemp.Length);

            bStreamTemp = utfStr.GetBytes(date);
            Byte[] bStreamTempHelp = new Byte[10];
            // At most 10 bytes are copied. Shorter text leaves zeros in the rest of the helper,
            // and Deserialize strips them as padding.
            Array.Copy(bStreamTemp, bStreamTempHelp, bStreamTemp.Length <= 10 ? bStreamTemp.Length : 10);
            Array.Copy(bStreamTempHelp, 0, bStream, 1, bStreamTempHelp.Length);

            // Embedded NULs are removed before encoding, because Deserialize treats every zero as
            // padding.
            bStreamTemp = utfStr.GetBytes(author.Replace("\0", ""));
            bStreamTempHelp = new Byte[32];
            Array.Copy(bStreamTemp, bStreamTempHelp, bStreamTemp.Length <= 32 ? bStreamTemp.Length : 32);
            Array.Copy(bStreamTempHelp, 0, bStream, 11, bStreamTempHelp.Length);

            bStreamTemp = utfStr.GetBytes(file_name.Replace("\0", ""));
            bStreamTempHelp = new Byte[64];
            Array.Copy(bStreamTemp, bStreamTempHelp, bStreamTemp.Length <= 64 ? bStreamTemp.Length : 64);
            Array.Copy(bStreamTempHelp, 0, bStream, 43, bStreamTempHelp.Length);

            bStreamTemp = utfStr.GetBytes(comments.Replace("\0", ""));
            bStreamTempHelp = new Byte[256];
            Array.Copy(bStreamTemp, bStreamTempHelp, bStreamTemp.Length <= 256 ? bStreamTemp.Length : 256);
            Array.Copy(bStreamTempHelp, 0, bStream, 107, bStreamTempHelp.Length);

            bStreamTemp = BitConverter.GetBytes((short)(this.num_pages_enabled));
            // Only the first byte of the two-byte short is copied; a byte field never exceeds 255,
            // so on a little-endian machine this is the whole value.
            Array.Copy(bStreamTemp, 0, bStream, 363, 1);

            bStreamTemp = BitConverter.GetBytes(this.num_macros_loaded);
            Array.Copy(bStreamTemp, 0, bStream, 364, bStreamTemp.Length);

            bStreamTemp = BitConverter.GetBytes(this.address_library);
            Array.Copy(bStreamTemp, 0, bStream, 366, bStreamTemp.Length);

            bStreamTemp = BitConverter.GetBytes(this.address_free_space);
            Array.Copy(bStreamTemp, 0, bStream, 370, bStreamTemp.Length);
            #endregion

            return bStream;
        }

        public void Deserialize(Byte[] stream)
        {
            UTF8Encoding utfStr = new System.Text.UTF8Encoding();
            // The input must hold at least 374 bytes, because the last read takes four bytes at
            // offset 370; a shorter array throws.
            version = stream[0];
            date = utfStr.GetString(stream, 1, 10).Replace("\0", "");
            author = utfStr.GetString(stream, 11, 32).Replace("\0", "");
            file_name = utfStr.GetString(stream, 43, 64).Replace("\0", "");
            comments = utfStr.GetString(stream, 107, 256).Replace("\0", "");
            num_pages_enabled = stream[363];
            num_macros_loaded = BitConverter.ToUInt16(stream, 364);
            address_library = BitConverter.ToUInt32(stream, 366);
            address_free_space = BitConverter.ToUInt32(stream, 370);
        }
    }
}
