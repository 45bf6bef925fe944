namespace OnlineUpdateService {
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://vendor.example/OnlineUpdate")]
    public class LogUpdateActionDownloadRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Enc_ProductID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Enc_LicNo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Enc_DownloadedVersion;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Enc_HardwareID;
        
        public LogUpdateActionDownloadRequestBody() {
        }
        
        public LogUpdateActionDownloadRequestBody(string Enc_ProductID, string Enc_LicNo, string Enc_DownloadedVersion, string Enc_HardwareID) {
            this.Enc_ProductID = Enc_ProductID;
            this.Enc_LicNo = Enc_LicNo;
            this.Enc_DownloadedVersion = Enc_DownloadedVersion;
            this.Enc_HardwareID = Enc_HardwareID;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogUpdateActionDownloadResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogUpdateActionDownloadResponse", Namespace="https://vendor.example/OnlineUpdate", Order=0)]
        public LogUpdateActionDownloadResponseBody Body;
        
        public LogUpdateActionDownloadResponse() {
        }
        
        public LogUpdateActionDownloadResponse(LogUpdateActionDownloadResponseBody Body) {
            this.Body = Body;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://vendor.example/OnlineUpdate")]
    public class LogUpdateActionDownloadResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool LogUpdateActionDownloadResult;
        
        public LogUpdateActionDownloadResponseBody() {
        }
        
        public LogUpdateActionDownloadResponseBody(bool LogUpdateActionDownloadResult) {
            this.LogUpdateActionDownloadResult = LogUpdateActionDownloadResult;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogUpdateActionInstalledRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogUpdateActionInstalled", Namespace="https://vendor.example/OnlineUpdate", Order=0)]
        public LogUpdateActionInstalledRequestBody Body;
        
        public LogUpdateActionInstalledRequest() {
        }
        
        public LogUpdateActionInstalledRequest(LogUpdateActionInstalledRequestBody Body) {
            this.Body = Body;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://vendor.example/OnlineUpdate")]
    public class LogUpdateActionInstalledRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Enc_ProductID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Enc_LicNo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Enc_InstalledVersion;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Enc_HardwareID;
        
        public LogUpdateActionInstalledRequestBody() {
        }
        
        public LogUpdateActionInstalledRequestBody(string Enc_ProductID, string Enc_LicNo, string Enc_InstalledVersion, string Enc_HardwareID) {
            this.Enc_ProductID = Enc_ProductID;
            this.Enc_LicNo = Enc_LicNo;
            this.Enc_InstalledVersion = Enc_InstalledVersion;
            this.Enc_HardwareID = Enc_HardwareID;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogUpdateActionInstalledResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogUpdateActionInstalledResponse", Namespace="https://vendor.example/OnlineUpdate", Order=0)]
        public LogUpdateActionInstalledResponseBody Body;
        
        public LogUpdateActionInstalledResponse() {
        }
        
        public LogUpdateActionInstalledResponse(LogUpdateActionInstalledResponseBody Body) {
            this.Body = Body;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://vendor.example/OnlineUpdate")]
    public class LogUpdateActionInstalledResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public bool LogUpdateActionInstalledResult;
        
        public LogUpdateActionInstalledResponseBody() {
        }
        
        public LogUpdateActionInstalledResponseBody(bool LogUpdateActionInstalledResult) {
            this.LogUpdateActionInstalledResult = LogUpdateActionInstalledResult;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogUpdateActionInstallErrorRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogUpdateActionInstallError", Namespace="https://vendor.example/OnlineUpdate", Order=0)]
        public LogUpdateActionInstallErrorRequestBody Body;
        
        public LogUpdateActionInstallErrorRequest() {
        }
        
        public LogUpdateActionInstallErrorRequest(LogUpdateActionInstallErrorRequestBody Body) {
            this.Body = Body;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="https://vendor.example/OnlineUpdate")]
    public class LogUpdateActionInstallErrorRequestBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string Enc_ProductID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string Enc_LicNo;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string Enc_InstalledVersion;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string Enc_HardwareID;
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string Enc_LogFileContent;
        
        public LogUpdateActionInstallErrorRequestBody() {
        }
        
        public LogUpdateActionInstallErrorRequestBody(string Enc_ProductID, string Enc_LicNo, string Enc_InstalledVersion, string Enc_HardwareID, string Enc_LogFileContent) {
            this.Enc_ProductID = Enc_ProductID;
            this.Enc_LicNo = Enc_LicNo;
            this.Enc_InstalledVersion = Enc_InstalledVersion;
            this.Enc_HardwareID = Enc_HardwareID;
            this.Enc_LogFileContent = Enc_LogFileContent;
        }
    }
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("dotnet-svcutil", "1.0.0.1")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogUpdateActionInstallErrorResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogUpdateActionInstallErrorResponse", Namespace="https://vendor.example/OnlineUpdate", Order=0)]
        public LogUpdateActionInstallErrorResponseBody Body;
        
        public LogUpdateActionInstallErrorResponse() {
        }
        
        public LogUpdateActionInstallErrorResponse(LogUpdateActionInstallErrorResponseBody Body) {
            this.Body = Body;
        }
    }
}
