using System;
using System.Threading;

namespace GardaTia
{
    /* Class containing all the API calls that can be made via the SDK for UniPay I (a.k.a "V") */
    public sealed class IDT_UniPayI_V
    {
        static object syncRoot = new Object();
        private static volatile IDT_UniPayI_V sharedController;
        
        private IDT_UniPayI_V() { }
        
        /*	Initializes the SharedController	*/
        public static void initSC() { var _ = SharedController; }
        
        /* Singleton method */
        public static IDT_UniPayI_V SharedController
        {
            get
            {
                if (sharedController == null)
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_UniPayI_V();
                        
                        }
                    }

                return sharedController;
            }
        }

        /* static method to get the timeout (in milliseconds) for all (subsequent) ASYNC commands */
        public static int getCommandTimeout(string ident = "") { return IDT_Device.getCommandTimeout(ident); }
        
        /* static method to set the timeout (in milliseconds) for all (subsequent) ASYNC commands */
        public static void setCommandTimeout(int milliseconds, string ident = "") { IDT_Device.setCommandTimeout(milliseconds, ident); }
        
        /* static method to register for all of the sub-system's asynchronous callbacks */
        public static void setCallback(CallBack my_Callback) { IDT_Device.setCallback(my_Callback); }
        
        /* Added: 2020/04/16 - captures the desired SynchronizationContext */
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context) { IDT_Device.setCallback(my_Callback, context); }

        /*
        static method to return the SDK version.
        returns a string containing the 7-character SDK version.

        Example version string: 1.9.0.2
        Which indicates that the current SDK is version 1.9.2, build 2
        The build number can be omitted when zero.
        */
        public static string SDK_Version() { return IDT_Device.SDK_Version(); }


        /* Methods that are publicly available - must appear inside 'SharedController' Class in order to preserve the class name in the API */

        /* Retrieves the device serial number */
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "") {
            return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
        }
        
        /* Retrieves critical device information */
        public RETURN_CODE device_getDRS(ref byte[] codeDRS, string ident = "") {
            return IDT_Device.SharedController.device_getDRS(ref codeDRS, ident); 
        }
        
        /* Sends the provide command, and return the response */
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "") {
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident); 
        }
        
        /* Retrieves the current firmware version */
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "") {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident); 
        }

        /* Performs a self-test by executing diagnostic code on the device to verify its functioning condition */
        public RETURN_CODE device_selfCheck(string ident = "") {
            if (!device_isTTK()) { return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND; }
            return IDT_Device.SharedController.device_selfCheck(ident);
        }

        /* Sends the provided data command to the device, and retrieve the response */
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "") {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident); 
        }
        
        /* Sends the provided data command to the device, and retrieve the response (with a timeout) WITHOUT LOCK */
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "") {
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident); 
        }
        
        /* switchUSBInterfaceMode - only applicable for USB-attached devices */
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode) {
            string empty = "";
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref empty);
        }
        
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref string ident) {
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);
        }

        /* Enables an MSR swipe */
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "") {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }
        
        /* Cancels a pending MSR swipe */
        public RETURN_CODE msr_cancelMSRSwipe(string ident = "") {
            return IDT_Device.SharedController.msr_cancelMSRSwipe( ident);
        }
        
        /* static method to enable or disable the automatic buffering of EMV response data */
        public static void emv_autoAuthenticate(bool authenticate, string ident = "") { IDT_Device.emv_autoAuthenticate(authenticate, ident); }
        
        /* static method to enable or disable the provided tags to be included with the auto-buffered EMV authentication data */
        public static void emv_autoAuthenticateTags(bool authenticate, byte[] tags, string ident = "") { IDT_Device.emv_autoAuthenticateTags(authenticate, tags, ident); }
        
        /* static method to allow (or disable) the device to technically "fallback" to magnetic stripe card reading */
        public static void emv_allowFallback(bool allow, string ident = "") { IDT_Device.emv_allowFallback(allow, ident); }

        /* cancels an in-progress EMV transaction */
        public RETURN_CODE emv_cancelTransaction(string ident = "") {
            return IDT_Device.SharedController.emv_cancelTransaction(ident);
        }

        /* Initiates an EMV transaction, and requests the provided list of tags after the transaction obtains consensus online */
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "") { 
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident); 
        }

        /* Initiates an EMV transaction, and requests the provided list of tags after the transaction obtains consensus online */
        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "") {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /* Initiates an EMV transaction, and requests the provided list of tags after the transaction obtains consensus online */
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "") {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        /* Initiates an EMV transaction, and requests the provided list of tags after the transaction obtains consensus online */
        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "") {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }
        

        /* This API is called in response to the EMV ARQC callback and with updated tlv (if applicable) */
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, string ident = "") {
            return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident);
        }
        
        /* This API is called in response to the EMV transaction result to pass the completion response to complete the transaction */
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }

        /* 
        This API is called in response to the EMV callback to change LCD display options
        type is the type of display requested (see callback)
        selection is for the selection type: PROMPT_SELECT callback uses 1-n indexing, zero is for cancellation
        returns TRUE if successful
        */
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "") {
            return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection, ident);
        }

        /*
        This API is called in response to the EMV callback to notify the response to the PIN options
        type is the type of PIN presented (EMV_PIN_MODE)
        KSN is the SN of the key used for encrypting the plaintext PIN
        PIN is the encrypted PIN block, leave as null is plaintext PIN is requested.
        returns TRUE if successful
        */
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "") {
            return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }

        /*
        This API is called in response to the EMV caalback to supply an MSR track in response to the EMV_GET_MSR callback
        MSR is the MSR data converted into an ASCII string (I.E. track1_status(1 byte), track2_status, track2_data_length, track2_data, track2_lrc, ptp_data_length, ptp_data, ptp_lrc, track1_data_length, track1_data, track1_lrc, track3data_length, track3_data, track3_lrc)
        returns TRUE if successful
        */
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident = "") {
            return IDT_Device.SharedController.emv_callbackResponseMSR(MSR, ident);
        }

        /* retrieves the unique EMV kernel version for this device's certification */
        public RETURN_CODE emv_getEMVKernelVersion(ref string response, string ident = "") {
            return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response, ident);
        }

        /* captures the tlv values serialized into the Standard EMV message format after the transaction is completed */
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident);
        }

        /* Removes an Application Data from the device's configuration by providing the AID */
        public RETURN_CODE emv_removeApplicationData(byte[] AID, string ident = "") {
            return IDT_Device.SharedController.emv_removeApplicationData(AID, ident);
        }

        /* Removes all Application Data from the device's configuration */
        public RETURN_CODE emv_removeAllApplicationData(string ident = "") { 
            return IDT_Device.SharedController.emv_removeAllApplicationData(ident);
        }

        /* Removes a certificate authority public key (CAPK) from the device's configuration by providing a capk object */
        public RETURN_CODE emv_removeCAPK(byte[] capk, string ident = "") { 
            return IDT_Device.SharedController.emv_removeCAPK(capk, ident);
        }

        /* Removes all certificate authority public keys (CAPK) from the device's configuration */
        public RETURN_CODE emv_removeAllCAPK(string ident = "") {
            return IDT_Device.SharedController.emv_removeAllCAPK(ident);
        }

        /* Removes a certificate revocation list from the device's configuration by providing the list */
        public RETURN_CODE emv_removeCRL(byte[] crlList, string ident = "") { 
            return IDT_Device.SharedController.emv_removeCRL(crlList, ident);
        }
        
        /* Removes a all certificate revocation lists from the device's configuration */
        public RETURN_CODE emv_removeAllCRL(string ident = "") { 
            return IDT_Device.SharedController.emv_removeAllCRL(ident);
        }

        /* Retrieve an EMV Application's data using AID.  The AID is a parameter and the TLV is an output parameter containing the result */
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident);
        }

        /* Retrieve a list of AIDs currently configured in the device.  The list is returned as an output parameter */
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveAIDList(ref response, ident);
        }

        /* Retrieve a Certificate Authority Public key (CAPK) using the provided identifier.  The key is returned as an output parameter */
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key, ident);
        }
        
        /* Retrieve a list of Certificate Authority Public Keys (CAPK) currently configured in the device.  The list is returned as an output parameter */
        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys, ident);
        }
        
        /* Retrieve a list of EMV revocation lists currently configured in the device.  The list is returned as an output parameter */
        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveCRLList(ref list, ident);
        }

        /* Retrieves the terminal data configured in the device's configuration */
        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident);
        }

        /* Deletes all of the terminal data in the device's configuration */
        public RETURN_CODE emv_removeTerminalData(string ident = "") {
            return IDT_Device.SharedController.emv_removeTerminalData(ident);
        }
        
        /* Sets application data for an AID - deleting what was previously there */
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.emv_setApplicationData(name, tlv, ident);
        }

        /* Sets a Certificate Authority Public Key */
        public RETURN_CODE emv_setCAPK(byte[] key, string ident = "") {
            return IDT_Device.SharedController.emv_setCAPK(key, ident);
        }

        /* Sets a ceryificate revocation list in the current configuration */
        public RETURN_CODE emv_setCRL(byte[] list, string ident = "") {
            return IDT_Device.SharedController.emv_setCRL(list, ident);
        }
        
        /* Sets Terminal Data - while conforming to the EMV specification for terminal data, it will not check against the EMV spec. Rejected entries will be the output in "reject" param
           returns TRUE if the merge occurred successfully
           returns FALSE if any portion of the merge failed
        */
        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, string ident = "") {
            return IDT_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident);
        }
        
        /* Sets terminal data conforming to the EMV spec
           returns TRUE if the merge occurred successfully
           returns FALSE if any portion of the merge failed
        */
        public RETURN_CODE emv_setTerminalData(byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.emv_setTerminalData(tlv, ident);
        }

        /* Sets additional terminal data conforming to the EMV spec */
        public RETURN_CODE emv_addTerminalData(byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.emv_addTerminalData(tlv, ident);
        }
        
        /* Sets terminal data conforming to the EMV spec regarding the Configuration bits in DF31/9F33 - UnPay-v3-v4 devices have "custom" fourth byte */
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, string ident = "") {
            return IDT_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident);
        }

        /* sends a ping command to the device, then displays "ping" on the LCD screen - primarily used for Wi-Fi connected devices */
        public RETURN_CODE device_pingDevice(string ident = "") {
            return IDT_Device.SharedController.device_pingDevice(ident);
        }

        /* Accepts a vivopay command universally */
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") { 
            return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
        }

        /* Accepts a vivopay command universally WITHOUT LOCK */
        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") {
            return IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        /* Starts the device's RKI StartRKI */
        public RETURN_CODE device_startRKI(string ident = "") {
            return IDT_Device.SharedController.device_startRKI(false, ident);
        }

        /* Sets Terminal Data - *WITHOUT* checking against the spec */
        public RETURN_CODE device_setTerminalData(byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.device_setTerminalData(tlv, ident);
        }
        
        /* Gets Terminal Data - as configured on the device */
        public RETURN_CODE device_retrieveTerminalData(ref byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.device_retrieveTerminalData(ref tlv, ident);
        }

        /* Use to control low-power suspend mode.  Burst mode: 0x00 = auto, 0x01 = enable, 0x02 = disable*/
        public RETURN_CODE device_setBurstMode(byte mode, string ident = "") { 
            return IDT_Device.SharedController.device_setBurstMode(mode, ident); 
        }
        
        /* Use to control low-power polling mode.  Burst mode: 0x00 = auto, 0x01 = enable, 0x02 = disable*/
        public RETURN_CODE device_setPollMode(byte mode, string ident = "") { 
            return IDT_Device.SharedController.device_setPollMode(mode, ident); 
        }

        /* Sends the provided firmware to the device */
        public RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "") { 
            return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);
        }

        /* Returns the ICC Reader Status */
        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "") {
            return IDT_Device.SharedController.icc_getICCReaderStatus(ref status, ident);
        }

        /* Power off the ICC reader */
        public RETURN_CODE icc_powerOffICC(string ident = "") {
            return IDT_Device.SharedController.icc_powerOffICC(ident);
        }

        /* Power on the ICC reader */
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces, string ident = "") {
            return IDT_Device.SharedController.icc_powerOnICC(ref ATR, interfaces, ident);
        }

        /* Exchange APDU */
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response, string ident = "") {
            return IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident);
        }

        /* enables (or disables) the pass-thru mode of a device */
        public RETURN_CODE device_enablePassThrough(bool enablePassThrough, string ident = "") {
            return IDT_Device.SharedController.device_enablePassThrough(enablePassThrough, ident);
        }

        /* retrieves a string that represents a "check value" for the EMV kernal on the device */
        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response, string ident = "") {
            return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident);
        }

       /* retrieves a string that represents a "check value" for the combined EMV configuration on the device (AIDs, CAPKs, etc...) */
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response, string ident = "") {
            return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident);
        }
        
        /* method to return a string description of an error code */
        public string device_getResponseCodeString(RETURN_CODE eCode) { return errorCode.getErrorString(eCode); }
        
        /* method to determine if the device type attached is a NEO-derivative */
        private bool device_isTTK() {
            return IDT_Device.SharedController.device_isTTK();
        }
        
        /* used to return the string for the message to be displayed when messaging the LCD, given the language and type of message */
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2) {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

        /* Starts the device's RKI StartRKI - deprecated ... only for internal static"testing" purposes" */
        public RETURN_CODE device_StartRKI(int type, string ident = "") {
            return IDT_Device.SharedController.device_StartRKI(type, ident);
        }

        /* VP3350 only device - configures whether or not the response from the MSR and/or ICC are encrypted or not */
        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc, string ident = "") {
			return IDT_Device.SharedController.config_setEncryptionControl(msr, icc, ident);
        }

        /* VP3350 only device - retrieves the configuration for whether or not the response from the MSR and/or ICC are encrypted or not */
        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc, string ident = "") {
			return IDT_Device.SharedController.config_getEncryptionControl(ref msr, ref icc, ident);
		}

        /* VP3350 only device - retrieves the status of the injected keys */
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") {
			return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
		}
        
        /* Returns the RKI status (and available slots) without needing to know if the device is Debug or Production*/
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { 
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        /* Retrieves the unique EMV kernel version for this device's certification including the EMV_C Device Type */
        public RETURN_CODE emv_getEMVKernelVersionExt(ref string response, string ident = "") {
            return IDT_Device.SharedController.emv_getEMVKernelVersionExt(ref response, ident);
        }

        /* Updates the firmware on the device from a zip file - default is to attempt ICS before updating */
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false) {
            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }
        
        /* SLOW CONFIG ONLY (valid for RP350, UniPay-I, VP3300, or VP3350) - Sends a configuration from a compressed byte array to the device */
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) {
            return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }
        
        /* SLOW CONFIG ONLY (valid for RP350, UniPay-I, VP3300, or VP3350) - Sends a configuration from file to the device */
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) {
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        /* FAST CONFIG ONLY (valid for DynaProx3, Kron3, QPro3, EH300, MILAREX_SHUTTLE, and VENDI devices) - Given a provided set of commands for a specified configuration, this command will sends the configuration to the device and persist it internally in memory */
        public RETURN_CODE device_readConfigurationToMemory(string memo, GardaTia.Configs.InstallRules rules, System.Collections.Generic.List<GardaTia.Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false) {
            return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }

        /* FAST CONFIG ONLY (valid for DynaProx3, Kron3, QPro3, and VENDI devices) - Returns whether or not the previously installed configuration from the device is the same as the specified state, rules, and/or a specific device installation command (based on the install rule) */
        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "") {
            return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        /* The method for sending a special START RKI command to the device for a GISKEY, DUKPT, or MASTERSKEY injection
           type: valid options are DUKPT, GISKEY, and MASTERSKEY
           keyName: the short name of the key as specified from the database that is loaded
           ident: the device's identifier (when multiple devices are connected)
           performOnForeground: valid only for Laptop, as Mobile receiver runs as a service, this is ignored
        */
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false) {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }
    }
}
