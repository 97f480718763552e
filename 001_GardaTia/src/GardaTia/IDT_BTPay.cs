/*
 * Gives a BTPay reader application one entry point to the shared IDT_Device layer, which holds the
 * connection and does the work. The static methods choose the serial link and set process-wide
 * options such as the command timeout, callbacks and EMV authentication flags. The instance
 * methods are reached through SharedController, and each one calls the matching method on
 * IDT_Device.SharedController and returns its RETURN_CODE or output. The class keeps no connection
 * or device state of its own; its only state is the one lazily created instance. That instance
 * serves purely as a handle, so every instance call works against whatever device IDT_Device
 * currently holds.
 */
using System;
using System.Threading;

namespace GardaTia
{

    public sealed class IDT_BTPay
    {
        /// <summary>
        /// Written only while syncRoot is held. It is volatile so that a thread which sees it
        /// non-null in the unlocked first check of SharedController also sees a fully constructed
        /// object.
        /// </summary>
        private static volatile IDT_BTPay sharedController;

        /// <summary>
        /// Lock object that guards creation of sharedController. It is not used for any other call.
        /// </summary>
        private static object syncRoot = new Object();

        /// <summary>
        /// Private, so SharedController is the only way to get an instance, and at most one is ever
        /// created.
        /// </summary>
        private IDT_BTPay() { }

        
        /// <summary>
        /// If IDT_Device already reports a BTPay on a serial interface, this returns true and opens
        /// nothing. Otherwise it asks IDT_Device to open the given port with the IDG protocol and
        /// returns that result. The port number is not compared. So a call with port 5 while a
        /// BTPay is serial-connected on port 3 returns true and leaves the link on port 3.
        /// </summary>
        public static bool useSerialPort(int port)
        {
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY &&
                IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            else
                return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTPAY, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
        }
        /// <summary>
        /// Has the same short-circuit as the port-only overload. When it does connect, it passes
        /// the baud rate through, and the two string arguments that the Linux overloads use for the
        /// device path are left empty.
        /// </summary>
        public static bool useSerialPort(int port, int baud)
        {
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY &&
                IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            else
                return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTPAY, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, "", "");
        }
		/// <summary>
		/// Linux form of the serial selection. It names the device by path instead of by port
		/// number, uses PROTOCOL_SERIAL_LINUX instead of IDG, and passes 0 for both port and baud.
		/// It skips connecting under the same BTPay-on-serial check as the other overloads.
		/// </summary>
		public static bool useSerialPortLinux(string path)
		{
			if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY &&
				IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
				return true;
			else
				return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTPAY, DEVICE_PROTOCOL_Types.PROTOCOL_SERIAL_LINUX, 0, 0, path, "");
		}
		/// <summary>
		/// Same as the path-only Linux overload, except the caller's baud rate is passed in place
		/// of 0. The port stays 0, because the path identifies the device.
		/// </summary>
		public static bool useSerialPortLinux(string path, int baud)
		{
			if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY &&
				IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
				return true;
			else
				return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTPAY, DEVICE_PROTOCOL_Types.PROTOCOL_SERIAL_LINUX, 0, baud, path, "");
		}
		/// <summary>
		/// Reads SharedController and throws the result away. Its only effect is to create the
		/// singleton now, instead of on first use.
		/// </summary>
		public static void initSC()
        {
            IDT_BTPay tmp = IDT_BTPay.SharedController;
        }
        /// <summary>
        /// Uses double-checked locking. The outer null test avoids taking the lock once the
        /// instance exists. The inner test stops a second thread from creating another instance.
        /// Example: threads A and B both see null, A takes the lock and creates the instance, then
        /// B takes the lock, sees it is non-null, and returns A's instance.
        /// </summary>
        public static IDT_BTPay SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            
                            sharedController = new IDT_BTPay();
                        }
                        
                    }
                }
                return sharedController;
            }
        }
        

        /// <summary>
        /// Static pass-throughs for the command timeout, in milliseconds. The ident string defaults
        /// to empty and goes to IDT_Device unchanged.
        /// </summary>
        public static int getCommandTimeout(string ident = "") { return IDT_Device.getCommandTimeout(ident); }
        public static void setCommandTimeout(int milliseconds, string ident = "") { IDT_Device.setCommandTimeout(milliseconds, ident); }

      	/// <summary>
      	/// The callback is registered on IDT_Device, not stored here. Because this method is
      	/// static, no instance is needed to register it.
      	/// </summary>
      	public static void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }
        /// <summary>
        /// Overload that passes a raw function pointer and a SynchronizationContext straight to
        /// IDT_Device.setCallback.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }
        /// <summary>
        /// Static toggles for EMV behaviour. Each one is forwarded with its ident to IDT_Device,
        /// and this class keeps no copy.
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate, string ident = "") { IDT_Device.emv_autoAuthenticate(authenticate, ident); }
        public static void emv_autoAuthenticateTags(bool authenticate, byte[] tags, string ident = "") { IDT_Device.emv_autoAuthenticateTags(authenticate, tags, ident); }
        public static void emv_allowFallback(bool allow, string ident = "") { IDT_Device.emv_allowFallback(allow, ident); }

        #region MilaRex.SharedController.BTPay APIs

        /// <summary>
        /// From here on, each instance method calls IDT_Device.SharedController. So the result
        /// depends on the connection IDT_Device holds, not on anything in this object.
        /// </summary>
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeoutstring, string ident = "") { return IDT_Device.SharedController.device_sendPAE(command, ref response, timeoutstring, ident); }


        /// <summary>
        /// Forwards the amounts, exponent, transaction type, timeout, tag list, forceOnline and
        /// isFastEMV to IDT_Device in the same order.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "") { return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ""); }
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, string ident = "") { return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident); }
        /// <summary>
        /// Passes the communication-error flag and the four byte arrays (authCode, iad, tlvScripts,
        /// tlv) through in the order IDT_Device expects them. The result comes back only as the
        /// RETURN_CODE.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "") { return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident); }
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "") { return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection, ident); }
        /// <summary>
        /// Passes the PIN mode, KSN and PIN arrays unchanged to IDT_Device's PIN callback response.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "") { return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident); }
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident = "") { return IDT_Device.SharedController.emv_callbackResponseMSR(MSR, ident); }
        public RETURN_CODE emv_cancelTransaction(string ident = "") { return IDT_Device.SharedController.emv_cancelTransaction(""); }
        public RETURN_CODE emv_getEMVKernelVersion(ref string response, string ident = "") { return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response, ident); }
        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response, string ident = "") { return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident); }
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response, string ident = "") { return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident); }
        /// <summary>
        /// The transaction result comes back through the ref IDTTransactionData. The tags array is
        /// passed on to IDT_Device as given.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv, string ident = "") { return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident); }



        /// <summary>
        /// The remove calls that take a byte array (AID, CAPK, CRL list) select what to delete. The
        /// removeAll forms take only ident.
        /// </summary>
        public RETURN_CODE emv_removeApplicationData(byte[] AID, string ident = "") { return IDT_Device.SharedController.emv_removeApplicationData(AID, ident); }
        public RETURN_CODE emv_removeAllApplicationData(string ident = "") { return IDT_Device.SharedController.emv_removeAllApplicationData( ident); }
        public RETURN_CODE emv_removeCAPK(byte[] capk, string ident = "") { return IDT_Device.SharedController.emv_removeCAPK(capk, ident); }
        public RETURN_CODE emv_removeAllCAPK(string ident = "") { return IDT_Device.SharedController.emv_removeAllCAPK(ident); }
        public RETURN_CODE emv_removeCRL(byte[] crlList, string ident = "") { return IDT_Device.SharedController.emv_removeCRL(crlList, ident); }
        public RETURN_CODE emv_removeAllCRL(string ident = "") { return IDT_Device.SharedController.emv_removeAllCRL(ident); }
        public RETURN_CODE emv_removeTerminalData(string ident = "") { return IDT_Device.SharedController.emv_removeTerminalData(ident); }
        /// <summary>
        /// The AID list is returned through a ref array of byte arrays, so the caller gets one
        /// inner array per entry IDT_Device returns.
        /// </summary>
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, string ident = "") { return IDT_Device.SharedController.emv_retrieveAIDList(ref response, ident); }
		public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "") { return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident); }
		public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "") { return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key, ""); }
        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, string ident = "") { return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys, ident); }
        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, string ident = "") { return IDT_Device.SharedController.emv_retrieveCRLList(ref list, ident); }
        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, string ident = "") { return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident); }
        /// <summary>
        /// Application data is set under a name given as bytes, together with its TLV payload. Both
        /// go to IDT_Device unchanged.
        /// </summary>
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, string ident = "") { return IDT_Device.SharedController.emv_setApplicationData(name, tlv, ident); }
        public RETURN_CODE emv_setCAPK(byte[] key, string ident = "") { return IDT_Device.SharedController.emv_setCAPK( key,  ident); }
        public RETURN_CODE emv_setCRL(byte[] list, string ident = "") { return IDT_Device.SharedController.emv_setCRL(list, ident); }

        /// <summary>
        /// Returns two extra results through ref: rejectedTLV and convertedTLV. Overwrite defaults
        /// to false and is forwarded as given.
        /// </summary>
        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, string ident = "") { return IDT_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident); }
        public RETURN_CODE emv_setTerminalData(byte[] tlv, string ident = "") { return IDT_Device.SharedController.emv_setTerminalData(tlv, ident); }
        /// <summary>
        /// The set, add and try-set calls for terminal data all take TLV bytes. They differ only in
        /// the IDT_Device method they call.
        /// </summary>
        public RETURN_CODE emv_addTerminalData(byte[] tlv, string ident = "") { return IDT_Device.SharedController.emv_addTerminalData(tlv, ident); }
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, string ident = "") { return IDT_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident); }

        public RETURN_CODE config_getModelNumber(ref string response, string ident = "") { return IDT_Device.SharedController.config_getModelNumber(ref response, ""); }

        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "") { return IDT_Device.SharedController.config_getSerialNumber(ref response, ""); }
        
        /// <summary>
        /// Returns bool, not RETURN_CODE, and calls IDT_Device's setCmdTimeOutDuration. This is a
        /// different route from the static setCommandTimeout above.
        /// </summary>
        public bool config_setCmdTimeOutDuration(int newTimeOut, string ident = "") { return IDT_Device.SharedController.setCmdTimeOutDuration(newTimeOut, ""); }
        
        /// <summary>
        /// The ICC LED flag defaults to false, so a call with one argument sets MSR LED control and
        /// passes false for ICC.
        /// </summary>
        public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = false, string ident = "") { return IDT_Device.SharedController.config_setLEDController(firmwareControlMSRLED, firmwareControlICCLED, ident); }
        /// <summary>
        /// The current LED and beeper control settings come back through the ref bool arguments,
        /// not through the return value.
        /// </summary>
        public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED, string ident = "") { return IDT_Device.SharedController.config_getLEDController(ref firmwareControlMSRLED, ref firmwareControlICCLED, ident); }
        public RETURN_CODE config_setBeeperController(bool firmwareControlBeeper, string ident = "") { return IDT_Device.SharedController.config_setBeeperController(firmwareControlBeeper, ident); }
        public RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper, string ident = "") { return IDT_Device.SharedController.config_getBeeperController(ref firmwareControlBeeper, ident); }

        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval, string ident = "") { return IDT_Device.SharedController.device_controlLED_ICC(controlMode, interval, ident); }
        public RETURN_CODE device_controlBeep(int index, int frequency, int duration, string ident = "") { return IDT_Device.SharedController.device_controlBeep(index, frequency, duration, ident); }
        /// <summary>
        /// Both blink intervals default to 500. All five arguments are forwarded to IDT_Device's
        /// device_controlLED unchanged.
        /// </summary>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500, string ident = "") { return IDT_Device.SharedController.device_controlLED(indexLED, control, intervalOn, intervalOff, ident); }

        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc, string ident = "") { return IDT_Device.SharedController.config_setEncryptionControl(msr, icc, ident); }
        /// <summary>
        /// The MSR and ICC encryption settings come back through the two ref bools.
        /// </summary>
        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc, string ident = "") { return IDT_Device.SharedController.config_getEncryptionControl(ref msr, ref icc, ident); }
        public RETURN_CODE device_getKeyStatus(ref byte[] status, string ident = "") { return IDT_Device.SharedController.device_getKeyStatus( ref status, ""); }
        public RETURN_CODE device_setDateTime(string ident = "") { return IDT_Device.SharedController.device_setDateTime(ident); }
        /// <summary>
        /// Takes only ident. It supplies false, false and null for the other parameters of
        /// IDT_Device's device_startRKI, so callers cannot set them here.
        /// </summary>
        public RETURN_CODE device_startRKI(string ident = "") { return IDT_Device.SharedController.device_startRKI(false, ident, false, null); }
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "") { return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ""); }

        /// <summary>
        /// Static, so the SDK version can be read without creating or connecting anything.
        /// </summary>
        public static string SDK_Version() { return IDT_Device.SDK_Version(); }

        /// <summary>
        /// The only instance method here that does not call IDT_Device. It turns the code into text
        /// through errorCode.getErrorString.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode) { return errorCode.getErrorString(eCode); }

        public RETURN_CODE device_rebootDevice(string ident = "") { return IDT_Device.SharedController.device_rebootDevice(ident); }

        /// <summary>
        /// The command string and the calcLRC flag are forwarded as given, and the reply bytes come
        /// back through response.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "") { return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident); }
        /// <summary>
        /// Calls the general device_controlLED with the LED index fixed at 1. The on and off
        /// intervals have the same 500 defaults as device_controlLED.
        /// </summary>
        public RETURN_CODE device_controlLED_MSR(byte control, int intervalOn = 500, int intervalOff = 500, string ident = "") { return IDT_Device.SharedController.device_controlLED(1, control, intervalOn, intervalOff, ident); }

        public RETURN_CODE icc_enable(bool withNotification, string ident = "") { return IDT_Device.SharedController.icc_enable(withNotification, ident); }
        public RETURN_CODE icc_disable(string ident = "") { return IDT_Device.SharedController.icc_disable(ident); }
        /// <summary>
        /// The enabled and notification states come back through the two ref bools.
        /// </summary>
        public RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification, string ident = "") { return IDT_Device.SharedController.icc_getFunctionStatus(ref enabled, ref withNotification, ident); }
        /// <summary>
        /// The plain and encrypted APDU exchanges both take the command APDU as a string and return
        /// the reply bytes through response.
        /// </summary>
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response, string ident = "") { return IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident); }
        public RETURN_CODE icc_exchangeEncryptedAPDU(string c_APDU, ref byte[] response, string ident = "") { return IDT_Device.SharedController.icc_exchangeEncryptedAPDU(c_APDU, ref response, ident); }

        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn, string ident = "") { return IDT_Device.SharedController.icc_getAPDU_KSN(ref ksn, ident); }
        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "") { return IDT_Device.SharedController.icc_getICCReaderStatus(ref status, ident); }
        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format, string ident = "") { return IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref format, ident); }
        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type, string ident = "") { return IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref type, ident); }
        public RETURN_CODE icc_powerOffICC(string ident = "") { return IDT_Device.SharedController.icc_powerOffICC(ident); }
        /// <summary>
        /// The ATR comes back through ref. The method adds a fixed 0 argument that the caller
        /// cannot change.
        /// </summary>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, string ident = "") { return IDT_Device.SharedController.icc_powerOnICC(ref ATR, 0, ident); }
        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption, string ident = "") { return IDT_Device.SharedController.icc_setKeyFormatForICCDUKPT(encryption, ident); }
        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption, string ident = "") { return IDT_Device.SharedController.icc_setKeyTypeForICCDUKPT(encryption, ident); }

        /// <summary>
        /// withNotification defaults to false, so a call with one argument chooses only the
        /// buffer-mode setting.
        /// </summary>
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false, string ident = "") { return IDT_Device.SharedController.msr_captureMode(isBufferMode, withNotification, ident); }
        public RETURN_CODE msr_disable(string ident = "") { return IDT_Device.SharedController.msr_disable( ident); }
        /// <summary>
        /// Reports three states through ref bools: whether MSR is enabled, whether buffer mode is
        /// on, and whether notification is on.
        /// </summary>
        public RETURN_CODE msr_getFunctionStatus(ref bool enabled, ref bool isBufferMode, ref bool withNotification, string ident = "") { return IDT_Device.SharedController.msr_getFunctionStatus(ref enabled, ref isBufferMode, ref withNotification, ident); }
        /// <summary>
        /// Uses a local empty ident passed by ref. Anything IDT_Device writes back into it is
        /// dropped when this method returns.
        /// </summary>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode) { string ident = ""; return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident); }
        /// <summary>
        /// Hands the caller's ident to IDT_Device by ref, so the caller sees any value IDT_Device
        /// assigns to it.
        /// </summary>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref string ident) { return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident); }

        public RETURN_CODE msr_getClearPANID(ref byte value, string ident = "") { return IDT_Device.SharedController.msr_getClearPANID(ref value, ident); }
        public RETURN_CODE msr_getExpirationMask(ref byte value, string ident = "") { return IDT_Device.SharedController.msr_getExpirationMask(ref value, ident); }
        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption, string ident = "") { return IDT_Device.SharedController.msr_getSwipeEncryption(ref encryption, ""); }
        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option, string ident = "") { return IDT_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option, ""); }
        public RETURN_CODE msr_getSwipeMaskOption(ref byte option, string ident = "") { return IDT_Device.SharedController.msr_getSwipeMaskOption(ref option, ident); }
        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value, string ident = "") { return IDT_Device.SharedController.msr_RetrieveWhiteList(ref value, ident); }

        /// <summary>
        /// The singular get and set calls move one byte per setting. The plural forms move a byte
        /// array for the same setting id.
        /// </summary>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value, string ident = "") { return IDT_Device.SharedController.msr_getSetting(setting, ref value, ident); }
        public RETURN_CODE msr_getSettings(byte setting, ref byte[] value, string ident = "") { return IDT_Device.SharedController.msr_getSettings(setting, ref value, ident); }
        public RETURN_CODE msr_setSetting(byte setting, byte value, string ident = "") { return IDT_Device.SharedController.msr_setSetting(setting, value, ident); }
        public RETURN_CODE msr_setSettings(byte setting, byte[] value, string ident = "") { return IDT_Device.SharedController.msr_setSettings(setting, value, ident); }

        public RETURN_CODE msr_setClearPANID(byte val, string ident = "") { return IDT_Device.SharedController.msr_setClearPANID(val, ident); }
        public RETURN_CODE msr_setExpirationMask(bool mask, string ident = "") { return IDT_Device.SharedController.msr_setExpirationMask(mask, ident); }
        public RETURN_CODE msr_setSwipeEncryption(byte encryption, string ident = "") { return IDT_Device.SharedController.msr_setSwipeEncryption(encryption, ident); }
        /// <summary>
        /// The four track flags are passed in order: track1, track2, track3, then track3card0.
        /// </summary>
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0, string ident = "") { return IDT_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0, ident); }
        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3, string ident = "") { return IDT_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3, ident); }
        /// <summary>
        /// The whitelist bytes and the MAC bytes are forwarded as separate arrays.
        /// </summary>
        public RETURN_CODE msr_setWhiteList(byte[] value, byte[] MAC, string ident = "") { return IDT_Device.SharedController.msr_setWhiteList(value, MAC, ident); }
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "") { return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident); }
        public RETURN_CODE msr_cancelMSRSwipe(string ident = "") { return IDT_Device.SharedController.msr_cancelMSRSwipe( ident); }

        /// <summary>
        /// Both RKI status calls return a status string and a name-to-type dictionary through ref.
        /// Only device_getRKIStatus also takes isProd.
        /// </summary>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident); }
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident); }


        /// <summary>
        /// Sends configuration from in-memory zip bytes plus a filename. The next method sends it
        /// from a filename alone. In both, isForeground defaults to false.
        /// </summary>
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) { return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground); }
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) { return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground); }
        /// <summary>
        /// Reads configuration into memory using the given rules and command list. The result is
        /// then read back as JSON with device_getConfigurationFromMemory.
        /// </summary>
        public RETURN_CODE device_readConfigurationToMemory(string memo, Configs.InstallRules rules, System.Collections.Generic.List<Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false) { return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground); }
        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "") { return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident); }
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false) { return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground); }

        #endregion
    }
}
