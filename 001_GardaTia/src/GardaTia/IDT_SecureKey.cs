/*
 * Wraps IDT_Device behind a lazily created singleton. Each instance method forwards its arguments
 * to IDT_Device.SharedController and returns its RETURN_CODE unchanged. The timeout, callback and
 * version helpers are static and go to IDT_Device's static members. Unlike IDT_PIP, reading
 * SharedController here only creates or returns the instance and makes no device call. The class
 * has no instance fields. Most methods take an optional ident that defaults to the empty string.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using GardaTia.Configs;

namespace GardaTia
{
	public sealed class IDT_SecureKey
	{
		/// <summary>
		/// Created once, on the first read of SharedController. It is volatile so the unlocked null
		/// check sees a fully built instance.
		/// </summary>
		private static volatile IDT_SecureKey sharedController;
		private static Object syncRoot = new Object();

        private IDT_SecureKey()
		{

		}

		/// <summary>
		/// Forces creation of the singleton; the value read into x is unused.
		/// </summary>
		public static void initSC()
		{
			var x = SharedController;
		}
		public static IDT_SecureKey SharedController  
		{
			
			get
			{
				// Unlocked fast path. The field is only ever assigned inside the lock below and
				// never reset, so later calls skip the lock.
				if(sharedController == null)
				{
					lock(syncRoot)
					{
						// Rechecked under the lock, so two racing first callers still create a
						// single instance.
						if(sharedController == null)
						{
							sharedController = new IDT_SecureKey();
						}
					}
				}
				return sharedController; 
			}
		}

		public static int getCommandTimeout(string ident = "")
		{
			return IDT_Device.getCommandTimeout(ident);
		}

		/// <summary>
		/// Milliseconds go to IDT_Device unchanged; no range check is made here.
		/// </summary>
		public static void setCommandTimeout(int milliseconds, string ident = "")
		{
			IDT_Device.setCommandTimeout(milliseconds, ident);
		}

		public static void setCallback(CallBack my_Callback)
		{  
			IDT_Device.setCallback(my_Callback); 
		}

		public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
		{
			IDT_Device.setCallback (my_Callback, context);
		}

		/// <summary>
		/// ident is a fresh local empty string passed by ref. Any value IDT_Device writes back is
		/// discarded when this method returns; the ref overload below lets the caller see it.
		/// </summary>
		public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode)  
		{
			string ident = "";
			return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);
		}

		/// <summary>
		/// The caller's own ident variable is passed through by ref, so changes IDT_Device makes to
		/// it are visible to the caller.
		/// </summary>
		public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref string ident)  
		{
			return IDT_Device.SharedController.msr_switchUSBInterfaceMode(bIsUSBKeyboardMode, ref ident);
		}

		/// <summary>
		/// isSwipe is forwarded with the ref response; the returned integer is not mapped or
		/// checked here.
		/// </summary>
		public RETURN_CODE device_getOutputType(bool isSwipe, ref int response, string ident = "")  
		{
			return IDT_Device.SharedController.device_getOutputType(isSwipe, ref response, ident);
		}

		public RETURN_CODE device_setOutputType(bool isSwipe, int value, string ident = "")  
		{
			return IDT_Device.SharedController.device_setOutputType(isSwipe, value, ident);
		}

		public RETURN_CODE config_getModelNumber(ref string response, string ident = "")  
		{
			return IDT_Device.SharedController.config_getModelNumber(ref response, ident);
		}

		public RETURN_CODE device_sendVivoCommandP3(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")  
		{
			return IDT_Device.SharedController.device_sendVivoCommandP3(command, subCommand, data, ref response, ident);
		}

		/// <summary>
		/// Adds a per-call timeout and a noResponse flag to the P3 form, forwarded after the
		/// response buffer.
		/// </summary>
		public RETURN_CODE device_sendVivoCommandP3_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")  
		{
			return IDT_Device.SharedController.device_sendVivoCommandP3_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
		}


		public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")
		{
			return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
		}

        public RETURN_CODE device_StartRKI(int type, string ident = "")
        {
            // Passes type and ident, then a fixed false and null that callers cannot set through
            // this wrapper.
            return IDT_Device.SharedController.device_StartRKI(type, ident, false, null);
        }

		public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
		{
			return IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
		}

		public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")
		{
			return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
		}

		public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")
		{
			return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
		}

		public static string SDK_Version()
		{
			return IDT_Device.SDK_Version();
		}

		/// <summary>
		/// Resolved through errorCode.getErrorString without calling IDT_Device, so no ident or
		/// connection is involved.
		/// </summary>
		public  string device_getResponseCodeString(RETURN_CODE eCode)
		{
			return errorCode.getErrorString(eCode); 
		}

		public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")
		{
			return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
		}

		public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")
		{
			return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
		}

		public RETURN_CODE device_capturePINFromLast12(int min, int max, int timeout, string last12, string ident = "")
		{
			// min, max, timeout and last12 are passed unchanged; no length or range check happens
			// here.
			return IDT_Device.SharedController.device_capturePINFromLast12(min, max, timeout, last12, ident);
		}

		public RETURN_CODE device_sendPAE(string command, ref string response, int timeout, string ident = "")
		{
			// The command and timeout go to IDT_Device, and the reply string comes back through
			// ref.
			return IDT_Device.SharedController.device_sendPAE(command, ref response, timeout, ident);
		}

        public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang, DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
        {
            DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
        }

		public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
		{
			// Because keys is ref, IDT_Device can replace the caller's dictionary object, not only
			// fill it.
			return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys, ident);
		}

		public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
		{
			return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys, ident);
		}

		public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
		{
			// isForeground is forwarded; the trailing false, null and false are fixed.
			return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground, false, null, false);
		}

		public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
		{
			return IDT_Device.SharedController.device_sendConfigurationFromZip(zip, filename, type, matchFW, ident, isForeground);
		}

		public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, string ident = "", bool isForeground = false)
		{
			return IDT_Device.SharedController.device_sendConfiguration(filename, type, matchFW, ident, isForeground);
		}

		public RETURN_CODE device_readConfigurationToMemory(
			string memo, InstallRules rules, List<DeviceCommand> cmds, string ident = "", bool isForeground = false
		)
		{
			return IDT_Device.SharedController.device_readConfigurationToMemory(memo, rules, cmds, ident, isForeground);
		}

		public RETURN_CODE device_getConfigurationFromMemory(
			ref string json, string ident = ""
		)
		{
			return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
		}

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            // performOnForeground is forwarded as given.
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

    }
}
