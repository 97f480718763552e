using System;
using System.ServiceModel;
using System.Collections.Generic;
using System.Threading;
using GardaTia.Configs;

namespace GardaTia
{
    /// <summary>
    /// Main API interface of all the functions provided by the Device. Developers are required to create a SharedController object in order to access the device.
    /// </summary>
    public sealed class IDT_UniPay
    {
        private static volatile IDT_UniPay sharedController;
        private static object syncRoot = new Object();

        private IDT_UniPay() { }

        public static void initSC()
        {
            _ = SharedController;
        }

        public static IDT_UniPay SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_UniPay();
                        }
                    }
                }

                return sharedController;
            }
        }

        /// <summary>gets the minimum amount of time the SDK will wait before disconnecting when no response is received back from the device</summary>
        /// <returns>time in milliseconds</returns>
        public static int getCommandTimeout(string ident = "") => IDT_Device.getCommandTimeout(ident);

        /// <summary>sets the minimum amount of time the SDK will wait before disconnecting when no response is received back from the device</summary>
        /// <returns>nothing</returns>
        /// <param name="milliseconds">time in milliseconds</param>
        public static void setCommandTimeout(int milliseconds, string ident = "") => IDT_Device.setCommandTimeout(milliseconds, ident);

        /// <summary>Callback for the device's communication</summary>
        public static void setCallback(CallBack my_Callback) => IDT_Device.setCallback(my_Callback);

        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context) => IDT_Device.setCallback(my_Callback, context);

        // DEVICE

        /// <summary>Obtains the device's firmware version</summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "") => IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);

        /// <summary>Obtains the device's bootloader version</summary>
        public RETURN_CODE device_getBootloaderVersion(ref string response, string ident = "") => IDT_Device.SharedController.device_getBootloaderVersion(ref response, ident);

        /// <summary>Reports the SDK version, to allow tracking of changes between versions of the SDK.</summary>
        public static string SDK_Version() => IDT_Device.SDK_Version();

        /// <summary>Obtains the device's model type. Can be used to determine what other functions are available</summary>
        public RETURN_CODE config_getModelNumber(ref string response, string ident = "") => IDT_Device.SharedController.config_getModelNumber(ref response, ident);

        /// <summary>Obtains the device's serial number</summary>
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "") => IDT_Device.SharedController.config_getSerialNumber(ref response, ident);

        /// <summary>
        /// Sets the minimum amount of time the device will wait to receive data
        /// </summary>
        /// <param name="newTimeOut">time in 100's of milliseconds</param>
        public bool config_setCmdTimeOutDuration(int newTimeOut, string ident = "") => IDT_Device.SharedController.setCmdTimeOutDuration(newTimeOut, ident);

        /// <summary>Obtains the device's internal battery voltage</summary>
        public RETURN_CODE device_getBatteryVoltage(ref string voltage, string ident = "") => IDT_Device.SharedController.device_getBatteryVoltage(ref voltage, ident);

        /// <summary>Sends PAE message</summary>
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "") => IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);

        /// <summary>reboots the device</summary>
        public RETURN_CODE device_rebootDevice(string ident = "") => IDT_Device.SharedController.device_rebootDevice(ident);

        /// <summary>Sends message to the device
        ///         uses toolsTX internally to generate the appropriate data structure</summary>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "") => IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);

        /// <summary>Used to enable support for Remote Key Injection. Allows this device to be injected with a public RSA key</summary>
        public RETURN_CODE device_startRKI(string ident = "") => IDT_Device.SharedController.device_startRKI(false, ident, false, null);

        // ICC

        /// <summary>exchanges APDU command/reply with the card inside the reader the smartcard must be already powered on in
        /// order to execute this command
        /// </summary>
        /// c_APDU C type - variable length binary stream of APDU
        /// windows form usage --
        /// byte[] cmd = {0x01,0x02} --> char[] cmd = {(char)cmd[0], (char)cmd[1] };
        /// response the data returned from the device. the caller must allocate the memory at least 261 bytes
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response, string ident = "") => IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident);

        /// <summary>gets the KSN for an inserted ICC card. KSN is size 10
        /// </summary>
        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn, string ident = "") => IDT_Device.SharedController.icc_getAPDU_KSN(ref ksn, ident);

        /// <summary>gets the status of the ICC reader ready must be at 
        /// contact must be at 0
        /// contactless must be at 1
        /// </summary>
        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "") => IDT_Device.SharedController.icc_getICCReaderStatus(ref status, ident);

        /// <summary>gets the key format for DUKPT apdu KSN
        /// 12 bytes ANSI TR31 or 10 bytes short key ID
        /// </summary>
        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format, string ident = "") => IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref format, ident);

        /// <summary>gets the id key type for DUKPT apdu KSN
        /// 0x55 standard DUKPT
        /// 0xAA TransArmor DUKPT
        /// </summary>
        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type, string ident = "") => IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref type, ident);

        /// <summary>power down the ICC inserted inside the reader
        /// </summary>			
        public RETURN_CODE icc_powerOffICC(string ident = "") => IDT_Device.SharedController.icc_powerOffICC(ident);

        /// <summary>power on an ICC contact or contactless card inside the reader
        /// </summary>	
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, string ident = "") => IDT_Device.SharedController.icc_powerOnICC(ref ATR, 0, ident);

        /// <summary>sets the key format for APDU DUKPT KSN
        /// 12 bytes ANSI TR31 or 10 bytes short key ID
        /// </summary>
        /// <param name="encryption">set 0x12 for ANSI TR31
        ///                          set 0x10 for 10 bytes short key id</param>
        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption, string ident = "") => IDT_Device.SharedController.icc_setKeyFormatForICCDUKPT(encryption, ident);

        /// <summary>sets the id key type for DUKPT apdu KSN
        /// 0x55 standard DUKPT
        /// 0xAA TransArmor DUKPT
        /// </summary>
        /// <param name="encryption">set 0x55 for standard DUKPT
        /// 0xAA TransArmor type</param>
        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption, string ident = "") => IDT_Device.SharedController.icc_setKeyTypeForICCDUKPT(encryption, ident);


        /// <summary>returns the device to SWIPE mode by cancelling the swipe
        /// </summary>
        /// <returns>whether it was successfully completed</returns>
        public RETURN_CODE msr_cancelMSRSwipe(string ident = "") => IDT_Device.SharedController.msr_cancelMSRSwipe(ident);

        /// <summary>Gets the mask on the swipe data when account is expired</summary>
        public RETURN_CODE msr_getClearPANID(ref byte value, string ident = "") => IDT_Device.SharedController.msr_getClearPANID(ref value, ident);

        /// <summary>Gets the mask on the swipe data when card is expired</summary>
        public RETURN_CODE msr_getExpirationMask(ref byte value, string ident = "") => IDT_Device.SharedController.msr_getExpirationMask(ref value, ident);

        /// <summary>finds the key being used on the device</summary>
        /// <param name="encryption">
        /// 	0x04 - 3DES DUKPT
        /// 	0x05 - AES DUKPT
        /// 	0x0C - TransArmor 3DES DUKPT
        /// 	0x0D - TransArmor AES DUKPT
        /// 	0xFF - CLEAR TEXT
        ///	</param>
        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption, string ident = "") => IDT_Device.SharedController.msr_getSwipeEncryption(ref encryption, ident);

        /// <summary>Get the output type for MSR swipe operations</summary>
        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option, string ident = "") => IDT_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option, ident);

        /// <summary>masks certain type of swipe cards. Certain configurations must be set.
        /// See manufacturers documentation</summary>
        public RETURN_CODE msr_getSwipeMaskOption(ref byte option, string ident = "") => IDT_Device.SharedController.msr_getSwipeMaskOption(ref option, ident);

        /// <summary>Sets the mask on the swipe data if account is expired or not</summary>
        public RETURN_CODE msr_setClearPANID(byte val, string ident = "") => IDT_Device.SharedController.msr_setClearPANID(val, ident);

        /// <summary>Sets the mask expiration for PAN and track 2 data</summary>
        public RETURN_CODE msr_setExpirationMask(bool mask, string ident = "") => IDT_Device.SharedController.msr_setExpirationMask(mask, ident);

        /// <summary>Preferred reader to use for swipe and encryption type used </summary>
        public RETURN_CODE msr_setSwipeEncryption(byte encryption, string ident = "") => IDT_Device.SharedController.msr_setSwipeEncryption(encryption, ident);

        /// <summary>masks certain type of swipe cards. Certain configurations must be set.
        /// See manufacturers documentation</summary>
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0, string ident = "") => IDT_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0, ident);

        public RETURN_CODE msr_setSetting(byte setting, byte value, string ident = "") => IDT_Device.SharedController.msr_setSetting(setting, value, ident);

        /// <summary>gets the buffering mode on mag stripe read</summary>
        /// <param name="setting">
        /// 0x02 - Disable user message on decryption error
        /// 0x04 - Disable termination character checking
        /// 0x06 - Enable SRED card check
        /// 0x08 - Enable Clear Encryption count
        /// 0x09 - Check and output all data using logical OR
        /// 0x10 - Enable cardholder name word swap
        ///	</param>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value, string ident = "") => IDT_Device.SharedController.msr_getSetting(setting, ref value, ident);

        /// <summary>masks certain type of swipe cards. Certain configurations must be set.
        /// See manufacturers documentation</summary>
        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3, string ident = "") => IDT_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3, ident);

        /// <summary>sets the device into receive swipe mode</summary>
        /// <returns>whether it was successfully completed</returns>
        /// <param name="timeout">amount of time in milli seconds the device will stay in swipe mode before you are forced to cancel the operation</param>
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "") => IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);

        /// <summary>Obtains the key used for RKI</summary>
        /// <param name="isProd"> True - the key returned has Prod prefix.
        ///                       False - the key return does not have Prod prefix. Can be test or Prod
        /// </param>
        /// <param name="isMultiKey"> True - Multi Key mode is used that activates a dictionary
        ///                           False - single key only
        /// </param>
        /// <param name="status"> gets the overall state of RKI
        /// </param>
        /// <param name="keys">contains a list of keys that can be injected</param>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") => IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);

        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") => IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);

        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground, false, null, false);

        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);

        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);

        public RETURN_CODE device_readConfigurationToMemory(string memo, InstallRules rules, List<DeviceCommand> cmds, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);

        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "") => IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false) => IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
    }
}
