/*
 * List of maximum-damage readings, one item per sensor id; the caller copies the first item's
 * Value and Position into a WireRopeItem.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Response;


namespace VelraTro.Security.Hardware.Cldm.Response
{
    public class MaxDamageResponse : BaseCollectionResponse<MaxDamageResponse.MaxDamageItem>
    {
        public class MaxDamageItem
        {
            [JsonProperty("id")]
            public string SensorId { get; set; }

            [JsonProperty("Value")]
            public decimal Value { get; set; }

            [JsonProperty("Position")]
            public decimal Position { get; set; }
        }
    }
}
