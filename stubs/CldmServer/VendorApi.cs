// Stand-in for the Cldm vendor's HTTP API, which can't be had here. It serves the account and the
// sensors of cldm-data.json on loopback: dotnet run --project stubs/CldmServer [url]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace CldmServer
{
    public static class VendorApi
    {
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        public static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://127.0.0.1:9010";
            var app = Build(url);
            Console.WriteLine("Cldm vendor stand-in listening on " + url);
            app.Run();
        }

        public static WebApplication Build(string url)
        {
            var data = JsonSerializer.Deserialize<VendorData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "cldm-data.json")));
            var tokens = new ConcurrentDictionary<string, bool>();
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(url);
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();

            bool Authorized(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                return header.StartsWith("bearer ") && tokens.ContainsKey(header.Substring(7));
            }

            app.MapPost("/api/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                if (form["grant_type"] != "password" || form["username"] != data.AppKey || form["password"] != data.AppSecret)
                {
                    return Results.BadRequest();
                }
                var token = Guid.NewGuid().ToString("N");
                tokens[token] = true;
                return Results.Ok(new { access_token = token, token_type = "bearer", expires_in = data.TokenLifetime });
            });

            app.MapPost("/api/maxDamage/", (HttpRequest request, SensorsQuery query) => Authorized(request)
                ? Results.Ok(data.Sensors.Where(s => query.SensorId.Contains(s.Id)).Select(s => new { id = s.Id, s.Value, s.Position }))
                : Results.Unauthorized());

            app.MapPost("/api/Alert", (HttpRequest request, SensorsQuery query) =>
            {
                if (!Authorized(request))
                {
                    return Results.Unauthorized();
                }
                var from = DateTime.ParseExact(query.From, TimeFormat, CultureInfo.InvariantCulture);
                var to = DateTime.ParseExact(query.To, TimeFormat, CultureInfo.InvariantCulture);
                return Results.Ok(data.Sensors.Where(s => query.SensorId.Contains(s.Id))
                    .SelectMany(s => s.Alerts.Select(a => new { id = s.Id, a.Type, a.Time }))
                    .Where(a => from <= a.Time && a.Time <= to)
                    .OrderByDescending(a => a.Time));
            });

            app.MapPost("/api/sensorStatus", (HttpRequest request, SensorQuery query) =>
            {
                if (!Authorized(request))
                {
                    return Results.Unauthorized();
                }
                var sensor = data.Sensors.FirstOrDefault(s => s.Id == query.SensorId);
                return null == sensor
                    ? Results.NotFound()
                    : Results.Ok(new { id = sensor.Id, sensor.RunningDistance, sensor.IsOnline });
            });
            return app;
        }

        private class VendorData
        {
            public string AppKey { get; set; }

            public string AppSecret { get; set; }

            public long TokenLifetime { get; set; }

            public List<Sensor> Sensors { get; set; }
        }

        private class Sensor
        {
            public string Id { get; set; }

            public decimal Value { get; set; }

            public decimal Position { get; set; }

            public decimal RunningDistance { get; set; }

            public int IsOnline { get; set; }

            public List<Alert> Alerts { get; set; }
        }

        private class Alert
        {
            public int Type { get; set; }

            public DateTime Time { get; set; }
        }

        private class SensorsQuery
        {
            public List<string> SensorId { get; set; }

            public string From { get; set; }

            public string To { get; set; }
        }

        private class SensorQuery
        {
            public string SensorId { get; set; }
        }
    }
}
