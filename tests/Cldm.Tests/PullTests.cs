using System;
using System.Threading.Tasks;
using CldmServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using VelraTro;
using VelraTro.Security.Hardware.Cldm;
using VelraTro.Security.Model;
using VelraTro.Services;
using Xunit;

namespace Cldm.Tests
{
    /// <summary>
    /// Starts the vendor stand-in on loopback and points the plug-in at it.
    /// </summary>
    public class VendorServerFixture : IAsyncLifetime
    {
        private const string Url = "http://127.0.0.1:19010";

        private WebApplication _app;

        public async Task InitializeAsync()
        {
            Environment.SetEnvironmentVariable("CLDM_ENDPOINT", Url);
            _app = VendorApi.Build(Url);
            await _app.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await _app.DisposeAsync();
        }
    }

    public class PullTests : IClassFixture<VendorServerFixture>
    {
        private static Task PullAsync(IServiceProvider provider, string channel, string appSecret = "demo-secret")
        {
            return provider.WireRopeService().PullDataAsync(new PullDataRequest
            {
                AppKey = "demo-key",
                AppSecret = appSecret,
                Channel = channel
            });
        }

        [Fact]
        public async Task PulledChannelReachesTheHandle()
        {
            var handle = new RecordingHandle();
            using (var provider = TestHost.Build(handle))
            {
                await PullAsync(provider, "S1");
            }
            var item = Assert.Single(handle.Items);
            Assert.Equal("S1", item.Channel);
            Assert.Equal(3.25m, item.DamageValue);
            Assert.Equal(120.5m, item.Position);
            Assert.Equal(LevelOfRisk.Level2, item.LevelOfRisk);
            Assert.Equal(5230.75m, item.RunningDistance);
            Assert.Equal(1, item.Status);
        }

        [Theory]
        [InlineData("S9", "demo-secret")]
        [InlineData("S1", "wrong-secret")]
        public async Task UnknownChannelOrWrongSecretWritesNothing(string channel, string appSecret)
        {
            var handle = new RecordingHandle();
            using (var provider = TestHost.Build(handle))
            {
                await PullAsync(provider, channel, appSecret);
            }
            Assert.Empty(handle.Items);
        }

        [Fact]
        public async Task HandleThatRefusesMakesTheWriteFail()
        {
            var handle = new RecordingHandle { Result = false };
            using (var provider = TestHost.Build(handle))
            {
                var subscriber = (PullSubscriberService)provider.GetRequiredService<IPullSubscriberServicee>();
                await Assert.ThrowsAsync<FailException>(() => subscriber.WriteeWireRopeRealtimeAsync(new WireRopeItem { Channel = "S1" }));
            }
        }

        [Fact]
        public async Task CacheKeepsTheTokenAndTheAlertCursor()
        {
            var handle = new RecordingHandle();
            using (var provider = TestHost.Build(handle))
            {
                await PullAsync(provider, "S1");
                var cursor = await provider.GetRequiredService<ICache>()
                    .RetrieveAsync<DateTime>("VelraTro.Security.Hardware.Cldm.LastQueryPositionTime:S1");
                Assert.Equal(new DateTime(2026, 12, 5, 14, 0, 0), cursor);

                // A day-long token is cached, so a wrong secret asks for no new one; S2 is offline.
                await PullAsync(provider, "S2", "wrong-secret");
            }
            Assert.Equal(2, handle.Items.Count);
            Assert.Equal(0, handle.Items[1].Status);
        }
    }
}
