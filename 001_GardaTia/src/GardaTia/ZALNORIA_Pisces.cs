/*
 * Exposes a Pisces reader as a singleton facade over the shared ZALNORIA_Device controller. The
 * static useSerialPort and useUSB methods, and the SharedController getter, make Pisces with the
 * IDG protocol the selected device. They open it through ZALNORIA_Device or Profile when it is not
 * already selected, and the USB paths announce a fresh connection with a Connected callback. Every
 * instance method then forwards unchanged to ZALNORIA_Device.SharedController and returns its
 * RETURN_CODE. Since the constructor is private, an instance can only come from the getter, which
 * runs the selection step before handing it out.
 */
using System;
using System.Threading;
namespace GardaTia
{
	/// <summary>
	/// Sealed, with a private constructor, so the instance held in sharedController is the only one
	/// that exists.
	/// </summary>
	public sealed class ZALNORIA_Pisces
	{
		/// <summary>
		/// Declared volatile so that the unlocked null test in SharedController sees a fully
		/// constructed instance once another thread has assigned it.
		/// </summary>
		private static volatile ZALNORIA_Pisces sharedController;
        /// <summary>
        /// Lock object guarding only the creation of sharedController. The device selection work in
        /// the getter runs outside this lock.
        /// </summary>
        private static object syncRoot = new Object();
		
		/// <summary>
		/// Private so that instances come only from the SharedController getter.
		/// </summary>
		private ZALNORIA_Pisces()
		{
		}

		/// <summary>
		/// Selects Pisces over a serial port with the IDG protocol. The shortcut compares only
		/// device type and interface, so if Pisces is already on serial the call returns true even
		/// when port names a different port. Otherwise the result of ZALNORIA_Device.useSerialPort
		/// is returned as is.
		/// </summary>
		public static bool useSerialPort(int port)
		{
			if (ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES == ZALNORIA_Device.getDeviceType() &&
                DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL == ZALNORIA_Device.getConnectionType())
				return true;
			return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
		}

		/// <summary>
		/// Works like the single-argument overload but also passes baud through. The shortcut
		/// likewise ignores both port and baud.
		/// </summary>
		public static bool useSerialPort(int port, int baud)
		{
			if (ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES == ZALNORIA_Device.getDeviceType() &&
                DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL == ZALNORIA_Device.getConnectionType())
				return true;
			return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud);
		}

		/// <summary>
		/// Selects Pisces over USB, trying the cheapest route first: an existing Pisces selection,
		/// then a switch to an already initialized Pisces USB profile, then a fresh initialization.
		/// </summary>
		public static bool useUSB()
		{
            // Read once for the first three checks. After initialization further down, the type is
            // read again instead of reusing this value.
            ZALNORIA_DEVICE_Types deviceType = ZALNORIA_Device.getDeviceType();
            if (ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES == deviceType &&
                DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB == ZALNORIA_Device.getConnectionType())
            {
                return true;
            }
            else if (ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES == deviceType)
                return true;
            else if (ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE != deviceType)    //swap configuration
            {
                // Reached only when some other device is selected. If Profile already holds an
                // initialized Pisces USB entry, the selection is simply switched and no Connected
                // callback is sent.
                if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                    return true;
                }    
            }
            // Reached when nothing is selected (IDT_DEVICE_NONE), or when another device is
            // selected and Pisces USB is not initialized in Profile. Example: with no device
            // selected, a successful call leads to setDeviceType, the Connected callback and true;
            // a failed one returns false with no callback.
            bool retResult = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
            if (retResult)
            {
                // Reads the device type again rather than reusing deviceType, so setDeviceType
                // runs only if the selection after initialization is not yet Pisces.
                if (!(ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES))
                    ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                // The callback carries only the state and a success code; its three data arguments
                // are null.
                ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                return true;
            }
            // On failure the previous selection is left as it was, and nothing is closed on this
            // path, unlike the failure path in the SharedController getter.
            return false;
		}

		/// <summary>
		/// Lazily creates the single instance with double-checked locking. On every read it then
		/// makes sure Pisces is the selected device, so each access can change global device state
		/// and may trigger a USB initialization.
		/// </summary>
		public static ZALNORIA_Pisces SharedController
		{
			get
			{
				if (sharedController == null)
				{
					lock (syncRoot)
					{
						if (sharedController == null)
							sharedController = new ZALNORIA_Pisces();
					}
				}
                // From here on the code runs on every access, not just the first, and outside the
                // lock.
                ZALNORIA_DEVICE_Types deviceType = ZALNORIA_Device.getDeviceType();
				if (ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES == deviceType)
				{
                    return sharedController;
				}
				else
				{
                    // Pisces is not the selected device, so initialize it over USB unless Profile
                    // already has it initialized.
                    if (!Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                    {
                        bool retResult = Profile.initializeDeviceUSB(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false);
                        if (retResult)
                        {
                            if (!(ZALNORIA_Device.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES))
                                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                            ZALNORIA_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            return sharedController;
                        }
                        // A failed initialization is closed before falling through to the final
                        // return. The getter still hands back the instance, so the outcome shows
                        // only in the selected device type and in whether a Connected callback
                        // arrived.
                        Profile.closeDevice(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                    }
                    else
                    {
                        // Already initialized: switch the selection to Pisces USB without a new
                        // Connected callback, as the switch path in useUSB does.
                        if (Profile.deviceIsInitialized(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                            ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_PISCES, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                    }
                    // Every path out of the getter returns the same instance.
                    return sharedController;
				}
			}
		}

		/// <summary>
		/// Stores the application callback through ZALNORIA_Device, the same class whose
		/// sendCallback the connection paths above call.
		/// </summary>
		public static void setCallback(CallBack my_Callback)
		{
			ZALNORIA_Device.setCallback(my_Callback);
		}

        /// <summary>
        /// Overload taking a native function pointer and a SynchronizationContext, both handed on
        /// to ZALNORIA_Device unchanged.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Static, so the version can be read without going through SharedController and its
        /// selection step.
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        /// <summary>
        /// This and the following instance methods forward to ZALNORIA_Device.SharedController and
        /// return its code unchanged. None of them checks that Pisces is still selected, so a later
        /// selection of another device or interface redirects them.
        /// </summary>
        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response);
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        /// <summary>
        /// index and the record buffer pass through without any range or null check here.
        /// </summary>
        public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record)
        {
            return ZALNORIA_Device.SharedController.device_getMerchantRecord(index, ref record);
        }

        /// <summary>
        /// cmd is passed as a string and calcLRC is handed on unchanged; this method builds or
        /// checks nothing itself.
        /// </summary>
        public RETURN_CODE device_sendDataCommand(String cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout);
        }

        public RETURN_CODE lcd_customDisplayMode(bool enable)
        {
            return ZALNORIA_Device.SharedController.lcd_customDisplayMode(enable);
        }

        public RETURN_CODE lcd_setForeBackColor(byte[] foreRGB, byte[] backRGB)
        {
            return ZALNORIA_Device.SharedController.lcd_setForeBackColor(foreRGB, backRGB);
        }

        /// <summary>
        /// Adds a fixed second argument of 1 that callers of this method cannot change.
        /// </summary>
        public RETURN_CODE lcd_captureSignature(int timeout)
        {
            return ZALNORIA_Device.SharedController.lcd_captureSignature(timeout, 1);
        }

        /// <summary>
        /// Static, unlike its neighbours, so it runs without an instance and without the getter's
        /// selection step. It passes the same fixed 1 as lcd_captureSignature.
        /// </summary>
        public static RETURN_CODE lcd_clearDisplay()
        {
            return ZALNORIA_Device.SharedController.lcd_clearDisplay(1);
        }
        public RETURN_CODE lcd_resetInitialState()
        {
            return ZALNORIA_Device.SharedController.lcd_resetInitialState();
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe();
        }

        /// <summary>
        /// Static setting passed straight to ZALNORIA_Device itself rather than to its
        /// SharedController.
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate)
        {
            ZALNORIA_Device.emv_autoAuthenticate(authenticate);
        }

        /// <summary>
        /// The tags overload maps to a differently named method, emv_autoAuthenticateTags, passing
        /// both arguments unchanged.
        /// </summary>
        public static void emv_autoAuthenticate(bool authenticate, byte[] tags)
        {
            ZALNORIA_Device.emv_autoAuthenticateTags(authenticate, tags);
        }

        /// <summary>
        /// Static like the auto-authenticate settings, so it can be set before any instance exists.
        /// </summary>
        public static void emv_allowFallback(bool allow)
        {
            ZALNORIA_Device.emv_allowFallback(allow);
        }

        public RETURN_CODE emv_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.emv_cancelTransaction();
        }

        public RETURN_CODE ctls_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction();
        }

        /// <summary>
        /// All seven arguments are passed through in the same order; the double amounts and
        /// exponent are not converted or checked here.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV);
        }

        /// <summary>
        /// Same argument list as emv_startTransaction but routed to the contactless controller
        /// method.
        /// </summary>
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref String response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelCheckValue(ref response);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref String response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref String response)
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersion(ref response);
        }

        /// <summary>
        /// The transaction data comes back through the ref tlv argument; the return code only
        /// reports the status.
        /// </summary>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv);
        }

        /// <summary>
        /// Each emv_ method and its ctls_ counterpart call separately named controller methods, so
        /// the contact and contactless tables are changed one at a time.
        /// </summary>
        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.emv_removeApplicationData(AID);
        }

        public RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            return ZALNORIA_Device.SharedController.ctls_removeApplicationData(AID);
        }

        /// <summary>
        /// Unlike emv_removeApplicationData, this takes no AID argument.
        /// </summary>
        public RETURN_CODE emv_removeAllApplicationData()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllApplicationData();
        }

        public RETURN_CODE ctls_removeAllApplicationData()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllApplicationData();
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            return ZALNORIA_Device.SharedController.emv_removeCAPK(capk);
        }

        public RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            return ZALNORIA_Device.SharedController.ctls_removeCAPK(capk);
        }

        public RETURN_CODE emv_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCAPK();
        }

        public RETURN_CODE ctls_removeAllCAPK()
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllCAPK();
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            return ZALNORIA_Device.SharedController.emv_removeCRL(crlList);
        }

        public RETURN_CODE emv_removeAllCRL()
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCRL();
        }

        /// <summary>
        /// The AID selects the entry, and its data is returned through the ref tlv argument.
        /// </summary>
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv);
        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv);
        }

        /// <summary>
        /// The list comes back as a jagged array through response, one byte array per entry.
        /// </summary>
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveAIDList(ref response);
        }

        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveAIDList(ref response);
        }

        /// <summary>
        /// capk selects the key, and the key bytes come back through the ref key argument.
        /// </summary>
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPK(capk, ref key);
        }

        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPK(capk, ref key);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPKList(ref keys);
        }

        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPKList(ref keys);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCRLList(ref list);
        }

        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTerminalData(ref tlv);
        }

        /// <summary>
        /// The emv_ variant takes a separate name argument that ctls_setApplicationData does not.
        /// </summary>
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_setApplicationData(name, tlv);
        }

        public RETURN_CODE ctls_setApplicationData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setApplicationData(tlv);
        }

        /// <summary>
        /// Takes only a TLV buffer; the group being set is not a separate argument here, unlike
        /// ctls_getConfigurationGroup.
        /// </summary>
        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setConfigurationGroup(tlv);
        }

        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            return ZALNORIA_Device.SharedController.emv_setCAPK(key);
        }

        public RETURN_CODE ctls_setCAPK(byte[] key)
        {
            return ZALNORIA_Device.SharedController.ctls_setCAPK(key);
        }

        public RETURN_CODE emv_setCRL(byte[] list)
        {
            return ZALNORIA_Device.SharedController.emv_setCRL(list);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalData(tlv);
        }

        public RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv);
        }

        public RETURN_CODE device_pingDevice()
        {
            return ZALNORIA_Device.SharedController.device_pingDevice();
        }

        public RETURN_CODE device_buzzer()
        {
            return ZALNORIA_Device.SharedController.device_buzzer();
        }

        public RETURN_CODE device_cancelTransaction()
        {
            return ZALNORIA_Device.SharedController.device_cancelTransaction();
        }

        public RETURN_CODE device_controlIndicator(int indicator, bool enable)
        {
            return ZALNORIA_Device.SharedController.device_controlIndicator(indicator, enable);
        }

        public RETURN_CODE device_controlUserInterface(byte[] values)
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values);
        }

        /// <summary>
        /// Sends a command and sub-command pair with its data; the reply bytes come back through
        /// the ref response argument.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }

        /// <summary>
        /// The group number passes through unchecked, and the group's TLV is returned through the
        /// ref argument.
        /// </summary>
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {
            return ZALNORIA_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv);
        }

        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            return ZALNORIA_Device.SharedController.ctls_removeConfigurationGroup(group);
        }

        public RETURN_CODE ctls_getAllConfigurationGroups()
        {
            byte[][] response = null;
            return ZALNORIA_Device.SharedController.ctls_getAllConfigurationGroups(ref response);
        }

        public RETURN_CODE device_setBurstMode(byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setBurstMode(mode);
        }

        /// <summary>
        /// The listing comes back as a single string through the ref directory argument; onSD and
        /// recursive are passed on unchanged.
        /// </summary>
        public RETURN_CODE device_listDirectory(String directoryName, bool recursive, bool onSD, ref String directory)
        {
            return ZALNORIA_Device.SharedController.device_listDirectory(directoryName, recursive, onSD, ref directory);
        }

        public RETURN_CODE device_createDirectory(String directoryName)
        {
            return ZALNORIA_Device.SharedController.device_createDirectory(directoryName);
        }

        /// <summary>
        /// The file name and the file contents are handed on as given; nothing is read from disk
        /// here.
        /// </summary>
        public RETURN_CODE device_transferFile(String fileName, byte[] file)
        {
            return ZALNORIA_Device.SharedController.device_transferFile(fileName, file);
        }

        /// <summary>
        /// Both counts are returned through ref arguments; their starting values are passed to the
        /// controller as they are.
        /// </summary>
        public RETURN_CODE device_getDriveFreeSpace(ref int device, ref int flash)
        {
            return ZALNORIA_Device.SharedController.device_getDriveFreeSpace(ref device, ref flash);
        }

        public RETURN_CODE device_deleteFile(String filename)
        {
            return ZALNORIA_Device.SharedController.device_deleteFile(filename);
        }

        public RETURN_CODE device_setBuzzerLED(byte buzzer, byte led, bool ledON)
        {
            return ZALNORIA_Device.SharedController.device_setBuzzerLED(buzzer, led, ledON);
        }

        public RETURN_CODE device_setPollMode(byte mode)
        {
            return ZALNORIA_Device.SharedController.device_setPollMode(mode);
        }

        /// <summary>
        /// index, the enabled flag and both strings are passed on as given, without checks in this
        /// method.
        /// </summary>
        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, String merchantID, String merchantURL)
        {
            return ZALNORIA_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL);
        }

        public RETURN_CODE device_startRKI()
        {
            return ZALNORIA_Device.SharedController.device_startRKI();
        }

        /// <summary>
        /// Takes a byte[] options argument where emv_startTransaction and ctls_startTransaction
        /// take a forceOnline flag; the other arguments match theirs.
        /// </summary>
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options)
        {
            return ZALNORIA_Device.SharedController.device_startTransaction(amount, amtOther, exponent, type, timeout, tags, options);
        }

        public RETURN_CODE icc_powerOffICC()
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC();
        }

        /// <summary>
        /// The answer-to-reset bytes are returned through the ref ATR argument.
        /// </summary>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR);
        }

        /// <summary>
        /// The command APDU is passed as a String, and the reply bytes come back through the ref
        /// response argument.
        /// </summary>
        public RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }

        public RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            return ZALNORIA_Device.SharedController.device_enablePassThrough(enablePassThrough);
        }

        /// <summary>
        /// Uses errorCode.getErrorString directly and never reaches the device, even though it is
        /// an instance method.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        /// <summary>
        /// Results come back through the ref results argument; the return code only reports the
        /// status.
        /// </summary>
        public RETURN_CODE device_getTransactionResults(ref ZALNORIATransactionData results)
        {
            return ZALNORIA_Device.SharedController.device_getTransactionResults(ref results);
        }
	}
}
