using System;
using System.Collections.Generic;
using System.Linq;

namespace GardaTia
{
    public sealed class IDT_VP4880
    {
        static private Object syncRoot = new Object();
        private static volatile IDT_VP4880 sharedController;

        /// <summary>
        /// Private constructor, as this is a Singleton
        /// </summary>
        private IDT_VP4880()
        {
        }

        //! Gets an instance of IDT_VP4880
        static public IDT_VP4880 SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_VP4880();
                        }
                    }
                }
                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800)
                {
                    return sharedController;
                }
                else if (Profile.deviceIsInitialized(IDT_DEVICE_Types.IDT_DEVICE_VP8800, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB))
                {
                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP8800, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                    return sharedController;
                }
                else if (Profile.initializeDeviceUSB(IDT_DEVICE_Types.IDT_DEVICE_VP8800, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, false, false))
                {
                    if (IDT_Device.getDeviceType() != IDT_DEVICE_Types.IDT_DEVICE_VP8800)
                    {
                        IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_VP8800, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
                    }

                    IDT_Device.sendCallback(DeviceState.Connected, null, null, null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    return sharedController;
                }
                else
                {
                    Profile.closeDevice(IDT_DEVICE_Types.IDT_DEVICE_VP8800, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB);
                }
                return sharedController;
            }
        }


        //! Called by application to set the SDK callback interface.
        static public void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }

        //! Called by application to set the SDK callback interface.
        static public void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }

        //! \return SDK Version string.
        static public string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }

        #region MilaRex Shared Controller methods

        //Configuration commands
        public RETURN_CODE config_getSerialNumber(ref string response)
        {
            return IDT_Device.SharedController.config_getSerialNumber(ref response);
        }

        //! Retrieves the device firmware version.
        //! \param response The response from the device.
        //! \return The response code of this function.
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        //! Sends MILAREX <STX><DATA><ETX><LRC> protocol encapsulated data string to the device.
        //! \param cmd The data command.  Note that LRC and start/stop characters are not required as these are handled by the SDK.
        //! \param calcLRC Whether or not to have the app calculate the LRC based of off the cmd string
        //! \param response The response from the device.
        //! \return The response code of this function.
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response);
        }

        //! IDG command data: 0x01 0xE0.
        //! Initiates MSR swipe operation.  Clears the current data buffers and waits for the user to swipe a card.
        //! \param timeout Max time to wait for user to swipe the card (seconds).  0 to wait indefinitely.
        //! \return The response code of this function.
        public RETURN_CODE msr_startMSRSwipe(int timeout)
        {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout);
        }

        //! IDG command data: 0x01 0xE1.
        //! Cancels the active msr_startMSRSwipe operation.
        //! \return The response code of this function.
        public RETURN_CODE msr_cancelMSRSwipe()
        {
            return IDT_Device.SharedController.msr_cancelMSRSwipe();
        }

        //! Sets whether to automatically authenticate all transactions.
        //! \param authenticate Whether to automatically authenticate all transactions.
        static public void emv_autoAuthenticate(bool authenticate)
        {
            IDT_Device.emv_autoAuthenticate(authenticate);
        }

        //! Determines whether to allow fallback to magnetic stripe swipe when a chip-enabled card's chip is found not to be functional/present.
        //! \param allow allowFallback
        static public void emv_allowFallback(bool allow)
        {
            IDT_Device.emv_allowFallback(allow);
        }

        //! IDG command data: 0x03 0x02.
        //! Cancels the active emv_startTransaction or startCTLSTransaction command.
        //! \return The response code of this function.
        public RETURN_CODE emv_cancelTransaction()
        {
            return IDT_Device.SharedController.emv_cancelTransaction();
        }

        //! IDG command data: 0xC0 0x12.
        //! Cancels the active ctls_startTransaction command.
        //! \return The response code of this function.
        public RETURN_CODE ctls_cancelTransaction()
        {
            return IDT_Device.SharedController.ctls_cancelTransaction();
        }

        //! Initiates an EMV transaction.
        //! \param amount Value of the transaction.  Precision of 2 decimal places.
        //! \param amtOther Amount buyback, or other 'amount' not included in purchase amount.  Precision of 2 decimal places.
        //! \param exponent Precision of amount values.  TAG 9F36 must be the same.
        //! \param type TAG 9C.
        //! \param timeout Max time to wait for a complete transaction response from the device.  ex: includes user entering PIN (seconds).
        //! \param tags List of tags to return in the response to this command.
        //! \param forceOnline Force the transaction to be sent online.
        //! \return The response code of this function.
        public RETURN_CODE emv_startTransaction(Double amount, Double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        //! IDG command data: 0x03 0x23.
        //! Authenticates an EMV transaction by passing back TAGs to the device.  This function must be called
        //! from the 'AUTHENDGED' callback when the module returns the TLV needed to pass back to the issuer.
        //! \param updatedTLV Strong TLV String received from issuer and parsed.
        //! \return The response code of this function.
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV)
        {
            return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV);
        }

        //! Initiates a contactless EMV transaction.
        //! \param amount Value of the transaction.  Precision of 2 decimal places.
        //! \param amtOther Amount buyback, or other 'amount' not included in purchase amount.  Precision of 2 decimal places.
        //! \param exponent Precision of amount values.  TAG 9F36 must be the same.
        //! \param type TAG 9C.
        //! \param timeout Max time to wait for a complete transaction response from the device.  ex: includes user entering PIN (seconds).
        //! \param tags List of tags to return in the response to this command.
        //! \param forceOnline Force the transaction to be sent online.
        //! \return The response code of this function.
        public RETURN_CODE ctls_startTransaction(Double amount, Double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline)
        {
            return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline);
        }

        //! IDG command data: 0x03 0x04.
        //! Sets all of the transaction return data in order for it to be passed to the module
        //! for final processing.
        //! \param commError True if the there was a communication error with the authorization message (unable to connect), false otherwise.
        //! \param authCode The 2 byte authorization code from the authorization message.
        //! \param iad The issuer action codes and data.
        //! \param tlvScripts All of the TLV scripts returned from the authorization.
        //! \param tlv The entire authorization TLV, for when future tags are added to this response.
        //! \return The response code of this function.
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv)
        {
            return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv);
        }

        //! IDG command data: 0x03 0x50.
        //! Response to LCD callback. Called in LCD callback to complete EMV process. Used for PIN mode selection.
        //! \param type EMV_LCD_DISPLAY_MODE.
        //! \param selection ex. char(1),char(2),char(3)
        //! \return The response code of this function.
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection)
        {
            return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection);
        }

        //! IDG command data: 0x03 0x51.
        //! Response to PIN callback. Called in PIN callback to complete EMV process. Used for PIN mode selection.
        //! \param type EMV_PIN_MODE.
        //! \param KSN The current DUKPT cumulative key and register (KSN + encrypt counter)
        //! \param PIN Enciphered PIN block.
        //! \return The response code of this function.
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN);
        }

        //! IDG command data: 0x03 0x52.
        //! Response to MSR callback. Called in MSR callback to complete EMV process.
        //! \param MSR MSR data.
        //! \return The response code of this function.
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            return IDT_Device.SharedController.emv_callbackResponseMSR(MSR);
        }

        //! IDG command data: 0x03 0x60.
        //! Retrieves the EMV kernel check value, which should always be the check value of all of the AIDs stored in device.
        //! This can only be queried after calling device_switchEMVTransactionMode.
        //! \param response Kernel check value.
        //! \return The response code of this function.
        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response);
        }

        //! IDG command data: 0x03 0x61.
        //! Retrieves the EMV configuration check value, which should always be the check value of all of the device's configurations.  This function
        //! determines whether the user's transaction data needs to be refreshed or not.
        //! This can only be queried after calling device_switchEMVTransactionMode.
        //! \param response Kernel check value.
        //! \return The response code of this function.
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response);
        }

        //! IDG command data: 0x03 0x62.
        //! Gets the current version of the EMV kernel.
        //! \param response EMV kernel version.
        //! \return The response code of this function.
        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response);
        }

        //! IDG command data: 0x03 0x70.
        //! Retrieves the current transaction data for the provided list of tags.
        //! This command is to be used if a tool needs to retrieve transaction data
        //! from the most recent processed transaction. For a developer to retrieve tag data,
        //! this command must be called from within the ONLINE and AUTHENDEDAPPROVED/AUTHENDEDDECLINED callbacks.
        //! \param tags List of tags to retrieve.
        //! \param tlv The TLV data returned.
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv)
        {
            return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv);
        }

        //! IDG command data: 0x03 0xE2.
        //! Deletes the specified application data stored in the EMV kernel.
        //! \param AID The AID used to delete the data.
        //! \return The response code of this function.
        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            return IDT_Device.SharedController.emv_removeApplicationData(AID);
        }

        //! IDG command data: 0xC4 0x09.
        //! Deletes the specified application data stored in the CTLS kernel.
        //! \param AID The AID used to delete the data.
        //! \return The response code of this function.
        public RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            return IDT_Device.SharedController.ctls_removeApplicationData(AID);
        }

        //! IDG command data: 0x03 0xE4.
        //! Deletes all application data stored in the EMV kernel.
        //! \return The response code of this function.
        public RETURN_CODE emv_removeAllApplicationData()
        {
            return IDT_Device.SharedController.emv_removeAllApplicationData();
        }

        //! IDG command data: 0xC4 0x0B.
        //! Deletes all application data stored in the CTLS kernel.
        //! \return The response code of this function.
        public RETURN_CODE ctls_removeAllApplicationData()
        {
            return IDT_Device.SharedController.ctls_removeAllApplicationData();
        }

        //! IDG command data: 0x03 0xFE.
        //! Deletes the CAPK for the EMV module.
        //! \param capk The CAPK data to remove.
        //! \return The response code of this function.
        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            return IDT_Device.SharedController.emv_removeCAPK(capk);
        }

        //! IDG command data: 0xC4 0x0C.
        //! Deletes the CAPK for the CTLS module.
        //! \param capk The CAPK data to remove.
        //! \return The response code of this function.
        public RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            return IDT_Device.SharedController.ctls_removeCAPK(capk);
        }

        //! IDG command data: 0x03 0xE5.
        //! Deletes all CAPKs for the EMV module.
        //! \return The response code of this function.
        public RETURN_CODE emv_removeAllCAPK()
        {
            return IDT_Device.SharedController.emv_removeAllCAPK();
        }

        //! IDG command data: 0xC4 0x0E.
        //! Deletes all CAPKs for the CTLS module.
        //! \return The response code of this function.
        public RETURN_CODE ctls_removeAllCAPK()
        {
            return IDT_Device.SharedController.ctls_removeAllCAPK();
        }

        //! IDG command data: 0x03 0xE8.
        //! Deletes the CRL information for the EMV module.
        //! \param crlList The CRL data to remove.
        //! \return The response code of this function.
        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            return IDT_Device.SharedController.emv_removeCRL(crlList);
        }

        //! IDG command data: 0x03 0xEA.
        //! Deletes all CRL information for the EMV module.
        //! \return The response code of this function.
        public RETURN_CODE emv_removeAllCRL()
        {
            return IDT_Device.SharedController.emv_removeAllCRL();
        }

        //! IDG command data: 0x03 0xE3.
        //! Gets the specified application data stored in the EMV kernel.
        //! \param AID The AID used to retrieve the data.
        //! \param tlv The response to this command, the TLV string for an application.
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv);
        }

        //! IDG command data: 0xC4 0x08.
        //! Gets the specified application data stored in the CTLS kernel.
        //! \param AID The AID used to retrieve the data.
        //! \param tlv The response to this command, the TLV string for an application.
        //! \return The response code of this function.
        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            return IDT_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv);
        }

        //! IDG command data: 0x03 0xEC.
        //! Gets a list of AIDs for the EMV kernel. 64 AIDs can be stored in the EMV kernel.
        //! \param response The list of AIDs.
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {
            return IDT_Device.SharedController.emv_retrieveAIDList(ref response);
        }

        //! IDG command data: 0xC4 0x06.
        //! Gets a list of AIDs for the CTLS kernel.
        //! \param response The list of AIDs.
        //! \return The response code of this function.
        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {
            return IDT_Device.SharedController.ctls_retrieveAIDList(ref response);
        }

        //! IDG command data: 0x03 0xEE.
        //! Gets data of requested CAPK for the EMV module.
        //! \param capk Id for CAPK
        //! \param key Data for the CAPK
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key);
        }

        //! IDG command data: 0xC4 0x0A.
        //! Gets data of requested CAPK for the CTLS module.
        //! \param capk Id for CAPK
        //! \param key Data for the CAPK
        //! \return The response code of this function.
        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            return IDT_Device.SharedController.ctls_retrieveCAPK(capk, ref key);
        }

        //! IDG command data: 0x03 0xEF.
        //! Gets a list of all of the current CAPKs for EMV module.
        //! \param keys Data for the CAPK
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys);
        }

        //! IDG command data: 0xC4 0x0D.
        //! Gets a list of all of the current CAPKs for CTLS module.
        //! \param keys Data for the CAPK
        //! \return The response code of this function.
        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            return IDT_Device.SharedController.ctls_retrieveCAPKList(ref keys);
        }

        //! IDG command data: 0x03 0xED.
        //! Gets the CRL list for the EMV module.
        //! \param list The CRL list
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            return IDT_Device.SharedController.emv_retrieveCRLList(ref list);
        }

        //! Gets all of the terminal data stored in the CTLS module.
        //! \param tlv The TLV String data returned from this function.
        //! \return The response code of this function.
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {
            return IDT_Device.SharedController.ctls_retrieveTerminalData(ref tlv);
        }

        //! IDG command data: 0x03 0xE1.
        //! Gets all of the terminal data stored in the EMV module.
        //! \param tlv The TLV String data returned from this function.
        //! \return The response code of this function.
        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv);
        }

        //! Sends application data to specified application.
        //! \param name Application name.
        //! \param tlv Application data to send.
        //! \return The response code of this function.
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            return IDT_Device.SharedController.emv_setApplicationData(name, tlv);
        }

        //! IDG command data: 0xC4 0x0F.
        //! Sends application data to the CTLS kernel.
        //! \param tlv The TLV String data to send.
        //! \return The response code of this function.
        public RETURN_CODE ctls_setApplicationData(byte[] tlv)
        {
            return IDT_Device.SharedController.ctls_setApplicationData(tlv);
        }

        //! IDG command data: 0xC4 0x12.
        //! Sends configuration group data to the CTLS kernel.
        //! \param tlv The TLV String data to send.
        //! \return The response code of this function.
        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv)
        {
            return IDT_Device.SharedController.ctls_setConfigurationGroup(tlv);
        }

        //! IDG command data: 0x03 0xFD.
        //! Sends CAPK data to the EMV module.
        //! \param key The TLV String data to send.
        //! \return The response code of this function.
        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            return IDT_Device.SharedController.emv_setCAPK(key);
        }

        //! IDG command data: 0xC4 0x11.
        //! Sends CAPK data to the CTLS module.
        //! \param key The TLV String data to send.
        //! \return The response code of this function.
        public RETURN_CODE ctls_setCAPK(byte[] key)
        {
            return IDT_Device.SharedController.ctls_setCAPK(key);
        }

        //! IDG command data: 0x03 0xEB.
        //! Sends CRL data to the EMV module.
        //! \param list The CRL data to send.
        //! \return The response code of this function.
        public RETURN_CODE emv_setCRL(byte[] list)
        {
            return IDT_Device.SharedController.emv_setCRL(list);
        }

        //! Sends terminal data to the EMV module.
        //! \param tlv The terminal TLV data to send.
        //! \return The response code of this function.
        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        {
            return IDT_Device.SharedController.emv_setTerminalData(tlv);
        }

        //! IDG command data: 0xC4 0x13.
        //! Sends terminal data to the CTLS module.
        //! \param tlv The terminal TLV data to send.
        //! \return The response code of this function.
        public RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            return IDT_Device.SharedController.ctls_setTerminalData(tlv);
        }

        //! IDG command data: 0x05 0x03.
        //! Checks connection with the device.
        //! \return The response code of this function.
        public RETURN_CODE device_pingDevice()
        {
            return IDT_Device.SharedController.device_pingDevice();
        }

        //! IDG command data: 0x05 0x10.
        //! Sends a device buzzer command.
        //! \return The response code of this function.
        public RETURN_CODE device_buzzer()
        {
            return IDT_Device.SharedController.device_buzzer();
        }

        //! IDG command data: 0x05 0x20.
        //! Controls the device LEDs.
        //! \param indexLED Indicates which LEDs are being controlled.
        //! \param control Indicates what control to use.
        //! \return The response code of this function.
        public RETURN_CODE device_controlLED(byte indexLED, byte control)
        {
            return IDT_Device.SharedController.device_controlLED(indexLED, control, 500, 500);
        }

        //! IDG command data: 0x05 0x21.
        //! Controls the user interface.
        //! \param values The data to identify the textures to display.
        //! \return The response code of this function.
        public RETURN_CODE device_controlUserInterface(byte[] values)
        {
            return IDT_Device.SharedController.device_controlUserInterface(values);
        }

        //! IDG command data: 'V1' (V2 Protocol).
        //! Send device Vivotech V2 protocol P2 command.
        //! \param command The P2 Command to be sent.
        //! \param subCommand The P2 Sub-Command to be sent.
        //! \param data Data to be sent.
        //! \param response The response from the device.
        //! \return The response code of this function.
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }

        //! IDG command data: 0xC4 0x10.
        //! Gets all of the configuration data for a specific configuration group.
        //! \param group The configuration group to retrieve.
        //! \param tlv The TLV data returned from this call.
        //! \return The response code of this function.
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {
            return IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv);
        }

        //! IDG command data: 0xC4 0x14.
        //! Deletes the specified configuration group.
        //! \param group The configuration group to remove.
        //! \return The response code of this function.
        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            return IDT_Device.SharedController.ctls_removeConfigurationGroup(group);
        }

        //! Gets all configuration groups.
        //! \return The response code of this command.
        public RETURN_CODE ctls_getAllConfigurationGroups()
        {
            byte[][] response = null;
            return IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref response);
        }

        //! IDG command data: 0xE0 0x06.
        //! Configures the device Burst Mode.
        //! \param mode Indicates which mode to set 'B' = Burst enabled, 'A' = Poll address mode
        //! \return The response code of this function.
        public RETURN_CODE device_setBurstMode(byte mode)
        {
            return IDT_Device.SharedController.device_setBurstMode(mode);
        }

        //! IDG command data: 0xE0 0x07.
        //! Configures the device Polling Mode.
        //! \param mode Indicates which mode 'S' = short, 'L' = long
        //! \return The response code of this function.
        public RETURN_CODE device_setPollMode(byte mode)
        {
            return IDT_Device.SharedController.device_setPollMode(mode);
        }

        //! IDG command data: 0xE0 0x30.
        //! Configures the devices Merchant ID settings.
        //! \param index Index of the record.
        //! \param enabled Indicates whether or not this record is enabled.
        //! \param merchantID Merchant ID to use ( ASCII ).
        //! \param merchantURL Merchant URL to use ( ASCII ).
        //! \return The response code of this function.
        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL)
        {
            return IDT_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL);
        }

        //! IDG command data: 0xE0 0x05.
        //! Begins an RKI process to have the current key in the device replaced by a new key.
        //! Key management settings must be configured in the device. The host must send the correct
        //! sequential encryption counter number to complete the process or the communication
        //! session must be reset by clearing the SRED flag.
        //! \return The response code of this function.
        public RETURN_CODE device_startRKI()
        {
            return IDT_Device.SharedController.device_startRKI();
        }

        //! IDG command data: 0xC1 0x03.
        //! Turn off the ICC.
        //! \return The response code of this function.
        public RETURN_CODE icc_powerOffICC()
        {
            return IDT_Device.SharedController.icc_powerOffICC();
        }

        //! IDG command data: 0xC1 0x02.
        //! Turn on the ICC.
        //! \param ATR The Answer To Reset
        //! \return The response code of this function.
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR)
        {
            return IDT_Device.SharedController.icc_powerOnICC(ref ATR);
        }

        //! IDG command data: 0xC1 0x04.
        //! Exchange APDU with ICC.
        //! \param c_APDU The ICC Application Protocol Data Unit
        //! \param response The response from the device.
        //! \return The response code of this function.
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] response)
        {
            return IDT_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response);
        }

        //! Sets whether or not the SDK will pass commands to the reader via the _passThroughDevice callback.
        //! WARNING: For high level code, such as disconnecting devices and starting MSR sessions to return tracks
        //! to the application, DO NOT set PassThrough, as the SDK will lose track of the device state if the
        //! PassThrough command is executed.  Care must be given when setting this on/off to have user workflow independant of
        //! every Callback method to accommodate a state where _passThroughDevice = TRUE.
        //! \param enablePassThrough Enables or disables PassThrough, which passes all commands to the Callback via _passThroughDevice and does not
        //! look for a defined response.
        //! \return The response code of this function.
        public RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            return IDT_Device.SharedController.device_enablePassThrough(enablePassThrough);
        }

        //! Used to get a string response from the device for any RETURN_CODE_ status code.
        //! \param eCode The Response Code returned from any function.
        //! \return The corresponding error string for the device state.
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        // Retrieves the EMV transaction result data after a transaction is complete.
        //! \param results EMVTransactionData object
        //! \return The response code of this function.
        public RETURN_CODE device_getTransactionResults(ref IDTTransactionData results)
        {
            return IDT_Device.SharedController.device_getTransactionResults(ref results);
        }
        #endregion
    }
}
