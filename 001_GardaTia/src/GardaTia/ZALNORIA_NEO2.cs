using System;
using System.Collections.Generic;
using System.Threading;

namespace GardaTia
{
    public sealed class ZALNORIA_NEO2
    {
        /// <summary>
        /// An instance of <see cref="ZALNORIA_NEO2"/>
        /// </summary>
        private static volatile ZALNORIA_NEO2 sharedController = null;

        /// <summary>
        /// For internal use only.
        /// </summary>
        private static object syncRoot = new object();

        /// <summary>
        /// Bypasses the UsbDevice.UsbProductId[0] check performed on devices
        /// For VP3300 = 0x8000
        /// For VP5300 = 0x3231
        /// </summary>
        public static bool bypassUSBCheck
        {
            get { return ZALNORIA_Device.bypassUSBCheck; }
            set { ZALNORIA_Device.bypassUSBCheck = value; }
        }

        private ZALNORIA_NEO2() { }

        /// <summary>
        /// TransArmor 2.0 - Load Cert with Key
        /// </summary>
        /// <param name="certType">Certificate Type </param>
        /// <param name="certData">CA Public key for EMV or Cert_ENC for P2PE</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_loadCertCA(byte certType, byte[] certData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_loadCertCA(certType, certData, ident);
        }

        /// <summary>
        /// Set DUKPT Encryption Type
        /// </summary>
        /// <param name="type">Encryption type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setDUKPTEncryptionType(byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDUKPTEncryptionType(type, ident);
        }

        /// <summary>
        /// Get DUKPT KSN
        /// </summary>
        /// <param name="ksn">[OUT] KSN</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getDUKPT_KSN(ref byte[] ksn, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDUKPT_KSN(ref ksn, ident);
        }

        /// <summary>
        /// Get Salt KCV
        /// </summary>
        /// <param name="kcv">[OUT] KCV</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getSalt_KCV(ref byte[] kcv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSalt_KCV(ref kcv, ident);
        }

        /// <summary>
        /// Get DUKPT Encryption Type
        /// </summary>
        /// <param name="type">[OUT] Encryption type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getDUKPTEncryptionType(ref byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDUKPTEncryptionType(ref type, ident);
        }

        /// <summary>
        /// Set Keyslot for PEK / DEK
        /// </summary>
        /// <param name="isPEK">True for PEK configuration, false for DEK</param>
        /// <param name="keyslot">Keyslot value (For PEK 0x8-0x9, for DEK 0x0-0x7 or 0x10-0x37)</param>
        /// <returns>Successful or not</returns>
        public RETURN_CODE config_setKeyslot_PEK_DEK(bool isPEK, byte keyslot, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setKeyslot_PEK_DEK(isPEK, keyslot, ident);
        }

        /// <summary>
        /// Reset device NVM
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_resetNVM(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_resetNVM(ident);
        }

        /// <summary>
        /// Remote key injection
        /// </summary>
        /// <param name="keyNumber">Key purpose indicator</param>
        /// <param name="tr31">TR31 data</param>
        /// <param name="nonce">nonce</param>
        /// <param name="hmac">hmac</param>
        /// <param name="kv">[OUT] Key Verification Code</param>
        /// <param name="nonce_device">[OUT] PP350 nonce</param>
        /// <param name="hmac_device">[OUT] PP350 hmac</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setRKLKeys(short keyNumber, byte[] tr31, byte[] nonce, byte[] hmac, ref byte[] kv, ref byte[] nonce_device, ref byte[] hmac_device, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setRKLKeys(keyNumber, tr31, nonce, hmac, ref kv, ref nonce_device, ref hmac_device, ident);
        }

        /// <summary>
        /// Get Key slot for PEK / DEK
        /// </summary>
        public RETURN_CODE config_getKeyslot_PEK_DEK(ref byte keyslotPEK, ref byte keyslotDEK, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getKeyslot_PEK_DEK(ref keyslotPEK, ref keyslotDEK, ident);
        }

        /// <param name="keyslot">keyslot for that DEK</param>
        /// <param name="outputMode">bool JSON data encryption enable/disable 
        ///             the PP350 will not respond with raw encrypted data; all data will be in JSON form</param>
        /// <param name="variant">variant for that DEK
        ///             FETCH_VARIANT_RQST_DECRYPTION or FETCH_VARIANT_RQST_ENCRYPTION</param>
        public RETURN_CODE config_setDUKPT_DEK_Attribution_TDES(byte keyslot, byte outputMode, byte variant, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDUKPT_DEK_Attribution_TDES(keyslot, outputMode, variant, ident);
        }

        /// <param name="keyslot">keyslot for that DEK</param>
        /// <param name="workingKey">Encryption Decryption algorithm
        ///            WORK_ENCRYPTION_OPT_ECB_AES, WORK_ENCRYPTION_OPT_CBC_AES</param>
        /// <param name="keyUsage">packet check status for that DEK
        ///            KEY_USAGE_RQST_CHECK_STATUS, KEY_USAGE_RQST_IGNORE_PACKET_CHECK_STATUS</param>        
        public RETURN_CODE config_setDUKPT_DEK_Attribution_AES(byte keyslot, byte workingKey, byte keyUsage, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDUKPT_DEK_Attribution_AES(keyslot, workingKey, keyUsage, ident);
        }

        /// <param name="keyslot">keyslot for that DEK</param>
        /// <param name="mode">0 for STANDARD encryption, 1 for AES encryption</param>
        /// <param name="outputMode_workingKey">For STANDARD mode it is outputMode, 
        ///                         for AES it is working mode (CBC,ECB, AES)</param>
        /// <param name="variant_keyUsage">For STANDARD mode it is variant, 
        ///                         for AES it is key usage (IgnorePacketStatus)</param>  
        public RETURN_CODE config_getDUKPT_DEK_Attribution(byte keyslot, ref byte mode, ref byte outputMode_workingKey, ref byte variant_keyUsage, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDUKPT_DEK_Attribution(keyslot, ref mode,
                ref outputMode_workingKey, ref variant_keyUsage, ident);
        }

        /// <summary>
        /// Brief KCV check of DUKPT keys - Generic function for check all DUKPT Active Keys
        /// </summary>
        /// <param name="keyindex">Key index</param>
        /// <param name="val">OUT BYTE of the DUKPT?? </param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_checkDUKPTKey(byte keyindex, ref byte[] val, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_checkDUKPTKey(keyindex, ref val, ident);
        }

        /// <summary>
        /// Set DEK Variant
        /// </summary>
        /// <param name="type">Variant type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setDEKVariantType(byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setDEKVariantType(type, ident);
        }

        /// <summary>
        /// Get DEK Variant
        /// </summary>
        /// <param name="type">[OUT] Variant type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getDEKVariantType(ref byte type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getDEKVariantType(ref type, ident);
        }

        /**
        * @brief Set Baud Rate.
        *        This API works for device based Serial communication. Ignored for other comm types
        *        Also, NETWORK-->SERVER 
        * 
        * @param int Baud
        * 
        * @return ErrorCode
        */
        public RETURN_CODE config_setBaudRate(Int32 baud, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setBaudRate(baud, ident);
        }

        /**
       * @brief  Use SerialPort Communication
       */
        public static bool useSerialPort(int port)
        {
            if ((ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2) &&
                (ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
        }

        /**
       * @brief  Use SerialPort Communication @115200 bps
       */
        public static bool useSerialPort(int port, int baud)
        {
            if ((ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2) &&
                (ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2,
                        DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, "", "");
        }
        /**
       * @brief  Use SerialPort Communication
       */
        public static bool useSerialPortLinux(string path)
        {
            if ((ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2) &&
                (ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.PROT_SERIAL_WithoutChecksum, 0, 0, path, "");
        }

        /**
       * @brief  Use SerialPort Communication @115200 bps --linux system recommened
       */
        public static bool useSerialPortLinux(string path, int baud)
        {
            if ((ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2) &&
                (ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL))
            {
                return true;
            }
            return ZALNORIA_Device.useSerialPort(ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2,
                            DEVICE_PROTOCOL_Types.PROT_SERIAL_WithoutChecksum, 0, baud, path, "");
        }

        /**
        * @brief Get the Command Timeout
        * 
        * @return int Timout in Milliseconds
        */
        public static int getCommandTimeout(string ident = "")
        {
            return ZALNORIA_Device.getCommandTimeout(ident);
        }
        /**
        * @brief Set the Command Timeout
        * 
        * @param int timeout in milliseconds. Max 999000
        *
        * @return int Zero for Success, -1 For Fail
        */
        public static void setCommandTimeout(int milliseconds, string ident = "")
        {
            ZALNORIA_Device.setCommandTimeout(milliseconds, ident);
        }

        /// <summary>
        /// Connects to a socket and attempts to see if a device is available.<br/>
        /// </summary>
        /// <param name="IP">IP address</param>   
        /// <returns type="bool">Returns a boolean value indicating whether a device was found and connected to.</returns>
        /// <see cref="ip_switchToSocket(string)">
        /// <seealso cref="closeSocket(string)">
        public bool ip_firstConnectToSocket(string IP)
        {
            return ZALNORIA_Device.SharedController.ip_firstConnectToSocket(IP);
        }

        /// <summary>
        /// Identifies whether or not the device has a UI
        /// </summary>
        /// <param name="val">value of if device has UI</param>
        public static void hasUI(bool val)
        {
            ZALNORIA_Device.hasUI(val);
        }

        /// <summary>
        /// Monitor for devices.<br/>
        /// </summary>
        /// <param name="port">Port to monitor</param>
        /// <param name="monitorON">if true, monitor for device on the specified port</param>
        /// <param name="authClient">if true, will honor the authentication for client</param>
        /// <param name="sendTimeout">Client send timeout in milliseconds (Set 0 for default)</param>
        /// <param name="receiveTimeout">Client receive timeout in milliseconds (Set 0 for default)</param>
        public static void monitorNetworkForDevices(bool monitorON, int port = 0, bool authClient = false, int sendTimeout = 6000, int receiveTimeout = 6000)
        {
            ZALNORIA_Device.monitorNetworkForDevices(monitorON, port, authClient, sendTimeout, receiveTimeout);
        }

        public RETURN_CODE device_getDRS(ref byte[] codeDRS, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getDRS(ref codeDRS, ident);
        }

        /// <summary>
        /// Connects to a socket and attempts to see if a device is available.<br/>
        /// </summary>
        /// <param name="IP">IP address</param>
        /// <param name="isSecure">Connection is secure?</param>
        /// <returns type="bool">Returns a boolean value indicating whether a device was found and connected to.</returns>
        /// <see cref="ip_switchToSocket(string)">
        /// <seealso cref="closeSocket(string)">
        public bool ip_connectToSocket(string IP, bool isSecure = false)
        {
            return ZALNORIA_Device.SharedController.ip_connectToSocket(IP, isSecure);
        }

        /// <summary>
        /// Switches the pointer of the current socket client to the specified client.<br/>
        /// Clients can be specified using their IP address, the format is &lt;ip address&gt;[:&lt;port&gt;].<br/>
        /// If IP address only, then the default port is used (etc. switchToSocket("192.168.1.227")).<br/>
        /// If IP address and port number, then the specified port is used (etc. switchToSocket("192.168.1.227:5216")).
        /// </summary>
        /// <param name="IP">IP address</param>      
        /// <returns type="bool">Returns a boolean value indicating whether the switch was successful or not</returns>
        /// <see cref="closeSocket(string)">
        public static bool ip_switchToSocket(string IP)
        {
            return ZALNORIA_Device.ip_switchToSocket(IP, ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }

        /// <summary>
        /// Closes the client connection with the device (and closes the socket, if that option is set) 
        /// either on a specific port given or the current port if none is given.
        /// </summary>
        /// <param name="IP">IP address</param>
        /// <returns type="bool">Returns a boolean value indicating whether the socket connection was successful or not</returns> 
        /// <see cref="ip_switchToSocket(string)">
        public static bool closeSocket(string IP)
        {
            return ZALNORIA_Device.ip_closeSocket(IP, ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
        }

        /// <summary>
        /// Introduces a socket connection monitoring that checks for device connection/disconnection at regular intervals.<br/>
        /// The value of setting the interval to 15 seconds was chosen to accomodate socket.
        /// </summary>
        public void ip_autoConnectToSocket()
        {
            ZALNORIA_Device.SharedController.ip_autoConnectToSocket();
        }

        /// <summary>
        /// Monitors the connection to a socket and can set interval time and retry count
        /// </summary>
        /// <param name="enable">True or false</param>
        /// <param name="monitorConnect">Connection status (true or false)</param>
        /// <param name="interval">Monitor interval time (in seconds)</param>
        /// <param name="retryCount">Retry count</param>
        public void ip_monitorSocketConnectionStatus(bool enable, bool monitorConnect, int interval, int retryCount)
        {
            ZALNORIA_Device.SharedController.ip_monitorSocketConnectionStatus(enable, monitorConnect, interval, retryCount);
        }

        /// <summary>
        /// Gets a list of all the clients currently connected to the device.
        /// </summary> 
        /// <returns type="List of strings"> Returns a list of the sockets connected to the device in string format</returns> 
        public static List<string> ip_getSocketList()
        {
            return ZALNORIA_Device.ip_getSocketList();
        }

        /**
        * @brief Get Last Error Description
        * 
        * @param int error
        * 
        * @return ErrorCode
        */
        public static string getlastErrorString(string ident = "")
        {
            return ZALNORIA_Device.getlastErrorString(ident);
        }

        /// <summary>
        /// Check file existence, object timestamp
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="exists">IN / OUT true or false</param>
        /// <param name="timestamp">[OUT] file timestamp</param>
        /// <param name="fileSize">[OUT] File size</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_queryFile(string directory, string filename, bool isSD, ref bool exists, ref string timestamp, ref int fileSize, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_queryFile(directory, filename, isSD, ref exists, ref timestamp, ref fileSize, ident);
        }

        /// <summary>
        /// Read SD card file, save to flash card
        /// </summary>
        /// <param name="directory">Directory on SD</param>
        /// <param name="filename">Filename on SD</param>
        /// <param name="savePath">Save path</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_readFileFromSD(string directory, string filename, string savePath, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_readFileFromSD(directory, filename, savePath, ident);
        }

        /// <summary>
        /// Get current battery status
        /// </summary>
        /// <param name="voltage">battery level</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getBatteryVoltage(ref string voltage, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getBatteryVoltage(ref voltage, ident);
        }

        /// <summary>
        /// Checks if a device with the specified IP address exists
        /// </summary>
        /// <param name="ip">The IP address to query for</param>
        /// <param name="attempts">The number of attempts to try for</param>
        /// <param name="isSecure">Connection is secure?</param>
        /// <returns type="bool">Returns a boolean value indicating whether or not the device is connected</returns>
        public static bool ip_isConnected(string ip, int attempts = 1, bool isSecure = false)
        {
            return ZALNORIA_Device.ip_isConnected(ip, attempts, isSecure);
        }

        /// <summary>
        /// Poll for token<br/>
        /// </summary>
        /// <param name="seconds">Seconds to block starting at the call to the function (1-254)</param>
        /// <param name="card">[OUT] Card type (1 = EMV Contact, 2 = Magnetic Stripe, 7 = EMV Contactless, 14 = NFC Mobile)</param>
        /// <param name="serialNumber">[OUT] Serial Number of token</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_pollForToken(byte seconds, ref byte card, ref byte[] serialNumber, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_pollForToken(seconds, ref card, ref serialNumber, ident);
        }

        #region Initialization

        public static void initSC()
        {
            // we'll sneak the initialization of the shared controller here so that companion Apps
            // using this SDK can get access to the library using one entry point...initSC()
            ZALNORIA_NEO2 obj = ZALNORIA_NEO2.SharedController;
        }

        /// <summary>
        /// An instance of <see cref="ZALNORIA_NEO2"/>
        /// </summary>
        public static ZALNORIA_NEO2 SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_NEO2();
                    }
                }

                return sharedController;
            }
        }

        #endregion

        /// <summary>
        /// Sets the delegate process to be the same process defined in the  ZALNORIA_NEO2 base class,<br/>
        /// to allow for executing board level call back webAPI <br/>
        /// (Note: separated from setCallback method of ZALNORIA_Device class)
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            ZALNORIA_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// Set a callback for long presses.<br/>
        /// Leave empty to unset the callback.
        /// </summary>
        /// <param name="callback">The longPressCallback function to use</param>
        /// <param name="ident">Optional identifier for connection</param>
        public static void setLongPressCallback(longPressCallback callback, string ident = "")
        {
            ZALNORIA_Device.setLongPressCallback(callback, ident);
        }

        public static void setCallbackIP(CallBackIP my_Callback, string ident = "")
        {
            ZALNORIA_Device.setCallbackIP(my_Callback, ident);
        }

        /**
        * @brief Sets the delegate process to be the same process defined in the application,<br/>
        *           to allow for executing board level call back. <br/>
        *           (Note: separated from setCallback method of ZALNORIA_Device class)
        * @param my_Callback The board level callback delegate
        */
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /**
        * @brief  Return SDK version
        */
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }

        /// <summary>
        /// Get the device serial number<br/>
        /// Ex: "DEV012345678"
        /// </summary>
        /// <param name="response">[OUT] Device serial number</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSerialNumber(ref response, ident);
        }

        /// <summary>
        /// Get Terminal Info
        /// </summary>
        /// <param name="tlv">[OUT] TLV</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_terminalInfo(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_terminalInfo(ref tlv, ident);
        }

        /// <summary>
        /// Set BIN/PAN White List
        /// </summary>
        /// <param name="data">White list to be set in the format: "bin/pan1:ttid1,bin/pan2:ttid2,...,bin/panN:ttidN"</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setWhiteList(byte[] data, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setWhiteList(data, ident);
        }

        public RETURN_CODE config_setTrackFormat(byte option, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setTrackFormat(option, ident);
        }

        public RETURN_CODE config_getTrackFormat(ref byte option, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getTrackFormat(ref option, ident);
        }

        public RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setMasking(prePAN, postPAN, asciiMask, hexMask, maskExp, ident);
        }

        public RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask, ref bool maskExp, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getMasking(ref prePAN, ref postPAN, ref asciiMask, ref hexMask, ref maskExp, ident);
        }

        /// <summary>
        /// Get BIN/PAN White List
        /// </summary>
        /// <param name="data">White list, in the format: <BIN/PAN#1, TTID#1>, <BIN/PAN#2, TTID#2>, etc.</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getWhiteList(ref Dictionary<string, string> data, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getWhiteList(ref data, ident);
        }

        /// <summary>
        /// Gets the MAC Address of the Ethernet Port
        /// </summary>
        /// <param name="address">[OUT] MAC Address</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getEthernetMACAddress(ref address, ident);
        }

        /// <summary>
        /// Get Network Configuration
        /// </summary>
        /// <param name="isStatic">IN / OUT isStatic</param>
        /// <param name="address">IP address</param>
        /// <param name="subnet">Subnet mask</param>
        /// <param name="gateway">Gateway address</param>
        /// <param name="dns">DNS</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet, ref string gateway, ref string dns, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getNetworkConfiguration(ref isStatic, ref address, ref subnet, ref gateway, ref dns, ident);
        }

        /// <summary>
        /// To Set SSL Server setting, such as server address and port
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="port">Port number (between 10 and 65535</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setSSLServerEthernet(string address, int port, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setSSLServerEthernet(address, port, ident);
        }

        /// <summary>
        /// Get SSL Server Setting, such as server address and port
        /// </summary>
        /// <param name="address">IP address</param>
        /// <param name="port">Port number (between 1000 and 65535)</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getSSLServerEthernet(ref string address, ref int port, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSSLServerEthernet(ref address, ref port, ident);
        }

        public RETURN_CODE device_getDeviceTime(ref DateTime time, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getDeviceTime(ref time, ident);
        }

        public RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setBluetoothParameters(name, oldPW, newPW, ident);
        }

        public RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setSwipeandDone(swipeVal, doneVal, delay, ident);
        }

        public RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getSwipeandDone(ref swipeVal, ref doneVal, ref delay, ident);
        }

        public RETURN_CODE device_disBlueLED(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_disBlueLED(ident);
        }

        public RETURN_CODE device_enaBlueLED(byte[] dataCmd, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enaBlueLED(dataCmd, ident);
        }

        public RETURN_CODE device_onYellowLED(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_onYellowLED(ident);
        }

        public RETURN_CODE device_offYellowLED(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_offYellowLED(ident);
        }

        /// <summary>
        /// Turns the buzzer on and off
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_buzzerOnOff(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_buzzerOnOff(ident);
        }

        /// <summary>
        /// Get Light Sensor value
        /// </summary>
        /// <param name="lightVal">[OUT] value of the light sensor (0 - 0xFF)</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getLightSensorVal(ref ushort lightVal, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getLightSensorVal(ref lightVal, ident);
        }

        public RETURN_CODE device_setSelfCheckTime(byte hour, byte minutes, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setSelfCheckTime(hour, minutes, ident);
        }

        public RETURN_CODE device_logRead(DeviceLogCallback callback, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_logRead(callback, ident);
        }

        public RETURN_CODE device_logClear(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_logClear(ident);
        }

        public RETURN_CODE device_logEnable(bool enable, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_logEnable(enable, ident);
        }

        public RETURN_CODE device_extendedErrorCondition(bool enable, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_extendedErrorCondition(enable, ident);
        }

        public RETURN_CODE device_getSelfCheckTime(ref byte hour, ref byte minutes, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getSelfCheckTime(ref hour, ref minutes, ident);
        }

        /// <summary>
        /// Set Network Configuration
        /// </summary>
        /// <param name="isStatic">Static IP?</param>
        /// <param name="address">IP address</param>
        /// <param name="subnet">Subnet mask</param>
        /// <param name="gateway">Gateway address</param>
        /// <param name="dns">DNS</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setNetworkConfiguration(isStatic, address, subnet, gateway, dns, ident);
        }

        /// <summary>
        /// Set WiFi Config
        /// </summary>
        /// <param name="mode">Operation mode: 0: Internet; 1: Access point; 2: Station (deprecated)</param>
        /// <param name="ssid">Service set ID</param>
        /// <param name="password">Access password</param>
        /// <param name="ip">Server address</param>
        /// <param name="netMask">Subnet mask (ignored in access point and station modes)</param>
        /// <param name="gateway">Gateway address (ignored in access point and station modes)</param>
        /// <param name="ident">Optional identifier for connection</param>
        /// <param name="remoteIP">Remote IP (ignored in 2.4G wireless modes)</param>
        /// <param name="remotePort">RemotePort (ignored in 2.4G wireless modes)</param>
        public RETURN_CODE config_setWifiConfig(int mode, string ssid, string password, string ip, string netMask, string gateway, string ident = "", string remoteIP = null, string remotePort = null)
        {
            return ZALNORIA_Device.SharedController.config_setWifiConfig(mode, ssid, password, ip, netMask, gateway, ident, remoteIP, remotePort);
        }

        /// <summary>
        /// Get WiFi Config
        /// </summary>
        /// <param name="mode">[OUT] Operation mode: 0: Internet; 1: Access point; 2: Station</param>
        /// <param name="ssid">[OUT] Service set ID</param>
        /// <param name="password">[OUT] Access password</param>
        /// <param name="ip">[OUT] IP address</param>
        /// <param name="netMask">[OUT] Subnet mask</param>
        /// <param name="gateway">[OUT] Gateway address</param>
        /// <param name="remoteIP">[OUT] Remote IP (ignored in 2.4G wireless modes)</param>
        /// <param name="remotePort">[OUT] Remote Port (ignored in 2.4G wireless modes)</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getWifiConfig(ref int mode, ref string ssid, ref string password,
                               ref string ip, ref string netMask, ref string gateway,
                               ref string remoteIP, ref string remotePort, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getWifiConfig(ref mode, ref ssid, ref password, ref ip, ref netMask, ref gateway, ref remoteIP, ref remotePort, ident);
        }

        /// <summary>
        /// Set WiFi Config
        /// </summary>
        /// <param name="mode">Operation mode: 0: Internet; 1: Access point; 2: Station</param>
        /// <param name="ssid">Service set ID</param>
        /// <param name="password">Access password</param>
        /// <param name="ip">IP address</param>
        /// <param name="netMask">Subnet mask</param>
        /// <param name="gateway">Gateway address</param>
        /// <param name="dns">DNS</param>
        /// <param name="remoteIP">RemoteIP (ignored in 2.4G wireless modes)</param>
        /// <param name="remotePort">RemotePort (ignored in 2.4G wireless modes)</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setWifiConfigNEO3(int mode, string ssid, string password, string ip, string netMask, string gateway, string dns, string ident = "", string remoteIP = null, string remotePort = null)
        {
            return ZALNORIA_Device.SharedController.config_setWifiConfigNEO3(mode, ssid, password, ip, netMask, gateway, dns, ident, remoteIP, remotePort);
        }

        /// <summary>
        /// Get WiFi Config NEO3
        /// </summary>
        /// <param name="mode">[OUT] Operation mode: 0: Internet; 1: Access point; 2: Station</param>
        /// <param name="ssid">[OUT] Service set ID</param>
        /// <param name="password">[OUT] Access password</param>
        /// <param name="ip">[OUT] IP address</param>
        /// <param name="netMask">[OUT] Subnet mask</param>
        /// <param name="gateway">[OUT] Gateway address</param>
        /// <param name="dns">[OUT] DNS</param>
        /// <param name="remoteIP">RemoteIP (ignored in 2.4G wireless modes)</param>
        /// <param name="remotePort">RemotePort (ignored in 2.4G wireless modes)</param>
        /// <param name="ident">Optional identifier for connection</param> 
        public RETURN_CODE config_getWifiConfigNEO3(ref int mode, ref string ssid, ref string password, ref string ip,
                                ref string netMask, ref string gateway, ref string dns, ref string remoteIP, ref string remotePort, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getWifiConfigNEO3(ref mode, ref ssid, ref password, ref ip, ref netMask, ref gateway, ref dns, ref remoteIP, ref remotePort, ident);
        }

        /// <summary>
        /// Get device firmware version
        /// </summary>
        /// <param name="response">[OUT] Firmware version</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }

        /// <summary>
        /// Get the BLE Name
        /// </summary>
        public RETURN_CODE device_getBLEName(ref string name, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getBLEName(ref name, ident);
        }

        public RETURN_CODE device_getDeviceTreeVersion(ref string response, bool isDeviceTree, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getDeviceTreeVersion(ref response, isDeviceTree, ident);
        }

        /// <summary>
        /// Get RT1050 Bootloader version
        /// </summary>
        /// 
        /// <param name="response">[OUT] Bootloader version</param>
        public RETURN_CODE device_get1050BootloaderVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_get1050BootloaderVersion(ref response, ident);
        }

        /// <summary>
        /// Get RT1050 Fuse status
        /// </summary>
        /// <param name="status">[OUT] Fuse status</param>       
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_get1050FuseStatus(ref byte[] status, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_get1050FuseStatus(ref status, ident);
        }

        /// <summary>
        /// Get device BootLoader version
        /// </summary>
        public RETURN_CODE device_getBootloaderVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getBootloaderVersion(ref response, ident);
        }

        /// <summary>
        /// Set Wireless Work Mode
        /// </summary>
        /// <param name="mode">Work mode</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setWirelessWorkMode(Int32 mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setWirelessWorkMode(mode, ident);
        }

        /// <summary>
        /// Send SSL Request
        /// </summary>
        /// <param name="address">Authentication Server IP address</param>
        /// <param name="port">Authentication Server port</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_sendSSLRequestWiFi(string address, int port, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_sendSSLRequestWiFi(address, port, ident);
        }

        /// <summary>
        /// Get Wireless Work Mode
        /// </summary>
        /// <param name="mode">[OUT] Work mode</param>       
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getWirelessWorkMode(ref int mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getWirelessWorkMode(ref mode, ident);
        }

        /// <summary>
        /// Get RT1050 Firmware version
        /// </summary>
        /// <param name="response">[OUT] Firmware version</param>
        public RETURN_CODE device_getRT1050FirmwareVersion(ref string response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getRT1050FirmwareVersion(ref response, ident);
        }

        /// <summary>
        /// Optional EMV Data
        /// </summary>
        /// <param name="cData">Token Data</param>
        /// <param name="ident">Optional identifier for connection</param>
        public bool createFastEMVData(ref ZALNORIATransactionData cData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.createFastEMVData(ref cData, ident);
        }
        /// <summary>
        /// Optional Application Data
        /// </summary>
        /// <param name="command">Commands</param>
        /// <param name="response">Response</param>
        /// <param name="timeout">Command Timeout</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }
        public RETURN_CODE device_setTransArmorEncryption(byte[] cert, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setTransArmorEncryption(cert, ident);
        }

        public RETURN_CODE device_getTransArmorID(ref String TID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getTransArmorID(ref TID, ident);
        }

        public RETURN_CODE device_setTransArmorID(String TID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setTransArmorID(TID, ident);
        }

        public RETURN_CODE device_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice(ident);
        }

        /// <summary>
        /// Sends a data command to the MilaRex device and get response.
        /// </summary>
        /// <param name="cmd">Data to be sent.</param>
        /// <param name="calcLRC">Calculate the LRC for the send data.</param>        
        /// <param name="response">Response from reader for the send call.</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_sendDataCommand(String cmd, bool calcLRC, ref Byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }
        public RETURN_CODE device_sendDataCommand_ext(String cmd, bool calcLRC, ref Byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }

        /// <summary>
        /// MSR Operation method
        /// </summary>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE msr_setMSRTrack(int val, string ip, string ident = "")
        {
            return ZALNORIA_Device.SharedController.msr_setMSRTrack(val, ident);
        }

        public RETURN_CODE msr_getMSRTrack(ref int val, string ident = "")
        {
            return ZALNORIA_Device.SharedController.msr_getMSRTrack(ref val, ident);
        }

        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }

        public RETURN_CODE msr_startMSRSwipe_ext(int timeout, string ident, SwipeCallback swipeCallback, TimeoutCallback timeoutCallback, FailureCallback failureCallback)
        {
            return ZALNORIA_Device.SharedController.msr_startMSRSwipe_ext(timeout, ident, swipeCallback, timeoutCallback, failureCallback);
        }

        public RETURN_CODE msr_cancelMSRSwipe(string ident = "")
        {
            return ZALNORIA_Device.SharedController.msr_cancelMSRSwipe(ident);
        }

        /// <summary>
        /// Set emv auto authentication
        /// </summary>
        /// <param name="ident">optional identifier for connection</param>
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

        public RETURN_CODE ctls_cancelTransaction(string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_cancelTransaction(ident);
        }

        public RETURN_CODE emv_startTransactionCB(Double amount, Double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags, bool forceOnline, CallBackIP callback, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_startTransactionCB(amount, amtOther, exponent, type, timeout, tags, forceOnline, callback, isFastEMV, ident);
        }

        public RETURN_CODE emv_startTransaction(Double amount, Double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE emv_activateTransaction(Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE emv_authenticateTransactionCB(byte[] updatedTLV, CallBackIP callback, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransactionCB(updatedTLV, callback, ident);
        }

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_authenticateTransaction(updatedTLV, ident);
        }

        public RETURN_CODE ctls_startTransaction(Double amount, Double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE ctls_activateTransaction(Int32 timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }

        public RETURN_CODE ctls_updateBalance(byte statusCode, byte[] authCode, byte[] date, byte[] time, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_updateBalance(statusCode, authCode, date, time, ident);
        }

        /// <summary>
        /// starts processing financial transaction
        /// </summary>
        /// <param name="amount">amount</param>
        /// <param name="amtOther">other Amount</param>
        /// <param name="exponent">exponent</param>
        /// <param name="type">type</param>
        /// <param name="timeout">timeout</param>
        /// <param name="tags">tags</param>
        /// <param name="callback">callback function when reader is sending emv events to sdk</param>
        /// <param name="isFastEMV">is fast EMV transaction?</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_startTransactionCB(Double amount, Double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags, CallBackIP callback,
                string ident = "", bool isFastEMV = false)
        {
            return ZALNORIA_Device.SharedController.device_startTransactionCB(amount, amtOther, exponent, type, timeout, tags, null, callback, ident, isFastEMV, 0);
        }
        public RETURN_CODE device_startTransaction(Double amount, Double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte[] tags,
                bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_startTransaction(amount, amtOther, exponent, type, timeout, tags, null, isFastEMV, 0, ident);
        }
        public RETURN_CODE device_activateTransaction(Int32 timeout, byte[] tags,
            bool isFastEMV = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_activateTransaction(timeout, tags, null, isFastEMV, ident);
        }
        public RETURN_CODE emv_completeTransactionCB(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, CallBackIP callback, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_completeTransactionCB(commError, authCode, iad, tlvScripts, tlv, callback, ident);
        }

        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }

        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseLCD(type, selection, ident);
        }

        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }

        public RETURN_CODE emv_callbackResponsePIN_ETC(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponsePIN(type, KSN, PIN, ident);
        }

        public RETURN_CODE emv_generateDUKPT(byte[] cert, byte[] signature, ref byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_generateDUKPT(cert, signature, ref key, ident);
        }

        public RETURN_CODE emv_exchangeCerts(ref byte[] cert, ref byte[] nonce, ref byte[] signature, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_exchangeCerts(ref cert, ref nonce, ref signature, ident);
        }

        public RETURN_CODE emv_callbackResponseKSN(byte[] KSN, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseKSN(KSN, ident);
        }

        public RETURN_CODE emv_verifyDUKPTLoaded(byte[] KCV, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_verifyDUKPTLoaded(KCV, ident);
        }

        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_callbackResponseMSR(MSR, ident);
        }

        /// <summary>
        /// Get EMV Config Check Value for Kernel
        /// </summary>
        /// <param name="response">EMV Kernel Configuration Checker value</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE emv_getEMVKernelCheckValue(ref String response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelCheckValue(ref response, ident);
        }

        /// <summary>
        /// Get EMV Config Check Value for Configuration
        /// </summary>
        /// <param name="response">EMV Configuration Checker value</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref String response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVConfigurationCheckValue(ref response, ident);
        }

        /// <summary>
        /// Get EMV Kernel Version
        /// </summary>
        /// <param name="response">EMV Kernel Version</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE emv_getEMVKernelVersion(ref String response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersion(ref response, ident);
        }

        /// <summary>
        /// This function allows to get result of financial transaction
        /// </summary>
        /// <param name="tags">tags</param>
        /// <param name="tlv">Transaction Result</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTransactionResult(tags, ref tlv, ident);
        }

        /// <summary>
        /// Deletes an application from the device based on AID
        /// </summary>
        /// <param name="AID">A string containing the Applicaiton ID</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_removeApplicationData(byte[] AID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeApplicationData(AID, ident);
        }

        public RETURN_CODE ctls_removeApplicationData(byte[] AID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeApplicationData(AID, ident);
        }

        public RETURN_CODE emv_removeAllApplicationData(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeAllApplicationData(ident);
        }

        public RETURN_CODE emv_removeCAPK(byte[] capk, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeCAPK(capk, ident);
        }

        public RETURN_CODE ctls_removeCAPK(byte[] capk, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeCAPK(capk, ident);
        }

        public RETURN_CODE emv_removeAllCAPK(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCAPK(ident);
        }

        /// <summary>
        /// get key slot info
        /// </summary>
        /// <param name="index">0 for Pre-Installed PP350 HSM key slot, 1 for Uninstall PP350 HSM key slot</param>
        /// <param name="slot">key slot</param>
        /// <param name="keyslot">key slot</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE config_getKeySlotInfo(Int32 index, Int32 slot, ref byte[] keyslot, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getKeySlotInfo(index, slot, ref keyslot, ident);
        }

        public RETURN_CODE adf_ApplicationControl(ADF_APP_CONTROL state, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_ApplicationControl(state, ident);
        }

        public RETURN_CODE adf_getModuleBytes(ADF_TYPE type, ref List<byte[]> adfInfo, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_getModuleBytes(type, ref adfInfo, ident);
        }

        public RETURN_CODE adf_getModuleInfo(ADF_TYPE type, ref List<ADF_Info> adfInfo, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_getModuleInfo(type, ref adfInfo, ident);
        }

        public RETURN_CODE adf_setJTAG(bool enable, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_setJTAG(enable, ident);
        }

        public RETURN_CODE adf_setADFMode(bool enable, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_setADFMode(enable, ident);
        }

        public RETURN_CODE adf_getADFMode(ref bool enable, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_getADFMode(ref enable, ident);
        }

        public RETURN_CODE adf_eraseFlash(ADF_TYPE type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.adf_eraseFlash(type, ident);
        }

        public RETURN_CODE ctls_removeAllCAPK(string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeAllCAPK(ident);
        }

        public RETURN_CODE emv_removeCRL(byte[] crlList, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeCRL(crlList, ident);
        }

        public RETURN_CODE emv_removeAllCRL(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeAllCRL(ident);
        }

        /// <summary>
        /// Retrieve Application Data
        /// </summary>
        /// <param name="AID">Application ID</param>
        /// <param name="tlv">[OUT] TLV of data</param>     
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveApplicationData(AID, ref tlv, ident);
        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv, ident);
        }

        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveAIDList(ref response, ident);
        }

        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPK(capk, ref key, ident);
        }

        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPK(capk, ref key, ident);
        }

        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCAPKList(ref keys, ident);
        }

        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveCAPKList(ref keys, ident);
        }

        public RETURN_CODE emv_retrieveCRLList(ref byte[] list, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveCRLList(ref list, ident);
        }

        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE device_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_retrieveTerminalData(ref tlv, ident);
        }

        public RETURN_CODE emv_removeTerminalData(string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_removeTerminalData(ident);
        }

        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setApplicationData(name, tlv, ident);
        }

        public RETURN_CODE emv_setApplicationData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setApplicationData(tlv, ident);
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

        public RETURN_CODE emv_setCAPK(byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setCAPK(key, ident);
        }

        public RETURN_CODE ctls_setCAPK(byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setCAPK(key, ident);
        }

        public RETURN_CODE emv_setCRL(byte[] list, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setCRL(list, ident);
        }

        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, overwrite, ident);
        }

        /// <summary>
        /// Sets the terminal configuration
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_setTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalData(tlv, ident);
        }

        /// <summary>
        /// Add the terminal configuration
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_addTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_addTerminalData(tlv, ident);
        }

        public RETURN_CODE ctls_setTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv, ident);
        }

        public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, ident);
        }

        public RETURN_CODE device_setTerminalData(byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setTerminalData(tlv, ident);
        }

        /// <summary>
        /// Send a RALRERIO specific command<br/>
        /// </summary>
        /// <param name="command">Command byte 1</param>
        /// <param name="subCommand">Command byte 2</param>
        /// <param name="data">Command data</param>
        /// <param name="response">Device response</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendVivoCommandP3(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP3(command, subCommand, data, ref response, ident);
        }

        /// <summary>
        /// Send a RALRERIO specific command with external timeout and noResponse setting 
        /// </summary>
        /// <param name="command">Command byte 1st</param>
        /// <param name="subCommand">Command byte 2nd</param>
        /// <param name="data">Command data</param>
        /// <param name="response">Device response</param>
        /// <param name="timeout">RequestTimeout</param> 
        /// <param name="noResponse">If no response set 'true'</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendVivoCommandP3_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP3_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        /// <summary>
        /// Send a RALRERIO specific command<br/>
        /// </summary>
        /// <param name="command">Command byte 1</param>
        /// <param name="subCommand">Command byte 2</param>
        /// <param name="data">Command data</param>
        /// <param name="response">Device response</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendVivoCommandP4(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP4(command, subCommand, data, ref response, ident);
        }

        /// <summary>
        /// Send a RALRERIO specific command with external timeout and noResponse setting 
        /// </summary>
        /// <param name="command">Command byte 1st</param>
        /// <param name="subCommand">Command byte 2nd</param>
        /// <param name="data">Command data</param>
        /// <param name="response">Device response</param>
        /// <param name="timeout">RequestTimeout</param> 
        /// <param name="noResponse">If no response set 'true'</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendVivoCommandP4_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP4_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        /// <summary>
        /// Set Terminal EMV Major Configuration<br/>
        /// Table A-52 
        /// </summary>
        /// <param name="configuration">configuration</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_setTerminalMajorConfiguration(configuration, ident);
        }

        /// <summary>
        /// Get Terminal EMV Major Configuration<br/>
        /// Table A-53
        /// </summary>
        /// <param name="configuration">[OUT] configuration</param>   
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getTerminalMajorConfiguration(ref configuration, ident);
        }

        public RETURN_CODE device_lowPowerMode(bool stopMode, bool wakeOnTrans, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_lowPowerMode(stopMode, wakeOnTrans, ident);
        }

        public RETURN_CODE device_pingDevice(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_pingDevice(ident);
        }

        /// <summary>
        /// Turn device buzzer on
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_buzzer(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_buzzer(ident);
        }

        /// <summary>
        /// Cancel transaction
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_cancelTransaction(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_cancelTransaction(ident);
        }

        /// <summary>
        /// Reset transaction
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_resetTransaction(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_resetTransaction(ident);
        }

        /// <summary>
        /// Set Device LED
        /// </summary>
        /// <param name="indexLED">indexLED</param>
        /// <param name="control">control</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_setLED(byte indexLED, byte control, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setLED(indexLED, control, ident);
        }

        /// <summary>
        /// Get Device Type
        /// </summary>
        /// <param name="type">[OUT] Device Type</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getProductType(ref byte[] type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getProductType(ref type, ident);
        }

        /// <summary>
        /// Get Processor Type
        /// </summary>
        /// <param name="type"> 5V board, 0x47 FCMB board</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getProcessorType(ref byte[] type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getProcessorType(ref type, ident);
        }

        /// <summary>
        /// Retrieves mainboard hardware version
        /// </summary>
        /// <param name="ascii">mainboard hardware version</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getHardwareInfor(ref string ascii, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getHardwareInfor(ref ascii, ident);
        }

        /// <summary>
        /// Retrieves MCU unique ID
        /// </summary>
        /// <param name="uid">MCU unique ID</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getUIDofMCU(ref string uid, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getUIDofMCU(ref uid, ident);
        }

        /// <summary>
        /// Retrieves module version
        /// </summary>
        /// <param name="moduleVer">module version</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getModuleVer(ref string moduleVer, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getModuleVer(ref moduleVer, ident);
        }

        /// <summary>
        /// Retrieves usb boot loader version
        /// </summary>
        /// <param name="bootLoader">bootLoader version</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getUsbBootLoader(ref string bootLoader, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getUsbBootLoader(ref bootLoader, ident);
        }

        /// <summary>
        /// Get Remote Key Injection Timeout
        /// </summary>
        /// <param name="timeout">[OUT] Remote Key Injection Timeout</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getRemoteKeyInjectionTO(ref int timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getRemoteKeyInjectionTO(ref timeout, ident);
        }

        /// <summary>
        /// Get Cash Detection Config Para
        /// </summary>
        /// <param name="tlv">Cash Detection Config Para</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getCashTranRiskPara(ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getCashTranRiskPara(ref tlv, ident);
        }

        /// <summary>
        /// Get cpaMSR encryption control parameters
        /// </summary>
        /// <param name="b0">b0</param>
        /// <param name="b1">b1</param>
        /// <param name="b2">b2</param>
        /// <param name="b3">b3</param>
        /// <param name="tlv">parameter</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getMsrSecurePar(bool b0, bool b1, bool b2, bool b3, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getMsrSecurePar(b0, b1, b2, b3, ref tlv, ident);
        }

        public RETURN_CODE emv_resetConfigurationGroup(Int32 group, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_resetConfigurationGroup(group, ident);
        }

        public RETURN_CODE device_getMerchantRecord(Int32 index, ref byte[] record, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getMerchantRecord(index, ref record, ident);
        }

        public RETURN_CODE device_resetConfigurationGroup(Int32 group, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_resetConfigurationGroup(group, ident);
        }

        public RETURN_CODE ctls_resetConfigurationGroup(Int32 group, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_resetConfigurationGroup(group, ident);
        }

        /// <summary>
        /// Control User Interface Rules
        /// </summary>
        /// <param name="values">values (SEE DOCUMENTATION)</param>    
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_controlUserInterface(byte[] values, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_controlUserInterface(values, ident);
        }

        /// <summary>
        /// Control the LED<br/>
        /// Defaults the on & off interval time to 500ms<br/>
        /// For more control use device_controlLed
        /// </summary>
        /// <param name="indexLED">LED Index</param>
        /// <param name="control">Control value</param>     
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_controlLED(indexLED, control, 500, 500, ident);
        }

        /// <summary>
        /// Send a RALRERIO specific command
        /// </summary>
        /// <param name="command">Command byte 1</param>
        /// <param name="subCommand">Command byte 2</param>
        /// <param name="data">Command data</param>
        /// <param name="response">Device response</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
        }

        /// <summary>
        /// Send a RALRERIO specific command with external timeout and noResponse setting 
        /// </summary>
        /// 
        /// <param name="command">Command byte 1st</param>
        /// <param name="subCommand">Command byte 2nd</param>
        /// <param name="data">Command data</param>
        /// <param name="response">Device response</param>
        /// <param name="timeout">RequestTimeout</param> 
        /// <param name="noResponse">If no response set 'true'</param> 
        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
        }

        /// <summary>
        /// Start Remote Key Injection
        /// </summary>
        /// <param name="type">RKI type: 0 - secure , 1 - public key exchange</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_StartRKI(Int32 type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_StartRKI(type, ident);
        }

        public RETURN_CODE ctls_getConfigurationGroup(Int32 group, ref byte[] tlv, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv, ident);
        }

        public RETURN_CODE ctls_removeConfigurationGroup(Int32 group, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
        }

        public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_getAllConfigurationGroups(ref response, ident);
        }

        /// <summary>
        /// Set EMV Auto Selection Mode
        /// </summary>
        /// <param name="mode">EMV Auto selection modes</param>     
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_setBurstMode(byte mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setBurstMode(mode, ident);
        }

        /// <summary>
        /// Set Poll for Token
        /// </summary> 
        /// <param name="mode">Poll for token mode: 0 - Stop, 1 - Start</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_setPollMode(byte mode, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setPollMode(mode, ident);
        }

        /// <summary>
        /// Set Merchant Record
        /// </summary>
        /// <param name="index">Index</param>
        /// <param name="enabled">Status</param>
        /// <param name="merchantID">Merchant ID</param>
        /// <param name="merchantURL">Merchant URL</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_setMerchantRecord(Int32 index, bool enabled, string merchantID, string merchantURL, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL, ident);
        }

        /// <summary>
        /// Start Remote Key Injection
        /// </summary>
        /// 
        /// <param name="isTest">True for test key, false for main key</param>
        public RETURN_CODE device_startRKI(bool isTest, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_startRKI(isTest, ident);
        }

        /// <summary>
        /// Get Device Certificate Type
        /// </summary>
        /// <param name="type">[OUT]  Device Certificate Type</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_certificateType(ref Int32 type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_certificateType(ref type, ident);
        }

        /// <summary>
        /// Update device from manifest
        /// </summary>
        /// <param name="filepath">zip file path containing the files listed in the manifest and the manifest</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_updateDeviceFromManifest(string filepath, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_updateDeviceFromManifest(filepath, ident, isForeground);
        }

        /// <summary>
        /// Update device firmware
        /// </summary>
        /// <param name="type">Firmware type</param>
        /// <param name="firmwareData">Firmware data</param>
        /// <param name="ident">optional identifier for connection</param>
        /// <param name="address">Memory address for the firmware data</param>
        public static RETURN_CODE device_updateFirmwareType(FIRMWARE_TYPE type, byte[] firmwareData, string ident = "", UInt32 address = 0,
            bool performOnForeground = false, int manifestScriptsCount = 0, int processedScriptCount = 0, string DT_PRJ_filename = "")
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareType(type, firmwareData, ident, address, performOnForeground, manifestScriptsCount, processedScriptCount, DT_PRJ_filename);
        }

        public static RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident);
        }

        public RETURN_CODE device_updateFirmwareType(String path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, string ident = "", UInt32 address = 0)
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareType_ext(path, type, callback, ident, address);
        }

        public RETURN_CODE device_updateFirmwareKernels(String path, FirmwareUpdateCallback callback, string ip = "", UInt32 address = 0, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareKernels(path, callback, ip, address, ident);
        }

        public RETURN_CODE device_updateFirmwareIP(String path, Int32 type, FirmwareUpdateCallback callback, string ip, string ident = "", bool performOnForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareIP(path, type, callback, ident, performOnForeground);
        }

        /// <summary>
        /// Get ICC Reader status
        /// </summary>
        /// <param name="status">ICC readers status</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE icc_getICCReaderStatus(ref byte status, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref status, ident);
        }

        /// <summary>
        /// Power off the ICC reader
        /// </summary> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE icc_powerOffICC(string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_powerOffICC(ident);
        }

        /// <summary>
        /// Power on the ICC reader
        /// </summary>
        /// <param name="ATR">ICC initial message</param>        
        /// <param name="interfaces">Smart Card electrical interface</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_powerOnICC(ref ATR, interfaces, ident);
        }

        /// <summary>
        /// Exchange the APDU with the ICC 
        /// </summary>
        /// <param name="c_APDU">APDU request</param>
        /// <param name="response">ICC Response</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE icc_exchangeAPDU(String c_APDU, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.icc_exchangeAPDU(c_APDU, ref response, ident);
        }

        public RETURN_CODE lcd_displayMessage(Int32 lineNumber, string message, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_displayMessage(lineNumber, message, ident);
        }

        public RETURN_CODE lcd_clearAllLines(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_clearAllLines(ident);
        }

        #region DeviceSDK for NEO2
        /// <summary>
        /// Link screen with transaction Message ID
        /// </summary> 
        /// <param name="messageID">Transaction message ID</param>
        /// <param name="screenName">The screen name</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_linkUIWithTransactionMessageId(byte messageID, string screenName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_linkUIWithTransactionMessageId(messageID, screenName, ident);
        }

        /// <summary>
        /// Show screen 
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_showScreen(string screenName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_showScreen(screenName, ident);
        }

        /// <summary>
        /// Create a screen with given parameters
        /// </summary>
        /// <param name="screenName">screen name</param>
        /// <param name="screenID">[OUT] screen id</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_createScreen(string screenName, ref UInt16 screenID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_createScreen(screenName, ref screenID, ident);
        }

        /// <summary>
        /// Clone a screen with given parameters
        /// </summary>
        /// <param name="screenName">Original screen name</param>
        /// <param name="cloneName">New screen name</param>
        /// <param name="cloneID">New screen ID</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_cloneScreen(string screenName, string cloneName, ref UInt16 cloneID, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_cloneScreen(screenName, cloneName, ref cloneID, ident);
        }

        /// <summary>
        /// Destroy a screen with given parameters
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_destroyScreen(string screenName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_destroyScreen(screenName, ident);
        }

        /// <summary>
        /// Returns current active screen name or none
        /// </summary>
        /// <param name="screenName">[OUT] Screen name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_getActiveScreen(ref string screenName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_getActiveScreen(ref screenName, ident);
        }

        /// <summary>
        /// Waits for response from the device to a clicked UI button
        /// </summary>
        /// <param name="screenID">[OUT] The screen return ID</param>
        /// <param name="objectID">[OUT] The button ID which is clicked</param>
        /// <param name="screenName">[OUT] The screen name</param>
        /// <param name="objectName">[OUT] The button name</param>
        /// <param name="isLongPress">[OUT] Long press detected or not</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_getButtonEvent(ref UInt16 screenID, ref UInt16 objectID,
            ref string screenName, ref string objectName, ref Boolean isLongPress, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_getButtonEvent(ref screenID, ref objectID, ref screenName, ref objectName, ref isLongPress, ident);
        }

        /// <summary>
        /// Add button for screen
        /// </summary>
        /// 
        /// <param name="screenName">The screen name</param>
        /// <param name="buttonName">The button name</param>
        /// <param name="type">button type</param>
        /// <param name="alignment">alignment type</param>
        /// <param name="xCord">X coordination</param>
        /// <param name="yCord">Y coordination</param>
        /// <param name="label">button label</param>
        /// <param name="returnItem">[OUT] Return lcdItem that contains ID</param>
        /// <param name="callback">The function to be called</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_addButton(string screenName, string buttonName, byte type, byte alignment,
            UInt16 xCord, UInt16 yCord, string label, ref lcdItem returnItem,
            buttonCallback callback, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_addButton(screenName, buttonName, type, alignment, xCord, yCord, label, ref returnItem, callback, ident);
        }

        /// <summary>
        /// Add ethernet for screen
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="alignment">alignment type</param>
        /// <param name="xCord">X coordination</param>
        /// <param name="yCord">Y coordination</param>
        /// <param name="returnItem">[OUT] Return lcdItem that contains ID</param>
        /// <param name="ip">The ip address</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_addEthernet(string screenName, string objectName, Byte alignment,
            UInt16 xCord, UInt16 yCord, ref lcdItem returnItem, string ip, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_addEthernet(screenName, objectName, alignment, xCord, yCord, ref returnItem, ident);
        }

        /// <summary>
        /// Add LED for screen
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="alignment">alignment type</param>
        /// <param name="xCord">X coordination</param>
        /// <param name="yCord">Y coordination</param>
        /// <param name="returnItem">[OUT] Return lcdItem that contains ID</param>
        /// <param name="LED">OUT BYTE LED</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_addLED(string screenName, string objectName, Byte alignment,
            UInt16 xCord, UInt16 yCord, ref lcdItem returnItem, byte[] LED, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_addLED(screenName, objectName, alignment, xCord, yCord, ref returnItem, LED, ident);
        }

        /// <summary>
        /// Add image for screen
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="alignment">alignment type</param>
        /// <param name="xCord">X coordination</param>
        /// <param name="yCord">Y coordination</param>
        /// <param name="filename">file name</param>
        /// <param name="returnItem">[OUT] Return lcdItem that contains ID</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_addImage(string screenName, string objectName, Byte alignment,
            UInt16 xCord, UInt16 yCord, String filename, ref lcdItem returnItem, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_addImage(screenName, objectName, alignment, xCord, yCord, filename, ref returnItem, ident);
        }

        /// <summary>
        /// Set button callback
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="buttonName">The button name</param>
        /// <param name="callback">The function to be called</param>
        /// <param name="ip">The ip address</param>
        /// <param name="ident">Optional identifier for connection</param>
        public void lcd_setButtonCallback(string screenName, string buttonName, buttonCallback callback, string ip, string ident = "")
        {
            ZALNORIA_Device.SharedController.lcd_setButtonCallback(screenName, buttonName, callback, ident);
        }

        /// <summary>
        /// Set PIN entry input callback
        /// </summary>  
        /// <param name="callback">The function to be called</param>
        /// <param name="ident">Optional identifier for connection</param>
        public void lcd_setPinInputCallback(SwipeCallback callback, string ident = "")
        {
            ZALNORIA_Device.SharedController.lcd_setPinInputCallback(callback, ident);
        }

        /// <summary>
        /// Enter stand by mode
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_enterStandbyMode(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enterStandbyMode(ident);
        }

        /// <summary>
        /// Wake up T series device : At least one parameter must be valid
        /// </summary>
        /// <param name="macAddress">Mac address</param>
        /// <param name="ipAddress">IP address</param>
        public static RETURN_CODE device_wakeDevice(string macAddress = "", string ipAddress = "")
        {
            return ZALNORIA_Device.device_wakeDevice(macAddress, ipAddress);
        }

        /// <summary>
        /// Set PIN entry swipe callback
        /// </summary>  
        /// <param name="callback">The function to be called</param>
        /// <param name="ident">Optional identifier for connection</param>
        public void lcd_setPinSwipeCallback(SwipeCallback callback, string ident = "")
        {
            ZALNORIA_Device.SharedController.lcd_setPinSwipeCallback(callback, ident);
        }

        /// <summary>
        /// Set PIN entry failure callback
        /// </summary>  
        /// <param name="callback">The function to be called</param>
        /// <param name="ident">Optional identifier for connection</param>
        public void lcd_setPinFailureCallback(FailureCallback callback, string ident = "")
        {
            ZALNORIA_Device.SharedController.lcd_setPinFailureCallback(callback, ident);
        }

        /// <summary>
        /// Set PIN entry timeout callback
        /// </summary>  
        /// <param name="callback">The function to be called</param>
        /// <param name="ident">Optional identifier for connection</param>
        public void lcd_setPinTimeoutCallback(TimeoutCallback callback, string ident = "")
        {
            ZALNORIA_Device.SharedController.lcd_setPinTimeoutCallback(callback, ident);
        }

        /// <summary>
        /// Set PIN entry cancel prompt callback
        /// </summary>  
        /// <param name="callback">The function to be called</param>
        /// <param name="ident">Optional identifier for connection</param>
        public void lcd_setPinCancelPromptCallback(CancelPromptCallback callback, string ident = "")
        {
            ZALNORIA_Device.SharedController.lcd_setPinCancelPromptCallback(callback, ident);
        }

        /// <summary>
        /// Add text for screen
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="alignment">alignment type</param>
        /// <param name="xCord">X coordination</param>
        /// <param name="yCord">Y coordination</param>
        /// <param name="width">The width</param>
        /// <param name="height">The height</param>
        /// <param name="fontID">The font ID</param>
        /// <param name="color">The color</param>
        /// <param name="label">the label</param>
        /// <param name="returnItem">[OUT] Return lcdItem that contains ID</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_addText(string screenName, string objectName, byte alignment, UInt16 xCord, UInt16 yCord,
                                UInt16 width, UInt16 height, byte fontID, byte[] color, string label, ref lcdItem returnItem, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_addText(screenName, objectName, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, ident);
        }

        /// <summary>
        /// Update label of UI element
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="label">the label</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_updateLabel(string screenName, string objectName, string label, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_updateLabel(screenName, objectName, label, ident);
        }

        /// <summary>
        /// Update color of UI element
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="color">The color</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_updateColor(string screenName, string objectName, byte[] color, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_updateColor(screenName, objectName, color, ident);
        }

        /// <summary>
        /// Update position of UI element
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="alignment">alignment type</param>
        /// <param name="new_xCord">New X coordination</param>
        /// <param name="new_yCord">New Y coordination</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_updatePosition(string screenName, string objectName, byte alignment,
                            UInt16 new_xCord, UInt16 new_yCord, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_updatePosition(screenName, objectName, alignment, new_xCord, new_yCord, ident);
        }

        /// <summary>
        /// Remove Item from screen
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectName">The object name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_removeItem(string screenName, string objectName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_removeItem(screenName, objectName, ident);
        }

        /// <summary>
        /// Store all screen info to persistent storage
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_storeScreenInfo(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_storeScreenInfo(ident);
        }

        /// <summary>
        /// Load all screen info from persistent storage
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_loadScreenInfo(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_loadScreenInfo(ident);
        }

        /// <summary>
        /// Clear all empty screens' info in persistent storage
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_clearScreenInfo(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_clearScreenInfo(ident);
        }

        /// <summary>
        /// Returns all screen names
        /// </summary>
        /// <param name="screenNumbers">[OUT] Screen numbers</param>
        /// <param name="returnScreens">[OUT] Screen names</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_getAllScreens(ref byte screenNumbers, ref Dictionary<ushort, string> returnScreens, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_getAllScreens(ref screenNumbers, ref returnScreens, ident);
        }

        /// <summary>
        /// Returns all object names
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="objectNumbers">[OUT] Object numbers</param>
        /// <param name="returnObjects">[OUT] Object names</param> 
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_getAllObjects(string screenName, ref byte objectNumbers, ref Dictionary<ushort, string> returnObjects, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_getAllObjects(screenName, ref objectNumbers, ref returnObjects, ident);
        }

        /// <summary>
        /// Query screen existence
        /// </summary>
        /// <param name="screenName">The screen name</param>
        /// <param name="result">[OUT] Return result</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_queryScreenbyName(string screenName, ref byte result, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_queryScreenbyName(screenName, ref result, ident);
        }

        /// <summary>
        /// Query object existence
        /// </summary>
        /// <param name="objectName">The object name</param>
        /// <param name="objectNumbers">[OUT] Return object numbers</param>
        /// <param name="returnItems">[OUT] Return object id</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_queryObjectbyName(string objectName, ref byte objectNumbers, ref List<string> returnItems, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_queryObjectbyName(objectName, ref objectNumbers, ref returnItems, ident);
        }

        /// <summary>
        /// Query screen existence by screen ID
        /// </summary>
        /// <param name="screenID">The screen id</param>
        /// <param name="result">[OUT] Return result</param>
        /// <param name="screenName">[OUT] Return screen name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_queryScreenbyID(UInt16 screenID, ref byte result, ref string screenName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_queryScreenbyID(screenID, ref result, ref screenName, ident);
        }

        /// <summary>
        /// Query object existence by object ID
        /// </summary>
        /// <param name="objectID">The object id</param>
        /// <param name="objectNumbers">[OUT] Return object numbers</param>
        /// <param name="returnItems">[OUT] Return object names</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_queryObjectbyID(UInt16 objectID, ref byte objectNumbers, ref List<string> returnItems, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_queryObjectbyID(objectID, ref objectNumbers, ref returnItems, ident);
        }

        /// <summary>
        /// Set back light
        /// </summary>
        /// <param name="isBacklightOn">on or off</param>
        /// <param name="backlightVal">light value</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_setBacklight(Boolean isBacklightOn, byte backlightVal, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_setBacklight(isBacklightOn, backlightVal, ident);
        }
        #endregion

        /// <summary>
        /// Enable/disable pass through mode
        /// </summary>
        /// <param name="enablePassThrough">IN bool true or false</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_enablePassThrough(bool enablePassThrough, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enablePassThrough(enablePassThrough, ident);
        }

        /// <summary>
        /// Enable/disable L100 pass through mode for VP8300 only.
        /// </summary>
        /// <param name="enablePassThrough">IN bool true or false</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_enableL100PassThrough(bool enablePassThrough, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enableL100PassThrough(enablePassThrough, ident);
        }

        /// <summary>
        /// Enable/disable L80 pass through mode
        /// </summary>
        /// <param name="enablePassThrough">IN bool true or false</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_enableL80PassThrough(bool enablePassThrough, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_enableL80PassThrough(enablePassThrough, ident);
        }

        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        /// <summary>
        /// This method allows to retrieve latest transaction results
        /// </summary>
        /// <param name="results">Optional identifier for connection</param>
        public RETURN_CODE device_getTransactionResults(ref ZALNORIATransactionData results, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getTransactionResults(ref results, ident);
        }

        /// <summary>
        /// Capture Function Key
        /// </summary>
        /// 
        /// <param name="timeout">Request command timeout</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_getFunctionKey(Int32 timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_getFunctionKey(timeout, ident);
        }

        public RETURN_CODE pin_getFunctionKey_ext(Int32 timeout, string ip,
            SwipeCallback inputCallback, FailureCallback failureCallback, TimeoutCallback timeoutCallback,
            CancelPromptCallback cancelPromptCallback)
        {
            return ZALNORIA_Device.SharedController.pin_getFunctionKey_ext(timeout, ip, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// Capture PIN<br/>
        /// CancelPINEntry need to be used to cancel this request if already in progress<br/>
        /// </summary>
        /// 
        /// <param name="timeout">Request command timeout</param>
        /// <param name="type">PIN verification type</param>
        /// <param name="PAN">PAN: A maximum of 19 digits are allowed</param>
        /// <param name="minPIN">Minimum PIN Length (between 4 and 12)</param>
        /// <param name="maxPIN">Maximum PIN Length (between 4 and 12)</param>
        /// <param name="message">Display message</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_capturePin(Int32 timeout, Int32 type, string PAN, Int32 minPIN, Int32 maxPIN, string message, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_capturePin(timeout, type, PAN, minPIN, maxPIN, message, ident);
        }

        /// <summary>
        /// Capture PIN<br/>
        /// CancelPINEntry need to be used to cancel this request if already in progress<br/>
        /// </summary> 
        /// <param name="timeout">Request command timeout</param>
        /// <param name="type">PIN verification type</param>
        /// <param name="PAN">PAN: A maximum of 19 digits are allowed</param>
        /// <param name="minPIN">Minimum PIN Length (between 4 and 12)</param>
        /// <param name="maxPIN">Maximum PIN Length (between 4 and 12)</param>
        /// <param name="message1">Message</param>
        /// <param name="message2">Message2</param>
        /// <param name="verify1">Verification message 1</param>
        /// <param name="verify2">Verification message 1</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_capturePinExt(Int32 timeout, Int32 type, string PAN, Int32 minPIN, Int32 maxPIN, string message1, string message2, string verify1, string verify2, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_capturePinExt(timeout, type, PAN, minPIN, maxPIN, message1, message2, verify1, verify2, ident);
        }

        public RETURN_CODE pin_capturePin_ext(Int32 timeout, Int32 type, string PAN, Int32 minPIN, Int32 maxPIN, string message, string ident,
            SwipeCallback inputCallback, FailureCallback failureCallback,
            TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            return ZALNORIA_Device.SharedController.pin_capturePin_ext(timeout, type, PAN, minPIN, maxPIN, message, ident, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// Clear the custom messages on the LCD<br/>
        /// Reset LCD to blank/default when ICC power API was called
        /// </summary>
        public static RETURN_CODE lcd_clearDisplay(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_clearDisplay(1, ident);
        }

        /// <summary>
        /// Send a beep
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_sendBeep(string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_sendBeep(0, 0, ident);
        }

        /// <summary>
        /// Prompt for complete PAN entry (PAN, Exp Date, CSC)
        /// </summary>
        /// 
        /// <param name="csc">prompt for CSC</param>
        /// <param name="expDate">prompt for Exp Date</param>
        /// <param name="ADR">prompt for street address</param>
        /// <param name="ZIP">prompt for ZIP</param>
        /// <param name="mod10">Mod 10 check</param>
        /// <param name="timeout">Timeout(1-254), 0 for no timeout</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_getPanEntry(bool csc, bool expDate, bool ADR, bool ZIP, bool mod10,
                ushort timeout, bool encPANOnly = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_getPanEntry(csc, expDate, ADR, ZIP, mod10, timeout, encPANOnly, ident);
        }

        public RETURN_CODE pin_getPanEntry_ext(bool csc, bool expDate, bool ADR, bool ZIP, bool mod10,
                ushort timeout, bool encPANOnly, string ip,
                SwipeCallback swipeCallback, TimeoutCallback timeoutCallback,
                CancelPromptCallback cancelPromptCallback)
        {
            return ZALNORIA_Device.SharedController.pin_getPanEntry_ext(csc, expDate, ADR, ZIP, mod10, timeout, encPANOnly, ip, swipeCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// Prompt for input with Message ID
        /// </summary>
        /// 
        /// <param name="messageID">messageID to populate on the LCD</param>
        /// <param name="timeout">timeout in seconds</param>
        /// <param name="ip">string buffer</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_promptForInput(int messageID, Int16 timeout, String ip = null, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_promptForInput(messageID, timeout, ident);
        }

        public RETURN_CODE pin_promptForInput_ext(int messageID, Int16 timeout, string ident,
            SwipeCallback inputCallback, SwipeCallback swipeCallback,
            FailureCallback failureCallback, TimeoutCallback timeoutCallback,
            CancelPromptCallback cancelPromptCallback)
        {
            return ZALNORIA_Device.SharedController.pin_promptForInput_ext(messageID, timeout, ident, inputCallback, swipeCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// Prompt for specific numeric input with swipe support
        /// </summary>      
        /// 
        /// <param name="timeout">timeout in seconds</param>
        /// <param name="function">The function type for prompt</param>
        /// <param name="minLen">Minimum length of the requested input</param>
        /// <param name="maxLen">Maximum length of the requested input</param>
        /// <param name="line1">message is displayed on the first row of the LCD</param>
        /// <param name="line2">message is displayed on the second row of the LCD</param>
        /// <param name="signature">Signature</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_promptForNumericKeyWithSwipe(Int16 timeout, byte function, int minLen, int maxLen, string line1, string line2, byte[] signature, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_promptForNumericKeyWithSwipe(timeout, function, minLen, maxLen, line1, line2, signature, ident);
        }

        public RETURN_CODE pin_promptForNumericKeyWithSwipe_ext(Int16 timeout, byte function, int minLen, int maxLen, string line1, string line2, byte[] signature, string ident,
            SwipeCallback inputCallback, SwipeCallback swipeCallback, FailureCallback failureCallback,
            TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            return ZALNORIA_Device.SharedController.pin_promptForNumericKeyWithSwipe_ext(timeout, function, minLen, maxLen, line1, line2, signature, ident, inputCallback, swipeCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// Prompt for amount input with swipe support
        /// </summary>      
        /// <param name="timeout">timeout in seconds</param>
        /// <param name="minLen">Minimum length of the requested input</param>
        /// <param name="maxLen">Maximum length of the requested input</param>
        /// <param name="message">message is displayed on the first row of the LCD</param>
        /// <param name="signature">Signature</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_promptForAmount(int timeout, int minLen, int maxLen, string message, byte[] signature, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_promptForAmount(timeout, minLen, maxLen, message, signature, ident);
        }

        public RETURN_CODE pin_promptForAmount_ext(int timeout, int minLen, int maxLen, string message, byte[] signature, string ident,
            SwipeCallback inputCallback, FailureCallback failureCallback,
            TimeoutCallback timeoutCallback, CancelPromptCallback cancelPromptCallback)
        {
            return ZALNORIA_Device.SharedController.pin_promptForAmount_ext(timeout, minLen, maxLen, message, signature, ident, inputCallback, failureCallback, timeoutCallback, cancelPromptCallback);
        }

        /// <summary>
        /// Cancel any PIN Entry Requests
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE pin_cancelPINEntry(string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_cancelPINEntry(ident);
        }

        /// <summary>
        /// Enable/disable listening for spontaneous traffic from the device(s)<br/>
        /// Note, the only difference between this method and the deprecated monitorNetworkForDevices method<br/>
        /// is the ability to enable/disable per device instance in SA plugin NP ports context.
        /// </summary>
        /// <param name="enable">enable or disable listening for spontaneous traffic</param>
        /// <param name="ident">
        /// NULL or empty for sending to all opened devices</br>
        /// connection ID (IP address, MAC address, PORT number, etc.) for sending to a specific device
        /// </param>
        public void device_listenForNotifications(bool enable, string ident = "")
        {
            ZALNORIA_Device.SharedController.device_listenForNotifications(enable, ident);
        }

        /// <summary>
        /// Delete the directory
        /// </summary>
        /// <param name="filename">Directory name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_deleteDirectory(string filename, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_deleteDirectory(filename, ident);
        }

        /// <summary>
        /// Gets file and directory information for the path specified<br/>
        /// All directories and files along the root path, recursively if requested, are retrieved; the format is as follows:<br/>
        /// [DIR] is directory followed by name of directory<br/>
        /// [FILE] is a file name followed by the timestamp and file size parameters<br/>
        /// the parameters are separated by spaces<br/>
        /// each entry is separated by a new line character (0x0A)<br/>
        /// </summary>     
        /// <param name="directoryName">Directory name</param>
        /// <param name="recursive">Gets file and directory information recursively</param>        
        /// <param name="onSD">List on SD card</param>
        /// <param name="directory">[OUT] Directory listing</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_listDirectory(string directoryName, Boolean recursive, bool onSD, ref string directory, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_listDirectory(directoryName, recursive, onSD, ref directory, ident);
        }

        public RETURN_CODE device_SyslogList(bool getFileSize, bool recursive, bool is1050, ref string listing, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_SyslogList(getFileSize, recursive, is1050, ref listing, ident);
        }

        public RETURN_CODE device_readSyslog(bool is1050, string filename, string savePath, bool isForeground = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_readSyslog(is1050, filename, savePath, isForeground, ident);
        }

        /// <summary>
        /// Transfer the file to the device
        /// </summary>
        /// <param name="fileName">File name</param>
        /// <param name="file">File data</param>
        /// <param name="isSD">True for SD, false for Flash</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_transferFile(string fileName, byte[] file, bool isSD = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_transferFile(fileName, file, isSD, ident);
        }

        /// <summary>
        /// Fetches the file specified on the device
        /// </summary>
        /// <param name="filename">Filename</param>
        /// <param name="isSD">True for SD, false for Flash</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_deleteFile(string filename, bool isSD = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_deleteFile(filename, isSD, ident);
        }

        /// <summary>
        /// Retrieve the message to be displayed
        /// </summary>
        /// <param name="lang">Displayed Language</param>
        /// <param name="id">Identifier message ID</param>
        /// <param name="line1">[OUT] first row to be displayed</param>
        /// <param name="line2">[OUT] second row to be displayed</param>
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

        #region FeliCa API

        /// <summary>
        /// Authenticate cardholder with key data
        /// </summary> 
        /// <param name="key">The key to authenticate</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_authentication(byte[] key, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_authentication(key, ident);
        }

        /// <summary>
        /// Send raw commands to Felica card
        /// </summary>
        /// <param name="command">The command to perform</param>
        /// <param name="response">[OUT] The response back</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_SendCommand(byte[] command, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_SendCommand(command, ref response, ident);
        }

        /// <summary>
        /// Read block data with MAC
        /// </summary> 
        /// <param name="numBlocks">Number of blocks</param>
        /// <param name="blockList">The block list</param>
        /// <param name="blocks">[OUT] The blocks</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_readWithMac(int numBlocks, byte[] blockList, ref byte[] blocks, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_readWithMac(numBlocks, blockList, ref blocks, ident);
        }

        /// <summary>
        /// Write block data with MAC
        /// </summary>
        /// <param name="blockNumber">Number of blocks</param>
        /// <param name="data">data to write</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_writeWithMac(int blockNumber, byte[] data, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_writeWithMac(blockNumber, data, ident);
        }

        /// <summary>
        /// Read block data
        /// </summary>
        /// <param name="serviceCode">Service code</param>
        /// <param name="numBlocks">Number of blocks</param>
        /// <param name="blockList">The block list</param>
        /// <param name="blocks">[OUT] The blocks</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_read(byte[] serviceCode, int numBlocks, byte[] blockList, ref byte[] blocks, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_read(serviceCode, numBlocks, blockList, ref blocks, ident);
        }

        /// <summary>
        /// Write block data
        /// </summary>
        /// <param name="serviceCode">Service code</param>
        /// <param name="blockCount">Number of blocks</param>
        /// <param name="blockList">The block list</param>
        /// <param name="data">data</param>
        /// <param name="statusFlag">[OUT] Status Flag</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_write(byte[] serviceCode, int blockCount, byte[] blockList, byte[] data, ref byte[] statusFlag, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_write(serviceCode, blockCount, blockList, data, ref statusFlag, ident);
        }

        /// <summary>
        /// Send an NFC command and get the response. Total length depends on command specifics.
        /// </summary>
        /// <param name="nfcCmdPkt">NFC command data; for ISO-DEP, Card Specific Commands cannot be used. All commands must be wrapped with APDU/NDEF command.</param>
        /// <param name="response">[OUT] NFC response data. Other then ISO-DEP, RF Specific command responses, the device returns raw tag responses formatted according to the specified NFC Protocol.</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE ctls_nfcCommand(byte[] nfcCmdPkt, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.ctls_nfcCommand(nfcCmdPkt, ref response, ident);
        }

        /// <summary>
        /// Get Area Information
        /// </summary>
        /// <param name="nodeCode">[OUT] node code</param>
        /// <param name="response">[OUT] response</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE felica_requestService(byte[] nodeCode, ref byte[] response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.felica_requestService(nodeCode, ref response, ident);
        }

        #endregion

        /// <summary>
        /// Start screen save timing
        /// </summary>
        /// 
        /// <param name="name">Name</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_startScreenSaver(string name, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_startScreenSaver(name, ident);
        }

        /// <summary>
        /// Play audio with type
        /// </summary>
        /// <param name="name">Audio file name</param>
        /// <param name="type">Audio file type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_playAudio(string name, int type, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_playAudio(name, type, ident);
        }

        /// <summary>
        /// Stop audio
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_stopAudio(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_stopAudio(ident);
        }

        /// <summary>
        /// Get volume level
        /// </summary>
        public RETURN_CODE lcd_getAudioVolume(ref int volume, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_getAudioVolume(ref volume, ident);
        }

        /// <summary>
        /// Set volume level
        /// </summary>
        public RETURN_CODE lcd_setAudioVolume(int volume, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_setAudioVolume(volume, ident);
        }

        public RETURN_CODE device_playAudio(String name, int type, string ident = "") { return lcd_playAudio(name, type, ident); }
        public RETURN_CODE device_stopAudio(string ident = "") { return lcd_stopAudio(ident); }
        public RETURN_CODE device_getAudioVolume(ref int volume, string ident = "") { return ZALNORIA_Device.SharedController.device_getAudioVolume(ref volume, ident); }
        public RETURN_CODE device_setAudioVolume(int volume, string ident = "") { return ZALNORIA_Device.SharedController.device_setAudioVolume(volume, ident); }

        /// <summary>
        /// Start to scan QR code
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_startScanQR(UInt16 timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_startScanQR(timeout, ident);
        }

        /// <summary>
        /// Start to scan QR code and display it into the screen
        /// </summary>
        public RETURN_CODE lcd_startScanQR_ext(UInt16 timeout, UInt16 xcord, UInt16 ycord, UInt16 width, UInt16 height, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_startScanQR_ext(timeout, xcord, ycord, width, height, ident);
        }

        /// <summary>
        /// Stop scanning QR code
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_stopScanQR(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_stopScanQR(ident);
        }

        /// <summary>
        /// Start to take picture
        /// </summary>
        /// <param name="timeout">timeout</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_startCameraCapture(UInt16 timeout, string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_startCameraCapture(timeout, ident);
        }

        /// <summary>
        /// Stop taking picture immediately
        /// </summary>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE lcd_stopCameraCapture(string ident = "")
        {
            return ZALNORIA_Device.SharedController.lcd_stopCameraCapture(ident);
        }

        /// <summary>
        /// To set encryption control for MSR and ICC
        /// </summary>
        /// <param name="msr">Encrypt MSR data</param>
        /// <param name="icc">Encrypt ICC data</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_setEncryptionControl(bool msr, bool icc, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_setEncryptionControl(msr, icc, ident);
        }

        /// <summary>
        /// To get encryption control for MSR and ICC
        /// </summary>
        /// <param name="msr">Encrypt MSR data</param>
        /// <param name="icc">Encrypt ICC data</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc, string ident = "")
        {
            return ZALNORIA_Device.SharedController.config_getEncryptionControl(ref msr, ref icc, ident);
        }

        /// <summary>
        /// This method allows the user to set the device's MSR configuration to a new configuration. 
        /// The update data will replace the entire old config byte array and be sent to the device.
        /// </summary>
        /// <param name="config">MSR config to be set (represents the whole config array)</param>    
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE msr_setConfiguration(byte[] config, string ident = "")
        {
            return ZALNORIA_Device.SharedController.msr_setConfiguration(config, ident);
        }

        /// <summary>
        /// Get Msr Configuration
        /// </summary> 
        /// <param name="config">Msr configuration</param>        
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE msr_getConfiguration(ref byte[] config, string ident = "")
        {
            return ZALNORIA_Device.SharedController.msr_getConfiguration(ref config, ident);
        }

        /// <summary>
        /// Gets the device's RKI status
        /// </summary>
        /// <param name="isProd">It's a production key</param>
        /// <param name="isMultiKey">It's a multikey</param>
        /// <param name="status">Message describing the status</param>
        /// <param name="keys">List of currently loaded keys by type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// Gets the device's RKI status
        /// </summary>
        /// <param name="isMultiKey">It's a multikey</param>
        /// <param name="status">Message describing the status</param>
        /// <param name="keys">List of currently loaded keys by type</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// Get EMV Kernel Version Ext
        /// </summary>
        /// <param name="response">The EMV version string</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE emv_getEMVKernelVersionExt(ref String response, string ident = "")
        {
            return ZALNORIA_Device.SharedController.emv_getEMVKernelVersionExt(ref response, ident);
        }

        /// <summary>
        /// Update device firmware from zip
        /// </summary>
        /// <param name="zipfile">Firmware data</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }

        /// <summary>
        /// Update device configuration from ZIP file
        /// </summary>
        /// <param name="zip">Configuration data</param>
        /// <param name="filename">File name</param>
        /// <param name="type">Write to memory (flash) or file (SD)</param>
        /// <param name="matchFW">Only write the configuration if the device has the specified version</param>
        /// <param name="ident">Optional identifier for connection</param>
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }

        /// <summary>
        /// This method allows the user to update the configuration on the device with the configuration inside the provided zip configuration file
        /// </summary>
        /// <param name="filename">File name of the configuration file</param>
        /// <param name="type">Type of configuration update (TO FILE OR MEMORY)</param>
        /// <param name="matchFW">Whether or not the configuration update must match the firmware version</param>
        /// <param name="ident">optional identifier for connection</param>
        /// <param name="isForeground">Whether or not the update is running on the foreground thread</param>
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        /// <summary>
        /// Executes read configuration memory commands
        /// </summary>
        /// <param name="memo">Configuration file storage name</param>
        /// <param name="rules">Install rules to append to the overall install rules</param>
        /// <param name="cmds">Read configuration commands to execute</param>
        /// <param name="ident">optional identifier for connection</param>
        /// <param name="isForeground">Whether or not the update is running on the foreground thread</param>
        public RETURN_CODE device_readConfigurationToMemory(string memo, GardaTia.Configs.InstallRules rules, List<Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }
        /// <summary>
        /// Get the JSON version of the device's configuration in memory
        /// </summary>
        /// <param name="ident">optional identifier for connection</param>
        /// <param name="json">device configuration as a JSON string</param>
        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }


        /// <summary>
        /// Executes a single remote key injection command to the device
        /// </summary>
        /// <param name="type">The key type (maps directly to the device command parameter)</param>
        /// <param name="keyName">The name of the key to load onto the device</param>
        /// <param name="ident">optional identifier for connection</param>
        /// <param name="performOnForeground">Whether or not to perform on foreground thread</param>
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

        /// <summary>
        /// Uninstalls a remote app from the RevRemoteClient
        /// </summary>
        /// <param name="appName">Remote app name</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_rrcUninstallApp(string appName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rrcUninstallApp(appName, ident);
        }

        /// <summary>
        /// Run the specified app on the RevRemoteClient
        /// </summary>
        /// <param name="appName">The name of the application</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_rrcRunApp(string appName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rrcRunApp(appName, ident);
        }

        /// <summary>
        /// Installs an application to the RevRemoteClient
        /// </summary>
        /// <param name="appName">The name of the application as it appears on the device</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_rrcInstallApp(string appName, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rrcInstallApp(appName, ident);
        }

        /// <summary>
        /// Downloads the specified app to the RevRemoteClient
        /// </summary>
        /// <param name="appName">The name of the application</param>
        /// <param name="appData">The application data to download to the RRC</param>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_rrcDownloadApp(string appName, byte[] appData, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rrcDownloadApp(appName, appData, ident);
        }

        /// <summary>
        /// Connect to the RevRemoteClient
        /// </summary>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_rrcConnect(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rrcConnect(ident);
        }

        /// <summary>
        /// Disconnect from the RevRemoteClient
        /// </summary>
        /// <param name="ident">optional identifier for connection</param>
        public RETURN_CODE device_rrcDisconnect(string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_rrcDisconnect(ident);
        }
    }
}
