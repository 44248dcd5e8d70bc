/*
 * Tests three behaviours of the VKM code, building frames with VKMHelper.AddPacket and the helpers
 * in VKMFileTests. The first checks that validating a body refills VKMHelper.CurrentFrames as the
 * frames read back. The second checks how NormalizeJoystickPackets splits a stick ramp. The third
 * checks the default VKMHeader date under a non-English culture.
 */
using System.Collections;
using System.Globalization;
using System.Threading;
using TimelineEditor;
using Xunit;

// VKMHelper.CurrentFrames is static and the tests of both classes read it: they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TimelineEditor.Tests
{
    public class MendedRulesTests
    {
        [Fact]
        public void BlackLEDPacketReadsBackWithTheFrameThatFollowsIt()
        {
            SortedList frames = new SortedList();
            // The LED is switched on at frame 0 and off at frame 5, where a button press shares
            // the frame.
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.LEDOutputValue, new LEDResource { ResourceID = (byte)Buttons.LED1 }), 0);
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.LEDOutputOff, new LEDResource { ResourceID = (byte)Buttons.LED1 }), 5);
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.DigitalValueOn, new DigitalResource { ResourceID = (byte)Buttons.ButtonB }), 5);

            // A result of 0 means the body passed validation, the same success code the header
            // checks use.
            Assert.Equal(0, VKMHelper.ValidateVKMBody(VKMFileTests.Body(frames)));
            // The numeric column is the byte ResourceID and the trailing zeros are the LED's unset
            // R, G and B. The read-back appends a FrameMarker packet to the last frame, frame 5.
            Assert.Equal(new[] { "0 LEDOutputValue 28 0 0 0", "5 LEDOutputOff 28 0 0 0", "5 DigitalValueOn 7", "5 FrameMarker 255" },
                         VKMFileTests.Describe(VKMHelper.CurrentFrames));
        }

        [Fact]
        public void StickRampIsSplitWhereItStandsWhenTheOtherAxisMoves()
        {
            SortedList frames = new SortedList();
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.AnalogOutputValue, new JoystickResource { ResourceID = (byte)Buttons.LeftStickXaxis, Tween = 20, StartValue = 200, EndValue = 100 }), 0);
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.AnalogOutputValue, new JoystickResource { ResourceID = (byte)Buttons.LeftStickYaxis, StartValue = 127, EndValue = 255 }), 0);
            // The second Y packet at frame 6 lands inside the X ramp, which runs frames 0 to 20 at
            // −5 per frame.
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.AnalogOutputValue, new JoystickResource { ResourceID = (byte)Buttons.LeftStickYaxis, StartValue = 50, EndValue = 255 }), 6);

            // Six of the twenty frames have run: the X ramp stands at 170 and goes on from there.
            Assert.Equal(new[] { "0 AnalogOutputValue 24 6 200 171", "0 AnalogOutputValue 25 0 127 255",
                                 "6 AnalogOutputValue 25 0 50 255", "6 AnalogOutputValue 24 14 170 100",
                                 "30 AnalogDACOff 25 0 0 0", "30 AnalogDACOff 24 0 0 0" },
                         VKMFileTests.Describe(VKMHelper.NormalizeJoystickPackets(frames, 30)));
        }

        /// <summary>
        /// Under de-DE a culture-formatted date would use dots, so the slash pattern shows the
        /// header date keeps one fixed layout.
        /// </summary>
        [Fact]
        public void NewMacroDateIsWrittenInTheFileFormatWhateverTheCulture()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
                Assert.Matches(@"^\d\d/\d\d/\d{4}$", new VKMHeader().Date);
            }
            finally
            {
                // Restored so that later tests, run one at a time on this thread, do not inherit
                // the German culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
