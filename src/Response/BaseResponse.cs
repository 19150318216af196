/*
 * Shared base that ties every Cldm response type to the library's ResponseBase.
 */
using Newtonsoft.Json;

using System;
using VelraTro.Security.Model;
using VelraTro.Security.Hardware.Cldm.Response;

namespace VelraTro.Security.Hardware.Cldm.Response
{
    public abstract class BaseResponse : ResponseBase
    {
        public override bool IsSuccessful => throw new NotImplementedException();
    }
}
