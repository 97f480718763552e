using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaTia
{
    /// <summary>
    /// Provides methods to communicate with the MILAREX UniPay III device
    /// </summary>
    public sealed class IDT_UniPayIII
    {
        private static volatile IDT_UniPayIII sharedController;
        private static object syncRoot = new Object();
        /// <summary>
        /// If the MILAREX UniPay III device pairs to the application, the callback function is called and a connection is established.
        /// If the device unpairs from the application, the callback function is called and the connection is ended.
        /// </summary>
        /// <param name="my_Callback">Callback function with return string parameter</param>
        public static void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }
        private IDT_UniPayIII() { }
        /// <summary>
        /// Provides object instance of IDT_UniPayIII
        /// </summary>
        public static IDT_UniPayIII SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new IDT_UniPayIII();
                    }
                }
                IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();
                if (deviceType != IDT_DEVICE_Types.IDT_DEVICE_UNIPAY)
                {
                    if (!Profile.deviceIsInitialized(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        Profile.initializeDevice(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                        MilaRexComm comm = Profile.getComm(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                        if (comm.usb_LookForDevice(2765u, 13600u))
                        {
                            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                            IDT_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            if (!Profile.listenOnBackground(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY))
                                comm.Close();
                            else
                                comm.deviceConnected();
                            return sharedController;
                        }
                        Profile.closeDevice(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                    }
                    else
                    {
                        if (Profile.deviceIsInitialized(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                            IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_UNIPAY, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                    }
                }
                return sharedController;
            }
        }
        /// <summary>
        /// Retrieves the application version
        /// </summary>
        /// <returns>The SDK version</returns>
        public static string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }
        /// <summary>
        /// Get the MILAREX UniPay III firmware version
        /// </summary>
        /// <param name="response">The firmware version</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
        public RETURN_CODE device_getFirmwareVersion(ref string response) { return IDT_Device.SharedController.device_getFirmwareVersion(ref response); }
        /// <summary>
        /// Request that data be sent to or from the application
        /// </summary>
        /// <param name="cmd">Command request string</param>
        /// <param name="calcLRC">Whether or not to calculate the Longitudinal Redundancy Check, if this is false, or the command string contains ‘x’, do not use LRC; else use the device default setting</param>
        /// <param name="response">The the response</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response) { return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response); }
        /// <summary>
        /// Start reading for magnetic stripe data from the magnetic stripe reader
        /// </summary>
        /// <param name="timeout">Time value, in milliseconds, to start the stripe data method; if <= 0, start the stripe data method infinitely</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE msr_startMSRSwipe(int timeout) { return IDT_Device.SharedController.msr_startMSRSwipe(timeout); }
        /// <summary>
        /// Cancel reading for magnetic stripe data from magnetic stripe reader.
        /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE msr_cancelMSRSwipe() { return IDT_Device.SharedController.msr_cancelMSRSwipe(); }

	    /// <summary>
	    /// Whether or not to automatically authenticate the transaction according to the transaction data returned from the card reader.
	    /// If set to false, the application must call emv_authenticateTransaction(…). Default is true.
	    /// </summary>
        /// <param name="authenticate">Indicate whether or not to automatically authenticate the transaction</param>
	    public static void emv_autoAuthenticate(bool authenticate) { IDT_Device.emv_autoAuthenticate(authenticate); }
	    /// <summary>
	    /// Allow or disallow Fallback. If set to false, and if a card swipe fails, the EMV status EMV_STATUS_CODE_ERROR_TERMINATED will be returned.
	    /// If set to true, Fallback will occur and the status EMV_STATUS_CODE_ERROR_FALLBACK_SWIPE will be returned. Default is disabled (false).
	    /// </summary>
        /// <param name="allow">Whether or not to allow Fallback</param> 
	    public static void emv_allowFallback(bool allow) { IDT_Device.emv_allowFallback(allow); }
	    /// <summary>
        /// Requests device to cancel the current EMV transaction.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_cancelTransaction() { return IDT_Device.SharedController.emv_cancelTransaction(); }
	    /// <summary>
	    /// Requests device to cancel the current CTLS transaction.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_cancelTransaction() { return IDT_Device.SharedController.ctls_cancelTransaction(); }
	    /// <summary>
	    /// Starts the process of an EMV transaction.
	    /// </summary>
        /// <param name="amount">Transaction amount</param>
        /// <param name="amtOther">Other amount</param>
        /// <param name="exponent">Decimal position</param>
        /// <param name="type">Transaction type</param>
        /// <param name="timeout">The amount of time to wait for a card before it returns</param>
        /// <param name="tags">A string of BER-TLV tags followed by their corresponding values</param>
        /// <param name="forceOnline">Whether or not to set the transaction to online only</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline) { return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline); }
	    /// <summary>
	    /// Authenticate transaction based on data returned after contact or contactless card detection.
	    /// Block should be called only when emv_autoAuthenticate(…) is set to false. Updated TLV data must include the TLV data returned with Event.TransactionResult.
	    /// </summary>
        /// <param name="updatedTLV">Updated BER-TLV data after the contact or contactless card detection</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV) { return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV); }
	    /// <summary>
	    /// Starts the process of a contactless transaction.
	    /// </summary>
        /// <param name="amount">Transaction amount</param>
        /// <param name="amtOther">Other amount</param>
        /// <param name="exponent">Decimal position</param>
        /// <param name="type">Transaction type</param>
        /// <param name="timeout">The amount of time to wait for a card before it returns</param>
        /// <param name="tags">A string of BER-TLV tags followed by their corresponding values</param>
        /// <param name="forceOnline">Whether or not to set the transaction to online only</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline) { return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline); }
	    /// <summary>
	    /// Complete a contact or contactless transaction based on the authorization decision from the transaction host.
	    /// If authCode or iad are not set, pass null for these parameters.
	    /// </summary>
        /// <param name="commError">Whether there is a communication error between host and application</param>
        /// <param name="authCode">BER-TLV tags "0x8A" or "0x91" for authorization code (optional)</param>
        /// <param name="iad">BER-TLV tags "0xDF78" and "0x9F10" valid up to 32 bytes of EMV data (optional)</param>
        /// <param name="tlvScripts">BER-TLV tags "0x86", Issuer Script Template 1, and "0x72", Issuer Script Template 2 (optional)</param>
        /// <param name="tlv">Updated BER-TLV token returned with Event.TransactionResult and/or containing tags "0x91" and "0xDF76" (optional)</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv) { return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv); }
	    /// <summary>
	    /// Select screen option based on Event.LCDDisplay callback.
	    /// </summary>
        /// <param name="type">The select mode</param>
        /// <param name="selection">One based index corresponding to the list of options</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection) { return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection); }
	    /// <summary>
	    /// Enter PIN according to Event.PINKeypad callback; a PIN of null will invoke a PIN bypass; if the mode is EMV_ENCRYPTION_MODE_TDES, the PIN string must be 8 bytes; if the mode is EMV_ENCRYPTION_MODE_AES, the PIN string must be 16 bytes; a PIN string less than the required length will be padded with 0x00.
	    /// </summary>
        /// <param name="type">Encryption type; for TDES encryption, use EMV_ENCRYPTION_MODE_TDES, for AES encryption, use EMV_ENCRYPTION_MODE_AES</param>
        /// <param name="KSN">Key serial number returned from the Event.PINKeypad; the KSN must be 10 bytes</param>
        /// <param name="PIN">PIN data must be formatted as follows: 1 byte of PIN length, N digits of PIN with 0xFF padded to the end of 8 bytes</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN) { return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN); }
	    /// <summary>
	    /// Provide additional verification as part of the authentication process, only if the CAPK has magstripe limit specified;
	    /// If the authentication process already fails without MSR, do not call this API even if the CAPK has magstripe limit specified.
	    /// MSR data must contain tags "0x9F33" and "0x9F1F" valid up to 22 bytes of MSR track data.
	    /// </summary>
        /// <param name="MSR">BER-TLV data containing '9F33' and '9F1F' tags containing the magstripe track data</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_callbackResponseMSR(byte[] MSR) { return IDT_Device.SharedController.emv_callbackResponseMSR(MSR); }
	    /// <summary>
	    /// Get the EMV kernel check value in HEX format.
	    /// </summary>
        /// <param name="response">The the response</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_getEMVKernelCheckValue(ref string response) { return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response); }
	    /// <summary>
	    /// Get the configuration check value in HEX format.
	    /// </summary>
        /// <param name="response">The the response</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response) { return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response); }
	    /// <summary>
	    /// Get the EMV kernel library version in HEX format.
	    /// </summary>
        /// <param name="response">The the response</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_getEMVKernelVersion(ref string response) { return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response); }
	    /// <summary>
	    /// Retrieve transaction result data from the contact chip or contactless chip kernel; used for debugging purposes.
	    /// A tags parameter of null will retrieve all available tags; otherwise tags may contain a list of tags in BER-TLV format to retrieve.
	    /// </summary>
	    /// <param name="tags">A string of BER-TLV tags followed by their corresponding values</param>
        /// <param name="tlv">A string of BER-TLV data containing the response</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv) { return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv); }
	    /// <summary>
	    /// Remove contact chip EMV application such that emv_retrieveAIDList(…) returns 0 applications.
	    /// Default EMV applications are restored when all applications are removed or when emv_setApplicationData(…) is called.
	    /// </summary>
        /// <param name="AID">String representing the AID to remove in hex format</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_removeApplicationData(byte[] AID) { return IDT_Device.SharedController.emv_removeApplicationData(AID); }
	    /// <summary>
	    /// Remove contactless EMV application such that ctls_retrieveAIDList(…) returns 0 applications.
	    /// Default EMV applications are restored when all applications are removed or when ctls_setApplicationData(…) is called.
	    /// </summary>
        /// <param name="AID">Byte string representing the AID to remove in hex format</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_removeApplicationData(byte[] AID) { return IDT_Device.SharedController.ctls_removeApplicationData(AID); }
	    /// <summary>
	    /// Remove all contact chip EMV applications such that emv_retrieveAIDList(…) returns 0 applications.
	    /// Default EMV applications are restored when all applications are removed or when emv_setApplicationData(…) is called.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_removeAllApplicationData() { return IDT_Device.SharedController.emv_removeAllApplicationData(); }
	    /// <summary>
	    /// Remove all contactless EMV applications such that ctls_retrieveAIDList(…) returns 0 applications.
	    /// Default EMV applications are restored when all applications are removed or when ctls_setApplicationData(…) is called.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_removeAllApplicationData() { return IDT_Device.SharedController.ctls_removeAllApplicationData(); }
	    /// <summary>
	    /// Remove contact CAPK given BER-TLV data tags 9F06, DF05, and DF02.
	    /// </summary>
        /// <param name="capk">BER-TLV data containing tags 9F06, DF05, and DF02</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_removeCAPK(byte[] capk) { return IDT_Device.SharedController.emv_removeCAPK(capk); }
	    /// <summary>
	    /// Remove contactless CAPK given BER-TLV data tags 9F06, DF05, and DF02.
	    /// </summary>
        /// <param name="capk">BER-TLV data containing tags 9F06, DF05, and DF02</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_removeCAPK(byte[] capk) { return IDT_Device.SharedController.ctls_removeCAPK(capk); }
	    /// <summary>
	    /// Remove all contact CAPK previously stored such that emv_retrieveCAPKList(…) returns 0 keys.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_removeAllCAPK() { return IDT_Device.SharedController.emv_removeAllCAPK(); }
	    /// <summary>
	    /// Remove all contactless CAPK previously stored such that ctls_retrieveCAPKList(…) returns 0 keys.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_removeAllCAPK() { return IDT_Device.SharedController.ctls_removeAllCAPK(); }
	    /// <summary>
	    /// Remove the CRLs with the corresponding RID and index.
	    /// List should contain RID/index pairs of format: 5-byte RID followed by 1-byte index.
	    /// </summary>
        /// <param name="crlList">The list of CRLs to remove, containing 5-byte RIDs followed by 1-byte indices</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_removeCRL(byte[] crlList) { return IDT_Device.SharedController.emv_removeCRL(crlList); }
	    /// <summary>
	    /// Remove all of the CRLs.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_removeAllCRL() { return IDT_Device.SharedController.emv_removeAllCRL(); }
	    /// <summary>
	    /// Retrieve chip card EMV contact application data based on AID.
	    /// </summary>
        /// <param name="AID">Byte string representing the AID in hex format</param>
        /// <param name="tlv">Byte string representing AID name, version (TagName=0x9F06), and TLV data</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv) { return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv); }
	    /// <summary>
	    /// Retrieve chip card EMV contactless application data based on AID.
	    /// </summary>
        /// <param name="AID">Byte string representing the AID in hex format</param>
        /// <param name="tlv">Byte string representing AID name, version (TagName=0x9F06), and TLV data</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv) { return IDT_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv); }
	    /// <summary>
	    /// Retrieve supported contact AIDs.
	    /// </summary>
        /// <param name="response">List of AIDs representing the TagName(s)=0x9F06</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveAIDList(ref byte[][] response) { return IDT_Device.SharedController.emv_retrieveAIDList(ref response); } //array of AIDs representing the TagName(s)=0x9F06
	    /// <summary>
	    /// Retrieve supported contactless AIDs.
	    /// </summary>
        /// <param name="response">List of AIDs representing the TagName(s)=0x9F06</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response) { return IDT_Device.SharedController.ctls_retrieveAIDList(ref response); } //array of AIDs representing the TagName(s)=0x9F06
	    /// <summary>
	    /// Retrieve contact CA public key based on RID and index.
	    /// The key array must have a RID (AID) and a CA public key index.
	    /// </summary>
        /// <param name="capk">Byte string containing the RID(AID) and CA public key index</param>
        /// <param name="key">TLV data representing the key</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key) { return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key); }
	    /// <summary>
	    /// Retrieve contactless CA public key based on RID and index.
	    /// The key array must have a RID (AID) and a CA public key index.
	    /// </summary>
        /// <param name="capk">Byte string containing the RID(AID) and CA public key index</param>
        /// <param name="key">TLV data representing the key</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key) { return IDT_Device.SharedController.ctls_retrieveCAPK(capk, ref key); }
	    /// <summary>
	    /// Retrieve contact CA public keys.
	    /// </summary>
        /// <param name="keys">List of contact CA keys containing RID(AID), index, checksum, exponent, modulus, and hash</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys) { return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys); }
	    /// <summary>
	    /// Retrieve contactless CA public keys.
	    /// </summary>
        /// <param name="keys">List of contactless CA keys containing RID(AID), index, checksum, exponent, modulus, and hash</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys) { return IDT_Device.SharedController.ctls_retrieveCAPKList(ref keys); }
	    /// <summary>
	    /// Retrieve the CRLs.
	    /// </summary>
        /// <param name="list">The returned list of CRLs containing 5-byte RIDs followed by 1-byte indices</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveCRLList(ref byte[] list) { return IDT_Device.SharedController.emv_retrieveCRLList(ref list);	} 
	    /// <summary>
	    /// Retrieve contactless terminal data, which contains contactless configuration parameters common across various cards.
	    /// </summary>
        /// <param name="tlv">TLV data representing the terminal data</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv) { return IDT_Device.SharedController.ctls_retrieveTerminalData(ref tlv); }
	    /// <summary>
	    /// Retrieve contact chip terminal data, which contains chip card configuration parameters common across all contact chip cards.
	    /// </summary>
        /// <param name="tlv">TLV data representing the terminal data</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv) { return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv); }
	    /// <summary>
	    /// Add contact chip card AID and additional TLV chip card AID specific configuration parameters.
	    /// </summary>
        /// <param name="name">The name for the created AID configuration</param>
        /// <param name="tlv">Additional TLV chip card AID specific configuration parameters</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv) { return IDT_Device.SharedController.emv_setApplicationData(name, tlv); }
	    /// <summary>
	    /// Add contactless AID and additional TLV contactless AID specific configuration parameters.
	    /// </summary>
        /// <param name="name">The name for the created AID configuration</param>
        /// <param name="tlv">Additional TLV chip card AID specific configuration parameters</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_setApplicationData(byte[] name, byte[] tlv) { return IDT_Device.SharedController.ctls_setApplicationData(tlv); }
	    /// <summary>
	    /// Set contact chip CAPK.
	    /// </summary>
        /// <param name="key">TLV data representing the key</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_setCAPK(byte[] key) { return IDT_Device.SharedController.emv_setCAPK(key); }
	    /// <summary>
	    /// Set contactless CAPK.
	    /// </summary>
        /// <param name="key">TLV data for the contactless key</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_setCAPK(byte[] key) { return IDT_Device.SharedController.ctls_setCAPK(key); }
	    /// <summary>
	    /// Set the CRLs to include with authentication.
	    /// </summary>
        /// <param name="list">The list of CRLs</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_setCRL(byte[] list) { return IDT_Device.SharedController.emv_setCRL(list); }
	    /// <summary>
	    /// Set contact chip terminal data that contains card configuration parameters for all chip cards.
	    /// </summary>
        /// <param name="tlv">TLV configuration data for the chip card</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE emv_setTerminalData(byte[] tlv) { return IDT_Device.SharedController.emv_setTerminalData(tlv); }
	    /// <summary>
	    /// Set contactless terminal data that contains card configuration parameters for all contactless cards.
	    /// </summary>
        /// <param name="tlv">TLV configuration data for contactless cards</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
        public RETURN_CODE ctls_setTerminalData(byte[] tlv) { return IDT_Device.SharedController.ctls_setTerminalData(tlv); }

        /// <summary>
        /// Send device ping command to device.
        /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
        public RETURN_CODE device_pingDevice() { return IDT_Device.SharedController.device_pingDevice(); }
	    /// <summary>
	    /// Turn on device buzzer.
	    /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_buzzer() { return IDT_Device.SharedController.device_buzzer(); }
        /// <summary>
        /// Turn on device LED.
        /// </summary>
        /// <param name="indexLED">LED index</param>
        /// <param name="control">LED control</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_controlLED(byte indexLED, byte control) { return IDT_Device.SharedController.device_controlLED(indexLED, control, 500, 500); }
	    /// <summary>
	    /// Set pass through mode
	    /// </summary>
        /// <param name="on">Whether or not to set pass through mode</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_setPassThroughMode(bool on) { return IDT_Device.SharedController.device_setPassThroughMode(on); }
        /// <summary>
        /// Control contactless user interface response on device.
        /// </summary>
        /// <param name="values">Bitmask of byte containing user interface response values; see manual for list of possible bitmasks</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_controlUserInterface(byte[] values) { return IDT_Device.SharedController.device_controlUserInterface(values); }
        /// <summary>
        /// Send VIVOTech File command to device.
        /// </summary>
        /// <param name="command">Command index</param>
        /// <param name="subCommand">Subcommand index</param>
        /// <param name="data">Data sent to the device</param>
        /// <param name="response">Response returned from the device</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response) { return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response); }
        /// <summary>
        /// Get configuration data for a specified group.
        /// </summary>
        /// <param name="group">The group index to return</param>
        /// <param name="tlv">The group configuration data in BER-TLV format</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv) { return IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv); }
        /// <summary>
        /// Remove a contactless configuration group by ID.
        /// </summary>
        /// <param name="group">The group index to remove</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_removeConfigurationGroup(int group) { return IDT_Device.SharedController.ctls_removeConfigurationGroup(group); }
	    /// <summary>
	    /// Retrieve all the configuration groups
	    /// </summary>
	    /// <param name="response">All contactless configuration groups in BER-TLV format</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response) { return IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref response); }
        /// <summary>
        /// Set burst on or off
        /// </summary>
        /// <param name="mode">
        /// 'Y' - turn burst on and disable poll
        /// 'N' - turn burst off and enable poll
        /// 'T' - toggle burst and poll
        /// 'S' - show burst and poll status (response without "0300" indicating burst mode, e.g. 02F5000000 where '30' indicates poll mode)
        /// </param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_setBurstMode(byte mode) { return IDT_Device.SharedController.device_setBurstMode(mode); }
        /// <summary>
        /// Set poll on or off
        /// </summary>
        /// <param name="mode">
        /// 'Y' - turn poll on and disable burst
        /// 'N' - turn poll off and enable burst
        /// 'T' - toggle burst and poll
        /// 'S' - show burst and poll status (response without "0300" indicating burst mode, e.g. 02F5000000 where '30' indicates poll mode)
        /// </param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_setPollMode(byte mode) { return IDT_Device.SharedController.device_setPollMode(mode); }
        /// <summary>
        /// Turn off device card power and close smart card session on device.
        /// </summary>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE icc_powerOffICC() { return IDT_Device.SharedController.icc_powerOffICC(); }
        /// <summary>
        /// Turn on device card power and open smart card session on device.
        /// </summary>
        /// <param name="ATR">Byte string response representing the device answer to reset</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE icc_powerOnICC(ref byte[] ATR){ return IDT_Device.SharedController.icc_powerOnICC(ref ATR); }
        /// <summary>
        /// Exchange smart card command with device.
        /// </summary>
        /// <param name="c_APDU">Command string to send to the device</param>
        /// <param name="response">Response returned from device</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response){ return IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response); }
	    /// <summary>
	    /// Sets pass through mode
	    /// </summary>
        /// <param name="enablePassThrough">ENABLE or DISABLE pass through mode</param>
        /// <returns>A value from the RETURN_CODE enum defining whether this method succeeded, and if not, the type of error</returns>
	    public RETURN_CODE device_enablePassThrough(bool enablePassThrough) { return IDT_Device.SharedController.device_enablePassThrough(enablePassThrough); }
    }
    /// <summary>
    /// EMV encryption mode
    /// </summary>
    public enum EMV_ENCRYPTION_MODE
    {
        /// <summary>
        /// Triple DES encryption (FIXED) 
        /// </summary>
        EMV_ENCRYPTION_MODE_TDES = 0,
        /// <summary>
        /// AES encryption
        /// </summary>
        EMV_ENCRYPTION_MODE_AES = 1
    }
}
