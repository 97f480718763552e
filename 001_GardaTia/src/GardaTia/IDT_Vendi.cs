using System;
using System.Threading;

namespace GardaTia
{
    /* Class containing all the API calls that can be made via the SDK for Vendi devices */
    public sealed class IDT_Vendi
    {
        private static object syncRoot = new Object();
        private static volatile IDT_Vendi sharedController;

        private IDT_Vendi() { }

        /* Static method to set Vendi Device to use Serial over USB */
        public static bool useSerialPort(int port) {
            // If we're already using the parallel port, don't change it, so any serial port is OK
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI) && (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)) {
                return true;
            }
            else {
                return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDI, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
            }
        }

        /* Static method to set Vendi Device to use Serial over USB - with a specified baud rate (if not 115200) */
        public static bool useSerialPort(int port, int baud) {
            // If we're already using the parallel port, don't change it, so any serial port is OK
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI) && (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)) {
                return true;
            }
            else {
                return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDI, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, "", "");
            }
        }

        /* Static method to set Vendi Device to use Serial over USB on a Linux OS */
        public static bool useSerialPortLinux(string path) {
            // If we're already using the parallel port, don't change it, so any serial port is OK
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI) && (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)) {
                return true;
            }
            else {
                return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDI, DEVICE_PROTOCOL_Types.SERIAL_OVER_USB_LINUX, 0, 0, path, "");
            }
        }
        /* Static method to set Vendi Device to use Serial over USB - with a specified baud rate (if not 115200) on a Linux OS */
        public static bool useSerialPortLinux(string path, int baud) {
            // If we're already using the parallel port, don't change it, so any serial port is OK
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI) && (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)) {
                return true;
            }
            else {
                return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDI, DEVICE_PROTOCOL_Types.SERIAL_OVER_USB_LINUX, 0, baud, path, "");
            }
        }
        
        /* static method to get the timeout (in milliseconds) for all (subsequent) ASYNC commands */
        public static int getCommandTimeout(string ident = "") { return IDT_Device.getCommandTimeout(ident); }
        
        /* static method to set the timeout (in milliseconds) for all (subsequent) ASYNC commands */
        public static void setCommandTimeout(int milliseconds, string ident = "") { IDT_Device.setCommandTimeout(milliseconds, ident); }

        /*	Initializes the SharedController	*/
        public static void initSC() { var _ = SharedController; }

        /* Singleton method */
        public static IDT_Vendi SharedController
        {
            get
            {
                if (sharedController == null)
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_Vendi();

                        }
                    }

                return sharedController;
            }
        }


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
        
        /* Used to control LEDs on the device - valid only for Vendi currently */
        public RETURN_CODE device_controlLED(byte indexLED, byte control, string ident = "") {
            return IDT_Device.SharedController.device_controlLED(indexLED, control, 500, 500, ident);
        }
        
        /* Sets the baud rate on a unit capabale of selecting its communication rate manually - for commanded command protocols only. 
        returns SUCCESS, IDT_TR_BAUD_RATE_EXCEPTION, or IDT_DEVICE_RESPONSE_EXCEPTION (check connected device for support and stability!)*/
        public RETURN_CODE config_setBaudRate(int baud, string ident = "") {
            return IDT_Device.SharedController.config_setBaudRate(baud, ident);
        }

        /* Retrieve a list of AIDs currently configured in the device.  The list is returned as an output parameter */
        public RETURN_CODE device_retrieveAIDList(ref byte[][] response, string ident = "") {
            return IDT_Device.SharedController.device_retrieveAIDList(ref response, ident);
        }

        /* Sends the provided data command to the device, and retrieve the response */
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "") {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident); 
        }
        
        /* Sends the provided data command to the device, and retrieve the response (with a timeout) WITHOUT LOCK */
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "") {
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident); 
        }

        /* Retrieves the device serial number */
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "") {
            return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
        }

        /* Use to control low-power suspend mode.  Burst mode: 0x00 = auto, 0x01 = enable, 0x02 = disable*/
        public RETURN_CODE device_setBurstMode(byte mode, string ident = "") { 
            return IDT_Device.SharedController.device_setBurstMode(mode, ident); 
        }

        /* Sets merchant record bytes from string 
        Ex. MERCH123|https://www.merchant.example
        */
        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL, string ident = "") { 
            return IDT_Device.SharedController.device_setMerchantRecord(index, enabled,merchantID, merchantURL, ident);
        }

        /* Use to control low-power polling mode.  Burst mode: 0x00 = auto, 0x01 = enable, 0x02 = disable */
        public RETURN_CODE device_setPollMode(byte mode, string ident = "") { 
            return IDT_Device.SharedController.device_setPollMode(mode, ident); 
        }

        /* Starts the device's RKI StartRKI */
        public RETURN_CODE device_startRKI(string ident = "") {
            return IDT_Device.SharedController.device_startRKI(false, ident);
        }

        /* Sends the provided firmware to the device */
        public static RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "") { 
            return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);
        }

        /* Retrieves the current firmware version */
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "") {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }

        /* Retrieve merchant record string */
        public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record, string ident = "") { 
            return IDT_Device.SharedController.device_getMerchantRecord(index,ref record, ident);
        }
        
        /* Retrieves the transaction results */
        public RETURN_CODE device_getTransactionResults(ref IDTTransactionData results, string ident = "") { 
	        return IDT_Device.SharedController.device_getTransactionResults(ref results, ident);
        }
        
        /* sends a ping command to the device, then displays "ping" on the LCD screen - primarily used for Wi-Fi connected devices */
        public RETURN_CODE device_pingDevice(string ident = "") { 
            return IDT_Device.SharedController.device_pingDevice(ident);
        }

        /* Used to control Vendi device's UI */
        public RETURN_CODE device_controlUserInterface(byte[] values, string ident = "") { 
            return IDT_Device.SharedController.device_controlUserInterface(values, ident);
        }

        /* Accepts a vivopay command universally */
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") { 
            return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
        }

        /* Accepts a vivopay command universally WITHOUT LOCK */
        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") {
            return IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        /* Retrieve a list of contactless AIDs currently configured in the device.  The list is returned as an output parameter */
        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response, string ident = "") { 
            return IDT_Device.SharedController.ctls_retrieveAIDList(ref response, ident);
        }

        /* Retrieves a list of configured configuration groups from the configuration.  The list is returned as an output parameter */
        public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response, string ident = "") {
            return IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref response, ident);
        }

        /* Retrieve a configured contactless AID's current configuration.  Provide the AID and the tlv is returned */
        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv, ident);
        }

        /* Delete an EMV Application's data using AID.  The AID is a parameter */
        public RETURN_CODE ctls_removeApplicationData(byte[] AID, string ident = "") { 
            return IDT_Device.SharedController.ctls_removeApplicationData(AID, ident);
        }
        
        /* Sets application data for an AID - deleting what was previously there */
        public RETURN_CODE ctls_setApplicationData(byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.ctls_setApplicationData(tlv, ident); 
        }
        
        /* Sets default configuration */
        public RETURN_CODE ctls_setDefaultConfiguration(string ident = "") { 
            return IDT_Device.SharedController.ctls_setDefaultConfiguration(ident);
        }
        
        /* Sets a configuration group */
        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.ctls_setConfigurationGroup(tlv, ident);
        }
        
        /* Sends the provided command, and return the response */
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "") {
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident); 
        }

        /* Retrieve the Terminal Data - required for transaction processing */
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.ctls_retrieveTerminalData(ref tlv, ident);
        }

        /* Sets the PICC Configuration */
        public RETURN_CODE ctls_setTerminalData(byte[] tlv, string ident = "") { 
            return IDT_Device.SharedController.ctls_setTerminalData(tlv, ident);
        }

        /* Sets the PICC Configuration without spec compliance - returns TRUE if there was no rejection of provided tags, and tag rejections available in rejectedTLV */
        public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, string ident = "") { 
            return IDT_Device.SharedController.ctls_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, ident);
        }

        /* Retrieves the PICC Configuration for the specified group */
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv, string ident = "") {
            return IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv, ident);
        }

        /* Removes the PICC Configuration for the specified group */
        public RETURN_CODE ctls_removeConfigurationGroup(int group, string ident = "") { 
            return IDT_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
        }
                
        /* Sets the PICC Certificate Authority Public Key using a CAPK object */
        public RETURN_CODE ctls_setCAPK(byte[] key, string ident = "") { 
            return IDT_Device.SharedController.ctls_setCAPK(key, ident); 
        }

        /* Retrieves a PICC Certificate Authority Public Key with specification from cpak */
        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "") {
            return IDT_Device.SharedController.ctls_retrieveCAPK(capk, ref key, ident);
        }

        /* Removes a PICC Certificate Authority Public Key using a CAPK object */
        public RETURN_CODE ctls_removeCAPK(byte[] capk, string ident = "") { 
            return IDT_Device.SharedController.ctls_removeCAPK(capk, ident);
        }

        /* Removes all PICC Certificate Authority Public Keys */
        public RETURN_CODE ctls_removeAllCAPK(string ident = "") { 
            return IDT_Device.SharedController.ctls_removeAllCAPK(ident);
        }
        
        /* Retrieves a list of PICC Certificate Authority Public Key identifiers */
        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys, string ident = "") { 
            return IDT_Device.SharedController.ctls_retrieveCAPKList(ref keys, ident);
        }

        /* Sends the command to the PICC reader to begin a new transaction. */
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool isFastEMV = false, string ident = "") { 
            return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, ident); 
        }
        
        /* Sends the command to the PICC reader to prepare the reader for a contactless interaction */
        public RETURN_CODE ctls_activateTransaction(int timeout, byte[] tags, bool isFastEMV = false, string ident = "") {
            return IDT_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }

        /* Sends the command to the PICC reader to begin a new transaction. */
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool isFastEMV = false, string ident = "") {
            return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, ident);
        }

        /* Sends the command to the PICC reader to prepare the reader for a contactless interaction */
        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, bool isFastEMV = false, string ident = "") {
            return IDT_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }
        
        /* Cancels a PICC transaction */
        public RETURN_CODE ctls_cancelTransaction(string ident = "") { 
            return IDT_Device.SharedController.ctls_cancelTransaction(ident);
        }
        
        /* Enables an MSR swipe */
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "") {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }
        
        /* Cancels a pending MSR swipe */
        public RETURN_CODE msr_cancelMSRSwipe(string ident = "") {
            return IDT_Device.SharedController.msr_cancelMSRSwipe( ident);
        }

        /* used to return the string for the message to be displayed when messaging the LCD, given the language and type of message */
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2) {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

        /* Vendi specific - use for updating RKI defaults and key downloads */
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { 
            return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }
        
        /* Returns the RKI status (and available slots) without needing to know if the device is Debug or Production */
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { 
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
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
        
        /* FAST CONFIG ONLY (valid for DynaProx3, Kron3, QPro3, EH300, SmartPOS, and VENDI devices) - Given a provided set of commands for a specified configuration, this command will sends the configuration to the device and persist it internally in memory */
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
