/*
 * Sensor status body: the running distance and an integer online flag that the caller turns into 1
 * or 0.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Response;


namespace VelraTro.Security.Hardware.Cldm.Response
{
    public class GetStatusResponse : BaseResponse
    {
        [JsonProperty("id")]
        public string SensorId { get; set; }

        [JsonProperty("RunningDistance")]
        public decimal RunningDistance { get; set; }

        [JsonProperty("IsOnline")]
        public int IsOnline { get; set; }
    }
}
