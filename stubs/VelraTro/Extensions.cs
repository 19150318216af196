// Stand-in for the host platform's framework (its extension methods), which can't be had here.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using VelraTro.Security;
using VelraTro.Security.Model;

namespace System
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// False for null, and for blank text.
        /// </summary>
        public static bool HasVal(this object value)
        {
            return value is string text ? !string.IsNullOrWhiteSpace(text) : null != value;
        }

        public static T ChangeType<T>(this object value)
        {
            return null == value ? default : (T)Convert.ChangeType(value, typeof(T));
        }

        public static bool Implemented<T>(this Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }
    }
}

namespace System.Net.Http
{
    public static class HttpClientExtensions
    {
        public static Task<T> ExecuteAsyc<T>(this HttpClient client, RequestBase request)
        {
            throw new NotImplementedException();
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class HardwareServiceProviderExtensions
    {
        /// <summary>
        /// The registered hardware service whose producer and device type match the model.
        /// </summary>
        public static IHardwareService GetHardwareService(this IServiceProvider provider, DeviceModel model)
        {
            return provider.GetServices<IHardwareService>().FirstOrDefault(s => s.DeviceType == model.DeviceType
                && s.GetType().GetCustomAttribute<HardwareProducerAttribute>()?.ProducerCode == model.ProducerCode);
        }
    }
}
