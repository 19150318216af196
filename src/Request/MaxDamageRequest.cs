/*
 * Posts a JSON query for the maximum damage reading of each listed sensor id.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Request;

using System.Collections.Generic;

namespace VelraTro.Security.Hardware.Cldm.Request
{
    [PostRequest("/api/maxDamage/", "application/json")]
    public class MaxDamageRequest : BaseRequest
    {
        [JsonProperty("SensorId")]
        public IEnumerable<string> SensorId { get; set; }
    }
}
