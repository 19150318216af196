/*
 * Posts a form-encoded token request with grant_type fixed to "password" and the account's
 * username and password; no AccessToken is set, so its Authorization value is empty.
 */
using Newtonsoft.Json;

using VelraTro.Security.Hardware.Cldm.Request;

using VelraTro.Security.Model;

namespace VelraTro.Security.Hardware.Cldm.Request
{
    [PostRequest("/api/token", "application/x-www-form-urlencoded")]
    public class GetTokenRequest : BaseRequest
    {
        /// <summary>
        /// 授权模式
        /// </summary>
        [Body("grant_type")]
        public string GrantType => "password";

        /// <summary>
        /// 账户
        /// </summary>
        [Body("username")]
        public string UserName { get; set; }

        /// <summary>
        /// 密钥
        /// </summary>
        [Body("password")]
        public string Password { get; set; }
    }
}
