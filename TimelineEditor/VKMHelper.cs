/*
 * Turns timeline markers into frame-keyed packet lists, and reads, checks and saves the binary
 * macro data those packets are stored in. Every builder goes through AddPacket, which stamps the
 * frame on the packet and appends it to a SortedList keyed by frame number, so frames come out in
 * ascending order and packets within a frame keep the order in which they were added.
 * ValidateVKMBody fills the shared static CurrentFrames as it parses and records in a static field
 * how far it read; the overload with a position argument resets that field first and hands it
 * back. NormalizeJoystickPackets post-processes one stick's axis packets so that a frame touching
 * only one axis also gets a packet for the other.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace TimelineEditor
{
    public class VKMHelper
    {
        /// <summary>
        /// Substituted into the "$" of the untitled name by UntitledVKM: a counter of 1 gives
        /// "unsaved_1.vkm".
        /// </summary>
        public static int UntitledCounter = 1;
        private static string _UntitledVKM = "unsaved_$.vkm";
        /// <summary>
        /// Result of the last body parse, exposed through CurrentFrames. ValidateVKMBody replaces
        /// it with a new list at the start of each run and again when it meets an unknown packet
        /// type.
        /// </summary>
        private static SortedList _CurrentFrames = new SortedList();
        /// <summary>
        /// Byte offset reached by the last body parse. It is set to just after the 0xFF marker when
        /// that marker is found, or to the array length when the data ran out.
        /// </summary>
        private static long _position = 0x00;

        /// <summary>
        /// Stick bounds for the marker-to-output mapping in MarkerToStickValue; up and left are the
        /// larger values, so the axis is inverted.
        /// </summary>
        private const double StickUp = 215;
        private const double StickDown = 40;
        private const double StickLeft = 215;
        private const double StickRight = 40;

        /// <summary>
        /// Trigger output bounds used by PercentToTriggerValue: 0% maps to 40, and 100% maps to 40
        /// + 100 * 1.6 = 200.
        /// </summary>
        private const int triggerLeft = 40;
        private const int triggerRight = 200;

        public static string UntitledVKM
        {
            get
            {
                return _UntitledVKM.Replace("$", UntitledCounter.ToString());
            }
        }
        public static SortedList CurrentFrames
        {
            get
            {
                return _CurrentFrames;
            }
        }
        #region Packets

        /// <summary>
        /// Sets the packet's Frame to currentFrame, cast to ushort, and appends the packet to that
        /// frame's list, creating the list on first use. The keys are always boxed int because the
        /// parameter is int, which keeps every key of one type for the SortedList comparisons.
        /// </summary>
        public static void AddPacket(ref SortedList frames, Packet packet, int currentFrame)
        {
            packet.Frame = (ushort)currentFrame;
            if (frames.ContainsKey(currentFrame))
                ((List<Packet>)frames[currentFrame]).Add(packet);
            else
            {
                List<Packet> packetsList = new List<Packet>();
                packetsList.Add(packet);
                frames.Add(currentFrame, packetsList);
            }
        }

        /// <summary>
        /// For each colour marker, adds an LED value packet carrying its RGB at Frame1 and an LED
        /// off packet at Frame2. When both frames are equal, the off packet lands in the same
        /// frame, after the value packet.
        /// </summary>
        public static void AddLEDPackets(ref SortedList frames, List<ColorDot> markersList, Buttons button)
        {
            Packet packet;
            foreach (ColorDot dot in markersList)
            {
                packet = new Packet();
                packet.PacketType = PacketTypes.LEDOutputValue;
                packet.Resource = new LEDResource { ResourceID = (byte)button, R = dot.Color.R, G = dot.Color.G, B = dot.Color.B };
                AddPacket(ref frames, packet, dot.Frame1);

                packet = new Packet();
                packet.PacketType = PacketTypes.LEDOutputOff;
                if (dot.Frame1 == dot.Frame2)
                {
                    packet.Resource = new LEDResource { ResourceID = (byte)button };
                    AddPacket(ref frames, packet, dot.Frame1);
                }
                else
                {
                    packet.Resource = new LEDResource { ResourceID = (byte)button };
                    AddPacket(ref frames, packet, dot.Frame2);
                }
            }
        }

        /// <summary>
        /// Each container holds a run of trigger keyframes whose Frame1 is relative to the
        /// container's Frame. A lone keyframe yields a held value plus an immediate DAC off in the
        /// same frame. Otherwise every keyframe except the last emits a value that ramps toward the
        /// next keyframe's value, and the last keyframe emits DAC off.
        /// </summary>
        public static void AddTriggerPackets(ref SortedList frames, TriggerMarkers marker, Buttons button)
        {
            int i, currentFrame, startValue;
            Packet packet;
            int nextFrame, nextValue;

            foreach (DotsContainer dotsContainer in marker.DotContainersList)
            {
                for (i = 0; i < dotsContainer.DotsList.Count; i++)
                {
                    currentFrame = dotsContainer.Frame + dotsContainer.DotsList[i].Frame1;
                    // The slider is inverted before mapping: a SliderValue of 100 gives 0%, which
                    // maps to 40, and a SliderValue of 25 gives 75%, which maps to 40 + 120 = 160.
                    startValue = PercentToTriggerValue(100 - dotsContainer.DotsList[i].SliderValue);
                    packet = new Packet();
                    if (dotsContainer.DotsList.Count == 1)
                    {
                        packet.PacketType = PacketTypes.AnalogOutputValue;
                        // Tween 0 with EndValue 255 is the form used throughout this class for a
                        // value that is held without ramping.
                        packet.Resource = new JoystickResource { ResourceID = (byte)button, Tween = 0, StartValue = (byte)startValue, EndValue = 255 };
                        AddPacket(ref frames, packet, currentFrame);

                        packet = new Packet();
                        packet.PacketType = PacketTypes.AnalogDACOff;
                        packet.Resource = new JoystickResource { ResourceID = (byte)button };
                        AddPacket(ref frames, packet, currentFrame);
                    }
                    else if (i + 1 < dotsContainer.DotsList.Count)
                    {
                        nextFrame = dotsContainer.Frame + dotsContainer.DotsList[i + 1].Frame1;
                        nextValue = PercentToTriggerValue(100 - dotsContainer.DotsList[i + 1].SliderValue);
                        packet.PacketType = PacketTypes.AnalogOutputValue;
                        // Equal neighbouring values need no ramp, so a held value is written.
                        // Otherwise the tween is the frame gap: a keyframe at frame 10 followed by
                        // one at frame 25 gives Tween 15, running from this value to the next.
                        if (startValue == nextValue)
                            packet.Resource = new JoystickResource { ResourceID = (byte)button, Tween = 0, StartValue = (byte)startValue, EndValue = 255 };
                        else
                            packet.Resource = new JoystickResource { ResourceID = (byte)button, Tween = (ushort)(nextFrame - currentFrame), StartValue = (byte)startValue, EndValue = (byte)nextValue };
                        AddPacket(ref frames, packet, currentFrame);
                    }
                    else
                    {
                        // The last of several keyframes only releases the output; its own value is
                        // never written.
                        packet.PacketType = PacketTypes.AnalogDACOff;
                        packet.Resource = new JoystickResource { ResourceID = (byte)button };
                        AddPacket(ref frames, packet, currentFrame);
                    }
                }
            }
        }

        /// <summary>
        /// Each marker becomes a press at Frame1 and a release at Frame2. When the two frames
        /// match, both packets sit in one frame with the press first.
        /// </summary>
        public static void AddDigitalPackets(ref SortedList frames, List<Dot> markersList, Buttons button)
        {
            Packet packet;
            foreach (Dot dot in markersList)
            {
                packet = new Packet();
                packet.PacketType = PacketTypes.DigitalValueOn;
                packet.Resource = new DigitalResource { ResourceID = (byte)button };
                AddPacket(ref frames, packet, dot.Frame1);

                packet = new Packet();
                packet.PacketType = PacketTypes.DigitalValueOff;
                if (dot.Frame1 == dot.Frame2)
                {
                    packet.Resource = new DigitalResource { ResourceID = (byte)button };
                    AddPacket(ref frames, packet, dot.Frame1);
                }
                else
                {
                    packet.Resource = new DigitalResource { ResourceID = (byte)button };
                    AddPacket(ref frames, packet, dot.Frame2);
                }
            }
        }

        /// <summary>
        /// Each keyframe's Rotate angle selects one D-pad direction, or two neighbouring directions
        /// at 45, 135, 225 and 315. With several keyframes, the list last holds the buttons
        /// currently pressed. At each keyframe, buttons held but not in the new set are released
        /// and the new set is pressed. At the final keyframe, everything held is released in that
        /// same frame.
        /// </summary>
        public static void AddDpadPackets(ref SortedList frames, PointDotMarkers markers)
        {
            List<byte> last;
            foreach (DotsContainer dotsContainer in markers.PointDotContainersList)
            {
                last = new List<byte>();
                for (int i = 0; i < dotsContainer.PointDotsList.Count; i++)
                {
                    int currentFrame = dotsContainer.Frame + dotsContainer.PointDotsList[i].Frame1;
                    byte[] ResourceIDs = GetResourceIDsByAngle(dotsContainer.PointDotsList[i].Rotate);

                    #region If the count of PointDotsList is 1
                    // A lone keyframe writes off before on for its buttons in one frame, and this
                    // method adds no later off for them. An unmapped angle writes nothing.
                    if (dotsContainer.PointDotsList.Count == 1)
                    {
                        if (ResourceIDs != null)
                        {
                            if (ResourceIDs.Length == 1)
                            {
                                AddDigitalPacket(ref frames, currentFrame, ResourceIDs[0], PacketTypes.DigitalValueOff);
                                AddDigitalPacket(ref frames, currentFrame, ResourceIDs[0], PacketTypes.DigitalValueOn);
                            }
                            else
                            {
                                AddDigitalPacket(ref frames, currentFrame, ResourceIDs[0], PacketTypes.DigitalValueOff);
                                AddDigitalPacket(ref frames, currentFrame, ResourceIDs[1], PacketTypes.DigitalValueOff);
                                AddDigitalPacket(ref frames, currentFrame, ResourceIDs[0], PacketTypes.DigitalValueOn);
                                AddDigitalPacket(ref frames, currentFrame, ResourceIDs[1], PacketTypes.DigitalValueOn);
                            }
                        }
                    }
                    #endregion
                    #region Else
                    else
                    {
                        if (ResourceIDs == null)
                        {
                            // An unmapped angle releases everything held and stops reading this
                            // container, so any later keyframes in it are ignored.
                            foreach (byte item in last)
                                AddDigitalPacket(ref frames, currentFrame, item, PacketTypes.DigitalValueOff);
                            break;
                        }
                        // From the second keyframe on, only buttons outside the new direction are
                        // released. A button shared by consecutive directions, such as UP at angle
                        // 0 followed by UP and RIGHT at 45, stays pressed with no off packet, but
                        // an on packet is still written for it again below.
                        if (i != 0)
                        {
                            foreach (byte item in last.Where(r => !ResourceIDs.Contains(r)))
                                AddDigitalPacket(ref frames, currentFrame, item, PacketTypes.DigitalValueOff);
                            last.RemoveAll(r => !ResourceIDs.Contains(r));
                        }
                        if (ResourceIDs.Length == 1)
                        {
                            AddDigitalPacket(ref frames, currentFrame, ResourceIDs[0], PacketTypes.DigitalValueOn);
                            // The Contains checks keep last free of duplicates, so each held
                            // button is released once.
                            if (!last.Contains(ResourceIDs[0]))
                                last.Add(ResourceIDs[0]);
                        }
                        else
                        {
                            AddDigitalPacket(ref frames, currentFrame, ResourceIDs[0], PacketTypes.DigitalValueOn);
                            if (!last.Contains(ResourceIDs[0]))
                                last.Add(ResourceIDs[0]);
                            AddDigitalPacket(ref frames, currentFrame, ResourceIDs[1], PacketTypes.DigitalValueOn);
                            if (!last.Contains(ResourceIDs[1]))
                                last.Add(ResourceIDs[1]);
                        }
                        // At the final keyframe every held button, including those pressed just
                        // above, gets an off packet in the same frame after its on packet.
                        if (i + 1 == dotsContainer.PointDotsList.Count)
                        {
                            if (ResourceIDs != null)
                                foreach (byte item in last)
                                    AddDigitalPacket(
                                        ref frames,
                                        currentFrame,
                                        item, 
                                        PacketTypes.DigitalValueOff);
                        }
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Wraps one digital on or off for a raw resource ID into a packet and files it under the
        /// given frame.
        /// </summary>
        private static void AddDigitalPacket(ref SortedList frames, int currentFrame, byte ResourceID, PacketTypes packetType)
        {
            Packet packet = new Packet();
            packet.PacketType = packetType;
            packet.Resource = new DigitalResource { ResourceID = ResourceID };
            AddPacket(ref frames, packet, currentFrame);
        }

        /// <summary>
        /// Cardinal angles map through GetButtonByAngle to one button. Exactly 45, 135, 225 and 315
        /// map to two buttons in clockwise order, and any other angle returns null. Because
        /// GetButtonByAngle truncates, 90.7 counts as 90, while a diagonal such as 45.5 gives null.
        /// </summary>
        private static byte[] GetResourceIDsByAngle(double angle)
        {
            byte[] array = null;
            Buttons tmpButton = GetButtonByAngle(angle);
            if (tmpButton == Buttons.None)
            {
                if (angle == 45)
                    array = new byte[] { (byte)Buttons.DpadUP, (byte)Buttons.DpadRIGHT };
                else if (angle == 135)
                    array = new byte[] { (byte)Buttons.DpadRIGHT, (byte)Buttons.DpadDOWN };
                else if (angle == 225)
                    array = new byte[] { (byte)Buttons.DpadDOWN, (byte)Buttons.DpadLEFT };
                else if (angle == 315)
                    array = new byte[] { (byte)Buttons.DpadLEFT, (byte)Buttons.DpadUP };
            }
            else array = new byte[] { (byte)tmpButton };
            return array;
        }

        /// <summary>
        /// Press markers of the stick become digital packets for the same button. Each point
        /// keyframe is then split into packets for the stick's X and Y axis IDs, following the same
        /// lone, ramp and last-keyframe pattern as the triggers. Each axis decides separately
        /// whether it ramps.
        /// </summary>
        public static void AddJoystickPackets(
            ref SortedList frames,
            JoystickMarkers markers, Buttons button)
        {
            AddDigitalPackets(ref frames, markers.DotsMarkersList, button);
            #region Joystick axis
            int i, currentFrame;
            Point xyValue;
            Packet packet;
            int nextFrame;
            Point nextXY;
            foreach (DotsContainer dotsContainer in markers.PointDotContainersList)
            {
                for (i = 0; i < dotsContainer.PointDotsList.Count; i++)
                {
                    currentFrame = dotsContainer.Frame + dotsContainer.PointDotsList[i].Frame1;
                    // Marker coordinates map into stick output inverted: X 0 gives 215, and X 100
                    // gives 215 - 117 = 98.
                    xyValue = MarkerToStickValue(dotsContainer.PointDotsList[i].X, dotsContainer.PointDotsList[i].Y);
                    packet = new Packet();
                    if (dotsContainer.PointDotsList.Count == 1)
                    {
                        packet.PacketType = PacketTypes.AnalogOutputValue;
                        packet.Resource = new JoystickResource { ResourceID = (byte)GetXaxisButton(button), Tween = 0, StartValue = (byte)xyValue.X, EndValue = 255 };
                        AddPacket(ref frames, packet, currentFrame);

                        packet = new Packet();
                        packet.PacketType = PacketTypes.AnalogOutputValue;
                        packet.Resource = new JoystickResource { ResourceID = (byte)GetYaxisButton(button), Tween = 0, StartValue = (byte)xyValue.Y, EndValue = 255 };
                        AddPacket(ref frames, packet, currentFrame);

                        // A lone keyframe sets both axes and switches both off in the same frame.
                        OffXYaxis(ref frames, currentFrame, button);
                    }
                    else if (i + 1 < dotsContainer.PointDotsList.Count)
                    {
                        nextFrame = dotsContainer.Frame + dotsContainer.PointDotsList[i + 1].Frame1;
                        nextXY = MarkerToStickValue(dotsContainer.PointDotsList[i + 1].X, dotsContainer.PointDotsList[i + 1].Y);
                        packet.PacketType = PacketTypes.AnalogOutputValue;
                        // An axis whose value does not change before the next keyframe is held;
                        // only an axis that moves gets a tween of nextFrame - currentFrame.
                        if (xyValue.X == nextXY.X)
                            packet.Resource = new JoystickResource { ResourceID = (byte)GetXaxisButton(button), Tween = 0, StartValue = (byte)xyValue.X, EndValue = 255 };
                        else
                            packet.Resource = new JoystickResource { ResourceID = (byte)GetXaxisButton(button), Tween = (ushort)(nextFrame - currentFrame), StartValue = (byte)xyValue.X, EndValue = (byte)nextXY.X };
                        AddPacket(ref frames, packet, currentFrame);

                        packet = new Packet();
                        packet.PacketType = PacketTypes.AnalogOutputValue;
                        if (xyValue.Y == nextXY.Y)
                            packet.Resource = new JoystickResource { ResourceID = (byte)GetYaxisButton(button), Tween = 0, StartValue = (byte)xyValue.Y, EndValue = 255 };
                        else
                            packet.Resource = new JoystickResource { ResourceID = (byte)GetYaxisButton(button), Tween = (ushort)(nextFrame - currentFrame), StartValue = (byte)xyValue.Y, EndValue = (byte)nextXY.Y };
                        AddPacket(ref frames, packet, currentFrame);
                    }
                    else
                    {
                        // The last of several keyframes only switches both axes off, and its own
                        // position is not written.
                        OffXYaxis(ref frames, currentFrame, button);
                    }
                }
            }
            #endregion
        }

        #endregion

        #region VKM
        /// <summary>
        /// Validates the header: version, speed multiplier and macro data size.
        /// </summary>
        /// <returns>0 if valid, otherwise the number of the failed check.</returns>
        public static int ValidateVKMHeader(VKMHeader header, int MacroDataSize)
        {
            // The checks run in this order and the first failure is returned. Only version 1 is
            // accepted, and the multiplier bounds are inclusive, so 0.1 and 10.0 both pass.
            if (header.Version != 0x01)
                return 1;

            if (header.SpeedMultiplier < 0.1 || header.SpeedMultiplier > 10.0)
                return 2;

            if (header.MacroDataSize != MacroDataSize)
                return 3;

            return 0;
        }
        /// <summary>
        /// Validates the body up to the end of the final packet.
        /// </summary>
        /// <returns>Returns 0 if valid, 4 for invalid data, 5 for incomplete data, 6 for an empty body.</returns>
        public static int ValidateVKMBody(byte[] byteArray)
        {
            // CurrentFrames is replaced at once. After a truncated body (code 5) it keeps the
            // packets read so far, and after an unknown type (code 4) it is left empty.
            _CurrentFrames = new SortedList();
            ushort currentFrame = 0;
            byte type = 0x00;
            byte resourceID = 0x00;
            using (BinaryReader reader = new BinaryReader(new MemoryStream(byteArray)))
            {
                try
                {
                    // Each record is a type byte followed by a payload that depends on the type. A
                    // 0x00 record sets the frame for the packets that follow and adds no packet
                    // itself.
                    while (reader.BaseStream.Position < reader.BaseStream.Length)
                    {
                        type = reader.ReadByte();
                        resourceID = 0x00;
                        Packet packet = new Packet();
                        switch (type)
                        {
                            case 0x00:
                                // BinaryReader reads the 16-bit frame number little-endian.
                                currentFrame = reader.ReadUInt16();
                                break;
                            case 0x01:
                                packet.PacketType = PacketTypes.DigitalValueOn;
                                packet.Resource = new DigitalResource { ResourceID = reader.ReadByte() };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                break;
                            case 0x02:
                                packet.PacketType = PacketTypes.DigitalValueOff;
                                packet.Resource = new DigitalResource { ResourceID = reader.ReadByte() };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                break;
                            case 0x03:
                                packet.PacketType = PacketTypes.AnalogOutputValue;
                                resourceID = reader.ReadByte();
                                // The analog payload is a resource byte, a 16-bit tween, a start
                                // byte and an end byte. The initializer members are evaluated left
                                // to right, so the reads follow that field order.
                                packet.Resource = new JoystickResource { ResourceID = resourceID, Tween = reader.ReadUInt16(), StartValue = reader.ReadByte(), EndValue = reader.ReadByte() };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                break;
                            case 0x04:
                                packet.PacketType = PacketTypes.AnalogDACOff;
                                resourceID = reader.ReadByte();
                                packet.Resource = new JoystickResource { ResourceID = resourceID };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                break;
                            case 0x05:
                                packet.PacketType = PacketTypes.LEDOutputValue;
                                // The LED payload is a resource byte followed by R, G and B in
                                // that order.
                                packet.Resource = new LEDResource { ResourceID = reader.ReadByte(), R = reader.ReadByte(), G = reader.ReadByte(), B = reader.ReadByte() };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                break;
                            case 0x06:
                                packet.PacketType = PacketTypes.LEDOutputOff;
                                packet.Resource = new LEDResource { ResourceID = reader.ReadByte() };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                break;
                            // The 0xFF marker is stored as a frame-marker packet and ends the
                            // scan, so any bytes after it are not read. The result is 6 only when
                            // the marker was the very first byte (position 1). A body holding just
                            // a frame record and the marker still returns 0.
                            case 0xFF:
                                packet.PacketType = PacketTypes.FrameMarker;
                                packet.Resource = new TriggerResource { ResourceID = 0xFF };
                                AddPacket(ref _CurrentFrames, packet, (int)currentFrame);
                                _position = reader.BaseStream.Position;
                                return _position > 0x01 ? 0 : 6;
                            default:
                                // The position field is not updated here, so it keeps whatever
                                // value it had before this parse.
                                _CurrentFrames = new SortedList();
                                return 4;
                        }
                    }
                }
                catch (EndOfStreamException)
                {
                    // A payload cut short part-way through reports incomplete data, with the
                    // position set to the full array length.
                    _position = byteArray.Length;
                    return 5;
                }
            }
            // Reached when the data ran out without a 0xFF marker. An empty array also ends here:
            // the loop never runs, type stays 0x00, and the result is 5.
            if (type != 0xFF)
            {
                _position = byteArray.Length;
                return 5;
            }
            return 0;
        }
        /// <summary>
        /// Collects every packet with this resource ID across all frames in ascending frame order,
        /// then returns the StartValue of the last one. The cast throws InvalidCastException unless
        /// that last packet carries a JoystickResource.
        /// </summary>
        private static byte GetLastValidStartValue(ref SortedList sortedList, Buttons buttonId)
        {
            byte startValue = 0;
            List<Packet> list = new List<Packet>();
            foreach (DictionaryEntry framePacketsList in sortedList)
            {
                ushort frame = ushort.Parse(framePacketsList.Key.ToString());
                List<Packet> packetList = (List<Packet>)framePacketsList.Value;
                foreach (Packet packet in packetList)
                    if (packet.Resource.ResourceID == (byte)buttonId)
                        list.Add(packet);
            }

            if (list.Count == 0)
            {
                //no packets for this button: use the default start value
                startValue = 0x7E;
            }
            else
            {
                JoystickResource y = (JoystickResource)list[list.Count - 1].Resource;
                startValue = y.StartValue;
            }

            return startValue;
        }
        /// <summary>
        /// Returns the first packet in list order whose resource ID matches the button, or null
        /// when none matches.
        /// </summary>
        private static Packet FindPacketByResourceId(ref List<Packet> packetListPrevFrame, Buttons buttonId)
        {
            Packet item = null;
            foreach (Packet packet in packetListPrevFrame)
                if (packet.Resource.ResourceID == (byte)buttonId)
                {
                    item = packet;
                    break;
                }
            return item;
        }
        /// <summary>
        /// Validates the body up to the end of the final packet and returns the position reached.
        /// </summary>
        /// <returns>Returns 0 if valid, 4 for invalid data, 5 for incomplete data, 6 for an empty body.</returns>
        public static int ValidateVKMBody(byte[] byteArray, ref long position)
        {
            // The static position is reset first, so a parse that returns 4 without touching it
            // reports 0 here.
            _position = 0x00;
            int result = ValidateVKMBody(byteArray);
            position = _position;
            return result;
        }
        public static void SaveVKM(string filePath, byte[] bytes)
        {
            // FileMode.Create overwrites any existing file, and disposing the writer flushes and
            // closes the stream.
            using (BinaryWriter writer = new BinaryWriter(new FileStream(filePath, FileMode.Create)))
            {
                writer.Write(bytes);
            }
        }
        public static byte[] ReadVKM(string filePath)
        {
            byte[] array = null;
            try
            {
                // Returns null when the file does not exist or any exception is thrown while
                // reading. FileShare.ReadWrite lets other handles keep the file open for writing
                // meanwhile. The length taken from FileInfo is cast to int, and ReadBytes returns
                // fewer bytes if the stream ends sooner.
                if (File.Exists(filePath))
                    using (BinaryReader reader = new BinaryReader(File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                    {
                        long length = new FileInfo(filePath).Length;
                        array = reader.ReadBytes((int)length);
                    }
            }
            catch (Exception)
            {
                return null;
            }
            return array;
        }
        #endregion

        /// <summary>
        /// Adds DAC off for the X axis, then for the Y axis, in one frame. NormalizeJoystickPackets
        /// copies a frame whose first two packets are both offs without change.
        /// </summary>
        private static void OffXYaxis(ref SortedList frames, int currentFrame, Buttons button)
        {
            Packet packet;
            packet = new Packet();
            packet.PacketType = PacketTypes.AnalogDACOff;
            packet.Resource = new JoystickResource { ResourceID = (byte)GetXaxisButton(button) };
            AddPacket(ref frames, packet, currentFrame);
            packet = new Packet();
            packet.PacketType = PacketTypes.AnalogDACOff;
            packet.Resource = new JoystickResource { ResourceID = (byte)GetYaxisButton(button) };
            AddPacket(ref frames, packet, currentFrame);
        }

        /// <summary>
        /// Any button other than LeftStick maps to the right stick's axes; GetYaxisButton follows
        /// the same rule.
        /// </summary>
        private static Buttons GetXaxisButton(Buttons button)
        {
            return button == Buttons.LeftStick ? Buttons.LeftStickXaxis : Buttons.RightStickXaxis;
        }

        private static Buttons GetYaxisButton(Buttons button)
        {
            return button == Buttons.LeftStick ? Buttons.LeftStickYaxis : Buttons.RightStickYaxis;
        }

        /// <summary>
        /// Maps a percentage linearly onto 40 to 200: 0 gives 40, 50 gives 120 and 100 gives 200,
        /// with fractions truncated.
        /// </summary>
        private static int PercentToTriggerValue(double val)
        {
            return (int)(triggerLeft + val * 1.6);
        }
        /// <summary>
        /// Inverse of PercentToTriggerValue, also truncating, so a round trip can lose a point: 33%
        /// gives 92.8, stored as 92, which reads back as 32.5 and then 32.
        /// </summary>
        public static int TriggerValueToPercent(double val)
        {
            return (int)((val - triggerLeft) / 1.6);
        }

        /// <summary>
        /// Scales each coordinate by 1.17 and subtracts it from 215, so larger marker values give
        /// smaller outputs. StickValueToMarker undoes this, again truncating.
        /// </summary>
        public static Point MarkerToStickValue(double X, double Y)
        {
            return new Point { X = (int)(StickLeft - X * 1.17), Y = (int)(StickUp - Y * 1.17) };
        }
        public static Point StickValueToMarker(double X, double Y)
        {
            return new Point { X = (int)((StickLeft - X) / 1.17), Y = (int)((StickUp - Y) / 1.17) };
        }

        /// <summary>
        /// The angle is cast to int first, so fractional angles truncate onto the cardinal cases
        /// (90.9 gives 90). Every other angle, including 360 and negative values, gives None.
        /// </summary>
        private static Buttons GetButtonByAngle(double angle)
        {
            switch ((int)angle)
            {
                case 0: return Buttons.DpadUP;
                case 90: return Buttons.DpadRIGHT;
                case 180: return Buttons.DpadDOWN;
                case 270: return Buttons.DpadLEFT;
                default: return Buttons.None;
            }
        }

        /// <summary>
        /// Buttons that are not D-pad directions fall back to 0, the same as DpadUP.
        /// </summary>
        public static double GetAngleByButton(Buttons button)
        {
            switch (button)
            {
                case Buttons.DpadUP: return 0;
                case Buttons.DpadRIGHT: return 90;
                case Buttons.DpadDOWN: return 180;
                case Buttons.DpadLEFT: return 270;
                default: return 0;
            }
        }

        /// <summary>
        /// Walks one stick's frames in order and builds a new list. In every frame with a single
        /// packet, it adds a filler packet for the opposite axis of the same stick. At the first
        /// frame the filler holds the rest value 127. In later frames it continues the opposite
        /// axis's latest packet, splits an unfinished ramp at this frame, holds 0x7F when that axis
        /// was off, or becomes a DAC off once both axes are released. Input packets are reused, and
        /// some are changed in place. An empty input returns null.
        /// </summary>
        public static SortedList NormalizeJoystickPackets(SortedList stickPacketsSortedList, int generalMacrosLength)
        {
            if (stickPacketsSortedList.Count == 0)
                return null;

            SortedList normSortedList = new SortedList();
            bool fillOtherAxis = false;
            ushort frame = 0x0000;
            Packet lastPacketXaxis = null,
                   lastPacketYaxis = null,
                   currentTempPacket = null;
            bool isXaxis_Button,
                 lastRead_Xaxis = true,
                 lastRead_Yaxis = true,
                 bothAxesReleased = false;

            PacketTypes defaultType = PacketTypes.AnalogOutputValue;

            for (int index = 0; index < stickPacketsSortedList.Count; index++)
            {
                frame = Convert.ToUInt16(stickPacketsSortedList.GetKey(index));

                List<Packet> PacketsInSingleFrameList = ((List<Packet>)stickPacketsSortedList.GetByIndex(index));
                // Fewer than two packets means only one axis is mentioned here, so the other axis
                // needs a filler.
                if (PacketsInSingleFrameList.Count < 2)
                    fillOtherAxis = true;
                else
                {
                    fillOtherAxis = false;
                    // Only the first two packets are checked. A frame where both are offs is
                    // copied unchanged and recorded as the latest state of both axes, and the rest
                    // of the loop body is skipped.
                    if ((PacketsInSingleFrameList[0].PacketType == PacketTypes.AnalogDACOff &&
                        PacketsInSingleFrameList[1].PacketType == PacketTypes.AnalogDACOff))
                    {
                        AddPacket(ref normSortedList, PacketsInSingleFrameList[0], frame);
                        AddPacket(ref normSortedList, PacketsInSingleFrameList[1], frame);

                        isXaxis_Button = (PacketsInSingleFrameList[0].Resource.ResourceID == (byte)Buttons.LeftStickXaxis ||
                            PacketsInSingleFrameList[0].Resource.ResourceID == (byte)Buttons.RightStickXaxis);

                        if (isXaxis_Button)
                        {
                            lastPacketXaxis = PacketsInSingleFrameList[0];
                            lastPacketYaxis = PacketsInSingleFrameList[1];
                        }
                        else // isYaxis_Button
                        {
                            lastPacketXaxis = PacketsInSingleFrameList[1];
                            lastPacketYaxis = PacketsInSingleFrameList[0];
                        }
                        continue;
                    }
                }

                foreach (Packet packet in PacketsInSingleFrameList)
                {
                    isXaxis_Button = (packet.Resource.ResourceID == (byte)Buttons.LeftStickXaxis ||
                        packet.Resource.ResourceID == (byte)Buttons.RightStickXaxis);

                    if (index == 0)
                    {
                        // in the first frame every axis gets a value: a missing opposite axis gets the rest position
                        JoystickResource r = (JoystickResource)packet.Resource;

                        // The first-frame filler copies the real packet's type and holds the rest
                        // value 127.
                        if (fillOtherAxis)
                        {
                            currentTempPacket = new Packet();
                            currentTempPacket.Frame = frame;
                            currentTempPacket.PacketType = packet.PacketType;
                            byte b = 0x00;
                            if (isXaxis_Button)
                            {
                                b = packet.Resource.ResourceID == (byte)Buttons.LeftStickXaxis ? (byte)Buttons.LeftStickYaxis : (byte)Buttons.RightStickYaxis;
                            }
                            else
                            {
                                b = packet.Resource.ResourceID == (byte)Buttons.LeftStickYaxis ? (byte)Buttons.LeftStickXaxis : (byte)Buttons.RightStickXaxis;
                            }
                            currentTempPacket.Resource = new JoystickResource { ResourceID = b, Tween = 0, StartValue = 127, EndValue = 255 };
                        }
                    }
                    else // otherwise
                    {
                        // The lastRead flags record whether each axis was last seen switched off,
                        // and both start true. An off for one axis while the other flag is still
                        // true marks both axes as released.
                        if (packet.PacketType == PacketTypes.AnalogDACOff)
                        {
                            if (isXaxis_Button)
                            {
                                if (lastRead_Yaxis)
                                    bothAxesReleased = true;
                                lastRead_Xaxis = true;
                            }
                            else
                            {
                                if (lastRead_Xaxis)
                                    bothAxesReleased = true;
                                lastRead_Yaxis = true;
                            }
                            //unless both axes are off, an off packet before the last frame is replaced by the rest position
                            if (index < stickPacketsSortedList.Count - 1 && !bothAxesReleased)
                            {
                                // The packet object is changed in place, so the list passed in
                                // sees the change too.
                                packet.PacketType = PacketTypes.AnalogOutputValue;
                                ((JoystickResource)packet.Resource).Tween = 0;
                                ((JoystickResource)packet.Resource).StartValue = 127;
                                ((JoystickResource)packet.Resource).EndValue = 255;
                            }
                        }
                        else //an analog output packet marks its axis as active
                        {
                            if (isXaxis_Button)
                                lastRead_Xaxis = false;
                            else
                                lastRead_Yaxis = false;
                        }
                        if (fillOtherAxis)
                        {
                            ushort _Tween = 0;
                            byte _StartValue = 0;
                            byte _EndValue = 0;

                            // The filler continues the opposite axis, so res and otherAxisPacket
                            // are that axis's latest recorded packet.
                            JoystickResource res = !isXaxis_Button ? ((JoystickResource)lastPacketXaxis.Resource) : ((JoystickResource)lastPacketYaxis.Resource);
                            Packet otherAxisPacket = !isXaxis_Button ? lastPacketXaxis : lastPacketYaxis;

                            // With both axes released, the filler becomes a DAC off and the
                            // release tracking starts over.
                            if (bothAxesReleased)
                            {
                                _Tween = 0; _StartValue = 0x00; _EndValue = 0x00;
                                defaultType = PacketTypes.AnalogDACOff;
                                lastRead_Xaxis = true;
                                lastRead_Yaxis = true;
                                bothAxesReleased = false;
                            }
                            else if (res.Tween != 0) // ReCalculate Tween values
                            {
                                // if the last read packet is off, only the rest position is needed
                                if (otherAxisPacket.PacketType != PacketTypes.AnalogDACOff)
                                {
                                    // Splits the other axis's ramp at this frame. If that ramp
                                    // began at frame 10 with Tween 20 and this is frame 16, the
                                    // filler gets the remaining 30 - 16 = 14 frames, the old
                                    // packet is cut to 6 frames, and the elapsed fraction is 6 /
                                    // 20 = 0.3. Shortening res changes the earlier packet already
                                    // stored in the output.
                                    _Tween = (ushort)(((!isXaxis_Button ? lastPacketXaxis.Frame : lastPacketYaxis.Frame) + res.Tween) - frame);
                                    ushort newRes_Tween = (ushort)(res.Tween - _Tween);
                                    // Fraction of the ramp already run, used to split the value
                                    // range at this frame.
                                    double crr = (double)newRes_Tween / res.Tween;
                                    byte tmp1 = 0, tmp2;

                                    if (res.StartValue > res.EndValue)
                                    {
                                        tmp1 = (byte)(res.StartValue - res.EndValue);
                                        // With start 200, end 100 and fraction 0.3, the new start
                                        // is 200 - 30 = 170; the old packet then ends at 171.
                                        _StartValue = (byte)(res.StartValue - (byte)(tmp1 * crr));
                                        tmp2 = (byte)(_StartValue + 1);
                                    }
                                    else
                                    {
                                        // Rising ramps mirror the falling case: the new start
                                        // moves up by the elapsed share, and the old packet now
                                        // ends one value below it.
                                        tmp1 = (byte)(res.EndValue - res.StartValue);
                                        _StartValue = (byte)(res.StartValue + (byte)(tmp1 * crr));
                                        tmp2 = (byte)(_StartValue - 1);
                                    }
                                    _EndValue = res.EndValue;
                                    res.Tween = newRes_Tween;
                                    res.EndValue = tmp2;
                                }
                                else
                                {
                                    // The other axis was last switched off, so the filler only
                                    // holds the rest position 0x7F.
                                    _Tween = 0;
                                    _StartValue = 0x7F; _EndValue = 0xFF;
                                }

                                defaultType = PacketTypes.AnalogOutputValue;
                            }
                            else
                            {
                                if (otherAxisPacket.PacketType != PacketTypes.AnalogDACOff)
                                {
                                    // A held, non-ramping value is copied unchanged into the
                                    // filler.
                                    _Tween = res.Tween;
                                    _StartValue = res.StartValue;
                                    _EndValue = res.EndValue;
                                }
                                else
                                {
                                    _Tween = 0;
                                    _StartValue = 0x7F; _EndValue = 0xFF;
                                }

                                defaultType = PacketTypes.AnalogOutputValue;
                            }
                            currentTempPacket = new Packet();
                            currentTempPacket.Frame = frame;
                            currentTempPacket.PacketType = defaultType;
                            byte b = 0x00;
                            if (isXaxis_Button)
                            {
                                b = packet.Resource.ResourceID == (byte)Buttons.LeftStickXaxis ? (byte)Buttons.LeftStickYaxis : (byte)Buttons.RightStickYaxis;
                            }
                            else
                            {
                                b = packet.Resource.ResourceID == (byte)Buttons.LeftStickYaxis ? (byte)Buttons.LeftStickXaxis : (byte)Buttons.RightStickXaxis;
                            }

                            currentTempPacket.Resource = new JoystickResource { ResourceID = b, Tween = _Tween, StartValue = _StartValue, EndValue = _EndValue };
                        }
                    }

                    // The filler becomes the opposite axis's latest packet and the real packet its
                    // own axis's. Both are then added, with the real packet first in the frame.
                    if (currentTempPacket != null)
                    {
                        if (isXaxis_Button)
                            lastPacketYaxis = currentTempPacket;
                        else
                            lastPacketXaxis = currentTempPacket;
                    }
                    // copy packet
                    if (isXaxis_Button)
                        lastPacketXaxis = packet;
                    else
                        lastPacketYaxis = packet;

                    AddPacket(ref normSortedList, packet, frame);
                    if (fillOtherAxis)
                        AddPacket(ref normSortedList, currentTempPacket, frame);
                    // Cleared so that a filler from this packet is never reused for the next one.
                    currentTempPacket = null;
                }
            }

            //edit the final frame so that both axes end in the off state
            int lastFrame = Convert.ToUInt16(normSortedList.GetKey(normSortedList.Count - 1));
            int indexOflastFrame = normSortedList.IndexOfKey(lastFrame);
            List<Packet> Packets = (List<Packet>)normSortedList.GetByIndex(indexOflastFrame);
            // Only a final frame with exactly two packets is adjusted; one holding one packet or
            // more than two is left as is.
            if (Packets.Count == 2)
            {
                //both axes still active: switch them off at the end of the macro
                if (Packets[0].PacketType != PacketTypes.AnalogDACOff && Packets[1].PacketType != PacketTypes.AnalogDACOff)
                {
                    // The offs go at the frame given by generalMacrosLength and reuse the resource
                    // IDs of the final frame's two packets. If that frame equals the last key,
                    // they join its list after the value packets.
                    int tmpFrame = generalMacrosLength;

                    lastFrame = Convert.ToUInt16(normSortedList.GetKey(normSortedList.Count - 1));
                    indexOflastFrame = normSortedList.IndexOfKey(lastFrame);
                    Packets = (List<Packet>)normSortedList.GetByIndex(indexOflastFrame);

                    Packet packet = new Packet();
                    packet.PacketType = PacketTypes.AnalogDACOff;
                    packet.Resource = new JoystickResource { ResourceID = ((JoystickResource)Packets[0].Resource).ResourceID };
                    AddPacket(ref normSortedList, packet, tmpFrame);

                    packet = new Packet();
                    packet.PacketType = PacketTypes.AnalogDACOff;
                    packet.Resource = new JoystickResource { ResourceID = ((JoystickResource)Packets[1].Resource).ResourceID };
                    AddPacket(ref normSortedList, packet, tmpFrame);
                }
                else
                {
                    // With one axis already off, the other axis's packet in the final frame is
                    // turned into an off in place. It keeps its resource ID, and its tween and
                    // values are dropped.
                    if (Packets[0].PacketType == PacketTypes.AnalogDACOff && Packets[1].PacketType != PacketTypes.AnalogDACOff)
                    {
                        Packets[1].PacketType = PacketTypes.AnalogDACOff;
                        Packets[1].Resource = new JoystickResource { ResourceID = ((JoystickResource)Packets[1].Resource).ResourceID };
                    }
                    else if (Packets[0].PacketType != PacketTypes.AnalogDACOff && Packets[1].PacketType == PacketTypes.AnalogDACOff)
                    {
                        Packets[0].PacketType = PacketTypes.AnalogDACOff;
                        Packets[0].Resource = new JoystickResource { ResourceID = ((JoystickResource)Packets[0].Resource).ResourceID };
                    }
                }
            }
            return normSortedList;
        }
    }
}
