using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading.Tasks;

namespace AuthServiceEdge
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

    [DebuggerStepThrough]
    [GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    public class VelmetorWebServiceEdgeSoapClient : ClientBase<VelmetorWebServiceEdgeSoap>, VelmetorWebServiceEdgeSoap
    {
        public VelmetorWebServiceEdgeSoapClient(EndpointConfiguration endpointConfiguration) : base(
            GetBindingForEndpoint(endpointConfiguration), GetEndpointAddress(endpointConfiguration))
        {
            Endpoint.Name = endpointConfiguration.ToString();
        }

        public VelmetorWebServiceEdgeSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) :
            base(GetBindingForEndpoint(endpointConfiguration), new EndpointAddress(remoteAddress))
        {
            Endpoint.Name = endpointConfiguration.ToString();
        }

        public VelmetorWebServiceEdgeSoapClient(EndpointConfiguration endpointConfiguration,
            EndpointAddress remoteAddress) : base(GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            Endpoint.Name = endpointConfiguration.ToString();
        }

        public VelmetorWebServiceEdgeSoapClient(System.ServiceModel.Channels.Binding binding,
            EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<AuthenticateResponse> VelmetorWebServiceEdgeSoap.AuthenticateAsync(AuthenticateRequest request)
        {
            return Channel.AuthenticateAsync(request);
        }

        public Task<AuthenticateResponse> AuthenticateAsync(string Enc_LicNo)
        {
            var inValue = new AuthenticateRequest();
            inValue.Body = new AuthenticateRequestBody();
            inValue.Body.Enc_LicNo = Enc_LicNo;
            return ((VelmetorWebServiceEdgeSoap)this).AuthenticateAsync(inValue);
        }

        public Task<long> CheckConnectionAsync()
        {
            return Channel.CheckConnectionAsync();
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<IsAllowedResponse> VelmetorWebServiceEdgeSoap.IsAllowedAsync(IsAllowedRequest request)
        {
            return Channel.IsAllowedAsync(request);
        }

        public Task<IsAllowedResponse> IsAllowedAsync(string Enc_LicNo)
        {
            var inValue = new IsAllowedRequest();
            inValue.Body = new IsAllowedRequestBody();
            inValue.Body.Enc_LicNo = Enc_LicNo;
            return ((VelmetorWebServiceEdgeSoap)this).IsAllowedAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<IsAllowedZALNOMEXResponse> VelmetorWebServiceEdgeSoap.IsAllowedZALNOMEXAsync(IsAllowedZALNOMEXRequest request)
        {
            return Channel.IsAllowedZALNOMEXAsync(request);
        }

        public Task<IsAllowedZALNOMEXResponse> IsAllowedZALNOMEXAsync(string LicNo, string Token)
        {
            var inValue = new IsAllowedZALNOMEXRequest();
            inValue.Body = new IsAllowedZALNOMEXRequestBody();
            inValue.Body.LicNo = LicNo;
            inValue.Body.Token = Token;
            return ((VelmetorWebServiceEdgeSoap)this).IsAllowedZALNOMEXAsync(inValue);
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        Task<GetSurveryURLResponse> VelmetorWebServiceEdgeSoap.GetSurveryURLAsync(GetSurveryURLRequest request)
        {
            return Channel.GetSurveryURLAsync(request);
        }

        public Task<GetSurveryURLResponse> GetSurveryURLAsync(string Enc_LicNo, string Enc_XMLData)
        {
            var inValue = new GetSurveryURLRequest();
            inValue.Body = new GetSurveryURLRequestBody();
            inValue.Body.Enc_LicNo = Enc_LicNo;
            inValue.Body.Enc_XMLData = Enc_XMLData;
            return ((VelmetorWebServiceEdgeSoap)this).GetSurveryURLAsync(inValue);
        }

        public virtual Task OpenAsync()
        {
            return Task.Factory.FromAsync(((ICommunicationObject)this).BeginOpen(null, null),
                ((ICommunicationObject)this).EndOpen);
        }

        public virtual Task CloseAsync()
        {
            return Task.Factory.FromAsync(((ICommunicationObject)this).BeginClose(null, null),
                ((ICommunicationObject)this).EndClose);
        }

        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if (endpointConfiguration == EndpointConfiguration.VelmetorWebServiceEdgeSoap)
            {
                var result = new BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647L;
                result.AllowCookies = true;
                result.Security.Mode = BasicHttpSecurityMode.Transport;
                return result;
            }

            if (endpointConfiguration == EndpointConfiguration.VelmetorWebServiceEdgeSoap12)
            {
                var result = new System.ServiceModel.Channels.CustomBinding();
                var textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion =
                    System.ServiceModel.Channels.MessageVersion.CreateVersion(EnvelopeVersion.Soap12,
                        System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                var httpsBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpsBindingElement.AllowCookies = true;
                httpsBindingElement.MaxBufferSize = int.MaxValue;
                httpsBindingElement.MaxReceivedMessageSize = 2147483647L;
                result.Elements.Add(httpsBindingElement);
                return result;
            }

            throw new InvalidOperationException(string.Format("Es wurde kein Endpunkt mit dem Namen \"{0}\" gefunden.",
                endpointConfiguration));
        }

        private static EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if (endpointConfiguration == EndpointConfiguration.VelmetorWebServiceEdgeSoap)
                return new EndpointAddress("https://licensing.webservice.example/Velmetor/VelmetorWebServiceEdge.asmx");

            if (endpointConfiguration == EndpointConfiguration.VelmetorWebServiceEdgeSoap12)
                return new EndpointAddress("https://licensing.webservice.example/Velmetor/VelmetorWebServiceEdge.asmx");

            throw new InvalidOperationException(string.Format("Es wurde kein Endpunkt mit dem Namen \"{0}\" gefunden.",
                endpointConfiguration));
        }

        public enum EndpointConfiguration
        {
            VelmetorWebServiceEdgeSoap,

            VelmetorWebServiceEdgeSoap12
        }
    }
}
