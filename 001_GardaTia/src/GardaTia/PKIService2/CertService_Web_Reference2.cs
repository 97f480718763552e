    #pragma warning disable 1591

namespace GardaTia.PKIService2 {
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://idtechproducts.com/")]
    public class SecuredWebServiceHeader {
        
        private string usernameField;
        
        private string passwordField;
        
        private string deviceSerialNumberField;
        
        private string certSerialNumberField;
        
        private string productNameField;
        
        private string modelNumberField;
        
        private string authenticatedTokenField;
        
        private string dataContentField;
        
        private string echoMsgField;

        private string isTobeHashedField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Username {
            get {
                return this.usernameField;
            }
            set {
                this.usernameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string DeviceSerialNumber {
            get {
                return this.deviceSerialNumberField;
            }
            set {
                this.deviceSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string CertSerialNumber {
            get {
                return this.certSerialNumberField;
            }
            set {
                this.certSerialNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string ProductName {
            get {
                return this.productNameField;
            }
            set {
                this.productNameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string ModelNumber {
            get {
                return this.modelNumberField;
            }
            set {
                this.modelNumberField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string AuthenticatedToken {
            get {
                return this.authenticatedTokenField;
            }
            set {
                this.authenticatedTokenField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string DataContent {
            get {
                return this.dataContentField;
            }
            set {
                this.dataContentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string EchoMsg {
            get {
                return this.echoMsgField;
            }
            set {
                this.echoMsgField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string IsTobeHashed {
            get {
                return this.isTobeHashedField;
            }
            set {
                this.isTobeHashedField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AuthenticateUser", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class AuthenticateUserRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        public AuthenticateUserRequest() {
        }
        
        public AuthenticateUserRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="AuthenticateUserResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class AuthenticateUserResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string AuthenticateUserResult;
        
        public AuthenticateUserResponse() {
        }
        
        public AuthenticateUserResponse(string AuthenticateUserResult) {
            this.AuthenticateUserResult = AuthenticateUserResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeviceTokenRequestLog", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class DeviceTokenRequestLogRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        public DeviceTokenRequestLogRequest() {
        }
        
        public DeviceTokenRequestLogRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeviceTokenRequestLogResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class DeviceTokenRequestLogResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string DeviceTokenRequestLogResult;
        
        public DeviceTokenRequestLogResponse() {
        }
        
        public DeviceTokenRequestLogResponse(string DeviceTokenRequestLogResult) {
            this.DeviceTokenRequestLogResult = DeviceTokenRequestLogResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateStackCert", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class UpdateStackCertRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        public UpdateStackCertRequest() {
        }
        
        public UpdateStackCertRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="UpdateStackCertResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class UpdateStackCertResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string UpdateStackCertResult;
        
        public UpdateStackCertResponse() {
        }
        
        public UpdateStackCertResponse(string UpdateStackCertResult) {
            this.UpdateStackCertResult = UpdateStackCertResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="Signing", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class SigningRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string _fileContents;
        
        public SigningRequest() {
        }
        
        public SigningRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
            this._fileContents = _fileContents;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SigningResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class SigningResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string SigningResult;
        
        public SigningResponse() {
        }
        
        public SigningResponse(string SigningResult) {
            this.SigningResult = SigningResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeviceClientCerts", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class DeviceClientCertsRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        public DeviceClientCertsRequest() {
        }
        
        public DeviceClientCertsRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DeviceClientCertsResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class DeviceClientCertsResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string DeviceClientCertsResult;
        
        public DeviceClientCertsResponse() {
        }
        
        public DeviceClientCertsResponse(string DeviceClientCertsResult) {
            this.DeviceClientCertsResult = DeviceClientCertsResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SigningSingleCert", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class SigningSingleCertRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string _fileContents;
        
        public SigningSingleCertRequest() {
        }
        
        public SigningSingleCertRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
            this._fileContents = _fileContents;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SigningSingleCertResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class SigningSingleCertResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string SigningSingleCertResult;
        
        public SigningSingleCertResponse() {
        }
        
        public SigningSingleCertResponse(string SigningSingleCertResult) {
            this.SigningSingleCertResult = SigningSingleCertResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SigningSingleCertClient", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class SigningSingleCertClientRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string _fileContents;
        
        public SigningSingleCertClientRequest() {
        }
        
        public SigningSingleCertClientRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader, string _fileContents) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
            this._fileContents = _fileContents;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="SigningSingleCertClientResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class SigningSingleCertClientResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string SigningSingleCertClientResult;
        
        public SigningSingleCertClientResponse() {
        }
        
        public SigningSingleCertClientResponse(string SigningSingleCertClientResult) {
            this.SigningSingleCertClientResult = SigningSingleCertClientResult;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DataSignature", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class DataSignatureRequest {
        
        /// <remarks/>
        [System.ServiceModel.MessageHeaderAttribute(Namespace="http://idtechproducts.com/")]
        public GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader;
        
        public DataSignatureRequest() {
        }
        
        public DataSignatureRequest(GardaTia.PKIService2.SecuredWebServiceHeader SecuredWebServiceHeader) {
            this.SecuredWebServiceHeader = SecuredWebServiceHeader;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.1")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="DataSignatureResponse", WrapperNamespace="http://idtechproducts.com/", IsWrapped=true)]
    public class DataSignatureResponse {
        
        /// <remarks/>
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://idtechproducts.com/", Order=0)]
        public string DataSignatureResult;
        
        public DataSignatureResponse() {
        }
        
        public DataSignatureResponse(string DataSignatureResult) {
            this.DataSignatureResult = DataSignatureResult;
        }
    }
}
#pragma warning restore 1591
