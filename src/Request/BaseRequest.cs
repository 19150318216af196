/*
 * Common base for Cldm requests: EndPointBaseUri and AccessToken stay out of the body, and the
 * Authorization header sends "bearer " plus the token, or an empty string when AccessToken fails
 * HasVal.
 */
using Newtonsoft.Json;

using System;
using VelraTro.Security.Model;
using VelraTro.Security.Hardware.Cldm.Request;

namespace VelraTro.Security.Hardware.Cldm.Request
{
    public abstract class BaseRequest : RequestBase
    {
        [NotParameter]
        [JsonIgnore]
        public override Uri EndPointBaseUri { get; set; }

        [Head("Authorization")]
        [JsonIgnore]
        public string Authorization => AccessToken.HasVal() ? $"bearer {AccessToken}" : string.Empty;

        [NotParameter]
        [JsonIgnore]
        public string AccessToken { get; set; }
    }
}
