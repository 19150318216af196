/*
 * Pulls wire-rope readings for one sensor channel from the Cldm HTTP API and hands them on through
 * CAP. A "PullWireRopeRealtimeByCldm" message first gets a token. It then asks for the channel's
 * maximum damage, its alerts since the last poll and its status, builds a WireRopeItem and
 * publishes it as "WriteWireRopeRealtimeByCldm". That second message comes back to this class,
 * which passes the item to the Cldm hardware service as realtime data. Tokens per AppKey and the
 * alert cursor per channel live in the shared cache, so they carry over between messages, and each
 * HTTP call takes a new "Cldm" named client.
 */
using DotNetCore.CAP;
using VelraTro.CAP;
using VelraTro.Security.Hardware.Cldm.Request;
using VelraTro.Security.Hardware.Cldm.Response;
using VelraTro.Security.Model;
using VelraTro.Services;
using Microsoft.Extensions.Caching;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace VelraTro.Security.Hardware.Cldm
{
    public class PullSubscriberService : BaseSubscriberService, IPullSubscriberServicee
    {
        /// <summary>
        /// Names the HttpClient registered in AddCldmHardware and serves as the producer code when
        /// the hardware service is looked up.
        /// </summary>
        internal const string ProviderName = "Cldm";

        /// <summary>
        /// Read once when the type is first used, so later changes to CLDM_ENDPOINT are not seen;
        /// when the variable is unset, the built-in fallback is used.
        /// </summary>
        private static readonly Uri EndPointUri = new Uri(Environment.GetEnvironmentVariable("CLDM_ENDPOINT") ?? "http://203.0.113.10:9010");

        private readonly ICache _cache;
        private readonly ILogger _logger;
        private readonly IServiceProvider _provider;
        private readonly VelraTro.CAP.ICapPublisher _capPublisher;
        private readonly IHttpClientFactory _httpClientFactory;

        #region 缓存键

        /// <summary>
        /// The token is cached per AppKey, so each account keeps its own token. Example: AppKey
        /// "demo-key" becomes "...Token:demo-key".
        /// </summary>
        private readonly string TOKEN_CACHE_KEY_FORMAT = "VelraTro.Security.Hardware.Cldm:Token:{0}";
        /// <summary>
        /// This key is per channel and holds the end of the last alert window queried. Example:
        /// channel "S1" becomes "...LastQueryPositionTime:S1".
        /// </summary>
        private readonly string LAST_QUERY_TIME_CACHE_KEY_FORMAT = "VelraTro.Security.Hardware.Cldm.LastQueryPositionTime:{0}";

        #endregion 缓存键

        #region 数据库键

        /// <summary>
        /// Data type key passed with each realtime item to the hardware service.
        /// </summary>
        private const string REALTIME = "Realtime";

        #endregion 数据库键

        public PullSubscriberService(
            ILogger<PullSubscriberService> logger,
            VelraTro.CAP.ICapPublisher capPublisher,
            IServiceProvider provider,
            IHttpClientFactory httpClientFactory,
            ICache cache)
            : base(provider)
        {
            _logger = logger;
            _provider = provider;
            _capPublisher = capPublisher;
            _httpClientFactory = httpClientFactory;
            _cache = cache;
        }

        [CapSubscribe("PullWireRopeRealtimeByCldm")]
        public async Task PullWireRopeRealtimeDataAsync(PullDataRequest request)
        {
            // When token.HasVal() fails, every request below is skipped, item stays null and the
            // error at the bottom is logged.
            var token = await GetTokenAsync(request.AppKey, request.AppSecret);
            WireRopeItem item = null;

            // One timestamp serves as the item time, the end of the alert window and the new
            // cursor, so windows meet without a gap: polls at 10:00:00 and 10:01:00 query the
            // second window from 10:00:00 to 10:01:00.
            var now = DateTime.Now;
            if (token.HasVal())
            {
                MaxDamageResponse res = null;
                using (var client = _httpClientFactory.CreateClient(ProviderName))
                {
                    res = await client.ExecuteAsyc<MaxDamageResponse>(new MaxDamageRequest
                    {
                        EndPointBaseUri = EndPointUri,
                        AccessToken = token,
                        SensorId = new List<string> { request.Channel },
                        Logger = _logger,
                        Service = _provider
                    });
                }

                MaxDamageResponse.MaxDamageItem info = null;
                if (res.HasVal())
                {
                    // Only one channel is requested, so the first item is taken as that channel's
                    // reading; when it fails HasVal, item stays null.
                    info = res.FirstOrDefault();

                    if (info.HasVal())
                    {
                        // The level starts at Level0 and keeps it unless an alert below changes
                        // it; alert and status calls that return nothing do not stop this item
                        // from being published.
                        item = new WireRopeItem
                        {
                            Channel = request.Channel,
                            LevelOfRisk = LevelOfRisk.Level0,
                            DamageValue = info.Value,
                            Position = info.Position,
                            Time = now
                        };

                        AlertResponse alertRes = null;
                        var cacheKey = string.Format(LAST_QUERY_TIME_CACHE_KEY_FORMAT, request.Channel);
                        // The window starts where the last one ended. On the first poll of a
                        // channel nothing is cached yet, so it starts now and older alerts are not
                        // read.
                        var lastQueryTime = await _cache.RetrieveAsync<DateTime>(cacheKey);

                        using (var client = _httpClientFactory.CreateClient(ProviderName))
                        {
                            alertRes = await client.ExecuteAsyc<AlertResponse>(new GetAlertRequest
                            {
                                EndPointBaseUri = EndPointUri,
                                AccessToken = token,
                                SensorId = new List<string> { request.Channel },
                                FromTime = lastQueryTime == default ? now : lastQueryTime,
                                ToTime = now,
                                Logger = _logger,
                                Service = _provider
                            });
                        }

                        // When the alert call returns nothing, the cursor is not moved, so the
                        // next window also covers this one.
                        if (alertRes.HasVal())
                        {
                            var alertItem = alertRes.FirstOrDefault();
                            if (alertItem.HasVal())
                            {
                                // The alert's numeric Type is cast straight to LevelOfRisk, and
                                // only the first alert in the window counts.
                                item.LevelOfRisk = (LevelOfRisk)alertItem.Type;
                            }

                            // The cursor moves to the end of this window, so an alert is read once.
                            await _cache.StoreAsync<DateTime>(cacheKey, now);
                        }

                        GetStatusResponse statusRes = null;
                        using (var client = _httpClientFactory.CreateClient(ProviderName))
                        {
                            statusRes = await client.ExecuteAsyc<GetStatusResponse>(new GetStatusRequest
                            {
                                EndPointBaseUri = EndPointUri,
                                AccessToken = token,
                                SensorId = request.Channel,
                                Logger = _logger,
                                Service = _provider
                            });
                        }

                        if (statusRes.HasVal())
                        {
                            item.RunningDistance = statusRes.RunningDistance;
                            // Any positive IsOnline counts as online (1); zero or negative counts
                            // as offline (0).
                            item.Status = statusRes.IsOnline > 0 ? 1 : 0;
                        }
                    }
                }
            }

            if (item.HasVal())
            {
                await _capPublisher.PublishAsync<WireRopeItem>("WriteWireRopeRealtimeByCldm", item);
            }
            else
            {
                var msg = string.Format("获取钢丝绳{0}数据失败", request.Channel);
                // The failure is only logged; the method returns normally and nothing is published
                // for this channel.
                _logger.LogError(new FailException(msg), msg);
            }
        }

        /// <summary>
        /// 写入钢丝绳数据
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        [CapSubscribe("WriteWireRopeRealtimeByCldm")]
        public async Task WriteWireRopeRealtimeAsync(WireRopeItem item)
        {
            // A false result from the hardware service is raised as a FailException to the CAP
            // subscriber.
            var result = await ExecuteAsync(REALTIME, item, DeviceType.WireRopeMonitor);
            if (!result)
                throw new FailException("写入钢丝绳检测实时数据失败");
        }

        #region Private Methods

        /// <summary>
        /// Finds the hardware service for this device type and the Cldm producer code through
        /// GetHardwareService, runs the given data type and converts what it returns with
        /// ChangeType&lt;bool&gt;.
        /// </summary>
        private async Task<bool> ExecuteAsync<TModel>(string dataType, TModel model, DeviceType type) where TModel : IHardwareEntity
            => (await _provider.GetHardwareService(new DeviceModel
            {
                DeviceType = type,
                ProducerCode = ProviderName,
            }).ExecuteAsync(dataType, model)).ChangeType<bool>();

        /// <summary>
        /// Returns the cached token when it is not blank; otherwise fetches one with a password
        /// grant. The token is cached for ExpiresIn minus twelve hours, and only when ExpiresIn is
        /// longer than twelve hours. For example, 86400 seconds gives a twelve-hour cache life,
        /// while 43200 or less leaves the token uncached, so each pull asks for a new one.
        /// </summary>
        private async Task<string> GetTokenAsync(string appKey, string appSecret)
        {
            var tokenCacheKey = string.Format(TOKEN_CACHE_KEY_FORMAT, appKey);
            var token = await _cache.RetrieveAsync<string>(tokenCacheKey);
            if (string.IsNullOrWhiteSpace(token))
            {
                TokenResponse res = null;
                using (var client = _httpClientFactory.CreateClient(ProviderName))
                {
                    res = await client.ExecuteAsyc<TokenResponse>(new GetTokenRequest
                    {
                        EndPointBaseUri = EndPointUri,
                        UserName = appKey,
                        Password = appSecret,
                        Logger = _logger,
                        Service = _provider
                    });
                }

                // A null response leaves the blank value retrieved from the cache as the result,
                // and nothing is logged on this path.
                if (null != res)
                {
                    if (!string.IsNullOrWhiteSpace(res.AccessToken))
                    {
                        token = res.AccessToken;

                        var ts = TimeSpan.FromSeconds(res.ExpiresIn);
                        var th = TimeSpan.FromHours(12);
                        if (ts > th)
                        {
                            await _cache.StoreAsync(tokenCacheKey, token, Caching.ExpirationMode.LazyExpiration, ts - th);
                        }
                    }
                    else
                    {
                        var e = new FailException("获取访问令牌失败");
                        _logger.LogError(e, e.Message);
                    }
                }
            }

            return token;
        }

        #endregion Private Methods
    }
}
