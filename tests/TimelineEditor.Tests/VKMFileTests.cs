/*
 * Shared helpers and file-level tests for VKM macros. Body writes sorted frames as raw body bytes.
 * NewPacket and the Describe overloads turn packets into flat strings that can be compared. The
 * tests save and reload a whole file, read missing and locked files, round-trip a header, and map
 * bad headers and bodies to numeric validation codes. Several tests expect ValidateVKMBody to
 * refill VKMHelper.CurrentFrames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TimelineEditor;
using Xunit;

namespace TimelineEditor.Tests
{
    public class VKMFileTests
    {
        /// <summary>
        /// Lays frames out as TimelineEditorControl.GetVKM does: per frame 0x00, the frame number,
        /// its packets; then the 0xFF end marker.
        /// </summary>
        internal static byte[] Body(SortedList frames)
        {
            List<byte> body = new List<byte>();
            foreach (DictionaryEntry frame in frames)
            {
                body.Add(0x00);
                // Two bytes per frame number, in BitConverter byte order, so frame 1 becomes 0x01
                // 0x00 on a little-endian machine, as in the body theory data. Keys above 65535
                // wrap.
                body.AddRange(BitConverter.GetBytes((ushort)(int)frame.Key));
                foreach (Packet packet in (List<Packet>)frame.Value)
                    body.AddRange(packet.Serialize());
            }
            // An empty SortedList yields just { 0xFF }, which the body theory expects to fail with
            // code 6.
            body.Add(0xFF);
            return body.ToArray();
        }

        /// <summary>
        /// The packet's frame is left unset here; it is given as the third argument to AddPacket.
        /// </summary>
        internal static Packet NewPacket(PacketTypes type, Resource resource)
        {
            return new Packet { PacketType = type, Resource = resource };
        }

        /// <summary>
        /// A digital packet gives three fields, such as "5 DigitalValueOn 7". A stick packet adds
        /// tween, start and end, and an LED packet adds R, G and B.
        /// </summary>
        private static string Describe(Packet p)
        {
            string text = p.Frame + " " + p.PacketType + " " + p.Resource.ResourceID;
            JoystickResource stick = p.Resource as JoystickResource;
            if (stick != null)
                text += " " + stick.Tween + " " + stick.StartValue + " " + stick.EndValue;
            LEDResource led = p.Resource as LEDResource;
            if (led != null)
                text += " " + led.R + " " + led.G + " " + led.B;
            return text;
        }

        internal static List<string> Describe(SortedList frames)
        {
            // SortedList enumerates by ascending frame key, and packets within a frame keep their
            // list order.
            return frames.Values.Cast<List<Packet>>().SelectMany(l => l).Select(Describe).ToList();
        }

        [Fact]
        public void SavedMacroReadsBackAsTheFramesItWasBuiltFrom()
        {
            SortedList frames = new SortedList();
            VKMHelper.AddPacket(ref frames, NewPacket(PacketTypes.DigitalValueOn, new DigitalResource { ResourceID = (byte)Buttons.ButtonA }), 0);
            // The trigger ramp lasts 300 frames, so its DACOff is placed at frame 300.
            VKMHelper.AddPacket(ref frames, NewPacket(PacketTypes.AnalogOutputValue, new JoystickResource { ResourceID = (byte)Buttons.LeftTrigger, Tween = 300, StartValue = 40, EndValue = 200 }), 0);
            VKMHelper.AddPacket(ref frames, NewPacket(PacketTypes.LEDOutputValue, new LEDResource { ResourceID = (byte)Buttons.LED2, R = 10, G = 20, B = 30 }), 3);
            VKMHelper.AddPacket(ref frames, NewPacket(PacketTypes.DigitalValueOff, new DigitalResource { ResourceID = (byte)Buttons.ButtonA }), 300);
            VKMHelper.AddPacket(ref frames, NewPacket(PacketTypes.AnalogDACOff, new JoystickResource { ResourceID = (byte)Buttons.LeftTrigger }), 300);
            VKMHelper.AddPacket(ref frames, NewPacket(PacketTypes.LEDOutputOff, new LEDResource { ResourceID = (byte)Buttons.LED2 }), 301);
            byte[] body = Body(frames);
            // MacroDataSize must equal the bytes after the header, or ValidateVKMHeader returns 3.
            VKMHeader header = new VKMHeader { MacroDataSize = (uint)body.Length };
            string path = Path.GetTempFileName();
            try
            {
                VKMHelper.SaveVKM(path, header.Serialize().Concat(body).ToArray());
                byte[] file = VKMHelper.ReadVKM(path);

                VKMHeader read = new VKMHeader();
                read.DeSerialize(file);
                Assert.Equal(0, VKMHelper.ValidateVKMHeader(read, file.Length - VKMHeader.HeaderSize));
                long position = 0;
                // The ref overload reports how far parsing got. Equality with body.Length shows
                // the parser stopped exactly after the 0xFF marker.
                Assert.Equal(0, VKMHelper.ValidateVKMBody(file.Skip(VKMHeader.HeaderSize).ToArray(), ref position));
                Assert.Equal(body.Length, position);
            }
            finally
            {
                File.Delete(path);
            }
            List<string> expected = Describe(frames);
            // Reading adds a FrameMarker packet at the last frame, 301, which the built frames do
            // not contain.
            expected.Add("301 FrameMarker 255");
            Assert.Equal(expected, Describe(VKMHelper.CurrentFrames));
        }

        [Fact]
        public void ReadVKMOfAMissingFileIsNull()
        {
            // A fresh GUID name makes sure the file is absent. The test expects null rather than
            // an exception.
            Assert.Null(VKMHelper.ReadVKM(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".vkm")));
        }

        [Fact]
        public void ReadVKMReadsAFileThatAnotherProgramHoldsOpen()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
                // This stream holds the file open for writing and shares only reading, so ReadVKM
                // has to open it with a sharing mode that allows another writer.
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
                    Assert.Equal(new byte[] { 1, 2, 3 }, VKMHelper.ReadVKM(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void HeaderRoundTripKeepsEveryField()
        {
            // Every field gets a non-default value. MacroDataSize exceeds 16 bits and Comments
            // holds a CRLF, so truncation or newline handling would show up.
            VKMHeader header = new VKMHeader
            {
                Date = "12/14/2026", DeviceCaptureID = "capture", SpeedMultiplier = 2.5f, MacroDataSize = 70000,
                FileName = "jump.vkm", Author = "me", Comments = "two lines\r\nof text", JoystickAxisModes = 0x15, LoopSettings = 3
            };
            byte[] bytes = header.Serialize();
            // The serialized header always has the fixed length HeaderSize, whatever the string
            // lengths.
            Assert.Equal(VKMHeader.HeaderSize, bytes.Length);

            VKMHeader read = new VKMHeader();
            read.DeSerialize(bytes);
            // Boxing the fields into arrays checks them all in one assertion, and the float is
            // compared exactly.
            Assert.Equal(new object[] { header.Version, header.Date, header.DeviceCaptureID, header.SpeedMultiplier, header.MacroDataSize,
                                        header.FileName, header.Author, header.Comments, header.JoystickAxisModes, header.LoopSettings },
                         new object[] { read.Version, read.Date, read.DeviceCaptureID, read.SpeedMultiplier, read.MacroDataSize,
                                        read.FileName, read.Author, read.Comments, read.JoystickAxisModes, read.LoopSettings });
        }

        /// <summary>
        /// The cases show that speed bounds 0.1 and 10.0 are accepted: the 0.1 row fails only on
        /// size, with code 3, and the 10.0 row returns 0.
        /// </summary>
        [Theory]
        [InlineData(2, 1.0f, 10, 10, 1)]     // version
        [InlineData(1, 0.05f, 10, 10, 2)]    // speed under 0.1
        [InlineData(1, 10.5f, 10, 10, 2)]    // speed over 10
        [InlineData(1, 0.1f, 10, 11, 3)]     // data size
        [InlineData(1, 10.0f, 10, 10, 0)]
        public void HeaderValidationCodes(byte version, float speed, uint declaredSize, int actualSize, int code)
        {
            VKMHeader header = new VKMHeader { Version = version, SpeedMultiplier = speed, MacroDataSize = declaredSize };
            Assert.Equal(code, VKMHelper.ValidateVKMHeader(header, actualSize));
        }

        /// <summary>
        /// Each body starts with 0x00 and frame 1 as 0x01 0x00, the same layout Body writes.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0x00, 0x01, 0x00, 0x07, 0x01, 0xFF }, 4)]   // unknown packet type
        [InlineData(new byte[] { 0x00, 0x01, 0x00, 0x01, 0x08 }, 5)]         // no end marker
        [InlineData(new byte[] { 0x00, 0x01, 0x00, 0x03, 0x16, 0x10 }, 5)]   // packet cut short
        [InlineData(new byte[] { 0xFF }, 6)]                                  // empty body
        public void BodyValidationCodes(byte[] body, int code)
        {
            Assert.Equal(code, VKMHelper.ValidateVKMBody(body));
        }
    }
}
