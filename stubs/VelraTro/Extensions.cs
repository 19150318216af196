// Stand-in for the host platform's framework (its extension methods), which can't be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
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
        /// <summary>
        /// POSTs the request to its [PostRequest] route: [Head] properties become headers, and the
        /// [Body] properties the form, or else the request itself the JSON body. A success status
        /// gives the reply as T; any other status or a failure is logged and gives null.
        /// </summary>
        public static async Task<T> ExecuteAsyc<T>(this HttpClient client, RequestBase request)
        {
            var post = request.GetType().GetCustomAttribute<PostRequestAttribute>();
            var properties = request.GetType().GetProperties();
            var message = new HttpRequestMessage(HttpMethod.Post, new Uri(request.EndPointBaseUri, post.Route));
            foreach (var property in properties.Where(p => null != p.GetCustomAttribute<HeadAttribute>()))
            {
                var value = property.GetValue(request) as string;
                if (value.HasVal())
                {
                    message.Headers.TryAddWithoutValidation(property.GetCustomAttribute<HeadAttribute>().Name, value);
                }
            }
            message.Content = post.ContentType == "application/x-www-form-urlencoded"
                ? new FormUrlEncodedContent(properties.Where(p => null != p.GetCustomAttribute<BodyAttribute>())
                    .Select(p => new KeyValuePair<string, string>(p.GetCustomAttribute<BodyAttribute>().Name, p.GetValue(request)?.ToString())))
                : new StringContent(JsonConvert.SerializeObject(request), Encoding.UTF8, post.ContentType);
            try
            {
                using (var response = await client.SendAsync(message))
                {
                    var text = await response.Content.ReadAsStringAsync();
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<T>(text);
                    }
                    request.Logger?.LogError("{Route} answered {Status}: {Text}", post.Route, (int)response.StatusCode, text);
                }
            }
            catch (Exception e)
            {
                request.Logger?.LogError(e, "{Route} failed", post.Route);
            }
            return default;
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
