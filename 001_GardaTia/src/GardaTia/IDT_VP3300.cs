/*
 * Exposes card-reader operations for one device type through a single object, while IDT_Device
 * does all the real work. Static members either call static IDT_Device methods directly or, for
 * serial setup, fix the device type to IDT_DEVICE_VP3300 and the protocol to DEVICE_PROTOCOL_IDG
 * before delegating. Instance members hold no state: each one fetches IDT_Device.SharedController
 * and passes its arguments straight through, including the trailing ident string, then returns the
 * RETURN_CODE it gets back. This class enforces no order between connection setup, callback
 * registration and the instance calls; any such ordering is handled by IDT_Device.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GardaTia
{
    /// <summary>
    /// Sealed with a private constructor, so SharedController is the only way to get an instance;
    /// the instance has no fields, so one shared object is all that is ever needed.
    /// </summary>
    public sealed class IDT_VP3300
    {
        //lock
        private static volatile IDT_VP3300 sharedController;
        /// <summary>
        /// Private lock object used only around the creation step in SharedController, so no
        /// outside code can take the same lock.
        /// </summary>
        private static Object syncRoot = new Object();

        /// <summary>
        /// Empty and private: creating the singleton has no side effects beyond the allocation, so
        /// when it happens does not matter.
        /// </summary>
        private IDT_VP3300() { }

        /// <summary>
        /// Reads SharedController and discards the result, only to force the singleton into
        /// existence up front; the local is never used.
        /// </summary>
        public static void initSC()
        {
            var xdev = SharedController;
        }

        //Thread safe singleton
        public static IDT_VP3300 SharedController
        {
            get
            {
                // Double-checked locking: this first check lets every call after creation skip the
                // lock entirely.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        // The second check, under the lock, stops two threads that both saw null
                        // outside from each creating an instance.
                        if (sharedController == null)
                            sharedController = new IDT_VP3300();
                    }
                }
                // Returned outside the lock; because the field is volatile, this read sees the
                // instance written inside the lock.
                return sharedController;
            }

        }

        //wrappers for IDT_Device.cs
        //static methods go here

        public static bool useSerialPort(int port)
        {            
            // Early return: if IDT_Device already reports this device type on a serial interface,
            // the method returns true without opening anything. Only type and interface are
            // compared, not the port, so a call naming a different port while such a link is
            // active still returns true and leaves the existing connection unchanged.
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300 && IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return true;
            }

            // Otherwise IDT_Device opens the given port with the device type and the IDG protocol
            // fixed, and its bool result is returned as is.
            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
        }

        /// <summary>
        /// Follows the same flow as the one-argument overload and also passes baud; the early
        /// return ignores baud too, so a new rate is not applied while a serial link of this type
        /// is active.
        /// </summary>
        public static bool useSerialPort(int port, int baud)
        {
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300 && IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                return true;
            }

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VP3300, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud);
        }

        /// <summary>
        /// The timeout pair reads and writes the command timeout, in milliseconds, that IDT_Device
        /// keeps; nothing here checks the value, so zero or a negative number is forwarded
        /// unchanged.
        /// </summary>
        public static int getCommandTimeout(string ident = "")
        {
            return IDT_Device.getCommandTimeout(ident);
        }

        public static void setCommandTimeout(int milliseconds, string ident = "")
        {
            IDT_Device.setCommandTimeout(milliseconds, ident);
        }

        /// <summary>
        /// Callback registration is handed entirely to IDT_Device; this class keeps no reference to
        /// the delegate.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Takes a raw IntPtr plus a SynchronizationContext and passes both unchanged to the
        /// matching IDT_Device overload.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Static pass-through that returns IDT_Device.SDK_Version() directly, with no instance
        /// involved.
        /// </summary>
        public static string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }

        //instance methods go here

        //config
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            // All instance wrappers from here down share one pattern: fetch
            // IDT_Device.SharedController on each call and forward. ref arguments stay ref, so
            // whatever the callee writes lands directly in the caller's variable.
            return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
        }

        //device
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }

        public RETURN_CODE device_setQuickChipHIDMode(byte mode, string ident = "")
        {
            // The mode byte goes through unvalidated; which values are accepted is decided by
            // IDT_Device.
            return IDT_Device.SharedController.device_setQuickChipHIDMode(mode, ident);
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
        {
            // cmd is passed as a string, and calcLRC is forwarded so IDT_Device decides whether to
            // append a check value; the raw reply comes back through the ref byte array.
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }

        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            // Differs from device_sendDataCommand only in the extra timeout and noResponse
            // arguments, which are forwarded exactly as given.
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }

        //msr
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "")
        {
            // Start and cancel of a swipe form a pair, but this class tracks nothing between them;
            // whether a swipe is pending is known only to IDT_Device.
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }

        public RETURN_CODE msr_cancelMSRSwipe(string ident = "")
        {
            return IDT_Device.SharedController.msr_cancelMSRSwipe(ident);
        }

        //emv
        public static void emv_autoAuthenticate(bool authenticate, string ident = "")
        {
            // These three EMV settings are static and call static IDT_Device methods, so they need
            // no SharedController; they return void, so callers get no RETURN_CODE to check.
            IDT_Device.emv_autoAuthenticate(authenticate, ident);
        }

        public static void emv_autoAuthenticateTags(bool authenticate, byte[] tags, string ident = "")
        {
            IDT_Device.emv_autoAuthenticateTags(authenticate, tags, ident);
        }

        public static void emv_allowFallback(bool allow, string ident = "")
        {
            IDT_Device.emv_allowFallback(allow, ident);
        }

        public RETURN_CODE emv_cancelTransaction(string ident = "")
        {
            // Contact and contactless paths each have their own cancel; device_cancelTransaction
            // further down is a third, device-level variant.
            return IDT_Device.SharedController.emv_cancelTransaction(ident);
        }

        public RETURN_CODE ctls_cancelTransaction(string ident = "")
        {
            return IDT_Device.SharedController.ctls_cancelTransaction(ident);
        }

        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            // All nine arguments go through in the same order. No scaling of amount or amtOther by
            // exponent happens here, so any such conversion is done by IDT_Device.
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            // Activation takes no amount, only timeout, tags and the two flags, all passed through
            // unchanged.
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, string ident = "")
        {
            // updatedTLV is handed over as the caller's own array reference.
            return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident);
        }

        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            // Contactless twin of emv_startTransaction, with an identical parameter list and
            // forwarding order.
            return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "")
        {
            // The command string and timeout go through unchanged, and the reply is written to the
            // caller's string through ref.
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }

        public RETURN_CODE ctls_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            // Contactless counterpart of emv_activateTransaction, with the same arguments.
            return IDT_Device.SharedController.ctls_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool isFastEMV = false, string ident = "")
        {
            // IDT_Device's method takes more parameters than this wrapper exposes: null is fixed
            // in the slot after tags and 0 in the slot after isFastEMV, so callers of this wrapper
            // cannot set them.
            return IDT_Device.SharedController.device_startTransaction(amount, amtOther, exponent, type, timeout, tags, null, isFastEMV, 0, ident);
        }

        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, bool isFastEMV = false, string ident = "")
        {
            // Same pattern as device_startTransaction: null is fixed in the slot after tags.
            return IDT_Device.SharedController.device_activateTransaction(timeout, tags, null, isFastEMV, ident);
        }

        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "")
        {
            // commError, authCode, iad, tlvScripts and tlv are all forwarded as given; null or
            // empty arrays reach IDT_Device unchanged.
            return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }

        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "")
        {
            // The three emv_callbackResponse wrappers differ only in payload: an LCD mode with a
            // selection byte, a PIN mode with KSN and PIN arrays, or an MSR array.
            return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection, ident);
        }

        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponseMSR(MSR, ident);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response, string ident = "")
        {
            // The check-value and kernel-version getters all return text by writing to the
            // caller's string through ref.
            return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response, ident);
        }

        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv, string ident = "")
        {
            // tlv is passed by ref, so the callee may replace the IDTTransactionData object the
            // caller holds rather than only fill it in.
            return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident);
        }

        public RETURN_CODE emv_removeApplicationData(byte[] AID, string ident = "")
        {
            return IDT_Device.SharedController.emv_removeApplicationData(AID, ident);
        }

        public RETURN_CODE ctls_removeApplicationData(byte[] AID, string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeApplicationData(AID, ident);
        }

        /// <summary>
        /// Bulk removal exists for application data (EMV only), CAPKs (both paths) and CRLs (EMV
        /// only); single-item removals take the identifying byte array as given.
        /// </summary>
        public RETURN_CODE emv_removeAllApplicationData(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllApplicationData(ident);
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk, string ident = "")
        {
            return IDT_Device.SharedController.emv_removeCAPK(capk, ident);
        }

        public RETURN_CODE ctls_removeCAPK(byte[] capk, string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeCAPK(capk, ident);
        }

        public RETURN_CODE emv_removeAllCAPK(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllCAPK(ident);
        }

        public RETURN_CODE ctls_removeAllCAPK(string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeAllCAPK(ident);
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList, string ident = "")
        {
            return IDT_Device.SharedController.emv_removeCRL(crlList, ident);
        }

        public RETURN_CODE emv_removeAllCRL(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllCRL(ident);
        }

        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident);
        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv, ident);
        }

        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            // AID lists come back as jagged byte[][] arrays through ref, unlike the CAPK and CRL
            // lists below, which are flat byte[] arrays.
            return IDT_Device.SharedController.emv_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            // capk identifies the key to fetch; the key bytes are written to the ref array.
            return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key, ident);
        }

        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveCAPK(capk, ref key, ident);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys, ident);
        }

        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveCAPKList(ref keys, ident);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCRLList(ref list, ident);
        }

        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            // Terminal data comes back as a single TLV byte array for either path.
            return IDT_Device.SharedController.ctls_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE emv_removeTerminalData(string ident = "")
        {
            // Only the EMV path has a terminal-data removal in this class.
            return IDT_Device.SharedController.emv_removeTerminalData(ident);
        }

        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, string ident = "")
        {
            // The EMV path takes a separate name array alongside the TLV, while
            // ctls_setApplicationData takes only the TLV.
            return IDT_Device.SharedController.emv_setApplicationData(name, tlv, ident);
        }

        public RETURN_CODE ctls_setApplicationData(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setApplicationData(tlv, ident);
        }

        public RETURN_CODE ctls_setDefaultConfiguration(string ident = "")
        {
            // Takes only ident, so whatever defaults it applies come from IDT_Device.
            return IDT_Device.SharedController.ctls_setDefaultConfiguration(ident);
        }

        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv, string ident = "")
        {
            // Configuration groups are written as TLV; reading, removal and listing by group
            // number follow further down.
            return IDT_Device.SharedController.ctls_setConfigurationGroup(tlv, ident);
        }

        public RETURN_CODE emv_setCAPK(byte[] key, string ident = "")
        {
            return IDT_Device.SharedController.emv_setCAPK(key, ident);
        }

        public RETURN_CODE ctls_setCAPK(byte[] key, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setCAPK(key, ident);
        }

        public RETURN_CODE emv_setCRL(byte[] list, string ident = "")
        {
            return IDT_Device.SharedController.emv_setCRL(list, ident);
        }

        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration, string ident = "")
        {
            // Major configuration is exchanged as a plain int in both directions, with no range
            // check here.
            return IDT_Device.SharedController.emv_getTerminalMajorConfiguration(ref configuration, ident);
        }

        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, string ident = "")
        {
            return IDT_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident);
        }

        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, string ident = "")
        {
            // Entries that are rejected or converted come back in two ref arrays; overwrite
            // defaults to false and is forwarded, while the contactless variant below has no
            // overwrite parameter at all.
            return IDT_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv, string ident = "")
        {
            // Both emv_setTerminalData and emv_addTerminalData forward only the TLV; how the two
            // differ is decided by IDT_Device.
            return IDT_Device.SharedController.emv_setTerminalData(tlv, ident);
        }

        public RETURN_CODE emv_addTerminalData(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_addTerminalData(tlv, ident);
        }

        public RETURN_CODE ctls_setTerminalData(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setTerminalData(tlv, ident);
        }

        public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, string ident = "")
        {
            // Same rejected/converted output pair as the EMV version, without overwrite.
            return IDT_Device.SharedController.ctls_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, ident);
        }

        public RETURN_CODE device_pingDevice(string ident = "")
        {
            return IDT_Device.SharedController.device_pingDevice(ident);
        }

        public RETURN_CODE device_buzzer(string ident = "")
        {
            return IDT_Device.SharedController.device_buzzer(ident);
        }

        public RETURN_CODE device_cancelTransaction(string ident = "")
        {
            return IDT_Device.SharedController.device_cancelTransaction(ident);
        }

        public RETURN_CODE device_setLED(byte indexLED, byte control, string ident = "")
        {
            // Forwards both bytes as given; device_controlLED near the end reaches a different
            // IDT_Device method with extra fixed values.
            return IDT_Device.SharedController.device_setLED(indexLED, control, ident);
        }

        public RETURN_CODE device_controlUserInterface(byte[] values, string ident = "")
        {
            return IDT_Device.SharedController.device_controlUserInterface(values, ident);
        }

        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")
        {
            // The command and sub-command bytes plus the data array are sent as given, and the
            // reply is written through ref.
            return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
        }

        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            // Extends device_sendVivoCommandP2 with timeout and noResponse, forwarded unchanged.
            return IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv, string ident = "")
        {
            // group is a plain int passed through; the group's TLV is written to the ref array.
            return IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv, ident);
        }

        public RETURN_CODE ctls_removeConfigurationGroup(int group, string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
        }

        public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response, string ident = "")
        {
            // Returns every group as a jagged byte[][] array through ref.
            return IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref response, ident);
        }

        public RETURN_CODE device_setBurstMode(byte mode, string ident = "")
        {
            // The burst and poll mode setters take one byte each; device_getPollMode reads the
            // poll value back through ref.
            return IDT_Device.SharedController.device_setBurstMode(mode, ident);
        }

        public RETURN_CODE device_setPollMode(byte mode, string ident = "")
        {
            return IDT_Device.SharedController.device_setPollMode(mode, ident);
        }

        public RETURN_CODE device_getPollMode(ref byte mode, string ident = "")
        {
            return IDT_Device.SharedController.device_getPollMode(ref mode, ident);
        }

        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL, string ident = "")
        {
            // index, enabled, merchantID and merchantURL are forwarded unchanged;
            // device_getMerchantRecord further down returns the stored record as raw bytes.
            return IDT_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL, ident);
        }

        public RETURN_CODE device_startRKI(string ident = "")
        {
            // Passes a fixed false as the first argument; device_StartRKI further down, whose name
            // differs only by a capital S, forwards an int type instead.
            return IDT_Device.SharedController.device_startRKI(false, ident);
        }

        public static RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
        {
            // Static, yet still routed through IDT_Device.SharedController, so it can be called
            // without fetching this class's singleton.
            return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident);
        }

        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "")
        {
            return IDT_Device.SharedController.icc_getICCReaderStatus(ref status, ident);
        }

        public RETURN_CODE icc_powerOffICC(string ident = "")
        {
            return IDT_Device.SharedController.icc_powerOffICC(ident);
        }

        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces, string ident = "")
        {
            // interfaces is forwarded as given, and the answer bytes are written to the ref ATR
            // array.
            return IDT_Device.SharedController.icc_powerOnICC(ref ATR, interfaces, ident);
        }

        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response, string ident = "")
        {
            // The APDU is sent as a string, and the response bytes come back through ref.
            return IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident);
        }

        public RETURN_CODE device_enablePassThrough(bool enablePassThrough, string ident = "")
        {
            return IDT_Device.SharedController.device_enablePassThrough(enablePassThrough, ident);
        }

        public String device_getResponseCodeString(RETURN_CODE eCode)
        {
            // The only instance method that never reaches IDT_Device: it maps the code to text
            // through errorCode.getErrorString, takes no ident and does no device I/O.
            return errorCode.getErrorString(eCode);
        }

        public RETURN_CODE device_getTransactionResults(ref IDTTransactionData results, string ident = "")
        {
            return IDT_Device.SharedController.device_getTransactionResults(ref results, ident);
        }

        public RETURN_CODE config_getDate(ref int year, ref int month, ref int day, string ident = "")
        {
            // Date and time are split into separate ints in both directions, with no range check
            // on year, month, day, hour or minute here.
            return IDT_Device.SharedController.config_getDate(ref year, ref month, ref day, ident);
        }

        public RETURN_CODE config_setDate(int year, int month, int day, string ident = "")
        {
            return IDT_Device.SharedController.config_setDate(year, month, day, ident);
        }

        public RETURN_CODE config_getTime(ref int hour, ref int minute, string ident = "")
        {
            return IDT_Device.SharedController.config_getTime(ref hour, ref minute, ident);
        }

        public RETURN_CODE config_setTime(int hour, int minute, string ident = "")
        {
            return IDT_Device.SharedController.config_setTime(hour, minute, ident);
        }

        public RETURN_CODE device_setDateTime(string ident = "")
        {
            // Takes no value, so the date and time it sets are chosen inside IDT_Device.
            return IDT_Device.SharedController.device_setDateTime(ident);
        }

        public RETURN_CODE device_getDateTime(ref byte[] dateTime, string ident = "")
        {
            return IDT_Device.SharedController.device_getDateTime(ref dateTime, ident);
        }

        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            // Static, with no device involved: both lines of text come from DisplayMessages and
            // are written to the caller's strings through ref.
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

        public RETURN_CODE device_StartRKI(int type, string ident = "")
        {
            return IDT_Device.SharedController.device_StartRKI(type, ident);
        }

        public RETURN_CODE device_getDrlReaderRiskPara(byte index, ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.device_getDrlReaderRiskPara(index, ref tlv, ident);
        }

        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc, string ident = "")
        {
            // The two flags, for magnetic-stripe and chip, are forwarded together; the getter
            // below returns both through ref.
            return IDT_Device.SharedController.config_setEncryptionControl(msr, icc, ident);
        }

        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc, string ident = "")
        {
            return IDT_Device.SharedController.config_getEncryptionControl(ref msr, ref icc, ident);
        }

        public bool createFastEMVData(ref IDTTransactionData cData, string ident = "")
        {
            // Returns a bool, not a RETURN_CODE, and may replace the caller's IDTTransactionData
            // through ref.
            return IDT_Device.SharedController.createFastEMVData(ref cData, ident);
        }

        public RETURN_CODE device_controlLED(byte indexLED, byte control, string ident = "")
        {
            // Two fixed 500 values go in the parameter slots after control, so callers of this
            // wrapper cannot change them.
            return IDT_Device.SharedController.device_controlLED(indexLED, control, 500, 500, ident);
        }

        public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record, string ident = "")
        {
            return IDT_Device.SharedController.device_getMerchantRecord(index, ref record, ident);
        }

        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return IDT_Device.SharedController.device_rebootDevice(ident);
        }
        public RETURN_CODE device_getProductType(ref byte[] type, string ident = "")
        {
            // The device-information getters that follow return either a raw byte array or text
            // through ref.
            return IDT_Device.SharedController.device_getProductType(ref type, ident);
        }
        public RETURN_CODE device_getCashTranRiskPara(ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.device_getCashTranRiskPara(ref tlv, ident);
        }
        public RETURN_CODE device_getHardwareInfor(ref string ascii, string ident = "")
        {
            return IDT_Device.SharedController.device_getHardwareInfor(ref ascii, ident);
        }
        public RETURN_CODE device_getModuleVer(ref string moduleVer, string ident = "")
        {
            return IDT_Device.SharedController.device_getModuleVer(ref moduleVer, ident);
        }
        public RETURN_CODE device_getUIDofMCU(ref string uid, string ident = "")
        {
            return IDT_Device.SharedController.device_getUIDofMCU(ref uid, ident);
        }
        public RETURN_CODE device_getUsbBootLoader(ref string bootLoader, string ident = "")
        {
            return IDT_Device.SharedController.device_getUsbBootLoader(ref bootLoader, ident);
        }

        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            // keys is a ref Dictionary, so the callee may replace the caller's dictionary;
            // device_getAnyRKIStatus below has the same outputs but no isProd flag.
            return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        public RETURN_CODE emv_getEMVKernelVersionExt(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVKernelVersionExt(ref response, ident);
        }

        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            // ident comes before isForeground here, unlike most wrappers where ident is last; both
            // are forwarded in that order.
            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }

        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", 
            bool isForeground = false)
        {
            // zip, filename, operation type and matchFW are forwarded with isForeground defaulting
            // to false.
            return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            // Same as the zip variant, but it takes only a filename and no archive bytes.
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_readConfigurationToMemory(string memo, Configs.InstallRules rules, List<Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false)
        {
            // Forwards memo, rules and the command list as given; this class keeps nothing between
            // this call and device_getConfigurationFromMemory.
            return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }

        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "")
        {
            // The result is written to the caller's string through ref as JSON text.
            return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            // performOnForeground defaults to false and is forwarded unchanged along with the key
            // type and keyName.
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }
    }
}
