namespace AuthServiceEdge {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.3-preview3.21351.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="https://auth.example/Velmetor", ConfigurationName="AuthServiceEdge.VelmetorWebServiceEdgeSoap")]
    public interface VelmetorWebServiceEdgeSoap {
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="https://auth.example/Velmetor/Authenticate", ReplyAction="*")]
        System.Threading.Tasks.Task<AuthenticateResponse> AuthenticateAsync(AuthenticateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="https://auth.example/Velmetor/CheckConnection", ReplyAction="*")]
        System.Threading.Tasks.Task<long> CheckConnectionAsync();
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="https://auth.example/Velmetor/IsAllowed", ReplyAction="*")]
        System.Threading.Tasks.Task<IsAllowedResponse> IsAllowedAsync(IsAllowedRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="https://auth.example/Velmetor/IsAllowedZALNOMEX", ReplyAction="*")]
        System.Threading.Tasks.Task<IsAllowedZALNOMEXResponse> IsAllowedZALNOMEXAsync(IsAllowedZALNOMEXRequest request);
        
        // CODEGEN: Generating message contract since the operation has multiple return values.
        [System.ServiceModel.OperationContractAttribute(Action="https://auth.example/Velmetor/GetSurveryURL", ReplyAction="*")]
        System.Threading.Tasks.Task<GetSurveryURLResponse> GetSurveryURLAsync(GetSurveryURLRequest request);
    }
}
