using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace AuthService
{
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class AuthenticateRequest
    {
        [MessageBodyMember(Name = "Authenticate", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public AuthenticateRequestBody Body;

        public AuthenticateRequest()
        {
        }

        public AuthenticateRequest(AuthenticateRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class AuthenticateRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_LicNo;

        public AuthenticateRequestBody()
        {
        }

        public AuthenticateRequestBody(string Enc_LicNo)
        {
            this.Enc_LicNo = Enc_LicNo;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class AuthenticateResponse
    {
        [MessageBodyMember(Name = "AuthenticateResponse", Namespace = "https://licensing.webservice.example/Velmetor",
            Order = 0)]
        public AuthenticateResponseBody Body;

        public AuthenticateResponse()
        {
        }

        public AuthenticateResponse(AuthenticateResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class AuthenticateResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_return;

        public AuthenticateResponseBody()
        {
        }

        public AuthenticateResponseBody(string Enc_return)
        {
            this.Enc_return = Enc_return;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class IsAllowedRequest
    {
        [MessageBodyMember(Name = "IsAllowed", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public IsAllowedRequestBody Body;

        public IsAllowedRequest()
        {
        }

        public IsAllowedRequest(IsAllowedRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class IsAllowedRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_LicNo;

        public IsAllowedRequestBody()
        {
        }

        public IsAllowedRequestBody(string Enc_LicNo)
        {
            this.Enc_LicNo = Enc_LicNo;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class IsAllowedResponse
    {
        [MessageBodyMember(Name = "IsAllowedResponse", Namespace = "https://licensing.webservice.example/Velmetor",
            Order = 0)]
        public IsAllowedResponseBody Body;

        public IsAllowedResponse()
        {
        }

        public IsAllowedResponse(IsAllowedResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class IsAllowedResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_return;

        public IsAllowedResponseBody()
        {
        }

        public IsAllowedResponseBody(string Enc_return)
        {
            this.Enc_return = Enc_return;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class IsAllowedZALNOMEXRequest
    {
        [MessageBodyMember(Name = "IsAllowedZALNOMEX", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public IsAllowedZALNOMEXRequestBody Body;

        public IsAllowedZALNOMEXRequest()
        {
        }

        public IsAllowedZALNOMEXRequest(IsAllowedZALNOMEXRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class IsAllowedZALNOMEXRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string LicNo;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Token;

        public IsAllowedZALNOMEXRequestBody()
        {
        }

        public IsAllowedZALNOMEXRequestBody(string LicNo, string Token)
        {
            this.LicNo = LicNo;
            this.Token = Token;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class IsAllowedZALNOMEXResponse
    {
        [MessageBodyMember(Name = "IsAllowedZALNOMEXResponse", Namespace = "https://licensing.webservice.example/Velmetor",
            Order = 0)]
        public IsAllowedZALNOMEXResponseBody Body;

        public IsAllowedZALNOMEXResponse()
        {
        }

        public IsAllowedZALNOMEXResponse(IsAllowedZALNOMEXResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class IsAllowedZALNOMEXResponseBody
    {
        [DataMember(Order = 0)]
        public bool @return;

        public IsAllowedZALNOMEXResponseBody()
        {
        }

        public IsAllowedZALNOMEXResponseBody(bool @return)
        {
            this.@return = @return;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class GetSurveryURLRequest
    {
        [MessageBodyMember(Name = "GetSurveryURL", Namespace = "https://licensing.webservice.example/Velmetor", Order = 0)]
        public GetSurveryURLRequestBody Body;

        public GetSurveryURLRequest()
        {
        }

        public GetSurveryURLRequest(GetSurveryURLRequestBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class GetSurveryURLRequestBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_LicNo;

        [DataMember(EmitDefaultValue = false, Order = 1)]
        public string Enc_XMLData;

        public GetSurveryURLRequestBody()
        {
        }

        public GetSurveryURLRequestBody(string Enc_LicNo, string Enc_XMLData)
        {
            this.Enc_LicNo = Enc_LicNo;
            this.Enc_XMLData = Enc_XMLData;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [MessageContract(IsWrapped = false)]
    public class GetSurveryURLResponse
    {
        [MessageBodyMember(Name = "GetSurveryURLResponse", Namespace = "https://licensing.webservice.example/Velmetor",
            Order = 0)]
        public GetSurveryURLResponseBody Body;

        public GetSurveryURLResponse()
        {
        }

        public GetSurveryURLResponse(GetSurveryURLResponseBody Body)
        {
            this.Body = Body;
        }
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [DataContract(Namespace = "https://licensing.webservice.example/Velmetor")]
    public class GetSurveryURLResponseBody
    {
        [DataMember(EmitDefaultValue = false, Order = 0)]
        public string Enc_return;

        public GetSurveryURLResponseBody()
        {
        }

        public GetSurveryURLResponseBody(string Enc_return)
        {
            this.Enc_return = Enc_return;
        }
    }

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
