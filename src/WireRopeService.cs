/*
 * Cldm wire-rope hardware service, marked with producer "Cldm" and version 1.0.0. The constructor
 * makes itself the handle's downstream service, and realtime items go straight to the handle's
 * WriteAsync. Pulling is not done inline: PullDataAsync publishes the request as
 * "PullWireRopeRealtimeByCldm" for PullSubscriberService and returns true once it is published,
 * whatever the pull later yields. Binder factories come from the container, where AddCldmHardware
 * registers the Cldm one.
 */
using System;
using System.Threading.Tasks;
using DotNetCore.CAP;
using VelraTro.CAP;
using VelraTro.Security.Hardware.Cldm.Abstractions;
using VelraTro.Security.Model;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace VelraTro.Security.Hardware.Cldm
{
    [HardwareProducer("Cldm")]
    [HardwareVersion("1.0.0")]
    public class WireRopeService : WireRopeServiceBase
    {
        private readonly IWireRopeHandle _handle;
        private readonly IServiceProvider _provider;

        public WireRopeService(IWireRopeHandle handle, ILoggerFactory loggerFactory, IServiceProvider provider) : base(loggerFactory)
        {
            _provider = provider;
            _handle = handle;
            _handle.DownstreamService = this;
        }

        public override Task<bool> RealtimeAsync(WireRopeItem item)
        {
            return _handle.WriteAsync(item);
        }

        public override async Task<bool> PullDataAsync(PullDataRequest request)
        {
            var capPublisher = _provider.GetService<VelraTro.CAP.ICapPublisher>();
            await capPublisher.PublishAsync("PullWireRopeRealtimeByCldm", request);
            return true;
        }

        protected override IModelBinderFactory GetModelBinderFactory()
        {
            return _provider.GetService<Abstractions.IModelBinderFactory>();
        }
    }
}
