/*
 * Exposes a reader-specific API for the BTMag device type in which nearly every method forwards
 * its arguments to IDT_Device or to IDT_Device.SharedController and returns that result unchanged.
 * The four static connection methods first ask IDT_Device whether the active device is already a
 * BTMag on a serial interface, and only otherwise open one with the NGA protocol. The connection,
 * command timeout and callback are all held by IDT_Device, so whatever the static setters change
 * is what later instance calls run against. The class keeps no state of its own beyond a single
 * lazily created instance reached through SharedController.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GardaTia.Configs;

namespace GardaTia
{
    /// <summary>
    /// Sealed with a private constructor, so SharedController is the only way to get an instance;
    /// the instance carries no fields, and its methods differ from the static ones only in needing
    /// that reference.
    /// </summary>
    public sealed class IDT_BTMag
    {
        /// <summary>
        /// Marked volatile so that the unlocked null check in SharedController on one thread sees
        /// an instance fully published by another thread, rather than a reference read before its
        /// construction is visible.
        /// </summary>
        private static volatile IDT_BTMag sharedController;
        /// <summary>
        /// Lock target used only while creating the singleton; it is never taken again once
        /// sharedController is set.
        /// </summary>
        private static object syncRoot = new object();

        private IDT_BTMag()
        {
        }

        /// <summary>
        /// If IDT_Device already reports a BTMag on a serial interface, this returns true at once
        /// and the port argument is ignored, so calling it with a different port while connected
        /// does not move the connection. Otherwise the result of IDT_Device's open attempt is
        /// returned.
        /// </summary>
        public static bool useSerialPort(int port)
        {
            if ( IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG &&
                 IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL )
                return true;

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTMAG, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port);
        }

        /// <summary>
        /// Same short-circuit as the single-argument overload; both port and baud are ignored when
        /// a serial BTMag is already active.
        /// </summary>
        public static bool useSerialPort(int port, int baud)
        {
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG && 
                IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTMAG, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, port, baud);
        }

        /// <summary>
        /// Passes 0 for both the numeric port and the baud and hands the path through as the fifth
        /// argument; like the other overloads it returns true without reopening when a serial BTMag
        /// is already active.
        /// </summary>
        public static bool useSerialPortLinux(string path)
        {
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG &&
                IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTMAG, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, 0, 0, path);
        }

        /// <summary>
        /// Differs from the path-only overload only in forwarding the caller's baud instead of 0.
        /// </summary>
        public static bool useSerialPortLinux(string path, int baud)
        {
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG &&
                IDT_Device.getConnectionType() == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
                return true;

            return IDT_Device.useSerialPort(IDT_DEVICE_Types.IDT_DEVICE_BTMAG, DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA, 0, baud, path);
        }

        /// <summary>
        /// Reading the property is what creates the instance; the discarded local exists only to
        /// trigger that getter early rather than on first use.
        /// </summary>
        public static void initSC()
        {
            IDT_BTMag obj = IDT_BTMag.SharedController;
        }

        /// <summary>
        /// Double-checked locking: the outer check skips the lock once the instance exists, and the
        /// inner check stops two threads that both saw null before the lock from each constructing
        /// an instance.
        /// </summary>
        public static IDT_BTMag SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                            sharedController = new IDT_BTMag();
                    }
                }

                return sharedController;
            }
        }

        /// <summary>
        /// Static, so no instance is needed; the value is read from IDT_Device, where the matching
        /// setter below stores it.
        /// </summary>
        public static int getCommandTimeout( string ident = "" )
        {
            return IDT_Device.getCommandTimeout(ident);
        }

        /// <summary>
        /// The milliseconds value is stored in IDT_Device, so it applies to the commands forwarded
        /// through SharedController afterwards.
        /// </summary>
        public static void setCommandTimeout( int milliseconds, string ident = "" )
        {
            IDT_Device.setCommandTimeout( milliseconds, ident );
        }

        /// <summary>
        /// The callback is registered on IDT_Device, not kept here, so it receives whatever events
        /// IDT_Device raises.
        /// </summary>
        public static void setCallback( CallBack my_Callback )
        {
            IDT_Device.setCallback( my_Callback );
        }

        /// <summary>
        /// Overload for a native function pointer; the SynchronizationContext is passed along
        /// unchanged with it.
        /// </summary>
        public static void setCallback( IntPtr my_Callback, SynchronizationContext context )
        {
            IDT_Device.setCallback( my_Callback, context );
        }
        /// <summary>
        /// The ident argument is accepted but not forwarded; only response is passed to IDT_Device.
        /// </summary>
        public RETURN_CODE config_getSerialNumber( ref string response, string ident = "")
        {
            return IDT_Device.SharedController.config_getSerialNumber(ref response);
        }

        /// <summary>
        /// Unlike most wrappers here, the timeout is given per call rather than taken from
        /// setCommandTimeout.
        /// </summary>
        public RETURN_CODE device_sendPAE( string command, ref string response, int timeout, string ident = "")
        {
            return IDT_Device.SharedController.device_sendPAE( command, ref response, timeout, ident );
        }

        /// <summary>
        /// Returns bool rather than RETURN_CODE, and ident is not forwarded; it calls
        /// setCmdTimeOutDuration, not the static setCommandTimeout above.
        /// </summary>
        public bool config_setCmdTimeOutDuration( int newTimeOut, string ident = "")
        {
            return IDT_Device.SharedController.setCmdTimeOutDuration(newTimeOut);
        }

        public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = false, string ident = "")
        {
            return IDT_Device.SharedController.config_setLEDController(firmwareControlMSRLED, firmwareControlICCLED, ident);
        }

        public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED, string ident = "")
        {
            return IDT_Device.SharedController.config_getLEDController(ref firmwareControlMSRLED, ref firmwareControlICCLED, ident);
        }

        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval, string ident = "")
        {
            return IDT_Device.SharedController.device_controlLED_ICC(controlMode, interval, ident);
        }

        public RETURN_CODE device_controlBeep(int index, int frequency, int duration, string ident = "")
        {
            return IDT_Device.SharedController.device_controlBeep(index, frequency, duration, ident);
        }

        /// <summary>
        /// Both intervals default to 500 when omitted.
        /// </summary>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500, string ident = "")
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
        /// ident is not forwarded; status is passed by ref so the callee can replace the array.
        /// </summary>
        public RETURN_CODE device_getKeyStatus(ref byte[] status, string ident = "")
        {
            return IDT_Device.SharedController.device_getKeyStatus(ref status);
        }

        public RETURN_CODE device_setDateTime( string ident = "" )
        {
            return IDT_Device.SharedController.device_setDateTime( ident );
        }

        /// <summary>
        /// ident is not forwarded to IDT_Device.
        /// </summary>
        public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
        {
            return IDT_Device.SharedController.device_getFirmwareVersion(ref response);
        }

        public static string SDK_Version()
        {
            return IDT_Device.SDK_Version();
        }

        /// <summary>
        /// Purely local lookup through errorCode; no device command is sent.
        /// </summary>
        public string device_getResponseCodeString(RETURN_CODE eCode)
        {
            return errorCode.getErrorString(eCode);
        }

        public RETURN_CODE device_rebootDevice(string ident = "")
        {
            return IDT_Device.SharedController.device_rebootDevice(ident);
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
        {
            return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
        }

        /// <summary>
        /// Routes to the general device_controlLED with the LED index fixed at 1, so the caller
        /// supplies only the control value and intervals.
        /// </summary>
        public RETURN_CODE device_controlLED_MSR(byte control, int intervalOn = 500, int intervalOff = 500, string ident = "")
        {
            return IDT_Device.SharedController.device_controlLED( 1, control, intervalOn, intervalOff, ident);
        }

        /// <summary>
        /// Both flags pass straight through; msr_getFunctionStatus below reads the same pair back
        /// alongside an enabled flag.
        /// </summary>
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false, string ident = "")
        {
            return IDT_Device.SharedController.msr_captureMode(isBufferMode, withNotification, ident);
        }

        public RETURN_CODE msr_disable(string ident = "")
        {
            return IDT_Device.SharedController.msr_disable(ident);
        }

        public RETURN_CODE msr_getFunctionStatus(ref bool enabled, ref bool isBufferMode, ref bool withNotification, string ident = "")
        {
            return IDT_Device.SharedController.msr_getFunctionStatus(ref enabled, ref isBufferMode, ref withNotification, ident);
        }

        /// <summary>
        /// Builds an empty ident and passes it by ref; anything the callee writes back into it is
        /// discarded by this overload.
        /// </summary>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)
        {
            string ident = "";
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);
        }
        /// <summary>
        /// Use this overload when the ident written back by the callee is needed after the switch.
        /// </summary>
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref string ident)
        {
            return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);
        }

        public RETURN_CODE msr_getClearPANID(ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getClearPANID(ref value, ident);
        }

        public RETURN_CODE msr_getExpirationMask(ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getExpirationMask(ref value, ident);
        }

        /// <summary>
        /// ident is not forwarded; only the encryption byte is passed.
        /// </summary>
        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSwipeEncryption(ref encryption);
        }

        /// <summary>
        /// ident is not forwarded, although the matching setter does forward it.
        /// </summary>
        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSwipeForcedEncryptionOption(ref option);
        }

        public RETURN_CODE   msr_getSwipeMaskOption(ref byte option, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSwipeMaskOption(ref option, ident);
        }
        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.msr_RetrieveWhiteList(ref value, ident);
        }

        /// <summary>
        /// Single-byte form; msr_getSettings below is the array form for the same setting
        /// identifier.
        /// </summary>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSetting(setting, ref value, ident);
        }

        public RETURN_CODE msr_getSettings( byte setting, ref byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.msr_getSettings( setting, ref value, ident );
        }

        public RETURN_CODE msr_setSetting(byte setting, byte value, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSetting(setting, value, ident);
        }

        public RETURN_CODE msr_setSettings(byte setting, byte[] value, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSettings(setting, value, ident);
        }

        public RETURN_CODE msr_setClearPANID(byte val, string ident = "")
        {
            return IDT_Device.SharedController.msr_setClearPANID(val, ident);
        }

        /// <summary>
        /// Takes a bool, whereas msr_getExpirationMask returns a byte.
        /// </summary>
        public RETURN_CODE msr_setExpirationMask(bool mask, string ident = "")
        {
            return IDT_Device.SharedController.msr_setExpirationMask(mask, ident);
        }

        public RETURN_CODE msr_setSwipeEncryption(byte encryption, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSwipeEncryption(encryption, ident);
        }

        /// <summary>
        /// The four track flags are forwarded in the same order the caller gives them.
        /// </summary>
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSwipeForcedEncryptionOption(track1, track2, track3, track3card0, ident);
        }

        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3, string ident = "")
        {
            return IDT_Device.SharedController.msr_setSwipeMaskOption(track1, track2, track3, ident);
        }

        /// <summary>
        /// Both the list and MAC arrays are handed over unchanged; no length or null checks happen
        /// here.
        /// </summary>
        public RETURN_CODE msr_setWhiteList(byte[] value, byte[] MAC, string ident = "")
        {
            return IDT_Device.SharedController.msr_setWhiteList(value, MAC, ident);
        }

        /// <summary>
        /// The timeout is given per call rather than taken from setCommandTimeout.
        /// </summary>
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "")
        {
            return IDT_Device.SharedController.msr_startMSRSwipe(timeout, ident);
        }

        public RETURN_CODE msr_cancelMSRSwipe(string ident = "")
        {
            return IDT_Device.SharedController.msr_cancelMSRSwipe(ident);
        }

        /// <summary>
        /// status and keys are ref so the callee can replace them; isProd is passed here but has no
        /// counterpart in device_getAnyRKIStatus.
        /// </summary>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string,RKI_KEY_TYPE> keys, string ident = "")
        {
              return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
        }

        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
        {
            return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
        }

        /// <summary>
        /// The zip contents are passed as an in-memory byte array rather than a file path;
        /// isForeground is forwarded unchanged.
        /// </summary>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground);
        }

        /// <summary>
        /// Like device_sendConfiguration, but reads the named file from the given zip bytes instead
        /// of taking a file name alone.
        /// </summary>
        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false )
        {
            return IDT_Device.SharedController.device_sendConfigurationFromZip( zip, filename, type, matchFW, ident, isForeground);
        }

        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
        }

        /// <summary>
        /// memo, rules and the command list are forwarded unchanged with ident and isForeground.
        /// </summary>
        public RETURN_CODE device_readConfigurationToMemory( string memo, InstallRules rules, List< DeviceCommand > cmds, string ident = "", bool isForeground = false)
        {
            return IDT_Device.SharedController.device_readConfigurationToMemory( memo, rules, cmds, ident, isForeground);
        }
        /// <summary>
        /// json is ref so the callee can supply the text.
        /// </summary>
        public RETURN_CODE device_getConfigurationFromMemory( ref string json, string ident = "" )
        {
            return IDT_Device.SharedController.device_getConfigurationFromMemory( ref json, ident );
        }

        /// <summary>
        /// performOnForeground is forwarded in the position the other methods use for isForeground.
        /// </summary>
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

    }

}
