using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace AuthService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class AuthenticateStagingRequest
    {
        [MessageBodyMember(Name = "AuthenticateStaging", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public AuthenticateStagingRequestBody Body;

        public AuthenticateStagingRequest()
        {
        }

        public AuthenticateStagingRequest(AuthenticateStagingRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class AuthenticateStagingRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_LicNo;

        public AuthenticateStagingRequestBody()
        {
        }

        public AuthenticateStagingRequestBody(string Enc_LicNo)
        {
            this.Enc_LicNo = Enc_LicNo;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class AuthenticateStagingResponse
    {
        [MessageBodyMember(Name = "AuthenticateStagingResponse", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public AuthenticateStagingResponseBody Body;

        public AuthenticateStagingResponse()
        {
        }

        public AuthenticateStagingResponse(AuthenticateStagingResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class AuthenticateStagingResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_return;

        public AuthenticateStagingResponseBody()
        {
        }

        public AuthenticateStagingResponseBody(string Enc_return)
        {
            this.Enc_return = Enc_return;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class AuthenticateZALNOMEXRequest
    {
        [MessageBodyMember(Name = "AuthenticateZALNOMEX", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public AuthenticateZALNOMEXRequestBody Body;

        public AuthenticateZALNOMEXRequest()
        {
        }

        public AuthenticateZALNOMEXRequest(AuthenticateZALNOMEXRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class AuthenticateZALNOMEXRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string LicNo;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Token;

        public AuthenticateZALNOMEXRequestBody()
        {
        }

        public AuthenticateZALNOMEXRequestBody(string LicNo, string Token)
        {
            this.LicNo = LicNo;
            this.Token = Token;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class AuthenticateZALNOMEXResponse
    {
        [MessageBodyMember(Name = "AuthenticateZALNOMEXResponse", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public AuthenticateZALNOMEXResponseBody Body;

        public AuthenticateZALNOMEXResponse()
        {
        }

        public AuthenticateZALNOMEXResponse(AuthenticateZALNOMEXResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class AuthenticateZALNOMEXResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string @return;

        public AuthenticateZALNOMEXResponseBody()
        {
        }

        public AuthenticateZALNOMEXResponseBody(string @return)
        {
            this.@return = @return;
        }
    }
}
