// Stand-in for the host platform's security framework (hardware services, requests, model
// binding and the downstream wire-rope writer), which can't be had here.
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using VelraTro.Model;
using VelraTro.Security.Model;
using VelraTro.Security.ModelBinding;

namespace VelraTro.Security
{
    public interface IHardwareService : IDependency
    {
        DeviceType DeviceType { get; }

        Task<object> ExecuteAsync(string dataType, object model);
    }

    public interface IModelBinderFactory
    {
        ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo);
    }

    public abstract class ModelBinderFactory : IModelBinderFactory
    {
        public abstract ComplexTypeModelBinder GetComplexTypeModelBinder(ParameterInfo parameterInfo);
    }

    public interface IWireRopeHandle
    {
        IHardwareService DownstreamService { get; set; }

        Task<bool> WriteAsync(WireRopeItem item);
    }

    /// <summary>
    /// The host's downstream writer: writes each item as one JSON line to standard output.
    /// </summary>
    public class ConsoleWireRopeHandle : IWireRopeHandle
    {
        public IHardwareService DownstreamService { get; set; }

        public Task<bool> WriteAsync(WireRopeItem item)
        {
            Console.WriteLine(JsonConvert.SerializeObject(item));
            return Task.FromResult(true);
        }
    }

    /// <summary>
    /// The wire-rope monitor base: ExecuteAsync calls the method named dataType + "Async".
    /// </summary>
    public abstract class WireRopeServiceBase : IHardwareService
    {
        private readonly ILogger _logger;

        protected WireRopeServiceBase(ILoggerFactory loggerFactory)
        {
            _logger = loggerFactory.CreateLogger(GetType());
        }

        public DeviceType DeviceType => DeviceType.WireRopeMonitor;

        public abstract Task<bool> RealtimeAsync(WireRopeItem item);

        public abstract Task<bool> PullDataAsync(PullDataRequest request);

        protected abstract IModelBinderFactory GetModelBinderFactory();

        public async Task<object> ExecuteAsync(string dataType, object model)
        {
            var method = GetType().GetMethod(dataType + "Async");
            if (model is string || model is Stream)
            {
                var binder = GetModelBinderFactory().GetComplexTypeModelBinder(method.GetParameters()[0]);
                var result = model is Stream stream
                    ? await binder.BindModelAsync(stream, Encoding.UTF8)
                    : await binder.BindModelAsync((string)model);
                if (!result.IsModelSet)
                {
                    _logger.LogError("{DataType}: the content could not be bound", dataType);
                    return false;
                }
                model = result.Model;
            }
            return await (Task<bool>)method.Invoke(this, new[] { model });
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareProducerAttribute : Attribute
    {
        public HardwareProducerAttribute(string producerCode)
        {
            ProducerCode = producerCode;
        }

        public string ProducerCode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HardwareVersionAttribute : Attribute
    {
        public HardwareVersionAttribute(string version)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class PostRequestAttribute : Attribute
    {
        public PostRequestAttribute(string route, string contentType)
        {
            Route = route;
            ContentType = contentType;
        }

        public string Route { get; }

        public string ContentType { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class HeadAttribute : Attribute
    {
        public HeadAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BodyAttribute : Attribute
    {
        public BodyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NotParameterAttribute : Attribute
    {
    }
}

namespace VelraTro.Security.Model
{
    public abstract class RequestBase
    {
        public abstract Uri EndPointBaseUri { get; set; }

        [JsonIgnore]
        public ILogger Logger { get; set; }

        [JsonIgnore]
        public IServiceProvider Service { get; set; }
    }

    public abstract class ResponseBase
    {
        public abstract bool IsSuccessful { get; }
    }

    public interface IHardwareEntity
    {
    }

    public class PullDataRequest
    {
        public string AppKey { get; set; }

        public string AppSecret { get; set; }

        public string Channel { get; set; }
    }

    public enum LevelOfRisk
    {
        Level0,
        Level1,
        Level2,
        Level3
    }

    public class WireRopeItem : IHardwareEntity
    {
        public string Channel { get; set; }

        public LevelOfRisk LevelOfRisk { get; set; }

        public decimal DamageValue { get; set; }

        public decimal Position { get; set; }

        public DateTime Time { get; set; }

        public decimal RunningDistance { get; set; }

        public int Status { get; set; }
    }

    public enum DeviceType
    {
        WireRopeMonitor
    }

    public class DeviceModel
    {
        public DeviceType DeviceType { get; set; }

        public string ProducerCode { get; set; }
    }
}

namespace VelraTro.Security.ModelBinding
{
    public abstract class ComplexTypeModelBinder
    {
        protected ComplexTypeModelBinder(ParameterInfo parameterInfo, JsonSerializerSettings serializerSettings)
        {
        }

        public abstract Task<ModelBindingResult> BindModelAsync(string content);

        public abstract Task<ModelBindingResult> BindModelAsync(Stream stream, Encoding encoding);

        public abstract (string, byte[]) ConvertStream(byte[] buffer, Encoding encoding);
    }

    public class ModelBindingResult
    {
        private ModelBindingResult(bool isModelSet, object model)
        {
            IsModelSet = isModelSet;
            Model = model;
        }

        public bool IsModelSet { get; }

        public object Model { get; }

        public static ModelBindingResult Success(object model) => new ModelBindingResult(true, model);

        public static ModelBindingResult Failed() => new ModelBindingResult(false, null);
    }
}
