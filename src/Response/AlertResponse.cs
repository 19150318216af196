/*
 * Alert list returned by the alert query; the JSON "id" field fills SensorId, and the caller casts
 * Type to a LevelOfRisk.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Response;

using System;

namespace VelraTro.Security.Hardware.Cldm.Response
{
    public class AlertResponse : BaseCollectionResponse<AlertResponse.AlertItem>
    {
        public class AlertItem
        {
            [JsonProperty("id")]
            public string SensorId { get; set; }

            [JsonProperty("Type")]
            public int Type { get; set; }

            [JsonProperty("Time")]
            public DateTime Time { get; set; }
        }
    }
}
