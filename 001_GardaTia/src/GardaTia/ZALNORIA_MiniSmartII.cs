/*
 * Exposes a front end for the MiniSmartII reader type that holds no device state of its own and
 * hands all work to ZALNORIA_Device. Static methods choose the serial connection for this device
 * type, read and set command timeouts, register callbacks, change EMV flags and fetch display
 * text. Device operations are instance methods reached through the lazily created
 * SharedController. Each one forwards its arguments, including the optional ident string, to
 * ZALNORIA_Device.SharedController and returns that call's result unchanged.
 */
using System;
using System.Collections.Generic;


namespace GardaTia
{
    /// <summary>
    /// Sealed, with a private constructor, so SharedController is the only way to get an instance.
    /// The instance carries no fields; it exists so that device operations can be called as
    /// instance methods.
    /// </summary>
    public sealed class ZALNORIA_MiniSmartII
    {
        /// <summary>
        /// Marked volatile so a thread that sees a non-null reference without taking the lock also
        /// sees a fully constructed object in the double-checked getter below.
        /// </summary>
        private static volatile ZALNORIA_MiniSmartII sharedController;//singleton
        private static object syncRoot = new Object(); //lock obj

        /// <summary>
        /// Kept private so no caller can create a second instance alongside the one held in
        /// sharedController.
        /// </summary>
        private ZALNORIA_MiniSmartII()
        {

        }

        /// <summary>
        /// If the current device is already a MiniSmartII on a serial interface, returns true
        /// without reconnecting. Otherwise it asks ZALNORIA_Device to open the given port using the
        /// IDG protocol and returns that call's result. A false result comes only from the
        /// ZALNORIA_Device call.
        /// </summary>
        public static bool useSerialPort(int port)
        {
            // Both conditions must hold for the shortcut. A MiniSmartII on another interface, or
            // another device already on serial, still goes through a new useSerialPort call.
            if ((ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII)
                &&
               (ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
                return true;
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII,
                                        DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                                        port);
        }

        /// <summary>
        /// Both timeout accessors keep no copy here; the value lives in ZALNORIA_Device for the
        /// given ident, where an empty ident is the default.
        /// </summary>
        public static int getCommandTimeout(String ident = "")
        {
            return ZALNORIA_Device.getCommandTimeout(ident);
        }

        public static void setCommandTimeout(int milliseconds, string ident = "")
        {
            ZALNORIA_Device.setCommandTimeout(milliseconds, ident);
        }

        /// <summary>
        /// Same shortcut as the single-argument overload, but it also passes the baud rate. The two
        /// trailing empty strings fill the path and a further string argument that the
        /// Windows-style port number does not need.
        /// </summary>
        public static bool useSerialPort(int port, int baud)
        {
            if ((ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII)
              &&
             (ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
                return true;
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII,
                                        DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                                        port, baud, "", "");
        }

        /// <summary>
        /// For a device path rather than a port number, this overload uses DEVICE_PROTOCOL_SERIAL
        /// instead of IDG and passes 0 for both port and baud. It keeps the same early return when
        /// a serial MiniSmartII is already active.
        /// </summary>
        public static bool useSerialPortLinux(string path)
        {
            if ((ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII)
             &&
            (ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
                return true;
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII,
                                        DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_SERIAL,
                                        0, 0, path, "");
        }
        /// <summary>
        /// Like the path-only overload, but it passes the caller's baud. For example,
        /// ("/dev/ttyUSB0", 115200) reaches ZALNORIA_Device as port 0, baud 115200, with that path.
        /// </summary>
        public static bool useSerialPortLinux(string path, int baud)
        {
            if ((ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII)
             &&
            (ZALNORIA_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
                return true;
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII,
                                        DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_SERIAL,
                                        0, baud, path, "");
        }

        /// <summary>
        /// Reading SharedController forces the singleton to be created, and it also runs the
        /// getDeviceType call in the getter. The local variable is only there to make the read a
        /// statement.
        /// </summary>
        public static void initSC()
        {
            ZALNORIA_MiniSmartII initializer = SharedController;
        }

        public static ZALNORIA_MiniSmartII SharedController
        {
            get
            {
                // Double-checked locking. The outer test skips the lock once the instance exists.
                // The inner test stops two threads that both passed the outer test from each
                // creating an instance.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_MiniSmartII();
                    }
                }
                // Runs on every access, not only the first, before the shared instance is
                // returned.
                ZALNORIA_Device.getDeviceType();
                return sharedController;
            }
        }

        /// <summary>
        /// The callback is stored by ZALNORIA_Device, so it is shared with anything else that
        /// registers there. This class does not keep it.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }
        /// <summary>
        /// This overload takes a native function pointer plus a SynchronizationContext and passes
        /// both through unchanged.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Takes an int type and forwards it unchanged. The parameterless device_startRKI further
        /// down calls a different overload that takes a bool.
        /// </summary>
        public RETURN_CODE device_StartRKI(int type, String ident = "")
        {
            return ZALNORIA_Device.SharedController.device_StartRKI(type, ident);
        }

        public static String SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        public RETURN_CODE device_getDateTime(ref byte[] dateTime, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getDateTime(ref dateTime, ident);
        }

        public RETURN_CODE device_enableSecureHeadForMSII(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enableSecureHeadForMSII(ident);
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }
        
        public RETURN_CODE config_getModelNumber(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getModelNumber(ref response, ident);
        }

        public RETURN_CODE icc_setClearPANID(byte prePAN, byte postPAN, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_setClearPANID(prePAN, postPAN, ident);
        }

        public RETURN_CODE icc_getClearPANID(ref byte prePAN, ref byte postPAN, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_getClearPANID(ref prePAN, ref postPAN, ident);
        }
        
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response, ident);
        }

        /// <summary>
        /// Unlike most members here it returns bool, not RETURN_CODE. The call goes to
        /// setCmdTimeOutDuration on the device instance, not to the static setCommandTimeout.
        /// </summary>
        public bool config_setCmdTimeOutDuration(int newTimeOut, string ident = "")
        {
            return ZALNORIA_Device.SharedController.setCmdTimeOutDuration(newTimeOut, ident);
        }

        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice(ident);
        }

        /// <summary>
        /// calcLRC is passed through as given. The response array is replaced through ref by the
        /// callee, so the caller's variable may point to a new array afterward.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(String cmd, bool calcLRC, ref byte[] response, string ident = "")
        {

            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }
        /// <summary>
        /// Adds a timeout and a noResponse flag to device_sendDataCommand. Both are forwarded
        /// unchanged to the _ext call.
        /// </summary>
        public RETURN_CODE device_sendDataCommand_ext(String cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {

            return ZALNORIA_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }

        public RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] response, string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident);
        }

        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn, string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_getAPDU_KSN(ref ksn, ident);
        }

        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref status, ident);
        }

        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format, string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref format, ident);
        }

        public RETURN_CODE device_getKeyTypeForICCDUKPT(ref byte type, string ident = "")
        {

            return ZALNORIA_Device.SharedController.device_getKeyTypeForICCDUKPT(ref type, ident);
        }
        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref type, ident);
        }

        public RETURN_CODE icc_getReadingCharacteristics(ref string mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_getReadingCharacteristics(ref mode, ident);
        }

        public RETURN_CODE icc_powerOffICC(string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_powerOffICC(ident);
        }

        /// <summary>
        /// Exposes only the ATR output and always passes 0 as the extra argument of the underlying
        /// icc_powerOnICC.
        /// </summary>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR, 0, ident);
        }

        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_setKeyFormatForICCDUKPT(encryption, ident);
        }

        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_setKeyTypeForICCDUKPT(encryption, ident);
        }

        public RETURN_CODE icc_setReadingCharacteristics(int mode, string ident = "")
        {

            return ZALNORIA_Device.SharedController.icc_setReadingCharacteristics(mode, ident);
        }

        /// <summary>
        /// These three EMV settings are static and go straight to ZALNORIA_Device, so they need no
        /// SharedController instance. They apply to whatever ident is given.
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate, string ident = "")
        {
            ZALNORIA_Device.emv_autoAuthenticate(authenticate, ident);
        }
        public static void emv_autoAuthenticateTags(bool authenticate, byte[] tags, string ident = "")
        {
            ZALNORIA_Device.emv_autoAuthenticateTags(authenticate, tags, ident);
        }
        public static void emv_allowFallback(bool allow, string ident = "")
        {
            ZALNORIA_Device.emv_allowFallback(allow, ident);
        }
        public RETURN_CODE emv_cancelTransaction(string ident = "")
        {

            return ZALNORIA_Device.SharedController.emv_cancelTransaction(ident);
        }
        /// <summary>
        /// forceOnline and isFastEMV are passed through as given, with isFastEMV defaulting to
        /// false and ident to empty.
        /// </summary>
        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {

            return ZALNORIA_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /// <summary>
        /// Amount and other amount arrive as doubles with a separate exponent and type; all of them
        /// go unchanged to emv_startTransaction.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        /// <summary>
        /// Another name for emv_activateTransaction. It makes the identical forwarding call with
        /// the same arguments.
        /// </summary>
        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {

            return ZALNORIA_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /// <summary>
        /// Another name for emv_startTransaction, forwarding the same nine arguments in the same
        /// order.
        /// </summary>
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident);
        }

        /// <summary>
        /// Forwards the host outcome (commError, authCode, iad, tlvScripts, tlv) to finish a
        /// transaction. The byte arrays are passed by value, so the callee gets the caller's
        /// references.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }

        /// <summary>
        /// The three callbackResponse methods reply to prompts raised through the registered
        /// callback. Each forwards the caller's LCD selection, PIN data or MSR data.
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "")
        {

            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection, ident);
        }

        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {

            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident = "")
        {

            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR, ident);
        }

        public RETURN_CODE device_setDateTime(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setDateTime(ident);
        }

        /// <summary>
        /// Always passes false as the bool argument of the underlying device_startRKI, so this
        /// entry point never sets that flag.
        /// </summary>
        public RETURN_CODE device_startRKI(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_startRKI(false, ident);
        }

        public RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersion(ref response, ident);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident);
        }

        public RETURN_CODE device_sendPAE(String command, ref String response, int timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident);
        }

        /// <summary>
        /// The tags array chooses which results to retrieve. tlv is a ref ZALNORIATransactionData
        /// that the callee may fill or replace.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident);
        }

        public RETURN_CODE emv_removeApplicationData(byte[] AID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeApplicationData(AID, ident);
        }

        public RETURN_CODE emv_removeAllApplicationData(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeAllApplicationData(ident);
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeCAPK(capk, ident);
        }

        public RETURN_CODE emv_removeAllCAPK(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCAPK(ident);
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeCRL(crlList, ident);
        }

        public RETURN_CODE emv_removeAllCRL(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCRL(ident);
        }

        public RETURN_CODE emv_removeTerminalData(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeTerminalData(ident);
        }

        /// <summary>
        /// The AID list comes back as a jagged array through ref. Its shape is decided entirely by
        /// the underlying call.
        /// </summary>
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident);
        }

        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPK(capk, ref key, ident);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPKList(ref keys, ident);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCRLList(ref list, ident);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setApplicationData(name, tlv, ident);
        }

        public RETURN_CODE emv_setCAPK(byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setCAPK(key, ident);
        }

        public RETURN_CODE emv_setCRL(byte[] list, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setCRL(list, ident);
        }

        /// <summary>
        /// Unlike emv_setTerminalData, this returns two extra outputs through ref, rejectedTLV and
        /// convertedTLV. overwrite defaults to false.
        /// </summary>
        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalData(tlv, ident);
        }

        public RETURN_CODE emv_addTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_addTerminalData(tlv, ident);
        }

        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident);
        }

        /// <summary>
        /// The only instance method that does not reach the device. It maps the code to text
        /// through errorCode.getErrorString.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        /// <summary>
        /// Static; reads text from DisplayMessages for the given language and identifier and writes
        /// it into the two caller-supplied strings.
        /// </summary>
        public static void lcd_retrieveMessage(
            DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang,
            DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id,
            ref string line1,
            ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

        /// <summary>
        /// Returns bool rather than RETURN_CODE. cData is passed by ref and may be modified or
        /// replaced by the callee.
        /// </summary>
        public bool createFastEMVData(ref ZALNORIATransactionData cData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.createFastEMVData(ref cData, ident);
        }

        /// <summary>
        /// isProd and isMultiKey go through unchanged. The status text and the key dictionary come
        /// back through ref parameters.
        /// </summary>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// Same as device_getRKIStatus but without the isProd flag.
        /// </summary>
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// The zip bytes, ident and isForeground go to the device call in that order, which differs
        /// from the order in this method's signature.
        /// </summary>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }

        /// <summary>
        /// Passes the zip bytes along with a file name, operation type and firmware-match flag.
        /// isForeground defaults to false.
        /// </summary>
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, String filename, VC_OPERATION_TYPE type, bool matchFW, String ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_sendConfiguration(String filename, VC_OPERATION_TYPE type, bool matchFW, String ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        /// <summary>
        /// Passes the memo, install rules and command list as given.
        /// device_getConfigurationFromMemory then returns the stored result as JSON.
        /// </summary>
        public RETURN_CODE device_readConfigurationToMemory(String memo, Configs.InstallRules rules, List<Configs.DeviceCommand> cmds, String ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }

        public RETURN_CODE device_getConfigurationFromMemory(ref string json, String ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        /// <summary>
        /// Forwards the key type, key name and performOnForeground flag. The flag defaults to
        /// false.
        /// </summary>
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, String keyName, String ident = "", bool performOnForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

    } //End ZALNORIA_MiniSmartII
}
