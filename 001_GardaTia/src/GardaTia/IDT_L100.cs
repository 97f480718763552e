/*
 * Wraps the shared IDT_Device layer for the L100. Static methods open and close a serial or USB
 * link by reading and resetting the device type and connection type that IDT_Device holds. A
 * lazily created single instance exposes device, PIN, LCD, network, configuration and
 * key-injection calls, and its methods hand their arguments to IDT_Device.SharedController and
 * return its result, so behaviour and return codes come from that layer. Callers reach the
 * instance only through SharedController. Its getter calls IDT_Device.enablePassthrough for the
 * L100 on every read, so opening the port first lets that call see the new connection type.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GardaTia.Configs;

namespace GardaTia
{
    #region IDT_L100
    /// <summary>
    /// Sealed, with a private constructor, so the only instance is the one SharedController builds.
    /// It keeps no device state of its own; connection type, timeouts and callbacks all live in
    /// IDT_Device.
    /// </summary>
    public sealed class IDT_L100
    {
        /// <summary>
        /// Lock object for creating sharedController. Without it, two threads racing through the
        /// first read of SharedController could each build an instance.
        /// </summary>
        static object syncRoot = new Object();

        /// <summary>
        /// Holds the single instance. It is volatile so that a thread which sees it non-null
        /// outside the lock also sees a fully constructed object, which the double-checked test in
        /// SharedController depends on.
        /// </summary>
        private static volatile IDT_L100 sharedController = null;

        /// <summary>
        /// Private so that outside code cannot create a second instance. Nothing is initialised
        /// here because all device state is kept in IDT_Device.
        /// </summary>
        private IDT_L100()
        {
        }

        /// <summary>
        /// Returns true at once when IDT_Device already reports an L100 over serial. In that case
        /// the requested port is not compared, so moving to another port needs closeSerialPort
        /// first, since only that resets the reported type. Otherwise it asks IDT_Device to open
        /// the port with the IDG protocol and returns that result.
        /// </summary>
        public static bool useSerialPort(int port)
        {
            bool ret = false;
            if (IDT_DEVICE_Types.IDT_DEVICE_L100 == IDT_Device.getDeviceType())
            {
                if(DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL ==  IDT_Device.getConnectionType())
                {
                    return true;
                }
            }
            ret = IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_L100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port);
            return ret;
        }

        /// <summary>
        /// Linux variant that selects the device by path rather than by port number. It uses the
        /// PTLINUX protocol and passes zero for both port and baud. The same early return applies,
        /// and the path is not checked against the one already open.
        /// </summary>
        public static bool useSerialPortLinux(string path)
        {
            bool ret = false;
            if (IDT_DEVICE_Types.IDT_DEVICE_L100 == IDT_Device.getDeviceType() && DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL == IDT_Device.getConnectionType())
            {
                return true;
            }
            ret = IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_L100, DEVICE_PROTOCOL_Types.PROTOCOL_PTLINUX, 0, 0, path);
            return ret;
        }

        /// <summary>
        /// Same as the path-only overload, except that the caller's baud value replaces the zero.
        /// The port stays zero because the path picks the device.
        /// </summary>
        public static bool useSerialPortLinux(string path, int baud)
        {
            bool ret = false;
            if (IDT_DEVICE_Types.IDT_DEVICE_L100 == IDT_Device.getDeviceType() && DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL == IDT_Device.getConnectionType())
            {
                return true;
            }
            ret = IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_L100, DEVICE_PROTOCOL_Types.PROTOCOL_PTLINUX, 0, baud, path);
            return ret;
        }

        /// <summary>
        /// Static and independent of the instance: it reads whatever timeout IDT_Device holds for
        /// the ident, with the empty string as the default ident.
        /// </summary>
        public static int getCommandTimeout(string ident = "")
        {
            return IDT_Device.getCommandTimeout(ident);
        }

        /// <summary>
        /// Passes the millisecond value and the ident to IDT_Device; this class keeps no copy of
        /// the timeout.
        /// </summary>
        public static void setCommandTimeout(int milliseconds, string ident = "")
        {
            IDT_Device.setCommandTimeout(milliseconds, ident);
        }

        /// <summary>
        /// Serial open with an explicit baud and an ident, both handed on to IDT_Device. As in the
        /// other overloads, an existing L100 serial link makes it return true without applying the
        /// new port, baud or ident.
        /// </summary>
        public static bool useSerialPort(int port, int baud, string ident = "")
        {
            bool ret = false;
            if (IDT_DEVICE_Types.IDT_DEVICE_L100 == IDT_Device.getDeviceType() && DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL == IDT_Device.getConnectionType())
            {
                return true;
            }
            ret = IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_L100, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG, port, baud, ident);
            return ret;
        }

        /// <summary>
        /// Acts only when IDT_Device reports an L100 on serial; otherwise it returns false and
        /// closes nothing. It closes with an empty ident, then sets the global type to none with an
        /// IP interface, an unknown protocol and -1. That reset is what lets a later useSerialPort
        /// call open a port instead of returning early.
        /// </summary>
        public static bool closeSerialPort()
        {
            if (IDT_DEVICE_Types.IDT_DEVICE_L100 == IDT_Device.getDeviceType())
            {
                if(DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL == IDT_Device.getConnectionType())
                {
                    IDT_Device.closeDevice(IDT_DEVICE_Types.IDT_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, "");
                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN, "", -1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// USB counterpart of closeSerialPort. It requires an L100 on USB, passes the caller's
        /// ident to both the close and the reset, and returns false without closing when the type
        /// or interface differs.
        /// </summary>
        public static bool closeUSB(string ident = "")
        {
            if (IDT_DEVICE_Types.IDT_DEVICE_L100 == IDT_Device.getDeviceType())
            {
                if (DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB == IDT_Device.getConnectionType())
                {
                    IDT_Device.closeDevice(IDT_DEVICE_Types.IDT_DEVICE_L100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, ident);
                    IDT_Device.setDeviceType(IDT_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_IP, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN, ident, -1);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Initializes device SDK with default settings
        /// </summary>
        public static void initSC()
        {
            // Reads SharedController only for its side effects: the instance is created if needed
            // and passthrough is enabled. The local variable is then discarded.
            IDT_L100 sc = SharedController;
        }
 
        /// <summary>
        /// Returns an instance of the IDT_L100 class
        /// </summary>
        public static IDT_L100 SharedController
        {
            // Double-checked creation, followed by a passthrough call on every read.
            get
            {
                // The outer null test skips the lock once the instance exists. The inner test,
                // taken under the lock, stops a thread that waited on the lock from replacing an
                // instance that another thread has just created.
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new IDT_L100();
                    }
                }
                // Runs on every read rather than only the first, outside the lock, with whatever
                // connection type IDT_Device reports at that moment. Reading SharedController
                // again after switching interface therefore calls it with the new type.
                IDT_Device.enablePassthrough(IDT_DEVICE_Types.IDT_DEVICE_L100, IDT_Device.getConnectionType());
                return sharedController;
            }
            
        }

        /// <summary>
        /// Static: the callback is registered through IDT_Device rather than stored on this class,
        /// so no instance is needed to set it.
        /// </summary>
        public static void setCallback(CallBack my_Callback)
        {
            IDT_Device.setCallback(my_Callback);
        }
        /// <summary>
        /// Overload for a native function pointer; the SynchronizationContext is passed along with
        /// it to IDT_Device.
        /// </summary>
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
        {
            IDT_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// The instance methods call IDT_Device.SharedController, not IDT_L100.SharedController, so
        /// using them does not repeat the passthrough call made by this class's getter.
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
        }

        /// <summary>
        /// Passes the integer type straight through. It differs only in letter case from
        /// device_startRKI further down, which takes no type and sends a fixed false.
        /// </summary>
        public RETURN_CODE  device_StartRKI(int type, string ident = "")
        {
             return IDT_Device.SharedController.device_StartRKI(type,ident);
        }

        /// <summary>
        /// Hands over the whole firmware byte array; this wrapper does no size or null check before
        /// forwarding.
        /// </summary>
        public RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
        {
            return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident);
        }

        /// <summary>
        /// The explicit timeout is forwarded as given, and the response string is filled through
        /// ref by IDT_Device.
        /// </summary>
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "")
        {
            return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
        }

        /// <summary>
        /// Static, so the version string can be read without fetching the instance or triggering
        /// the passthrough call.
        /// </summary>
        public static string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }

        /// <summary>
        /// Send a data command and get a response back
        /// </summary>
        /// <param name="cmd">The string reference to command value</param>
        /// <param name="response">The response bytes</param>
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
        {
            // The calcLRC flag is forwarded as given; this wrapper builds no frame itself, and the
            // response array is whatever IDT_Device assigns through ref.
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }

        /// <summary>
        /// Send a data command and get a response back with extension
        /// </summary>
        /// <param name="cmd">The string reference to command value</param>
        /// <param name="response">The response bytes</param>
        /// <param name="timeout">response timeout value</param>
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            // Adds a timeout and a noResponse flag to the plain data command, both passed to
            // IDT_Device unchanged.
            return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
        }


        public RETURN_CODE config_getModelNumber(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.config_getModelNumber(ref response, ident);
        }

        /// <summary>
        /// Get device serial number.
        /// </summary>
        /// <param name="response">ref of serial number</param>
        public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.config_getSerialNumber(ref response,ident);
        }


        /// <summary>
        /// Set the new Device timeout value
        /// </summary>
        /// <param name="newTimeOut">new timeout value in miliseconds</param>
        /// <returns>true or false</returns>
        public bool config_setCmdTimeOutDuration(int newTimeOut, string ident = "")
        {
            // Returns bool rather than RETURN_CODE because it passes through the result of
            // IDT_Device's setCmdTimeOutDuration. It is an instance call, separate from the static
            // setCommandTimeout above.
            return IDT_Device.SharedController.setCmdTimeOutDuration(newTimeOut, ident);
        }

        public RETURN_CODE pin_getEncryptedPIN(int keyType, string PAN, string message, int timeout, bool isAES = false, string ident = "")
        {
            // isAES defaults to false, so AES must be requested explicitly. Key type, PAN, message
            // and timeout are forwarded unchanged.
            return IDT_Device.SharedController.pin_getEncryptedPIN(keyType, PAN, message, timeout, isAES, ident);
        }

        public RETURN_CODE pin_getManualPanEntry(bool csc, bool ADR, bool ZIP, string ident = "")
        {
            return IDT_Device.SharedController.pin_getManualPanEntry(csc, ADR, ZIP, ident);
        }

        /// <summary>
        /// Enable Function key
        /// </summary>
        public RETURN_CODE pin_getFunctionKey(string ident = "")
        {
            // Takes no timeout of its own and always sends 1000 as the first argument, so a caller
            // cannot change that value through this wrapper.
            return IDT_Device.SharedController.pin_getFunctionKey(1000, ident);
        }

        /// <summary>
        /// Sends bell tone
        /// </summary>
        /// <param name="frequency">tone frequency in Hz</param>
        /// <param name="duration">duration in miliseconds</param>
        public RETURN_CODE pin_sendBeep(int frequency, int duration, string ident = "")
        {
            // Frequency and duration go to the device without a range check here.
            return IDT_Device.SharedController.pin_sendBeep(frequency, duration, ident);
        }

        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return IDT_Device.SharedController.device_rebootDevice(ident);
        }

        public RETURN_CODE pin_setKeypressCapture(bool showKeyValue, string ident = "")
        {
            return IDT_Device.SharedController.pin_setKeypressCapture(showKeyValue, ident);
        }


        public RETURN_CODE pin_cancelPINEntry(string ident = "")
        {
            return IDT_Device.SharedController.pin_cancelPINEntry(ident);
        }


        public RETURN_CODE device_getKeyStatus(ref byte[] status, string ident = "")
        {
            return IDT_Device.SharedController.device_getKeyStatus(ref status, ident);
        }


        public RETURN_CODE pin_promptForKeyInput(string message, byte[] signature, bool maskInput, int minLen, int maxLen, string ident = "")
        {
            // Both the message and the signature bytes are forwarded, along with the length
            // bounds, with no check here that minLen does not exceed maxLen.
            return IDT_Device.SharedController.pin_promptForKeyInput(message, signature, maskInput, minLen, maxLen, ident);
        }

        public RETURN_CODE pin_promptForAmountInput(string message, byte[] signature, bool maskInput, int minLen, int maxLen, string ident = "")
        {
            return IDT_Device.SharedController.pin_promptForAmountInput(message, signature, maskInput, minLen, maxLen, ident);
        }

        /// <summary>
        /// Integer message and language overload with no ident parameter; it always targets the
        /// empty ident.
        /// </summary>
        public RETURN_CODE pin_promptForKeyInput(int messageID, int languageID, bool maskInput, int minLen, int maxLen)
        {
            return IDT_Device.SharedController.pin_promptForKeyInput(messageID, languageID, maskInput, minLen, maxLen, "");
        }

        /// <summary>
        /// Amount prompt by message and language number. It has no maskInput argument, and its
        /// ident is fixed to the empty string.
        /// </summary>
        public RETURN_CODE pin_promptForAmountInput(int messageID, int languageID, int minLen, int maxLen)
        {
            return IDT_Device.SharedController.pin_promptForAmountInput(messageID, languageID, minLen, maxLen, "");
        }


        public RETURN_CODE device_setSleepModeTime(int time, string ident = "")
        {
            return IDT_Device.SharedController.device_setSleepModeTime(time, ident);
        }

        /// <summary>
        /// Start Remote Key Injection on the device.
        /// </summary>
        public RETURN_CODE device_startRKI(string ident = "")
        {
            // Passes a fixed false as the first argument of IDT_Device's device_startRKI, so
            // callers cannot choose that option here.
            return IDT_Device.SharedController.device_startRKI(false, ident);
        }

        public RETURN_CODE device_enterStopMode(string ident = "")
        {
            return IDT_Device.SharedController.device_enterStopMode(ident);
        }

        /// <summary>
        /// Takes no date argument; the value that is set is chosen inside IDT_Device.
        /// </summary>
        public RETURN_CODE device_setDateTime(string ident = "")
        {
            return IDT_Device.SharedController.device_setDateTime(ident);
        }

        public RETURN_CODE device_getDateTime(ref byte[] dateTime, string ident = "")
        {
            // The date and time come back as raw bytes through ref, and no decoding is done here.
            return IDT_Device.SharedController.device_getDateTime(ref dateTime, ident);
        }

        public RETURN_CODE lcd_clearDisplay(int lineNumber, string ident = "")
        {
            return IDT_Device.SharedController.lcd_clearDisplay(lineNumber, ident);
        }

        public RETURN_CODE lcd_clearAllLines(string ident = "")
        {
            return IDT_Device.SharedController.lcd_clearAllLines(ident);
        }

        public RETURN_CODE lcd_savePrompt(int promptNumber, string prompt, string ident = "")
        {
            return IDT_Device.SharedController.lcd_savePrompt(promptNumber, prompt, ident);
        }


        public RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber, string ident = "")
        {
            return IDT_Device.SharedController.lcd_displayPrompt(promptNumber, lineNumber, ident);
        }


        public RETURN_CODE lcd_displayMessage(int lineNumber, string message, string ident = "")
        {
            return IDT_Device.SharedController.lcd_displayMessage(lineNumber, message, ident);
        }


        /// <summary>
        /// The MAC address goes over as a raw byte array whose length this wrapper does not check.
        /// </summary>
        public RETURN_CODE config_setEthernetMACAddress(byte[] address, string ident = "")
        {
            return IDT_Device.SharedController.config_setEthernetMACAddress(address, ident);
        }

        public RETURN_CODE config_getEthernetMACAddress(ref byte[] address, string ident = "")
        {
            return IDT_Device.SharedController.config_getEthernetMACAddress(ref address, ident);
        }

        /// <summary>
        /// One call fills all five ref outputs, so their values all come from the same IDT_Device
        /// response.
        /// </summary>
        public RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet, ref string gateway, ref string dns, string ident = "")
        {
            return IDT_Device.SharedController.config_getNetworkConfiguration(ref isStatic, ref address, ref subnet, ref gateway, ref dns, ident);
        }

        /// <summary>
        /// The addresses are passed as strings and are not parsed or validated before forwarding.
        /// </summary>
        public RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns, string ident = "")
        {
            return IDT_Device.SharedController.config_setNetworkConfiguration(isStatic, address, subnet, gateway, dns, ident);
        }

        public RETURN_CODE lcd_enableBacklight(bool enable, string ident = "")
        {
            return IDT_Device.SharedController.lcd_enableBacklight(enable, ident);
        }

        public RETURN_CODE lcd_getBacklightStatus(ref bool enabled, string ident = "")
        {
            return IDT_Device.SharedController.lcd_getBacklightStatus(ref enabled, ident);
        }

        public RETURN_CODE config_setBaudRate(int baud, string ident = "")
        {
            return IDT_Device.SharedController.config_setBaudRate(baud, ident);
        }

        public RETURN_CODE config_getBaudRate(ref int baud, string ident = "")
        {
            return IDT_Device.SharedController.config_getBaudRate(ref baud, ident);
        }

        /// <summary>
        /// Static, and it does not talk to the device: it looks the text up in DisplayMessages by
        /// language and identifier and writes the two lines through ref.
        /// </summary>
        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }


        
        /// <summary>
        /// Gets the RKI Status
        /// </summary>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// Gets The RKI Status - either production or debug
        /// </summary>
        /// <param name="isMultiKey">true - get all dukpt keys</param>
        /// <param name="status">(ref string) RKI status</param>
        /// <param name="keys">if not null - Array that will be filled with key names</param>
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }


        /// <summary>
        /// isForeground defaults to false and is forwarded unchanged, together with the ident, to
        /// IDT_Device.
        /// </summary>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }

        /// <summary>
        /// Reads milarex configuration zip with xml file and sends to the device
        /// </summary>
        /// <param name="zip">configuration zip data</param>
        /// <param name="filename">configuration zip path</param>
        /// <param name="type">VC operation type</param>
        /// <param name="matchFW">should firmware match</param>
        /// <param name="ident">device ID</param>
        /// <param name="isForeground">should the function be performed on the calling thread</param>
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        /// <summary>
        /// The install rules and command list are handed over by reference together with the memo
        /// text.
        /// </summary>
        public RETURN_CODE device_readConfigurationToMemory(string memo, InstallRules rules, List<DeviceCommand> cmds, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
        }

        /// <summary>
        /// The configuration comes back as a JSON string filled through ref.
        /// </summary>
        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "")
        {
            return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
        }

        /// <summary>
        /// performOnForeground defaults to false and is passed through with the key type and key
        /// name.
        /// </summary>
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

    }

    #endregion
}
