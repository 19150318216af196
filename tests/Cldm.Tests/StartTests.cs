/*
 * Checks the plug-in's registration. The service found for Cldm wire-rope monitors must be its
 * WireRopeService. The named Cldm HTTP client must retry a 503 but hand a 400 straight back. For
 * the retry test, a primary handler answers the chosen status once and 200 after, and counts
 * calls.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.Security.Hardware.Cldm;
using Xunit;

namespace Cldm.Tests
{
    public class StartTests
    {
        [Fact]
        public void AddCldmHardwareServesTheWireRopeService()
        {
            using (var provider = TestHost.Build(new RecordingHandle()))
            {
                Assert.IsType<WireRopeService>(provider.WireRopeService());
            }
        }

        /// <summary>
        /// For 503 the retry gets 200, giving two calls and OK. For 400 there is no retry, giving
        /// one call, and the 400 is returned.
        /// </summary>
        [Theory]
        [InlineData(HttpStatusCode.ServiceUnavailable, 2, HttpStatusCode.OK)]
        [InlineData(HttpStatusCode.BadRequest, 1, HttpStatusCode.BadRequest)]
        public async Task CldmClientRetriesOnlyListedStatuses(HttpStatusCode first, int calls, HttpStatusCode last)
        {
            var primary = new StatusHandler(first);
            // This runs after AddCldmHardware, so the counting handler replaces the network
            // handler. Any handlers the plug-in put on the Cldm client stay in front of it.
            using (var provider = TestHost.Build(new RecordingHandle(), services => services
                .AddHttpClient("Cldm").ConfigurePrimaryHttpMessageHandler(() => primary)))
            {
                var client = provider.GetRequiredService<IHttpClientFactory>().CreateClient("Cldm");
                var response = await client.GetAsync("http://127.0.0.1/");
                Assert.Equal(last, response.StatusCode);
                Assert.Equal(calls, primary.Calls);
            }
        }

        /// <summary>
        /// Answers the given status once, then 200.
        /// </summary>
        private class StatusHandler : HttpMessageHandler
        {
            private readonly Queue<HttpStatusCode> _statuses;

            public StatusHandler(HttpStatusCode first)
            {
                _statuses = new Queue<HttpStatusCode>(new[] { first });
            }

            public int Calls { get; private set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                Calls++;
                // Once the single queued status is used, every later call answers 200.
                var status = _statuses.Count > 0 ? _statuses.Dequeue() : HttpStatusCode.OK;
                return Task.FromResult(new HttpResponseMessage(status));
            }
        }
    }
}
