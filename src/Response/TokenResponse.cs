/*
 * Token body from the token request; ExpiresIn is in seconds and decides how long GetTokenAsync
 * caches the token.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Response;


namespace VelraTro.Security.Hardware.Cldm.Response
{
    public class TokenResponse : BaseResponse
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("token_type")]
        public string TokenType { get; set; }

        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }
    }
}
