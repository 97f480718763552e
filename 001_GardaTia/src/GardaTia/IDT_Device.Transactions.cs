/*
 * Forwards PIN, key, EMV, contactless, LCD, MSR, LED, log and raw-command requests to per-reader
 * helper objects chosen by the ident string. When isZSDK is set, a few calls instead pack their
 * arguments into an object array for invokeZSDKMethod, using the comm object's zmqDevice. Most
 * wrappers follow one order: look up the helper, return RETURN_CODE_UNSUPPORTED_COMMAND if it is
 * null, return the status code if a status check fails, and otherwise delegate. Start and activate
 * calls also reset state on the MilaRexComm from Profile.getComm(ident): cleared arrays, _lastSP
 * and the stored __ transaction fields. The emv_* flag setters write straight onto that comm
 * object.
 */
#region Header

using Newtonsoft.Json;
using System;
using System.IO.Ports;
using System.ServiceModel.Channels;
using System.Net.WebSockets;
using System.Security;

namespace GardaTia
{
    public sealed partial class IDT_Device
    {
        /// <summary>
        /// The result is the PIN helper's own return code. The two gates run first: a missing
        /// helper for ident gives RETURN_CODE_UNSUPPORTED_COMMAND, and a non-success status on the
        /// helper's comm is returned as is. isAES defaults to false and is passed through
        /// unchanged.
        /// </summary>
        public RETURN_CODE pin_getEncryptedPIN(int keyType, string PAN, string message, int timeout, bool isAES = false,string ident="")
        {
            MilaRex_pin _pin=get_pin(ident);
            if (_pin == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_pin.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _pin.comm.checkSDKStatus();
            }

            return _pin.pin_getEncryptedPIN(keyType, PAN, message, timeout,isAES);
        }
        /// <summary>
        /// status is a ref array that only the helper fills. On either early return the caller's
        /// array is left exactly as it was passed in.
        /// </summary>
        public RETURN_CODE device_getKeyStatus(ref byte[] status,string ident="")
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            // The gate tests the helper's own comm, but the code returned on failure comes from
            // Profile.getComm(ident). The other device_* wrappers in this file that make a status
            // check use the same pairing.
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }

            return _device.device_getKeyStatus(ref status);
        }
        /// <summary>
        /// Uses the same lookup and gates as device_getKeyStatus. It differs only in the helper
        /// method it delegates to, device_getKeyStatus_new.
        /// </summary>
        public RETURN_CODE device_getKeyStatus_new(ref byte[] status, string ident = "")
        {
            MilaRex_device _device = get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {                
                return Profile.getComm(ident).checkSDKStatus();
            }

            return _device.device_getKeyStatus_new(ref status);
        }
        /// <summary>
        /// This is a static setter with no status check. If no comm is registered for ident it
        /// returns silently, so the caller cannot tell whether the flag was stored.
        /// emv_autoAuthenticateRC reports that case as RETURN_CODE_NOT_ATTACHED.
        /// </summary>
        public static void     emv_autoAuthenticate( bool authenticate,string ident = "")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if(_dev==null)
            {
                return;
            }
             _dev._autoAuthenticate = authenticate;
        }
        /// <summary>
        /// This is the instance form of emv_autoAuthenticate. It returns RETURN_CODE_NOT_ATTACHED
        /// when Profile.getComm(ident) is null, and success once _autoAuthenticate is written. It
        /// makes no SDK status check.
        /// </summary>
        public RETURN_CODE     emv_autoAuthenticateRC(bool authenticate, string ident = "")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if(_dev==null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            _dev._autoAuthenticate=authenticate;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Assigns the tags array reference itself, not a copy. Later changes to the caller's array
        /// are therefore seen through _autoAuthenticateTags. A null tags argument replaces any
        /// earlier tag list with null.
        /// </summary>
        public static void     emv_autoAuthenticateTags(bool authenticate, byte[] tags,string ident="")
        {
            MilaRexComm _dev =Profile.getComm(ident);
            if(_dev==null)
            {
                return;
            }
            _dev._autoAuthenticate      = authenticate;
            _dev._autoAuthenticateTags  = tags;
        }

        /// <summary>
        /// Sets the same two fields as emv_autoAuthenticateTags, with the same by-reference storage
        /// of tags. The only difference is that a missing comm is reported as
        /// RETURN_CODE_NOT_ATTACHED.
        /// </summary>
        public RETURN_CODE     emv_autoAuthenticateTagsRC(bool authenticate, byte[] tags, string ident = "")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if(_dev==null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            _dev._autoAuthenticate = authenticate;
            _dev._autoAuthenticateTags = tags;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Writes _allowFallback on the comm for ident. A missing comm ends the call without any
        /// signal, and no status check is made.
        /// </summary>
        public static void     emv_allowFallback(bool allow,string ident="")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if(_dev==null)
            {
                return;
            }
            _dev._allowFallback = allow;
        }
        /// <summary>
        /// This is the reporting form of emv_allowFallback: RETURN_CODE_NOT_ATTACHED when there is
        /// no comm, and success after the flag is set.
        /// </summary>
        public  RETURN_CODE     emv_allowFallbackRC(bool allow, string ident = "")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if(_dev==null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            _dev._allowFallback = allow;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Stores _forceOnline on the comm. This is separate from the forceOnline argument of
        /// emv_startTransactionCB and emv_activateTransaction, which is handed straight to the EMV
        /// helper.
        /// </summary>
        public static void emv_forceOnline(bool allow, string ident = "")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if (_dev == null)
            {
                return;
            }
            _dev._forceOnline = allow;
        }
        /// <summary>
        /// This is the reporting form of emv_forceOnline. As with the other RC setters, a null comm
        /// gives RETURN_CODE_NOT_ATTACHED and nothing is written.
        /// </summary>
        public  RETURN_CODE     emv_forceOnlineRC(bool allow, string ident = "")
        {
            MilaRexComm _dev = Profile.getComm(ident);
            if(_dev==null)
            {
                return RETURN_CODE.RETURN_CODE_NOT_ATTACHED;
            }
            _dev._forceOnline = allow;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }        
        /// <summary>
        /// Two gates must both report success before the default configuration is sent. The first
        /// is the contactless helper's comm status; the second is this class's
        /// checkSDKStatus(ident). The first failing one decides the returned code.
        /// </summary>
        public RETURN_CODE ctls_setDefaultConfiguration(string ident="")
        {

            MilaRex_ctls _ctls=get_ctls(ident);
            if (_ctls == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_ctls.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _ctls.comm.checkSDKStatus();
            }
            if (checkSDKStatus(ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return checkSDKStatus(ident);
            }
            return _ctls.ctls_setDefaultConfiguration();
        }
        /// <summary>
        /// Takes the same two status gates as ctls_setDefaultConfiguration before result and
        /// pinblock are handed to the EMV helper.
        /// </summary>
        public RETURN_CODE emv_continueTransactionForCV(int result, byte[] pinblock, string ident = "") 
        {

            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }


            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _emv.comm.checkSDKStatus();
            }
            if (checkSDKStatus(ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return checkSDKStatus(ident);
            }
            return _emv.emv_continueTransactionForCV(result, pinblock);

        }
        /// <summary>
        /// Has two routes. With isZSDK set, no EMV helper is looked up: the comm and its zmqDevice
        /// must exist and pass checkSDKStatus(true), and the request goes to
        /// device_startTransaction on MilaRex_device_zmq. Otherwise the EMV helper is used, and
        /// only the class-level checkSDKStatus(ident) gate is applied.
        /// </summary>
        public RETURN_CODE emv_startTransactionCB(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, CallBackIP callback, bool  isFastEMV = false, string ident = "")
        {
            if (isZSDK)
            {
                MilaRexComm _dev = Profile.getComm(ident);
                if(_dev == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.zmqDevice == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.checkSDKStatus(true) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return _dev.checkSDKStatus(true);
                // The array keeps the order used by device_startTransactionCB: amount, amtOther,
                // exponent, type, timeout, tags, options (null here), isFastEMV, transMode (0
                // here), callback, ident, a constant (5 here) and zmqDevice. forceOnline is not in
                // the array, so it takes effect only on the non-ZSDK route.
                object[] parameters = { amount, amtOther, exponent, type, timeout, tags, null, isFastEMV, 0, callback, ident, 5, _dev.zmqDevice };
                return invokeZSDKMethod("MilaRex_device_zmq", false,"device_startTransaction", ref parameters);
            }
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (checkSDKStatus(ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return checkSDKStatus(ident);
            }
            // Arrays are cleared and _lastSP is set to 2 before the helper starts.
            // msr_startMSRSwipe_ext sets the same field to 1 for its swipe.
            setclearArrays(true);
            Profile.getComm(ident)._lastSP = 2;
            return _emv.emv_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline, isFastEMV, callback);
        }
        /// <summary>
        /// This is the form without a callback. It passes null as the CallBackIP, so neither route
        /// receives a callback.
        /// </summary>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline,bool isFastEMV=false,string ident="")
        {
            return emv_startTransactionCB(amount, amtOther, exponent, type, timeout, tags, forceOnline, null,isFastEMV, ident);
        }
        /// <summary>
        /// Has no ZSDK route. Unlike emv_startTransactionCB, it gates on both the helper's comm
        /// status and the class-level status before touching the comm.
        /// </summary>
        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV = false, string ident = "")
        {

            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _emv.comm.checkSDKStatus();
            }

            MilaRexComm _dev=Profile.getComm(ident);
            if (checkSDKStatus(ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return checkSDKStatus(ident);
            }
            // Here resetUSB runs before setclearArrays. device_startTransactionCB instead clears
            // arrays on both sides of resetUSB.
            _dev.resetUSB();
            setclearArrays(true);
            _dev._lastSP = 2;
            return _emv.emv_activateTransaction(timeout, tags, forceOnline, isFastEMV);
        }
        /// <summary>
        /// This is the general start call; the ZSDK, plain-swipe and callback-free wrappers all end
        /// up here or at its zmq counterpart. On the local route it checks status, cancels any
        /// running EMV transaction, resets the comm and stores the request on it, and then calls
        /// the device helper.
        /// </summary>
        public RETURN_CODE device_startTransactionCB(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options, CallBackIP callback,string ident="",bool isFastEMV=false, int transMode = 0)
        {
            MilaRexComm _dev;
            if (isZSDK)
            {
                _dev = Profile.getComm(ident);
                if(_dev == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.zmqDevice == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.checkSDKStatus(true) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return _dev.checkSDKStatus(true);
                // The array has the same layout as in emv_startTransactionCB. It differs by
                // passing the caller's options and transMode and the constant 7, and it invokes
                // the same method name.
                object[] parameters = { amount, amtOther, exponent, type, timeout, tags, options, isFastEMV, transMode, callback, ident, 7, _dev.zmqDevice };
                return invokeZSDKMethod("MilaRex_device_zmq", false,"device_startTransaction", ref parameters);
            }
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            _dev = Profile.getComm(ident);
            // If an EMV transaction is still running, it is cancelled first. _cancelEMV and
            // bypassCheck are set on the comm, device_cancelTransaction is sent, and
            // Common.pause(1000) waits before the status is read again. If the status still is not
            // success after that, the start is refused with that code.
            if (checkSDKStatus(ident) == RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV)
            {
                _dev._cancelEMV = true;
                _dev.bypassCheck = true;

                _device.device_cancelTransaction();
                Common.pause(1000);
            }
            if (checkSDKStatus(ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return checkSDKStatus(ident);
            }
            // setclearArrays(true) is called both before and after resetUSB, so the arrays are
            // cleared on each side of the reset.
            setclearArrays(true);
            _dev.resetUSB();
            setclearArrays(true);
            // The arguments are stored on the comm, with __fallbackEMV forced to true. These
            // fields outlive this call and hold the values of the most recent start.
            _dev.__amount= amount;
            _dev.__amtOther= amtOther;
            _dev.__exponent= exponent;
            _dev.__type=type;
            _dev.__timeout= timeout;
            _dev.__fallbackEMV=true;
            _dev.__isFastEMV=  isFastEMV;

            // Tags and options are copied into new arrays, so later changes to the caller's arrays
            // do not alter the stored ones. A null argument leaves the previously stored __tags or
            // __options in place. For example, a start with tags {0x9F,0x02} followed by a start
            // with null tags still holds those two bytes.
            if (tags != null)
            {
                _dev.__tags = new byte[tags.Length];
                System.Array.Copy(tags, _dev.__tags, tags.Length);
            }
            if (options != null)
            {
                _dev.__options = new byte[options.Length];
                System.Array.Copy(options, _dev.__options, options.Length);
            }
            return _device.device_startTransaction(amount, amtOther, exponent, type, timeout, tags, options, isFastEMV, transMode, callback);
        }
        /// <summary>
        /// This is the form without a callback. Note the argument order: ident comes last here, but
        /// sits before isFastEMV and transMode in device_startTransactionCB.
        /// </summary>
        public RETURN_CODE device_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, byte[] options, bool isFastEMV = false, int transMode = 0, string ident = "")
        {
            return device_startTransactionCB(amount, amtOther, exponent, type, timeout, tags, options, null,ident,isFastEMV,transMode);
        }
        /// <summary>
        /// Uses the same busy-EMV cancel-and-recheck as device_startTransactionCB, then chooses a
        /// path by device type.
        /// </summary>
        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, byte[] options, bool isFastEMV = false,string ident="")
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            MilaRexComm _dev = Profile.getComm(ident);
            if (checkSDKStatus(ident) == RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV)
            {
                _dev._cancelEMV = true;
                _dev.bypassCheck = true;

                _device.device_cancelTransaction();
                Common.pause(1000);
            }
            if (checkSDKStatus(ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return checkSDKStatus(ident);
            }
            // For the QuickChip device type, the request goes to ctls_activateTransaction with
            // forceOnline false. options is not passed on, and no arrays are cleared and no comm
            // fields are stored on this path.
            if (getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_QUICKCHIP_25096_QA)
            {

                return ctls_activateTransaction(timeout, tags, false,isFastEMV,ident);

            }
            setclearArrays(true);
            _dev.resetUSB();
            setclearArrays(true);
            // Only __timeout, __fallbackEMV and __tags are written. Amount, type and the other __
            // fields keep the values from the last start call.
            _dev.__timeout = timeout;
            _dev.__fallbackEMV = true;
            // Follows the same copy rule as device_startTransactionCB: null tags leave the
            // previous __tags untouched.
            if (tags != null)
            {
                _dev.__tags = new byte[tags.Length];
                System.Array.Copy(tags, _dev.__tags, tags.Length);
            }
            return _device.device_activateTransaction(timeout, tags, options, isFastEMV);
        }
        /// <summary>
        /// Returns void and makes no status check. A missing helper is ignored without any signal.
        /// </summary>
        public void device_listenForCardRemoval(string ident="")
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return;
            }
            _device.device_listenForCardRemoval();
        }
        /// <summary>
        /// KCV is passed straight to the EMV helper. Only the helper's comm status is checked, not
        /// the class-level status.
        /// </summary>
        public RETURN_CODE emv_verifyDUKPTLoaded(byte[] KCV, string ident = "") 
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {

                return _emv.comm.checkSDKStatus();
            }
            return _emv.emv_verifyDUKPTLoaded(KCV);
        }

        /// <summary>
        /// timeout is a byte, so values range from 0 to 255. It reaches the LCD helper unchanged
        /// after the usual two gates.
        /// </summary>
        public RETURN_CODE lcd_getInputEvent(byte timeout, string ident = "")
        {
            MilaRex_lcd _lcd = get_lcd(ident);
            if (_lcd == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_lcd.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _lcd.comm.checkSDKStatus();
            }
            return _lcd.lcd_getInputEvent(timeout);


        }
        /// <summary>
        /// The callbackResponse* methods make only the null-helper check and no status check. A
        /// reply is forwarded whatever checkSDKStatus would report at that moment.
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, byte selection, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return _emv.emv_callbackResponseLCD(type, selection);


        }
        /// <summary>
        /// Forwards the PIN reply mode, KSN and PIN arrays to the EMV helper, with only the
        /// null-helper gate.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return _emv.emv_callbackResponsePIN(type, KSN, PIN);


        }
        /// <summary>
        /// Passes the KSN array to the EMV helper after only the null-helper check, as the other
        /// callbackResponse* methods do.
        /// </summary>
        public RETURN_CODE emv_callbackResponseKSN(byte[] KSN, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return _emv.emv_callbackResponseKSN(KSN);


        }
        /// <summary>
        /// Has the same shape as emv_callbackResponsePIN, but delegates to the helper's _ETC
        /// variant.
        /// </summary>
        public RETURN_CODE emv_callbackResponsePIN_ETC(EMV_PIN_MODE type, byte[] KSN, byte[] PIN, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return _emv.emv_callbackResponsePIN_ETC(type, KSN, PIN);


        }
        /// <summary>
        /// key is a ref array filled only by the helper. On the unsupported or status-failure path
        /// it comes back unchanged.
        /// </summary>
        public RETURN_CODE emv_generateDUKPT(byte[] cert, byte[] signature, ref byte[] key, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _emv.comm.checkSDKStatus();
            }
            return _emv.emv_generateDUKPT(cert, signature, ref key);


        }
        /// <summary>
        /// All three ref arrays stay as the caller passed them when the method returns early. They
        /// are written only when the helper runs.
        /// </summary>
        public RETURN_CODE emv_exchangeCerts(ref byte[] cert, ref byte[] nonce, ref byte[] signature, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _emv.comm.checkSDKStatus();
            }
            return _emv.emv_exchangeCerts(ref cert, ref nonce, ref signature);


        }
        /// <summary>
        /// Forwards the MSR bytes with only the null-helper gate, as the other callbackResponse*
        /// methods do.
        /// </summary>
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return _emv.emv_callbackResponseMSR(MSR);
        }
        /// <summary>
        /// setclearArrays(true) runs after the comm status gate and before the helper call, as in
        /// the start methods. updatedTLV and callback are passed through unchanged.
        /// </summary>
        public RETURN_CODE emv_authenticateTransactionCB(byte[] updatedTLV, CallBackIP callback, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _emv.comm.checkSDKStatus();
            }
            setclearArrays(true);

            return _emv.emv_authenticateTransaction(updatedTLV, callback);
        }

        /// <summary>
        /// This is the form without a callback: it supplies null for the CallBackIP.
        /// </summary>
        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV,string ident="")
        {
            return emv_authenticateTransactionCB(updatedTLV,null,ident);
        }

        /// <summary>
        /// The result arrays are cleared before the helper receives commError, authCode, iad,
        /// tlvScripts and tlv. The callback goes along with them.
        /// </summary>
        public RETURN_CODE emv_completeTransactionCB(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, CallBackIP callback, string ident = "")
        {
            MilaRex_emv _emv=get_emv(ident);
            if (_emv == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_emv.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _emv.comm.checkSDKStatus();
            }
            setclearArrays(true);

            return _emv.emv_completeTransaction(commError, authCode,iad,tlvScripts,tlv, callback);
        }
        /// <summary>
        /// This is the form without a callback, delegating to emv_completeTransactionCB with a null
        /// CallBackIP.
        /// </summary>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, string ident = "")
        {
            return emv_completeTransactionCB(commError, authCode, iad, tlvScripts, tlv,null,ident);
        }
        /// <summary>
        /// The DeviceLogCallback is handed to the device helper, which receives the log data.
        /// </summary>
        public RETURN_CODE device_logRead(DeviceLogCallback callback, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_logRead(callback);
        }
        public RETURN_CODE device_logClear(string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_logClear();
        }
        /// <summary>
        /// Enables or disables logging through the helper after the usual device gates. It does not
        /// touch any comm fields.
        /// </summary>
        public RETURN_CODE device_logEnable(bool enable, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_logEnable(enable);
        }
        public RETURN_CODE device_extendedErrorCondition(bool enable,string ident="")
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_extendedErrorCondition(enable);
        }
        /// <summary>
        /// mode is passed through as a single byte; the helper decides what it does.
        /// </summary>
        public RETURN_CODE device_setQuickChipHIDMode(byte mode, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_setQuickChipHIDMode(mode);
        }
        /// <summary>
        /// On the ZSDK route the array holds only zmqDevice. The same three gates as the other ZSDK
        /// paths apply: comm present, zmqDevice present, and checkSDKStatus(true) successful.
        /// </summary>
        public RETURN_CODE device_pingDevice(string ident = "") 
        {
            if (isZSDK)
            {
                MilaRexComm _dev = Profile.getComm(ident);
                if(_dev == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.zmqDevice == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.checkSDKStatus(true) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return _dev.checkSDKStatus(true);
                object[] parameters = { _dev.zmqDevice };
                return invokeZSDKMethod("MilaRex_device_zmq", false,"device_pingDevice", ref parameters);
            }
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_pingDevice();
        }
        public RETURN_CODE device_pollCardReader(ref byte[] status, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            // For the Shuttle device type while the static MilaRexComm.inMSRLoop is set, the
            // device is not polled. Both status and the static cardStatus become six zero bytes,
            // and RETURN_CODE_SDK_BUSY_MSR is returned.
            if (_deviceType == IDT_DEVICE_Types.IDT_DEVICE_SHUTTLE_31313_UNIPROBE && MilaRexComm.inMSRLoop)
            {
                status = new byte[6];
                MilaRexComm.cardStatus = new byte[6];
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_MSR;
            }
            return _device.device_pollCardReader(ref status);
        }
        /// <summary>
        /// Checks status, then calls device_controlLED, which repeats the lookup and check. Both
        /// intervals are set to 0, not to controlLED's default of 500.
        /// </summary>
        public RETURN_CODE device_setLED(byte indexLED, byte control, string ident = "")
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return device_controlLED(indexLED, control, 0, 0,ident);
        }
        /// <summary>
        /// intervalOn and intervalOff default to 500 each and are passed to the helper unchanged.
        /// </summary>
        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500, string ident = "")
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_controlLED(indexLED, control, intervalOn, intervalOff);
        }
        public RETURN_CODE device_buzzer(string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_buzzer();
        }
        /// <summary>
        /// This is the only sendVivoCommand variant with a ZSDK route. On the local route, timeout
        /// and noResponse go to the helper along with the command bytes.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "")
        {
            if (isZSDK)
            {
                MilaRexComm _dev = Profile.getComm(ident);
                if(_dev == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.zmqDevice == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.checkSDKStatus(true) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return _dev.checkSDKStatus(true);
                // response sits at index 3 so that it can be read back after the call, because
                // invokeZSDKMethod takes the array by ref.
                object[] parameters = { command,subCommand,data,response,timeout,noResponse, _dev.zmqDevice };
                RETURN_CODE rResponse = invokeZSDKMethod("MilaRex_device_zmq", false,"device_sendVivoCommandP2_ext", ref parameters);
                // If the value at index 3 is not a byte array, the cast throws and the exception
                // is swallowed, leaving response as it was. A null at that index sets response to
                // null.
                try
                {
                    response=(byte[]) parameters[3];
                }
                catch
                {

                }
                return rResponse;
            }
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_sendVivoCommandP2_ext(command, subCommand, data, ref response,timeout,noResponse);
        }
        /// <summary>
        /// Has no ZSDK route, like the P3 and P4 forms. It is the plain form without timeout or
        /// noResponse.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") 
        {
            
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_sendVivoCommandP2(command, subCommand, data, ref response);
        }
        /// <summary>
        /// Like device_sendVivoCommandP2_ext, but with no ZSDK branch. It always goes through the
        /// device helper.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP4_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_sendVivoCommandP4_ext(command, subCommand, data, ref response, timeout, noResponse);
        }
        public RETURN_CODE device_sendVivoCommandP4(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_sendVivoCommandP4(command, subCommand, data, ref response);
        }
        public RETURN_CODE device_sendVivoCommandP3_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_sendVivoCommandP3_ext(command, subCommand, data, ref response, timeout, noResponse);
        }
        public RETURN_CODE device_sendVivoCommandP3(byte command, byte subCommand, byte[] data, ref byte[] response, string ident = "") 
        {
            MilaRex_device _device=get_device(ident);
            if (_device == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_device.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return Profile.getComm(ident).checkSDKStatus();
            }
            return _device.device_sendVivoCommandP3(command, subCommand, data, ref response);
        }

        /// <summary>
        /// ZIP, CSC, ADR and Mod10Check are passed through as flags. There is no ZSDK route, so
        /// keyed entry always uses the MSR helper.
        /// </summary>
        public RETURN_CODE msr_startKeyedTransaction(int timeout, bool ZIP, bool CSC, bool ADR, bool Mod10Check, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_startKeyedTransaction(timeout, ZIP, CSC, ADR, Mod10Check);
        }
        /// <summary>
        /// permits to start swipe transaction for MSR protocol.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public RETURN_CODE msr_startSwipeTransaction(int timeout, byte[] tlv, string ident = "")
        {
            // The ZSDK route reuses device_startTransaction with amount 0, amtOther 0, exponent 2
            // and type 0. The caller's tlv goes in the tags slot, with no options, no callback and
            // the constant 1.
            if (isZSDK)
            {
                MilaRexComm _dev = Profile.getComm(ident);
                if(_dev == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.zmqDevice == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.checkSDKStatus(true) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return _dev.checkSDKStatus(true);
                object[] parameters = { 0, 0, 2, 0, timeout, tlv, null, false, 0, null, ident, 1, _dev.zmqDevice };
                return invokeZSDKMethod("MilaRex_device_zmq", false,"device_startTransaction", ref parameters);
            }
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            // The local route makes only the MSR helper's comm status check. Unlike
            // msr_startMSRSwipe_ext, it neither clears arrays nor sets _lastSP.
            return _msr.msr_startSwipeTransaction(timeout, tlv);
        }
        public RETURN_CODE msr_resetTerminalData(string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_resetTerminalData();
        }
        /// <summary>
        /// Makes no status check, so the cancel is sent whatever state the comm reports.
        /// </summary>
        public RETURN_CODE msr_cancelTransaction(string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return _msr.msr_cancelTransaction();
        }
        /// <summary>
        /// This method is used to set combined tags, masked tags and terminal proprietary data.
        /// By default, the device will not mask any tags and send the default combined tags.
        /// This method must be called to revert the SDK configuration back to default in case this
        /// method has been called with other values by a previous application. 
        /// </summary>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE msr_setTerminalData(byte[] tlv, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _msr.comm.checkSDKStatus();
            }
            // The false second argument is a fixed value; callers cannot change it through this
            // wrapper.
            return _msr.msr_setTerminalData(tlv,false);

        }
        /// <summary>
        /// This method is used to set the MSR configuration of the SDK.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public RETURN_CODE msr_setConfiguration(byte[] config, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_setConfiguration(config);
        }
        /// <summary>
        /// This method is used to retrieve the current masked tags, combined tags, terminal
        /// proprietary data and field separator configurations of the SDK.
        /// </summary>
        /// <param name="config"></param>
        /// <returns></returns>
        public RETURN_CODE msr_getConfiguration(ref byte[] config, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _msr.comm.checkSDKStatus();
            }
            // config is a ref array filled by the helper. On either early return it is left as the
            // caller passed it.
            return _msr.msr_getConfiguration(ref config);
        }
        /// <summary>
        /// This method is used to retrieve terminal data following a transaction.
        /// </summary>
        /// <param name="tag"></param>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE msr_getTerminalData(byte[] tag, ref byte[] tlv, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {

                return _msr.comm.checkSDKStatus();
            }
            // tag selects what is read, and tlv receives the helper's output. tlv is unchanged on
            // the early returns.
            return _msr.msr_getTerminalData(tag, ref tlv);
        }
        /// <summary>
        /// permits to start MSR swipe transaction.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public RETURN_CODE msr_startMSRSwipe(int timeout, string ident = "")
        {
            if (isZSDK)
            {
                MilaRexComm _dev = Profile.getComm(ident);
                if(_dev == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.zmqDevice == null)
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                if(_dev.checkSDKStatus(true) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return _dev.checkSDKStatus(true);
                // This matches the array in msr_startSwipeTransaction, except that the tags slot
                // is null.
                object[] parameters = { 0, 0, 2, 0, timeout, null, null, false, 0, null, ident, 1, _dev.zmqDevice };
                return invokeZSDKMethod("MilaRex_device_zmq", false,"device_startTransaction", ref parameters);
            }
            MilaRex_msr _msr=get_msr(ident);
            if(_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if(_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            // Passes null for all three callbacks. Unlike msr_startMSRSwipe_ext, it does not set
            // _lastSP or clear arrays.
            return _msr.msr_startMSRSwipe(timeout, null, null, null);
        }
        /// <summary>
        /// ident has no default here because it comes before the optional callbacks, so callers
        /// must pass it explicitly. There is no ZSDK route.
        /// </summary>
        public RETURN_CODE msr_startMSRSwipe_ext(int timeout, string ident, SwipeCallback cb = null, TimeoutCallback tcb = null, FailureCallback decb = null)
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            // _lastSP becomes 1, then the arrays are cleared, and only after that does the swipe
            // start with the supplied callbacks.
            Profile.getComm(ident)._lastSP = 1;
            setclearArrays(true);
            return _msr.msr_startMSRSwipe(timeout, cb, tcb, decb);
        }

        /// <summary>
        /// isBufferMode and withNotification go to the helper unchanged. withNotification defaults
        /// to false.
        /// </summary>
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification = false, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_captureMode(isBufferMode, withNotification);
        }

        /// <summary>
        /// Turns the reader off through the MSR helper after the usual two gates. msr_enable is its
        /// counterpart.
        /// </summary>
        public RETURN_CODE msr_disable(string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_disable();
        }

        public RETURN_CODE msr_enable(string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_enable();
        }

        /// <summary>
        /// The three ref flags are written only by the helper. They keep the caller's values on
        /// either early return.
        /// </summary>
        public RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification, string ident = "")
        {
            MilaRex_msr _msr = get_msr(ident);
            if (_msr == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (_msr.comm.checkSDKStatus() != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return _msr.comm.checkSDKStatus();
            }
            return _msr.msr_getFunctionStatus(ref enable, ref isBufferMode, ref withNotification);
        }
    }
}
#endregion
