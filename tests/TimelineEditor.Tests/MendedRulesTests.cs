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
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.LEDOutputValue, new LEDResource { ResourceID = (byte)Buttons.LED1 }), 0);
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.LEDOutputOff, new LEDResource { ResourceID = (byte)Buttons.LED1 }), 5);
            VKMHelper.AddPacket(ref frames, VKMFileTests.NewPacket(PacketTypes.DigitalValueOn, new DigitalResource { ResourceID = (byte)Buttons.ButtonB }), 5);

            Assert.Equal(0, VKMHelper.ValidateVKMBody(VKMFileTests.Body(frames)));
            Assert.Equal(new[] { "0 LEDOutputValue 28 0 0 0", "5 LEDOutputOff 28 0 0 0", "5 DigitalValueOn 7", "5 FrameMarker 255" },
                         VKMFileTests.Describe(VKMHelper.CurrentFrames));
        }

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
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }
    }
}
