using System;
using System.Threading;
using System.Collections.Generic;
namespace GardaTia
{
    /// <summary>
    /// A singleton implementation of the IDT_VendIII device.
    /// </summary>
    /// <remarks>
    /// Every instance method forwards the call to the shared <c>IDT_Device</c> controller.
    /// </remarks>
    public sealed class IDT_VendIII
    {
        private static volatile IDT_VendIII sharedController;
        private static object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the IDT_VendIII class.
        /// </summary>
        /// <remarks>
        /// The constructor is marked as private to prevent other developers from creating new instances of the class.
        /// Instead, you must use the SharedController static property.
        /// </remarks>
        IDT_VendIII()
        {
        }

        #region Device Connectivity/Interface Methods

        /// <summary>
        /// Specifies that the device is expecting connectivity via serial port.
        /// </summary>
        /// <param name="port">The numeric COM port value that is expecting serial connection.</param>
        /// <returns>
        /// <c>true</c> for success; <c>false</c> otherwise.
        /// </returns>
        public static bool useSerialPort(int port)
        {
            if (
                (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL) 
                )
                return true;
            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDIII, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
        }

        /// <summary>
        /// Specifies that the device is expecting connectivity via serial port.
        /// Uses the passed-in baud rate.
        /// </summary>
        /// <param name="port">The numeric COM port value that is expecting serial connection.</param>
        /// <param name="baud">The baud rate of the connection.</param>
        /// <returns>
        /// <c>true</c> for success; <c>false</c> otherwise.
        /// </returns>
        public static bool useSerialPort(int port, int baud)
        {
            if (
                (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                )
                return true;
            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, "", "");
        }

        /// <summary>
        /// Specifies that the device is expecting connectivity via serial port.
        /// </summary>
        /// <param name="path">The serial path of the device in Linux</param>
        /// <returns>
        /// <c>true</c> for success; <c>false</c> otherwise.
        /// </returns>
        public static bool useSerialPortLinux(string path)
        {
            if (
                (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                )
                return true;
            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VendIII_P3, 0, 0, path, "");
        }

        /// <summary>
        /// Specifies that the device is expecting connectivity via serial port.
        /// Uses the passed-in baud rate
        /// </summary>
        /// <param name="path">The serial path of the device in Linux</param>
        /// <param name="baud">The baud rate of the connection</param>
        /// <returns>
        /// <c>true</c> for success; <c>false</c> otherwise.
        /// </returns>
        public static bool useSerialPortLinux(string path, int baud)
        {
            if (
                (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII) &&
                (IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                )
                return true;
            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_VENDIII,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_VendIII_P3, 0, baud, path, "");
        }

        /// <summary>
        /// Instantiates the singleton by calling this static method.
        /// This can be used to pre-load the instance before opening a connection.
        /// </summary>
        public static void initSC()
        {
            IDT_VendIII invar = SharedController;
        }

        #endregion

        #region Singleton Initializer

        /// <summary>
        /// Gets the shared controller of our singleton instance of <see cref="IDT_VendIII"/>.
        /// </summary>
        /// <value>
        /// A singleton instance of an <see cref="IDT_VendIII"/>.
        /// </value>
        /// <remarks>
        ///   The thread safety of the singleton is enhanced via the inclusion of double-locking mechanism. 
        /// </remarks>
        public static IDT_VendIII SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new IDT_VendIII();
                    }
                }
                return sharedController;
            }
        }

        #endregion

        #region Callback Registration Methods

        /// <summary>
        /// Sets the callback to be used by the core for event callbacks.
        /// </summary>
        /// <param name="my_Callback">The callback.</param>
        /// <seealso cref="CallBack"/>
        public static void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }

        /// <summary>
        /// For use only when compiled as a DLL and callbacks are required.
        /// </summary>
        /// <param name="my_Callback">A memory address to the managed callback.</param>
        /// <param name="context">The sync context.</param>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }


        #endregion

        #region SDK Version Retrieval

        /// <summary>
        /// Returns the version of the SDK.
        /// </summary>
        public static string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }
        #endregion

        #region Device Management Methods

        /// <summary>
        /// Controls the device's LED indicators.
        /// </summary>
        /// <param name="indexLED">The index of the LED to control.</param>
        /// <param name="control">The command.</param>
        /// <param name="ident">The device identifier.</param>
        /// <returns>
        ///   A RETURN_CODE. <see cref="RETURN_CODE"/>
        /// </returns>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, string ident = "")
        {
            return IDT_Device.SharedController.device_controlLED(indexLED, control, 500, 500, ident);
        }

        /// <summary>
        /// Retrieves a list of all AIDs loaded on the device.
        /// </summary>
        /// <param name="response">The result is a list of byte arrays.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return IDT_Device.SharedController.device_retrieveAIDList(ref response, ident);
        }
        /// <summary>
        /// Sends the command.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="calcLRC">if set to <c>true</c> [calc LRC].</param>
        /// <param name="response">The response.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }

        /// <summary>
        /// Sets the baud rate.
        /// </summary>
        /// <param name="baud">The baud.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE config_setBaudRate(Int32 baud, string ident = "")
        {
            return IDT_Device.SharedController.config_setBaudRate(baud, ident);
        }
        /// <summary>
        /// Sends a direct command to the device and receives a response.
        /// </summary>
        /// <param name="cmd">The command.</param>
        /// <param name="calcLRC">if set to <c>true</c> [calc LRC].</param>
        /// <param name="response">The response.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="noResponse">if set to <c>true</c> [no response].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }
        /// <summary>
        /// Retrieves the firmware version from the device.
        /// </summary>
        /// <param name="response">The response.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <returns>
        /// <see cref="RETURN_CODE.RETURN_CODE_DO_SUCCESS"/> for success; otherwise an error code.
        /// </returns>
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }
        /// <summary>
        /// Gets a merchant record at the specific index.
        /// </summary>
        /// <param name="index">The zero-based index.</param>
        /// <param name="record">The merchant record.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_getMerchantRecord(Int32 index, ref byte[] record, string ident = "")
        {
            return IDT_Device.SharedController.device_getMerchantRecord(index, ref record, ident);
        }
        /// <summary>
        /// Gets the transaction results.
        /// </summary>
        /// <param name="results">The result.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_getTransactionResults(ref IDTTransactionData results, string ident = "")
        {
            return IDT_Device.SharedController.device_getTransactionResults(ref results, ident);
        }

        /// <summary>
        /// Gets the serial number of the device.
        /// </summary>
        /// <param name="response">The result.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
        }
        /// <summary>
        /// Attempts to ping the device.
        /// </summary>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_pingDevice(string ident = "")
        {
            return IDT_Device.SharedController.device_pingDevice(ident);
        }
        /// <summary>
        /// Used for setting the RGB LED values.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_controlUserInterface(byte[] values, string ident = "")
        {
            return IDT_Device.SharedController.device_controlUserInterface(values, ident);
        }
        /// <summary>
        /// Send a generic command to the device and receive a response back.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="subCommand">The sub command.</param>
        /// <param name="data">The data.</param>
        /// <param name="response">The response.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[]  data, ref byte[]  response, string ident = "")
        {
            return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
        }

        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, 
            ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            return IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response,
                timeout, noResponse, ident);
        }

        /// <summary>
        /// Retrieves a list of all AIDs loaded on the device.
        /// </summary>
        /// <param name="response">The result is a list of byte arrays.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveAIDList(ref response, ident);
        }
        /// <summary>
        /// Gets the built-in configuration list that can be used to pick a configuration group to get all contents.
        /// </summary>
        /// <param name="response">The result is a list of byte arrays.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response, string ident = "")
        {
            return IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref response, ident);
        }
        /// <summary>
        /// Retrieves the application data (AID/AppName) from the device.
        /// </summary>
        /// <param name="AID">The AID.</param>
        /// <param name="tlv">The tlv.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv, ident);
        }

        /// <summary>
        /// Removes the application data (AID/AppName) from the device.
        /// </summary>
        /// <param name="AID">The AID.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <returns>
        /// A RETURN_CODE. <see cref="RETURN_CODE"/>
        /// </returns>
        public RETURN_CODE ctls_removeApplicationData(byte[] AID, string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeApplicationData(AID, ident);
        }
        /// <summary>
        /// Sets the application data (AID/AppName).
        /// </summary>
        /// <param name="tlv">The tlv.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_setApplicationData(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setApplicationData(tlv, ident);
        }

        /// <summary>
        /// Restores the device to the default configuration.
        /// </summary>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_setDefaultConfiguration(string ident = "")
        {
            return IDT_Device.SharedController.ctls_setDefaultConfiguration(ident);
        }
        /// <summary>
        /// Sets the configuration group.
        /// </summary>
        /// <param name="tlv">The tlv.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setConfigurationGroup(tlv, ident);
        }
        /// <summary>
        /// Sends the PAE command.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <param name="response">The response.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "")
        {
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }
        /// <summary>
        /// Retrieves the terminal data from the device.
        /// </summary>
        /// <param name="tlv">The result.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveTerminalData(ref tlv, ident);
        }
        /// <summary>
        /// Sets the terminal data.
        /// </summary>
        /// <param name="tlv">The tlv.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_setTerminalData(byte [] tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setTerminalData(tlv, ident);
        }
        /// <summary>
        /// Attempts to set terminal data, with data that wasn't accepted ending up in the rejectedTLV and converted data ending up in the convertedTLV.
        /// </summary>
        /// <param name="tlv">The TLV containing the terminal configuration to attempt to set.</param>
        /// <param name="rejectedTLV">The error response</param>
        /// <param name="convertedTLV">Corrected values.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[]  convertedTLV, string ident = "")
        {
            return IDT_Device.SharedController.ctls_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, ident);
        }
        /// <summary>
        /// Retrieves the configuration group.
        /// </summary>
        /// <param name="group">The configuration group identifier.</param>
        /// <param name="tlv">The result.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[]  tlv, string ident = "")
        {
            return IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv, ident);
        }
        /// <summary>
        /// Removes the configuration group.
        /// </summary>
        /// <param name="group">The configuration group identifier.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <returns>
        /// A RETURN_CODE. <see cref="RETURN_CODE"/>
        /// </returns>
        public RETURN_CODE ctls_removeConfigurationGroup(int group, string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
        }
        /// <summary>
        /// Sets the CAPK.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_setCAPK(byte[] key, string ident = "")
        {
            return IDT_Device.SharedController.ctls_setCAPK(key, ident);
        }
        /// <summary>
        /// Retrieves the CAPK.
        /// </summary>
        /// <param name="capk">The CAPK identifier.</param>
        /// <param name="key">The result.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[]  key, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveCAPK(capk, ref key, ident);
        }
        /// <summary>
        /// Removes the CAPK.
        /// </summary>
        /// <param name="capk">The CAPK identifier as a byte array.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <returns>
        /// A RETURN_CODE. <see cref="RETURN_CODE"/>
        /// </returns>
        public RETURN_CODE ctls_removeCAPK(byte[]capk, string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeCAPK(capk, ident);
        }
        /// <summary>
        /// Removes all CAPK from the device.
        /// </summary>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <returns>
        /// A RETURN_CODE. <see cref="RETURN_CODE"/>
        /// </returns>
        public RETURN_CODE ctls_removeAllCAPK(string ident = "")
        {
            return IDT_Device.SharedController.ctls_removeAllCAPK(ident);
        }
        /// <summary>
        /// Retrieves the list of CAPK keys from the device.
        /// </summary>
        /// <param name="keys">The result.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys, string ident = "")
        {
            return IDT_Device.SharedController.ctls_retrieveCAPKList(ref keys, ident);
        }
        /// <summary>
        /// Starts the transaction.
        /// </summary>
        /// <param name="amount">The amount.</param>
        /// <param name="amtOther">The amount other.</param>
        /// <param name="exponent">The exponent.</param>
        /// <param name="type">The type.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="isFastEMV">if set to <c>true</c> [is fast EMV].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte [] tags, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, ident);
        }
        /// <summary>
        /// Activates the transaction.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="isFastEMV">if set to <c>true</c> [is fast EMV].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_activateTransaction(Int32 timeout, byte[] tags, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }

        /// <summary>
        /// Starts the transaction.
        /// </summary>
        /// <param name="forceOnline">if set to <c>true</c> [force online].</param>
        /// <param name="amount">The amount.</param>
        /// <param name="amtOther">The amount other.</param>
        /// <param name="exponent">The exponent.</param>
        /// <param name="type">The type.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="returnTags">The return tags.</param>
        /// <param name="isFastEMV">if set to <c>true</c> [is fast EMV].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte [] tags, bool forceOnline, byte [] returnTags, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, ident);
        }
        /// <summary>
        /// Activates the transaction.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="forceOnline">if set to <c>true</c> [force online].</param>
        /// <param name="returnTags">The return tags.</param>
        /// <param name="isFastEMV">if set to <c>true</c> [is fast EMV].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE emv_activateTransaction(Int32 timeout, byte [] tags, bool forceOnline, byte [] returnTags, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV, ident);
        }
        /// <summary>
        /// Starts a MSR+EMV workflow.
        /// </summary>
        /// <param name="amount">The amount, as a double.</param>
        /// <param name="amtOther">The amt other.</param>
        /// <param name="exponent">The exponent.</param>
        /// <param name="type">The type.</param>
        /// <param name="timeout">The timeout.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="isFastEMV">if set to <c>true</c> [is fast EMV].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_startTransaction(double amount, double amtOther, Int32 exponent, Int32 type, Int32 timeout, byte [] tags, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.device_startTransaction(amount, amtOther, exponent, type, timeout, tags, null, isFastEMV, 0, ident);
        }
        /// <summary>
        /// Activates the transaction.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="tags">The tags.</param>
        /// <param name="isFastEMV">if set to <c>true</c> [is fast EMV].</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_activateTransaction(Int32 timeout, byte [] tags, bool isFastEMV = false, string ident = "")
        {
            return IDT_Device.SharedController.device_activateTransaction(timeout, tags, null, isFastEMV, ident);
        }
        /// <summary>
        /// Completes the transaction.
        /// </summary>
        /// <param name="commError">if set to <c>true</c> [comm error].</param>
        /// <param name="authCode">The authentication code.</param>
        /// <param name="iad">The iad.</param>
        /// <param name="tlvScripts">The TLV scripts.</param>
        /// <param name="tlv">The TLV.</param>
        /// <param name="ident">The ID.</param>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte [] iad, byte [] tlvScripts, byte[]  tlv, string ident = "")
        {
            return IDT_Device.SharedController.emv_completeTransaction(commError, authCode, iad, tlvScripts, tlv, ident);
        }
        /// <summary>
        /// Cancels the transaction.
        /// </summary>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE ctls_cancelTransaction(string ident = "")
        {
            return IDT_Device.SharedController.ctls_cancelTransaction(ident);
        }
        /// <summary>
        /// Sets the burst mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_setBurstMode(byte mode, string ident = "")
        {
            return IDT_Device.SharedController.device_setBurstMode(mode, ident);
        }
        /// <summary>
        /// Sets a merchant record at the given index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        /// <param name="merchantID">The merchant Identifier.</param>
        /// <param name="merchantURL">The merchant URL.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_setMerchantRecord(Int32 index, bool enabled, string merchantID, string merchantURL, string ident = "")
        {
            return IDT_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL, ident);
        }
        /// <summary>
        /// Sets the poll mode.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_setPollMode(byte mode, string ident = "")
        {
            return IDT_Device.SharedController.device_setPollMode(mode, ident);
        }
        /// <summary>
        /// Starts the remote key injection.
        /// </summary>
        /// <param name="ident">The ID.</param>
        public RETURN_CODE device_startRKI(string ident = "")
        {
            return IDT_Device.SharedController.device_startRKI(false, ident, false, null); 
        }

        /// <summary>
        /// Updates the device firmware, by uploading the datastream to the physical device.
        /// </summary>
        /// <param name="firmwareData">The firmware data.</param>
        /// <param name="ident">The device identifier.</param>
        public static RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
        {
            return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);
        }

        #endregion

        #region MSR

        /// <summary>
        /// Starts a MSR transaction.
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE msr_startMSRSwipe(Int32 timeout, string ident = "")
        {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }
        /// <summary>
        /// Cancels the MSR transaction.
        /// </summary>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE msr_cancelMSRSwipe(string ident = "")
        {
            return IDT_Device.SharedController.msr_cancelMSRSwipe(ident);
        }

        #endregion

        #region Device Interface - Display Methods

		/// <summary>
        /// Retrieves default LCD display messages.
        /// </summary>
        /// <param name="lang">The language to use.</param>
        /// <param name="id">The identifier of the message being requested.</param>
        /// <param name="line1">The output display line 1.</param>
        /// <param name="line2">The output display line 2.</param>
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

		/// <summary>
		/// Gets the status of the RKI key.
		/// </summary>
		/// <param name="isProd">if set to <c>true</c> [is production].</param>
		/// <param name="isMultiKey">if set to <c>true</c> [is multi key].</param>
		/// <param name="status">The status.</param>
		/// <param name="keys">The keys.</param>
		/// <param name="ident">The task ident to execute the call on.</param>
		public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
		{
			return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
		}
		/// <summary>
        /// Gets the status of the RKI key.
        /// </summary>
        /// <param name="isMultiKey">if set to <c>true</c> [is multi key].</param>
        /// <param name="status">The status.</param>
        /// <param name="keys">The keys.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// Update the device firmware based on a ZIP file input.
        /// </summary>
        /// <param name="zipfile">The actual ZIP file datastream object.</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <param name="isForeground">if set to <c>true</c> [is foreground].</param>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, String ident = "", Boolean isForeground = false)
        {
            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground, false, null, false);
        }

        /// <summary>
        /// Sends the configuration based off a bundle file input.
        /// </summary>
        /// <param name="zip">The bundle, or ZIP of files to install</param>
        /// <param name="filename">The filename of the bundle</param>
        /// <param name="type">The operation type to perform</param>
        /// <param name="matchFW">Whether to match the firmware installed required by the bundle, or not</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <param name="isForeground">Whether to execute on the UI thread or not</param>
        public RETURN_CODE device_sendConfigurationFromZip(Byte[] zip, String filename, VC_OPERATION_TYPE type, Boolean matchFW, String ident = "", Boolean isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }



        /// <summary>
        /// Sends the configuration based off a bundle file input.
        /// </summary>
        /// <param name="filename">The bundle, or ZIP of files to install</param>
        /// <param name="type">The operation type to perform</param>
        /// <param name="matchFW">Whether to match the firmware installed required by the bundle, or not</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <param name="isForeground">Whether to execute on the UI thread or not</param>
        public RETURN_CODE device_sendConfiguration(String filename, VC_OPERATION_TYPE type, Boolean matchFW, String ident = "", Boolean isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_readConfigurationToMemory(String memo, Configs.InstallRules rules, List<Configs.DeviceCommand> cmds, String ident = "", Boolean isForeground = false)
        {
            return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }

        public RETURN_CODE device_getConfigurationFromMemory(ref String json, String ident = "")
        {
            return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }


        /// <summary>
        /// Interface to cause the Device to perform the RKI process.
        /// </summary>
        /// <param name="type">The type of RKI.</param>
        /// <param name="keyName">The key name that will be used to look up the secret information</param>
        /// <param name="ident">The task ident to execute the call on.</param>
        /// <param name="performOnForeground">Blocks the UI thread</param>
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, String keyName, String ident = "", Boolean performOnForeground = false)
        {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }
        #endregion




    }
}
