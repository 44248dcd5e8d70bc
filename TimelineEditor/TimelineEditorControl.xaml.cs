/*
 * Shows a controller macro as timeline rows and converts between those rows and a byte image made
 * of a header followed by a packet body. GetVKM gathers every row's packets through VKMHelper into
 * one frame-keyed list and writes them after the serialized header. ProcessVKM does the reverse.
 * It clears every row, resets the per-row last-frame guards and validates the bytes. It then loads
 * the shared header field and hands each start packet to a Draw method, which searches forward for
 * the packet that ends it. Stick axes are gathered first and drawn in a second pass after
 * normalization. The header field is also read and written by the properties popup handlers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Threading;
using System.Globalization;

namespace TimelineEditor
{
    /// <summary>
    /// Interaction logic for TimelineEditorControl.xaml
    /// </summary>
    public partial class TimelineEditorControl : UserControl
    {
        //################ Private Data################
        private VKMHeader header = new VKMHeader();
        /// <summary>
        /// Frame of the last packet a left-stick segment drew. ProcessVKM starts a new segment only
        /// at a frame greater than this, so the later packets of a segment already drawn don't each
        /// open another one. The value -1 lets frame 0 pass.
        /// </summary>
        private int joystickLastLeftFrame = -1;
        /// <summary>
        /// Same guard for the right stick, advanced by DrawJoystickMarkers when it draws a
        /// right-stick segment.
        /// </summary>
        private int joystickLastRightFrame = -1;
        /// <summary>
        /// Guard for the left trigger row, set by DrawTriggerMarkers to the frame of each packet it
        /// draws. It ends on the frame of the segment's closing packet.
        /// </summary>
        private int triggerLastLeftFrame = -1;
        /// <summary>
        /// Guard for the right trigger row. It works the same way as the left one, and ProcessVKM
        /// tests it before calling DrawTriggerMarkers.
        /// </summary>
        private int triggerLastRightFrame = -1;
        /// <summary>
        /// Guard for the d-pad row. DrawDpad sets it to each frame it visits and walks to the end
        /// of the frames, so after one call every later d-pad press fails the guard in ProcessVKM.
        /// </summary>
        private int dpadLastFrame = -1;

        /// <summary>
        /// Stored only through IsOpenedFromLibrary. ProcessVKM writes it from its argument before
        /// it validates anything.
        /// </summary>
        private bool _IsOpenedFromLibrary = false;
        /// <summary>
        /// Set to true by mouse, key and stick-mode handlers in this class. Nothing here sets it
        /// back to false.
        /// </summary>
        private bool _IsSomethingChanged = false;
        //##################################################

        public TimelineEditorControl()
        {
            // VKMPropertiesPopup is a named XAML element, so it exists only after
            // InitializeComponent; subscribing before this call would fail.
            InitializeComponent();
            // When the popup reports a save, the handler copies its fields into header and
            // refreshes the file name label.
            VKMPropertiesPopup.SavedChanged += new VKMProperties.SavedHandler(VKMPropertiesPopup_SavedChanged);
        }

        #region Public Functions
        //###############################Public Functions######################################
        public byte[] GetVKM()
        {
            // The culture change stays on the calling thread after this method returns, not only
            // for the serialization below.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

            // Holds the finished image: the header bytes first, then the body. The body is built
            // separately so its length is known before the header is serialized.
            List<byte> list = new List<byte>();
            List<byte> body = new List<byte>();
            // Keyed by frame, with each value a List<Packet>, as the write loop below casts it.
            // Frames are written in the list's key order.
            SortedList currentFrames = new SortedList();

            // Each helper call merges one row's packets into currentFrames under their frame
            // numbers. The stick rows are passed as whole controls and the simple rows as their
            // MarkersList.
            VKMHelper.AddJoystickPackets(ref currentFrames, JoystickLeft, Buttons.LeftStick);
            VKMHelper.AddJoystickPackets(ref currentFrames, JoystickRight, Buttons.RightStick);
            VKMHelper.AddDpadPackets(ref currentFrames, DPad);     
            VKMHelper.AddDigitalPackets(ref currentFrames, AButton.MarkersList, Buttons.ButtonA);
            VKMHelper.AddDigitalPackets(ref currentFrames, BButton.MarkersList, Buttons.ButtonB);
            VKMHelper.AddDigitalPackets(ref currentFrames, XButton.MarkersList, Buttons.ButtonX);
            VKMHelper.AddDigitalPackets(ref currentFrames, YButton.MarkersList, Buttons.ButtonY);
            VKMHelper.AddDigitalPackets(ref currentFrames, BumperLeft.MarkersList, Buttons.LeftBumper);
            VKMHelper.AddDigitalPackets(ref currentFrames, BumperRight.MarkersList, Buttons.RightBumper);
            VKMHelper.AddTriggerPackets(ref currentFrames, TriggerLeft, Buttons.LeftTrigger);
            VKMHelper.AddTriggerPackets(ref currentFrames, TriggerRight, Buttons.RightTrigger);
            VKMHelper.AddLEDPackets(ref currentFrames, Led1.MarkersList, Buttons.LED1);
            VKMHelper.AddLEDPackets(ref currentFrames, Led2.MarkersList, Buttons.LED2);
            VKMHelper.AddLEDPackets(ref currentFrames, Led3.MarkersList, Buttons.LED3);
            VKMHelper.AddLEDPackets(ref currentFrames, Led4.MarkersList, Buttons.LED4);
            VKMHelper.AddDigitalPackets(ref currentFrames, Sync.MarkersList, Buttons.SyncButton);
            VKMHelper.AddDigitalPackets(ref currentFrames, Back.MarkersList, Buttons.BackButton);
            VKMHelper.AddDigitalPackets(ref currentFrames, Guide.MarkersList,Buttons.GuideButton);
            VKMHelper.AddDigitalPackets(ref currentFrames, Start.MarkersList,Buttons.StartButton);

            // Each frame becomes a 0x00 tag, a two-byte frame number and then that frame's
            // serialized packets.
            for (int i = 0; i < currentFrames.Count; i++)
            {
                body.Add(0x00);                                                                 // data type 0 = packet
                // Parsing through ToString accepts whatever numeric key type the helpers stored. A
                // key above 65535 throws OverflowException.
                ushort frame = ushort.Parse(currentFrames.GetKey(i).ToString());
                // BitConverter uses the machine's byte order, which is little-endian on x86. For
                // example, frame 300 (0x012C) is written as 2C 01.
                body.AddRange(BitConverter.GetBytes(frame));                                    // frame number
                foreach (Packet p in (List<Packet>)currentFrames.GetByIndex(i))
                {
                    // Only in the final frame are AnalogDACOff, DigitalValueOff and LEDOutputOff
                    // packets dropped; its other packets are kept. The tag and frame number are
                    // still written even when every packet of that frame is dropped.
                    if (i + 1 == currentFrames.Count)
                    {   //last frame
                        if (p.PacketType != PacketTypes.AnalogDACOff && p.PacketType != PacketTypes.DigitalValueOff && p.PacketType != PacketTypes.LEDOutputOff)
                        {
                            body.AddRange(p.Serialize());
                        }
                    }
                    else
                    {
                        body.AddRange(p.Serialize());
                    }
                }
            }
            // MacroDataSize counts this 0xFF byte and every tag and frame-number byte, but not the
            // header. For example, one frame holding a single n-byte packet gives 1 + 2 + n + 1.
            body.Add(0xFF);                                                                     //body ends with FF
            header.MacroDataSize = (uint)body.Count;                                          //saving body size

            // The left-stick branches only clear bits of DefaultValue with AND, and the
            // right-stick branches only set bits with OR. The right step therefore never removes a
            // bit the left step kept. For example, XY on both sticks gives (DefaultValue & 0x05) |
            // 0x50.
            byte tempByte = StickButtonControl.DefaultValue;
            if(this.LeftStickButton.Mode == (byte)JoystickAxisMode.XY)
                tempByte &= 0x05; //turn x and y axis on for left joystick
            else if (this.LeftStickButton.Mode == (byte)JoystickAxisMode.X)
                tempByte &= 0x01; //turn x axis on for left joystick
            else if (this.LeftStickButton.Mode == (byte)JoystickAxisMode.Y)
                tempByte &= 0x04; //turn y axis on for left joystick
            else
                tempByte &= 0xAA; //turn both axis off for left joystick
            
            // The bits set here are added to whatever the left-stick masking left. ProcessVKM
            // reads them back through the VKMHeader bitmasks.
            if (this.RightStickButton.Mode == (byte)JoystickAxisMode.XY)
                tempByte |= 0x50; //turn x,y, axis on for right joystick
            else if (this.RightStickButton.Mode == (byte)JoystickAxisMode.X)
                tempByte |= 0x10; //turn x axis on for right stick
            else if (this.RightStickButton.Mode == (byte)JoystickAxisMode.Y)
                tempByte |= 0x40; //turn y axis on fo right stick
            else
                tempByte |= 0xAA; //turn both axis off for right stick

            header.JoystickAxisModes = tempByte;

            // Serialization must come after MacroDataSize and JoystickAxisModes are set, because
            // calling it earlier would write the values left from the previous call or load.
            byte[] headerBytes = header.Serialize();
            list.AddRange(headerBytes);                                                         //adding header
            list.AddRange(body);                                                                //adding body
            return list.ToArray();
        }

        /// <summary>
        /// Returns a VKMValidation code as an int. The header occupies the first 512 bytes and the
        /// body is whatever follows it. Only a check: the editor's header is left as it is.
        /// </summary>
        public int ValidateVKM(byte[] vkmFile)
        {
            // A local header receives the parsed bytes, so validating a file has no effect on what
            // the editor will save.
            VKMHeader vKMHeader = new VKMHeader();
            int ret = (int)VKMValidation.VKM_OK;
            // A null array is rejected before any length check.
            if (vkmFile == null)
            {
                return (int)VKMValidation.VKM_INVALID_FILE_FORMAT;
            }

            // An array exactly HeaderSize long passes this test and goes on with an empty body.
            if (vkmFile.Length >= VKMHeader.HeaderSize)
            {
                vKMHeader.DeSerialize(vkmFile);
            }
            else
            {
                //header is not valid
                return (int)VKMValidation.VKM_INVALID_HEADER_SIZE;
            }

            // The header check is given the body length, which is the array length minus
            // HeaderSize, so it can compare it against the header's own fields.
            ret = VKMHelper.ValidateVKMHeader(vKMHeader, vkmFile.Length - VKMHeader.HeaderSize);
            if (ret != (int)VKMValidation.VKM_OK)
            {
                return ret;
            }

            var body = new byte[] { };
            // Skip and Take together copy every byte after the header. When there are none, the
            // empty array declared above is validated instead.
            if (vkmFile.Length > VKMHeader.HeaderSize)
            {
                body = vkmFile.Skip(VKMHeader.HeaderSize).Take(vkmFile.Length - VKMHeader.HeaderSize).ToArray();
            }
            ret = VKMHelper.ValidateVKMBody(body);
            // A VKM_VALID_DONT_HAVE_EOF result becomes VKM_OK, so callers see a body without its
            // end byte as valid.
            if (ret == (int)VKMValidation.VKM_VALID_DONT_HAVE_EOF)
            {
                ret = (int)VKMValidation.VKM_OK;
            }

            return ret;
        }

        /// <summary>
        /// Returns a VKMValidation code as an int. Any result other than VKM_OK leaves the timeline
        /// only partly drawn or empty.
        /// </summary>
        public int ProcessVKM(byte[] vkmFile, bool OpenedFromLibrary = false)
        {
            // This is set before validation, so the flag changes even when the load then fails.
            IsOpenedFromLibrary = OpenedFromLibrary;

            // Clearing comes before validation, so a rejected file leaves empty rows and a header
            // reset from the popup defaults.
            ClearAllMarkers();
            // The segment guards start afresh for every load, whether or not the last one failed.
            joystickLastLeftFrame = -1;
            joystickLastRightFrame = -1;
            triggerLastLeftFrame = -1;
            triggerLastRightFrame = -1;
            dpadLastFrame = -1;

            // The same checks run as a standalone ValidateVKM call would run, against a throwaway
            // header.
            int ret = ValidateVKM(vkmFile);

            if (ret != (int)VKMValidation.VKM_OK)
            {
                return ret;
            }
            // The editor's header is overwritten only after validation passed, so later saves
            // reuse this file's header fields.
            header.DeSerialize(vkmFile);

            //cool now processing
            if ((header.JoystickAxisModes & VKMHeader.LEFT_STICK_BOTH_AXIS_BITMASK) == VKMHeader.LEFT_STICK_BOTH_AXIS_BITMASK)
            {
                // Each test needs every bit of its mask set, and the first test that matches wins.
                // A header that matches several masks therefore takes the earliest one in this
                // chain, starting with both axes.
                LeftStickButton.Mode = (byte)JoystickAxisMode.XY;
            }
            else if ((header.JoystickAxisModes & VKMHeader.LEFT_STICK_X_AXIS_BITMASK) == VKMHeader.LEFT_STICK_X_AXIS_BITMASK)
            {
                LeftStickButton.Mode = (byte)JoystickAxisMode.X;
            }
            else if ((header.JoystickAxisModes & VKMHeader.LEFT_STICK_Y_AXIS_BITMASK) == VKMHeader.LEFT_STICK_Y_AXIS_BITMASK)
            {
                LeftStickButton.Mode = (byte)JoystickAxisMode.Y;
            }
            else
            {
                LeftStickButton.Mode = (byte)JoystickAxisMode.None;
            }

            if ((header.JoystickAxisModes & VKMHeader.RIGHT_STICK_BOTH_AXIS_BITMASK) == VKMHeader.RIGHT_STICK_BOTH_AXIS_BITMASK)
            {
                // The right stick is decoded with its own masks in the same order as the left
                // stick. Any value matching none of them shows None.
                RightStickButton.Mode = (byte)JoystickAxisMode.XY;
            }
            else if ((header.JoystickAxisModes & VKMHeader.RIGHT_STICK_X_AXIS_BITMASK) == VKMHeader.RIGHT_STICK_X_AXIS_BITMASK)
            {
                RightStickButton.Mode = (byte)JoystickAxisMode.X;
            }
            else if ((header.JoystickAxisModes & VKMHeader.RIGHT_STICK_Y_AXIS_BITMASK) == VKMHeader.RIGHT_STICK_Y_AXIS_BITMASK)
            {
                RightStickButton.Mode = (byte)JoystickAxisMode.Y;
            }
            else
            {
                RightStickButton.Mode = (byte)JoystickAxisMode.None;
            }

            string fileName;
            if (Application.Current.MainWindow.FindName("lblVKSFileName") != null) //only run while in vks_editor so that this control can be reused
            {
                //first set the opened file name
                fileName = ((TextBlock)Application.Current.MainWindow.FindName("lblVKSFileName")).Text;
                //next look to see if it has a filename saved in the header; only do this for a file opened through the file dialog

                if (Path.IsPathRooted(fileName) && Path.GetExtension(fileName).ToLower() == ".vkm")
                {
                    // A rooted path ending in .vkm in any letter case replaces the header's name
                    // with the bare file name; for example, a path ending in \a.vkm stores a.vkm.
                    // Any other label text is replaced by the name stored in the header.
                    header.FileName = Path.GetFileName(fileName); //save header filename
                }
                else
                {
                    ((TextBlock)Application.Current.MainWindow.FindName("lblVKSFileName")).Text = header.FileName; //update filename text box with file from header
                }
            }

            // Reads the frame list VKMHelper holds after the ValidateVKM call above. Each value is
            // a List<Packet>, and every Draw method below searches this same list forward.
            SortedList frames = VKMHelper.CurrentFrames;
            // Axis packets are only collected per stick in this pass. One stick marker needs both
            // its X and Y packets, which are paired after normalization.
            SortedList joystickCurrentFramesLeft = new SortedList();
            SortedList joystickCurrentFramesRight = new SortedList();
            // Kept outside the loop so the normalized-stick pass below can reuse it.
            ushort currentFrame = 0;

            foreach (DictionaryEntry item in frames)
            {
                try
                {
                    // The key goes through ToString and ushort.Parse, so a key above 65535 throws.
                    // The catch below turns that into VKM_INVALID_FILE.
                    currentFrame = ushort.Parse(item.Key.ToString());
                    List<Packet> tempList = (List<Packet>)item.Value;

                    foreach(Packet p in tempList)
                    {
                        // The cast does not check the value. A ResourceID with no matching case,
                        // such as the 0xFF frame marker, falls through the switch and draws
                        // nothing.
                        Buttons button = (Buttons)p.Resource.ResourceID;
                        switch (button)
                        {
                            case Buttons.LED1:
                                // An LED marker starts only at an LEDOutputValue packet.
                                // DrawLEDMarkers looks ahead for the LEDOutputOff that ends it.
                                if(p.PacketType == PacketTypes.LEDOutputValue)
                                DrawLEDMarkers(frames, ref Led1, currentFrame, p);
                                break;
                            case Buttons.LED2:
                                if (p.PacketType == PacketTypes.LEDOutputValue)
                                DrawLEDMarkers(frames, ref Led2, currentFrame, p);
                                break;
                            case Buttons.LED3:
                                if (p.PacketType == PacketTypes.LEDOutputValue)
                                DrawLEDMarkers(frames, ref Led3, currentFrame, p);
                                break;
                            case Buttons.LED4:
                                if (p.PacketType == PacketTypes.LEDOutputValue)
                                DrawLEDMarkers(frames, ref Led4, currentFrame, p);
                                break;
                            case Buttons.ButtonA:
                                // Digital rows start at DigitalValueOn. Passing false makes
                                // DrawDigitalMarkers look for DigitalValueOff rather than
                                // AnalogDACOff.
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawDigitalMarkers(frames, ref AButton, currentFrame, p, false);
                                break;
                            case Buttons.ButtonB:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawDigitalMarkers(frames, ref BButton, currentFrame, p, false);
                                break;
                            case Buttons.ButtonX:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawDigitalMarkers(frames, ref XButton, currentFrame, p, false);
                                break;
                            case Buttons.ButtonY:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawDigitalMarkers(frames, ref YButton, currentFrame, p, false);
                                break;
                            case Buttons.LeftBumper:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawDigitalMarkers(frames, ref BumperLeft, currentFrame, p, false);
                                break;
                            case Buttons.RightBumper:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawDigitalMarkers(frames, ref BumperRight, currentFrame, p, false);
                                break;
                            case Buttons.RightTrigger:
                                // The frame guard stops the later packets of a run already drawn
                                // from starting another marker. For example, with output packets
                                // at 10, 20 and 30 and an AnalogDACOff at 40, the call at 10 sets
                                // the guard to 40, so 20 and 30 are skipped.
                                if (p.PacketType == PacketTypes.AnalogOutputValue && currentFrame > triggerLastRightFrame)
                                 DrawTriggerMarkers(frames, ref TriggerRight, currentFrame, Buttons.RightTrigger);
                                break;
                            case Buttons.LeftTrigger:
                                if (p.PacketType == PacketTypes.AnalogOutputValue && currentFrame > triggerLastLeftFrame)
                                DrawTriggerMarkers(frames, ref TriggerLeft, currentFrame, Buttons.LeftTrigger);
                                break;
                            case Buttons.DpadDOWN:
                                // Any of the four directions can start the d-pad walk. Because
                                // that walk sets dpadLastFrame to the last d-pad frame, the first
                                // press usually draws the whole row.
                                if (p.PacketType == PacketTypes.DigitalValueOn && currentFrame > dpadLastFrame)
                                    DrawDpad(frames, ref DPad, currentFrame, p);
                                break;
                            case Buttons.DpadLEFT:
                                if (p.PacketType == PacketTypes.DigitalValueOn && currentFrame > dpadLastFrame)
                                    DrawDpad(frames, ref DPad, currentFrame, p);
                                break;
                            case Buttons.DpadRIGHT:
                                if (p.PacketType == PacketTypes.DigitalValueOn && currentFrame > dpadLastFrame)
                                    DrawDpad(frames, ref DPad, currentFrame, p);
                                break;
                            case Buttons.DpadUP:
                                if (p.PacketType == PacketTypes.DigitalValueOn && currentFrame > dpadLastFrame)
                                    DrawDpad(frames, ref DPad, currentFrame, p);
                                break;
                            case Buttons.LeftStick:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawJoystickDigitalMarkers(frames, ref JoystickLeft, currentFrame, p);
                                break;
                            case Buttons.RightStick:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                DrawJoystickDigitalMarkers(frames, ref JoystickRight, currentFrame, p);
                                break;
                            case Buttons.LeftStickXaxis:
                                // Every X and Y packet is collected, whatever its type, so
                                // normalization sees each axis packet for this stick.
                                VKMHelper.AddPacket(ref joystickCurrentFramesLeft, p, currentFrame);
                                break;
                            case Buttons.LeftStickYaxis:
                                VKMHelper.AddPacket(ref joystickCurrentFramesLeft, p, currentFrame);
                                break;
                            case Buttons.RightStickXaxis:
                                VKMHelper.AddPacket(ref joystickCurrentFramesRight, p, currentFrame);
                                break;
                            case Buttons.RightStickYaxis:
                                VKMHelper.AddPacket(ref joystickCurrentFramesRight, p, currentFrame);
                                break;
                            case Buttons.SyncButton:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                    DrawDigitalMarkers(frames, ref Sync, currentFrame, p, false);
                                break;
                            case Buttons.BackButton:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                    DrawDigitalMarkers(frames, ref Back, currentFrame, p, false);
                                break;
                            case Buttons.GuideButton:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                    DrawDigitalMarkers(frames, ref Guide, currentFrame, p, false);
                                break;
                            case Buttons.StartButton:
                                if (p.PacketType == PacketTypes.DigitalValueOn)
                                    DrawDigitalMarkers(frames, ref Start, currentFrame, p, false);
                                break;
                        }
                    }                    
                }
                catch 
                { 
                    // Any exception while reading a frame, such as a value that is not a
                    // List<Packet> or a resource of another type, ends the load here. Markers
                    // drawn from earlier frames stay on screen.
                    return (int)VKMValidation.VKM_INVALID_FILE; 
                }
            }
            try
            {
            #region VKMHeaderFix
                // The (int) cast unboxes the key, so the keys must be boxed ints here. An empty
                // frame list or another key type throws, and the catch below reports it as
                // VKM_INVALID_FILE.
                UInt16 lastFrame = Convert.ToUInt16((int)(frames.GetKey(frames.Count-1)));
                // Each stick's collected packets are normalized against the last frame of the
                // macro. A null result, checked below, skips that stick.
                SortedList joystickLeftNormalized = VKMHelper.NormalizeJoystickPackets(joystickCurrentFramesLeft, lastFrame);
                SortedList joystickRightNormalized = VKMHelper.NormalizeJoystickPackets(joystickCurrentFramesRight, lastFrame);

                if (joystickLeftNormalized != null)
                {
                    foreach (DictionaryEntry item in joystickLeftNormalized)
                    {
                        currentFrame = ushort.Parse(item.Key.ToString());
                        List<Packet> tempList = (List<Packet>)item.Value;
                        foreach (Packet p in tempList)
                        {
                            Buttons button = (Buttons)p.Resource.ResourceID;
                            // A stick segment starts only at an X-axis AnalogOutputValue past the
                            // guard; DrawJoystickMarkers then fetches the Y list from the same
                            // frame. Y packets with no X packet at the start of their segment
                            // never start one.
                            if (button == Buttons.LeftStickXaxis && p.PacketType == PacketTypes.AnalogOutputValue && currentFrame > joystickLastLeftFrame)
                            {
                                DrawJoystickMarkers(joystickLeftNormalized, ref JoystickLeft, currentFrame, Buttons.LeftStickXaxis);
                            }
                        }
                    }
                }

                if (joystickRightNormalized != null)
                {
                    foreach (DictionaryEntry item in joystickRightNormalized)
                    {
                        currentFrame = ushort.Parse(item.Key.ToString());
                        List<Packet> tempList = (List<Packet>)item.Value;
                        foreach (Packet p in tempList)
                        {
                            Buttons button = (Buttons)p.Resource.ResourceID;
                            // The right stick follows the same rule, with its own guard and its
                            // own normalized list.
                            if (button == Buttons.RightStickXaxis && p.PacketType == PacketTypes.AnalogOutputValue && currentFrame > joystickLastRightFrame)
                            {
                                DrawJoystickMarkers(joystickRightNormalized, ref JoystickRight, currentFrame, Buttons.RightStickXaxis);
                            }
                        }
                    }
                }
                #endregion //VKMHeaderFix
            }
            catch (Exception)
            {
                // A failure in the stick pass reports the same code as one in the main pass, and
                // the rows already drawn stay.
                return (int)VKMValidation.VKM_INVALID_FILE;
            }
            return (int)VKMValidation.VKM_OK;
        }
        //#####################################################################################
        #endregion //Public Functions
        #region Packet Draw Functions
        //##########################################Packet Draw Functions###########################################
        private void DrawTriggerMarkers(SortedList frames, ref TriggerMarkers markers, ushort currentFrame, Buttons button)
        {
            // Gets the trigger's packets from this frame up to and including its AnalogDACOff or
            // the first frame marker. If neither appears before the frames run out, the result is
            // null and no marker is drawn.
            List<Packet> resultList = GetPackets(frames, currentFrame, PacketTypes.AnalogDACOff, button);

            if (resultList != null)
            {
                // Each segment gets its own dots container, emptied before the dots are added.
                DotsContainer newContainer = markers.AddDotsContainer(currentFrame, true);
                newContainer.ClearList();
                
                //Drawing the marker
                for(int i =0; i<resultList.Count; i++)
                {
                    // When a resource's EndValue is 255, its StartValue is used. When both values
                    // are 0, the previous packet's value is used. Otherwise the fallback below
                    // takes StartValue. For example, (200, 255) followed by (0, 0) draws 200
                    // twice.
                    double value = 0.0;
                        if (resultList[i].Resource.ResourceID != 0xFF)
                        {
                            if (((JoystickResource)resultList[i].Resource).EndValue == 255 )
                            {
                                value = ((JoystickResource)resultList[i].Resource).StartValue;
                            }
                            if (((JoystickResource)resultList[i].Resource).StartValue == 0 && ((JoystickResource)resultList[i].Resource).EndValue == 0 && i > 0)
                            {
                                if (((JoystickResource)resultList[i - 1].Resource).EndValue == 255)
                                {
                                    value = ((JoystickResource)resultList[i - 1].Resource).StartValue;
                                }
                                else
                                {
                                    value = ((JoystickResource)resultList[i - 1].Resource).EndValue;
                                }
                            }
                            if (value == 0)
                            {
                                value = ((JoystickResource)resultList[i].Resource).StartValue;
                            }

                                // The vertical value is 100 minus the trigger's percent.
                                markers.AddDot(newContainer, resultList[i].Frame, 100 - VKMHelper.TriggerValueToPercent(value), true);                         
                       
                        }
                        else
                        {
                            // A frame-marker entry is drawn at the previous packet's EndValue, or
                            // at its StartValue when EndValue is 255. As the first entry it sits
                            // at 100.
                            if (i > 0)
                            {
                                value = ((JoystickResource)resultList[i - 1].Resource).EndValue;
                                value = value == 255 ? ((JoystickResource)resultList[i - 1].Resource).StartValue : value;
                                markers.AddDot(newContainer, resultList[i].Frame, 100 - VKMHelper.TriggerValueToPercent(value), true);
                            }
                            else
                            {
                                markers.AddDot(newContainer, resultList[i].Frame, 100, true);
                            }
                        }

                    // The guard is updated on every entry, so after the loop it holds the frame of
                    // the segment's last packet.
                    if (button == Buttons.LeftTrigger)
                        triggerLastLeftFrame = resultList[i].Frame;
                    else
                        triggerLastRightFrame = resultList[i].Frame;
                    
                }
            }
        }

        private void DrawJoystickMarkers(SortedList frames, ref JoystickMarkers markers, ushort currentFrame, Buttons button)
        {
            // Each axis list runs from this frame to that axis's own AnalogDACOff or to the first
            // frame marker. The two lists can therefore differ in length.
            List<Packet> xResultList = GetPackets(frames, currentFrame, PacketTypes.AnalogDACOff, button);
            List<Packet> yResultList = null;

            // Only the two X-axis buttons get a Y list. Any other button leaves it null, and
            // nothing is drawn.
            if (button == Buttons.LeftStickXaxis)
                yResultList = GetPackets(frames, currentFrame, PacketTypes.AnalogDACOff, Buttons.LeftStickYaxis);
            if(button == Buttons.RightStickXaxis)
                yResultList = GetPackets(frames, currentFrame, PacketTypes.AnalogDACOff, Buttons.RightStickYaxis);

            // A segment is drawn only when both axes reach an end within the remaining frames.
            if (xResultList != null && yResultList != null)
            {
                DotsContainer newContainer = markers.AddPointDotsContainer(currentFrame, true);
                newContainer.ClearList();

                // Entry i pairs the i-th X packet with the i-th Y packet, not packets from the
                // same frame. The loop runs to the length of the longer list.
                int maxFrames = xResultList.Count >= yResultList.Count ? xResultList.Count : yResultList.Count;
                int currFrame = currentFrame;

                //Drawing the marker
                for (int i = 0; i < maxFrames; i++)
                {
                    double xValue = 0.0, yValue = 0.0;
                    // Whether entry i is a terminator is judged by the longer list, or by X when
                    // the lists are equal.
                    byte resourceID = xResultList.Count >= yResultList.Count ? xResultList[i].Resource.ResourceID : yResultList[i].Resource.ResourceID;

                    if (resourceID != 0xFF)
                    {
                        if ((i + 1) <= xResultList.Count)
                        {
                            if (xResultList[i].Resource.ResourceID == 0xFF)  
                            {
                                // A terminator found in the X list at a non-terminator index holds
                                // that axis at 75.
                                xValue = 75;
                            }
                            else
                            {
                                // With Tween 0, StartValue is taken. A (0, 0) resource after the
                                // first entry takes the previous packet's StartValue or EndValue
                                // depending on its Tween. Otherwise the fallback below takes
                                // StartValue.
                                if (((JoystickResource)xResultList[i].Resource).Tween == 0)
                                {
                                    xValue = ((JoystickResource)xResultList[i].Resource).StartValue;
                                }
                               
                                if (((JoystickResource)xResultList[i].Resource).StartValue == 0 && ((JoystickResource)xResultList[i].Resource).EndValue == 0 && i > 0)
                                {
                                    if (((JoystickResource)xResultList[i - 1].Resource).Tween == 0)
                                    {
                                        xValue = ((JoystickResource)xResultList[i - 1].Resource).StartValue;
                                    }
                                    else
                                    {
                                        xValue = ((JoystickResource)xResultList[i - 1].Resource).EndValue;
                                    }
                                }
                            }
                        }

                        if ((i + 1) <= yResultList.Count)
                        {
                            if (yResultList[i].Resource.ResourceID == 0xFF)
                            {
                                yValue = 75;
                            }
                            else
                            {
                                // The Y axis uses the same selection as X, on its own list.
                                if (((JoystickResource)yResultList[i].Resource).Tween == 0)
                                {
                                    yValue = ((JoystickResource)yResultList[i].Resource).StartValue;
                                }

                                if (((JoystickResource)yResultList[i].Resource).StartValue == 0 && ((JoystickResource)yResultList[i].Resource).EndValue == 0 && i > 0)
                                {
                                    if (((JoystickResource)yResultList[i - 1].Resource).Tween == 0)
                                    {
                                        yValue = ((JoystickResource)yResultList[i - 1].Resource).StartValue;
                                    }
                                    else
                                    {
                                        yValue = ((JoystickResource)yResultList[i - 1].Resource).EndValue;
                                    }
                                }
                            }
                        }

                        if ((i + 1) <= xResultList.Count)
                        {
                            // This fallback means a tweened packet such as Start 40, End 90, Tween
                            // 1 is drawn at 40, and a true zero stays 0.
                            if (xValue == 0)
                            {
                                xValue = ((JoystickResource)xResultList[i].Resource).StartValue;
                            }
                        }

                        if ((i + 1) <= yResultList.Count)
                        {
                            if (yValue == 0)
                            {
                                yValue = ((JoystickResource)yResultList[i].Resource).StartValue;
                            }
                        }

                        // An axis whose list is shorter than the longer one is held at 75 for the
                        // remaining entries.
                        if ((i + 1) > xResultList.Count)
                        {
                            xValue = 75;
                        }

                        if ((i + 1) > yResultList.Count)
                        {
                            yValue = 75;
                        }

                        // VKMHelper converts the axis values to a marker position, and the dot's
                        // angle is computed from that position.
                        Point newPoint = VKMHelper.StickValueToMarker(xValue, yValue);

                        if ((i + 1) <= xResultList.Count)
                        {
                            // The dot's frame comes from the X packet when X has an entry at i,
                            // otherwise from the Y packet.
                            markers.AddPoint(newContainer, xResultList[i].Frame, newPoint.X, newPoint.Y, Utils.GetAngle(newPoint.X, newPoint.Y), true);
                        }
                        else if ((i + 1) <= yResultList.Count)
                        {
                            markers.AddPoint(newContainer, yResultList[i].Frame, newPoint.X, newPoint.Y, Utils.GetAngle(newPoint.X, newPoint.Y), true);
                        }
                    }
                    else
                    {
                        // The terminator entry is drawn at the previous packets' final values,
                        // using StartValue where EndValue is 255. An axis whose list has no packet
                        // at the previous index is held at 75.
                        xValue = 75;
                        yValue = 75;
                        currFrame = 0;
                        
                        // The terminator's frame comes from whichever list has an entry at i. One
                        // always does, because i is below the longer list's count.
                        if ((i + 1) <= xResultList.Count)
                        {
                            currFrame = xResultList[i].Frame;
                        }
                        else if ((i + 1) <= yResultList.Count)
                        {
                            currFrame = yResultList[i].Frame;
                        }

                        if (i > 0)
                        {

                            if (xResultList.Count >= i)
                            {
                                xValue = ((JoystickResource)xResultList[i - 1].Resource).EndValue;
                                xValue = xValue == 255 ? ((JoystickResource)xResultList[i - 1].Resource).StartValue : xValue;
                            }
                            if (yResultList.Count >= i) 
                            {
                                yValue = ((JoystickResource)yResultList[i - 1].Resource).EndValue;
                                yValue = yValue == 255 ? ((JoystickResource)yResultList[i - 1].Resource).StartValue : yValue;

                            }
                        }
                        Point newPoint = VKMHelper.StickValueToMarker(xValue, yValue);
                        markers.AddPoint(newContainer, currFrame, newPoint.X, newPoint.Y, Utils.GetAngle(newPoint.X, newPoint.Y), true);

                    }

                    // After the loop the guard holds the frame of the last entry drawn. For
                    // example, with an X list ending at frame 50 and a longer Y list ending at 70,
                    // it ends at 70.
                    if (button == Buttons.LeftStickXaxis)
                    {
                        if ((i + 1) <= xResultList.Count)
                        {
                            joystickLastLeftFrame = xResultList[i].Frame;
                        }
                        else if ((i + 1) <= yResultList.Count)
                        {
                            joystickLastLeftFrame = yResultList[i].Frame;
                        }
                        
                    }
                    else
                    {
                        if ((i + 1) <= xResultList.Count)
                        {
                            joystickLastRightFrame = xResultList[i].Frame;
                        }
                        else if ((i + 1) <= yResultList.Count)
                        {
                            joystickLastRightFrame = yResultList[i].Frame;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans frames at or after currentFrame in key order and collects this button's packets of
        /// every other type. It returns on the first packet of the given type for the button, or on
        /// any frame marker, with that packet included. It returns null if the frames run out
        /// first, even after collecting packets.
        /// </summary>
        private List<Packet> GetPackets(SortedList frames, ushort currentFrame, PacketTypes packetType, Buttons button)
        {
            List<Packet> list = new List<Packet>();
            foreach (DictionaryEntry item in frames)
            {
                // Earlier frames are still enumerated but skipped, so each call walks the whole
                // list.
                if (ushort.Parse(item.Key.ToString()) >= currentFrame)
                {
                    List<Packet> packets = (List<Packet>)item.Value;

                    foreach (Packet pkt in packets)
                    {
                        //if packet is of same type and is the same as the last packet
                        if (pkt.Resource.ResourceID == (Byte)button && pkt.PacketType != packetType)
                        {
                            list.Add(pkt);
                        }
                        //if packet is of same type and is the opposite of the last packet then we return
                        else if ((pkt.Resource.ResourceID == (Byte)button && pkt.PacketType == packetType) ||
                                 (pkt.Resource.ResourceID == 0xFF && pkt.PacketType == PacketTypes.FrameMarker))
                        {
                            list.Add(pkt);
                            return list;
                        }
                    }
                }
            }
            return null;
        }

        private void DrawJoystickDigitalMarkers(SortedList frames, ref JoystickMarkers markers, ushort currentFrame, Packet firstPacket)
        {
            // The search includes the start frame, so a DigitalValueOff anywhere in that frame
            // ends the marker there.
            Packet offPacket = GetOffPacket(frames, currentFrame, firstPacket, PacketTypes.DigitalValueOff);
            
            if (offPacket != null)
            {
                markers.AddDot(firstPacket.Frame, offPacket.Frame, true);
            }
            else
            {
                // With no off packet, the marker runs to the last frame of the macro.
                markers.AddDot(firstPacket.Frame, Int32.Parse(frames.GetKey(frames.Count - 1).ToString()), true);
            }
        }

        private void DrawLEDMarkers(SortedList frames, ref ColorMarkers markers, ushort currentFrame, Packet firstPacket)
        {
            // An off packet after the on packet in its own frame ends a one-frame marker.
            Packet offPacket = GetLEDOffPacket(frames, currentFrame, firstPacket, PacketTypes.LEDOutputOff);

            if (offPacket != null)
            {
                // The color comes from the on packet's R, G and B with full alpha, and the end
                // packet supplies only the frame.
                markers.AddDot(firstPacket.Frame, offPacket.Frame, Color.FromArgb(255, ((LEDResource)firstPacket.Resource).R,
                               ((LEDResource)firstPacket.Resource).G, ((LEDResource)firstPacket.Resource).B));
            }
            else
            {
                // An LED left on runs to the last frame of the macro.
                markers.AddDot(firstPacket.Frame, Int32.Parse(frames.GetKey(frames.Count - 1).ToString()), Color.FromArgb(255, ((LEDResource)firstPacket.Resource).R,
                               ((LEDResource)firstPacket.Resource).G, ((LEDResource)firstPacket.Resource).B));
            }
        }

        /// <summary>
        /// isTrigger selects AnalogDACOff as the end type instead of DigitalValueOff. Every call in
        /// this class passes false.
        /// </summary>
        private void DrawDigitalMarkers(SortedList frames, ref Markers markers, ushort currentFrame, Packet firstPacket, bool isTrigger)
        {
            Packet offPacket = null;
            if (!isTrigger)
                offPacket = GetOffPacket(frames, currentFrame, firstPacket, PacketTypes.DigitalValueOff);
            else
                offPacket = GetOffPacket(frames, currentFrame, firstPacket, PacketTypes.AnalogDACOff);
            
            if (offPacket != null)
            {
                markers.AddDot(firstPacket.Frame, offPacket.Frame, true);
            }
            else
            {
                markers.AddDot(firstPacket.Frame, Int32.Parse(frames.GetKey(frames.Count - 1).ToString()), true);
            }
        }

        private void DrawDpad(SortedList frames, ref PointDotMarkers markers, ushort currentFrame, Packet firstPacket)
        {
            // Gathers every d-pad and frame-marker packet from this frame to the end of the macro,
            // not just this segment. A null result becomes an empty list, so nothing is drawn.
            List<Packet> list = GetDpadPackets(frames, currentFrame) ?? new List<Packet>();
            // Groups the packets by frame. Frames are added in ascending order because the list
            // was built in frame order.
            Dictionary<ushort, List<Packet>> frameToPacket = new Dictionary<ushort, List<Packet>>();

            foreach(Packet p in list)
            {
                if(!frameToPacket.ContainsKey(p.Frame))
                {
                    frameToPacket.Add(p.Frame, new List<Packet>());
                }
                frameToPacket[p.Frame].Add(p);
            }

            // x tracks up (-1) or down (1) and y tracks left (-1) or right (1). Both carry over
            // between frames, so a direction stays held until its off packet or a frame marker.
            short x = 0, y = 0;
            DotsContainer container = new DotsContainer();
            bool firstLoop = true;
            foreach(ushort frame in frameToPacket.Keys)
            {
                currentFrame = frame;
                // A new container opens on the first frame and after any frame that ended a
                // segment.
                if(firstLoop)
                {
                    container = markers.AddDotsContainer(currentFrame, true);
                    container.ClearList();
                    x = y = 0;
                }
                // On packets sort after all others within a frame, so a release and a press in the
                // same frame leave the press in effect. OrderBy is stable, so the other packets
                // keep their order.
                foreach(Packet packet in frameToPacket[frame].OrderBy(p => p, new DigitalOnPacketsLast()))
                {
                    if (packet.Resource.ResourceID == (byte)Buttons.DpadUP && packet.PacketType == PacketTypes.DigitalValueOn)
                    {
                        x = -1;
                    }
                    else if (packet.Resource.ResourceID == (byte)Buttons.DpadUP && packet.PacketType == PacketTypes.DigitalValueOff)
                    {
                        x = 0;
                    }

                    if (packet.Resource.ResourceID == (byte)Buttons.DpadRIGHT && packet.PacketType == PacketTypes.DigitalValueOn)
                    {
                        y = 1;
                    }
                    else if (packet.Resource.ResourceID == (byte)Buttons.DpadRIGHT && packet.PacketType == PacketTypes.DigitalValueOff)
                    {
                        y = 0;
                    }

                    if (packet.Resource.ResourceID == (byte)Buttons.DpadDOWN && packet.PacketType == PacketTypes.DigitalValueOn)
                    {
                        x = 1;
                    }
                    else if (packet.Resource.ResourceID == (byte)Buttons.DpadDOWN && packet.PacketType == PacketTypes.DigitalValueOff)
                    {
                        x = 0;
                    }

                    if (packet.Resource.ResourceID == (byte)Buttons.DpadLEFT && packet.PacketType == PacketTypes.DigitalValueOn)
                    {
                        y = -1;
                    }
                    else if (packet.Resource.ResourceID == (byte)Buttons.DpadLEFT && packet.PacketType == PacketTypes.DigitalValueOff)
                    {
                        y = 0;
                    }

                    // A frame marker centres the pad whatever was applied before it in the frame.
                    if (packet.Resource.ResourceID == 0xFF && packet.PacketType == PacketTypes.FrameMarker)
                    {
                        x = y = 0;  //if you get a terminating frame, then the dpad is off
                    }
                }

                // The eight non-centred combinations each map to one direction or a diagonal. The
                // centred state draws no direction dot.
                if (y == -1 && x == 0)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadLEFT, Buttons.None);
                }
                if (y == 1 && x == 0)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadRIGHT, Buttons.None);
                }
                if (y == 0 && x == 1)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadDOWN, Buttons.None);
                }
                if (y == 0 && x == -1)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadUP, Buttons.None);
                }
                if (y == -1 && x == -1)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadUP, Buttons.DpadLEFT);
                }
                if (y == -1 && x == 1)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadDOWN, Buttons.DpadLEFT);
                }
                if (y == 1 && x == 1)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadDOWN, Buttons.DpadRIGHT);
                }
                if (y == 1 && x == -1)
                {
                    Utils.DrawDPadDot(ref markers, ref container, currentFrame, Buttons.DpadUP, Buttons.DpadRIGHT);
                }

                // The next frame opens a new container if this frame holds a frame marker or
                // presses and releases the same buttons.
                firstLoop = IsNoOpOrFrameMarker(frameToPacket[frame]);
                if (y == 0 && x == 0)
                {
                    // On returning to centre, a closing dot at 75, 75 with -1 ends the container
                    // when it has dots and this frame differs from the one last visited. The next
                    // frame then starts a fresh container.
                    if(dpadLastFrame != currentFrame && container.PointDotsList.Count > 0)
                    {
                        markers.AddPointDot(container, currentFrame, 75, 75, -1, true);
                        firstLoop = true;
                    }
                    if (container.PointDotsList.Count == 0)
                        markers.PointDotsParentCanvas.Children.Remove(container);
                }
              
                dpadLastFrame = currentFrame;
            }
        }

        /// <summary>
        /// Returns true for any frame marker. Otherwise it returns true when the pressed IDs match
        /// the released IDs and the counts match. An empty list gives true.
        /// </summary>
        private bool IsNoOpOrFrameMarker(List<Packet> frameToPacket)
        {
            if(frameToPacket.Any(p => p.PacketType == PacketTypes.FrameMarker))
            {
                return true;
            }
            else
            {
                //determine whether the button activates with press (down packet) release (up packet) or both (a noop)
                var downButtons = frameToPacket.Where(p => p.PacketType == PacketTypes.DigitalValueOn).Select(p => p.Resource.ResourceID).ToList();
                var upButtons = frameToPacket.Where(p => p.PacketType == PacketTypes.DigitalValueOff).Select(p => p.Resource.ResourceID).ToList();
                // Intersect drops duplicates, so two Up presses and two Up releases give 1 against
                // 2 and return false. A single Up press with a single Up release returns true.
                return downButtons.Intersect(upButtons).Count() == downButtons.Count &&
                       downButtons.Count == upButtons.Count; //if the inner packets match the outer packets then this is a noop
            }
        }

        /// <summary>
        /// Collects, from this frame to the end, packets whose resource is a d-pad direction or
        /// 0xFF and whose type is on, off or frame marker. It returns null when there are none.
        /// </summary>
        private List<Packet> GetDpadPackets(SortedList frames, ushort currentFrame)
        {
            List<Packet> list = new List<Packet>();
            foreach (DictionaryEntry item in frames)
            {
                if (ushort.Parse(item.Key.ToString()) >= currentFrame)
                {
                    List<Packet> packets = (List<Packet>)item.Value;

                    foreach (Packet pkt in packets)
                    {
                        if (pkt.Resource.ResourceID == (Byte)Buttons.DpadDOWN ||
                            pkt.Resource.ResourceID == (Byte)Buttons.DpadLEFT ||
                            pkt.Resource.ResourceID == (Byte)Buttons.DpadRIGHT ||
                            pkt.Resource.ResourceID == (Byte)Buttons.DpadUP ||
                            pkt.Resource.ResourceID == 0xFF)
                        {
                            if (pkt.PacketType == PacketTypes.DigitalValueOff ||
                                pkt.PacketType == PacketTypes.DigitalValueOn ||
                                pkt.PacketType == PacketTypes.FrameMarker)
                            {
                                list.Add(pkt);
                            }
                        }
                    }
                }
            }

            if (list.Count == 0)
                return null;
            else
                return list;
        }

        /// <summary>
        /// Returns the first packet at or after this frame with the same resource and the given
        /// type. It returns null when the frames run out.
        /// </summary>
        private Packet GetOffPacket(SortedList frames, ushort currentFrame, Packet firstPacket, PacketTypes packetType)
        {
            foreach (DictionaryEntry item in frames)
            {
                if (ushort.Parse(item.Key.ToString()) >= currentFrame)
                {
                    List<Packet> packets = (List<Packet>)item.Value;

                    foreach (Packet pkt in packets)
                    {
                        //if packet is of same type and is the same as the last packet
                        if (pkt.Resource.ResourceID == firstPacket.Resource.ResourceID && pkt.PacketType == packetType)
                        {
                            return pkt;
                        }
                    }
                }
            }
            return null;
        }
        private Packet GetLEDOffPacket(SortedList frames, ushort currentFrame, Packet firstPacket, PacketTypes packetType)
        {
            foreach (DictionaryEntry item in frames)
            {
                // The frame is parsed once because it is needed both for the range test and for
                // the start-index choice below.
                ushort frame = ushort.Parse(item.Key.ToString());
                if (frame >= currentFrame)
                {
                    List<Packet> packets = (List<Packet>)item.Value;

                    // In the on packet's own frame only the packets after it count: an off packet
                    // before it ends the marker that touches this one.
                    for (int i = (frame == currentFrame) ? packets.IndexOf(firstPacket) + 1 : 0; i < packets.Count; i++)
                    {
                        Packet pkt = packets[i];
                        //if packet is of same type and is the same as the last packet
                        if (pkt.Resource.ResourceID == firstPacket.Resource.ResourceID && pkt.PacketType == packetType)
                        {
                            return pkt;
                        }
                    }
                }
            }
            return null;
        }
        //#####################################################################################################
        #endregion //Packet Draw Functions
        #region Event Driven Functions
        //############################Event Driven Functions#####################################
        public void ClearAllMarkers()
        {
            // The popup is reset first and its values are then copied, so the header takes
            // whatever defaults ResetPopup leaves, with Version forced to 1.
            VKMPropertiesPopup.ResetPopup();
            header.Version = 1;
            header.SpeedMultiplier = VKMPropertiesPopup.SpeedMultiplier;
            // The date is written in MM/dd/yyyy with the invariant culture, the form
            // ShowVKMSettingsPopup parses back.
            header.Date = VKMPropertiesPopup.Created.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
            header.Author = VKMPropertiesPopup.Author;
            header.FileName = VKMPropertiesPopup.FileName;
            header.Comments = VKMPropertiesPopup.Comments;
            header.LoopSettings = VKMPropertiesPopup.LoopSetting;
            if (Application.Current.MainWindow.FindName("lblVKSFileName") != null) //only run while in vks_editor so that this control can be reused
            {
                ((TextBlock)Application.Current.MainWindow.FindName("lblVKSFileName")).Text = header.FileName;
            }

            // Every row is emptied, including the d-pad, stick, trigger and LED rows.
            JoystickLeft.ClearMarkers();
            JoystickRight.ClearMarkers();
            DPad.ClearMarkers();
            AButton.ClearMarkers();
            BButton.ClearMarkers();
            XButton.ClearMarkers();
            YButton.ClearMarkers();
            BumperLeft.ClearMarkers();
            BumperRight.ClearMarkers();
            TriggerLeft.ClearMarkers();
            TriggerRight.ClearMarkers();
            Led1.ClearMarkers();
            Led2.ClearMarkers();
            Led3.ClearMarkers();
            Led4.ClearMarkers();
            Sync.ClearMarkers();
            Back.ClearMarkers();
            Guide.ClearMarkers();
            Start.ClearMarkers();

            // UpdateWidth resizes the scale and the rows but not the grid, so the grid is set to
            // the same 2000 separately.
            this.UpdateWidth(2000);
            this.MarkersGrid.Width = 2000;

            // A cleared timeline starts with both sticks on both axes.
            this.LeftStickButton.Mode = (byte)JoystickAxisMode.XY;
            this.RightStickButton.Mode = (byte)JoystickAxisMode.XY;

        }

        /// <summary>
        /// Gives the scale control and every row the same width. The stick rows also pass it to
        /// their Dots and PointDots children. Each null check lets this run while a named element
        /// has not yet been assigned.
        /// </summary>
        private void UpdateWidth(double newWidth)
        {
            if (myScaleControl != null)
            {
                this.myScaleControl.xWidth = newWidth;
            }

            if (JoystickLeft != null)
            {
                this.JoystickLeft.Dots.xWidth = this.JoystickLeft.PointDots.xWidth = this.JoystickLeft.xWidth = newWidth;
            }
            
            if (JoystickRight != null)
            {
                this.JoystickRight.Dots.xWidth = this.JoystickRight.PointDots.xWidth = this.JoystickRight.xWidth = newWidth;
            }
            
            if (DPad != null)
            {
                this.DPad.xWidth = newWidth;
            }

            if (AButton != null)
            {
                this.AButton.xWidth = newWidth;
            }
            
            if (BButton != null)
            {
                this.BButton.xWidth = newWidth;
            }

            if (XButton != null)
            {
                this.XButton.xWidth = newWidth;
            }

            if (YButton != null)
            {
                this.YButton.xWidth = newWidth;
            }

            if (BumperLeft != null)
            {
                this.BumperLeft.xWidth = newWidth;
            }
            
            if (BumperRight != null)
            {
                this.BumperRight.xWidth = newWidth;
            }
            
            if (TriggerLeft != null)
            {
                this.TriggerLeft.xWidth = newWidth;
            }
            
            if (TriggerRight != null)
            {
                this.TriggerRight.xWidth = newWidth;
            }

            if (Led1 != null)
            {
                this.Led1.xWidth = newWidth;
            }
            
            if (Led2 != null)
            {
                this.Led2.xWidth = newWidth;
            }

            if (Led3 != null)
            {
                this.Led3.xWidth = newWidth;
            }

            if (Led4 != null)
            {
                this.Led4.xWidth = newWidth;
            }

            if (Sync != null)
            {
                this.Sync.xWidth = newWidth;
            }

            if (Back != null)
            {
                this.Back.xWidth = newWidth;
            }

            if (Guide != null)
            {
                this.Guide.xWidth = newWidth;
            }

            if (Start != null)
            {
                this.Start.xWidth = newWidth;
            }
        }

        /// <summary>
        /// Finds the elements in the sender's grid row and clears markers in the first one, which
        /// is cast to Border. The event arguments are not read, so the row is cleared on every
        /// change of checked state in either direction.
        /// </summary>
        private void SideButton_IsCheckedChanged(object sender, SideButton.CheckedChangedEventArgs e)
        {
            var currentControl = from element in MarkersGrid.Children.Cast<UIElement>()
                                 where Grid.GetRow(element) == ((SideButton)sender).GridRow
                                 select element;
            Collection<UIElement> outControls = new Collection<UIElement>(currentControl.ToList());

            if (outControls.Count > 0)
            {
                // The exact-type comparison means a subclass of these marker types matches no
                // branch and is left as is.
                if (((Border)outControls[0]).Child.GetType() == typeof(PointDotMarkers))
                {
                    ((PointDotMarkers)((Border)outControls[0]).Child).ClearMarkers();
                }
                else if (((Border)outControls[0]).Child.GetType() == typeof(ColorMarkers))
                {
                    ((ColorMarkers)((Border)outControls[0]).Child).ClearMarkers();
                }
                else if (((Border)outControls[0]).Child.GetType() == typeof(Markers))
                {
                    ((Markers)((Border)outControls[0]).Child).ClearMarkers();
                }
                else if (((Border)outControls[0]).Child.GetType() == typeof(JoystickMarkers))
                {
                    ((JoystickMarkers)((Border)outControls[0]).Child).ClearMarkers();
                }
                else if (((Border)outControls[0]).Child.GetType() == typeof(TriggerMarkers))
                {
                    ((TriggerMarkers)((Border)outControls[0]).Child).ClearMarkers();
                }
            }
        }

        /// <summary>
        /// A width change from any marker row is applied to the grid and then to every row, so all
        /// rows keep the same width. The other four handlers below do the same.
        /// </summary>
        private void Markers_WidthChanged(object sender, Markers.WidthChangedEventArgs e)
        {
            this.MarkersGrid.Width = e.Width;
            this.UpdateWidth(e.Width);
        }

        private void ColorMarkers_WidthChanged(object sender, ColorMarkers.WidthChangedEventArgs e)
        {
            this.MarkersGrid.Width = e.Width;
            this.UpdateWidth(e.Width);
        }

        private void PointMarkers_WidthChanged(object sender, PointDotMarkers.WidthChangedEventArgs e)
        {
            this.MarkersGrid.Width = e.Width;
            this.UpdateWidth(e.Width);
        }

        private void JoystickMarkers_WidthChanged(object sender, JoystickMarkers.WidthChangedEventArgs e)
        {
            this.MarkersGrid.Width = e.Width;
            this.UpdateWidth(e.Width);
        }

        private void TriggersMarkers_WidthChanged(object sender, TriggerMarkers.WidthChangedEventArgs e)
        {
            this.MarkersGrid.Width = e.Width;
            this.UpdateWidth(e.Width);
        }
        private void VKMPropertiesPopup_SavedChanged(object sender)
        {
            // Only a change that reports saved updates the header; other changes are ignored.
            // Version is not among the copied fields.
            if (((VKMProperties)sender).IsSaved == true)
            {
                header.SpeedMultiplier = VKMPropertiesPopup.SpeedMultiplier;
                header.Date = VKMPropertiesPopup.Created.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);
                header.Author = VKMPropertiesPopup.Author;
                header.FileName = VKMPropertiesPopup.FileName;
                header.Comments = VKMPropertiesPopup.Comments;
                header.LoopSettings = VKMPropertiesPopup.LoopSetting;

                string fileName;
                if (Application.Current.MainWindow.FindName("lblVKSFileName") != null) //only run while in vks_editor so that this control can be reused
                {
                    fileName = ((TextBlock)Application.Current.MainWindow.FindName("lblVKSFileName")).Text;
                    if (Path.IsPathRooted(fileName) && Path.GetExtension(fileName).ToLower() == ".vkm")
                    {
                        // A rooted .vkm label keeps its directory and takes the header's name. For
                        // example, a label ending in \a.vkm with header name b.vkm becomes the
                        // same path ending in \b.vkm.
                        fileName = Path.Combine(Path.GetDirectoryName(fileName), header.FileName); //update just the filename with VKMHeader's filename;
                        ((TextBlock)Application.Current.MainWindow.FindName("lblVKSFileName")).Text = fileName;
                    }
                    else
                    {
                        ((TextBlock)Application.Current.MainWindow.FindName("lblVKSFileName")).Text = header.FileName;
                    }
                }
            }
        }

        public void ShowVKMSettingsPopup()
        {
            // Loads the header into the popup before showing it. A date string from a loaded
            // header that does not parse in the invariant culture throws FormatException out of
            // this method.
            VKMPropertiesPopup.SpeedMultiplier = header.SpeedMultiplier;
            // The date is stored as "MM/dd/yyyy" in the invariant culture and read back in it.
            VKMPropertiesPopup.Created = DateTime.Parse(header.Date, CultureInfo.InvariantCulture);
            VKMPropertiesPopup.Author = header.Author;
            VKMPropertiesPopup.FileName = header.FileName;
            VKMPropertiesPopup.Comments = header.Comments;
            VKMPropertiesPopup.LoopSetting = header.LoopSettings;

            VKMPropertiesPopup.ShowPopup();
        }

        /// <summary>
        /// True when any of nine popups is open: the four LED pickers, the two trigger popups, the
        /// two stick point-dot popups and the d-pad popup.
        /// </summary>
        public bool IsOpenedPopup
        {
            get 
            {
                if(Led1.PopupIsOpened) { return true; }
                if (Led2.PopupIsOpened) { return true; }
                if (Led3.PopupIsOpened) { return true; }
                if (Led4.PopupIsOpened) { return true; }
                if (TriggerLeft.PopupIsOpened) { return true; }
                if(TriggerRight.PopupIsOpened) { return true; }
                if(JoystickLeft.PointDots.PopupIsOpened) { return true; }
                if(JoystickRight.PointDots.PopupIsOpened) { return true;}
                if(DPad.PopupIsOpened) { return true;}
                return false;
            }
        }

        public bool IsOpenedFromLibrary
        {
            get
            {
                return _IsOpenedFromLibrary;
            }
            set
            {
                _IsOpenedFromLibrary = value;
            }
        }

        public bool IsSomethingChanged
        {
            get
            {
                return _IsSomethingChanged;
            }
            set
            {
                _IsSomethingChanged = value;
            }
        }

        /// <summary>
        /// Closes the same nine popups that IsOpenedPopup checks, using the color picker close for
        /// the LED rows.
        /// </summary>
        public void ClosePopups()
        {
            if (Led1.PopupIsOpened) { Led1.CloseColorPicker(); }
            if (Led2.PopupIsOpened) { Led2.CloseColorPicker(); }
            if (Led3.PopupIsOpened) { Led3.CloseColorPicker(); }
            if (Led4.PopupIsOpened) { Led4.CloseColorPicker(); }
            if(TriggerLeft.PopupIsOpened) { TriggerLeft.ClosePopup(); }
            if(TriggerRight.PopupIsOpened) { TriggerRight.ClosePopup(); }
            if(JoystickLeft.PointDots.PopupIsOpened) { JoystickLeft.PointDots.ClosePopup(); }
            if(JoystickRight.PointDots.PopupIsOpened) { JoystickRight.PointDots.ClosePopup(); }
            if(DPad.PopupIsOpened) { DPad.ClosePopup(); }

        }
        #endregion

        #region Other Event Handlers
        /// <summary>
        /// Any mouse press on the grid counts as a change, even one that edits nothing.
        /// </summary>
        private void MarkersGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsSomethingChanged = true;
        }
        private void MarkersGrid_KeyDown(object sender, KeyEventArgs e)
        {
            IsSomethingChanged = true;
        }
        private void LeftStickButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Each click cycles XY, X, Y, None and back to XY. A Mode outside these four is left
            // unchanged but still marks the timeline changed.
            var button = (sender as StickButtonControl);

            switch(button.Mode)
            {
                case (byte)JoystickAxisMode.XY:
                    button.Mode = (byte)JoystickAxisMode.X; //set to x axis
                    break;
                case (byte)JoystickAxisMode.X:
                    button.Mode = (byte)JoystickAxisMode.Y; //set to y axis
                    break;
                case (byte)JoystickAxisMode.Y:
                    button.Mode = (byte)JoystickAxisMode.None; //set to no output
                    break;
                case (byte)JoystickAxisMode.None:
                    button.Mode = (byte)JoystickAxisMode.XY; //set to both axis
                    break;
            }
            IsSomethingChanged = true;
        }
        private void RightStickButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The right stick cycles the same way as the left one, independently of it.
            var button = (sender as StickButtonControl);

            switch (button.Mode)
            {
                case (byte)JoystickAxisMode.XY:
                    button.Mode = (byte)JoystickAxisMode.X; //set to x axis
                    break;
                case (byte)JoystickAxisMode.X:
                    button.Mode = (byte)JoystickAxisMode.Y; //set to y axis
                    break;
                case (byte)JoystickAxisMode.Y:
                    button.Mode = (byte)JoystickAxisMode.None; //set to no output
                    break;
                case (byte)JoystickAxisMode.None:
                    button.Mode = (byte)JoystickAxisMode.XY; //set to both axis
                    break;
            }
            IsSomethingChanged = true;
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The scale control is shifted left by the horizontal offset so it stays lined up with
            // the scrolled rows.
            if (e.HorizontalChange != 0)
            {
                //adjust scale control with horizontal scroll and zero out margin
                myScaleControl.Margin = new Thickness(-1 * e.HorizontalOffset, 0, 0, 0);
            }
            if(e.VerticalChange != 0)
            {
                // Both header columns move up by the vertical offset so their labels stay beside
                // their rows.
                LeftHeaderContainer.Margin = new Thickness(0, -1 * e.VerticalOffset, 0, 0);
                RightHeaderContainer.Margin = new Thickness(0, -1 * e.VerticalOffset, 0, 0);
            }
       }
        #endregion

        /// <summary>
        /// Orders DigitalValueOn packets after every other type and treats all others as equal.
        /// DrawDpad uses it with the stable OrderBy, so presses are applied last within a frame.
        /// </summary>
        private class DigitalOnPacketsLast : IComparer<Packet>
        {
            public int Compare(Packet x, Packet y)
            {
                if (x.PacketType == PacketTypes.DigitalValueOn && y.PacketType == PacketTypes.DigitalValueOn)
                {
                    return 0;
                }
                else if (x.PacketType == PacketTypes.DigitalValueOn)
                {
                    return 1;
                }
                else if (y.PacketType == PacketTypes.DigitalValueOn)
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

    }//class
}//namespace
