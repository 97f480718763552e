using System;
using GardaTia;

namespace GardaTia
{
    public sealed class ZALNORIA_K100
    {
        private static volatile ZALNORIA_K100 sharedController;
        private static object syncRoot = new Object();

        private ZALNORIA_K100()
        {

        }

        /// <summary>
        /// Initializes the port used with the device. This variant will autodetect the baud rate.
        /// </summary>
        /// <param name="port">The COM port that the K100 is communicating with.</param>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool useSerialPort(int port)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_K100 &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_K100,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                port);
        }

        /// <summary>
        /// Retrieves the active command time-out value.
        /// </summary>
        /// <returns>Returns the current command time-out, in milliseconds.</returns>
        public static int getCommandTimeout()
        {
            return ZALNORIA_Device.getCommandTimeout("");
        }

        /// <summary>
        /// Configures the command time-out value.
        /// </summary>
        /// <param name="milliseconds">The specified time-out value, in milliseconds.</param>
        public static void setCommandTimeout(int milliseconds)
        {
            ZALNORIA_Device.setCommandTimeout(milliseconds, "");
        }

        /// <summary>
        /// Initializes the port used with the device. This variant manually specifies the port and baud rate.
        /// </summary>
        /// <param name="port">The COM port that the K100 is communicating with.</param>
        /// <param name="baud">The baud rate oft the port.</param>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool useSerialPort(int port, int baud)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_K100 &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_K100,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG,
                port, baud, "", ""
                );
        }

        /// <summary>
        /// Initializes the K100 on Linux/Ubuntu
        /// </summary>
        /// <param name="path">Path to the device _ex: /dev/ttyACM0</param>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool useSerialPortLinux(string path)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_K100 &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_K100,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_ZALNORIA_ISC_LINUX,
                0, 0,
               path,
            "");

        }

        /// <summary>
        /// Initializes the K100 on Linux/Ubuntu manually specifying the baud rate.
        /// </summary>
        /// <param name="path">Path to the device _ex: /dev/ttyACM0</param>
        /// <param name="baud">Baud rate oft the port.</param>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool useSerialPortLinux(string path, int baud)
        {
            if (ZALNORIA_Device.getDeviceType(null) == ZALNORIA_DEVICE_Types.IDT_DEVICE_K100 &&
                ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;
            return ZALNORIA_Device.useSerialPort(
                ZALNORIA_DEVICE_Types.IDT_DEVICE_K100,
                DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_ZALNORIA_ISC_LINUX,
                0, baud,
             path,
           "");

        }

        /// <summary>
        /// Releases the connection to the serial port.
        /// </summary>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool closeSerialPort()
        {
            if (ZALNORIA_Device.getDeviceType(null) != ZALNORIA_DEVICE_Types.IDT_DEVICE_K100)
                return false;
            if (ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
            {
                ZALNORIA_Device.closeDevice(ZALNORIA_DEVICE_Types.IDT_DEVICE_K100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL, "");
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN, "", -1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Releases the connection to the USB.
        /// </summary>
        /// <returns>Returns a booleaen described whether or not the function is successful or not.</returns>
        public static bool closeUSB()
        {
            if (ZALNORIA_Device.getDeviceType(null) != ZALNORIA_DEVICE_Types.IDT_DEVICE_K100)
                return false;
            if (ZALNORIA_Device.getConnectionType(null) == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
            {
                ZALNORIA_Device.closeDevice(ZALNORIA_DEVICE_Types.IDT_DEVICE_K100, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
                ZALNORIA_Device.setDeviceType(ZALNORIA_DEVICE_Types.IDT_DEVICE_NONE, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_UNKNOWN, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN, "", -1);
                return true;
            }
            return false;
        }


        /// <summary>
        /// Forces initilization of the SDK controller.
        /// </summary>
        public static void initSC()
        {
            ZALNORIA_K100 lol = ZALNORIA_K100.SharedController;
        }

        /// <summary>
        /// Retrieves the ZALNORIA_K100 shared controller.
        /// </summary>
        public static ZALNORIA_K100 SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new ZALNORIA_K100();
                    }
                }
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
        public static void setCallback(IntPtr my_Callback, System.Threading.SynchronizationContext context)
        {
            ZALNORIA_Device.setCallback(my_Callback, context);
        }

        /// <summary>
        /// Retrieves the firmware version of the device.
        /// </summary>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            return ZALNORIA_Device.SharedController.device_getFirmwareVersion(ref response, "");
        }

        /// <summary>
        /// This command initiates the key exchange process, using the mode supported by the device. <br />
        /// When the key exchange process is completed the command returns the results of the RKI operation.
        /// </summary>
        /// <param name="type">An integer that specifies the RKI mode type. 0 for P2PE. Other modes are not supported.</param>
        /// <returns>RETURN_CODE indicating success/failure of command execution.</returns>
        public RETURN_CODE device_StartRKI(int type)
        {
            return ZALNORIA_Device.SharedController.device_StartRKI((int)type,"", false, null);
        }

        /// <summary>
        /// Returns the version string for the SDK itself. Versions are major.minor.build. Instances of version 1.xx.xx are deprecated.
        /// </summary>
        public static string SDK_Version()
        {
            return ZALNORIA_Device.SDK_Version();
        }


        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, "");
        }

        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse)
        {
            return ZALNORIA_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, "");
        }

        public RETURN_CODE config_getModelNumber(ref string response)
        {
            return ZALNORIA_Device.SharedController.config_getModelNumber(ref response, "");
        }

        public bool config_setCmdTimeOutDuration(int newTimeOut)
        {
            return ZALNORIA_Device.SharedController.setCmdTimeOutDuration(newTimeOut, "");
        }

        public RETURN_CODE pin_getEncryptedPIN(int keyType, string PAN, string message, int timeout, bool isAES = false, string ident = "")
        {
            return ZALNORIA_Device.SharedController.pin_getEncryptedPIN(keyType, PAN, message, timeout,isAES,ident);
        }

        public RETURN_CODE pin_getFunctionKey()
        {
            return ZALNORIA_Device.SharedController.pin_getFunctionKey(1000,"");
        }

        public RETURN_CODE pin_sendBeep(int frequency, int duration)
        {
            return ZALNORIA_Device.SharedController.pin_sendBeep(frequency,duration,"");
        }

        public RETURN_CODE device_rebootDevice()
        {
            return ZALNORIA_Device.SharedController.device_rebootDevice("");
        }


        public RETURN_CODE pin_cancelPINEntry()
        {
            return ZALNORIA_Device.SharedController.pin_cancelPINEntry("");
        }

        public RETURN_CODE device_getKeyStatus(ref byte[] status)
        {
            return ZALNORIA_Device.SharedController.device_getKeyStatus(ref status, "");
        }

        public RETURN_CODE pin_enableKeypad()
        {
            return ZALNORIA_Device.SharedController.pin_enableKeypad("");
        }


        public RETURN_CODE device_startRKI(bool isTest)
        {
            return ZALNORIA_Device.SharedController.device_startRKI(isTest,"", false, null);
        }

        public RETURN_CODE device_getDateTimeString(ref string str)
        {
            return ZALNORIA_Device.SharedController.device_getDateTimeString(ref str, "");
        }


        public RETURN_CODE config_setBaudRate(int baud)
        {
            return ZALNORIA_Device.SharedController.config_setBaudRate(baud, "");
        }

        public RETURN_CODE config_getBaudRate(ref int baud)
        {
            return ZALNORIA_Device.SharedController.config_getBaudRate(ref baud, "");
        }

        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, GardaTia.RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, GardaTia.RKI_KEY_TYPE> keys, string ident = "")
        {
            return ZALNORIA_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }


        /// <summary>
        /// Update Firmware without any messaging confirmation
        /// </summary>
        /// <param name="zipfile">The raw data of the zip file</param>
        /// <param name="ident">Identification of the device. If you are not using multiple different K100 devices then this will be ignored.</param>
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
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, GardaTia.VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return ZALNORIA_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
        }


        /// <summary>
        /// The function reads the passed file and sends the configuration to the device. Can be used to send single commands, by changing the type.
        /// </summary>
        /// <param name="filename">The path and filename of the file to be loaded</param>
        /// <param name="type">Type of config to send to the device.</param>
        /// <param name="matchFW">Defines behavior when mismatched firmwware. False = should ignore command if firmware is the wrong version. True = will send command anyway even if in the wrong firmware version.</param>
        public RETURN_CODE device_sendConfiguration(string filename, GardaTia.VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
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


    }
}
