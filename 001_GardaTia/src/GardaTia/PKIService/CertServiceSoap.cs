using System.Threading.Tasks;

namespace GardaTia.PKIService
{
    [System.CodeDom.Compiler.GeneratedCode("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContract(Namespace = "http://devicevendor.example/", ConfigurationName = "GardaTia.PKIService.CertServiceSoap")]
    public interface CertServiceSoap
    {
        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/AuthenticateUser", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<AuthenticateUserResponse> AuthenticateUserAsync(AuthenticateUserRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/DeviceTokenRequestLog", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<DeviceTokenRequestLogResponse> DeviceTokenRequestLogAsync(DeviceTokenRequestLogRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/UpdateStackCert", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<UpdateStackCertResponse> UpdateStackCertAsync(UpdateStackCertRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/Signing", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<SigningResponse> SigningAsync(SigningRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/DeviceClientCerts", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<DeviceClientCertsResponse> DeviceClientCertsAsync(DeviceClientCertsRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/SigningSingleCert", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<SigningSingleCertResponse> SigningSingleCertAsync(SigningSingleCertRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/SigningSingleCertClient", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<SigningSingleCertClientResponse> SigningSingleCertClientAsync(SigningSingleCertClientRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/DataSignature", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<DataSignatureResponse> DataSignatureAsync(DataSignatureRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/FWCodeSigning", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<FWCodeSigningResponse> FWCodeSigningAsync(FWCodeSigningRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/MFGCommandSigning", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<MFGCommandSigningResponse> MFGCommandSigningAsync(MFGCommandSigningRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/MSGSigning", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<MSGSigningResponse> MSGSigningAsync(MSGSigningRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/ApplicationAuthSigning", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<ApplicationAuthSigningResponse> ApplicationAuthSigningAsync(ApplicationAuthSigningRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/DeviceCACertList", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<DeviceCACertListResponse> DeviceCACertListAsync(DeviceCACertListRequest request);

        [System.ServiceModel.OperationContract(Action = "http://devicevendor.example/ProductModelList", ReplyAction = "*")]
        [System.ServiceModel.XmlSerializerFormat(SupportFaults = true)]
        Task<ProductModelListResponse> ProductModelListAsync(ProductModelListRequest request);
    }
}
