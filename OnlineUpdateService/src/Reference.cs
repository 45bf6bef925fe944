namespace OnlineUpdateService
{
  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class GetOnlineUpdateInfoRequest
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnlineUpdateInfo", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public GetOnlineUpdateInfoRequestBody Body;

    public GetOnlineUpdateInfoRequest()
    {
    }

    public GetOnlineUpdateInfoRequest(GetOnlineUpdateInfoRequestBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class GetOnlineUpdateInfoRequestBody
  {
    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 0)]
    public string ProductID;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 1)]
    public string LicNo;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 2)]
    public string ClientVersion;

    public GetOnlineUpdateInfoRequestBody()
    {
    }

    public GetOnlineUpdateInfoRequestBody(string ProductID, string LicNo, string ClientVersion)
    {
      this.ProductID = ProductID;
      this.LicNo = LicNo;
      this.ClientVersion = ClientVersion;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class GetOnlineUpdateInfoResponse
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnlineUpdateInfoResponse", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public GetOnlineUpdateInfoResponseBody Body;

    public GetOnlineUpdateInfoResponse()
    {
    }

    public GetOnlineUpdateInfoResponse(GetOnlineUpdateInfoResponseBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class GetOnlineUpdateInfoResponseBody
  {
    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 0)]
    public string GetOnlineUpdateInfoResult;

    public GetOnlineUpdateInfoResponseBody()
    {
    }

    public GetOnlineUpdateInfoResponseBody(string GetOnlineUpdateInfoResult)
    {
      this.GetOnlineUpdateInfoResult = GetOnlineUpdateInfoResult;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class GetOnlineUpdateInfoLegacyRequest
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnlineUpdateInfoLegacy", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public GetOnlineUpdateInfoLegacyRequestBody Body;

    public GetOnlineUpdateInfoLegacyRequest()
    {
    }

    public GetOnlineUpdateInfoLegacyRequest(GetOnlineUpdateInfoLegacyRequestBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class GetOnlineUpdateInfoLegacyRequestBody
  {
    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 0)]
    public string Enc_ProductID;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 1)]
    public string Enc_LicNo;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 2)]
    public string Enc_ClientVersion;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 3)]
    public string Enc_Language;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 4)]
    public string Enc_HardwareID;

    public GetOnlineUpdateInfoLegacyRequestBody()
    {
    }

    public GetOnlineUpdateInfoLegacyRequestBody(string Enc_ProductID, string Enc_LicNo, string Enc_ClientVersion, string Enc_Language, string Enc_HardwareID)
    {
      this.Enc_ProductID = Enc_ProductID;
      this.Enc_LicNo = Enc_LicNo;
      this.Enc_ClientVersion = Enc_ClientVersion;
      this.Enc_Language = Enc_Language;
      this.Enc_HardwareID = Enc_HardwareID;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class GetOnlineUpdateInfoLegacyResponse
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "GetOnlineUpdateInfoLegacyResponse", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public GetOnlineUpdateInfoLegacyResponseBody Body;

    public GetOnlineUpdateInfoLegacyResponse()
    {
    }

    public GetOnlineUpdateInfoLegacyResponse(GetOnlineUpdateInfoLegacyResponseBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class GetOnlineUpdateInfoLegacyResponseBody
  {
    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 0)]
    public string Enc_return;

    public GetOnlineUpdateInfoLegacyResponseBody()
    {
    }

    public GetOnlineUpdateInfoLegacyResponseBody(string Enc_return)
    {
      this.Enc_return = Enc_return;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class RegisterUpdateEmailRequest
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "RegisterUpdateEmail", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public RegisterUpdateEmailRequestBody Body;

    public RegisterUpdateEmailRequest()
    {
    }

    public RegisterUpdateEmailRequest(RegisterUpdateEmailRequestBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class RegisterUpdateEmailRequestBody
  {
    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 0)]
    public string ProductID;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 1)]
    public string Email;

    public RegisterUpdateEmailRequestBody()
    {
    }

    public RegisterUpdateEmailRequestBody(string ProductID, string Email)
    {
      this.ProductID = ProductID;
      this.Email = Email;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class RegisterUpdateEmailResponse
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "RegisterUpdateEmailResponse", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public RegisterUpdateEmailResponseBody Body;

    public RegisterUpdateEmailResponse()
    {
    }

    public RegisterUpdateEmailResponse(RegisterUpdateEmailResponseBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class RegisterUpdateEmailResponseBody
  {
    [System.Runtime.Serialization.DataMember(Order = 0)]
    public bool RegisterUpdateEmailResult;

    public RegisterUpdateEmailResponseBody()
    {
    }

    public RegisterUpdateEmailResponseBody(bool RegisterUpdateEmailResult)
    {
      this.RegisterUpdateEmailResult = RegisterUpdateEmailResult;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class UnRegisterUpdateEmailRequest
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "UnRegisterUpdateEmail", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public UnRegisterUpdateEmailRequestBody Body;

    public UnRegisterUpdateEmailRequest()
    {
    }

    public UnRegisterUpdateEmailRequest(UnRegisterUpdateEmailRequestBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class UnRegisterUpdateEmailRequestBody
  {
    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 0)]
    public string ProductID;

    [System.Runtime.Serialization.DataMember(EmitDefaultValue = false, Order = 1)]
    public string Email;

    public UnRegisterUpdateEmailRequestBody()
    {
    }

    public UnRegisterUpdateEmailRequestBody(string ProductID, string Email)
    {
      this.ProductID = ProductID;
      this.Email = Email;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class UnRegisterUpdateEmailResponse
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "UnRegisterUpdateEmailResponse", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public UnRegisterUpdateEmailResponseBody Body;

    public UnRegisterUpdateEmailResponse()
    {
    }

    public UnRegisterUpdateEmailResponse(UnRegisterUpdateEmailResponseBody Body)
    {
      this.Body = Body;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.Runtime.Serialization.DataContract(Namespace = "https://renronia.de/OnlineUpdate")]
  public class UnRegisterUpdateEmailResponseBody
  {
    [System.Runtime.Serialization.DataMember(Order = 0)]
    public bool UnRegisterUpdateEmailResult;

    public UnRegisterUpdateEmailResponseBody()
    {
    }

    public UnRegisterUpdateEmailResponseBody(bool UnRegisterUpdateEmailResult)
    {
      this.UnRegisterUpdateEmailResult = UnRegisterUpdateEmailResult;
    }
  }

  [System.Diagnostics.DebuggerStepThrough]
  [System.CodeDom.Compiler.GeneratedCode("dotnet-svcutil", "1.0.0.1")]
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
  [System.ServiceModel.MessageContractAttribute(IsWrapped = false)]
  public class LogUpdateActionDownloadRequest
  {
    [System.ServiceModel.MessageBodyMemberAttribute(Name = "LogUpdateActionDownload", Namespace = "https://renronia.de/OnlineUpdate", Order = 0)]
    public LogUpdateActionDownloadRequestBody Body;

    public LogUpdateActionDownloadRequest()
    {
    }

    public LogUpdateActionDownloadRequest(LogUpdateActionDownloadRequestBody Body)
    {
      this.Body = Body;
    }
  }
}
