using System;
using GardaTia;


namespace GardaTia
{
    public sealed class ZALNORIA_KioskIII
    {
        private static volatile ZALNORIA_KioskIII sharedController;
        private static object syncRoot = new Object();

        private ZALNORIA_KioskIII()
        {

        }


        #region USB_Connect


        /// <summary>
        /// Initializes the appropriate port used with the device. On Windows, this function will architect locate COM port used by the device, by searching among all reachable devices.
        /// </summary>
        /// <param name="port">[ignored]The COM port that the device is communicating with.</param>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool useSerialPort(int port)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                port);
        }

        /// <summary>
        /// Initializes a specific COM port for communication.
        /// </summary>
        /// <param name="path">The COM port as a string</param>
        /// <returns><em>true</em> if connected successfully, otherwise <em>false</em></returns>
        public static bool useSerialPortLinux(string path)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_ZALNORIA_KIOSK1_LINUX,
                0,
                0,
                path,
                "");

        }

        /// <summary>
        /// Initializes a specific COM port for communication, with a specific baud rate.
        /// </summary>
        /// <param name="path">The COM port as a string</param>
        /// <param name="baud">Baud rate as an Int32</param>
        /// <returns><em>true</em> if connected successfully, otherwise <em>false</em></returns>
        public static bool useSerialPortLinux(string path, int baud)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_ZALNORIA_KIOSK1_LINUX,
                0,
                baud,
              path,
            "");

        }


        /// <summary>
        /// Retrieves the active command time-out value.
        /// </summary>
        /// <returns>Returns the current command time-out, in milliseconds.</returns>
        public static int getCommandTimeout(string ident = "")
        {
            return ZALNORIA_Device.getCommandTimeout(ident);
        }

        /// <summary>
        /// Configures the command time-out value.
        /// </summary>
        /// <param name="milliseconds">The specified time-out value, in milliseconds.</param>
        public static void setCommandTimeout(int milliseconds, string ident = "")
        {
            ZALNORIA_Device.setCommandTimeout(milliseconds, ident);
        }

        #endregion

        #region "Land Commands"

        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response, ident);
        }

        /// <summary>
        /// Use outside of Mobile devices only -- Initializes the port used with the device.
        /// </summary>
        /// <param name="port">The COM port that the device is communicating with.</param>
        /// <param name="baud">Baud rate. Defaults to 38400</param>
        /// <returns>Returns a boolean described whether or not the function is successful or not.</returns>
        public static bool useSerialPort(int port, int baud, string ident = "")
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII &&
               ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                port, baud, ident, "");
        }

        #endregion

        #region "SDK Commands"

        /// <summary>
        /// Forces initilization of the SDK controller.
        /// </summary>
        public static void initSC()
        {
            ZALNORIA_KioskIII lol = ZALNORIA_KioskIII.SharedController;
        }

        /// <summary>
        /// Retreives the ZALNORIA_KioskIII shared controller.
        /// </summary>
        public static ZALNORIA_KioskIII SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_KioskIII();
                    }
                }

                ZALNORIA_Device.getDeviceType(null);

                return sharedController;
            }
        }

        /// <summary>
        /// Use outside of Mobile devices only -- Sets up the callback to the IDTEMVDelegate.
        /// </summary>
        /// <param name="my_Callback">Delegate callback.</param>
        public static void setCallback(GardaTia.CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Use outside of Mobile devices only -- Sets up the callback to the IDTEMVDelegate.
        /// </summary>
        /// <param name="my_Callback">Delegate callback.</param>
        public static void setCallback( IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Returns the version string for the SDK itself. Versions are major.minor.build. Instances of version 1.xx.xx are deprecated.
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }
        #endregion

        #region "Device Commands"

        public RETURN_CODE config_setBaudRate(int baud, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setBaudRate(baud, ident);
        }

        
        /// <summary>
        /// Retrieves the list of AIDs from the device.
        /// </summary>
        /// <param name="response">A 2D array of all the AIDs</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_retrieveAIDList(ref response, ident);
        }

        /// <summary>
        /// Sends an uninterpreted command to the device and returns the response back.
        /// </summary>
        /// <param name="cmd">String representing a command formatted in the appropriate hex format.</param>
        /// <param name="calcLRC">For protocols that the device supports LRC, it will automatically calculate it for you.</param>
        /// <param name="response">The return response from the device. A byte array. Not null terminated.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }

        /// <summary>
        /// Sends an uninterpreted command to the device and returns the response back. Has added parameters for timeout and also specifying a request with no response.
        /// </summary>
        /// <param name="cmd">String representing a command formatted in the appropriate hex format.</param>
        /// <param name="calcLRC">For protocols that the device supports LRC, it will automatically calculate it for you.</param>
        /// <param name="response">The return response from the device. A byte array. Not null terminated.</param>
        /// <param name="timeout">Time in milliseconds to wait for a response. Ignored if noResponse is true.</param>
        /// <param name="noResponse">True if there is no response from the device for this command. This will return immediately once the command is sent.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }

        public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getMerchantRecord(index, ref record, ident);
        }

        public RETURN_CODE device_getTransactionResults(ref ZALNORIATransactionData results, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getTransactionResults(ref results, ident);
        }

        /// <summary>
        /// Sends a "ping" command to the device to verify the device is connected and ready.<br />
        /// Purpose and function of pinging the device may not supported be firmware.
        /// </summary>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_pingDevice(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_pingDevice(ident);
        }

        public RETURN_CODE device_controlUserInterface(byte[] values, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values, ident);
        }

        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice(ident);
        }


        public RETURN_CODE device_controlLED(byte indexLED, byte control, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_controlLED(indexLED, control, 500, 500, ident);
        }

        public RETURN_CODE device_sendVivoCommandP2(Byte command, Byte subCommand, Byte[] data, ref Byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
        }

        public RETURN_CODE device_cancelTransaction(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_cancelTransaction(ident);
        }

        /// <summary>
        /// Same as device_sendVivoCommandP2, but added timeout and noResponse params.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2_ext(Byte command, Byte subCommand, Byte[] data, ref Byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_getAllConfigurationGroups(ref response, ident);
        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv, ident);
        }

        /// <summary>
        /// Removes the data for a specific AID.
        /// </summary>
        /// <param name="AID">AID you wish to remove. Acceptable lengths are 5-16 bytes.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_removeApplicationData(byte[] AID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeApplicationData(AID, ident);
        }

        public RETURN_CODE ctls_setApplicationData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setApplicationData(tlv, ident);
        }

        public RETURN_CODE ctls_setDefaultConfiguration(string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setDefaultConfiguration(ident);
        }

        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setConfigurationGroup(tlv, ident);
        }

        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE ctls_setTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv, ident);
        }


        public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, ident);
        }

        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv, ident);
        }

        public RETURN_CODE ctls_removeConfigurationGroup(int group, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
        }

        public RETURN_CODE ctls_setCAPK(byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setCAPK(key, ident);
        }

        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPK(capk, ref key, ident);
        }

        public RETURN_CODE ctls_removeCAPK(byte[] capk, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeCAPK(capk, ident);
        }
        /// <summary>
        /// Removes all CAPKs from the device.
        /// </summary>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_removeAllCAPK(string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllCAPK(ident);
        }

        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPKList(ref keys, ident);
        }

        /// <summary>
        /// Initializes the specified contactless transaction.
        /// </summary>
        /// <param name="amount">The amount expected for the transaction (not including amtOther).</param>
        /// <param name="amtOther">The amount that is expected for additional charges during the transaction.</param>
        /// <param name="type">EMV TAG: '9C'.</param>
        /// <param name="timeout">EMV TAG: 'DF8127'(??).</param>
        /// <param name="tags">EMV TAG: 'DF2D', 'DF9016', 'DFAB27', 'DFAB28', 'DFAB29'.</param>
        /// <param name="isFastEMV">True or false to include transaction type: Fast Online = True; Online = False. </param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, Byte[] tags, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV,ident);
        }

        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }

        /// <summary>
        /// Initializes the specified contactless transaction.
        /// </summary>
        /// <param name="amount">The amount expected for the transaction (not including amtOther).</param>
        /// <param name="amtOther">The amount that is expected for additional charges during the transaction.</param>
        /// <param name="type">EMV TAG: '9C'.</param>
        /// <param name="timeout">EMV TAG: 'DF8127'(??).</param>
        /// <param name="tags">EMV TAG: 'DF2D', 'DF9016', 'DFAB27', 'DFAB28', 'DFAB29'.</param>
        /// <param name="isFastEMV">True or false to include transaction type: Fast Online = True; Online = False. </param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, Byte[] tags, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, ident);
        }

        /// <summary>
        /// Updates prepaid balance.
        /// </summary>
        /// <param name="statusCode">Since firmware version 1.0701 this value can be set to TXN_STATUS_TYPE.TXN_STATUS_APPROVED or TXN_STATUS_TYPE.TXN_STATUS_DENIED.</param>
        /// <param name="authCode">null or a minumum of 6 bytes. (6 bytes on Kiosk, 8 bytes on others).</param>
        /// <param name="date">8 byte string representing YYYYMMDD. Only valid on Kiosk, pass null on other devices</param>
        /// <param name="time">6 byte string represeting HHMMSS.  Only valid on Kiosk, pass null on other devices</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_updateBalance(byte statusCode, Byte[] authCode, Byte[] date, Byte[] time, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_updateBalance(statusCode, authCode, date, time, ident);
        }
        /// <summary>
        /// Activates the specified contactless transaction.
        /// </summary>
        /// <param name="timeout">EMV TAG: 'DF8127'(??).</param>
        /// <param name="tags">EMV TAG: 'DF2D', 'DF9016', 'DFAB27', 'DFAB28', 'DFAB29'.</param>
        /// <param name="isFastEMV">True or false to include transaction type: Fast Online = True; Online = False. </param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_activateTransaction(int timeout, Byte[] tags, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }

        /// <summary>
        /// Cancels a contactless transaction.
        /// </summary>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_cancelTransaction(string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction(ident);
        }

        /// <summary>
        /// Sets the burst mode.
        /// </summary>
        /// <param name="mode">The burst mode to be set: True to enable Burst. False to disable it.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_setBurstMode(byte mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setBurstMode(mode, ident);
        }

        /// <summary>
        /// Sets a merchant record. These are used in transactions to specify the merchant details.
        /// </summary>
        /// <param name="index">Integer of the index: 1 to 5.</param>
        /// <param name="enabled">Whether or not the merchant record is enabled: True to enable, false to disable.</param>
        /// <param name="merchantID">A 15-character string used to identify the merchant. Uses standard characters 'A'-'Z', '0'-'9'.</param>
        /// <param name="merchantURL">A string of up to 21-characters representing the merchant data.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL, ident);
        }

        public RETURN_CODE device_pollForToken(byte seconds, ref byte card, ref Byte[] serialNumber, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_pollForToken(seconds, ref card, ref serialNumber, ident);
        }

        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }

        public RETURN_CODE device_setPollMode(byte mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setPollMode(mode, ident);
        }


        public RETURN_CODE device_startRKI(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_startRKI(false, ident, false, null);
        }

        /// <summary>
        /// This command initiates the key exchange process, using the mode supported by the device. <br />
        /// When the key exchange process is completed the command returns the results of the RKI operation.
        /// </summary>
        /// <param name="type">An integer that specifies the RKI mode type. 0 for P2PE. Other modes are not supported.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_StartRKI(int type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_StartRKI((int)type, ident, false, null);
        }

        public RETURN_CODE device_updateDeviceFirmware(Byte[] firmwareData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);
        }

        public RETURN_CODE device_enablePassThrough(bool enablePassThrough, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enablePassThrough(enablePassThrough, ident);
        }

        /// <summary>
        /// Gets pre-recorded messages that are in the firmware, translated per Locale.
        /// </summary>
        /// <param name="lang">Desired display language (optional)</param>
        /// <param name="id">Desired message to retrieve</param>
        /// <param name="line1">Retrieved text of the first line of the display</param>
        /// <param name="line2">Retrieved text of the second line of the display</param>
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }


        /// <summary>
        /// Used to perform authentication with FeliCa Card.
        /// </summary>
        /// <param name="key">8-Byte (Optional) Data sent to FeliCa Card in response to an Exception Test Command.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns> 
        public RETURN_CODE felica_authentication(Byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_authentication(key, ident);
        }

        public RETURN_CODE felica_SendCommand(Byte[] command, ref Byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_SendCommand(command, ref response, ident);
        }

        public RETURN_CODE felica_readWithMac(int numBlocks, Byte[] blockList, ref Byte[] blocks, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_readWithMac(numBlocks, blockList, ref blocks, ident);
        }

        public RETURN_CODE felica_writeWithMac(int blockNumber, Byte[] data, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_writeWithMac(blockNumber, data, ident);
        }
        /// <summary>
        /// Used to read block(s) data from FeliCa Card.
        /// </summary>
        /// <param name="serviceCode">Bit (6): M, m, f, a, f, a. Bit (5): CK, CK, c, k, c, k.
        /// M - Media Flag
        /// m - Access Mode of MAC-A or R/W-B
        /// f - Access Mode of Data for Read Only or R/W
        /// a - Direction of Access for Random or Cyclic
        /// c - Service Media
        /// k - Attribute</param>
        /// <param name="numBlocks">1-Byte (Mandatory) 00H-FFH. No. of blocks to be read (ex: 3 for 3 blocks)</param>
        /// <param name="blockList">2/3-Byte " repeated 1~128 (Mandatory) (00H-FFH)(00H-FFH)x&gt;16H&lt;;(00H-FFH)(00H-FFH)(00H-FFH)x&gt;16H&lt; Lists atleast one block, up to a maximum of 128.</param>
        /// <param name="blocks">(Output) The data of the blocks read.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE felica_read(Byte[] serviceCode, int numBlocks, Byte[] blockList, ref Byte[] blocks, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_read(serviceCode, numBlocks, blockList, ref blocks, ident);
        }

        /// <summary>
        /// Used to write block(s) data to FeliCa Card.
        /// </summary>
        /// <param name="serviceCode">Bit (6): M, m, f, a, f, a. Bit (5): CK, CK, c, k, c, k.
        /// M - Media Flag
        /// m - Access Mode of MAC-A or R/W-B
        /// f - Access Mode of Data for Read Only or R/W
        /// a - Direction of Access for Random or Cyclic
        /// c - Service Media
        /// k - Attribute </param>
        /// <param name="blockCount">1-Byte (Mandatory) (00H-FFH). No. of blocks to be written (ex: 2 for 2 blocks)</param>
        /// <param name="blockList">2/3-Byte " repeated 1~128 (Mandatory) (00H-FFH)(00H-FFH)x&gt;16H&lt;;(00H-FFH)(00H-FFH)(00H-FFH)x&gt;16H&lt; Lists atleast one block, up to a maximum of 128.</param>
        /// <param name="data">16*BL Byte (Mandatory) Data written to the block(08H,9BH of example).</param>
        /// <param name="statusFlag">2-Byte This returns an error details of felica status flag 1 and status flag 2 for any error issue.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE felica_write(Byte[] serviceCode, int blockCount, Byte[] blockList, Byte[] data, ref Byte[] statusFlag, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_write(serviceCode, blockCount, blockList, data, ref statusFlag, ident);
        }

        /// <summary>
        /// Issues a command to the Contactless &amp; NFC device.
        /// </summary>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE ctls_nfcCommand(Byte[] nfcCmdPkt, ref Byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_nfcCommand(nfcCmdPkt, ref response, ident);
        }

        public RETURN_CODE felica_requestService(Byte[] nodeCode, ref Byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_requestService(nodeCode, ref response, ident);
        }

#endregion

#region "NEW RKI STUFF"

        /// <summary>
        /// Reads the device for the current state of the RKI keys that are present.
        /// </summary>
        /// <param name="isProd">Determines if the device to be used has loaded Production-level keys or Demo-level keys.</param>
        /// <param name="status">JSON The JSON representation of the status per key present.</param>
        /// <param name="keys">RETURNED Array of key serial numbers associated with the device.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public GardaTia.RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, GardaTia.RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// Reads the device for the current state of the RKI keys that are present, but does not specify an environment.
        /// </summary>
        /// <param name="isMultiKey">Determines if the method should check for multikey RKI. False will only retrieve key information for TDES Legacy key, if it is present.</param>
        /// <param name="status">JSON The JSON representation of the status per key present.</param>
        /// <param name="keys">RETURNED Array of key serial numbers associated with the device.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public GardaTia.RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, GardaTia.RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

#endregion

#region "NEW FIRMWARE AND CONFIGURATION COMMANDS"

        /// <summary>
        /// Update Firmware without any messaging confirmation
        /// </summary>
        /// <param name="zipfile">The raw data of the zip file</param>
        /// <param name="ident">Identification of the device. If you are not using multiple different Kiosk devices then this will be ignored.</param>
        /// <param name="isForeground">False by default, if the function should run on the background thread.</param>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground, false, null, false);
        }

        /// <summary>
        /// The function reads the passed ZIP file and ensures formatting is correct. If so, the device is configured via the DEVICE-Settings.JSON file.
        /// </summary>
        /// <param name="zip">The zip file in the form of a byte array.</param>
        /// <param name="filename">The path and filename of the zip to be loaded</param>
        /// <param name="type">Type of config to send to the device.</param>
        /// <param name="matchFW">Defines behavior when mismatched firmwware. False = should ignore command if firmware is the wrong version. True = will send command anyway even if in the wrong firmware version.</param>
        /// <returns>If the data is formatted correctly, METHOD_SUCCESS is returned. METHOD_FAILED is returned if the data is the legacy format or malformed, with an event message detailing issues. All other errors casue METHOD_ERROR with an explanation string passed in the Event Message.</returns>
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }


        /// <summary>
        /// The function reads the passed file and sends the configuration to the device. Can be used to send single commands, by changing the type.
        /// </summary>
        /// <param name="filename">The path and filename of the file to be loaded</param>
        /// <param name="type">Type of config to send to the device.</param>
        /// <param name="matchFW">Defines behavior when mismatched firmwware. False = should ignore command if firmware is the wrong version. True = will send command anyway even if in the wrong firmware version.</param>
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }


        /// <param name="memo">Description of the configuration</param>
        public RETURN_CODE device_readConfigurationToMemory(string memo, GardaTia.Configs.InstallRules rules, System.Collections.Generic.List<GardaTia.Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }


        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

#endregion

        #region NEW FUNCTIONS V3

        /// <summary>
        /// Tells the device how many bytes are used to define the variant.
        /// </summary>
        /// <param name="type">Set to TWO (default) or FOUR. Other values will result in an INVALID response.</param>
        public RETURN_CODE config_setDEKVariantType(byte type, string ident= "")
        {
            return ZALNORIA_Device.SharedController.config_setDEKVariantType(type, ident);
        }

        /// <summary>
        /// Tells the device how many bytes should be read for variants during the key check process.
        /// </summary>
        /// <param name="type">The current value. TWO or FOUR. NONE is not supported by the device.</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_getDEKVariantType(ref byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDEKVariantType(ref type, ident);
        }

        /// <summary>
        /// Tells the device what form of encryption DUKPT keys will be transactekd with.
        /// </summary>
        /// <param name="type">0x00 = TDES/Legacy (defualt); 0x01 = AES. Any other value returns an INVALID response</param>
        public RETURN_CODE config_setDUKPTEncryptionType(byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDUKPTEncryptionType(type, ident);
        }

        /// <summary>
        /// Reads the configuration for if DUKPT should run in TDES or AES.
        /// </summary>
        /// <param name="type">The current value. 0x00 = TDES/LEGACY; 0x01 = AES</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_getDUKPTEncryptionType(ref byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDUKPTEncryptionType(ref type, ident);
        }

        /// <summary>
        /// Retrieves the last KSN used with DUKPT for the configuration that occured for that when the last PIN was entered.
        /// </summary>
        /// <param name="ksn">A byte array filled with zeros of up to ten bytes in length for the last KSN used</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_getDUKPT_KSN(ref Byte[] ksn, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDUKPT_KSN(ref ksn, ident);
        }

        /// <summary>
        /// Retrieves the HMAC KCV for the salt value for RKI
        /// </summary>
        /// <param name="kcv">A byte array filled with zeros of six bytes in length for the KCV</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_getSalt_KCV(ref Byte[] kcv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSalt_KCV(ref kcv, ident);
        }

        /// <summary>
        /// Verifies if a key that has been loaded is valid.
        /// </summary>
        /// <param name="keyindex">Key to check if present - Range 0x00 to 0xFF (per V3 Spec)</param>
        /// <param name="val">A byte array filled with zeros of eight bytes in length for the KSN received</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_checkDUKPTKey(byte keyindex, ref Byte[] val, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_checkDUKPTKey(keyindex, ref val, ident);
        }

        /// <summary>
        /// Sets the attributes of the DEK Exchange for the specific configured slot.
        /// </summary>
        /// <param name="keyslot">Slot you are configuring. Range of 0 - 19 for AES; 0 - 9 for TDES</param>
        /// <param name="outputMode">(AES ONLY) 0x00 = Local (default); 0x01 = ...; 0x02 = Send to PEK</param>
        /// <param name="variant">(AES ONLY) Determines which variant of key derivation is to be used.</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_setDUKPT_DEK_Attribution_TDES(byte keyslot, byte outputMode, byte variant, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDUKPT_DEK_Attribution_TDES(keyslot, outputMode, variant, ident);
        }

        /// <summary>
        /// Sets the attributes of the DEK Exchange for the specific configured slot.
        /// </summary>
        /// <param name="keyslot">Slot you are configuring. Range of 0 - 19 for AES; 0 - 9 for TDES</param>
        /// <param name="workingKey">(AES ONLY) 0x10 for Single Length - 0x16 for Double Length - 0x18 for Triple Length. Any other value is bogus.</param>
        /// <param name="keyUsage">(AES ONLY) 0x00 for DEK; 0x01 for IPEK</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_setDUKPT_DEK_Attribution_AES(byte keyslot, byte workingKey, byte keyUsage, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDUKPT_DEK_Attribution_AES(keyslot, workingKey, keyUsage, ident);
        }

        /// <summary>
        /// Retrieves the current attributes for the specific keyslot, that is limit 0 to 9 for TDES; 0 to 19 for AES.
        /// </summary>
        /// <param name="keyslot">Slot you are configuring. Range of 0 - 19 for AES; 0 - 9 for TDES</param>
        /// <param name="mode">(TDES ONLY) Set to 0x00 for DEK; Set to 0x01 for PEK</param>
        /// <param name="outputMode_workingKey">(TDES Mode) If TDES Mode, this is the Output Mode - 0x00 = Local (default); 0x01 = ...; 0x02 = Send to PEK. (AES MODE) If AES Mode, this is the working key - 0x10 for Single Length - 0x16 for Double Length - 0x18 for Triple Length. Any other value is bogus.</param>
        /// <param name="variant_keyUsage">(TDES Mode then AES Mode) If mode = 0x00 (TDES) then this is [Byte 1]Key Usage. Defines Key Usage. 0x01 Data Encryption Key; 0x02 Pin Encryption Key; 0x03 Cardholder Authentication Key and [Byte 2] Variant ID [ref SPM App Note #43 S.1.3] - Defines which derivation method. 0x00 None; 0x01 Two Key TDES; 0x02 Two Key AES; 0x03 Three Key AES. If mode = 0x01 (AES) then this is the Key Usage: 0x00 for DEK; 0x01 for IPEK</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_getDUKPT_DEK_Attribution(byte keyslot, ref Byte mode, ref Byte outputMode_workingKey, ref Byte variant_keyUsage, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDUKPT_DEK_Attribution(keyslot, ref mode, ref outputMode_workingKey, ref variant_keyUsage, ident);
        }

        /// <summary>
        /// Assigns a keyslot to be used for DEK or for PEK exchange.
        /// </summary>
        /// <param name="keyslot">Slot you are configuring. Range of 0 - 19 for AES; 0 - 9 for TDES</param>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_setKeyslot_PEK_DEK(bool isPEK, byte keyslot, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setKeyslot_PEK_DEK(isPEK, keyslot, ident);
        }

        /// <summary>
        /// Retrieves the slostsnused for PEK and DEK.
        /// </summary>
        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_getKeyslot_PEK_DEK(ref Byte keyslotPEK, ref Byte keyslotDEK, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getKeyslot_PEK_DEK(ref keyslotPEK, ref keyslotDEK, ident);
        }

        /// <param name="ident">Indent if you have multiple devices</param>
        public RETURN_CODE config_setRKLKeys(short keyNumber, byte[] tr31, byte[] nonce, byte[] hmac, ref byte[] kv, ref byte[] nonce_device, ref byte[] hmac_device, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setRKLKeys(keyNumber, tr31, nonce, hmac, ref kv, ref nonce_device, ref hmac_device, ident);
        }

        #endregion
    }
}
