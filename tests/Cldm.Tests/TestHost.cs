/*
 * Builds the containers the tests run in, following the example host but with a recording writer
 * in place of the console one. It also finds the plug-in's wire-rope service by device type and
 * producer code. RecordingHandle keeps every item in arrival order and answers with Result, so
 * tests can inspect writes or make them fail.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using VelraTro.CAP;
using VelraTro.Security;
using VelraTro.Security.Model;

namespace Cldm.Tests
{
    /// <summary>
    /// The host's writer as the tests see it: it keeps each item and answers Result.
    /// </summary>
    internal class RecordingHandle : IWireRopeHandle
    {
        public List<WireRopeItem> Items { get; } = new List<WireRopeItem>();

        public bool Result { get; set; } = true;

        public IHardwareService DownstreamService { get; set; }

        public Task<bool> WriteAsync(WireRopeItem item)
        {
            Items.Add(item);
            return Task.FromResult(Result);
        }
    }

    /// <summary>
    /// Does the host's part: logging, the stand-ins and the plug-in's own registration.
    /// </summary>
    internal static class TestHost
    {
        public static ServiceProvider Build(RecordingHandle handle, Action<IServiceCollection> configure = null)
        {
            var services = new ServiceCollection()
                .AddLogging()
                .AddMemoryCache()
                .AddSingleton<ICache, InMemoryCache>()
                .AddSingleton<ICapPublisher, InProcessCapPublisher>()
                .AddSingleton<IWireRopeHandle>(handle)
                .AddCldmHardware();
            // configure runs after the plug-in's own registrations, so a test can add to or
            // override them, as the HTTP client test does.
            configure?.Invoke(services);
            return services.BuildServiceProvider();
        }

        public static WireRopeServiceBase WireRopeService(this IServiceProvider provider)
        {
            // This is null when no registered hardware service matches; the cast leaves it null.
            return (WireRopeServiceBase)provider.GetHardwareService(new DeviceModel
            {
                DeviceType = DeviceType.WireRopeMonitor,
                ProducerCode = "Cldm"
            });
        }
    }
}
