/*
 * Exposes device operations through a lazily created singleton whose methods each pass their
 * arguments straight to IDT_Device. Instance methods go through IDT_Device.SharedController. The
 * static timeout, callback and version helpers go to IDT_Device's static members, and
 * lcd_retrieveMessage reads from DisplayMessages without touching IDT_Device. The class has no
 * instance fields, so the singleton only gives callers an object to call through, and every result
 * and return code comes unchanged from IDT_Device. Each read of SharedController, directly or
 * through initSC, also calls IDT_Device.getDeviceType(null).
 */
using System;
using System.Threading;
using System.Collections.Generic;
using GardaTia.Configs;

namespace GardaTia
{
    public sealed class IDT_PIP
    {
		/// <summary>
		/// Single instance, created on the first read of SharedController. It is volatile so that a
		/// thread seeing it non-null on the unlocked check also sees a fully constructed object.
		/// </summary>
		private static volatile IDT_PIP sharedController;
		/// <summary>
		/// Lock object taken only while the instance may still be missing; reads after creation
		/// never touch it.
		/// </summary>
		private static Object syncRoot = new Object();

		/// <summary>
		/// Private, so SharedController is the only way to obtain an instance.
		/// </summary>
		private IDT_PIP()
		{

		}
		/// <summary>
		/// The timeout for the given ident is looked up in IDT_Device on every call; nothing is
		/// cached in this class.
		/// </summary>
		public static int getCommandTimeout(string ident = "")
		{
			return IDT_Device.getCommandTimeout(ident);
		}

		/// <summary>
		/// The value in milliseconds goes to IDT_Device unchanged, with no range check here, so
		/// zero or negative values reach it as given.
		/// </summary>
		public static void setCommandTimeout(int milliseconds, string ident = "")
		{
			IDT_Device.setCommandTimeout(milliseconds, ident);
		}

		public RETURN_CODE config_getSerialNumber(ref string response, string ident = "")  
		{
			return IDT_Device.SharedController.config_getSerialNumber(ref response, ident);
		}

		/// <summary>
		/// Reads SharedController only for its side effects: the instance is created if needed and
		/// IDT_Device.getDeviceType(null) runs. The value stored in x is discarded.
		/// </summary>
		public static void initSC()
		{
			var x = SharedController;
		}

		public static IDT_PIP SharedController
		{
			
			get
			{
				// Unlocked first check, so every call after creation returns without taking the
				// lock.
				if(sharedController == null)
				{
					lock(syncRoot)
					{
						// Second check inside the lock. Two threads can both pass the first check,
						// but only the first to enter creates the instance, so no second object
						// replaces it.
						if(sharedController == null)
						{
							sharedController = new IDT_PIP();
						}
					}
				}
				// Runs on every access, not only the first. Each call written as
				// IDT_PIP.SharedController.method(...) therefore calls getDeviceType(null) before
				// the forwarded call, and its result is ignored.
				IDT_Device.getDeviceType(null);
				return sharedController; 
			}
		}
		/// <summary>
		/// Hands the managed callback to IDT_Device; this class keeps no reference to it.
		/// </summary>
		public static void setCallback(CallBack my_Callback)
		{  
			IDT_Device.setCallback(my_Callback); 
		}

		/// <summary>
		/// Overload for a native function pointer plus the SynchronizationContext to use; both go
		/// to IDT_Device unchanged.
		/// </summary>
		public static void setCallback(IntPtr my_Callback, SynchronizationContext context)
		{
			IDT_Device.setCallback (my_Callback, context);
		}

		public static string SDK_Version()
		{
			return IDT_Device.SDK_Version();
		}
				
		public RETURN_CODE device_retrieveAIDList(ref byte[][] response, string ident = "")
		{
			return IDT_Device.SharedController.device_retrieveAIDList(ref response, ident);
		}

		/// <summary>
		/// cmd and calcLRC are forwarded as given; this wrapper neither builds nor checks the
		/// command string.
		/// </summary>
		public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response, string ident = "")  
		{
			return IDT_Device.SharedController.device_sendDataCommand(cmd, calcLRC, ref response, ident);
		}

		/// <summary>
		/// The _ext form adds a per-call timeout and a noResponse flag, forwarded after the
		/// response buffer in that order.
		/// </summary>
		public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse, string ident = "")  
		{
			return IDT_Device.SharedController.device_sendDataCommand_ext(cmd, calcLRC, ref response, timeout, noResponse, ident);
		}

		
		public RETURN_CODE device_getFirmwareVersion(ref string response, string ident = "")  
		{
			return IDT_Device.SharedController.device_getFirmwareVersion(ref response, ident);
		}

		public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record, string ident = "")
		{
			return IDT_Device.SharedController.device_getMerchantRecord(index, ref record, ident);
		}

		public RETURN_CODE device_setPIPMode(int mode, string ident = "")
		{
			
			// ident is passed by ref, but it is this method's own parameter, so any value
			// IDT_Device writes into it is lost when the method returns and never reaches the
			// caller.
			return IDT_Device.SharedController.device_setPIPMode(mode, ref ident);
		}

		public RETURN_CODE device_getPIPMode(ref int mode, string ident = "")
		{

			return IDT_Device.SharedController.device_getPIPMode(ref mode, ident);
		}

		/// <summary>
		/// Both flags and both ref outputs go straight to IDT_Device. Because keys is ref,
		/// IDT_Device can replace the caller's dictionary object rather than only fill it.
		/// </summary>
		public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
		{
			return IDT_Device.SharedController.device_getRKIStatus(isProd, isMultiKey, ref status, ref keys,  ident);
		}

		/// <summary>
		/// Same forwarding as device_getRKIStatus, without the isProd flag.
		/// </summary>
		public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys, string ident = "")
		{
			return IDT_Device.SharedController.device_getAnyRKIStatus(isMultiKey, ref status, ref keys,  ident);
		}

		public RETURN_CODE device_getTransactionResults(ref IDTTransactionData results, string ident = "")
		{
			return IDT_Device.SharedController.device_getTransactionResults(ref results, ident);
		}

		public RETURN_CODE device_pingDevice(string ident = "")
		{
			return IDT_Device.SharedController.device_pingDevice(ident);
		}

		public RETURN_CODE device_controlUserInterface(byte[] values, string ident = "")
		{
			return IDT_Device.SharedController.device_controlUserInterface(values, ident);
		}

		public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "")
		{
			return IDT_Device.SharedController.device_sendVivoCommandP2(command, subCommand, data, ref response, ident);
		}

		public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
		{
			return IDT_Device.SharedController.device_sendVivoCommandP2_ext(command, subCommand, data, ref response, timeout, noResponse, ident);
		}

		/*-- DEVICE FUNCTIONS ABOVE -- NFC FUNCTIONS BELOW --*/
		public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response, string ident = "")
		{
			return IDT_Device.SharedController.ctls_retrieveAIDList(ref response, ident);
		}

		public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response, string ident = "")
		{
			return IDT_Device.SharedController.ctls_getAllConfigurationGroups(ref response, ident);
		}

		public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv, string ident = "")
		{
			return IDT_Device.SharedController.ctls_retrieveApplicationData(AID, ref tlv, ident);
		}

		public RETURN_CODE ctls_removeApplicationData(byte[] AID, string ident = "")
		{
			return IDT_Device.SharedController.ctls_removeApplicationData(AID, ident);
		}

		public RETURN_CODE ctls_setApplicationData(byte[] tlv, string ident = "")
		{
			return IDT_Device.SharedController.ctls_setApplicationData(tlv, ident);
		}

		public RETURN_CODE ctls_setDefaultConfiguration( string ident = "")
		{
			return IDT_Device.SharedController.ctls_setDefaultConfiguration(ident);
		}

		public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv, string ident = "")
		{
			return IDT_Device.SharedController.ctls_setConfigurationGroup(tlv,  ident);
		}

		public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv, string ident = "")
		{
			return IDT_Device.SharedController.ctls_retrieveTerminalData(ref tlv, ident);
		}

		public RETURN_CODE ctls_setTerminalData(byte[] tlv, string ident = "")
		{
			return IDT_Device.SharedController.ctls_setTerminalData(tlv,  ident);
		}

		public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, string ident = "")
		{
			return IDT_Device.SharedController.ctls_trySetTerminalData(tlv, ref rejectedTLV, ref convertedTLV, ident);
		}

		public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv, string ident = "")
		{
			return IDT_Device.SharedController.ctls_getConfigurationGroup(group, ref tlv, ident);
		}

		public RETURN_CODE ctls_removeConfigurationGroup(int group, string ident = "")
		{
			return IDT_Device.SharedController.ctls_removeConfigurationGroup(group, ident);
		}

		/// <summary>
		/// Routed to IDT_Device.ctls_startTransaction rather than a device_ method. options,
		/// isFastEMV and transMode are not passed on, and the two booleans after tags are always
		/// false.
		/// </summary>
		public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options = null, bool isFastEMV = false,
		   int transMode = 0,
		   string ident = "")
        {
			return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false,
			         false,
			         ident);
        }
		/// <summary>
		/// Routed to ctls_activateTransaction. options is not passed on, the boolean after tags is
		/// always false, and isFastEMV is forwarded.
		/// </summary>
		public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, byte[] options = null, bool isFastEMV = false, string ident = "")
        {
			return IDT_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }

		/// <summary>
		/// forceOnline and isFastEMV are accepted but not forwarded. For example,
		/// ctls_startTransaction(1.00, 0, 2, 0, 30, tags, true, true) reaches IDT_Device with
		/// false, false in those two places.
		/// </summary>
		public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline = false,
		        bool isFastEMV = false,
		         string ident = "")
        {
			return IDT_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, false, 
			   false,
			   ident);
        }

		public RETURN_CODE ctls_updateBalance(byte statusCode, byte[] authCode, byte[] date, byte[] time, string ident = "")
        {
			return IDT_Device.SharedController.ctls_updateBalance(statusCode, authCode, date, time, ident);
        }

		/// <summary>
		/// Only isFastEMV is forwarded; forceOnline is replaced by false whatever the caller
		/// passes.
		/// </summary>
		public RETURN_CODE ctls_activateTransaction(int timeout, byte[] tags, bool forceOnline = false, bool isFastEMV = false, string ident = "")
        {
			return IDT_Device.SharedController.ctls_activateTransaction(timeout, tags, false, isFastEMV, ident);
        }
		/// <summary>
		/// The cancel goes to IDT_Device for the given ident; this class tracks no transaction
		/// state of its own.
		/// </summary>
		public RETURN_CODE ctls_cancelTransaction(string ident = "")
        {
			return IDT_Device.SharedController.ctls_cancelTransaction(ident);
        }


		public RETURN_CODE device_setBurstMode(byte mode, string ident = "")
		{
			return IDT_Device.SharedController.device_setBurstMode(mode, ident);
		}

		public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL, string ident = "")
		{
			return IDT_Device.SharedController.device_setMerchantRecord(index, enabled, merchantID, merchantURL, ident);
		}

		public RETURN_CODE device_pollForToken(byte seconds, ref byte card, ref byte[] serialNumber, string ident = "")
		{
			return IDT_Device.SharedController.device_pollForToken(seconds, ref card, ref serialNumber, ident);
		}

		public RETURN_CODE device_setPollMode(byte mode, string ident = "")
		{
			return IDT_Device.SharedController.device_setPollMode(mode, ident);
		}

		/// <summary>
		/// Appends a fixed false after ident that callers of this wrapper cannot change.
		/// </summary>
		public RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, string ident = "")
		{
			return IDT_Device.SharedController.device_updateDeviceFirmware(firmwareData, ident, false);
		}

		public RETURN_CODE device_enablePassThrough(bool enablePassThrough, string ident = "")
		{
			return IDT_Device.SharedController.device_enablePassThrough(enablePassThrough, ident);
		}

		/// <summary>
		/// Static text lookup in DisplayMessages by language and message identifier. The two lines
		/// come back through ref, and no device call is made.
		/// </summary>
		public static void lcd_retrieveMessage(DisplayMessages.DISPLAY_MESSAGE_LANGUAGE lang,
			DisplayMessages.DISPLAY_MESSAGE_IDENTIFIER id, ref string line1, ref string line2)
		{
			DisplayMessages.retrieveMessage(lang, id, ref line1, ref line2);
		}

		public RETURN_CODE ctls_nfcCommand(byte[] nfcCmdPkt, ref byte[] response, string ident = "")
		{
			return IDT_Device.SharedController.ctls_nfcCommand(nfcCmdPkt, ref response, ident);
		}

		public RETURN_CODE felica_requestService(byte[] nodeCode, ref byte[] response, string ident = "")
		{
			return IDT_Device.SharedController.felica_requestService(nodeCode, ref response, ident);
		}

		/// <summary>
		/// isForeground is forwarded; the three trailing arguments are fixed at false, null and
		/// false.
		/// </summary>
		public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, string ident = "", bool isForeground = false)
		{
			return IDT_Device.SharedController.device_updateFirmwareFromZip(zipfile, ident, isForeground, false, null, false);
		}

		/// <summary>
		/// filename, operation type, matchFW, ident and isForeground are passed in the same order
		/// as received.
		/// </summary>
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
			// json is filled through ref by IDT_Device; this wrapper does no parsing of it.
			return IDT_Device.SharedController.device_getConfigurationFromMemory(ref json, ident);
		}

        /// <summary>
        /// performOnForeground is forwarded as given, with no fixed extra arguments added.
        /// </summary>
        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, string ident = "", bool performOnForeground = false)
        {
            return IDT_Device.SharedController.device_RemoteKeyInjection(type, keyName, ident, performOnForeground);
        }

    }
}
