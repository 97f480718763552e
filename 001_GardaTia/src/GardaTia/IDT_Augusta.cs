using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// A container for all public, possibly-cross-platform
    /// Represents the shared controller of the C# SDK.
    /// </summary>
    public sealed class IDT_Augusta
    {
        private static volatile IDT_Augusta sharedController = null;
        private static Object syncRoot = new Object();
        private IDT_Augusta() { }

        //
        // Forced to create this method because sometimes the singleton isn't initialized
        // for the first external call in stress tests. Screw "elegance."
        //
        public static void initSC()
        {
            IDT_Augusta tmp = IDT_Augusta.SharedController;
        }

        public static IDT_Augusta SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_Augusta();
                        }
                    }
                }
                return sharedController;
            }
        }

        /// <summary>
        /// This command determines which type of RKI is available in a device then executes it.
        /// </summary>
        /// <param name="type">SecureRKI = 0, MFiRKI = 1, CFRKI = 2 </param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE device_StartRKI(int type, string ident = "")
        {
            return IDT_Device.SharedController.device_StartRKI(type, ident);
        }

        /// <summary>
        /// Gets command timeout for specified device
        /// </summary>
        /// <param name="ident"></param>
        /// <returns></returns>
        public static Int32 getCommandTimeout(string ident = "")
        {
            return IDT_Device.getCommandTimeout(ident);
        }

        /// <summary>
        /// Sets command time for specified device
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public static void setCommandTimeout(Int32 milliseconds, string ident = "")
        {
            IDT_Device.setCommandTimeout(milliseconds, ident);
        }

        /// <summary>
        /// Sets the transaction callback
        /// </summary>
        /// <param name="my_Callback"></param>
        public static void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }

        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Automatically complete EMV transaction process (authentication and completion) after EMV start transaction.
        /// */
        /// </summary>
        /// <param name="authenticate"> automatic complete authentication and completion</param>
        /// <param name="ident"></param>
        public static void emv_autoAuthenticate(bool authenticate, string ident = "")
        {
            IDT_Device.emv_autoAuthenticate(authenticate, ident);
        }

        /// <summary>
        /// Allow for sending additional tags during a transaction without prompting for arqc
        /// </summary>
        /// <param name="authenticate"></param>
        /// <param name="tags"></param>
        /// <param name="ident"></param>
        public static void emv_autoAuthenticateTags(bool authenticate, byte[] tags, string ident = "")
        {
            IDT_Device.emv_autoAuthenticateTags(authenticate, tags, ident);
        }

        /// <summary>
        /// Enables EMV Start Transaction to allow contact fallback.
        /// *
        /// *  @param[in] allow - allow fallback
        /// *  @param[in]	ident - device indentifier. Pass blank to use default device.
        /// */
        /// <param name="allow"></param>
        /// <param name="ident"></param>
        public static void emv_allowFallback(bool allow, string ident = "")
        {
            IDT_Device.emv_allowFallback(allow, ident);
        }

        /// <summary>
        /// This function starts an EMV 2 transaction, contact, contactless, or fast contactless in accordance to the EMV 2 specification.
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="amtOther"></param>
        /// <param name="exponent"></param>
        /// <param name="type"></param>
        /// <param name="timeout"></param>
        /// <param name="tags"></param>
        /// <param name="forceOnline"></param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags, bool forceOnline, string ident = "")
        {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, false, ident);
        }

        /// <summary>
        /// This function activates an EMV transaction.
        /// If contact-only, starts the transaction on the contact reader, prompting the user to insert the card.
        /// 
        /// If contactless-only, starts the transaction on the contactless reader, prompting the user to tap the card.
        /// 
        /// If fast contactless-only, processes contactless first tap for ready to go contactless.
        /// 
        /// If contact and contactless, starts the transaction on the contact reader,
        /// prompting the user to insert the card or tap the card.
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="tags"></param>
        /// <param name="forceOnline"></param>
        /// <param name="isFastEMV"></param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE emv_activateTransaction(Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /// <summary>
        /// Retrieves LCD text based on language and text ID
        /// </summary>
        /// <param name="lang"></param>
        /// <param name="id"></param>
        /// <param name="line1"></param>
        /// <param name="line2"></param>
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

        /// <summary>
        /// Method is marked as LEGACY and is moved to EMV_StartTransaction and EMV_ActivateTransaction for clarity
        /// </summary>
        public RETURN_CODE device_startTransaction(double amount, double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }
        /// <summary>
        /// Method is marked as LEGACY and is moved to EMV_StartTransaction and EMV_ActivateTransaction for clarity
        /// </summary>
        public RETURN_CODE device_activateTransaction(Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /// <summary>
        /// Proceed with ARQC.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, string ident = "")
        {
            return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident);
        }

        /// <summary>
        /// Complete the EMV transaction.
        /// *
        /// *  @param[in] commError - commError indicator
        /// *  @param[in] authCode - authCode
        /// *  @param[in] iad - iad
        /// *  @param[in] tlvScripts - tlvScripts
        /// *  @param[in] tlv - tlv
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }

        /// <summary>
        /// Response to LCD message request.
        /// *
        /// * @param[in] type - type in selection
        /// * @param[in] selection - mode response
        /// *
        /// */
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection, ident);
        }

        /// <summary>
        /// Response to PIN entry callback.
        /// *
        /// */
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }

        /// <summary>
        /// Response to MSR callback.
        /// *
        /// * @param[in] MSR - MSRData
        /// *
        /// */
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident= "")
        {
            return IDT_Device.SharedController.emv_callbackResponseMSR(MSR, ident);
        }

        /// <summary>
        /// Cancel the current EMV transaction.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE emv_cancelTransaction(string ident = "")
        {
            return IDT_Device.SharedController.emv_cancelTransaction(ident);
        }

        public RETURN_CODE emv_getEMVKernelVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response, ident);
        }

        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident);
        }

        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident);
        }

        /// <summary>
        ///  Get transaction result from EMV transaction.
        /// *
        /// *  @param[in] tags - tags
        /// *
        /// */
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident);
        }

        /// <summary>
        ///  Remove device specific EMV application data.
        /// *
        /// *  @param[in] AID - AID
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE emv_removeApplicationData(byte[] AID, string ident = "")
        {
            return IDT_Device.SharedController.emv_removeApplicationData(AID, ident);
        }

        /// <summary>
        ///  Remove device all of EMV application data.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE emv_removeAllApplicationData(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllApplicationData(ident);
        }


        /// <summary>
        /// Remove device specific Certificate Authority Public Key.
        /// *
        /// *  @param[in] capk - capk
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE emv_removeCAPK(byte[] capk, string ident = "")
        {
            return IDT_Device.SharedController.emv_removeCAPK(capk, ident);
        }

        /// <summary>
        ///  Remove all Certificate Authority Public Key
        /// *
        /// */
        public RETURN_CODE emv_removeAllCAPK(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllCAPK(ident);
        }

        /// <summary>
        /// Remove device Certificate Revocation List.
        /// *  @param[in] crlList - crlList
        /// */
        public RETURN_CODE emv_removeCRL(byte[] crlList, string ident = "")
        {
            return IDT_Device.SharedController.emv_removeCRL(crlList, ident);
        }

        /// <summary>
        /// Remove all Certificate Revocation List.
        /// */
        public RETURN_CODE emv_removeAllCRL(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllCRL(ident);
        }

        /// <summary>
        /// Remove EMV Terminal Data from device.
        /// */
        public RETURN_CODE emv_removeTerminalData(string ident = "")
        {
            return IDT_Device.SharedController.emv_removeTerminalData(ident);
        }

        /// <summary>
        /// Retrieve AID list from PinPad.
        /// * @param[in] response - response
        /// */
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveAIDList(ref response, ident);
        }

        /// <summary>
        /// Enables EMV Quick Chip
        /// *
        /// */
        public RETURN_CODE device_setQuickChipMode(bool turnON, string ident = "")
        {
            return IDT_Device.SharedController.device_setQuickChipMode(turnON, ident);
        }

        /// <summary>
        /// Gets (is)EMV Quick Chip enabled
        /// */
        public RETURN_CODE device_getQuickChipMode(ref bool isOn, string ident = "")
        {
            return IDT_Device.SharedController.device_getQuickChipMode(ref isOn, ident);
        }

        /// <summary>
        /// Retrieve EMV application data from PinPad.
        /// *
        /// *  @param[in] AID
        /// */
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident);
        }

        /// <summary>
        /// Retrieve Certificate Authority Public Key.
        /// */
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key, ident);
        }

        /// <summary>
        /// Retrieve Certificate Authority Public Keys
        /// */
        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys, ident);
        }

        /// <summary>
        ///  Retrieve CRL list
        /// */
        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCRLList(ref list, ident);
        }

        /// <summary>
        /// Retrieve EMV Terminal Data
        /// */
        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident);
        }

        /// <summary>
        /// Set EMV application data to PinPad
        /// */
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_setApplicationData(name, tlv, ident);
        }

        /// <summary>
        /// Set CAPK to device
        /// */
        public RETURN_CODE emv_setCAPK(byte[] key, string ident = "")
        {
            return IDT_Device.SharedController.emv_setCAPK(key, ident);
        }

        /// <summary>
        /// Set CRL to device
        /// */
        public RETURN_CODE emv_setCRL(byte[] list, string ident = "")
        {
            return IDT_Device.SharedController.emv_setCRL(list, ident);
        }

        /// <summary>
        /// Set EMV terminal data to PinPad
        /// */
        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, string ident = "")
        {
            return IDT_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident);
        }

        public RETURN_CODE emv_setTerminalData(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_setTerminalData(tlv, ident);
        }

        /// <summary>
        /// Adds new data objects to the existing terminal configuration
        /// </summary>
        /// <param name="tlv"></param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE emv_addTerminalData(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_addTerminalData(tlv, ident);
        }

        /// <summary>
        /// Set EMV Major Terminal Configuration
        /// */
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, string ident = "")
        {
            return IDT_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident);
        }

        /// <summary>
        /// Retrieve model number from PinPad.
        /// */
        public RETURN_CODE config_getModelNumber(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.config_getModelNumber(ref response, ident);
        }

        /// <summary>
        /// Retrieve serial number from PinPad.
        /// */
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
        }

        /// <summary>
        /// Configure timeout for connection for reading or writing commands.
        /// */
        public bool config_setCmdTimeOutDuration(Int32 newTimeOut, string ident = "")
        {
            return IDT_Device.SharedController.setCmdTimeOutDuration(newTimeOut, ident);
        }

        /// <summary>
        /// Configure LED controller.
        /// *
        /// *  @param[in] firmwareControlMSRLED - firmware's Control on MSR LED
        /// *  @param[in] firmwareControlICCLED - firmware's Control on ICC LED
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = false, string ident = "")
        {
            return IDT_Device.SharedController.config_setLEDController(firmwareControlMSRLED, firmwareControlICCLED, ident);
        }

        /// <summary>
        /// Get LED controller.
        /// *
        /// *  @param[in] firmwareControlMSRLED - firmware's Control on MSR LED
        /// *  @param[in] firmwareControlICCLED - firmware's Control on ICC LED
        /// */
        public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED, string ident = "")
        {
            return IDT_Device.SharedController.config_getLEDController(ref firmwareControlMSRLED, ref firmwareControlICCLED, ident);
        }

        /// <summary>
        /// Set Beeper controller.
        /// </summary>
        /// <param name="firmwareControlBeeper"></param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE config_setBeeperController(bool firmwareControlBeeper, string ident = "")
        {
            return IDT_Device.SharedController.config_setBeeperController(firmwareControlBeeper, ident);
        }

        /// <summary>
        /// Get Beeper controller.
        /// *
        /// *  @param[in] firmwareControlBeeper - firmware's Control on Beeper
        /// */
        public RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper, string ident = "")
        {
            return IDT_Device.SharedController.config_getBeeperController(ref firmwareControlBeeper, ident);
        }

        /// <summary>
        /// Control ICC LED. interval is in miliseconds and if controlMode is either on or off interval should be 0.
        /// If controlMode is on_off then interval is the Half Cycle LED on/off i.e. 2000 will keep the LED on for 2 secs and LED off for 2 secs, the cylcle will be take 4 secs.
        /// 
        /// * contactlessLED_ICC_LED - 2
        /// * contactlessLED_ICC_LED_Off - 3
        /// * contactlessLED_ICC_LED_On - 2
        /// * contactlessLED_ICC_LED_On_Off - 1
        /// */
        public RETURN_CODE device_controlLED_ICC(Int32 controlMode, Int32 interval, string ident = "")
        {
            return IDT_Device.SharedController.device_controlLED_ICC(controlMode, interval, ident);
        }

        public RETURN_CODE device_controlBeep(Int32 index, Int32 frequency, Int32 duration, string ident = "")
        {
            return IDT_Device.SharedController.device_controlBeep(index, frequency, duration, ident);
        }

        /// <summary>
        /// Control LED.
        /// *
        /// *  @param[in] indexLED - terminal
        /// *  @param[in] control - control
        /// *  @param[in] intervalOn - on time interval
        /// *  @param[in] intervalOff - off time interval
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE device_controlLED(byte indexLED, byte control, Int32 intervalOn = 500, Int32 intervalOff = 500, string ident = "")
        {
            return IDT_Device.SharedController.device_controlLED(indexLED, control, intervalOn, intervalOff, ident);
        }

        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc, string ident = "")
        {
            return IDT_Device.SharedController.config_setEncryptionControl(msr, icc, ident);
        }

        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc, string ident = "")
        {
            return IDT_Device.SharedController.config_getEncryptionControl(ref msr, ref icc, ident);
        }

        /// <summary>
        /// Get key status on device.
        /// *
        /// *  @param[in] newFormat - newFormat
        /// *  @param[in] payload - payload
        /// */
        public RETURN_CODE device_getKeyStatus(ref bool newFormat, ref byte[] status, string ident = "")
        {
            if (device_isTTK())
            {
                newFormat = true;
                return IDT_Device.SharedController.device_getKeyStatus_new(ref status, ident);
            }
            else
            {
                newFormat = false;
                return IDT_Device.SharedController.device_getKeyStatus(ref status, ident);
            }
        }

        /// <summary>
        /// Sets date and time based on current time for specified device
        /// </summary>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE device_setDateTime(string ident = "")
        {
            return IDT_Device.SharedController.device_setDateTime(ident);
        }

        /// <summary>
        /// SecureRKI call this method to start the Remote key injection process
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE device_startRKI(string ident = "")
        {
            return IDT_Device.SharedController.device_startRKI(false, ident);
        }

        /// <summary>
        /// Loads the encrypted firmware to the device
        /// </summary>
        /// <param name="firmwareData">Firmware to be loaded to the device</param>
        /// <returns></returns>
        public static RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
        {
            return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);
        }

        /// <summary>
        /// Get date/time of device idle
        /// </summary>
        /// <param name="dateTime"></param>
        /// <returns></returns>
        public RETURN_CODE device_getDateTime(ref byte[] dateTime, string ident = "")
        {
            return IDT_Device.SharedController.device_getDateTime(ref dateTime, ident);
        }

        /// <summary>
        /// Get DRS number from device.
        /// *
        /// *  @param[in] codeDRS - codeDRS
        /// */
        public RETURN_CODE device_getDRS(ref byte[] codeDRS, string ident = "")
        {
            return IDT_Device.SharedController.device_getDRS(ref codeDRS, ident);
        }

        /// <summary>
        /// verify if backdoor key has been injected.
        /// */
        public RETURN_CODE device_verifyBackdoorKey(string ident = "")
        {
            if (!device_isTTK())
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return IDT_Device.SharedController.device_verifyBackdoorKey(ident);
        }

        public RETURN_CODE device_selfCheck(string ident = "")
        {
            if (!device_isTTK())
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return IDT_Device.SharedController.device_selfCheck(ident);
        }

        /// <summary>
        /// Get firmware version.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }


        /// <summary>
        /// Retrieve build version from driver.
        /// *
        /// *  @return result
        /// */
        public static string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }

        /// <summary>
        /// Retrieve error code display.
        /// *
        /// *  @param[in] eCode - error code
        /// *  @param[in] response - response
        /// */
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        /// <summary>
        /// Reset PinPad. Any command will call it automatically if PinPad fails to respond..
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return IDT_Device.SharedController.device_rebootDevice(ident);
        }

        /// <summary>
        /// Send data command.
        /// *
        /// *  @param[in] cmd - Command
        /// *  @param[in] calcLRC - calcLRC
        /// *  @param[in] response - response
        /// */
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }

        /// <summary>
        /// Get the current TransArmor ID from the encryption device. Usually this is obtained when TransArmor certificate is loaded to the device.
        /// *
        /// *  @param[out] TID - Reference to TransArmor ID storage
        /// */
        public RETURN_CODE device_getTransArmorID(ref string TID, string ident = "")
        {
            return IDT_Device.SharedController.device_getTransArmorID(ref TID, ident);
        }

        /// <summary>
        /// Save TransArmor ID.  This data will be attached to a transaction processing data message before uploading to the host.
        /// *
        /// *  @param[in] TID Reference to TransArmor ID string of length 13
        /// */
        public RETURN_CODE device_setTransArmorID(string TID, string ident = "")
        {
            return IDT_Device.SharedController.device_setTransArmorID(TID, ident);
        }

        /// <summary>
        /// Get key type for ICC DUKPT.
        /// *
        /// *  @param[in] type - type
        /// */
        public RETURN_CODE device_getKeyTypeForICCDUKPT(ref byte type, string ident = "")
        {
            return IDT_Device.SharedController.device_getKeyTypeForICCDUKPT(ref type, ident);
        }

        /// <summary>
        /// Get key format for ICC DUKPT.
        /// *
        /// *  @param[in] format - format
        /// */
        public RETURN_CODE device_getKeyFormatForICCDUKPT(ref byte format, string ident = "")
        {
            return IDT_Device.SharedController.device_getKeyFormatForICCDUKPT(ref format, ident);
        }

        /// <summary>
        /// Send PIN entry command.
        /// *
        /// *  @param[in] command - command
        /// *  @param[in] response - response
        /// *  @param[in] timeout - command timeout
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE device_sendPAE(string command, ref string response, Int32 timeout, string ident = "")
        {
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }

        /// <summary>
        /// Set TransArmor certificate to enable TransArmor.
        /// *
        /// *  @param[in] cert - cert
        /// */
        public RETURN_CODE device_setTransArmorEncryption(byte[] cert, string ident = "")
        {
            return IDT_Device.SharedController.device_setTransArmorEncryption(cert, ident);
        }

        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, Int32 timeout, bool noResponse, string ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }

        /// <summary>
        /// Control MSR LED.
        /// *
        /// *  @param[in] control - control
        /// *  @param[in] intervalOn - on time interval
        /// *  @param[in] intervalOff - off time interval
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE device_controlLED_MSR(byte control, Int32 intervalOn = 500, Int32 intervalOff = 500, string ident = "")
        {
            return IDT_Device.SharedController.device_controlLED(1, control, intervalOn, intervalOff, ident);
        }

        /// <summary>
        /// Enable ICC reader, only available for PinPad with ICC reader.
        /// *
        /// *  @param[in] withNotification - notification
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_enable(bool withNotification, string ident = "")
        {
            return IDT_Device.SharedController.icc_enable(withNotification, ident);
        }

        /// <summary>
        /// Disable ICC reader, only available for PinPad with ICC reader.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_disable(string ident = "")
        {
            return IDT_Device.SharedController.icc_disable(ident);
        }

        /// <summary>
        /// Get Function status of ICC reader.
        /// *
        /// *  @param[in] enabled - enable or disable status
        /// *  @param[in] withNotification - notification status
        /// *
        /// *  @return RETURN_CODE.
        /// */
        public RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification, string ident = "")
        {
            return IDT_Device.SharedController.icc_getFunctionStatus(ref enabled, ref withNotification, ident);
        }

        /// <summary>
        /// Exchange APDU command.
        /// *
        /// *  @param[in] c_APDU - C APDU
        /// *  @param[out] response - response
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response, string ident = "")
        {
            return IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident);
        }

        /// <summary>
        /// Used for DUKPT exchange.
        /// *
        /// *  @param[in] c_APDU - C APDU
        /// *  @param[out] response - response
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_exchangeEncryptedAPDU(string c_APDU, ref byte[] response, string ident = "")
        {
            return IDT_Device.SharedController.icc_exchangeEncryptedAPDU(c_APDU, ref response, ident);
        }

        /// <summary>
        /// Get APDU KSN.
        /// *
        /// *  @param[in] ksn - ksn
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn, string ident = "")
        {
            return IDT_Device.SharedController.icc_getAPDU_KSN(ref ksn, ident);
        }

        /// <summary>
        /// Get ICC reader status.
        /// *
        /// *  @param[in] status - status
        /// */
        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "")
        {
            return IDT_Device.SharedController.icc_getICCReaderStatus(ref status, ident);
        }

        /// <summary>
        /// Get key format for ICC DUKPT.
        /// *
        /// *  @param[in] format - format
        /// */
        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format, string ident = "")
        {
            return IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref format, ident);
        }

        /// <summary>
        /// Get key type for ICC DUKPT.
        /// *
        /// *  @param[in] type - type
        /// */
        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type, string ident = "")
        {
            return IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref type, ident);
        }

        /// <summary>
        /// Power off ICC.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_powerOffICC(string ident = "")
        {
            return IDT_Device.SharedController.icc_powerOffICC(ident);
        }

        /// <summary>
        /// Power on ICC.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, string ident = "")
        {
            return IDT_Device.SharedController.icc_powerOnICC(ref ATR, 0x00, ident);
        }

        /// <summary>
        /// Set key format for ICC DUKPT.
        /// *
        /// *  @param[in] encryption - encryption
        /// */
        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption, string ident = "")
        {
            return IDT_Device.SharedController.icc_setKeyFormatForICCDUKPT(encryption, ident);
        }

        /// <summary>
        /// Set key type for ICC DUKPT.
        /// *
        /// *  @param[in] encryption - encryption
        /// */
        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption, string ident = "")
        {
            return IDT_Device.SharedController.icc_setKeyTypeForICCDUKPT(encryption, ident);
        }

        /// <summary>
        /// Set MSR capture mode.
        /// *
        /// *  @param[in] isBufferMode - MSR capture mode
        /// *  @param[in] withNotification - notification
        /// *
        /// *  true = buffered mode, false = passthrough mode.
        /// *
        /// */
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false, string ident = "")
        {
            return IDT_Device.SharedController.msr_captureMode(isBufferMode, withNotification, ident);
        }

        /// <summary>
        /// Disable MSR.
        /// *
        /// *  @return RETURN_CODE
        /// */
        public RETURN_CODE msr_disable(string ident = "")
        {
            return IDT_Device.SharedController.msr_disable(ident);
        }

        /// <summary>
        /// Get Function status of MSR.
        /// *
        /// *  @param[in] enabled - enable or disable status
        /// *  @param[in] isBufferMode - capture mode status
        /// *  @param[in] withNotification - notification status
        /// *
        /// *  @return RETURN_CODE.
        /// */
        public RETURN_CODE msr_getFunctionStatus(ref bool enabled, ref bool isBufferMode, ref bool withNotification, string ident = "")
        {
            return IDT_Device.SharedController.msr_getFunctionStatus(ref enabled, ref isBufferMode, ref withNotification, ident);
        }

        /// <summary>
        /// Switch between USB HID mode and the default interface mode.
        /// *
        /// */
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            string _dummy = "";
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref _dummy);
        }
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref string ident)
        {
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);
        }

        public RETURN_CODE msr_getClearPANID(ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getClearPANID(ref value, ident);
        }

        /// <summary>
        /// Firmware Only: Turns "off" the blue LED on the Augusta, even if swiping with it has been set to do so.
        /// </summary>
        public RETURN_CODE device_disableAugustaLED(bool disable, string ident = "")
        {
            return IDT_Device.SharedController.device_disableAugustaLED(disable, ident);
        }

        public RETURN_CODE msr_getExpirationMask(ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getExpirationMask(ref value, ident);
        }

        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSwipeEncryption(ref encryption, ident);
        }

        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option, ident);
        }

        public RETURN_CODE msr_getSwipeMaskOption(ref byte option, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSwipeMaskOption(ref option, ident);
        }

        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.msr_RetrieveWhiteList(ref value, ident);
        }

        #region RESTORED Legacy_SDK
        /// <summary>
        /// Used to allow hostside commands to control other peripheral features of the reader.
        /// </summary>
        /// <param name="setting">What setting will be controlled.</param>
        /// <param name="value">The value that the setting will be changed to in the reader.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getSetting(byte setting, ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.icc_getSetting(setting, ref value, ident);
        }

        public RETURN_CODE icc_getSettings(byte setting, ref byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.icc_getSettings(setting, ref value, ident);
        }

        /// <summary>
        /// Used to allow hostside commands to control other devices hardware peripheral features of the reader.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setSetting(byte setting, byte value, string ident = "")
        {
            return IDT_Device.SharedController.icc_setSetting(setting, value, ident);
        }
        /// <summary>
        /// Used to allow hostside commands to control other devices hardware peripheral features of the reader.
        /// </summary>
        /// <param name="setting">What setting will be controlled.</param>
        /// <param name="data">The (multi-set) values that the setting will be changed to in the reader.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setSetting(byte setting, byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.icc_setSettings(setting, value, ident);
        }


        /// <summary>
        /// Used to allow hostside commands to control other peripheral features of the reader.
        /// </summary>
        /// <param name="setting">What setting will be controlled.</param>
        /// <param name="value">The value that the setting will be changed to in the reader.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSetting(setting, ref value, ident);
        }

        /// <summary>
        /// Used to allow hostside commands to control other peripheral features of the reader.
        /// </summary>
        /// <param name="setting">What setting will be controlled.</param>
        /// <param name="data">The (multi-get) values that the setting will be changed to in the reader.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE msr_getSettings(byte setting, ref byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSettings(setting, ref value, ident);
        }

        /// <summary>
        /// Used to allow hostside commands to control other devices hardware peripheral features of the reader.
        /// </summary>
        /// <param name="setting">What setting will be controlled.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE msr_setSetting(byte setting, byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSetting(setting, value, ident);
        }

        /// <summary>
        /// Used to allow hostside commands to control other devices hardware peripheral features of the reader.
        /// </summary>
        /// <param name="setting">What setting will be controlled.</param>
        /// <param name="data">The (multi-set) values that the setting will be changed to in the reader.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE msr_setSettings(byte setting, byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSettings(setting, value, ident);
        }

        public RETURN_CODE msr_setClearPANID(byte val, string ident = "")
        {
            return IDT_Device.SharedController.msr_setClearPANID(val, ident);
        }

        public RETURN_CODE msr_setExpirationMask(bool mask, string ident = "")
        {
            return IDT_Device.SharedController.msr_setExpirationMask(mask, ident);
        }

        public RETURN_CODE msr_setSwipeEncryption(byte encryption, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSwipeEncryption(encryption, ident);
        }

        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0, ident);
        }

        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3, ident);
        }

        public RETURN_CODE msr_setWhiteList(byte[] value, byte[] MAC, string ident = "")
        {
            return IDT_Device.SharedController.msr_setWhiteList(value, MAC, ident);
        }


        public RETURN_CODE msr_setWhiteListFromBDK(byte[] val, byte[] BDK, string ident = "")
        {
            return IDT_Device.SharedController.msr_setWhiteListFromBDK(val, BDK, ident);
        }

        /// <summary>
        /// Starts a timed process on device receiving MSR data.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE msr_startMSRSwipe(Int32 timeout, string ident = "")
        {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }

        /// <summary>
        /// Cancels a current MSR Swipe if active.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE msr_cancelMSRSwipe(string ident = "")
        {
            return IDT_Device.SharedController.msr_cancelMSRSwipe(ident);
        }

        /// <summary>
        /// Verifies if specified device is SRED or not.
        /// </summary>
        /// <param name="ident"></param>
        /// <returns>True if SRED device.</returns>
        public bool device_isSRED(string ident = "")
        {
            return IDT_Device.SharedController.device_isSRED(ident);
        }

        private bool device_isTTK(string ident = "")
        {
            return IDT_Device.SharedController.device_isTTK(ident);
        }

        #endregion



        public bool createFastEMVData(ref IDTTransactionData cData, string ident = "")
        {
            return IDT_Device.SharedController.createFastEMVData(ref cData, ident);
        }

        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        //
        //LEGACY_SDK Zip Process
        //

        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }

        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }

        /// <summary>
        /// Download the file "&lt;somename&gt;.idtz", then copy the file to an input directory 
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="type"></param>
        /// <param name="matchFW"></param>
        /// <param name="ident"></param>
        /// <returns></returns>
        public RETURN_CODE device_sendConfiguration(String filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_readConfigurationToMemory(string memo, GardaTia.Configs.InstallRules rules, List<GardaTia.Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }

        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "")
        {
            return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }
    }
}
