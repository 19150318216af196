/*
 * Builds a service container with console logging, a memory cache, the in-process publisher and a
 * writer that prints items, then adds the Cldm plug-in. It finds the plug-in's wire-rope service
 * by device type and producer code. The arguments choose the path: pull asks for data on each
 * named channel with one key and secret, and push binds a file as a realtime reading. Anything
 * else prints the usage line and exits with 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using VelraTro.CAP;
using VelraTro.Security;
using VelraTro.Security.Model;

namespace Example
{
    /// <summary>
    /// Does the host's part: registers the stand-ins and the plug-in, then hands it the user's
    /// request.
    /// </summary>
    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            // The filter drops System.Net.Http messages below Warning, so the HTTP client's
            // per-request logging stays off the console.
            using (var provider = new ServiceCollection()
                .AddLogging(b => b.AddConsole().AddFilter("System.Net.Http", LogLevel.Warning))
                .AddMemoryCache()
                .AddSingleton<ICache, InMemoryCache>()
                .AddSingleton<ICapPublisher, InProcessCapPublisher>()
                .AddSingleton<IWireRopeHandle, ConsoleWireRopeHandle>()
                .AddCldmHardware()
                .BuildServiceProvider())
            {
                var service = (WireRopeServiceBase)provider.GetHardwareService(new DeviceModel
                {
                    DeviceType = DeviceType.WireRopeMonitor,
                    ProducerCode = "Cldm"
                });
                // pull needs a key, a secret and at least one channel, so it takes four or more
                // arguments; "pull k s S1 S2" pulls S1 and then S2, one after the other.
                if (args.Length > 3 && args[0] == "pull")
                {
                    foreach (var channel in args.Skip(3))
                    {
                        await service.PullDataAsync(new PullDataRequest { AppKey = args[1], AppSecret = args[2], Channel = channel });
                    }
                    return 0;
                }
                if (args.Length == 2 && args[0] == "push")
                {
                    // The open stream goes to ExecuteAsync as it is, and the base binds it as
                    // UTF-8; when the content can't be bound, False is printed.
                    using (var stream = File.OpenRead(args[1]))
                    {
                        Console.WriteLine("Result: " + await service.ExecuteAsync("Realtime", stream));
                    }
                    return 0;
                }
                Console.Error.WriteLine("usage: pull <appKey> <appSecret> <channel>... | push <file.xml>");
                return 1;
            }
        }
    }
}
