/*
 * Registers the Cldm wire-rope provider with dependency injection. AddCldmHardware scans the
 * public concrete classes of the assembly that holds ThisAssembly. It adds the hardware service
 * under IHardwareService and every other scanned class under each interface it implements, all as
 * scoped. It then adds the internal binder factory and the AutoMapper configuration by hand. Last,
 * it adds a named HttpClient whose retry policy wraps every call PullSubscriberService makes.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Polly;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Mime;
using System.Reflection;
using VelraTro.AutoMapper;
using VelraTro.Model;
using VelraTro.Security;
using VelraTro.Security.Hardware.Cldm;
using VelraTro.Security.Hardware.Cldm.Abstractions;
using VelraTro.Security.ModelBinding;

namespace Microsoft.Extensions.DependencyInjection
{
    /// <summary>
    /// Registered as the AutoMapperConfiguration singleton; its Configure adds no mappings.
    /// </summary>
    internal class AutoMapperConfigure : AutoMapperConfiguration
    {
        public override void Configure()
        {
        }
    }

    /// <summary>
    /// 提供所有服务集合的扩展方法
    /// </summary>
    public static class ServiceCollectionExtensions
    {
        private static Assembly _thisAssembly;

        /// <summary>
        /// Resolved lazily and kept in a static field; the empty ThisAssembly marker class pins it
        /// to this assembly.
        /// </summary>
        private static Assembly ThisAssembly
        {
            get
            {
                if (null == _thisAssembly)
                {
                    _thisAssembly = typeof(ThisAssembly).Assembly;
                }
                return _thisAssembly;
            }
        }

        private static IEnumerable<Type> ThisTypes()
        {
            // ExportedTypes yields only public types, so internal classes such as
            // ModelBinderFactory and AutoMapperConfigure never appear here and are registered by
            // hand below.
            return ThisAssembly.ExportedTypes.Where(t => t.IsClass && !t.IsAbstract && t.Implemented<IDependency>());
        }

        private static readonly Type HardwareServiceType = typeof(IHardwareService);

        private static readonly HttpStatusCode[] httpStatusCodesWorthRetrying =
        {
            HttpStatusCode.NotFound,
            HttpStatusCode.RequestTimeout,                 // 408
            HttpStatusCode.InternalServerError,            // 500
            HttpStatusCode.BadGateway,                     // 502
            HttpStatusCode.ServiceUnavailable,             // 503
            HttpStatusCode.GatewayTimeout                  // 504
        };

        /// <summary>
        /// Registers the Cldm provider: its hardware service, its bus subscribers, its binder
        /// factory and the "Cldm" HttpClient that retries the listed statuses and network failures.
        /// </summary>
        public static IServiceCollection AddCldmHardware(this IServiceCollection services)
        {
            foreach (var type in ThisTypes())
            {
                if (HardwareServiceType.IsAssignableFrom(type))
                {
                    services.AddScoped(HardwareServiceType, type);
                    // The continue keeps a hardware service from also being registered under its
                    // other interfaces.
                    continue;
                }
                foreach (var serviceType in type.GetInterfaces())
                {
                    services.AddScoped(serviceType, type);
                }
            }

            services.AddScoped<VelraTro.Security.Hardware.Cldm.Abstractions.IModelBinderFactory, VelraTro.Security.Hardware.Cldm.ModelBinderFactory>();
            services.AddSingleton<AutoMapperConfiguration, AutoMapperConfigure>();
            // The client is named by ProviderName, the same name PullSubscriberService asks for. A
            // failed call is retried three more times after waits of 100, 200 and 300 ms, so at
            // most four attempts are made.
            services.AddHttpClient(PullSubscriberService.ProviderName)
                .AddPolicyHandler(Policy<HttpResponseMessage>
                    .HandleResult(r => httpStatusCodesWorthRetrying.Contains(r.StatusCode))
                    .Or<HttpRequestException>()
                    .WaitAndRetryAsync(3, attempt => TimeSpan.FromMilliseconds(100 * attempt)));
            return services;
        }
    }
}
