    #pragma warning disable 1591

namespace GardaTia.PKIService {
    using System;



    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://devicevendor.example/", ConfigurationName="GardaTia.PKIService.CertServiceSoap")]
    public interface CertServiceSoap {
        
        // CODEGEN: Generating message contract since the operation AuthenticateUser is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/AuthenticateUser", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.AuthenticateUserResponse> AuthenticateUserAsync(GardaTia.PKIService2.AuthenticateUserRequest request);
        
        // CODEGEN: Generating message contract since the operation DeviceTokenRequestLog is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/DeviceTokenRequestLog", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceTokenRequestLogResponse> DeviceTokenRequestLogAsync(GardaTia.PKIService2.DeviceTokenRequestLogRequest request);
        
        // CODEGEN: Generating message contract since the operation UpdateStackCert is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/UpdateStackCert", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.UpdateStackCertResponse> UpdateStackCertAsync(GardaTia.PKIService2.UpdateStackCertRequest request);
        
        // CODEGEN: Generating message contract since the operation Signing is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/Signing", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.SigningResponse> SigningAsync(GardaTia.PKIService2.SigningRequest request);
        
        // CODEGEN: Generating message contract since the operation DeviceClientCerts is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/DeviceClientCerts", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceClientCertsResponse> DeviceClientCertsAsync(GardaTia.PKIService2.DeviceClientCertsRequest request);
        
        // CODEGEN: Generating message contract since the operation SigningSingleCert is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/SigningSingleCert", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.SigningSingleCertResponse> SigningSingleCertAsync(GardaTia.PKIService2.SigningSingleCertRequest request);
        
        // CODEGEN: Generating message contract since the operation SigningSingleCertClient is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/SigningSingleCertClient", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.SigningSingleCertClientResponse> SigningSingleCertClientAsync(GardaTia.PKIService2.SigningSingleCertClientRequest request);
        
        // CODEGEN: Generating message contract since the operation DataSignature is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/DataSignature", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DataSignatureResponse> DataSignatureAsync(GardaTia.PKIService2.DataSignatureRequest request);
        
        // CODEGEN: Generating message contract since the operation FWCodeSigning is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/FWCodeSigning", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.FWCodeSigningResponse> FWCodeSigningAsync(GardaTia.PKIService2.FWCodeSigningRequest request);
        
        // CODEGEN: Generating message contract since the operation MFGCommandSigning is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/MFGCommandSigning", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.MFGCommandSigningResponse> MFGCommandSigningAsync(GardaTia.PKIService2.MFGCommandSigningRequest request);
        
        // CODEGEN: Generating message contract since the operation MSGSigning is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/MSGSigning", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.MSGSigningResponse> MSGSigningAsync(GardaTia.PKIService2.MSGSigningRequest request);
        
        // CODEGEN: Generating message contract since the operation ApplicationAuthSigning is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/ApplicationAuthSigning", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.ApplicationAuthSigningResponse> ApplicationAuthSigningAsync(GardaTia.PKIService2.ApplicationAuthSigningRequest request);
        
        // CODEGEN: Generating message contract since the operation DeviceCACertList is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/DeviceCACertList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceCACertListResponse> DeviceCACertListAsync(GardaTia.PKIService2.DeviceCACertListRequest request);
        
        // CODEGEN: Generating message contract since the operation ProductModelList is neither RPC nor document wrapped.
        [System.ServiceModel.OperationContractAttribute(Action="http://devicevendor.example/ProductModelList", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.ProductModelListResponse> ProductModelListAsync(GardaTia.PKIService2.ProductModelListRequest request);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    public interface CertServiceSoapChannel : CertServiceSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThrough()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    public class CertServiceSoapClient : System.ServiceModel.ClientBase<CertServiceSoap>, CertServiceSoap {

        public enum EndpointConfiguration
        {
            CertServiceSoap,
            CertServiceSoap12,
        }

        public CertServiceSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(CertServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), CertServiceSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public CertServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(CertServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public CertServiceSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(CertServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public CertServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.AuthenticateUserResponse> CertServiceSoap.AuthenticateUserAsync(GardaTia.PKIService2.AuthenticateUserRequest request) {
            return base.Channel.AuthenticateUserAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.AuthenticateUserResponse> AuthenticateUserAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.AuthenticateUserRequest inValue = new GardaTia.PKIService2.AuthenticateUserRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).AuthenticateUserAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceTokenRequestLogResponse> CertServiceSoap.DeviceTokenRequestLogAsync(GardaTia.PKIService2.DeviceTokenRequestLogRequest request) {
            return base.Channel.DeviceTokenRequestLogAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceTokenRequestLogResponse> DeviceTokenRequestLogAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.DeviceTokenRequestLogRequest inValue = new GardaTia.PKIService2.DeviceTokenRequestLogRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).DeviceTokenRequestLogAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.UpdateStackCertResponse> CertServiceSoap.UpdateStackCertAsync(GardaTia.PKIService2.UpdateStackCertRequest request) {
            return base.Channel.UpdateStackCertAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.UpdateStackCertResponse> UpdateStackCertAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.UpdateStackCertRequest inValue = new GardaTia.PKIService2.UpdateStackCertRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).UpdateStackCertAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.SigningResponse> CertServiceSoap.SigningAsync(GardaTia.PKIService2.SigningRequest request) {
            return base.Channel.SigningAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.SigningResponse> SigningAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            GardaTia.PKIService2.SigningRequest inValue = new GardaTia.PKIService2.SigningRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            inValue._fileContents = _fileContents;
            return ((CertServiceSoap)(this)).SigningAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceClientCertsResponse> CertServiceSoap.DeviceClientCertsAsync(GardaTia.PKIService2.DeviceClientCertsRequest request) {
            return base.Channel.DeviceClientCertsAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceClientCertsResponse> DeviceClientCertsAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.DeviceClientCertsRequest inValue = new GardaTia.PKIService2.DeviceClientCertsRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).DeviceClientCertsAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.SigningSingleCertResponse> CertServiceSoap.SigningSingleCertAsync(GardaTia.PKIService2.SigningSingleCertRequest request) {
            return base.Channel.SigningSingleCertAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.SigningSingleCertResponse> SigningSingleCertAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            GardaTia.PKIService2.SigningSingleCertRequest inValue = new GardaTia.PKIService2.SigningSingleCertRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            inValue._fileContents = _fileContents;
            return ((CertServiceSoap)(this)).SigningSingleCertAsync(inValue);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.SigningSingleCertClientResponse> CertServiceSoap.SigningSingleCertClientAsync(GardaTia.PKIService2.SigningSingleCertClientRequest request) {
            return base.Channel.SigningSingleCertClientAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.SigningSingleCertClientResponse> SigningSingleCertClientAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            GardaTia.PKIService2.SigningSingleCertClientRequest inValue = new GardaTia.PKIService2.SigningSingleCertClientRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            inValue._fileContents = _fileContents;
            return ((CertServiceSoap)(this)).SigningSingleCertClientAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DataSignatureResponse> CertServiceSoap.DataSignatureAsync(GardaTia.PKIService2.DataSignatureRequest request) {
            return base.Channel.DataSignatureAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.DataSignatureResponse> DataSignatureAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.DataSignatureRequest inValue = new GardaTia.PKIService2.DataSignatureRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).DataSignatureAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.FWCodeSigningResponse> CertServiceSoap.FWCodeSigningAsync(GardaTia.PKIService2.FWCodeSigningRequest request) {
            return base.Channel.FWCodeSigningAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.FWCodeSigningResponse> FWCodeSigningAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.FWCodeSigningRequest inValue = new GardaTia.PKIService2.FWCodeSigningRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).FWCodeSigningAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.MFGCommandSigningResponse> CertServiceSoap.MFGCommandSigningAsync(GardaTia.PKIService2.MFGCommandSigningRequest request) {
            return base.Channel.MFGCommandSigningAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.MFGCommandSigningResponse> MFGCommandSigningAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.MFGCommandSigningRequest inValue = new GardaTia.PKIService2.MFGCommandSigningRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).MFGCommandSigningAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.MSGSigningResponse> CertServiceSoap.MSGSigningAsync(GardaTia.PKIService2.MSGSigningRequest request) {
            return base.Channel.MSGSigningAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.MSGSigningResponse> MSGSigningAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.MSGSigningRequest inValue = new GardaTia.PKIService2.MSGSigningRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).MSGSigningAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.ApplicationAuthSigningResponse> CertServiceSoap.ApplicationAuthSigningAsync(GardaTia.PKIService2.ApplicationAuthSigningRequest request) {
            return base.Channel.ApplicationAuthSigningAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.ApplicationAuthSigningResponse> ApplicationAuthSigningAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.ApplicationAuthSigningRequest inValue = new GardaTia.PKIService2.ApplicationAuthSigningRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).ApplicationAuthSigningAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceCACertListResponse> CertServiceSoap.DeviceCACertListAsync(GardaTia.PKIService2.DeviceCACertListRequest request) {
            return base.Channel.DeviceCACertListAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.DeviceCACertListResponse> DeviceCACertListAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            GardaTia.PKIService2.DeviceCACertListRequest inValue = new GardaTia.PKIService2.DeviceCACertListRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            return ((CertServiceSoap)(this)).DeviceCACertListAsync(inValue);
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<GardaTia.PKIService2.ProductModelListResponse> CertServiceSoap.ProductModelListAsync(GardaTia.PKIService2.ProductModelListRequest request) {
            return base.Channel.ProductModelListAsync(request);
        }
        
        public System.Threading.Tasks.Task<GardaTia.PKIService2.ProductModelListResponse> ProductModelListAsync(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            GardaTia.PKIService2.ProductModelListRequest inValue = new GardaTia.PKIService2.ProductModelListRequest();
            inValue.SecuredWebServiceHeader = SecuredWebServiceHeader;
            inValue._fileContents = _fileContents;
            return ((CertServiceSoap)(this)).ProductModelListAsync(inValue);
        }
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.CertServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.CertServiceSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = new System.ServiceModel.Channels.HttpTransportBindingElement();
                httpBindingElement.AllowCookies = true;
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.CertServiceSoap)) {
                return new System.ServiceModel.EndpointAddress("http://demo.certservice.example:4001/CertService.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.CertServiceSoap12)) {
                return new System.ServiceModel.EndpointAddress("http://demo.certservice.example:4001/CertService.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
    }
}
#pragma warning restore 1591
