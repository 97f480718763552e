/*
 * Gives CM100 application code a singleton handle whose methods all call IDT_Device, which holds
 * the connection and does the work. Callers get the instance through SharedController or initSC,
 * and each instance method forwards to IDT_Device.SharedController. Most of the calls fix the
 * ident argument to an empty string rather than exposing it. The RKI and configuration methods at
 * the end are the exception and keep an optional ident.
 */
using System;
using System.Threading;

namespace GardaTia
{

    public sealed class IDT_CM100
    {
        /// <summary>
        /// Assigned only under syncRoot. It is volatile so the unlocked null check in
        /// SharedController sees a fully built instance.
        /// </summary>
        private static volatile IDT_CM100 sharedController;

        private static object syncRoot = new Object();

        /// <summary>
        /// Default constructor
        /// </summary>
        private IDT_CM100() { }

        /// <summary>
        /// Reads SharedController only to force the singleton to be created up front.
        /// </summary>
        public static void initSC()
        {
            IDT_CM100 tmp = IDT_CM100.SharedController; // causes it to be initialized
        }
        /// <summary>
        /// Double-checked locking. The outer check skips the lock after the first creation, and the
        /// inner check keeps two threads that both saw null from making two instances.
        /// </summary>
        public static IDT_CM100 SharedController
        {
            get
            {
                if (sharedController == null)
                {
                    lock (syncRoot)
                    {
                        if (sharedController == null)
                        {
                            sharedController = new IDT_CM100();
                        }
                    }
                }
                return sharedController;
            }
        }
        /// <summary>
        /// Static timeout and callback pass-throughs. The timeout pair sends an empty ident instead
        /// of accepting one.
        /// </summary>
        public static int getCommandTimeout() { return IDT_Device.getCommandTimeout(""); }
        public static void setCommandTimeout(int milliseconds) { IDT_Device.setCommandTimeout(milliseconds, ""); }
      	public static void setCallback(CallBack my_Callback) { IDT_Device.setCallback(my_Callback); }
        public static void setCallback(IntPtr my_Callback, SynchronizationContext context) { IDT_Device.setCallback(my_Callback, context); }

        public static string SDK_Version() { return IDT_Device.SDK_Version(); }

        #region MilaRex.SharedController.CM100 APIs
        public RETURN_CODE device_getFirmwareVersion(ref string response) { return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ""); }
        /// <summary>
        /// The fourth parameter is named ip, but it is forwarded to IDT_Device in the position
        /// where the BTPay class passes ident.
        /// </summary>
        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ip = "") { return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ip); }
        public RETURN_CODE device_getVersion(byte version, ref string response) { return IDT_Device.SharedController.device_getVersion(version, ref response, ""); }
        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response) { return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ""); }
        public RETURN_CODE device_sendBeep(int time) { return IDT_Device.SharedController.device_sendBeep(time, ""); }
        /// <summary>
        /// Forwards the transaction arguments, with a fixed false between tags and isFastEMV and an
        /// empty ident. Callers therefore cannot set that flag.
        /// </summary>
        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool isFastEMV = false) { return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, isFastEMV, ""); }
        public RETURN_CODE device_setDateTime() { return IDT_Device.SharedController.device_setDateTime(""); }

        public RETURN_CODE ctls_cancelTransaction() { return IDT_Device.SharedController.ctls_cancelTransaction(""); }


        public RETURN_CODE ctls_enableL2Application(bool enable) { return IDT_Device.SharedController.ctls_enableL2Application(enable, ""); }


        /// <summary>
        /// Unlike the methods above, these take an optional ident and forward it unchanged.
        /// </summary>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident); }
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref System.Collections.Generic.Dictionary<string, RKI_KEY_TYPE> keys, string ident = "") { return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident); }


        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) { return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground); }
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false) { return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground); }
        public RETURN_CODE device_readConfigurationToMemory(string memo, Configs.InstallRules rules, System.Collections.Generic.List<Configs.DeviceCommand> cmds, string ident = "", bool isForeground = false) { return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground); }
        public RETURN_CODE device_getConfigurationFromMemory(ref string json, string ident = "") { return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident); }
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false) { return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground); }


        #endregion
    }
}
