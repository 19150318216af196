/*
 * Tests the push path through ExecuteAsync. A realtime reading passed as an XML string is bound to
 * a WireRopeItem and handed to the writer. A truncated document gives false and nothing is
 * written.
 */
using System.Threading.Tasks;
using VelraTro.Security.Model;
using Xunit;

namespace Cldm.Tests
{
    public class PushTests
    {
        [Fact]
        public async Task XmlReadingReachesTheHandle()
        {
            var handle = new RecordingHandle();
            object result;
            using (var provider = TestHost.Build(handle))
            {
                // A string model makes the base find RealtimeAsync and bind the text to its
                // parameter before calling it; the true checked below is what that call returned.
                result = await provider.WireRopeService().ExecuteAsync("Realtime",
                    "<WireRopeItem><Channel>S2</Channel><LevelOfRisk>Level3</LevelOfRisk><DamageValue>1.5</DamageValue>"
                    + "<Position>7.25</Position><Time>2026-12-01T10:30:00</Time><RunningDistance>99</RunningDistance><Status>1</Status></WireRopeItem>");
            }
            Assert.Equal(true, result);
            var item = Assert.Single(handle.Items);
            Assert.Equal("S2", item.Channel);
            Assert.Equal(LevelOfRisk.Level3, item.LevelOfRisk);
            Assert.Equal(1.5m, item.DamageValue);
            Assert.Equal(7.25m, item.Position);
            Assert.Equal(99m, item.RunningDistance);
            Assert.Equal(1, item.Status);
        }

        [Fact]
        public async Task MalformedXmlGivesFalseAndWritesNothing()
        {
            var handle = new RecordingHandle();
            using (var provider = TestHost.Build(handle))
            {
                // The text ends inside Channel, and the test expects binding to fail there, so the
                // base returns false before RealtimeAsync runs.
                Assert.Equal(false, await provider.WireRopeService().ExecuteAsync("Realtime", "<WireRopeItem><Channel>S2"));
            }
            Assert.Empty(handle.Items);
        }
    }
}
