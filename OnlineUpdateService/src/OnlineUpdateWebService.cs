namespace OnlineUpdateService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://vendor.example/OnlineUpdate")]
    public class LogUpdateActionInstallErrorResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool LogUpdateActionInstallErrorResult;
        
        public LogUpdateActionInstallErrorResponseBody() {
        }
        
        public LogUpdateActionInstallErrorResponseBody(bool LogUpdateActionInstallErrorResult) {
            this.LogUpdateActionInstallErrorResult = LogUpdateActionInstallErrorResult;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    public class OnlineUpdateWebServiceSoapClient : System.ServiceModel.ClientBase<OnlineUpdateWebServiceSoap>, OnlineUpdateWebServiceSoap {
        
        public OnlineUpdateWebServiceSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(OnlineUpdateWebServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), OnlineUpdateWebServiceSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public OnlineUpdateWebServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(OnlineUpdateWebServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public OnlineUpdateWebServiceSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(OnlineUpdateWebServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public OnlineUpdateWebServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public System.Threading.Tasks.Task<int> CheckConnectionAsync() {
            return base.Channel.CheckConnectionAsync();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetOnlineUpdateInfoResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.GetOnlineUpdateInfoAsync(GetOnlineUpdateInfoRequest request) {
            return base.Channel.GetOnlineUpdateInfoAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetOnlineUpdateInfoResponse> GetOnlineUpdateInfoAsync(string ProductID, string LicNo, string ClientVersion) {
            GetOnlineUpdateInfoRequest inValue = new GetOnlineUpdateInfoRequest();
            inValue.Body = new GetOnlineUpdateInfoRequestBody();
            inValue.Body.ProductID = ProductID;
            inValue.Body.LicNo = LicNo;
            inValue.Body.ClientVersion = ClientVersion;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).GetOnlineUpdateInfoAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GetOnlineUpdateInfoLegacyResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.GetOnlineUpdateInfoLegacyAsync(GetOnlineUpdateInfoLegacyRequest request) {
            return base.Channel.GetOnlineUpdateInfoLegacyAsync(request);
        }
        
        public System.Threading.Tasks.Task<GetOnlineUpdateInfoLegacyResponse> GetOnlineUpdateInfoLegacyAsync(string Enc_ProductID, string Enc_LicNo, string Enc_ClientVersion, string Enc_Language, string Enc_HardwareID) {
            GetOnlineUpdateInfoLegacyRequest inValue = new GetOnlineUpdateInfoLegacyRequest();
            inValue.Body = new GetOnlineUpdateInfoLegacyRequestBody();
            inValue.Body.Enc_ProductID = Enc_ProductID;
            inValue.Body.Enc_LicNo = Enc_LicNo;
            inValue.Body.Enc_ClientVersion = Enc_ClientVersion;
            inValue.Body.Enc_Language = Enc_Language;
            inValue.Body.Enc_HardwareID = Enc_HardwareID;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).GetOnlineUpdateInfoLegacyAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<RegisterUpdateEmailResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.RegisterUpdateEmailAsync(RegisterUpdateEmailRequest request) {
            return base.Channel.RegisterUpdateEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<RegisterUpdateEmailResponse> RegisterUpdateEmailAsync(string ProductID, string Email) {
            RegisterUpdateEmailRequest inValue = new RegisterUpdateEmailRequest();
            inValue.Body = new RegisterUpdateEmailRequestBody();
            inValue.Body.ProductID = ProductID;
            inValue.Body.Email = Email;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).RegisterUpdateEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<UnRegisterUpdateEmailResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.UnRegisterUpdateEmailAsync(UnRegisterUpdateEmailRequest request) {
            return base.Channel.UnRegisterUpdateEmailAsync(request);
        }
        
        public System.Threading.Tasks.Task<UnRegisterUpdateEmailResponse> UnRegisterUpdateEmailAsync(string ProductID, string Email) {
            UnRegisterUpdateEmailRequest inValue = new UnRegisterUpdateEmailRequest();
            inValue.Body = new UnRegisterUpdateEmailRequestBody();
            inValue.Body.ProductID = ProductID;
            inValue.Body.Email = Email;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).UnRegisterUpdateEmailAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LogUpdateActionDownloadResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.LogUpdateActionDownloadAsync(LogUpdateActionDownloadRequest request) {
            return base.Channel.LogUpdateActionDownloadAsync(request);
        }
        
        public System.Threading.Tasks.Task<LogUpdateActionDownloadResponse> LogUpdateActionDownloadAsync(string Enc_ProductID, string Enc_LicNo, string Enc_DownloadedVersion, string Enc_HardwareID) {
            LogUpdateActionDownloadRequest inValue = new LogUpdateActionDownloadRequest();
            inValue.Body = new LogUpdateActionDownloadRequestBody();
            inValue.Body.Enc_ProductID = Enc_ProductID;
            inValue.Body.Enc_LicNo = Enc_LicNo;
            inValue.Body.Enc_DownloadedVersion = Enc_DownloadedVersion;
            inValue.Body.Enc_HardwareID = Enc_HardwareID;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).LogUpdateActionDownloadAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LogUpdateActionInstalledResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.LogUpdateActionInstalledAsync(LogUpdateActionInstalledRequest request) {
            return base.Channel.LogUpdateActionInstalledAsync(request);
        }
        
        public System.Threading.Tasks.Task<LogUpdateActionInstalledResponse> LogUpdateActionInstalledAsync(string Enc_ProductID, string Enc_LicNo, string Enc_InstalledVersion, string Enc_HardwareID) {
            LogUpdateActionInstalledRequest inValue = new LogUpdateActionInstalledRequest();
            inValue.Body = new LogUpdateActionInstalledRequestBody();
            inValue.Body.Enc_ProductID = Enc_ProductID;
            inValue.Body.Enc_LicNo = Enc_LicNo;
            inValue.Body.Enc_InstalledVersion = Enc_InstalledVersion;
            inValue.Body.Enc_HardwareID = Enc_HardwareID;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).LogUpdateActionInstalledAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<LogUpdateActionInstallErrorResponse> OnlineUpdateService.OnlineUpdateWebServiceSoap.LogUpdateActionInstallErrorAsync(LogUpdateActionInstallErrorRequest request) {
            return base.Channel.LogUpdateActionInstallErrorAsync(request);
        }
        
        public System.Threading.Tasks.Task<LogUpdateActionInstallErrorResponse> LogUpdateActionInstallErrorAsync(string Enc_ProductID, string Enc_LicNo, string Enc_InstalledVersion, string Enc_HardwareID, string Enc_LogFileContent) {
            LogUpdateActionInstallErrorRequest inValue = new LogUpdateActionInstallErrorRequest();
            inValue.Body = new LogUpdateActionInstallErrorRequestBody();
            inValue.Body.Enc_ProductID = Enc_ProductID;
            inValue.Body.Enc_LicNo = Enc_LicNo;
            inValue.Body.Enc_InstalledVersion = Enc_InstalledVersion;
            inValue.Body.Enc_HardwareID = Enc_HardwareID;
            inValue.Body.Enc_LogFileContent = Enc_LogFileContent;
            return ((OnlineUpdateService.OnlineUpdateWebServiceSoap)(this)).LogUpdateActionInstallErrorAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.OnlineUpdateWebServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.OnlineUpdateWebServiceSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpsTransportBindingElement httpsBindingElement = new System.ServiceModel.Channels.HttpsTransportBindingElement();
                httpsBindingElement.AllowCookies = true;
                httpsBindingElement.MaxBufferSize = int.MaxValue;
                httpsBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpsBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.OnlineUpdateWebServiceSoap)) {
                return new System.ServiceModel.EndpointAddress("https://update.vendor.example/OnlineUpdate/OnlineUpdateWebService.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.OnlineUpdateWebServiceSoap12)) {
                return new System.ServiceModel.EndpointAddress("https://update.vendor.example/OnlineUpdate/OnlineUpdateWebService.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        public enum EndpointConfiguration {
            
            OnlineUpdateWebServiceSoap,
            
            OnlineUpdateWebServiceSoap12,
        }
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://vendor.example/OnlineUpdate", ConfigurationName="OnlineUpdateService.OnlineUpdateWebServiceSoap")]
    public interface OnlineUpdateWebServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/CheckConnection", ReplyAction="*")]
        System.Threading.Tasks.Task<int> CheckConnectionAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/GetOnlineUpdateInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOnlineUpdateInfoResponse> GetOnlineUpdateInfoAsync(GetOnlineUpdateInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/GetOnlineUpdateInfoLegacy", ReplyAction="*")]
        System.Threading.Tasks.Task<GetOnlineUpdateInfoLegacyResponse> GetOnlineUpdateInfoLegacyAsync(GetOnlineUpdateInfoLegacyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/RegisterUpdateEmail", ReplyAction="*")]
        System.Threading.Tasks.Task<RegisterUpdateEmailResponse> RegisterUpdateEmailAsync(RegisterUpdateEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/UnRegisterUpdateEmail", ReplyAction="*")]
        System.Threading.Tasks.Task<UnRegisterUpdateEmailResponse> UnRegisterUpdateEmailAsync(UnRegisterUpdateEmailRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/LogUpdateActionDownload", ReplyAction="*")]
        System.Threading.Tasks.Task<LogUpdateActionDownloadResponse> LogUpdateActionDownloadAsync(LogUpdateActionDownloadRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/LogUpdateActionInstalled", ReplyAction="*")]
        System.Threading.Tasks.Task<LogUpdateActionInstalledResponse> LogUpdateActionInstalledAsync(LogUpdateActionInstalledRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://vendor.example/OnlineUpdate/LogUpdateActionInstallError", ReplyAction="*")]
        System.Threading.Tasks.Task<LogUpdateActionInstallErrorResponse> LogUpdateActionInstallErrorAsync(LogUpdateActionInstallErrorRequest request);
    }
}
