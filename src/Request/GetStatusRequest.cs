/*
 * Posts a JSON status query for one sensor, whose id is sent as a single string rather than a
 * list.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Request;


namespace VelraTro.Security.Hardware.Cldm.Request
{
    [PostRequest("/api/sensorStatus", "application/json")]
    public class GetStatusRequest : BaseRequest
    {
        [JsonProperty("SensorId")]
        public string SensorId { get; set; }
    }
}
