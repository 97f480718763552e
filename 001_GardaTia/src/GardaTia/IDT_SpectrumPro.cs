using System;
using System.Collections.Generic;

namespace GardaTia
{
    public sealed class IDT_SpectrumPro
    {
        #region [Static Methods]

        private static volatile IDT_SpectrumPro sharedController;
        private static object syncRoot = new Object();
        private IDT_SpectrumPro()
        {

        }
        /**
        *  Sets the specifies what com port the Device is connected to. The device type and protocol type are determined from IDT_Device library.
        *
        *  @param  port    The com port the device is connected to.
        *  @return true    Tells you what platform the device is on
        *
        */
        public static bool useSerialPort(int port)
        {
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO,
                                            DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                                            port);
        }
        /**
        *  Sets the specifies what com port the Device is connected to. The device type and protocol type are determined from IDT_Device library.
        *
        *  @param  port    The com port the device is connected to.
        *  @param  baud    The baud rate to use for Device communications. Supported baud rates are non-standard and are adjusted to the closest supported standard based on the operating system.
        *  @return true    Tells you what platform the device is on
        *
        */
        public static bool useSerialPort(int port, int baud)
        {
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO,
                                            DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                                            port,
                                            baud,
                                            "",
                                            "");
        }
        /**
        *  Set the serial port device on Linux to use when communicating with the device.
        *
        *  @param  path   Serial port name, should start with the capital letters ttyU or ttyS
        *  @return true   Tells you what platform the device is on.
        *
        */
        public static bool useSerialPortLinux(String path)
        {
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO,
                                            DEVICE_PROTOCOL_Types.PROTOCOL_UART_LIN,
                                             0,
                                             0,
                                             path,
                                             "");
        }

        /**
        *  Sets the specifies what com port the Device is connected to. The device type and protocol type are determined from IDT_Device library.
        *
        *  @param  path    Serial port name, should start with the capital letters ttyU or ttyS
        *  @param  baud    The baud rate to use for Device communications. Supported baud rates are non-standard and are adjusted to the closest supported standard based on the operating system.
        *  @return true    Tells you what platform the device is on
        *
        */
        public static bool useSerialPortLinux(String path, int baud)
        {
            if ((IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO,
                                            DEVICE_PROTOCOL_Types.PROTOCOL_UART_LIN,
                                            0,
                                            baud,
                                            path,
                                            "");
        }
        /**
        *  Returns the length of command time out
        *
        *  @param  ident    The device to use the command timeout on; useful for talking to more than one device at a time. Default is "" for single device environments.
        *  @return int      The command timeout in milliseconds the time to wait for the device to encounter a failure or return a response. A value of -1 will prevent the command timing out only lost power, USB disconnect, or communication error with the device will end the command wait.
        *
        */
        public static int getCommandTimeout(String ident = "")
        {
            return IDT_Device.getCommandTimeout(ident);
        }
        /**
        *  Sets the length of command time out
        *
        *  @param  milliseconds The command timeout in milliseconds the time to wait for the device to encounter a failure or return a response. A value of -1 will prevent the command timing out only lost power, USB disconnect, or communication error with the device will end the command wait.
        *  @param  ident	The device to use the command timeout on; useful for talking to more than one device at a time. Default is "" for single device environments.
        *
        */
        public static void setCommandTimeout(int milliseconds, String ident = "")
        {
            IDT_Device.setCommandTimeout(milliseconds, ident);
        }
        /**
        *  Starts the SDK shared controller
        */
        public static void initSC()
        {
            IDT_SpectrumPro s = SharedController;
        }
        /**
        *  The singleton class can return itself so that device functions are programmatic to access.
        *
        *  @return IDT_SpectrumPro Returns the class to call methods on.
        */
        public static IDT_SpectrumPro SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_SpectrumPro();
                        }
                    }
                }

                return sharedController;
            }
        }
        /**
        *   Set the call back function to signal the host application with calls from the SDK.
        *
        *  \param  my_Callback	A call back delegate delcared in the host application and set with this command. Call back triggers invoke the delegate callback method.
        */
        public static void setCallback(GardaTia.CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }

        /**
        *   Set the card notification call back function to signal the host application with card notifications from the SDK.
        *
        *  \param  my_Callback	A call back delegate declared in the host application and set with this command.
        */
        public static void setCardNotificationCallback(CardNotificationCallback my_Callback)
        {
            IDT_Device.setCardNotificationCallback(my_Callback);
        }

        /**
        *   Set the callback function to signal the host application with calls from the SDK.
        *  \param  my_Callback	        A call back delegate delcared in the host application and set with this command. Call back triggers invoke the delegate callback method.
        *  \param  context	        A SynchronizationContext object defining where the callback is to be executed.
        */
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }
        /**
        *   Starts the PIN Entry Mode on the device.
        *   @param mode The PIN Entry mode that the device accepts. This can be options for MagnePrint, PAN4, PAN4ORMore, ProMode3, ProMode6, and NA.
        *   @param PANSource The source where the PAN is located. This can be from MSR, EMV, or contactless.
        *   @param iccPAN Used when the EMV PAN source is selected, this allows encoding the PAN in the device. This can be a null or empty string when not using EMV as the source.
        *   @param startTimeout The amount of time to wait for the PIN entry to start.
        *   @param entryTimeout The amount of time allowed to enter a PIN; not for double tap through mode.
        *   @param language The language to use with the Spectrum Pro; null or empty string uses the device default.
        *   @param ident The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE The error code if the request could not be sent.
        */
        public RETURN_CODE pin_getPIN(int mode, int PANSource, string iccPAN, int startTimeout, int entryTimeout, string language, String ident = "")
        {
            return IDT_Device.SharedController.pin_getPIN(mode, PANSource, iccPAN, startTimeout, entryTimeout, language, ident);
        }
        /**
        *   Stops PIN Entry Mode on the device.
        *   @param ident The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE The error code if the request could not be sent.
        */
        public RETURN_CODE pin_cancelPINEntry(String ident = "")
        {
            return IDT_Device.SharedController.pin_cancelPINEntry(ident);
        }
        /**
        *   Enables or disables the device to use pass through mode. This requires MagnePrint for all payment types.
        *   @param enable True to enable pass-through mode and false to disable the pass-through mode.
        *   @param ident The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE The error code if the request could not be sent.
        */
        public RETURN_CODE pin_passThoughMode(bool enable, String ident = "")
        {
            return IDT_Device.SharedController.pin_passThoughMode(enable, ident);
        }
        /**
        *   Returns the IDT_Device library version.
        *   @return String The library version.
        */
        public static String SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }

        #endregion

        #region [Methods]

        /**
         *   Sends a text command to the device and retrieves a response back. The last frame of a multi-part response is returned with this command.
         *   A multi-part response will need another call to retrieve the next parts of the response.
         *   The final return type will tell you if you recieved the entire response or more parts are available.
         *
         *   @param  cmd		Text command string to send to device. No ASCII command wrappers are needed. NULL or empty string is supported for calling answer prompt.
         *   @param  calcLRC		If true will attach LRC to the command and verify the LRC on the response. If false will not attach LRC or verify LRC on response.
         *   @param  response	The bytes returned from the device. On input, if the response is null, Device Response buffer will be used. If it is not NULL, it must be big enough to handle the largest response that may be returned.
         *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
         *   @return RETURN_CODE	The command code error value.
         */
        public RETURN_CODE device_sendDataCommand(String cmd, bool calcLRC, ref byte[] response, String ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }
        /**
        *   Sends a text command to the device and retrieves a response back. The last frame of a multi-part response is returned with this command.
        *   A multi-part response will need another call to retrieve the next parts of the response.
        *   The final return type will tell you if you received the entire response or more parts are available.
        *
        *   @param  cmd		            Text command string to send to device. No ASCII command wrappers are needed. NULL or empty string is supported for calling answer prompt.
        *   @param  calcLRC		        If true will attach LRC to the command and verify the LRC on the response. If false will not attach LRC or verify LRC on response.
        *   @param  response	        The bytes returned from the device. On input, if the response is null, Device Response buffer will be used. If it is not NULL, it must be big enough to handle the largest response that may be returned.
        *   @param  timeout	            The duration of time in milliseconds to wait for a device command to complete.
        *   @param  noResponse	        For commands that will not return any response value.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_sendDataCommand_ext(String cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, String ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }

        /**
        *   Sends a data command to the device and retrieves a response back. The last frame of a multi-part response is returned with this command.
        *   A multi-part response will need another call to retrieve the next parts of the response.
        *   The final return type will tell you if you received the entire response or more parts are available.
        *
        *   @param  taskID		        The device task to execute the command such as SCPF_TASK_ENCRYPTION (0x02) or SCPF_TASK_STATUS (0x01).
        *   @param  functionID	        The device function to execute the command such as SCPF_FUNCTION_STATUS_FIRMWARE (0x0001) or SCPF_FUNCTION_ENCRYPT_MAG_TDES (0x0004).
        *   @param  data		        The data to send with the command.
        *   @param  macData		    Whether the data is MAC data.
        *   @param  response	        The bytes returned from the device. On input, if the response is null, Device Response buffer will be used. If it is not NULL, it must be big enough to handle the largest response that may be returned.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, bool macData, ref byte[] response, String ident = "")
        {
            return IDT_Device.SharedController.device_sendMacDataCommand(taskID, functionID, data, macData, ref response, ident);
        }
        /**
        *   Sends a device get firmware version command.
        *
        *   @param  response	        The device firmware version.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_getFirmwareVersion(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }
        /**
        *   SC_Sends a device get configuration command.
        *
        *   @param  info	        The device firmware versions and model number.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_getVersions(ref SpectrumInfoExt info, String ident = "")
        {
            return IDT_Device.SharedController.device_getVersions(ref info, ident);
        }
        /**
        *   Sends a device get nonce command.
        *
        *   @param  hostnonce	        The host device nonce.
        *   @param  devicenonce	        The pass-by-reference device nonce.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_getNonce(byte[] hostnonce, ref byte[] devicenonce, String ident = "")
        {
            return IDT_Device.SharedController.device_getNonce(hostnonce, ref devicenonce, ident);
        }
        /**
        *   Sends a device set UID command.
        *
        *   @param  UID                 The unique identifier to use for RKI.
        *   @param  keyType             The RKI key type to use.
        *   @param  info	        The device firmware versions and model number.
        *   @param  sessionTimeout      The RKI session wait timeout in seconds.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	        The command code error value.
        */
        public RETURN_CODE device_setUID(string UID, int keyType, ref SpectrumInfo info, int sessionTimeout = 100, String ident = "")
        {
            return IDT_Device.SharedController.device_setUID(UID, keyType, ref info, sessionTimeout, ident);
        }
        /**
        *   Executes an RKI by talking to a swiper and performing the steps needed to send and install a new DUKPT key set into the device.
        *
        *   @param  isTest             Sets whether or not to use test servers.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The SDK return code.
        */
        public RETURN_CODE device_startRKI(bool isTest, String ident = "")
        {
            return IDT_Device.SharedController.device_startRKI(isTest, ident, false, null);
        }
        /**
        *   Executes a firmware by talking to a swiper and sending the firmware data onto the device.
        *
        *   @param  firmwareData	The firmware to send to device.
        *   @param  firmwareName	The name of the firmware to send to device.
        *   @param  encryptionType	The TDES algorithm to use to encrypt the firmware data.
        *   @param  keyBlob	        The TDES key to encrypt the firmware with.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *
        *   @return RETURN_CODE	The return code of the operation.
        */
        public RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName, int encryptionType, byte[] keyBlob, String ident = "")
        {
            return IDT_Device.SharedController.device_updateFirmware(firmwareData, firmwareName, encryptionType, keyBlob, ident, false);
        }
        /**
        *   Sets the BDK base key into the device.
        *
        *   @param BDK		The BDK in hex format as a string.
        *   @param ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_setSpectrumProBDK(string BDK, String ident = "")
        {
            return IDT_Device.SharedController.device_setSpectrumProBDK(BDK, ident);
        }
        /**
        *   Sends a device poll command to see if cards were inserted; SCP10_for testing card access points.
        *
        *   @param  status	        The device card status returned.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_pollCardReader(ref byte[] status, String ident = "")
        {
            return IDT_Device.SharedController.device_pollCardReader(ref status, ident);
        }
        /**
        *   Sends a device user interface control command.
        *
        *	 @param values	The user interface control values to send to the device.
        *
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_controlUserInterface(byte[] values, String ident = "")
        {
            return IDT_Device.SharedController.device_controlUserInterface(values, ident);
        }

        /**
        *   Enables card notifications
        *
        *	 @param enable	Turn card notifications on or off.
        *   @param option	The card notification option.
        *	 @param captureMSR	True turns on MSR.
        *   @param  ident		        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_cardNotification(bool enable, byte option, bool captureMSR, String ident = "")
        {
            return IDT_Device.SharedController.device_cardNotification(enable, option, captureMSR, ident);
        }

        /**
        *   Clears MSR data from internal buffer.
        *   @param  ident	    The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE msr_clearMSRData(String ident = "")
        {
            return IDT_Device.SharedController.msr_clearMSRData(ident);
        }
        /**
        *   Sends a custom PAE definition
        *   @param command	    The custom PAE command to send.
        *   @param response	The return results of the PAE command.
        *   @param timeout	    The amount of time to wait for PAE to return.
        *   @param  ident	    The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, String ident = "")
        {
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }
        /**
        *   Retrieves MSR card data from the device, and then clears the data.
        *   @param  card	The tags found on the card.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE msr_getMSRData(ref IDTTransactionData card, String ident = "")
        {
            return IDT_Device.SharedController.msr_getMSRData(ref card, ident);
        }
        /**
        *   Sends a device serial number get command.
        *   @param  response	The device serial number.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE config_getSerialNumber(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
        }
        /**
        *   Sends a device model number get command.
        *   @param   response	The device model number.
        *   @param   ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE config_getModelNumber(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.config_getModelNumber(ref response, ident);
        }
        /**
        *   Sends a device MSR swipe request; for setting a card swipe timeout, MSR swipe mode, and MSR card start sentinel.
        *   @param   timeout	The amount of time to wait for a card swipe.
        *   @param   ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE msr_startMSRSwipe(int timeout, String ident = "")
        {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }
        /**
        *   Cancels the MSR swipe when using asynchronous commands.
        *   @param   ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE msr_cancelMSRSwipe(String ident = "")
        {
            return IDT_Device.SharedController.msr_cancelMSRSwipe(ident);
        }
        /**
        *   Sends a device emv get terminal ID command
        *   @param response	The pass-by-reference response.
        *   @param ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_getTerminalID(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.emv_getTerminalID(ref response, ident);
        }
        /**
        *    Sends a device emv set terminal ID command.
        *    @param terminalID The new terminal ID.
        *    @param ident The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *    @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_setTerminalID(String terminalID, String ident = "")
        {
            return IDT_Device.SharedController.emv_setTerminalID(terminalID, ident);
        }

        /**
        *  Sends a command to set the major terminal configuration for EMV
        *   @param configuration The major terminal configuration.
        *   @param  ident    The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE The command code.
        */
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, String ident = "")
        {
            return IDT_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident);
        }
        /**
        *  Sends a command to get the major terminal configuration for EMV
        *   @param configuration The pass-by-reference major terminal configuration.
        *   @param  ident        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE The command code.
        */
        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration, String ident = "")
        {
            return IDT_Device.SharedController.emv_getTerminalMajorConfiguration(ref configuration, ident);
        }

        /**
        *   A convenience method for turning on auto EMV authentication for the transaction data; if this determines the data is good automatically we authenticate.
        *   @param authenticate     Sets whether or not we auto authenticate the transaction data.
        *   @param  ident           The device to use for talking to more than one device at a time. Default is "" for single device environments.
        */
        public static void emv_autoAuthenticate(bool authenticate, String ident = "")
        {
            IDT_Device.emv_autoAuthenticate(authenticate, ident);
        }
        /**
        *   A convenience method for turning on auto EMV authentication for the transaction data; if this determines the data is good automatically we authenticate.
        *   @param authenticate     Sets whether or not we auto authenticate the transaction data.
        *   @param tags             The list of match tag values to match against the card in order to auto authenticate the transaction data.
        *   @param  ident           The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   &note This should be the list of tags required by the processor to authorize; for matched tags we would immediately send to device to save round trip to host and speed up the process.
        */
        public static void emv_autoAuthenticateTags(bool authenticate, byte[] tags, String ident = "")
        {
            IDT_Device.emv_autoAuthenticateTags(authenticate, tags, ident);
        }
        /**
        *   A convenience method for turning on MSR only mode at the end of an EMV transaction;
        *    some processors, such as Heartland, do not allow for a second attempt of a transaction; this will change the subsequent transaction to MSR only mode after an EMV failure and allow
        *    just MSR swipe after the failure.
        *   @param allow     Sets whether or not we allow fallback in EMV transaction failure.
        *   @param  ident    The device to use for talking to more than one device at a time. Default is "" for single device environments.
        */
        public static void emv_allowFallback(bool allow, String ident = "")
        {
            IDT_Device.emv_allowFallback(allow, ident);
        }
        /**
        *   Sends an emv cancel transaction command.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_cancelTransaction(String ident = "")
        {
            return IDT_Device.SharedController.emv_cancelTransaction(ident);
        }
        /**
        *   Clears the EMV transaction log retrieved from the device after a transaction.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_clearTransactionLog(String ident = "")
        {
            return IDT_Device.SharedController.emv_clearTransactionLog(ident);
        }
        /**
        *   Starts the EMV transaction on a device with the set amount and other required data.
        *   @param  amount	The transaction amount to start EMV with.
        *   @param  amtOther	The transaction cashback amount to start EMV with.
        *   @param  exponent	The exponent of the transaction amount.
        *   @param  type	The EMV transaction type to use.
        *   @param  timeout	The amount of time to wait and listen for a contactless or contact card then start the transaction.
        *   @param  tags	The list of tags to retrieve from the transaction after authentication.
        *   @param  forceOnline	Option to force the EMV transaction online for everything.
        *   @param  isFastEMV	The option to use Fast EMV when set. Fast EMV determines the type of card presented first before querying the card presented.
        *	@param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV=false, String ident = "")
        {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        /**
        *   Begins to start the EMV transaction by setting the card timeout value. If there is already a transaction ongoing and data on the device this will start the EMV process using the existing data set up front for the transaction.
        *   @param  timeout	The amount of time to wait and listen for a contactless or contact card then start the transaction.
        *   @param  tags	The list of tags to retrieve from the transaction after authentication.
        *   @param  forceOnline	Option to force the EMV transaction online for everything.
        *   @param  isFastEMV	The option to use Fast EMV when set. Fast EMV determines the type of card presented first before querying the card presented.
        *	@param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV=false, String ident="")
        {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /**
        *   Starts the EMV transaction on a device with the set amount and other required data.
        *
        *   @param  amount	                        The transaction amount to start EMV with.
        *   @param  amtOther	                    The transaction cashback amount to start EMV with.
        *   @param  exponent	                    The exponent of the transaction amount.
        *   @param  type	                        The EMV transaction type to use.
        *   @param  timeout	                        The amount of time to wait and listen for a contactless or contact card then start the transaction.
        *   @param  tags	                        The list of tags to retrieve from the transaction after authentication. This should be null to use the terminal config tags.
        *   @param  forceOnline	                    Option to force the EMV transaction online for everything.
        *	@param  ident	                        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	                    The command code.
        */
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, String ident = "")
        {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }
        /**
        *   Initates a transaction on the device for EMV.
        *
        *	@param  timeout	                        The card timeout in seconds to wait for card insertion.
        *	@param  tags	                        The list of tags to retrieve automatically.
        *	@param  forceOnline	                    Sets the EMV data into online only when true; offline attempts to first authenticate.
        *	@param  isFastEMV	                    Uses Fast EMV transaction mode to start the EMV transaction; enables MSR, supported MSR always while in change state; EMV authenticate is required for SPM one and two.
        *	@param  ident	                        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE                     The command code.
        */
        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, String ident = "")
        {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        /**
        *   Sends the new updated T1 data for an EMV authentication request.
        *   @param  updatedTLV	The new TLV packet containing updated T1 tags.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, String ident = "")
        {
            return IDT_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident);
        }
        /**
        *   Finishes the EMV transaction gracefully on the device.
        *
        *   @param  commError	True if the card read experienced a communication problem.
        *   @param  authCode	The final authorization code of the transaction.
        *	@param  iad	        The issuer authentication data.
        *	@param  tlvScripts	The final scripts during the transaction.
        *	@param  tlv	        The final tags on the transaction.
        *	@param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }
        /**
        *   Responds back to the device through the callback method for an EMV LCD Request.
        *
        *   @param  type	The type of LCD callback response.
        *   @param  selection	The option selected from the device LCD callback request.
        *	@param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, String ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponseLCD(type, selection, ident);
        }
        /**
        *   Responds back to the device through the callback method for an EMV PIN Request.
        *
        *   @param  type	The type of PIN callback response.
        *   @param  KSN	The PIN PAD KSN.
        *	@param  PIN	        The PIN PAD response.
        *	@param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, String ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }
        /**
        *   Responds back to the device through the callback method for an EMV MSR Request.
        *
        *   @param  MSR	The MSR track1 and track2 data.
        *	@param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, String ident = "")
        {
            return IDT_Device.SharedController.emv_callbackResponseMSR(MSR, ident);
        }
        /**
        *   Sends a device emv get emv kernel version command.
        *   @param  response	        The pass-by-reference response value.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_getEMVKernelVersion(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVKernelVersion(ref response, ident);
        }
        /**
        *   Sends a device emv get emv kernel checksum command.
        *   @param  response	The pass-by-reference response value.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_getEMVKernelCheckValue(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident);
        }
        /**
        *   Sends a device emv get terminal configuration checksum command.
        *   @param  response	The pass-by-reference response value.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref String response, String ident = "")
        {
            return IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident);
        }
        /**
        *   Sends a device emv retrieve the current transaction state, during transaction or pin entry.
        *   @param  tags	The list of tags to pull from the device current transaction.
        *   @param  tlv	The EMV TLV returned packet.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref IDTTransactionData tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident);
        }
        /**
        *  Invokes the device reboot command.
        *  @param  ident     The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *  @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_rebootDevice(String ident = "")
        {
            return IDT_Device.SharedController.device_rebootDevice(ident);
        }
        /**
        *   Sends device command for an application identifier removal.
        *   @param  AID			The AID to remove.
        *   @param ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeApplicationData(byte[] AID, String ident = "")
        {
            return IDT_Device.SharedController.emv_removeApplicationData(AID, ident);
        }
        /**
        *   Sends device command for a complete application identifier removal.
        *   @param  ident        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeAllApplicationData(String ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllApplicationData(ident);
        }
        /**
        *   Sends device command for certificate of authority (CA) key removal.
        *   @param  capk	The CA key to remove.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeCAPK(byte[] capk, String ident = "")
        {
            return IDT_Device.SharedController.emv_removeCAPK(capk, ident);
        }
        /**
        *   Sends device command for complete  certificate of authority (CA) key removal.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *	@return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeAllCAPK(String ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllCAPK(ident);
        }
        /**
        *   Sends device command for certificate revocation list entry removal.
        *   @param  crlList	The key entry to remove.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeCRL(byte[] crlList, String ident = "")
        {
            return IDT_Device.SharedController.emv_removeCRL(crlList, ident);
        }
        /**
        *  Sends device command for a complete remove for certificate revocation list.
        *  @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeAllCRL(String ident = "")
        {
            return IDT_Device.SharedController.emv_removeAllCRL(ident);
        }
        /**
        *   Sends device command for terminal data removal.
        *   @param ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_removeTerminalData(String ident = "")
        {
            return IDT_Device.SharedController.emv_removeTerminalData(ident);
        }
        /**
        *  Sends device command for retrieving all the AID in the terminal.
        *   @param response	    The list of AID in SP100 terminal data.
        *   @param ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        **/
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveAIDList(ref response, ident);
        }
        /**
        *   Sends device command for retrieving application data by AID.
        *   @param  AID         The AID to match; should be 5 or 8 in size; fullAID will return shortest match.
        *   @param  tlv	        The list of AID in SP100 terminal data.
        *   @param  ident	    The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident);
        }
        /**
        *   Sends device command for retrieving certificate of authority (CA) key contents.
        *   @param  capk	        The CA key list reference.
        *   @param  key	        The entry for the key.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCAPK(capk, ref key, ident);
        }
        /**
        *    Sends device command for retrieving certificate of authority (CA) keys list.
        *    @param  keys	        The CA key listing to retrieve.
        *    @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *    @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCAPKList(ref keys, ident);
        }
        /**
        *   Sends device command for retrieving certificate revocation list entries.
        *   @param  list	        CRL listing to retrieve.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveCRLList(ref list, ident);
        }
        /**
        *   Sends device command for retrieving terminal data tags from device.
        *   @param  tlv	        The TLV list for terminal data retrieval.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident);
        }
        /**
        *   Sends device command to set application data into the device.
        *   @param  name	The AID or AppLabel in the TLV to write.
        *   @param  tlv	The values of AID to write to device.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_setApplicationData(name, tlv, ident);
        }
        /**
        *   Sends device command to write a key to the device.
        *   @param  key	        The RID and Index of the key to write to device.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_setCAPK(byte[] key, String ident = "")
        {
            return IDT_Device.SharedController.emv_setCAPK(key, ident);
        }
        /**
        *   Sends device command to set an entry into the certificate key revocation list.
        *   @param  list	        The list of values to write to device CRL.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_setCRL(byte[] list, String ident = "")
        {
            return IDT_Device.SharedController.emv_setCRL(list, ident);
        }
        /**
        *   Sends a device command to set terminal data tags listing.
        *   @param  tlv	        The List of tags to set or modify.
        *   @param  rejectedTLV	The list of rejected tags.
        *   @param  convertedTLV	The list of converted tags during processing.
        *   @param  overwrite	Sets whether or not to overwrite terminal data.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, String ident = "")
        {
            return IDT_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident);
        }

        /**
        *   Sends a device command to set terminal data tags listing.
        *   @param  tlv	        The List of tags to set or modify.
        *   @param  ident	    The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_setTerminalData(byte[] tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_setTerminalData(tlv, ident);
        }
        /**
        *   Adds device command to set terminal data tags listing.
        *   @param  tlv	        The List of tags to add.
        *   @param  ident	The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE emv_addTerminalData(byte[] tlv, String ident = "")
        {
            return IDT_Device.SharedController.emv_addTerminalData(tlv, ident);
        }
        /**
        *   Retrieves the response code from the SDK library errors text file converted into text format.
        *   @param  eCode	        The code to reference when retrieving the error string.
        *   @return string	        The text output.
        */
        public String device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }
        #endregion
        #region [WIFI Methods]
        /**
        *   Retrieves the key serial number and encryption type from the device. The KSN returns the current full serial number from the selected encryption.
        *
        *   @param  type		0x00 - Track 1 KSN, UN-ENCRYPTED (For debugging only, not used in production code.)
        *       	        0x01 - Track 2 KSN, UN-ENCRYPTED (For debugging only, not used in production code.)
        *       	        0x02 - RESERVED
        *       	        0x03 - RESERVED
        *       	        0x04 - Track 1 KSN, Encrypted1
        *        	        0x05 - Track 2 KSN, Encrypted1
        *        	        0x06 - RESERVED
        *        	        0x07 - RESERVED
        *        	        0x08 - Track 1 KSN, Encrypted2
        *        	        0x09 - Track 2 KSN, Encrypted2
        *        	        0x0A - RESERVED
        *        	        0x0B - RESERVED
        *        	        0x0C - Track 1 KSN, Encrypted3
        *        	        0x0D - Track 2 KSN, Encrypted3
        *   @param  KSN		The device KSN.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN, String ident = "")
        {
            return IDT_Device.SharedController.device_getSpectrumProKSN(type, ref KSN, ident);
        }

        /**
        *   Sends a power off command to device to turn off any ICC reader on pin pad.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE icc_powerOffICC(String ident = "")
        {
            return IDT_Device.SharedController.icc_powerOffICC(ident);
        }

        /**
        *   Sends a power on command to device to turn on any ICC reader on pin pad.
        *   @param  ATR		Power on return selection and value.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, String ident = "")
        {
            return IDT_Device.SharedController.icc_powerOnICC(ref ATR, 0, ident);
        }
        /**
        *   Sends a get card reader status command to device to see which slots are active.
        *   @param  status	        The ICC card reader status.
        *   @param  ident		The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE icc_getICCReaderStatus(ref byte status, String ident = "")
        {
            return IDT_Device.SharedController.icc_getICCReaderStatus(ref status, ident);
        }
        /**
        *   Sends a get card status command to device to see if ICC are present or not.
        *   @param  status	        The pass-by-reference individual card status.
        *   @param  atr	        The pass-by-reference power on return from ICC.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr, String ident = "")
        {
            return IDT_Device.SharedController.icc_getICCStatus(ref status, ref atr, ident);
        }

        /**
        *   This method retrieves the answer prompt message for the Spectrum Pro on the specified language and message id.
        *   @param  lang	        The language to retrieve the message for on this device check DisplayMessages for supported languages.
        *   @param  id	 The id value for which prompt message to retrieve.
        *   @param  line1	        The first line of the text message; not all messages are more than one line.
        *   @param  line2	        The second line of the text message; not all messages are more than one line.
        */
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }
        /**
        *   Sets the key transmission initialization process into progress on the device.
        *   @param  type	        The type of ID key to inject new keys into the device; TEST for test keys and PROD for active production keys.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        */
        public RETURN_CODE device_StartRKI(int type, String ident = "")
        {
            return IDT_Device.SharedController.device_StartRKI(type, ident, false, null);
        }
        /**
        *   Method for creating a fast EMV data based on the EMV data; fastEMV lets you know the type
        *   of data coming in prior to an EMV authentication because we shorten the transaction data set early on and
        *   include things like add CVM and amounts and KSN in the data early on.
        *   @param  cData	        The pass-by-reference transction data returned during EMV.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return bool	        True when data is converted.
        */
        public bool createFastEMVData(ref IDTTransactionData cData, String ident = "")
        {
            return IDT_Device.SharedController.createFastEMVData(ref cData, ident);
        }
        /**
        *   Retrieves the device RKI status which stores the latest state of RKI and the key IDs injected into the device.
        *   @param  isProd	        Whether to get the production key status.
        *   @param  isMultiKey	Whether to get multi-key encrypted key indexes.
        *   @param  status	        The status which contains indexes of active keys stored in the device.
        *   @param  keys	        The dictionary of keys and UID in the device RKI status with key index as key and KEY/UID pairs as the values.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        *   @note The multi-key index will return above a value of 0x80 or 0x80 as the index id for multi-key encryption support. The key ID is the same as the non-multi-key type of encryption.
        */
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey,
                                               ref String status,
                                               ref Dictionary<string, RKI_KEY_TYPE> keys, String ident = "")
        {
            return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }
        /**
        *   Retrieves the device RKI status which stores the latest state of RKI and the key IDs injected into the device.
        *   @param  isMultiKey	Whether to get multi-key encrypted key indexes.
        *   @param  status	        The status which contains indexes of active keys stored in the device.
        *   @param  keys	        The dictionary of keys and UID in the device RKI status with key index as key and KEY/UID pairs as the values.
        *   @param  ident	        The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *   @return RETURN_CODE	The command code.
        *   @note The multi-key index will return above a value of 0x80 or 0x80 as the index id for multi-key encryption support. The key ID is the same as the non-multi-key type of encryption.
        */
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref String status, ref Dictionary<string, RKI_KEY_TYPE> keys, String ident = "")
        {
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        /**
        *	Loads a configuration onto the device from a saved zip file. Configuration data is created from EMV Config Tool and saved
        *	to a file for use with SDK.
        *
        *	\code{.cs}
        *       string mfile = CoreFunctions.getAppPath(false) + "Configs" + Path.DirectorySeparatorChar + "SPIdle-ErrorHandling.vscz";
        *       if(cfile.Length > 0)
        *       {
        *           byte[] file = File.ReadAllBytes(cfile);
        *           if (file != null && file.Length > 0)
        *               IDT_SpectrumPro.SharedController.device_sendConfigurationFromZip(file, cfile, type, false, auditModel.CurrentControllerID, isForeground);
        *       }
        *	\endcode
        *
        *	@param  zip             the configuration to send in a zip package.
        *	@param  filename        the configuration file and path name.
        *	@param  type            the cololr, mini, monochrome, or other type which defines which prefixes are used with the name of the package.
        *	@param  matchFW         Will check the firmware version, device type, and connection against the configuration to make sure they are compatible.
        *	@param  ident           The device to use for talking to more than one device at a time. Default is "" for single device environments.
        *	@param  isForeground    Indicates whether this operation runs in the foreground (and blocks) or the background (allowing the SDK to notify callbacks during operation).
        *
        *	@return RETURN_CODE     The result code.
        */
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, String ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, String ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }
        public RETURN_CODE device_readConfigurationToMemory(string memo, Configs.InstallRules rules, List<Configs.DeviceCommand> cmds, String ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }
        public RETURN_CODE device_getConfigurationFromMemory(ref string json, String ident = "")
        {
            return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        /**
        *	Starts the Remote Key Injection process with the selected key type.
        *
        *	\code{.cs}
        *       clearTransactionData();
        *       string name = "Key-Name";
        *       RETURN_CODE status = IDT_SpectrumPro.SharedController.device_RemoteKeyInjection(KEY_TYPE_PKTU_TEST, name, resetDeviceID(), true);
        *       if (status == RETURN_CODE.RETURN_CODE_DO_SUCCESS && isCloudDUKPT)
        *           status = IDT_SpectrumPro.SharedController.device_RemoteKeyInjection(KEY_TYPE_MILAREX_CLD_TEST, name, resetDeviceID(), true);
        *	\endcode
        *
        *	@param  type                    the type of key to inject into the device.
        *	@param  keyName                 the name of the key injected into device.
        *	@param  ident                   the custom key data; this can be null or empty string or "PROD" for the ident checks the environment for "EnvKIF" if it doesn't have a value "TEST" key to be retrieved.
        *	@param  performOnForeground     the foreground value, the operation is performed in the foreground and will block all other operations until complete.
        *
        *	@return RETURN_CODE             the return value of the method.
        */
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, String ident = "", bool performOnForeground = false)
        {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }
        #endregion
    }
}
