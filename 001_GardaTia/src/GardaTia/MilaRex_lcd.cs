/*
 * Turns display, audio, camera and input requests into command frames for the connected device and
 * interprets the replies. Each public method checks its arguments and asks the device-type flags
 * which frame format applies: grsiP2Command frames for VP8800 and NEO2, or hex-string frames built
 * with Common.getByteArray for L100, L80 and K100. A frame shorter than two bytes means no branch
 * matched the device, and the method returns invalid-parameter. Frames go out through
 * comm.processCommand; framed replies carry a status byte that Common.getIDGError converts, while
 * hex-string replies are judged by their first byte. The lazily resolved comm object is shared
 * state: several methods set its event flags, button dictionary or callbacks for other code to
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using GardaTia;

namespace GardaTia
{
    /// <summary>
    /// Each instance is tied to one device identifier; apart from the cached connection, its only
    /// per-instance state is clearFlag, which lcd_clearDisplay uses.
    /// </summary>
    public class MilaRex_lcd
    {
        /// <summary>
        /// Cached connection. It may hold a placeholder whose uninitialized flag is set, which the
        /// comm getter treats as a reason to look the device up again.
        /// </summary>
        private MilaRexComm _comm;
        /// <summary>
        /// Identifier passed to Profile.getComm on each lookup; nothing reassigns it after
        /// construction.
        /// </summary>
        private String _ident;

        #region //-----  setter & getter function -----//
        /// <summary>
        /// Only records the identifier. No connection is resolved until comm is first read, so the
        /// object can be built before the device is known to Profile.
        /// </summary>
        public MilaRex_lcd(String ident)
        {
            _ident = ident;
        }
        /// <summary>
        /// Every method in the class reaches the device through this property, so any access may
        /// trigger a fresh Profile lookup until a real connection is cached.
        /// </summary>
        public MilaRexComm comm { 
            get 
            {
                // A placeholder left by an earlier failed lookup is discarded here and the lookup
                // retried, so a device that appears later is picked up without rebuilding this
                // object.
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);

                // When Profile returns no connection, a new MilaRexComm marked uninitialized is
                // cached. The getter therefore does not return null, and because of the flag the
                // next access repeats the lookup.
                if (_comm == null) 
                { 
                    _comm = new MilaRexComm();
                    _comm.uninitialized = true;
                }

                return _comm; 
            }
            // Assigning null, or an object with uninitialized set, makes the next read go back to
            // Profile.getComm.
            set { _comm = value; }
        }
        #endregion
        /// <summary>
        /// These flags call getDeviceType on every read instead of caching it, so they follow the
        /// current connection. The command methods test them in a fixed order to pick a frame
        /// format.
        /// </summary>
        bool SPECTRUMPRO { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO ? true : false); } }
        /// <summary>
        /// Combines two device types. The plain type matches directly; the KB type counts only when
        /// comm.isKB is set and comm._isQCKB equals 1.
        /// </summary>
        bool AUGUSTA
        {
            get 
            {
                if (this.comm == null) { return false; }
                bool result = (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA);
                if (result == false && comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
                {
                    result = (comm.isKB && comm._isQCKB == 1);
                    if (result)
                    {
                        // Reading this property with a qualifying KB-type device sets
                        // comm.calcNextNGA as a side effect, so merely evaluating the flag changes
                        // connection state.
                        comm.calcNextNGA = true;
                    }
                }

                return result; 
            }
        }
        /// <summary>
        /// Needs both the KB device type and comm.isKB. A KB-type device without isKB matches
        /// neither this flag nor AUGUSTA.
        /// </summary>
        bool AUGUSTA_KB { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB && comm.isKB == true)? true : false); } }
        bool VP3300 { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300 ? true : false); } }
        /// <summary>
        /// A NEO2 device with L100 or L80 passthrough enabled is excluded here and reported by L100
        /// or L80 instead. Methods that test those flags first therefore send it hex-string frames
        /// rather than grsiP2Command frames.
        /// </summary>
        bool NEO2 { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled("") == false && comm.l80PassthroughEnabled("") == false) ? true : false); } }
        bool VP8800 { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800 ? true : false); } }
        bool UNIPAYI_V { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V ? true : false); } }
        /// <summary>
        /// True for any connection whose isKiosk() reports true, whatever getDeviceType returns.
        /// </summary>
        bool KIOSKIII { get { if (this.comm == null) { return false; } return ((comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII)? true : false); } }
        bool VENDIII { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII ? true : false); } }
        bool VENDI { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI ? true : false); } } //just VP3500
        bool UNIPAY { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY ? true : false); } }
        bool MINISMARTII { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII ? true : false); } }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this reads as an L100 device, or a NEO2 device with
        /// L100 passthrough enabled. L80 below has the same shape.
        /// </summary>
        bool L100 { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100 || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled("")) ? true : false); } }
        bool L80 { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80 || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled("")) ? true : false); } }
        bool K100 { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100 ? true : false); } }
        bool CM100 { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100) ? true : false); } }
        /// <summary>
        /// Group flag covering the SECUREMAG, BTMAG, UNIMAG and UNIMAG_PRO types, so it is also
        /// true whenever the individual BTMAG, UNIMAG or UNIMAG_PRO flag is.
        /// </summary>
        bool SECUREMAG { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO) ? true : false); } }
        bool SECUREKEY { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY) ? true : false); } }
        bool SREDKEY2 { get { if (this.comm == null) { return false; } return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2) ? true : false); } }
        bool BTPAY { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY ? true : false); } }
        bool BTMAG { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG ? true : false); } }
        bool UNIMAG { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG ? true : false); } }
        bool UNIMAG_PRO { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO ? true : false); } }
        bool TMS { get { if (this.comm == null) { return false; } return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS? true : false); } }

       
        /// <summary>
        /// Only the VP8800 branch builds a frame, with subcommand 0x08 to enable and 0x09 to
        /// disable. Other devices keep the one-byte placeholder and get invalid-parameter without
        /// anything being sent.
        /// </summary>
        public RETURN_CODE lcd_customDisplayMode(bool enable)
        {
            // One-byte seed passed by ref to processCommand, which can replace it. The checks
            // below test for null and for length before indexing into it.
            byte[] responseArr = new byte[1];
            // One-byte placeholder that also marks an unsupported device: the Length < 2 test
            // below catches it when no device branch assigned a frame.
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                dataToSend = Common.grsiP2Command(0x83, (byte)(enable ? 0x08 : 0x09));
            }
            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref responseArr, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // Reply status parsing used throughout the class. When byte 8 is 0x33 or 0x34, the
            // status byte moves from index 11 to index 12. For example, a 14-byte reply with byte
            // 8 = 0x34 and byte 12 = 0 counts as success.
            int responseOffset = 0;
            if (responseArr != null && responseArr.Length > 8 && (responseArr[8] == 0x33 || responseArr[8] == 0x34))
            {
                responseOffset = 1;
            }

            // A null reply, or one of 12 bytes or fewer, skips the check and counts as success.
            // Otherwise a non-zero status becomes a RETURN_CODE through Common.getIDGError, using
            // byte 9 and the status byte. With offset 1 the read index is 12, which the Length >
            // 12 guard keeps in range.
            if (responseArr != null && responseArr.Length > 12 && responseArr[11 + responseOffset] != 0)
            {
                return Common.getIDGError(responseArr[9], responseArr[11 + responseOffset]);
            }
            else
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }



        /// <summary>
        /// VP8800-only request with subcommand 0x0C and no payload. The method returns
        /// processCommand's code unless the reply carries a non-zero status.
        /// </summary>
        public RETURN_CODE lcd_clearInputEvents()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                dataToSend = Common.grsiP2Command(0x83, 0x0C);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            return retCode;
        }

        /// <summary>
        /// Sends the timeout as a one-byte payload to a VP8800 device, then sets comm.getEvent.
        /// When the reply is long enough, it also hands the reply to comm.parse.
        /// </summary>
        public RETURN_CODE lcd_getInputEvent(byte timeout)
        {
            // Values 0 to 3 are raised to 4, so lcd_getInputEvent(0) sends 4; larger values are
            // sent unchanged as one byte.
            if (timeout < 4)
            {
                timeout = 4;
            }

            // Seed for the reply buffer. processCommand can replace it through ref, and the null
            // and empty checks below handle what comes back.
            byte[] response = new byte[] { timeout };
            byte[] dataToSend = new byte[] { timeout };
            byte[] cmdCode = new byte[1];

            bool responseRequired = false;

            if (VP8800)
            {
                cmdCode = Common.grsiP2Command(0x83, 0x06, dataToSend);
            }

            // responseRequired is true before the call whatever the device, and processCommand
            // receives it as its fifth argument, together with 1000.
            responseRequired = true;

            if (cmdCode.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(cmdCode, ref response, true, 1000, responseRequired);
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS && responseRequired == true)
            {
                // A successful call with no reply data sets getEvent on the connection and returns
                // success without parsing anything.
                if (response == null || response.Length == 0)
                {
                    if (comm != null)
                        comm.getEvent = true;
                    // process incoming event
                    return retCode;
                }
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            // getEvent is also set on this path, before parsing, so the flag is raised whether or
            // not the reply is long enough to parse.
            if (comm != null)
                comm.getEvent = true;
            // Only replies longer than 24 bytes go to comm.parse.processReceivedData, which
            // receives the device type along with the raw reply.
            if ((response.Length) > 24)
            {
                if (comm != null)
                {
                    comm.parse.processReceivedData(comm.getDeviceType(), response);
                }
            }
            return retCode;
        }
        /// <summary>
        /// Sends a signature-capture request and returns success as soon as processCommand
        /// succeeds. Unlike most methods here, it does not examine the reply's status byte.
        /// </summary>
        public RETURN_CODE lcd_captureSignature(int timeout, int format)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                // The format must be 1, 2 or 3, and only the VP8800 branch checks it.
                if (format < 1 || format > 3)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                // Both values are cut to one byte, so a timeout above 255 wraps: 300 is sent as 44
                // (300 − 256).
                dataToSend = Common.grsiP2Command(0x83, 0x02, new byte[] { (byte)timeout, (byte)format });
            }
            // This is stored on the connection before the device check, so comm._timeout changes
            // even when the method then returns invalid-parameter for an unsupported device.
            comm._timeout = timeout;
            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // sigEvent is raised before the command is sent and stays set if processCommand fails.
            comm.sigEvent = true;
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 2000, false, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// NEO2 only. Sends the source and clone names as consecutive zero-terminated ASCII strings
        /// and returns the new ID taken from the reply.
        /// </summary>
        public RETURN_CODE lcd_cloneScreen(String screenName, String cloneName, ref UInt16 cloneID)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (screenName == null || screenName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                // Each name takes one byte per character plus a terminator: "Main" and "Copy" give
                // a 10-byte payload laid out as Main\0Copy\0.
                byte[] totarr = new byte[screenName.Length + 1 + cloneName.Length + 1];
                int indx = 0;
                byte[] intarr = convertCString(screenName);
                Array.Copy(intarr, totarr, intarr.Length);
                indx += intarr.Length;
                intarr = convertCString(cloneName);
                Array.Copy(intarr, 0, totarr, indx, intarr.Length);
                dataToSend = Common.grsiP2Command(0x61, 0x0D, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 15)
            {
                // The ID is big-endian at the fixed indexes 14 and 15 and is not shifted by
                // responseOffset; bytes 0x01 0x02 give 258. A shorter reply leaves cloneID as the
                // caller passed it.
                cloneID = (UInt16)(response[14] * 256 + (int)response[15]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// NEO2 only. The name must be 1–29 characters and is sent as a single zero-terminated
        /// ASCII string with subcommand 0x50.
        /// </summary>
        public RETURN_CODE lcd_startScreenSaver(String name)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (name == null || name.Length == 0 || name.Length > 29)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                byte[] totarr = new byte[name.Length + 1];
                byte[] intarr = convertCString(name);
                Array.Copy(intarr, totarr, intarr.Length);
                dataToSend = Common.grsiP2Command(0x61, 0x50, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// On NEO2 devices, a volume of 0–20 is sent as one byte with subcommand 0x32.
        /// </summary>
        public RETURN_CODE lcd_setAudioVolume(int volume)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (volume < 0 || volume > 20)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x32, new byte[] { (byte)volume });
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            // A device that answers unsupported-command is reported as success, and the status
            // check below then runs on whatever reply came back.
            if (retCode == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }


            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return retCode;
        }
        /// <summary>
        /// Reads the volume using the same subcommand, 0x32, as lcd_setAudioVolume, but with no
        /// payload.
        /// </summary>
        public RETURN_CODE lcd_getAudioVolume(ref int volume)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            // The incoming value of the ref argument is range-checked, so the caller must pass a
            // value in 0–20 (for example 0) or the call returns before anything is sent.
            if (volume < 0 || volume > 20)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x32);
            }
            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            // As in lcd_setAudioVolume, unsupported-command becomes success. In that case volume
            // keeps its incoming value unless the reply is long enough to supply one.
            if (retCode == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            if (response != null && response.Length > 14)
            {
                // The volume is the single byte at index 14, read only from replies longer than 14
                // bytes.
                volume = response[14];
            }
            return retCode;
        }

        /// <summary>
        /// Plays a named sound on NEO2 devices. The name must be 1–29 characters and the type must
        /// be 0 or 1.
        /// </summary>
        public RETURN_CODE lcd_playAudio(String name, int type)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (name == null || name.Length == 0 || name.Length > 29)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (type < 0 || type > 1)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                // The payload is the name, its terminator, then the type byte: "beep" with type 1
                // gives six bytes, b e e p 0 1.
                int size = name.Length + 1 + 1;
                byte[] totarr = new byte[size];
                byte[] intarr = convertCString(name);
                Array.Copy(intarr, totarr, intarr.Length);
                totarr[size - 1] = (byte)type;
                dataToSend = Common.grsiP2Command(0x61, 0x31, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            // Unsupported-command is treated as success here as well.
            if (retCode == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return retCode;
        }
        /// <summary>
        /// NEO2 only, subcommand 0x30, no payload. The result depends on processCommand's code and
        /// the reply status.
        /// </summary>
        public RETURN_CODE lcd_stopAudio()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x30);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return retCode;
        }

        /// <summary>
        /// Builds an optional-field payload for the NEO2 scan command, sends it, then sets
        /// comm.cameraEvent.
        /// </summary>
        public RETURN_CODE lcd_startScanQR(UInt16 timeout, UInt16 xcord, UInt16 ycord, UInt16 width, UInt16 height)
        {
            // The payload is at least four bytes, plus two for a timeout and eight for a region;
            // with both present the buffer is 14 bytes.
            int totalLen = 4;
            if (timeout > 0)
                totalLen += 2;
            if ((xcord + ycord + width + height) > 0)
                totalLen += 8;
            byte[] dataArr = new byte[totalLen];

            int index = 0;
            // Each field is a skipped zero byte, a marker byte, then big-endian values; timeout 30
            // gives 00 02 00 1E at bytes 0–3. Without a timeout, index jumps to 2, so the region's
            // marker lands at byte 3 and bytes 0–2 stay zero in a 12-byte buffer.
            if (timeout > 0)
            {
                index++;
                dataArr[index++] = 0x02;
                dataArr[index++] = (byte)((timeout >> 8) & 0xff);
                dataArr[index++] = (byte)(timeout & 0xff);
            }
            else
                index = 2;

            // The region is included only when at least one of the four values is non-zero. The
            // UInt16 sum is computed as int, so it cannot wrap, and an all-zero region is left out
            // entirely.
            if ((xcord + ycord + width + height) > 0)
            {
                index++;
                dataArr[index++] = 0x08;
                dataArr[index++] = (byte)((xcord >> 8) & 0xff);
                dataArr[index++] = (byte)(xcord & 0xff);
                dataArr[index++] = (byte)((ycord >> 8) & 0xff);
                dataArr[index++] = (byte)(ycord & 0xff);
                dataArr[index++] = (byte)((width >> 8) & 0xff);
                dataArr[index++] = (byte)(width & 0xff);
                dataArr[index++] = (byte)((height >> 8) & 0xff);
                dataArr[index++] = (byte)(height & 0xff);
            }

            byte[] cmdCode = new byte[1];
            if (NEO2)
            {
                cmdCode = Common.grsiP2Command(0x61, 0x41, dataArr);
            }

            if (cmdCode.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // dataArr is reused as the reply buffer, so from here on it holds the device's reply
            // rather than the payload.
            RETURN_CODE retCode = comm.processCommand(cmdCode, ref dataArr, true, 6000);
            if (retCode == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (dataArr != null && dataArr.Length > 8 && (dataArr[8] == 0x33 || dataArr[8] == 0x34))
            {
                responseOffset = 1;
            }

            // Status 0x63 is accepted alongside 0, so a reply with that status still goes on to
            // set cameraEvent.
            if (dataArr != null && dataArr.Length > 12 && dataArr[11 + responseOffset] != 0 && dataArr[11 + responseOffset] != 0x63)
            {
                return Common.getIDGError(dataArr[9], dataArr[11 + responseOffset]);
            }
            // Set only after a success or a tolerated status, which includes the
            // unsupported-command case mapped to success above.
            this.comm.cameraEvent = true;
            return retCode;
        }

        /// <summary>
        /// NEO2 only. comm.resetStatus is called after the status check, so a failed stop leaves
        /// the connection status as it was.
        /// </summary>
        public RETURN_CODE lcd_stopScanQR()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x42);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 5000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            comm.resetStatus();
            return retCode;

        }


        /// <summary>
        /// Starts a NEO2 camera capture. The timeout is included as two big-endian bytes only when
        /// it is 30 or more.
        /// </summary>
        public RETURN_CODE lcd_startCameraCapture(UInt16 timeout)
        {
            byte[] dataToSend = new byte[] { (byte)((timeout >> 8) & 0xff), (byte)(timeout & 0xff) };
            byte[] cmdCode = new byte[1];
            if (NEO2)
            {
                // Values under 30 send the command with no payload; 120 would send the payload 00
                // 78.
                if (timeout < 30)
                    cmdCode = Common.grsiP2Command(0x61, 0x43);
                else
                    cmdCode = Common.grsiP2Command(0x61, 0x43, dataToSend);
            }

            if (cmdCode.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // The two-byte timeout buffer is reused to receive the reply. Status 0x63 is tolerated
            // below, as in lcd_startScanQR.
            RETURN_CODE retCode = comm.processCommand(cmdCode, ref dataToSend, true, 6000);
            if (retCode == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (dataToSend != null && dataToSend.Length > 8 && (dataToSend[8] == 0x33 || dataToSend[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (dataToSend != null && dataToSend.Length > 12 && dataToSend[11 + responseOffset] != 0 && dataToSend[11 + responseOffset] != 0x63)
            {
                return Common.getIDGError(dataToSend[9], dataToSend[11 + responseOffset]);
            }
            this.comm.cameraEvent = true;
            return retCode;

        }

        /// <summary>
        /// Counterpart of lcd_stopScanQR for subcommand 0x44: it resets comm status after a
        /// successful reply.
        /// </summary>
        public RETURN_CODE lcd_stopCameraCapture()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x44);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            comm.resetStatus();
            return retCode;

        }

        /// <summary>
        /// Produces the zero-terminated ASCII form used by the NEO2 string payloads in this class:
        /// "Main" becomes five bytes ending in 0. A null argument makes GetBytes throw
        /// ArgumentNullException.
        /// </summary>
        private byte[] convertCString(String str)
        {
            byte[] intarr = ASCIIEncoding.ASCII.GetBytes(str);
            byte[] totarr = new byte[intarr.Length + 1];
            Array.Copy(intarr, totarr, intarr.Length);
            // The new array is already zeroed, so this write makes the terminator explicit rather
            // than changing its value.
            totarr[totarr.Length - 1] = 0x0;
            return totarr;
        }



        /// <summary>
        /// Creates a named screen on NEO2 devices and returns its ID. A failed first attempt is
        /// retried once after a pause.
        /// </summary>
        public RETURN_CODE lcd_createScreen(String screenName, ref UInt16 screenID)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x0A, convertCString(screenName));
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Pauses with Common.pause(1000) and resends the same frame once; the method
                // reports the second attempt's result.
                Common.pause(1000);
                retCode = comm.processCommand(dataToSend, ref response, true);
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 15)
            {
                // The ID is big-endian at bytes 14–15; screenID is left untouched when the reply
                // is 15 bytes or shorter.
                screenID = (UInt16)(response[14] * 256 + (int)response[15]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// NEO2 only. Sends the screen name as a zero-terminated string with subcommand 0x0B and
        /// reports the reply status.
        /// </summary>
        public RETURN_CODE lcd_destroyScreen(String screenName)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                byte[] intarr = convertCString(screenName);
                dataToSend = Common.grsiP2Command(0x61, 0x0B, intarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// NEO2 only. The active screen is returned as a name decoded from the reply, not as an ID.
        /// </summary>
        public RETURN_CODE lcd_getActiveScreen(ref String screenName)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x0C);
            }
            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 16)
            {
                // The name starts at byte 16, and the copy stops one byte short of the end. A
                // 24-byte reply yields bytes 16–22; a 17-byte reply yields an empty string.
                byte[] intarr = new byte[response.Length - 17];
                Array.Copy(response, 16, intarr, 0, intarr.Length);
                // ASCIIEncoding.UTF8 is the static Encoding.UTF8 reached through a derived type,
                // so the bytes are decoded as UTF-8.
                screenName = ASCIIEncoding.UTF8.GetString(intarr);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Rejects null or empty names before the device check, then sends the name with subcommand
        /// 0x05 on NEO2 devices.
        /// </summary>
        public RETURN_CODE lcd_showScreen(String screenName)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (screenName == null || screenName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x05, convertCString(screenName));
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Validates the LED-specific arguments and delegates to lcd_addItem with type 6; the four
        /// LED bytes are appended to the payload unchanged.
        /// </summary>
        public RETURN_CODE lcd_addLED(String screenName, String objectName, byte alignment, UInt16 xCord, UInt16 yCord, ref lcdItem returnItem, byte[] LED)
        {
            if (alignment < 0 || alignment > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // These coordinate ranges are shared by the add and update methods in this class: x
            // 0–271, y 0–479.
            if (xCord < 0 || xCord > 271)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (yCord < 0 || yCord > 479)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (LED == null || LED.Length != 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            return lcd_addItem(screenName, objectName, 6, alignment, xCord, yCord, 0, 0, 0, null, null, ref returnItem, null, "", null, LED);
        }

        /// <summary>
        /// Type 5 item with no type-specific payload beyond the names, alignment and position.
        /// </summary>
        public RETURN_CODE lcd_addEthernet(String screenName, String objectName, byte alignment, UInt16 xCord, UInt16 yCord, ref lcdItem returnItem)
        {
            if (alignment < 0 || alignment > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (xCord < 0 || xCord > 271)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (yCord < 0 || yCord > 479)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            return lcd_addItem(screenName, objectName, 5, alignment, xCord, yCord, 0, 0, 0, null, null, ref returnItem, null, "", null, null);
        }

        /// <summary>
        /// Accepts button types 1–3. A label is required for types 1 and 2; type 3 may have none,
        /// and lcd_addItem does not send a label for that type.
        /// </summary>
        public RETURN_CODE lcd_addButton(String screenName, String buttonName, byte type, byte alignment, UInt16 xCord, UInt16 yCord, String label, ref lcdItem returnItem, buttonCallback callback)
        {
            if (type < 1 || type > 3)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (alignment < 0 || alignment > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (xCord < 0 || xCord > 271)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (yCord < 0 || yCord > 479)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if ((label == null || label.Length == 0) && type != 3)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // The callback is passed through so that lcd_addItem can register it under screenName
            // + buttonName once the device accepts the item.
            return lcd_addItem(screenName, buttonName, type, alignment, xCord, yCord, 0, 0, 0, null, label, ref returnItem, callback, "", null, null);

        }

        /// <summary>
        /// Text items are type 0, the only type that carries width, height, font and colour. An
        /// empty label is allowed, but a null one is not.
        /// </summary>
        public RETURN_CODE lcd_addText(String screenName, String objectName, byte alignment, UInt16 xCord, UInt16 yCord, UInt16 width, UInt16 height, byte fontID, byte[] color, String label, ref lcdItem returnItem)
        {
            if (alignment < 0 || alignment > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (xCord < 0 || xCord > 271)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (yCord < 0 || yCord > 479)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The size limits are one more than the coordinate maxima: width 1–272, height 1–480.
            if (width < 1 || width > 272)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (height < 1 || height > 480)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (fontID < 0 || fontID > 41)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (color == null || color.Length != 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (label == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            return lcd_addItem(screenName, objectName, 0, alignment, xCord, yCord, width, height, fontID, color, label, ref returnItem, null, "", null, null);

        }
        /// <summary>
        /// Images are type 8 and reuse the label slot for the file name, which is limited to 1–31
        /// characters.
        /// </summary>
        public RETURN_CODE lcd_addImage(String screenName, String objectName, byte alignment, UInt16 xCord, UInt16 yCord, string filename, ref lcdItem returnItem)
        {
            if (alignment < 0 || alignment > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (xCord < 0 || xCord > 271)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (yCord < 0 || yCord > 479)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (filename == null || filename.Length == 0 || filename.Length > 31)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            return lcd_addItem(screenName, objectName, 8, alignment, xCord, yCord, 0, 0, 0, null, filename, ref returnItem, null, "", null, null);

        }

        /// <summary>
        /// Shared builder for all item types. It lays out the names, type, alignment and position,
        /// appends the type-specific fields, sends with subcommand 0x07 and fills returnItem from
        /// the reply.
        /// </summary>
        public RETURN_CODE lcd_addItem(String screenName, String objectName, byte type, byte alignment, UInt16 xCord, UInt16 yCord, UInt16 width, UInt16 height, byte fontID, byte[] color, String label, ref lcdItem returnItem,
            buttonCallback callback = null, String ident = "", tenKeyCallback callback2 = null, byte[] LED = null)
        {

            if (this.comm == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;
            }
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                // The base size is both names with their terminators plus six bytes for type,
                // alignment and two 2-byte coordinates. Text items add 9 plus their label: screen
                // "S", object "T", label "Hi" give 2 + 2 + 6 + 9 + 3 = 22 bytes.
                int size = (screenName.Length + 1) + (objectName.Length + 1) + 6;

                if (type == 6) size += 4;
                if (type == 0 || type == 1 || type == 2 || type == 8)
                    size += label.Length + 1;
                if (type == 0)
                    size += 9;
                byte[] totarr = new byte[size];
                int count = 0;
                byte[] intarr = convertCString(screenName);
                Array.Copy(intarr, totarr, intarr.Length);
                count += intarr.Length;
                intarr = convertCString(objectName);
                Array.Copy(intarr, 0, totarr, count, intarr.Length);
                count += intarr.Length;
                totarr[count++] = type;
                totarr[count++] = alignment;
                // Coordinates are sent low byte first, unlike the big-endian IDs in replies and in
                // lcd_queryScreenbyID: x = 271 is sent as 0F 01.
                totarr[count++] = (byte)(xCord & 0xFF);
                totarr[count++] = (byte)((xCord >> 8) & 0xFF);
                totarr[count++] = (byte)(yCord & 0xFF);
                totarr[count++] = (byte)((yCord >> 8) & 0xFF);
                if (type == 0)
                {
                    // Text-only block of nine bytes: width and height little-endian, then the font
                    // ID, then the four colour bytes in the caller's order.
                    totarr[count++] = (byte)(width & 0xFF);
                    totarr[count++] = (byte)((width >> 8) & 0xFF);
                    totarr[count++] = (byte)(height & 0xFF);
                    totarr[count++] = (byte)((height >> 8) & 0xFF);
                    totarr[count++] = fontID;
                    totarr[count++] = color[0];
                    totarr[count++] = color[1];
                    totarr[count++] = color[2];
                    totarr[count++] = color[3];
                }
                // Label types 0, 1, 2 and 8 append a zero-terminated label; types 3, 5 and 6 carry
                // none.
                if (type == 0 || type == 1 || type == 2 || type == 8)
                {
                    intarr = convertCString(label);
                    Array.Copy(intarr, 0, totarr, count, intarr.Length);
                    count += intarr.Length;
                }

                if (type == 6)
                {
                    // LED items append exactly four bytes from LED, which lcd_addLED
                    // length-checks.
                    Array.Copy(LED, 0, totarr, count, 4);
                    count += 4;
                }
                dataToSend = Common.grsiP2Command(0x61, 0x07, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }


            // Sent with 6000 as the fourth argument and, like lcd_createScreen, retried once after
            // a pause on failure.
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 6000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                Common.pause(1000);
                retCode = comm.processCommand(dataToSend, ref response, true, 6000);

            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            // returnItem is replaced only after a success status; on any earlier return, the
            // caller's object is untouched.
            returnItem = new lcdItem();
            returnItem.screenName = screenName;
            returnItem.objectName = objectName;

            // Each field is a big-endian pair starting at byte 14: screen ID, object ID, top-left
            // x and y, bottom-right x and y. A field is filled only when the reply reaches its
            // pair; otherwise it keeps whatever the new lcdItem holds.
            if (response.Length > 15)
            {
                returnItem.screenID = (UInt16)(response[14] * 256 + (int)response[15]);
            }
            if (response.Length > 17)
            {
                returnItem.objectID = (UInt16)(response[16] * 256 + (int)response[17]);
            }
            if (response.Length > 19)
            {
                returnItem.topLeftX = (UInt16)(response[18] * 256 + (int)response[19]);
            }
            if (response.Length > 21)
            {
                returnItem.topLeftY = (UInt16)(response[20] * 256 + (int)response[21]);
            }
            if (response.Length > 23)
            {
                returnItem.bottomRightX = (UInt16)(response[22] * 256 + (int)response[23]);
            }
            if (response.Length > 25)
            {
                returnItem.bottomRightY = (UInt16)(response[24] * 256 + (int)response[25]);
            }
            // Button types are registered on the connection under the concatenated key, so "Main"
            // and "OK" become "MainOK". The callback is passed as given, even when it is null.
            if (type == 1 || type == 2 || type == 3)
            {
                comm.addButtonToDict(screenName + objectName, callback);
            }


            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }


        /// <summary>
        /// Changes a label through update subcommand 0x08, which lcd_updateColor and
        /// lcd_updatePosition share; the byte after the names selects what changes, with 0 meaning
        /// the label.
        /// </summary>
        public RETURN_CODE lcd_updateLabel(String screenName, String objectName, String label)
        {
            if (label == null || label.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                // The names, the selector and the label each take their length plus one: "S", "T",
                // "Hi" give 2 + 2 + 1 + 3 = 8 bytes.
                int size = (screenName.Length + 1) + (objectName.Length + 1) + 1 + label.Length + 1;
                byte[] totarr = new byte[size];
                int count = 0;
                byte[] intarr = convertCString(screenName);
                Array.Copy(intarr, totarr, intarr.Length);
                count += intarr.Length;
                intarr = convertCString(objectName);
                Array.Copy(intarr, 0, totarr, count, intarr.Length);
                count += intarr.Length;
                totarr[count++] = 0x0;
                intarr = convertCString(label);
                Array.Copy(intarr, 0, totarr, count, intarr.Length);
                count += intarr.Length;
                dataToSend = Common.grsiP2Command(0x61, 0x08, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Retried once after a pause, as in lcd_createScreen; colour and position updates
                // are not retried.
                Common.pause(1000);
                retCode = comm.processCommand(dataToSend, ref response, true);

            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Sends selector 1 followed by the four colour bytes; the array must be exactly four bytes
        /// long.
        /// </summary>
        public RETURN_CODE lcd_updateColor(String screenName, String objectName, byte[] color)
        {
            if (color == null || color.Length != 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                int size = (screenName.Length + 1) + (objectName.Length + 1) + 1 + 4;
                byte[] totarr = new byte[size];
                int count = 0;
                byte[] intarr = convertCString(screenName);
                Array.Copy(intarr, totarr, intarr.Length);
                count += intarr.Length;
                intarr = convertCString(objectName);
                Array.Copy(intarr, 0, totarr, count, intarr.Length);
                count += intarr.Length;
                totarr[count++] = 0x1;
                totarr[count++] = color[0];
                totarr[count++] = color[1];
                totarr[count++] = color[2];
                totarr[count++] = color[3];
                dataToSend = Common.grsiP2Command(0x61, 0x08, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }



        /// <summary>
        /// Sends selector 2, then the alignment and the new coordinates low byte first, with the
        /// same ranges as when adding an item.
        /// </summary>
        public RETURN_CODE lcd_updatePosition(String screenName, String objectName, byte alignment, UInt16 new_xCord, UInt16 new_yCord)
        {
            if (alignment < 0 || alignment > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (new_xCord < 0 || new_xCord > 271)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (new_yCord < 0 || new_yCord > 479)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                // Six bytes follow the names: the selector, the alignment, and two 2-byte
                // coordinates.
                int size = (screenName.Length + 1) + (objectName.Length + 1) + 1 + 5;
                byte[] totarr = new byte[size];
                int count = 0;
                byte[] intarr = convertCString(screenName);
                Array.Copy(intarr, totarr, intarr.Length);
                count += intarr.Length;
                intarr = convertCString(objectName);
                Array.Copy(intarr, 0, totarr, count, intarr.Length);
                count += intarr.Length;
                totarr[count++] = 0x2;
                totarr[count++] = alignment;
                totarr[count++] = (byte)(new_xCord & 0xFF);
                totarr[count++] = (byte)((new_xCord >> 8) & 0xFF);
                totarr[count++] = (byte)(new_yCord & 0xFF);
                totarr[count++] = (byte)((new_yCord >> 8) & 0xFF);
                dataToSend = Common.grsiP2Command(0x61, 0x08, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        }

        /// <summary>
        /// Deletes an item on NEO2 devices and, only after the device reports success, removes its
        /// local callback entries.
        /// </summary>
        public RETURN_CODE lcd_removeItem(String screenName, String objectName)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                int size = (screenName.Length + 1) + (objectName.Length + 1);
                byte[] totarr = new byte[size];
                byte[] intarr = convertCString(screenName);
                Array.Copy(intarr, totarr, intarr.Length);
                int count = intarr.Length;
                intarr = convertCString(objectName);
                Array.Copy(intarr, 0, totarr, count, intarr.Length);
                dataToSend = Common.grsiP2Command(0x61, 0x09, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            // The button entry uses the screenName + objectName key from lcd_addItem, while
            // removeTenKeyFromDict is called with the screen name alone, whichever item is
            // removed.
            comm.removeButtonFromDict(screenName + objectName);
            comm.removeTenKeyFromDict(screenName);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Polls for a button press on NEO2 devices and decodes the IDs and names of the screen and
        /// object involved.
        /// </summary>
        public RETURN_CODE lcd_getButtonEvent(ref UInt16 screenID, ref UInt16 objectID, ref String screenName, ref String objectName, ref bool isLongPress)
        {
            bool responseRequired = false;
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x06);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // Unlike most calls here, this one passes false as the third argument and 1500 as the
            // fourth.
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, responseRequired, 1500);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            // A reply of a single zero byte is treated as no event: success is returned with every
            // output left as the caller passed it.
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }


            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 17)
            {
                screenID = (UInt16)(response[14] * 256 + (int)response[15]);
                objectID = (UInt16)(response[16] * 256 + (int)response[17]);
                // Object ID 0xFFFF yields empty names, while both IDs are still returned.
                if (response[16] == 0xFF && response[17] == 0xFF)
                {
                    screenName = "";
                    objectName = "";
                }
                else
                {
                    // The name block length comes from big-endian bytes 12–13, and each scan stops
                    // at a zero byte or once past index 14 + namelen. With "Main\0OK\0" from byte
                    // 18, the screen name is bytes 18–21 and the object name runs from 23 up to
                    // the zero at 25.
                    int namelen = (response[12] * 256 + (int)response[13]);
                    int stop;
                    for (stop = 18; response[stop] != 0 && stop <= (14 + namelen); stop++) ;
                    byte[] intarr = new byte[stop - 18];
                    Array.Copy(response, 18, intarr, 0, intarr.Length);
                    screenName = ASCIIEncoding.UTF8.GetString(intarr);
                    // ++stop steps over the screen name's terminator, so the second scan begins at
                    // the object name.
                    int start = ++stop;
                    for (; response[stop] != 0 && stop <= (14 + namelen); stop++) ;
                    intarr = new byte[stop - start];
                    Array.Copy(response, start, intarr, 0, intarr.Length);
                    objectName = ASCIIEncoding.UTF8.GetString(intarr);
                }
                // The long-press flag is the third byte from the end and is true only when that
                // byte equals 1.
                isLongPress = response[response.Length - 3] == 1 ? true : false;
            }
            return retCode;
        }
        /// <summary>
        /// NEO2 subcommand 0x0E with no payload. The store, load and clear methods differ only in
        /// subcommand (0x0E, 0x0F, 0x10) and report only the reply status.
        /// </summary>
        public RETURN_CODE lcd_storeScreenInfo()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x0E);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Same shape as lcd_storeScreenInfo, with subcommand 0x0F.
        /// </summary>
        public RETURN_CODE lcd_loadScreenInfo()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x0F);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Same shape as lcd_storeScreenInfo, with subcommand 0x10.
        /// </summary>
        public RETURN_CODE lcd_clearScreenInfo()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x10);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Lists screens. Byte 14 is the count; from byte 15, each entry is a big-endian two-byte
        /// ID followed by a zero-terminated name, up to index 14 + the big-endian length in bytes
        /// 12–13.
        /// </summary>
        public RETURN_CODE lcd_getAllScreens(ref byte screenNumbers, ref Dictionary<UInt16, String> returnScreens)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x11);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }


            if (response.Length > 14)
            {
                screenNumbers = response[14];
            }
            // The dictionary is replaced on every successful call, so the caller gets an empty one
            // when the reply holds no entries.
            returnScreens = new Dictionary<UInt16, string>();
            if (response.Length > 16)
            {
                int total_len = (int)(response[12] * 256 + (int)response[13]);
                for (int i = 15; i < 14 + total_len; i++)
                {

                    // C# evaluates operands left to right, so the first i++ reads the high byte:
                    // bytes 00 01 followed by "Home\0" give ID 1 mapped to "Home".
                    UInt16 id_num = (UInt16)(response[i++] * 256 + (int)response[i++]);

                    int start = i;
                    // The scan leaves i on the terminator, and the outer loop's i++ then moves on
                    // to the next entry's ID.
                    for (; response[i] != 0 && i < 14 + total_len; i++) ;
                    byte[] intarr = new byte[i - start];
                    Array.Copy(response, start, intarr, 0, intarr.Length);
                    String name = ASCIIEncoding.UTF8.GetString(intarr);
                    // A repeated ID replaces the earlier name, so the last entry with that ID
                    // wins.
                    if (returnScreens.ContainsKey(id_num))
                    {
                        returnScreens.Remove(id_num);
                    }
                    returnScreens.Add(id_num, name);
                }
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Uses the same entry layout as lcd_getAllScreens, for one named screen; the
        /// zero-terminated string after each ID is stored as that ID's value.
        /// </summary>
        public RETURN_CODE lcd_getAllObjects(String screenName, ref byte objectNumbers, ref Dictionary<UInt16, String> returnObjects)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (screenName == null || screenName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x12, convertCString(screenName));
            }


            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 14)
            {
                objectNumbers = response[14];
            }
            returnObjects = new Dictionary<UInt16, string>();
            int total_len = (int)(response[12] * 256 + (int)response[13]);
            if (response.Length > 16)
            {

                for (int i = 15; i < 14 + total_len; i++)
                {

                    UInt16 id_num = (UInt16)(response[i++] * 256 + (int)response[i++]);

                    int start = i;
                    for (; response[i] != 0 && i < 14 + total_len; i++) ;
                    byte[] intarr = new byte[i - start];
                    Array.Copy(response, start, intarr, 0, intarr.Length);
                    String type = ASCIIEncoding.UTF8.GetString(intarr);
                    if (returnObjects.ContainsKey(id_num))
                    {
                        returnObjects.Remove(id_num);
                    }
                    returnObjects.Add(id_num, type);
                }
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Sends the name with subcommand 0x13, retries once after a pause on failure, and returns
        /// byte 14 of the reply as result.
        /// </summary>
        public RETURN_CODE lcd_queryScreenbyName(String screenName, ref byte result)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (screenName == null || screenName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x13, convertCString(screenName));
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                Common.pause(1000);
                retCode = comm.processCommand(dataToSend, ref response, true);
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 14)
            {
                result = response[14];
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Returns names only. From byte 15, the reply is a run of zero-terminated strings bounded
        /// by 14 + the length in bytes 12–13, and each string is added in order.
        /// </summary>
        public RETURN_CODE lcd_queryObjectbyName(String screenName, ref byte objectNumbers, ref List<String> returnItems)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (screenName == null || screenName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x14, convertCString(screenName));
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 14)
            {
                objectNumbers = response[14];
            }
            int total_len = (int)(response[12] * 256 + (int)response[13]);
            returnItems = new List<string>();
            if (response.Length > 15)
            {

                // "A\0BC\0" starting at byte 15 yields "A" then "BC"; because a list is used,
                // duplicates are kept.
                for (int i = 15; i < 14 + total_len; i++)
                {
                    int start = i;
                    for (; response[i] != 0 && i < 14 + total_len; i++) ;
                    byte[] intarr = new byte[i - start];
                    Array.Copy(response, start, intarr, 0, intarr.Length);
                    String name = ASCIIEncoding.UTF8.GetString(intarr);
                    returnItems.Add(name);
                }
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Looks up a screen by its ID, sent big-endian (ID 258 goes out as 01 02), and returns the
        /// byte at index 14 plus a name.
        /// </summary>
        public RETURN_CODE lcd_queryScreenbyID(UInt16 screenID, ref byte result, ref String screenName)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x15, new byte[] { (byte)((screenID >> 8) & 0xff), (byte)(screenID & 0xff) });
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 14)
            {
                result = response[14];
            }
            // screenName is cleared before parsing, so a short successful reply returns an empty
            // name.
            screenName = "";
            if (response.Length > 15)
            {
                // The name runs from byte 15 up to, but not including, the last byte: a 20-byte
                // reply gives bytes 15–18.
                byte[] intarr = new byte[response.Length - 16];
                Array.Copy(response, 15, intarr, 0, intarr.Length);
                screenName = ASCIIEncoding.UTF8.GetString(intarr);
            }

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// Uses the request shape of lcd_queryScreenbyID with subcommand 0x16, and the reply
        /// parsing of lcd_queryObjectbyName.
        /// </summary>
        public RETURN_CODE lcd_queryObjectbyID(UInt16 objectID, ref byte objectNumbers, ref List<String> returnItems)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x16, new byte[] { (byte)((objectID >> 8) & 0xff), (byte)(objectID & 0xff) });
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }

            if (response.Length > 14)
            {
                objectNumbers = response[14];
            }
            int total_len = (int)(response[12] * 256 + (int)response[13]);
            returnItems = new List<string>();
            if (response.Length > 15)
            {

                for (int i = 15; i < 14 + total_len; i++)
                {
                    int start = i;
                    for (; response[i] != 0 && i < 14 + total_len; i++) ;
                    byte[] intarr = new byte[i - start];
                    Array.Copy(response, start, intarr, 0, intarr.Length);
                    String name = ASCIIEncoding.UTF8.GetString(intarr);
                    returnItems.Add(name);
                }
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// NEO2 request with a four-byte payload: the on/off byte, a level of 0–100, then two zero
        /// bytes.
        /// </summary>
        public RETURN_CODE lcd_setBacklight(bool isBacklightOn, byte backlightVal)
        {
            byte[] dataToSend = new byte[4];
            byte[] cmdCode = new byte[1];
            if (isBacklightOn)
                dataToSend[0] = 0x01;
            if (backlightVal > 100)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            dataToSend[1] = backlightVal;

            // A level of 0 forces the on/off byte to 0 even when isBacklightOn is true, so
            // lcd_setBacklight(true, 0) sends 00 00 00 00.
            if (backlightVal == 0)
            {
                dataToSend[0] = 0x00;
            }

            if (NEO2)
            {
                cmdCode = Common.grsiP2Command(0x83, 0x2F, dataToSend);
            }

            if (cmdCode.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // The payload buffer is reused to receive the reply.
            RETURN_CODE retCode = comm.processCommand(cmdCode, ref dataToSend, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (dataToSend != null && dataToSend.Length > 8 && (dataToSend[8] == 0x33 || dataToSend[8] == 0x34))
            {
                responseOffset = 1;
            }


            if (dataToSend != null && dataToSend.Length > 12 && dataToSend[11 + responseOffset] != 0)
            {
                return Common.getIDGError(dataToSend[9], dataToSend[11 + responseOffset]);
            }
            else
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
        }

        /// <summary>
        /// Sends text to a VP8800 as zero-separated decimal parameter strings and can return a
        /// four-byte identifier from the reply.
        /// </summary>
        public RETURN_CODE lcd_displayText(int xCord, int yCord, int xWidth, int yWidth, int font, int style, int displayProp, String text, ref byte[] identifier)
        {
            if (text == null || text.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (xCord < 0 || yCord < 0 || xWidth < 0 || yWidth < 0 || font < 0 || style < 0 || displayProp < 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The text must be 2–1899 characters. Coordinates and sizes may go up to 999, font and
            // style up to 99, and displayProp up to 9.
            if (xCord > 999 || yCord > 999 || xWidth > 999 || yWidth > 999 || font > 99 || style > 99 || displayProp > 9 || text.Length > 1899)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                String textString = xCord.ToString() + "\0" + yCord.ToString() + "\0" + xWidth.ToString() + "\0" + yWidth.ToString() + "\0" + font.ToString() + "\0" + style.ToString() + "\0" + displayProp.ToString() + "\0" + text + "\0";
                // Both widths are non-negative, so a zero sum means both are zero and the two
                // width fields are left out: (10, 20, 0, 0, 1, 0, 0, "Hi") becomes
                // 10\020\01\00\00\0Hi\0.
                if (xWidth + yWidth == 0)
                {
                    textString = xCord.ToString() + "\0" + yCord.ToString() + "\0" + font.ToString() + "\0" + style.ToString() + "\0" + displayProp.ToString() + "\0" + text + "\0";
                }
                // The whole string, text included, is encoded as UTF-8 before framing.
                dataToSend = Common.grsiP2Command(0x83, 0x03, ASCIIEncoding.UTF8.GetBytes(textString));
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // identifier is set from bytes 14–17 only when the reply is longer than 17 bytes and
            // byte 13 equals 4; otherwise the caller's array is kept.
            if (response.Length > 17 && response[13] == 4)
            {
                identifier = new byte[] { response[14], response[15], response[16], response[17] };
            }
            return retCode;
        }

        /// <summary>
        /// Button counterpart of lcd_displayText, using subcommand 0x05, with optional foreground
        /// and background colours.
        /// </summary>
        public RETURN_CODE lcd_displayButton(int xCord, int yCord, int xWidth, int yWidth, int font, int style, int displayProp, String text, ref byte[] identifier, byte[] foreRGB, byte[] backRGB)
        {
            // After these four checks, colours are sent only if both arrays were non-null and
            // exactly three bytes long. Any other combination ends with both set to null, and no
            // colour fields are sent.
            if (foreRGB != null && foreRGB.Length != 3)
            {
                foreRGB = null;
            }
            if (backRGB != null && backRGB.Length != 3)
            {
                foreRGB = null;
            }
            if (foreRGB != null && backRGB == null)
            {
                foreRGB = null;
            }
            if (foreRGB == null && backRGB != null)
            {
                backRGB = null;
            }
            if (text == null || text.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (xCord < 0 || yCord < 0 || xWidth < 0 || yWidth < 0 || font < 0 || style < 0 || displayProp < 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // displayProp may go up to 99 here, whereas lcd_displayText stops at 9.
            if (xCord > 999 || yCord > 999 || xWidth > 999 || yWidth > 999 || font > 99 || style > 99 || displayProp > 99 || text.Length > 1899)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                String textString = xCord.ToString() + "\0" + yCord.ToString() + "\0" + xWidth.ToString() + "\0" + yWidth.ToString() + "\0" + font.ToString() + "\0" + style.ToString() + "\0" + displayProp.ToString() + "\0" + text + "\0";
                if (xWidth + yWidth == 0)
                {
                    textString = xCord.ToString() + "\0" + yCord.ToString() + "\0" + font.ToString() + "\0" + style.ToString() + "\0" + displayProp.ToString() + "\0" + text + "\0";
                }
                if (foreRGB != null && backRGB != null)
                {
                    // Each colour is appended as the text from Common.getHexStringFromBytes,
                    // followed by a zero separator.
                    textString += Common.getHexStringFromBytes(foreRGB) + "\0" + Common.getHexStringFromBytes(backRGB) + "\0";
                }
                dataToSend = Common.grsiP2Command(0x83, 0x05, ASCIIEncoding.UTF8.GetBytes(textString));
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (response.Length > 17 && response[13] == 4)
            {
                identifier = new byte[] { response[14], response[15], response[16], response[17] };
            }
            return retCode;
        }

        /// <summary>
        /// VP8800 only. Sends the foreground and background RGB values as eight bytes, each triple
        /// preceded by a zero byte, then clears the display.
        /// </summary>
        public RETURN_CODE lcd_setForeBackColor(byte[] foreRGB, byte[] backRGB)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                if (foreRGB == null || foreRGB.Length != 3)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (backRGB == null || backRGB.Length != 3)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                dataToSend = Common.grsiP2Command(0x83, 0x0A, new byte[] { 0, foreRGB[0], foreRGB[1], foreRGB[2], 0, backRGB[0], backRGB[1], backRGB[2] });
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // lcd_clearDisplay(0) runs after a successful colour change, and its return code is
            // discarded; on the VP8800 path, that method does not check the line number.
            lcd_clearDisplay(0);
            return retCode;
        }

        /// <summary>
        /// VP8800 subcommand 0x01 with no payload; the reply status alone decides the result.
        /// </summary>
        public RETURN_CODE lcd_resetInitialState()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (VP8800)
            {
                dataToSend = Common.grsiP2Command(0x83, 0x01);
            }
            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retCode;
        }

        /// <summary>
        /// Links a message ID to a screen on NEO2 devices. The payload is the ID byte, the ASCII
        /// name, then a zero terminator.
        /// </summary>
        public RETURN_CODE lcd_linkUIWithTransactionMessageId(byte messageID, String screenName)
        {
            if (screenName == null || screenName.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] reqbuf = ASCIIEncoding.ASCII.GetBytes(screenName);
            // Two extra bytes hold the ID and the terminator: ID 5 with "Pay" gives 05 P a y 00.
            byte[] totarr = new byte[reqbuf.Length + 2];
            Array.Clear(totarr, 0, totarr.Length);
            totarr[0] = messageID;
            Array.Copy(reqbuf, 0, totarr, 1, reqbuf.Length);


            byte[] dataToSend = new byte[1];
            if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x1B, totarr);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // The payload array is dropped, and the variable is reused as an initially null reply
            // buffer, which the null checks below allow for.
            totarr = null;
            RETURN_CODE retCode = comm.processCommand(dataToSend, ref totarr, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (totarr != null && totarr.Length > 8 && (totarr[8] == 0x33 || totarr[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (totarr != null && totarr.Length > 12 && totarr[11 + responseOffset] != 0)
            {
                return Common.getIDGError(totarr[9], totarr[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retCode;
        }
        /// <summary>
        /// Instance-level flag that lcd_clearDisplay resets at its start and end. It is set only
        /// when a VP8800 clear finds the SDK status busy getting an event.
        /// </summary>
        bool clearFlag = false;
        /// <summary>
        /// Clears the display with one of three frame formats, tested in this order: L100, L80 or
        /// K100, then VP8800, then NEO2.
        /// </summary>
        public RETURN_CODE lcd_clearDisplay(int lineNumber)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            clearFlag = false;
            if (L100 || L80 || K100)
            {
                if (lineNumber < 1 || lineNumber > 4)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                lineNumber--;
                dataToSend = GardaTia.Common.getByteArray("8A46010" + lineNumber.ToString());//convert string to hexadecimal
            }
            else if (VP8800)
            {
                // When the SDK status is busy getting an event, clearFlag is set and the SDK
                // status reset before the clear is sent. This enables the extra reads below.
                if (IDT_Device.SharedController.checkSDKStatus(comm.ident) == RETURN_CODE.RETURN_CODE_SDK_BUSY_GET_EVENT)
                {
                    clearFlag = true;
                    comm.resetSDKStatus();
                }
                dataToSend = Common.grsiP2Command(0x83, 0x0D);
            }
            else if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x17);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            // On NEO2, a failed clear is followed by one attempt with the 0xF0 0xF9 frame.
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && NEO2)
            {
                dataToSend = Common.grsiP2Command(0xF0, 0xF9);
                retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            }
            // With clearFlag set, processCommand is called with a null command up to three more
            // times while the result is still a failure.
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && clearFlag)
            {
                retCode = comm.processCommand(null, ref response, true, 3000);
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && clearFlag)
            {
                retCode = comm.processCommand(null, ref response, true, 3000);
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && clearFlag)
            {
                retCode = comm.processCommand(null, ref response, true, 3000);
            }
            //one more time if event return becuase of slow device response
            if (response != null && response.Length > 15 && retCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS && response[11] != 0 && clearFlag)
            {
                retCode = comm.processCommand(null, ref response, true, 3000);
            }
            // clearFlag is reset before any return, so the next call starts with it false.
            clearFlag = false;
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (L100 || L80 || K100)
            {
                // For L100, L80 and K100, a null or empty reply, or one starting with 0x06, counts
                // as success. A three- or six-byte reply starting with 0x15 returns bytes 1–2 as a
                // 16-bit code, so 15 F0 02 yields (RETURN_CODE)0xF002. Anything else returns
                // ERR_CMD_RESPONSE.
                if (response != null && response.Length != 0 && response[0] != 0x06)
                {
                    if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                    {
                        return (RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800 || NEO2)
            {
                int responseOffset = 0;
                if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
                {
                    responseOffset = 1;
                }

                // Here the status check requires more than 15 bytes rather than 12, so shorter
                // framed replies count as success.
                if (response != null && response.Length > 15 && response[11 + responseOffset] != 0)
                {
                    retCode = Common.getIDGError(response[9], response[11 + responseOffset]);
                }
                else
                {
                    return retCode;
                }
            }
            return retCode;
        }
        /// <summary>
        /// L100, L80 and K100 get FF in place of a line number. NEO2 gets the same 0x61 0x17 frame
        /// and fallback as lcd_clearDisplay. VP8800 is not handled and returns invalid-parameter.
        /// </summary>
        public RETURN_CODE lcd_clearAllLines()
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (L100 || L80 || K100)
            {
                dataToSend = GardaTia.Common.getByteArray("8A4601FF");//convert string to hexadecimal
            }
            else if (NEO2)
            {
                dataToSend = Common.grsiP2Command(0x61, 0x17);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS && NEO2)
            {
                dataToSend = Common.grsiP2Command(0xF0, 0xF9);
                retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            }
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            if (NEO2)
            {
                int responseOffset = 0;
                if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
                {
                    responseOffset = 1;
                }

                if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
                {
                    return Common.getIDGError(response[9], response[11 + responseOffset]);
                }
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (response[0] != 0x06)
            {
                // Error decoding follows lcd_clearDisplay, but success requires a reply whose
                // first byte is 0x06.
                if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }
        /// <summary>
        /// Stores a prompt on L100, L80 or K100 devices. The slot must be 0–9 and the text 1–20
        /// characters; the text is spliced as hex after "8A46240" plus the slot digit, so slot 3
        /// begins 8A 46 24 03.
        /// </summary>
        public RETURN_CODE lcd_savePrompt(int promptNumber, String prompt)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (L100 || L80 || K100)
            {
                if (promptNumber < 0 || promptNumber > 9)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (prompt == null || prompt.Length == 0 || prompt.Length > 20)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                dataToSend = GardaTia.Common.getByteArray("8A46240" + promptNumber.ToString() + Common.stringToHexString(prompt));//convert string to hexadecimal
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            // Uses the same first-byte reply check as lcd_clearAllLines.
            if (response[0] != 0x06)
            {
                if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            else
            {
                return retCode;
            }
        }
        public RETURN_CODE lcd_displayPrompt(int promptNumber, int lineNumber)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (L100 || L80 || K100)
            {
                if (lineNumber < 1 || lineNumber > 4)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                lineNumber--;
                if (promptNumber < 0 || promptNumber > 9)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                dataToSend = GardaTia.Common.getByteArray("8A46250" + lineNumber.ToString() + "0" + promptNumber.ToString());//convert string to hexadecimal
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            else
            {
                return retCode;
            }
        }

        /// <summary>
        /// Uses the same screenName + buttonName key as lcd_addItem and lcd_removeItem, so a
        /// callback can be attached to a button that already exists.
        /// </summary>
        public void lcd_setButtonCallback(string screenName, string buttonName, buttonCallback callback)
        {
            comm.addButtonToDict(screenName + buttonName, callback);
        }

        /// <summary>
        /// These setters store callbacks on the connection object rather than on this instance, and
        /// send nothing to the device.
        /// </summary>
        public void lcd_setPinInputCallback(SwipeCallback callback)
        {
            comm.pinInputCallback = callback;
        }

        public void lcd_setPinSwipeCallback(SwipeCallback callback)
        {
            comm.pinSwipeCallback = callback;
        }

        public void lcd_setPinFailureCallback(FailureCallback callback)
        {
            comm.pinFailureCallback = callback;
        }

        public void lcd_setPinTimeoutCallback(TimeoutCallback callback)
        {
            comm.pinTimeoutCallback = callback;
        }

        public void lcd_setPinCancelPromptCallback(CancelPromptCallback callback)
        {
            comm.pinCancelPromptCallback = callback;
        }

        public RETURN_CODE lcd_displayMessage(int lineNumber, String message)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (L100 || L80 || K100)
            {
                if (lineNumber < 1 || lineNumber > 4)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                lineNumber--;
                if (message == null || message.Length == 0 || message.Length > 20)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                dataToSend = GardaTia.Common.getByteArray("8A46260" + lineNumber.ToString() + Common.stringToHexString(message));//convert string to hexadecimal
            }
            else if (NEO2)
            {
                if (lineNumber < 1 || lineNumber > 2)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (message == null || message.Length == 0 || (message.Length > 16 && lineNumber == 2))
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (message == null || message.Length == 0 || (message.Length > 32 && lineNumber == 1))
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (lineNumber == 1)
                {
                    dataToSend = Common.grsiP2Command(0xF0, 0xFC, ASCIIEncoding.ASCII.GetBytes(message));
                }
                if (lineNumber == 2)
                {
                    dataToSend = Common.grsiP2Command(0xF0, 0xFD, ASCIIEncoding.ASCII.GetBytes(message));
                }
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }
            // The reply check follows the frame family: the status byte for NEO2, the first-byte
            // check for L100, L80 and K100.
            if (NEO2)
            {
                int responseOffset = 0;
                if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
                {
                    responseOffset = 1;
                }

                if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
                {
                    return Common.getIDGError(response[9], response[11 + responseOffset]);
                }
                retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (response[0] != 0x06)
            {
                if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }

        /// <summary>
        /// L100, L80 and K100 only. The final byte is 01 to enable or 00 to disable, so enabling
        /// sends "8A5301040101".
        /// </summary>
        public RETURN_CODE lcd_enableBacklight(bool enable)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            RETURN_CODE retCode;

            if (L100 || L80 || K100)
            {
                String b = enable == true ? "01" : "00";
                dataToSend = GardaTia.Common.getByteArray("8A53010401" + b);//convert string to hexadecimal
            }


            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return retCode;
        }
        /// <summary>
        /// Reads the state from L100, L80 or K100 devices. On a reply starting with 0x06, a
        /// non-zero byte 5 means enabled.
        /// </summary>
        public RETURN_CODE lcd_getBacklightStatus(ref bool enabled)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];
            if (L100 || L80 || K100)
            {
                dataToSend = GardaTia.Common.getByteArray("8A520104");//convert string to hexadecimal
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true, 3000);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            if (response[0] != 0x06)
            {
                if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
                {
                    return (RETURN_CODE)((response[1] << 8) + response[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            else
            {
                enabled = response[5] == 0 ? false : true;
                return retCode;
            }
        }

        /// <summary>
        /// VP8800 only. The payload is "1\0file\0" when enabling and "0\0" when disabling, in which
        /// case file is ignored.
        /// </summary>
        public RETURN_CODE lcd_setBackgroundImage(String file, bool enable)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];

            if (enable)
            {
                if (file == null)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                // The file name length is checked only when enabling and must be 1–127 characters.
                if (file.Length == 0 || file.Length > 127)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                // response holds the payload first and is then reused as the reply buffer for
                // processCommand.
                response = Common.EncodeStringToBytes("1" + "\0" + file + "\0");
            }
            else
            {
                response = Common.EncodeStringToBytes("0" + "\0");
            }

            if (VP8800)
            {
                dataToSend = Common.grsiP2Command(0x83, 0x29, response);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retCode;
        }

        /// <summary>
        /// VP8800 only. The position, a one-digit hex setting and the file name are sent as
        /// zero-separated strings.
        /// </summary>
        public RETURN_CODE lcd_setDisplayImage(String file, int posX, int posY, int posMode, bool touchEnable, bool clearScreen)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];

            if (file == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (file.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // setting packs 2 × posMode, plus 1 to clear the screen and 8 for touch; posMode 1
            // with both flags gives 11, sent as "B".
            int setting = 2 * posMode;
            if (clearScreen)
            {
                setting += 1;
            }
            if (touchEnable)
            {
                setting += 8;
            }

            String strSetting = "";
            if (setting < 10)
            {
                strSetting = Convert.ToString(setting);
            }
            else
            {
                // Values 10–15 map to A–F. A setting above 15, such as posMode 8 giving 16,
                // matches no case and sends an empty setting field.
                switch (setting)
                {
                    case 10:
                        strSetting = "A";
                        break;
                    case 11:
                        strSetting = "B";
                        break;
                    case 12:
                        strSetting = "C";
                        break;
                    case 13:
                        strSetting = "D";
                        break;
                    case 14:
                        strSetting = "E";
                        break;
                    case 15:
                        strSetting = "F";
                        break;
                }

            }
            response = Common.EncodeStringToBytes(Convert.ToString(posX) + "\0" + Convert.ToString(posY) + "\0" + strSetting + "\0" + file + "\0");

            if (VP8800)
            {
                dataToSend = Common.grsiP2Command(0x83, 0x0E, response);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retCode;
        }

        /// <summary>
        /// VP8800 only. The files string is sent as one field after the position, setting, delay
        /// and loop count.
        /// </summary>
        public RETURN_CODE lcd_startSlideShow(String files, int posX, int posY, int posMode, bool touchEnable, bool recursion, bool touchTerminate, int delay, int loops, bool clearScreen)
        {
            byte[] response = new byte[1];
            byte[] dataToSend = new byte[1];

            if (files == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (files.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (posMode < 0 || posMode > 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // The setting adds 1 for clearScreen, 8 for touch, 16 for recursion and 32 for
            // touchTerminate, plus 2 or 4 from posMode; the maximum, 61, fits in one byte. Clear,
            // touchTerminate and posMode 1 give 35 (0x23).
            int setting = 0;
            if (clearScreen)
            {
                setting += 1;
            }
            if (touchEnable)
            {
                setting += 8;
            }
            if (recursion)
            {
                setting += 16;
            }
            if (touchTerminate)
            {
                setting += 32;
            }
            setting += 2 * posMode;

            // Unlike lcd_setDisplayImage, the setting goes through Common.getHexStringFromBytes
            // instead of a single-digit switch.
            String strSetting = Common.getHexStringFromBytes(new byte[] { (byte)setting });
            response = Common.EncodeStringToBytes(Convert.ToString(posX) + "\0" + Convert.ToString(posY) + "\0" + strSetting + "\0" + Convert.ToString(delay) + "\0" + Convert.ToString(loops) + "\0" + files + "\0");

            if (VP8800)
            {
                dataToSend = Common.grsiP2Command(0x83, 0x20, response);
            }

            if (dataToSend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            RETURN_CODE retCode = comm.processCommand(dataToSend, ref response, true);
            if (retCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retCode;
            }

            int responseOffset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                responseOffset = 1;
            }

            if (response != null && response.Length > 12 && response[11 + responseOffset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + responseOffset]);
            }
            retCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            return retCode;
        }
    }
}
