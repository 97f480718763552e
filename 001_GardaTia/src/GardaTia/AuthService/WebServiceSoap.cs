using System.Threading.Tasks;

namespace GardaTia.AuthService
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContract(Namespace = "http://devicevendor.example/", ConfigurationName = "GardaTia.AuthService.WebServiceSoap")]
    public interface WebServiceSoap
    {
        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/SecurityReset", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<SecurityResetResponse> SecurityResetAsync(SecurityResetRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/AuthenticateUser", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<AuthenticateUserResponse> AuthenticateUserAsync(AuthenticateUserRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/TestSecurityPassword", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<TestSecurityPasswordResponse> TestSecurityPasswordAsync(TestSecurityPasswordRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/GetProductModel", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<GetProductModelResponse> GetProductModelAsync(GetProductModelRequest request);
    }
}
