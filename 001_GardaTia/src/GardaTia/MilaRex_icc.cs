/*
 * Drives a card reader's chip-card functions: each public method picks a device-specific command
 * using the device-type properties, sends it through comm.processCommand, and turns the reply into
 * ref values plus a RETURN_CODE. The comm property looks up the shared MilaRexComm for the stored
 * identifier on demand, and the device-type properties query it on every read, so each method
 * rechecks the device both when it builds the command and when it parses the reply. Two reply
 * layouts are handled. A short one starts with 0x06 on success, or with 0x15 followed by a
 * two-byte error code on failure. A longer framed one, requested through Common.grsiP2Command,
 * carries its status and data at fixed offsets. When no device branch matches, a method keeps its
 * one-byte placeholder command and returns RETURN_CODE_ERR_CMD_RESPONSE without contacting the
 * device.
 */
using System;
using System.Linq;

namespace GardaTia {
    /// <summary>
    /// Class providing general functionality Integrated Chip Card.
    /// </summary>
    public class MilaRex_icc {

        /// <summary>
        /// Cached connection. The comm getter replaces it whenever it is null or flagged
        /// uninitialized.
        /// </summary>
        private MilaRexComm _comm;
        /// <summary>
        /// Identifier passed to Profile.getComm to find the connection; only the constructor sets
        /// it.
        /// </summary>
        private string _ident;

        /// <summary>
        /// Stores only the identifier. No connection lookup happens until comm is first read.
        /// </summary>
        public MilaRex_icc(string ident) {
            _ident = ident;
        }

        #region Properties
        /// <summary>
        /// Resolves the connection on demand. On each read, a null or uninitialized cached value
        /// triggers a fresh Profile.getComm lookup. If that lookup yields null, a new MilaRexComm
        /// marked uninitialized is cached instead. The getter therefore does not hand back null,
        /// and the next read retries the lookup.
        /// </summary>
        public MilaRexComm comm {
            get {
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);
                if (_comm == null) {
                    _comm = new MilaRexComm();
                    // Marking the placeholder uninitialized makes the next read go back to
                    // Profile.getComm instead of keeping this empty object.
                    _comm.uninitialized = true;
                }
                return _comm;
            }
            // An assigned value is used until it reports uninitialized; after that the getter
            // replaces it with a fresh lookup.
            set {
                _comm = value;
            }
        }

        /// <summary>
        /// Each device-type check compares comm.getDeviceType() with one enum value. Because it
        /// reads comm afresh every time, it follows any change of connection between calls.
        /// </summary>
        private bool SPECTRUMPRO {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO;
            }
        }

        /// <summary>
        /// Accepts a plain Augusta. It also accepts an Augusta KB device that is in KB mode with
        /// _isQCKB equal to 1, and in that case it sets comm.calcNextNGA. Merely evaluating this
        /// property therefore changes connection state, and every method below that tests AUGUSTA
        /// can do so more than once per call.
        /// </summary>
        private bool AUGUSTA {
            get {
                if (comm == null)
                    return false;
                bool lResult = comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA;
                if (!lResult && comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB) {
                    // Both conditions must hold. An Augusta KB device outside KB mode, or with any
                    // other _isQCKB value, stays false here.
                    lResult = comm.isKB && comm._isQCKB == 1;
                    if (lResult)
                        comm.calcNextNGA = true;
                }

                return lResult;
            }
        }

        /// <summary>
        /// True only for the KB device type while comm.isKB holds. Unlike AUGUSTA, it has no side
        /// effect on comm.
        /// </summary>
        private bool AUGUSTA_KB {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB && comm.isKB;
            }
        }

        private bool VP3300 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300;
            }
        }

        /// <summary>
        /// A NEO2 counts only when neither L100 nor L80 passthrough is enabled. With either one
        /// enabled, the device is reported by L100 or L80 instead, so the NEO2 branches of the
        /// methods below do not run for it.
        /// </summary>
        private bool NEO2 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled("") && !comm.l80PassthroughEnabled("");
            }
        }

        private bool VP8800 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800;
            }
        }

        private bool UNIPAYI_V {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V;
            }
        }

        /// <summary>
        /// comm.isKiosk() alone is enough to return true; the device type is compared only when it
        /// returns false.
        /// </summary>
        private bool KIOSKIII {
            get {
                if (comm == null)
                    return false;
                return comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII;
            }
        }

        private bool VENDIII {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII;
            }
        }

        private bool VENDI {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI;
            }
        }

        private bool UNIPAY {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY;
            }
        }

        private bool MINISMARTII {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII;
            }
        }

        /// <summary>
        /// Covers a native L100 and a NEO2 with L100 passthrough, which is exactly the case the
        /// NEO2 check excludes.
        /// </summary>
        private bool L100 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100 || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled(""));
            }
        }

        /// <summary>
        /// Same pattern as L100, applied to L80 passthrough.
        /// </summary>
        private bool L80 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80 || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled(""));
            }
        }
        private bool K100 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100;
            }
        }

        private bool CM100 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100;
            }
        }

        /// <summary>
        /// True for the SECUREMAG, BTMAG, UNIMAG or UNIMAG_PRO device types, so it overlaps with
        /// the separate BTMAG, UNIMAG and UNIMAG_PRO checks below.
        /// </summary>
        private bool SECUREMAG {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO;
            }
        }

        private bool SECUREKEY {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY;
            }
        }

        private bool SREDKEY2 {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2;
            }
        }

        private bool BTPAY {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY;
            }
        }

        private bool BTMAG {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG;
            }
        }

        private bool UNIMAG {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG;
            }
        }

        private bool UNIMAG_PRO {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO;
            }
        }

        private bool TMS {
            get {
                if (comm == null)
                    return false;
                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS;
            }
        }
        #endregion



        /// <summary>
        /// icc_powerOnICC(ref byte[] ATR, byte interfaces)
        /// UniPayI, Augusta, vp8800, UniPayII, Aug MiniSmart, SpectrumPro devices only.
        /// Powers on the card inserted in the device.
        /// </summary>
        /// <param name="ATR">Represents the ATR returned from the card</param>
        /// <param name="interfaces">Used for interface selection. For SpectrumPro this parameter is not used.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_powerOnICC(ref byte[] ATR, byte interfaces) {
            // reData and CMD start as one-byte placeholders. processCommand replaces reData
            // through ref. If CMD is still one byte long after device selection, no supported
            // device matched.
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // Three command families are used. UniPay, MiniSmart II and Augusta get one fixed byte
            // string and SpectrumPro gets another. The VP8800, VP3300, NEO2 and UniPay I V group
            // gets a framed command built by Common.grsiP2Command.
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                CMD = Common.getByteArray("72466E");
            }
            else if (SPECTRUMPRO) {
                CMD = Common.getByteArray("7646600000");
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                // The caller's interfaces byte becomes the only payload byte of the framed
                // command. The fixed-string families never use it.
                CMD = Common.grsiP2Command(44, 18, new byte[] { interfaces }, false);
            }
            // Unsupported-device guard: no branch above ran, so CMD is still the one-byte
            // placeholder and nothing is sent.
            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            // Any non-success code from processCommand is returned unchanged, and ATR is left as
            // the caller passed it.
            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse

            // The device properties are evaluated again here rather than cached. Short-reply
            // success needs a leading 0x06 and at least one more byte. A failed reply of 3 or 6
            // bytes starting with 0x15 carries its error in bytes 1 and 2. For example, 15 01 02
            // gives (0x01 << 8) + 0x02 = 0x0102, cast to RETURN_CODE. Any other failure becomes
            // RETURN_CODE_ERR_CMD_RESPONSE.
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                if (reData[0] != 0x06 || reData.Length < 2) {
                    if (reData.Length == 3 || reData.Length == 6) {
                        if (reData[0] == 0x15)
                            return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                    }

                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }

                // The ATR is every byte after the leading 0x06; for example, a 12-byte reply
                // yields an 11-byte ATR.
                ATR = new byte[reData.Length - 1];
                System.Buffer.BlockCopy(reData, 1, ATR, 0, ATR.Length);
                // This hex rendering is used only for the debug log line.
                string sATR = string.Join<string>("", ATR.Select(b => b.ToString("X2")).ToArray());
                Profile.DebugWriteLine(comm.ident, "ATR string: " + sATR, 0);
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                // A reply that is a single zero byte maps to an invalid-parameter error before any
                // offset is read.
                if (reData.Length == 1 && reData[0] == 0x00)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                // When byte 8 is 51 or 52, every later field sits one byte further on, so each
                // index below adds reDataOffset.
                int reDataOffset = 0;
                if (reData != null && reData.Length > 8) {
                    if (reData[8] == 51 || reData[8] == 52) {
                        reDataOffset = 1;
                    }
                }


                // A non-zero status byte at position 11 (+offset) is translated by
                // Common.getIDGError, together with byte 9.
                if (reData != null && reData[11 + reDataOffset] != 0)
                    return Common.getIDGError(reData[9], reData[11 + reDataOffset], 0);

                // The ATR length is a big-endian 16-bit value in bytes 12 and 13 (+offset); for
                // example, 0x00 0x0A gives 10. The ATR itself starts at byte 14 (+offset).
                ATR = new byte[reData[12 + reDataOffset] * 0x100 + reData[13 + reDataOffset]];
                Array.Copy(reData, 14 + reDataOffset, ATR, 0, ATR.Length);

            }
            else if (SPECTRUMPRO) {
                // SpectrumPro uses the same 0x06/0x15 short-reply check but returns no ATR bytes.
                // On success, ATR is set to an empty array.
                if (reData[0] != 0x06 || reData.Length < 2) {
                    if (reData.Length == 3 || reData.Length == 6) {
                        if (reData[0] == 0x15)
                            return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }

                ATR = new byte[0];

            }
            #endregion
            // Every failure path has already returned, so rs is RETURN_CODE_DO_SUCCESS here.
            return rs;
        }


        /// <summary>
        /// icc_getReadingCharacteristics(ref string mode)
        /// MiniSmart II devices only
        /// Retrieve the current reading mode characteristics.
        /// </summary>
        /// <param name="mode">Encrypt reading mode, possible value: 0 - Single Reading, 1 - N/A, 2 - Continuous Reading.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getReadingCharacteristics(ref string mode) {
            // Only MiniSmart II gets a command. Other devices reach the one-byte CMD guard and
            // return RETURN_CODE_ERR_CMD_RESPONSE.
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            if (MINISMARTII) {
                // Same request bytes as icc_getFunctionStatus, so both methods read the same
                // setting and decode reply byte 5.
                CMD = Common.getByteArray("72520111");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse

            // Short-reply check, as in icc_powerOnICC.
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // Only a 6-byte reply sets mode. It becomes the one-character string whose code is
            // byte 5; for example, 0x32 gives "2". A reply of any other length still succeeds but
            // leaves mode as the caller passed it.
            if (reData.Length == 6) {
                Char[] C = new Char[1];
                C[0] = (char)reData[5];
                mode = new string(C);
            }


            #endregion

            return rs;
        }

        /// <summary>
        /// icc_setReadingCharacteristics(int mode)
        /// MiniSmart II devices only
        /// Set the current reading mode characteristics.
        /// </summary>
        /// <param name="mode">Encrypt reading mode, possible value: 0 - Single Reading, 2 - Continuous Reading.Once triggered, periodic polling will take place until session is opened or ID_UIMAG_CMD_SETTINGS_CANCEL is sent.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setReadingCharacteristics(int mode) {

            // Accepts 0 to 2. Mode 1 therefore passes this check and is sent, although only 0 and
            // 2 are described for it.
            if (mode < 0 || mode > 2)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            if (MINISMARTII) {
                // The mode digit is appended to the hex text, so the value byte is 0x30 plus mode.
                // Mode 2 gives "725301110132", the same bytes icc_enable sends with notification.
                // Mode 0 gives the bytes icc_disable sends.
                CMD = Common.getByteArray("72530111013" + mode);
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse

            // No length check applies here: success is just a leading 0x06.
            if (reData[0] != 0x06) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            //Only support for mode 0 and 2
            Boolean tmpBurstMode = false;
            Boolean tmpAutoPoll = false;

            // The local polling flags change only after the device acknowledges. Mode 2 turns
            // burstMode and autoPoll on; modes 0 and 1 turn both off.
            if (mode == 2) {
                tmpBurstMode = true;
                tmpAutoPoll = true;
            }
            if (comm != null) {
                comm.burstMode = tmpBurstMode;
                comm.autoPoll = tmpAutoPoll;
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_powerOffICC()
        /// All devices.
        /// Powers off the card for UniPayI, Augusta, vp8800, UniPayII, and Aug MiniSmart, PowOffIndex must be set to Interface.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_powerOffICC() {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // Command per device family, as in icc_powerOnICC. The framed variant always sends
            // interface byte 0x20 instead of taking one from the caller.
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                CMD = Common.getByteArray("72464D");
            }
            else if (SPECTRUMPRO) {
                CMD = Common.getByteArray("7646670000");
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                CMD = Common.grsiP2Command(44, 24, Common.getByteArray("20"), false);
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            // SpectrumPro replies are not parsed below, so for that device the result is just
            // processCommand's code.
            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                // Success needs only a leading 0x06; error decoding matches icc_powerOnICC.
                if (reData[0] != 0x06) {
                    if (reData.Length == 3 || reData.Length == 6) {
                        if (reData[0] == 0x15)
                            return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                // Framed-reply checks, including the byte-8 shift, as in icc_powerOnICC. A zero
                // status byte means success, and no data is read.
                if (reData.Length == 1 && reData[0] == 0x00)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                int reDataOffset = 0;
                if (reData != null && reData.Length > 8) {
                    if (reData[8] == 51 || reData[8] == 52) {
                        reDataOffset = 1;
                    }
                }

                if (reData != null && reData[11 + reDataOffset] != 0)
                    return Common.getIDGError(reData[9], reData[11 + reDataOffset], 0);
            }
            #endregion

            return rs;
        }



        /// <summary>
        /// icc_getICCStatus(ref byte[] status, ref byte[] atr)
        /// SpectrumPro only.
        /// Checks the PowerStatus and Cardstatus.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getICCStatus(ref byte[] status, ref byte[] atr) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // SpectrumPro only. It sends the same request bytes as the SpectrumPro branch of
            // icc_getICCReaderStatus but returns the raw status and ATR fields instead of one
            // summary byte.
            if (SPECTRUMPRO) {
                CMD = Common.getByteArray("7646610000");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = RETURN_CODE.RETURN_CODE_DO_SUCCESS;


            rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // Byte 6 is the status length, and the status bytes start at byte 8. The ATR length
            // byte follows the status block, and the ATR starts two bytes after that length byte.
            // For example, reData[6] = 2 puts status in bytes 8-9, the ATR length at byte 10 and
            // the ATR from byte 12.
            if (SPECTRUMPRO) {
                //Card status
                status = new byte[reData[6]];
                Array.Copy(reData, 8, status, 0, status.Length);

                //ATR
                int iATRLen = reData[status.Length + 8];
                atr = new byte[iATRLen];
                // An ATR length of zero leaves atr as an empty array and copies nothing.
                if (iATRLen > 0)
                    Array.Copy(reData, status.Length + 8 + 2, atr, 0, iATRLen);
            }
            #endregion

            return rs;
        }



        /// <summary>
        /// icc_getICCReaderStatus(ref byte status)
        /// UniPayI, Augusta, vp8800, UniPayII, Aug MiniSmart, SpectrumPro devices only.
        /// Checks the PowerStatus of the card.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getICCReaderStatus(ref byte status) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // The VP group sends a framed command with interface byte 0x20; the short-reply
            // devices and SpectrumPro use fixed strings.
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                byte[] interfaces = new byte[] { 0x20 };
                CMD = Common.grsiP2Command(0x60, 0x14, interfaces, false);
            }
            else if (UNIPAY || MINISMARTII || AUGUSTA) {
                CMD = Common.getByteArray("724624");
            }
            else if (SPECTRUMPRO) {
                CMD = Common.getByteArray("7646610000");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = RETURN_CODE.RETURN_CODE_DO_SUCCESS;


            rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            // The framed reply must be non-null, non-empty, not a lone zero byte, and at least 15
            // bytes long; otherwise the result is invalid-parameter. Positions here are fixed,
            // without the byte-8 shift the other framed parsers apply.
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                if (reData == null)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                if (reData.Length == 0)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                if (reData.Length == 1 && reData[0] == 0 || reData.Length < 0x0F)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                // A non-zero status at byte 11 is translated by Common.getIDGError, together with
                // byte 9.
                if (reData.Length > 11 && reData[11] != 0)
                    return Common.getIDGError(reData[9], reData[11], 0);

                // At least 15 bytes are guaranteed above, so status is byte 14.
                if (reData.Length > 14) {
                    status = reData[14];
                }

                // This early return keeps the VP group out of the short-reply parsing below.
                return rs;
            }



            // Short-reply check shared by the UniPay/MiniSmart/Augusta branch and the SpectrumPro
            // branch.
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            if (UNIPAY || MINISMARTII || AUGUSTA) {
                // svc holds every byte after the leading 0x06. Only its first element, reply byte
                // 1, becomes status.
                byte[] svc = new byte[reData.Length - 1];             
                for (int i = 0; i < reData.Length - 1; i ++) {
                    svc[i] = reData[i + 1];
                }
                status = svc[0];
            }
            else if (SPECTRUMPRO) {

                //PowerStatus
                //0x00	IC card non-powered
                //0x02	IC Card has been pnwered(contact EMV card or contactless card), but the card is not activated
                //0x01	Fetled IC card in the slot, but the card has not been powered                                
                status = 0x00;

                //Card present?
                if ((reData[8] & 0x01) == 0x01)
                    status = 0x02;

                // Status is built from two reply bytes: bit 0 of byte 8 sets 0x02, and a non-zero
                // byte 9 adds 1. For example, byte 8 = 0x01 with byte 9 = 0x05 gives 0x03. With
                // neither condition, status stays 0x00.
                if (reData[9] > 0)
                    status = (byte)(status + 0x01);
            }
            #endregion

            return rs;
        }


        /// <summary>
        /// icc_exchangeAPDU(string c_APDU, ref byte[] reData)
        /// UniPayI, Augusta, vp8800, UniPayII, Aug MiniSmart, SpectrumPro devices only.
        /// For sending APDUs through the active interface.
        /// </summary>
        /// <param name="APDU">String of bytes for ADPUs: "82*84 00 01 XX…XX+2 Byte +XX …XX"</param>
        /// <param name="reData">response including head and length</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_exchangeAPDU(string c_APDU, ref byte[] reData) {
            byte[] rsp = new byte[1];
            byte[] CMD = new byte[1];

            // Short-reply devices reject a null or empty APDU string before building the command.
            // Otherwise the APDU text is appended to a fixed hex prefix and converted by
            // Common.getByteArray, so it must be in the same hex form.
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                if (c_APDU == null || c_APDU.Length == 0)
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                CMD = Common.getByteArray("724641" + c_APDU);
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                // The VP group puts interface byte 0x20 in front of the APDU inside the framed
                // command. No empty check applies here, so a null or empty c_APDU leaves just the
                // "20" text to convert.
                CMD = Common.grsiP2Command(44, 19, Common.getByteArray("20" + c_APDU), false);
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref rsp, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                // On success, the whole reply is returned in reData, leading 0x06 included.
                if (rsp[0] != 0x06) {
                    if (rsp.Length == 3 || rsp.Length == 6) {
                        if (rsp[0] == 0x15)
                            return (RETURN_CODE)((rsp[1] << 8) + rsp[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }

                reData = rsp;
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V) {
                if (rsp.Length == 1 && rsp[0] == 0x00)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                // Same byte-8 shift as in icc_powerOnICC.
                int rspOffset = 0;
                if (rsp != null && rsp.Length > 8) {
                    if (rsp[8] == 51 || rsp[8] == 52) {
                        rspOffset = 1;
                    }
                }

                if (rsp != null && rsp[11 + rspOffset] != 0)
                    return Common.getIDGError(rsp[9], rsp[11 + rspOffset], 0);

                // The response data is everything from byte 14 (+offset) to the end. For example,
                // a 20-byte reply with no shift returns 6 bytes.
                reData = new byte[rsp.Length - (14 + rspOffset)];
                Array.Copy(rsp, 14 + rspOffset, reData, 0, reData.Length);
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_exchangeEncryptedAPDU(string c_APDU, ref byte[] reData)
        /// UniPayI, Augusta, UniPayII, Aug MiniSmart devices only.
        /// For sending Encrypted APDUs through the active interface.
        /// </summary>
        /// <param name="c_APDU">String of bytes for ADPUs: "82*84 00 01 XX…XX+2 Byte +XX …XX"</param>
        /// <param name="reData">byte array containing response message</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_exchangeEncryptedAPDU(string c_APDU, ref byte[] reData) {
            byte[] rsp = new byte[1];
            byte[] CMD = new byte[1];

            // Only the short-reply devices are served. The framed group has no branch here and
            // stops at the CMD guard.
            if (UNIPAY || MINISMARTII || AUGUSTA) {
                if (c_APDU == null || c_APDU.Length == 0)
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                CMD = Common.getByteArray("724663" + c_APDU);
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref rsp, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            // As in icc_exchangeAPDU, success returns the full reply, including its leading 0x06.
            if (rsp[0] != 0x06) {
                if (rsp.Length == 3 || rsp.Length == 6) {
                    if (rsp[0] == 0x15)
                        return (RETURN_CODE)((rsp[1] << 8) + rsp[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }


            reData = rsp;
            #endregion

            return rs;
        }


        /// <summary>
        /// icc_getAPDU_KSN(ref byte[] ksn)
        /// Augusta, UniPayII,  Aug MiniSmart devices only.
        /// </summary>
        /// <param name="ksn">array of bytes to contain ksn value</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getAPDU_KSN(ref byte[] ksn) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            if (AUGUSTA || MINISMARTII || UNIPAY) {
                // Fixed request shared by Augusta, MiniSmart II and UniPay; other devices stop at
                // the CMD guard.
                CMD = Common.getByteArray("724662");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            byte[] svc = reData;
            int length = reData.Length;

            // ksn is replaced by a zero-filled 10-byte array before the length check. A caller
            // therefore receives that array even when the call then fails.
            ksn = new byte[10];

            // The reply must be exactly 11 bytes: the leading 0x06 plus 10 KSN bytes. Any other
            // length is invalid-parameter.
            if (length - 1 != 10)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // Copies reply bytes 1-10 into ksn positions 0-9.
            for (int i = 1; i < length; i++) {
                ksn[i - 1] = svc[i];
            }


            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getExpiryDateOption(ref byte[] reData)
        /// Augusta, UniPayII, MiniSmart devices only.
        /// </summary>
        /// <param name="option">Get EMV transaction expiry date can be chosen.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getExpiryDateOption(ref byte[] reData) {
            byte[] rsp = new byte[1];
            byte[] CMD = new byte[1];


            // Fixed request. Success returns the whole reply, leading 0x06 included, with no
            // decoding.
            if (AUGUSTA || MINISMARTII || UNIPAY) {
                CMD = Common.getByteArray("72520108");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref rsp, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            // Success needs only a leading 0x06 here, so even a one-byte reply is returned as is.
            if (rsp[0] != 0x06) {
                if (rsp.Length == 3 || rsp.Length == 6) {
                    if (rsp[0] == 0x15)
                        return (RETURN_CODE)((rsp[1] << 8) + rsp[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            reData = rsp;
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_setKeyTypeForICCDUKPT(byte encryption)
        /// Augusta, UniPayII, MiniSmart devices only.
        /// Configurating specific EMV DUKPT KEY index.
        /// </summary>
        /// <param name="encryption">reset the key index to 0.For Augusta and Unipay II use AES-ECB. 1 //reset the key index to 0xFF.  For Unipay II use triple DES-ECB.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setKeyTypeForICCDUKPT(byte encryption) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // Only 0 and 1 are accepted. The value selects one of two fixed command strings that
            // differ only in the last byte.
            if (encryption != 0 && encryption != 1)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // MiniSmart II and UniPay use one prefix and Augusta another. VP devices get no
            // command and fail at the CMD guard.
            if (MINISMARTII || UNIPAY) {
                string strCMD;
                if (encryption == 0)
                    strCMD = "725301010100";
                else
                    strCMD = "725301010101";
                CMD = Common.getByteArray(strCMD);
            }
            else if (AUGUSTA) {
                string strCMD;
                if (encryption == 0)
                    strCMD = "785301020100";
                else
                    strCMD = "785301020101";
                CMD = Common.getByteArray(strCMD);
            }
            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            #endregion

            return rs;
        }



        /// <summary>
        /// icc_setSetting(byte setting, byte[] val)
        /// Augusta, Aug MiniSmart devices only.
        /// </summary>
        /// <param name="key">index/setting</param>
        /// <param name="val">Corresponding Byte Array. refer to doc for list of possible values.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setSetting(byte setting, byte[] val) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];
            // Passed as processCommand's third argument, the position where most methods here pass
            // true literally; its value is true.
            bool mSCMD015or16 = true;

            // A null value array is rejected before any device check. An empty array is allowed
            // and sends length 00.
            if (val == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            int LenData = val.Length;

            if (AUGUSTA || MINISMARTII) {
                // The command text is the prefix, then the setting as two hex digits, then the
                // data length as two hex digits, then the data as rendered by
                // Common.getHexStringFromBytes. For example, setting 0x11 with three data bytes
                // begins "72530111" followed by "03".
                CMD = Common.getByteArray("725301" + setting.ToString("X2") + LenData.ToString("X2") + Common.getHexStringFromBytes(val));
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, mSCMD015or16, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getSettings(byte setting, ref byte[] value)
        /// Augusta, MiniSmart devices only.
        /// Get EMV transaction setting values based on the given index.
        /// </summary>
        /// <param name="setting">index/setting</param>
        /// <param name="value">array of bytes containing exchanged data.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getSettings(byte setting, ref byte[] value) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];
            bool mSCMD015or16 = true;

            if (AUGUSTA || MINISMARTII) {
                // The setting index is appended as two hex digits; for example, 0x20 gives
                // "72520120".
                CMD = Common.getByteArray("725201" + setting.ToString("X2"));
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, mSCMD015or16, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // Byte 4 gives the value length, and the value starts at byte 5. For example, byte 4 =
            // 2 copies bytes 5-6. A zero length leaves value unchanged.
            if (reData[4] > 0) {
                value = new byte[reData[4]];
                Buffer.BlockCopy(reData, 5, value, 0, reData[4]);
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getSetting(byte setting, ref byte value)
        /// Augusta, MiniSmart devices only.
        /// </summary>
        /// <param name="setting">index/setting</param>
        /// <param name="value">value of the set index</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getSetting(byte setting, ref byte value) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];
            bool mSCMD015or16 = true;

            // Sends the same request as icc_getSettings but keeps only a single byte.
            if (AUGUSTA || MINISMARTII) {
                CMD = Common.getByteArray("725201" + setting.ToString("X2"));
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, mSCMD015or16, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // The value is reply byte 5, the position where icc_getSettings starts its copy.
            value = reData[5];
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getKeyTypeForICCDUKPT(ref byte type)
        /// Augusta, UniPayII and MiniSmart devices only.
        /// Retrieves the EMV DUKPT KEY index.
        /// </summary>
        /// <param name="type">current configuration of EMV DUKPT KEY index. 0 - AES, 1 - DES</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getKeyTypeForICCDUKPT(ref byte type) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];


            // Same device split as icc_setKeyTypeForICCDUKPT, with read prefixes in place of the
            // write prefixes.
            if (MINISMARTII || UNIPAY) {
                CMD = Common.getByteArray("72520101");
            }
            else if (AUGUSTA) {
                CMD = Common.getByteArray("78520102");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // Reply byte 5 holds the stored type.
            type = reData[5];
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getKeyFormatForICCDUKPT(ref byte format)
        /// Augusta, UniPayII, MiniSmart, vp8800, UniPayI_V and Kiosk III devices only.
        /// Retrieves the EMV DUKPT KEY index format.
        /// </summary>
        /// <param name="format">KSN value</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getKeyFormatForICCDUKPT(ref byte format) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // Three families again. Here the framed group also includes Kiosk III and sends no
            // payload.
            if (MINISMARTII || UNIPAY) {
                CMD = Common.getByteArray("72520102");
            }
            else if (AUGUSTA) {
                CMD = Common.getByteArray("78520103");
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || KIOSKIII) {
                CMD = Common.grsiP2Command(199, 51, null, false);
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            // Framed replies are parsed and returned inside this block, using the byte-8 shift.
            // The format is the first data byte, at position 14 (+offset).
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || KIOSKIII) {
                if (reData.Length == 1 && reData[0] == 0x00)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                int reDataOffset = 0;
                if (reData != null && reData.Length > 8) {
                    if (reData[8] == 51 || reData[8] == 52) {
                        reDataOffset = 1;
                    }
                }


                if (reData != null && reData[11 + reDataOffset] != 0)
                    return Common.getIDGError(reData[9], reData[11 + reDataOffset], 0);

                format = reData[14 + reDataOffset];

                return rs;
            }

            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // Short replies carry the format in byte 5.
            format = reData[5];
            #endregion

            return rs;
        }


        /// <summary>
        /// icc_setKeyFormatForICCDUKPT(byte encryption)
        /// Augusta, UniPayII, MiniSmart, vp8800, UniPayI_V, Kiosk III devices only.
        /// Configurating specific EMV DUKPT KEY index format.
        /// </summary>
        /// <param name="encryption">Note: During EMV transactions, the KSN value sent by the device would follow the format configured by this command. 0 - 16 bytes, 1 - 10 bytes</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setKeyFormatForICCDUKPT(byte encryption) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            // Only 0 and 1 are accepted. The framed group sends the byte itself as payload; the
            // others choose between fixed strings ending in 00 or 01.
            if (encryption != 0 && encryption != 1)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            if (MINISMARTII || UNIPAY) {
                string strCMD;
                if (encryption == 0)
                    strCMD = "725301020100";
                else
                    strCMD = "725301020101";
                CMD = Common.getByteArray(strCMD);
            }
            else if (AUGUSTA) {
                string strCMD;
                if (encryption == 0)
                    strCMD = "785301030100";
                else
                    strCMD = "785301030101";
                CMD = Common.getByteArray(strCMD);
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || KIOSKIII) {
                // The single payload byte is the caller's encryption value, already limited to 0
                // or 1.
                CMD = Common.grsiP2Command(199, 0x32, new byte[] { encryption }, false);
            }
            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            // For the framed group, success is a zero status byte; no data is read.
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V || KIOSKIII) {
                if (reData.Length == 1 && reData[0] == 0x00)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                int reDataOffset = 0;
                if (reData != null && reData.Length > 8) {
                    if (reData[8] == 51 || reData[8] == 52) {
                        reDataOffset = 1;
                    }
                }

                if (reData != null && reData[11 + reDataOffset] != 0)
                    return Common.getIDGError(reData[9], reData[11 + reDataOffset], 0);
            }
            else { 

                // Every non-framed device uses the short-reply check.
                if (reData[0] != 0x06) {
                    if (reData.Length == 3 || reData.Length == 6) {
                        if (reData[0] == 0x15)
                            return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_setClearPANID(byte prePan, byte postPan)
        /// Augusta, UniPayI, UniPayII, MiniSmart devices only.
        /// Configurating PAN ID.
        /// </summary>
        /// <param name="prePan">index/setting</param>         
        /// <param name="postPan">Length of data to set</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setClearPANID(byte prePan, byte postPan) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];


            // Only MiniSmart II builds a command. prePan must be 0-6 and postPan 0-4, and each is
            // appended as two hex digits; for example, prePan 4 and postPan 2 append "04" then
            // "02".
            if (MINISMARTII) {
                if (prePan < 0 || prePan > 6)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                if (postPan < 0 || postPan > 4)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                CMD = Common.getByteArray("7253012002" + prePan.ToString("X2") + postPan.ToString("X2"));
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            // Success is only a leading 0x06; nothing is read back.
            if (reData[0] != 0x06) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getClearPANID(ref byte prePan, ref byte postPan)
        /// Augusta, MiniSmart devices only.
        /// Retrieving PAN ID.
        /// </summary>
        /// <param name="prePan">Current configuration of number of digits to be masked in the front.</param>
        /// <param name="postPan">Current configuration of number of digits to be masked in the back.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getClearPANID(ref byte prePan, ref byte postPan) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            if (MINISMARTII) {
                CMD = Common.getByteArray("72520120");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // The two values are the last two reply bytes, whatever the reply length. For example,
            // a reply ending 04 02 gives prePan 4 and postPan 2.
            prePan = reData[reData.Length - 2];
            postPan = reData[reData.Length - 1];
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_setICCNotification(bool turnOn)
        /// Augusta, UniPayII, MiniSmart devices only.
        /// </summary>
        /// <param name="turnOn">true - Card activated Notification is turned on. false - Card activated Notification is turned off.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_setICCNotification(bool turnOn) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            if (MINISMARTII || UNIPAY || AUGUSTA) {
                string strCMD;
                // Off selects the string ending in FF and on the string ending in 01; both write
                // the same setting.
                if (!turnOn)
                    strCMD = "7253011001FF";
                else
                    strCMD = "725301100101";
                CMD = Common.getByteArray(strCMD);
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            rs = comm.processCommand(CMD, ref reData, true, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06) {
                // The ifs are nested without braces: the 0x15 test applies only to 3- or 6-byte
                // replies, and every other failure falls through to RETURN_CODE_ERR_CMD_RESPONSE.
                if (reData.Length == 3 || reData.Length == 6)
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            #endregion

            return rs;
        }


        /// <summary>
        /// icc_enable(bool withNotification)
        /// Augusta, devices only.
        /// Enabling EMV Function.
        /// </summary>
        /// <param name="withNotification">true - With Notification (Before exchanging APDUs with IC Card with embedded Reader Interface, card activated notification should be read first) false - No Notification.</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_enable(bool withNotification) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];

            bool mSCMD015or16 = true;

            // Augusta only. With notification, the value byte is 0x32; without it, 0x31.
            // icc_disable writes 0x30 to the same setting, and icc_getFunctionStatus decodes all
            // three values.
            if (AUGUSTA) {
                if (withNotification) {
                    CMD = Common.getByteArray("725301110132");
                }
                else {
                    CMD = Common.getByteArray("725301110131");
                }
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            // mSCMD015or16 is true, so this call passes the same arguments as the methods that
            // pass true directly.
            RETURN_CODE rs = comm.processCommand(CMD, ref reData, mSCMD015or16, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_disable()
        /// Augusta devices only.
        /// Disabling EMV Function.
        /// </summary>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_disable() {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];
            bool mSCMD015or16 = true;

            // Writes the 0x30 value that icc_getFunctionStatus reports as disabled.
            if (AUGUSTA) {
                CMD = Common.getByteArray("725301110130");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, mSCMD015or16, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            #endregion

            return rs;
        }

        /// <summary>
        /// icc_getFunctionStatus(ref bool enabled, ref bool withNotification)
        /// Augusta, MiniSmart devices only.
        /// </summary>
        /// <param name="enabled">"true - enabled. false - disabled."</param>
        /// <param name="withNotification">"Gets the state of Active notification. Note: If external APDUs is not enabled, withnotification will always be false."</param>
        /// <returns>RETURN_CODE</returns>
        public RETURN_CODE icc_getFunctionStatus(ref bool enabled, ref bool withNotification) {
            byte[] reData = new byte[1];
            byte[] CMD = new byte[1];
            bool mSCMD015or16 = true;

            // Same request as icc_getReadingCharacteristics, but the reply is decoded into two
            // flags.
            if (AUGUSTA || MINISMARTII ) {
                CMD = Common.getByteArray("72520111");
            }

            if (CMD.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

            RETURN_CODE rs = comm.processCommand(CMD, ref reData, mSCMD015or16, 3000, false, false, false, false, false, false, false, 0, false);
            if (rs != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rs;

            #region parse
            if (reData[0] != 0x06 || reData.Length < 2) {
                if (reData.Length == 3 || reData.Length == 6) {
                    if (reData[0] == 0x15)
                        return (RETURN_CODE)((reData[1] << 8) + reData[2]);
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            // Byte 5 is compared with the character codes '0', '1' and '2' (48, 49, 50). '0'
            // clears enabled and leaves withNotification as passed. '1' means enabled without
            // notification, and '2' means enabled with it. Any other value leaves both references
            // untouched while still returning success.
            byte tmpenabled = reData[5];
            if (tmpenabled == 48)
                enabled = false;
            if (tmpenabled == 49) {
                enabled = true;
                withNotification = false;
            }
            if (tmpenabled == 50) {
                enabled = true;
                withNotification = true;
            }

            #endregion

            return rs;
        }


    }
}
