/*
 * Posts a JSON alert query for sensor ids over a time window. FromTime and ToTime stay out of the
 * JSON; From and To send them as 24-hour "yyyy-MM-dd HH:mm:ss" text, so 2:05:09 PM becomes
 * 14:05:09.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Request;

using System;
using System.Collections.Generic;

namespace VelraTro.Security.Hardware.Cldm.Request
{
    [PostRequest("/api/Alert", "application/json")]
    public class GetAlertRequest : BaseRequest
    {
        [JsonProperty("SensorId")]
        public IEnumerable<string> SensorId { get; set; }

        [JsonProperty("From")]
        public string From => FromTime.ToString("yyyy-MM-dd HH:mm:ss");

        [JsonProperty("To")]
        public string To => ToTime.ToString("yyyy-MM-dd HH:mm:ss");

        [JsonIgnore]
        public DateTime FromTime { get; set; }

        [JsonIgnore]
        public DateTime ToTime { get; set; }
    }
}
