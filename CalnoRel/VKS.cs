/*
 * Loads, checks, edits and saves an encrypted binary settings file made of a header area, a run of
 * 4096-byte button pages and a packed library of macros; each macro is a 512-byte header followed
 * by its data. ReadVKS decrypts the file. Validate checks header fields at fixed offsets and walks
 * every macro, and ParseLibrary fills VkmLibrary using the same walk. DeserializePage turns each
 * page's bytes into tooltip states and binds macros to buttons, while SerializePage and SaveVKS go
 * the other way. Macros in VkmLibrary carry offsets relative to the library start, kept packed in
 * list order by RecalculateLibraryOffsets, but pages store absolute addresses, so both directions
 * add or subtract a library base derived from _header.num_pages_enabled.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Globalization;

using System.Text;
using System.Linq;
using System.Windows.Media;

using System.Security.Cryptography;

using AESEncryption;
using TimelineEditor;




namespace CalnoRel
{
    /// <summary>
    /// Holds one file in memory: _header describes the layout and VkmLibrary the macros, while the
    /// page objects live in the main window and are passed in to be serialized or filled.
    /// </summary>
    public class VKS
    {

        public const uint VKS_MAX_SIZE = 1048576; // 1 megabyte
        /// <summary>
        /// The library base used throughout is this size times (num_pages_enabled + 1): one
        /// page-sized block for the header area, then one block per enabled page.
        /// </summary>
        public const ushort VKS_PAGE_SIZE = 4096; // bytes, offset mod 512
        /// <summary>
        /// Every macro in the library starts with a header of this size; its data size sits at
        /// offset 35 and its 64-byte name at offset 39 inside that header.
        /// </summary>
        public const ushort VKM_HEADER_SIZE = 512; // bytes
        public const byte VKS_VERSION      = 1;   // VKS format ver. 1

        /// <summary>
        /// num_pages_enabled here sets the library base for every offset conversion, so it must
        /// match the loaded file before ParseLibrary or DeserializePage run.
        /// </summary>
        public VKSHeader    _header;                 // 4096 bytes total
        public byte[]       _library;                // Library buffer
        public byte[]       _recorded_vkm;           // Last recorded VKM

        // Holds the size of the VKM library size
        private ulong _VKMLibrarySize;

        /// <summary>
        /// Library bytes, equal to the end of the last macro in VkmLibrary; every write goes
        /// through the setter so the UI stays current.
        /// </summary>
        public ulong VKMLibrarySize
        {
            get { return _VKMLibrarySize; }

            // Stores the value first, then passes MacrosSize, which reads the stored value, to the
            // progress bar.
            set
            {
                _VKMLibrarySize = value;
                UIHelper.UpdateProgressBar(MacrosSize);
            }
        }

        // Holds the VKM data as VKMInfo objects
        public List<VKMInfo> VkmLibrary = new List<VKMInfo>();

        /// <summary>
        /// Total bytes taken by the header block, the pages and the library. Example: 1 page and a
        /// 2224-byte library give (1 + 1) * 4096 + 2224 = 10416.
        /// </summary>
        public ulong MacrosSize
        {            
            get { return (((ulong)(_header.num_pages_enabled + 1) * VKS_PAGE_SIZE) + _VKMLibrarySize); }          
        }

        /// <summary>
        /// Builds an empty one-page file with placeholder header text and today's date in US
        /// month/day/year form. The library and free-space addresses both start at the library
        /// base, since no macro is loaded.
        /// </summary>
        public VKS()
        {
            this._header                 = new VKSHeader();
            this._header.version         = VKS_VERSION;
            this._header.date            = DateTime.Now.ToString("MM/dd/yyyy", new CultureInfo("en-US"));
            this._header.author          = "Author";
            this._header.file_name       = "unsaved.vks";
            this._header.comments        = "Comments";
            this._header.num_pages_enabled = 1;
            this._header.num_macros_loaded = 0;            
            this._header.address_library = (uint)(VKS_PAGE_SIZE + _header.num_pages_enabled * VKS_PAGE_SIZE);
            this._header.address_free_space = this._header.address_library;
            // Goes through the property so the progress bar starts at the size of the empty file.
            VKMLibrarySize = 0;
        }

        /// <summary>
        /// Encrypts the whole buffer with the AES size, padding, mode and key stored in
        /// Application.Current.Properties, then writes the ciphertext; FileMode.Create replaces any
        /// existing file. Those properties must be set before saving.
        /// </summary>
        public void SaveVKS(String filePath, byte[] bytes)
        {

            // Encrypt the file _before_ writing it to the file.
            RijndaelWrapper encryption = new RijndaelWrapper
                ((int)Application.Current.Properties["AES_KEY_SIZE"],
                (PaddingMode)Application.Current.Properties["AES_PADDING_MODE"],
                (CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);

            bytes = encryption.Encrypt(bytes, (string)Application.Current.Properties["AES_KEY"]);
            using (var writer = new BinaryWriter(new FileStream(filePath, FileMode.Create)))
            {
                 // BinaryWriter.Write(byte[]) writes the bytes as they are, with no length prefix,
                 // so the file holds exactly the ciphertext.
                 writer.Write(bytes);
            }           
        }

        /// <summary>
        /// Returns the decrypted file bytes, or null when the file does not exist or decryption
        /// throws. In the second case it also shows an error box, so callers only need the null
        /// check.
        /// </summary>
        public byte[] ReadVKS(String filePath)
        {
            byte[] bytes = null;

            if (File.Exists(filePath))
            {

                // FileShare.ReadWrite lets the file be read while another handle has it open for
                // writing.
                using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    long length = (new FileInfo(filePath)).Length;
                    bytes = reader.ReadBytes((int)length);
                }

                // Decrypt the file _after_ reading it from the file.
                RijndaelWrapper encryption = new RijndaelWrapper
                     ((int)Application.Current.Properties["AES_KEY_SIZE"],
                     (PaddingMode)Application.Current.Properties["AES_PADDING_MODE"],
                    (CipherMode)Application.Current.Properties["AES_CIPHER_MODE"]);
                // Any exception from decryption becomes the error box and a null result instead of
                // being passed up.
                try
                {
                    bytes = encryption.Decrypt(bytes, (string)Application.Current.Properties["AES_KEY"]);
                }
                catch (Exception)
                {
                    MessageBox.Show("Invalid file format.", "CalnoRel", MessageBoxButton.OK,
                                 MessageBoxImage.Error);
                    bytes = null;
                }
            }
            return bytes;
        }


        /// <summary>
        /// Reads the data length from a macro header, the same field Validate and ParseLibrary use;
        /// the whole macro occupies this value plus 512 bytes.
        /// </summary>
        public uint GetVkmDataSize(byte[] bytes)
        {
            return (uint)BitConverter.ToInt32(bytes, 35);
        }

        /// <summary>
        /// Decodes the 64-byte name field at offset 39 of a macro header and drops the zero padding
        /// that SetVkmFileName leaves after shorter names.
        /// </summary>
        internal String GetVkmFileName(byte[] stream)
        {
            var UTF8Encoding = new UTF8Encoding();
            string name = UTF8Encoding.GetString(stream, 39, 64);

            name = name.Replace("\0", "");
            return name;
        }

        /// <summary>
        /// Checks a decrypted file before loading; at least 374 bytes are needed so every header
        /// field up to offset 373 can be read. Returns 0 when all checks pass, otherwise -1 to -6
        /// for the first failing check. -5 covers both a bad free-space address and a macro running
        /// past it, and -6 a macro rejected by the timeline editor, already reported through
        /// UIHelper.ProcessVKMError. Nothing is stored: the macros built during the walk are
        /// discarded.
        /// </summary>
        internal sbyte Validate(ref byte[] stream)
        {
            sbyte code = 0;

            // Check version
            if (stream == null || stream.Length < 374 || stream[0] != VKS_VERSION)
            {
                return -1;
            }

            // Check number of pages
            byte num_pages_enabled = stream[363];
            if (num_pages_enabled < 1 || num_pages_enabled > 16)
            {
                return -2;
            }

            // Check number of macros loaded
            ushort num_macros_loaded = BitConverter.ToUInt16(stream, 364);
            if (num_macros_loaded < 0 || num_macros_loaded > 1024)
            {
                return -3;
            }

            // Check library address            
            uint library_address = BitConverter.ToUInt32(stream, 366);
            // With 1 page the library may not start before 4096 + 4096 = 8192.
            if (library_address < (VKS_PAGE_SIZE + num_pages_enabled * VKS_PAGE_SIZE))
            {
                return -4;
            }

            // Check free space address
            uint free_space_address = BitConverter.ToUInt32(stream, 370);
            // The free-space address marks the end of the library. It may equal library_address
            // for an empty library but may not point past the decrypted data.
            if (free_space_address < library_address || free_space_address > (uint)stream.Length)
            {
                return -5;
            }

            // Validate all macros in library
            uint i = library_address;
            // Walks macros back to back, each taking 512 header bytes plus the size stored at its
            // offset 35. Example: a library at 8192 whose first macro has size 100 puts the next
            // one at 8192 + 612 = 8804. Every step adds at least 512, so the loop always ends.
            while (i < free_space_address)
            {
                // The size field spans bytes 35 to 38 of the macro, so 39 bytes must remain before
                // it can be read.
                if ((ulong)i + 39 > (ulong)stream.Length)
                {
                    return -5;
                }

                uint size = BitConverter.ToUInt32(stream, (int)i + 35);
                // The sum is done in ulong so a huge stored size cannot wrap around and pass the
                // check; passing it also keeps the copy below inside the stream.
                if ((ulong)i + VKM_HEADER_SIZE + size > (ulong)free_space_address)
                {
                    return -5;
                }

                var macro = new VKMInfo();
                macro.Offset = (uint)(i - (VKS_PAGE_SIZE + _header.num_pages_enabled * VKS_PAGE_SIZE));
                macro.Size = (uint)(VKM_HEADER_SIZE + size);
                macro.Data = new byte[(VKM_HEADER_SIZE + size)];
                Array.Copy(stream, i, macro.Data, 0, (VKM_HEADER_SIZE + size));

                var MainWindow = Application.Current.MainWindow as MainWindow;
                // The main window's timeline editor checks the macro contents; a nonzero result is
                // one of its Errors values.
                int result = MainWindow.TimeLineEditorControl.ValidateVKM(macro.Data);

                if (result != 0)
                {
                    UIHelper.ProcessVKMError((Errors)result);
                    return -6;
                }

                i += macro.Size;
            }
            return code;
        }

        /// <summary>
        /// Writes fileName in place into the 64-byte name field at offset 39 of a macro header;
        /// bytes must be at least 103 long.
        /// </summary>
        internal void SetVkmFileName(ref byte[] bytes, String fileName)
        {
            var UTF8Encoding = new UTF8Encoding();
            var stream = new byte[64];
            // Zeroes the whole field first so a shorter name leaves no trailing characters from
            // the old one.
            Array.Copy(stream, 0, bytes, 39, 64);
            stream = UTF8Encoding.GetBytes(fileName);
            // Names longer than 64 UTF-8 bytes are cut at 64; shorter ones keep the zero padding,
            // which GetVkmFileName strips.
            Array.Copy(stream, 0, bytes, 39, (stream.Length <= 64) ? stream.Length : 64);
        }

        /// <summary>
        /// Builds the 4096-byte image of one page. Bytes 0-31 hold one function code per button
        /// index, and 32-95, 96-159 and 160-223 hold three tables of 32 16-bit arguments. Bytes
        /// 224-235 hold four RGB LED colors, and everything after stays 0xFF. Buttons without a
        /// written state keep function 0 and arguments 0xFFFF.
        /// </summary>
        public byte[] SerializePage(GPPage Page)
        {
            byte[] page_bytes = new byte[VKS_PAGE_SIZE];
            byte[] bytes = null;

            byte[] button_function = new byte[32];
            ushort[] button_function_data_1 = new ushort[32];
            ushort[] button_function_data_2 = new ushort[32];
            ushort[] button_function_data_3 = new ushort[32];
            byte[][] page_led_color = new byte[4][] { new byte[3], new byte[3], new byte[3], new byte[3] };
            ulong[][] modes = new ulong[][] { new ulong[10], new ulong[10], new ulong[10],
                                            new ulong[10], new ulong[10], new ulong[10] };
            
           
            // button_function is not prefilled, so its zeros mean no function, the case
            // DeserializePage skips.
            Utils.InitializeArray(ref page_bytes, (byte)255);
            Utils.InitializeArray(ref button_function_data_1, (ushort)65535);
            Utils.InitializeArray(ref button_function_data_2, (ushort)65535);
            Utils.InitializeArray(ref button_function_data_3, (ushort)65535);
            Utils.InitializeArray(ref page_led_color, (byte)255);
            Utils.InitializeArray(ref modes, ulong.MaxValue);

            // Each call writes only the slots at its state's ButtonId, whose numeric value must be
            // below 32.
            SerializeTooltipState(Page.PageStates[Buttons.SyncButton               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.LeftBumper               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);

            SerializeTooltipState(Page.PageStates[Buttons.LeftStick               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.RightStick               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.RightBumper               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.ButtonX               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.ButtonY               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.ButtonB               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.ButtonA               ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.DpadDOWN              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.LeftTacSwitch1              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
                
            SerializeTooltipState(Page.PageStates[Buttons.LeftTacSwitch2              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);

            SerializeTooltipState(Page.PageStates[Buttons.LeftTacSwitch3              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            
            SerializeTooltipState(Page.PageStates[Buttons.RightTacSwitch1             ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);

            SerializeTooltipState(Page.PageStates[Buttons.RightTacSwitch2              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.RightTacSwitch3              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.StartButton              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.BackButton              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);

            SerializeTooltipState(Page.PageStates[Buttons.LeftTrigger              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);
            SerializeTooltipState(Page.PageStates[Buttons.RightTrigger              ], ref button_function, ref button_function_data_1, ref button_function_data_2, ref button_function_data_3, ref page_led_color, ref modes);

            //LED page colors
            SolidColorBrush brush = (SolidColorBrush)Page.PageColor;
            // The page color fills all four LED slots, replacing the 0xFF fill.
            bytes = Utils.SolidColorBrushToBytes(brush);
            Array.Copy(bytes, 0, page_led_color[0], 0, 3);
            Array.Copy(bytes, 0, page_led_color[1], 0, 3);
            Array.Copy(bytes, 0, page_led_color[2], 0, 3);
            Array.Copy(bytes, 0, page_led_color[3], 0, 3);

            Array.Copy(button_function, 0, page_bytes, 0, button_function.Length);

            bytes = new byte[button_function_data_1.Length * 2];
            for (int i = 0; i < button_function_data_1.Length; i++)
            {
                var bytes_aux = BitConverter.GetBytes(button_function_data_1[i]);
                Array.Copy(bytes_aux, 0, bytes, i * 2, bytes_aux.Length);
            }
            // Each ushort is split by BitConverter in the machine's byte order and placed at index
            // * 2 within its table, so button 5's first argument lands at page bytes 42 and 43.
            Array.Copy(bytes, 0, page_bytes, 32, bytes.Length);

            bytes = new byte[button_function_data_2.Length * 2];
            for (int i = 0; i < button_function_data_2.Length; i++)
            {
                var bytes_aux = BitConverter.GetBytes(button_function_data_2[i]);
                Array.Copy(bytes_aux, 0, bytes, i * 2, bytes_aux.Length);
            }
            Array.Copy(bytes, 0, page_bytes, 96, bytes.Length);


            bytes = new byte[button_function_data_3.Length * 2];
            for (int i = 0; i < button_function_data_3.Length; i++)
            {
                var bytes_aux = BitConverter.GetBytes(button_function_data_3[i]);
                Array.Copy(bytes_aux, 0, bytes, i * 2, bytes_aux.Length);
            }
            Array.Copy(bytes, 0, page_bytes, 160, bytes.Length);

            // Flattens the 4 x 3 color array row by row, slot 0's RGB first, giving 12 bytes that
            // end at page byte 235.
            int nCount = page_led_color.Length * page_led_color[0].Length;
            bytes = new byte[nCount];
            for (int i = 0; i < page_led_color.Length; i++)
            {
                for (int j = 0; j < page_led_color[i].Length; j++)
                {
                    bytes[i * page_led_color[i].Length + j] = page_led_color[i][j];
                }
            }

            Array.Copy(bytes, 0, page_bytes, 224, bytes.Length);

            return page_bytes;    

        }

        // Update (destination) arrays here
        private void SerializeTooltipState(TooltipState state, ref byte[] _button_function, ref ushort[] _button_function_data_1, ref ushort[] _button_function_data_2,
                                             ref ushort[] _button_function_data_3, ref byte[][] _page_led_color, ref ulong[][] _modes)
        {
            uint vkmOffset;

            // Maps one button's state to its function code and arguments. States without a case
            // leave the button's slots untouched, and so do reassignment and toggle states without
            // an action button.
            switch (state.StateId)
            {
                case TooltipStatesId.MacroAssigned:

                    // Pages store absolute addresses, so the macro's library-relative offset is
                    // shifted by the library base. Example: one page and a macro at library offset
                    // 612 give 8192 + 612 = 8804, written as low word 8804 and high word 0.
                    vkmOffset = (uint)(VKS_PAGE_SIZE + _header.num_pages_enabled * VKS_PAGE_SIZE + GetVkm(state.VkmOffset).Offset);
                    
                    _button_function[(int)state.ButtonId] = 0x01;
                    _button_function_data_1[(int)state.ButtonId] = Utils.LowWord(vkmOffset);
                    _button_function_data_2[(int)state.ButtonId] = Utils.HighWord(vkmOffset);
                    break;
                case TooltipStatesId.MacroRecording:
                    _button_function[(int)state.ButtonId] = 0x02;
                    break;
                case TooltipStatesId.RecordedMacroPlayback:
                    _button_function[(int)state.ButtonId] = 0x03;
                    break;
                case TooltipStatesId.ButtonReassignment:
                    if (state.ActionButtonId != Buttons.None)
                    {
                        _button_function[(int)state.ButtonId] = 0x04;
                        _button_function_data_1[(int)state.ButtonId] = (ushort)state.ActionButtonId;
                    }
                    break;
                case TooltipStatesId.ToggleMacro:
                    if (state.ActionButtonId != Buttons.None)
                    {
                        _button_function[(int)state.ButtonId] = 0x05;
                        _button_function_data_1[(int)state.ButtonId] = (ushort)state.ActionButtonId;
                        _button_function_data_2[(int)state.ButtonId] = (ushort)state.LedId;
                    }
                    break;
                case TooltipStatesId.PageLeft:
                    _button_function[(int)state.ButtonId] = 0x06;
                    break;
                case TooltipStatesId.PageRight:
                    _button_function[(int)state.ButtonId] = 0x07;
                    break;
            }



        }

        /// <summary>
        /// Inverse of SerializePage: reads the same byte layout and updates the page's existing
        /// tooltip states, the page color and that page's selector button. Function 0x01 looks
        /// macros up in VkmLibrary, so ParseLibrary must have filled it first. Buttons with no
        /// entry in Page.PageStates are skipped.
        /// </summary>
        internal void DeserializePage(ref GPPage Page, ref byte[] page_bytes, ref Dictionary<Buttons, GPButtonTooltip> GPButtonTooltipsDictionary, ushort PageNumber)
        {
            var button_function = new byte[32];
            var button_function_data_1 = new ushort[32];
            var button_function_data_2 = new ushort[32];
            var button_function_data_3 = new ushort[32];
            

            Array.Copy(page_bytes, 0, button_function, 0, 32);

            byte[] bytes = new byte[64];
            Array.Copy(page_bytes, 32, bytes, 0, 64);
            for (int i = 0; i < button_function_data_1.Length; i++)
            {
                // ToInt16 followed by a cast to ushort keeps the bit pattern, so 0xFFFF reads as
                // 65535, not -1.
                button_function_data_1[i] = (ushort)BitConverter.ToInt16(bytes, i * 2);
            }

            bytes = new byte[64];
            Array.Copy(page_bytes, 96, bytes, 0, 64);
            for (int i = 0; i < button_function_data_2.Length; i++)
            {
                button_function_data_2[i] = (ushort)BitConverter.ToInt16(bytes, i * 2);
            }

            bytes = new byte[64];
            Array.Copy(page_bytes, 160, bytes, 0, 64);
            for (int i = 0; i < button_function_data_3.Length; i++)
            {
                button_function_data_3[i] = (ushort)BitConverter.ToInt16(bytes, i * 2);
            }

            bytes = new byte[3];
            // Only the first LED slot is read; SerializePage writes the same color to all four.
            Array.Copy(page_bytes, 224, bytes, 0, 3);
            SolidColorBrush brush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(bytes[0], bytes[1], bytes[2]));
            Page.PageColor = brush;
            MainWindow MainWindow = Application.Current.MainWindow as MainWindow;
            // PageNumber must be a valid index into the selector's radio buttons.
            MainWindow.myPageSelector.RadioButtonsList[PageNumber].Background = Page.PageColor;

            for (int i = 0; i < button_function.Length; i++)
            {
                // Function 0 and any code without a case below leave the state as it is.
                if ((button_function[i] != 0) && (Page.PageStates.ContainsKey((Buttons)i)))
                {
                        TooltipState PageState = Page.PageStates[(Buttons)i];
                        BrushConverter bc = new BrushConverter();
                        switch (button_function[i])
                        {
                            // 0x08 is skipped like 0x00; continue moves on to the next button.
                            case 0x08:                            
                            case 0x00:
                                continue;                            
                            case 0x01:
                                PageState.ButtonId = (Buttons)i;
                                // Rebuilds the 32-bit address from the low and high words and
                                // subtracts the library base, reversing SerializeTooltipState.
                                // Example: 8804 with one page gives library offset 612.
                                PageState.VkmOffset = (uint)(Utils.CreateInt(button_function_data_1[i], button_function_data_2[i]) - (VKS_PAGE_SIZE + _header.num_pages_enabled * VKS_PAGE_SIZE));

                                // Get VKM and set its button ID, too.
                                byte[] vkmData = GetVkmAndSetButtonId(PageState.VkmOffset, (Buttons)i).Data;

                                // When no macro matches, or its data is shorter than a header, the
                                // state gets no macro values; ButtonId and VkmOffset were already
                                // set above.
                                if ((vkmData == null) || (vkmData.Length < VKM_HEADER_SIZE))
                                {
                                    continue;
                                }

                                PageState.StateId       = TooltipStatesId.MacroAssigned;
                                PageState.Color         = (Brush)bc.ConvertFromString("#ff5f880f");
                                PageState.LongText      = GetVkmFileName(vkmData);

                                // Records the page on the macro so RecalculateLibraryOffsets can
                                // update this state when offsets shift; SetVkm also repacks the
                                // library.
                                VKMInfo vkm = GetVkm(PageState.VkmOffset);
                                vkm.PageNumber = PageNumber;
                                SetVkm(vkm);

                                break;
                            case 0x02:
                                PageState.StateId         = TooltipStatesId.MacroRecording;
                                PageState.ButtonId        = (Buttons)i;
                                PageState.Color           = (Brush)bc.ConvertFromString("#ff9b1b33");
                                PageState.LongText        = "Start/Stop Record Macro";
                                break;
                            case 0x03:
                                PageState.StateId         = TooltipStatesId.RecordedMacroPlayback;
                                PageState.ButtonId        = (Buttons)i;
                                PageState.Color           = (Brush)bc.ConvertFromString("#ff5f880f");
                                PageState.LongText        = "Recorded Macro Playback";
                                break;
                            case 0x04:
                                PageState.StateId         = TooltipStatesId.ButtonReassignment;
                                PageState.ButtonId        = (Buttons)i;
                                PageState.Color           = (Brush)bc.ConvertFromString("#ff6a2393");
                                // The action button id comes from the first argument table, as
                                // SerializeTooltipState wrote it.
                                PageState.ActionButtonId  = (Buttons)button_function_data_1[i];
                                PageState.LongText        = "Reassigned to " + UIHelper.ButtonsText[PageState.ActionButtonId].Short;
                                break;
                            case 0x05:
                                PageState.StateId         = TooltipStatesId.ToggleMacro;
                                PageState.ButtonId        = (Buttons)i;
                                PageState.Color           = (Brush)bc.ConvertFromString("#ff1c5191");
                                PageState.LedId           = (Buttons)button_function_data_2[i];
                                PageState.ActionButtonId  = (Buttons)button_function_data_1[i];
                                PageState.LongText        = "Toggle Macro for " + UIHelper.ButtonsText[PageState.ActionButtonId].Short;
                                break;
                                
                            case 0x06:
                                PageState.StateId          = TooltipStatesId.PageLeft;
                                PageState.ButtonId         = (Buttons)i;
                                PageState.Color            = (Brush)bc.ConvertFromString("#ffd3bb28");
                                PageState.LongText         = "Page Left";
                                break;

                            case 0x07:
                                PageState.StateId          = TooltipStatesId.PageRight;
                                PageState.ButtonId         = (Buttons)i;
                                PageState.Color            = (Brush)bc.ConvertFromString("#ffd3bb28");
                                PageState.LongText         = "Page Right";
                                break;
                        }                     

                    }
                
            }
        }
 

        /// <summary>
        /// Loads the macros between _header.address_library and _header.address_free_space into
        /// VkmLibrary, so the header must describe this file first. Each macro starts unbound to
        /// any button and either replaces an entry with the same library offset or is appended. The
        /// walk stops quietly at the first macro that would run past the stream or that the
        /// timeline editor rejects; macros loaded before it stay.
        /// </summary>
        internal void ParseLibrary(ref byte[] stream)
        {
            
            uint i = _header.address_library;

            while (i < _header.address_free_space)
            {
                // The size field needs 39 bytes from the macro start, as in Validate.
                if ((ulong)i + 39 > (ulong)stream.Length)
                {
                    break;
                }

                uint size = BitConverter.ToUInt32(stream, (int)i + 35);
                // Here the bound is the stream length rather than the free-space address.
                if ((ulong)i + VKM_HEADER_SIZE + size > (ulong)stream.Length)
                {
                    break;
                }

                var macro = new VKMInfo();
                macro.Offset = (uint)(i - (VKS_PAGE_SIZE + _header.num_pages_enabled * VKS_PAGE_SIZE));
                macro.Size = (uint)(VKM_HEADER_SIZE + size);
                macro.Data = new byte[(VKM_HEADER_SIZE + size)];
                Array.Copy(stream, i, macro.Data, 0, (VKM_HEADER_SIZE + size));
                // No button holds it until a page attaches it (DeserializePage).
                macro.ButtonId = Buttons.None;

                var MainWindow = Application.Current.MainWindow as MainWindow;
                int result = MainWindow.TimeLineEditorControl.ValidateVKM(macro.Data);

                if (result == 0)
                {
                    // GetVkm returns a new VKMInfo when no offset matches, and a Size of 0 is read
                    // as that case.
                    if (GetVkm(macro.Offset).Size == 0)
                    {
                        AddVkm(macro);
                    }
                    else
                    {
                        SetVkm(macro);
                    }
                    // Same stride as in Validate: 512 header bytes plus the stored data size.
                    i += VKM_HEADER_SIZE + size;
                }
                else
                {
                    break;
                }
            }

        }


        

        /// <summary>
        /// Replaces the data of the macro at nOffset and binds it to ButtonId. The size may change,
        /// so the library is repacked afterwards. Example: a first macro growing from 612 to 700
        /// bytes moves the next one from offset 612 to 700. An unknown offset changes nothing, but
        /// the repack still runs.
        /// </summary>
        public void SetVkm(uint nOffset, Buttons ButtonId,byte[] stream)
        {
             for (int i = 0; i < VkmLibrary.Count; i++)
             {
                 if (VkmLibrary[i].Offset == nOffset)
                 {
                     VKMInfo macro = VkmLibrary[i];
                     macro.ButtonId = ButtonId;
                     macro.Data = stream;             
                     macro.Size = (uint)stream.Length;
                     VkmLibrary[i] = macro;
                 }
             }

             RecalculateLibraryOffsets();
        }

        /// <summary>
        /// Copies button, data, size and page from aVKMInfo onto the entry with the same offset,
        /// keeping that entry's own offset, then repacks.
        /// </summary>
        public void SetVkm(VKMInfo aVKMInfo)
        {
            for (int i = 0; i < VkmLibrary.Count; i++)
            {
                if (VkmLibrary[i].Offset == aVKMInfo.Offset)
                {
                    VKMInfo macro = VkmLibrary[i];
                    macro.ButtonId = aVKMInfo.ButtonId;
                    macro.Data = aVKMInfo.Data;
                    macro.Size = aVKMInfo.Size;
                    macro.PageNumber = aVKMInfo.PageNumber;
                    VkmLibrary[i] = macro;
                }
            }

            RecalculateLibraryOffsets();
        }


        /// <summary>
        /// Returns the first macro bound to ButtonId, or a new VKMInfo when none is.
        /// </summary>
        private VKMInfo GetVkm(Buttons ButtonId)
        {
            for (int i = 0; i < VkmLibrary.Count; i++)
            {
                if (VkmLibrary[i].ButtonId == ButtonId)
                {
                    return VkmLibrary[i];
                }
            }

            return new VKMInfo();
        }


        /// <summary>
        /// Linear search by library-relative offset. When nothing matches it returns a new VKMInfo,
        /// which callers detect by its Size or Data.
        /// </summary>
        public VKMInfo GetVkm(uint vkmOffset)
        {
            for (int i = 0; i < VkmLibrary.Count; i++)
            {
                if (VkmLibrary[i].Offset == vkmOffset)
                {
                    return VkmLibrary[i];
                }
            }

            return new VKMInfo();
        }

        /// <summary>
        /// Same lookup, but also binds the found macro to ButtonId in the list before returning it.
        /// </summary>
        private VKMInfo GetVkmAndSetButtonId(uint vkmOffset, Buttons ButtonId)
        {
            for (int i = 0; i < VkmLibrary.Count; i++)
            {
                if (VkmLibrary[i].Offset == vkmOffset)
                {
                    VKMInfo macro    = VkmLibrary[i];
                    macro.ButtonId   = ButtonId;
                    VkmLibrary[i]    = macro;                    
                    return VkmLibrary[i];
                }
            }

            return new VKMInfo();
        }

        /// <summary>
        /// Offset where a macro appended now would start: the end of the last entry, or 0 for an
        /// empty library. This relies on RecalculateLibraryOffsets keeping entries packed in list
        /// order.
        /// </summary>
        internal uint CalculateNewOffset()
        {
            if (VkmLibrary.Count > 0)
            {
                int lastIndex = VkmLibrary.Count - 1;
                return VkmLibrary[lastIndex].Offset + VkmLibrary[lastIndex].Size;
            }
            return 0;
        }

        /// <summary>
        /// Packs all macros back to back from offset 0 in list order and copies each new offset
        /// into the tooltip state of the page and button the macro is bound to. It then sets
        /// VKMLibrarySize to the end of the last macro. Example: sizes 612, 1012 and 600 give
        /// offsets 0, 612 and 1624 and a library size of 2224.
        /// </summary>
        internal void RecalculateLibraryOffsets()
        {
            uint offset = 0;
            for (int i = 0; i < VkmLibrary.Count(); i++)
            {
                VKMInfo vkm = VkmLibrary[i];
                if (i == 0)
                {
                    vkm.Offset = offset;
                }
                else
                {
                    vkm.Offset = VkmLibrary[i - 1].Offset + VkmLibrary[i - 1].Size;
                }

                VkmLibrary[i] = vkm;
                
                //Update Page State for offsets changes
                var MainWindow = Application.Current.MainWindow as MainWindow;
                // Skips macros whose page index is out of range or whose button has no state on
                // that page, and skips every update when there is no main window.
                if ((MainWindow != null) && (vkm.PageNumber < MainWindow.myGPControl.GPPageList.Count) && (MainWindow.myGPControl.GPPageList[vkm.PageNumber].PageStates.ContainsKey(vkm.ButtonId)))
                {
                    MainWindow.myGPControl.GPPageList[vkm.PageNumber].PageStates[vkm.ButtonId].VkmOffset = vkm.Offset;
                }                
            }

            if (VkmLibrary.Count > 0)
            {
                // Assigning the property refreshes the progress bar.
                VKMLibrarySize = VkmLibrary[VkmLibrary.Count - 1].Offset + VkmLibrary[VkmLibrary.Count - 1].Size;
            }
            else
            {
                VKMLibrarySize = 0;
            }

        }

        /// <summary>
        /// Removes the macro at nOffset, lowers the macro count and repacks, so every later macro
        /// slides down by the removed size.
        /// </summary>
        internal void RemoveByOffset(uint nOffset)
        {
            VKMInfo vkm = new VKMInfo();
            for (int i = 0; i < VkmLibrary.Count; i++)
            {
                if (VkmLibrary[i].Offset == nOffset)
                {
                    vkm = VkmLibrary[i];
                    break;                   
                }
            }
            VkmLibrary.Remove(vkm);
            _header.num_macros_loaded--;

            RecalculateLibraryOffsets();

        }

        /// <summary>
        /// Appends a macro at the given offset without repacking, so nOffset has to equal
        /// CalculateNewOffset() for the list to stay packed. The header count and library size then
        /// follow the list.
        /// </summary>
        internal void AddVkm(uint nOffset, Buttons ButtonId, byte[] Stream, ushort PageNumber)
        {
               VKMInfo vkm = new VKMInfo();
               vkm.ButtonId = ButtonId;
               vkm.Data     = Stream;
               vkm.Offset   = nOffset;
               vkm.Size     = (uint)Stream.Length;
               vkm.PageNumber = PageNumber;
               VkmLibrary.Add(vkm);

               // The count is taken from the list rather than incremented, so it matches the list
               // after each add.
               _header.num_macros_loaded = (ushort)VkmLibrary.Count;

               if (VkmLibrary.Count > 0)
               {
                   VKMLibrarySize = VkmLibrary[VkmLibrary.Count - 1].Offset + VkmLibrary[VkmLibrary.Count - 1].Size;
               }
               else
               {
                   VKMLibrarySize = 0;
               }
               
        }

        /// <summary>
        /// Same as the other overload, but for a prepared VKMInfo that keeps its own offset, button
        /// and page.
        /// </summary>
        internal void AddVkm(VKMInfo aVKMInfo)
        {
            VkmLibrary.Add(aVKMInfo);

            _header.num_macros_loaded = (ushort)VkmLibrary.Count;

            if (VkmLibrary.Count > 0)
            {
                VKMLibrarySize = VkmLibrary[VkmLibrary.Count - 1].Offset + VkmLibrary[VkmLibrary.Count - 1].Size;
            }
            else
            {
                VKMLibrarySize = 0;
            }

        }

        /// <summary>
        /// Shows a message for a Validate error code, in the main window's modal dialog when one
        /// exists and in a plain message box otherwise.
        /// </summary>
        public void ProcessError(SByte code)
        {
            var text = "";
        
            // Only -1 to -4 have text here; other codes leave text empty.
            switch(code)
            {
                case -1:
                    text = "VKS file has wrong version.";
                    break;
                case -2:
                    text = "VKS file has wrong number of pages.";
                    break;
                case -3:
                    text = "VKS file has wrong number of loaded macros.";
                    break;
                case -4:
                    text = "VKS file has wrong has wrong address of library.";
                    break;
            }

            var MainWindow = Application.Current.MainWindow as MainWindow;
            if (MainWindow != null)
            {
                MainWindow.ModalDialog.ShowHandlerDialog(text, MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            else
            {
                MessageBox.Show(text, "CalnoRel", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
