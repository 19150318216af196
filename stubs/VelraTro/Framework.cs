// Stand-in for the host platform's framework (exceptions, dependency marker, mapping, bus and
// subscriber base), which can't be had here.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using DotNetCore.CAP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelraTro.Model;

namespace VelraTro
{
    public class FailException : Exception
    {
        public FailException(string message) : base(message)
        {
        }
    }
}

namespace VelraTro.Model
{
    /// <summary>
    /// Marks a type that a plug-in's scan registers.
    /// </summary>
    public interface IDependency
    {
    }
}

namespace VelraTro.AutoMapper
{
    public abstract class AutoMapperConfiguration
    {
        public abstract void Configure();
    }
}

namespace VelraTro.Services
{
    public abstract class BaseSubscriberService : ICapSubscribe, IDependency
    {
        protected BaseSubscriberService(IServiceProvider provider)
        {
        }
    }

    public interface IPullSubscriberServicee
    {
    }
}

namespace VelraTro.CAP
{
    public interface ICapPublisher
    {
        Task PublishAsync<T>(string name, T content);
    }

    /// <summary>
    /// The broker can't be had: an in-process bus that calls, in a new scope, each method marked
    /// [CapSubscribe(name)] on the registered ICapSubscribe services. A subscriber's exception is
    /// logged, never thrown back to the publisher.
    /// </summary>
    public class InProcessCapPublisher : ICapPublisher
    {
        private readonly IServiceProvider _provider;
        private readonly ILogger _logger;

        public InProcessCapPublisher(IServiceProvider provider, ILogger<InProcessCapPublisher> logger)
        {
            _provider = provider;
            _logger = logger;
        }

        public async Task PublishAsync<T>(string name, T content)
        {
            using (var scope = _provider.CreateScope())
            {
                foreach (var subscriber in scope.ServiceProvider.GetServices<ICapSubscribe>())
                {
                    var methods = subscriber.GetType().GetMethods()
                        .Where(m => m.GetCustomAttribute<CapSubscribeAttribute>()?.Name == name);
                    foreach (var method in methods)
                    {
                        try
                        {
                            await (Task)method.Invoke(subscriber, new object[] { content });
                        }
                        catch (Exception e)
                        {
                            _logger.LogError(e, "{Name} failed", name);
                        }
                    }
                }
            }
        }
    }
}
