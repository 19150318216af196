using System;
using System.Linq;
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
        /// <summary>
        /// The defaults are the credentials the passing tests use; other tests override the secret
        /// or the key.
        /// </summary>
        private static Task PullAsync(IServiceProvider provider, string channel, string appSecret = "demo-secret", string appKey = "demo-key")
        {
            return provider.WireRopeService().PullDataAsync(new PullDataRequest
            {
                AppKey = appKey,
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
            // The first poll reads no alert from before it: S1's alerts are older.
            Assert.Equal(LevelOfRisk.Level0, item.LevelOfRisk);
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
                // The cast gives access to WriteWireRopeRealtimeAsync on the concrete type. A
                // writer that answers false must surface as FailException rather than as a quiet
                // false.
                await Assert.ThrowsAsync<FailException>(() => subscriber.WriteWireRopeRealtimeAsync(new WireRopeItem { Channel = "S1" }));
            }
        }

        [Fact]
        public async Task CacheKeepsEachAccountsTokenAndTheAlertCursor()
        {
            var handle = new RecordingHandle();
            using (var provider = TestHost.Build(handle))
            {
                // An earlier poll ended its window on 1 December, before S1's alert of 5 December.
                await provider.GetRequiredService<ICache>()
                    .StoreAsync("VelraTro.Security.Hardware.Cldm.LastQueryPositionTime:S1", new DateTime(2026, 12, 1));
                // This pull's window starts at the stored 1 December cursor and takes in S1's 5
                // December alert, so the test expects Level2. The second pull starts where this
                // one ended, after that alert, so it expects Level0.
                await PullAsync(provider, "S1");
                await PullAsync(provider, "S1");

                // A day-long token is cached per AppKey, so a wrong secret asks for no new one and
                // another account must get its own; S2 is offline.
                await PullAsync(provider, "S2", "wrong-secret");
                await PullAsync(provider, "S1", "other-secret", "other-key");
            }
            Assert.Equal(new[] { LevelOfRisk.Level2, LevelOfRisk.Level0, LevelOfRisk.Level0 }, handle.Items.Select(i => i.LevelOfRisk));
            Assert.Equal(0, handle.Items[2].Status);
        }
    }
}
