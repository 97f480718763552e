using System;

namespace GardaTia
{
    public sealed class IDT_SREDKey2
    {
        private static volatile IDT_SREDKey2 sharedController;
        private static object syncRoot = new Object();

        private IDT_SREDKey2() { }

        public static void initSC()
        {
            _ = SharedController;
        }

        public static IDT_SREDKey2 SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_SREDKey2();
                        }
                    }
                }

                return sharedController;
            }
        }

        // MSR

        /// <summary>
        /// resets all parameters to default values
        /// </summary>
        public RETURN_CODE msr_resetTerminalData(string ident = "")
        {
            return IDT_Device.SharedController.msr_resetTerminalData(ident);
        }

        public RETURN_CODE msr_cancelTransaction(string ident = "") => IDT_Device.SharedController.msr_cancelTransaction(ident);

        public RETURN_CODE msr_setConfiguration(byte[] config, string ident = "") => IDT_Device.SharedController.msr_setConfiguration(config, ident);

        public RETURN_CODE msr_getConfiguration(ref byte[] config, string ident = "") => IDT_Device.SharedController.msr_getConfiguration(ref config, ident);

        public RETURN_CODE msr_setTerminalData(byte[] tlv, string ident = "") => IDT_Device.SharedController.msr_setTerminalData(tlv, ident);

        public RETURN_CODE msr_getTerminalData(byte[] tag, ref byte[] tlv, string ident = "") => IDT_Device.SharedController.msr_getTerminalData(tag, ref tlv, ident);

        public RETURN_CODE msr_startKeyedTransaction(int timeout, bool ZIP, bool CSC, bool ADR, bool Mod10Check, string ident = "") => IDT_Device.SharedController.msr_startKeyedTransaction(timeout, ZIP, CSC, ADR, Mod10Check, ident);

        public RETURN_CODE msr_startSwipeTransaction(int timeout, byte[] tlv, string ident = "") => IDT_Device.SharedController.msr_startSwipeTransaction(timeout, tlv, ident);

        // DEVICE

        public RETURN_CODE device_setTransArmorEncryption(byte[] cert, string ident = "") => IDT_Device.SharedController.device_setTransArmorEncryption(cert, ident);

        public RETURN_CODE device_setPollMode(byte mode, string ident = "") => IDT_Device.SharedController.device_setPollMode(mode, ident);

        /// <summary>gets the minimum amount of time the SDK will wait before disconnecting when no response is received back from the device</summary>
        /// <returns>time in milliseconds</returns>
        public static int getCommandTimeout(string ident = "") => IDT_Device.getCommandTimeout(ident);

        /// <summary>sets the minimum amount of time the SDK will wait before disconnecting when no response is received back from the device</summary>
        /// <returns>nothing</returns>
        /// <param name="milliseconds">time in milliseconds</param>
        public static void setCommandTimeout(int milliseconds, string ident = "") => IDT_Device.setCommandTimeout(milliseconds, ident);

        public static void setCallback(CallBack my_Callback) => IDT_Device.setCallback(my_Callback);

        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context) => IDT_Device.setCallback(my_Callback, context);

        /// <summary>Gets the output type for either swipe or dip/tap operations</summary>
        /// <param name="isSwipe">whether to get it from swipe or from dip/tap </param>
        public RETURN_CODE device_getOutputType(bool isSwipe, ref int response, string ident = "") => IDT_Device.SharedController.device_getOutputType(isSwipe, ref response, ident);

        /// <summary>Sets the output type for either swipe or dip/tap operations</summary>
        /// <param name="isSwipe">whether to get it from swipe or from dip/tap </param>
        /// <param name="value">0: no encryption; D0: DUKPT TDES; D1: DUKPT AES; 14: TransArmor TDES; 15: TransArmor AES
        ///                     FF: Keyword Account Number Only; F0: Keyboard Emulation TDES; F1: Keyboard Emulation AES
        /// </param>
        public RETURN_CODE device_setOutputType(bool isSwipe, int value, string ident = "") => IDT_Device.SharedController.device_setOutputType(isSwipe, value, ident);

        /// <summary>Obtains the device's model type. Can be used to determine what other functions are available</summary>
        public RETURN_CODE config_getModelNumber(ref string response, string ident = "") => IDT_Device.SharedController.config_getModelNumber(ref response, ident);

        public static RETURN_CODE device_updateFirmwareType(FIRMWARE_TYPE type, byte[] firmwareData, string ident = "", uint address = 0, bool performOnForeground = false, int manifestScriptsCount = 0, int processedScriptCount = 0, string DT_PRJ_filename = "") => IDT_Device.SharedController.device_updateFirmwareType(type, firmwareData, ident, address, performOnForeground, manifestScriptsCount, processedScriptCount, DT_PRJ_filename);

        public RETURN_CODE device_updateDeviceFromManifest(string filepath, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_updateDeviceFromManifest(filepath, ident, isForeground, false, null, false);

        public RETURN_CODE device_certificateType(ref int type, string ident = "") => IDT_Device.SharedController.device_certificateType(ref type, ident);

        public RETURN_CODE device_sendVivoCommandP3(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") => IDT_Device.SharedController.device_sendVivoCommandP3(command, subCommand, data, ref response, ident);

        public RETURN_CODE device_sendVivoCommandP3_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") => IDT_Device.SharedController.device_sendVivoCommandP3_ext(command, subCommand, data, ref response, timeout, noResponse, ident);

        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") => IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);

        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") => IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);

        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "") => IDT_Device.SharedController.config_getSerialNumber(ref response, ident);

        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "") => IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);

        public static string SDK_Version() => IDT_Device.SDK_Version();

        public string device_getResponseCodeString(RETURN_CODE eCode) => errorCode.getErrorString(eCode);

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "") => IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);

        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "") => IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);

        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang,
                                    DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id,
                                    ref string line1, ref string line2) => DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        /// <summary>If already connected to a device, the MSR function should be disabled if there are plans to use the ICC or RF functions.
        ///          Otherwise MSR function is enabled by default. This function is only for USB mode</summary>
        public RETURN_CODE msr_disable(string ident = "") => IDT_Device.SharedController.msr_disable(ident);

        /// <summary>If already connected to a device, the ICC or RF functions are turned off by default.
        ///          Use this function if also if already connected to MSR function.
        ///          Please the condition in msr_disable() for more details on when to use this function</summary>
        public RETURN_CODE msr_enable(string ident = "") => IDT_Device.SharedController.msr_enable(ident);

        public RETURN_CODE device_setLanguage(int val, string ident = "") => IDT_Device.SharedController.device_setLanguage(val, ident);

        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption, string ident = "") => IDT_Device.SharedController.msr_getSwipeEncryption(ref encryption, ident);

        public RETURN_CODE device_getTransArmorID(ref string TID, string ident = "") => IDT_Device.SharedController.device_getTransArmorID(ref TID, ident);

        public RETURN_CODE device_setTransArmorID(string TID, string ident = "") => IDT_Device.SharedController.device_setTransArmorID(TID, ident);

        public RETURN_CODE device_enableAdminKey(bool enable, string ident = "") => IDT_Device.SharedController.device_enableAdminKey(enable, ident);

        public RETURN_CODE msr_setExpirationMask(bool mask, string ident = "") => IDT_Device.SharedController.msr_setExpirationMask(mask, ident);

        public RETURN_CODE msr_getExpirationMask(ref byte value, string ident = "") => IDT_Device.SharedController.msr_getExpirationMask(ref value, ident);

        public RETURN_CODE msr_setClearPANID(byte val, string ident = "") => IDT_Device.SharedController.msr_setClearPANID(val, ident);

        public RETURN_CODE msr_getClearPANID(ref byte value, string ident = "") => IDT_Device.SharedController.msr_getClearPANID(ref value, ident);

        public RETURN_CODE msr_getSwipeMaskOption(ref byte option, string ident = "") => IDT_Device.SharedController.msr_getSwipeMaskOption(ref option, ident);

        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3, string ident = "") => IDT_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3, ident);


        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0, string ident = "") => IDT_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0, ident);

        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option, string ident = "") => IDT_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option, ident);

        /// <summary>Obtains the device's Reader status</summary>
        /// <param name="enabled">MSR is on and ready for swipe</param>
        /// <param name="isBufferMode">Buffer Mode is enabled</param>
        /// <param name="withNotification">Buffer mode with notification is enabled</param>
        public RETURN_CODE msr_getFunctionStatus(ref bool enabled, ref bool isBufferMode, ref bool withNotification, string ident = "") => IDT_Device.SharedController.msr_getFunctionStatus(ref enabled, ref isBufferMode, ref withNotification, ident);

        public RETURN_CODE device_rebootDevice(string ident = "") => IDT_Device.SharedController.device_rebootDevice(ident);

        public RETURN_CODE device_sendVivoCommandP4(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") => IDT_Device.SharedController.device_sendVivoCommandP4(command, subCommand, data, ref response, ident);

        public RETURN_CODE device_sendVivoCommandP4_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") => IDT_Device.SharedController.device_sendVivoCommandP4_ext(command, subCommand, data, ref response, timeout, noResponse, ident);

        public RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots, string ident = "") => IDT_Device.SharedController.config_getStatusKeySlots(ref keyslots, ident);

        public RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "") => IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);

        /// <summary>Switching the current interface  mode between USB HID KEYBOARD mode and USB HID MSR mode.
        ///  This API can only be used for USB KB device
        /// </summary>
        /// <param name="bIsUSBKeyboardMode">if is USB HID KEYBOARD</param>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            string IgnoreIdent = "";
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref IgnoreIdent);
        }

        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref System.String ident) => IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);

        public RETURN_CODE device_startRKI(string ident = "") => IDT_Device.SharedController.device_startRKI(false, ident, false, null);

        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") => IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);

        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") => IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);

        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground, false, null, false);

        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);

        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);

        public RETURN_CODE device_readConfigurationToMemory(string memo, GardaTia.Configs.InstallRules rules, System.Collections.Generic.List<GardaTia.Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false) => IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);

        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "") => IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false) => IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);

    }
}
