using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceModel;
using System.Threading.Tasks;
using AuthServiceEdge;

namespace AuthService;

[DebuggerStepThrough]
[GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
public class VelmetorWebService2SoapClient : ClientBase<VelmetorWebService2Soap>, VelmetorWebService2Soap
{
    public VelmetorWebService2SoapClient(EndpointConfiguration endpointConfiguration) : base(
        GetBindingForEndpoint(endpointConfiguration), GetEndpointAddress(endpointConfiguration))
    {
        Endpoint.Name = endpointConfiguration.ToString();
    }

    public VelmetorWebService2SoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : base(
        GetBindingForEndpoint(endpointConfiguration), new EndpointAddress(remoteAddress))
    {
        Endpoint.Name = endpointConfiguration.ToString();
    }

    public VelmetorWebService2SoapClient(EndpointConfiguration endpointConfiguration, EndpointAddress remoteAddress) :
        base(GetBindingForEndpoint(endpointConfiguration), remoteAddress)
    {
        Endpoint.Name = endpointConfiguration.ToString();
    }

    public VelmetorWebService2SoapClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
        base(binding, remoteAddress)
    {
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    Task<AuthenticateResponse> VelmetorWebService2Soap.AuthenticateAsync(AuthenticateRequest request)
    {
        return Channel.AuthenticateAsync(request);
    }

    public Task<AuthenticateResponse> AuthenticateAsync(string Enc_LicNo)
    {
        var inValue = new AuthenticateRequest();
        inValue.Body = new AuthenticateRequestBody();
        inValue.Body.Enc_LicNo = Enc_LicNo;
        return ((VelmetorWebService2Soap)this).AuthenticateAsync(inValue);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    Task<AuthenticateStagingResponse> VelmetorWebService2Soap.AuthenticateStagingAsync(
        AuthenticateStagingRequest request)
    {
        return Channel.AuthenticateStagingAsync(request);
    }

    public Task<AuthenticateStagingResponse> AuthenticateStagingAsync(string Enc_LicNo)
    {
        var inValue = new AuthenticateStagingRequest();
        inValue.Body = new AuthenticateStagingRequestBody();
        inValue.Body.Enc_LicNo = Enc_LicNo;
        return ((VelmetorWebService2Soap)this).AuthenticateStagingAsync(inValue);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    Task<AuthenticateZALNOMEXResponse> VelmetorWebService2Soap.AuthenticateZALNOMEXAsync(AuthenticateZALNOMEXRequest request)
    {
        return Channel.AuthenticateZALNOMEXAsync(request);
    }

    public Task<AuthenticateZALNOMEXResponse> AuthenticateZALNOMEXAsync(string LicNo, string Token)
    {
        var inValue = new AuthenticateZALNOMEXRequest();
        inValue.Body = new AuthenticateZALNOMEXRequestBody();
        inValue.Body.LicNo = LicNo;
        inValue.Body.Token = Token;
        return ((VelmetorWebService2Soap)this).AuthenticateZALNOMEXAsync(inValue);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    Task<GetSurveryURLResponse> VelmetorWebService2Soap.GetSurveryURLAsync(GetSurveryURLRequest request)
    {
        return Channel.GetSurveryURLAsync(request);
    }

    public Task<GetSurveryURLResponse> GetSurveryURLAsync(string Enc_LicNo, string Enc_XMLData)
    {
        var inValue = new GetSurveryURLRequest();
        inValue.Body = new GetSurveryURLRequestBody();
        inValue.Body.Enc_LicNo = Enc_LicNo;
        inValue.Body.Enc_XMLData = Enc_XMLData;
        return ((VelmetorWebService2Soap)this).GetSurveryURLAsync(inValue);
    }

    public Task<long> CheckConnectionAsync()
    {
        return Channel.CheckConnectionAsync();
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    Task<IsAllowedResponse> VelmetorWebService2Soap.IsAllowedAsync(IsAllowedRequest request)
    {
        return Channel.IsAllowedAsync(request);
    }

    public Task<IsAllowedResponse> IsAllowedAsync(string Enc_LicNo)
    {
        var inValue = new IsAllowedRequest();
        inValue.Body = new IsAllowedRequestBody();
        inValue.Body.Enc_LicNo = Enc_LicNo;
        return ((VelmetorWebService2Soap)this).IsAllowedAsync(inValue);
    }

    [EditorBrowsable(EditorBrowsableState.Advanced)]
    Task<IsAllowedZALNOMEXResponse> VelmetorWebService2Soap.IsAllowedZALNOMEXAsync(IsAllowedZALNOMEXRequest request)
    {
        return Channel.IsAllowedZALNOMEXAsync(request);
    }

    public Task<IsAllowedZALNOMEXResponse> IsAllowedZALNOMEXAsync(string LicNo, string Token)
    {
        var inValue = new IsAllowedZALNOMEXRequest();
        inValue.Body = new IsAllowedZALNOMEXRequestBody();
        inValue.Body.LicNo = LicNo;
        inValue.Body.Token = Token;
        return ((VelmetorWebService2Soap)this).IsAllowedZALNOMEXAsync(inValue);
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
        if (endpointConfiguration == EndpointConfiguration.VelmetorWebService2Soap)
        {
            var result = new BasicHttpBinding();
            result.MaxBufferSize = int.MaxValue;
            result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
            result.MaxReceivedMessageSize = 2147483647L;
            result.AllowCookies = true;
            result.Security.Mode = BasicHttpSecurityMode.Transport;
            return result;
        }

        if (endpointConfiguration == EndpointConfiguration.VelmetorWebService2Soap12)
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
        if (endpointConfiguration == EndpointConfiguration.VelmetorWebService2Soap)
            return new EndpointAddress("https://licensing.webservice.example/Velmetor/VelmetorWebService2.asmx");

        if (endpointConfiguration == EndpointConfiguration.VelmetorWebService2Soap12)
            return new EndpointAddress("https://licensing.webservice.example/Velmetor/VelmetorWebService2.asmx");

        throw new InvalidOperationException(string.Format("Es wurde kein Endpunkt mit dem Namen \"{0}\" gefunden.",
            endpointConfiguration));
    }

    public enum EndpointConfiguration
    {
        VelmetorWebService2Soap,

        VelmetorWebService2Soap12
    }
}
