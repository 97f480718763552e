/*
 * Builds and sends EMV kernel commands for several card-reader families and decodes their replies.
 * Each public method picks a command encoding from the device-family flags, which read the device
 * type from the lazily resolved comm object. It sends the command through comm.processCommand and
 * unpacks the reply in one of two layouts: an ACK/NAK reply, or a framed reply whose status byte
 * sits at index 11 (12 when byte 8 is 0x33 or 0x34). Some families are passed to private helpers
 * or to ZALNORIA_Device.SharedController, usually right after comm.bypassCheck is set. Transaction
 * calls share state on comm (timeout, force-online, processingEMV, emvEvent, callbacks), so
 * emv_authenticateTransaction and emv_completeTransaction rely on values left by
 * emv_startTransaction or emv_activateTransaction.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
namespace GardaTia
{
    /// <summary>
    /// Holds one device identity and resolves its connection on demand. Every command method
    /// re-tests the device-family flags, and each flag reads comm, so a connection that
    /// Profile.getComm starts returning is used from the next flag check on.
    /// </summary>
    public class MilaRex_emv
    {

        /// <summary>
        /// Cached connection. The comm getter replaces it whenever it is null or flagged
        /// uninitialized.
        /// </summary>
        private MilaRexComm _comm = null;

        /// <summary>
        /// Identity handed to Profile.getComm to find the connection that belongs to this instance.
        /// </summary>
        private string _ident;

        /// <summary>
        /// Set to DateTime.Now once a transaction start, activation, authentication or completion
        /// command has been sent without an error code.
        /// </summary>
        private DateTime emvStart;

        /// <summary>
        /// Only stores the identity. No connection is looked up until comm is first read.
        /// </summary>
        public MilaRex_emv(string ident)
        {
            _ident = ident;
        }

        public MilaRexComm comm
        {
            // Retries the Profile lookup on every read while the cached object is missing or
            // flagged uninitialized. If the lookup yields null, a placeholder MilaRexComm flagged
            // uninitialized is cached. Callers therefore always get an object, and the next read
            // tries the lookup again.
            get
            {
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);
                if (_comm == null)
                {
                    _comm = new MilaRexComm();
                    _comm.uninitialized = true;
                    
                }
                return _comm;
            }
            // An object assigned here whose uninitialized flag is set does not stay: the next read
            // replaces it through Profile.getComm.
            set
            {
                _comm = value;
            }
        }

        /// <summary>
        /// Each device-family flag below reads comm, which may repeat the Profile lookup, and
        /// compares getDeviceType with one family. The flags are evaluated again in every
        /// condition, so a method that tests them several times sees the device current at each
        /// test.
        /// </summary>
        private bool SPECTRUMPRO
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO;
            }
        }
        /// <summary>
        /// True for the AUGUSTA type, and also for an AUGUSTA_KB device in KB mode whose _isQCKB
        /// field is 1. In that second case reading the flag sets comm.calcNextNGA, so simply
        /// testing AUGUSTA in a condition changes comm state.
        /// </summary>
        private bool AUGUSTA
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                bool isNew =  comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA;
                // Reached only when the type is not AUGUSTA. An AUGUSTA_KB in KB mode with _isQCKB
                // other than 1 leaves this flag false but still satisfies AUGUSTA_KB below.
                if (!isNew && comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
                {
                    isNew = comm.isKB && comm._isQCKB==1;
                    if (isNew)
                    {
                        comm.calcNextNGA = true;
                    }
                }
                return isNew;
            }
        }

        /// <summary>
        /// True when the type is AUGUSTA_KB and comm.isKB is set. With _isQCKB equal to 1 both this
        /// flag and AUGUSTA are true, so branches that list only AUGUSTA, such as the ones in
        /// emv_startTransaction and emv_retrieveTransactionResult, still cover that device.
        /// </summary>
        private bool AUGUSTA_KB
        {
            get
            {
                if (comm == null) return false;
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB && comm.isKB;
            }
        }
        private bool VP3300
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VP3300;
            }
        }
        /// <summary>
        /// A NEO2 counts here only when neither L100 nor L80 passthrough is enabled. With either
        /// one enabled the device is reported by L100 or L80 instead, so every NEO2 branch in this
        /// class skips it.
        /// </summary>
        private bool NEO2
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled("") && !comm.l80PassthroughEnabled("");
            }
        }
        private bool VP8800
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VP8800;
            }
        }

        private bool UNIPAYI_V
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAYI_V;
            }
        }

        /// <summary>
        /// True for any comm that reports isKiosk, not only for the KIOSKIII type.
        /// </summary>
        private bool KIOSKIII
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.isKiosk() || comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSKIII;
            }
        }
        private bool VENDIII
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VENDIII;
            }
        }
        private bool VENDI
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_VENDI;
            }
        }
        private bool UNIPAY
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAY;
            }
        }
        private bool MINISMARTII
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII;
            }
        }
        /// <summary>
        /// Besides the L100 type, this covers a NEO2 with L100 passthrough enabled, which the NEO2
        /// flag excludes.
        /// </summary>
        private bool L100
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_L100 || (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled(""));
            }
        }

        /// <summary>
        /// Besides the L80 type, this covers a NEO2 with L80 passthrough enabled.
        /// </summary>
        private bool L80
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_L80 || (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled(""));
            }
        }

        private bool K100
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_K100;
            }
        }
        private bool CM100
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_CM100;
            }
        }
        /// <summary>
        /// Groups several magnetic-reader types under one flag.
        /// </summary>
        private bool SECUREMAG
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return (comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG ||
                    comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREMAG ||
                    comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_BTMAG ||
                    comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIMAG ||
                    comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO);
            }
        }
        private bool SECUREKEY
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREKEY;
            }
        }
        private bool SREDKEY2
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_SREDKEY2;
            }
        }

        private bool BTPAY
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_BTPAY;
            }
        }

        private bool BTMAG
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_BTMAG;
            }
        }
        private bool UNIMAG
        {
            get {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIMAG;
            }
        }

        private bool UNIMAG_PRO
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO;
            }
        }

        private bool TMS
        {
            get
            {
                if (comm == null)
                {
                    return false;
                }
                return comm.getDeviceType() == ZALNORIA_DEVICE_Types.IDT_DEVICE_TMS;
            }
        }


        /// <summary>
        /// This method gets the terminal ID of the EMV kernel.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getTerminalID(ref string response)
        {
            // Both arrays start as one-byte sentinels. buffer is replaced by the reply. tosend
            // keeps its single byte unless a supported family assigns a real command, and the
            // length test below uses that to reject unsupported families with ERR_OTHER. The same
            // pattern opens almost every method in this class.
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];

            // Only SPECTRUMPRO has a command here; every other family ends at the ERR_OTHER
            // return.
            if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724687010000");
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // ACK/NAK reply check shared by the legacy families. A reply that does not start with
            // ACK, or is shorter than two bytes, is an error. A NAK of 3, 6 or 7 bytes carries a
            // big-endian code in bytes 1 and 2, which is returned as the RETURN_CODE: NAK 0x01
            // 0x23 yields 0x0123. Any other non-ACK reply gives ERR_CMD_RESPONSE.
            if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
            {
                if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                {
                    if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                    {
                        return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            // The reply holds the ID length at index 7 and the ID bytes from index 9. A length
            // byte of 8 takes bytes 9 through 16 and decodes them as UTF-8.
            byte[] terminalIDB = new byte[buffer[0x07]];
            Array.Copy(buffer, 9, terminalIDB, 0, terminalIDB.Length);
            response = Encoding.UTF8.GetString(terminalIDB);
            return rt;

        }


        /// <summary>
        /// This method gets the check value of the EMV kernel.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVKernelCheckValue(ref string response)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Three command encodings are used. The VP8800, VP3300, NEO2 and UNIPAYI_V group gets
            // a framed command from grsiP2Command. MINISMARTII and the AUGUSTA variants get a
            // short raw hex command, and SPECTRUMPRO gets a longer one. Any other family keeps the
            // one-byte sentinel.
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x29, 0x08);
            }
            else if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                // comm.calcNextNGA is set before every MINISMARTII/AUGUSTA command in this class;
                // what it changes lives inside MilaRexComm.
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460901");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724609010000");
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // A null or empty reply is rejected before any index is read.
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // The value starts after the ACK byte, and for SPECTRUMPRO after eight more header
                // bytes. A 21-byte SPECTRUMPRO reply yields 21 - 1 - 8 = 12 value bytes, returned
                // as hex text.
                int skip = 0;
                if (SPECTRUMPRO)
                {
                    skip = 8;
                }
                byte[] responseB = new byte[buffer.Length - 1 - skip];
                for (int i = 0; i < buffer.Length - 1 - skip; i++)
                {
                    responseB[i] = buffer[i + 1 + skip];
                }
                response = Common.getHexStringFromBytes(responseB);

            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // In the framed layout a reply that is a single zero byte means the reader does
                // not support the command.
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                // Framed reply layout used throughout the class. Byte 8 equal to 0x33 or 0x34
                // shifts every later field by one. The status is at 11+offset, a big-endian data
                // length at 12+offset and 13+offset, and the data starts at 14+offset (0x0e).
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                // A nonzero status becomes a RETURN_CODE through Common.getIDGError, which also
                // receives byte 9 of the reply. This test only runs on replies longer than 12
                // bytes.
                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }

                // Repeats the status test without the length guard, so a nonzero status also ends
                // the call for replies of 12 bytes or fewer.
                if (buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }

                // The data length is big-endian: bytes 0x00 0x14 give 20 bytes, copied from
                // 14+offset and returned as hex text.
                byte[] responseB = new byte[(buffer[12 + offset] * 0x100) + buffer[13 + offset]];
                Array.Copy(buffer, 0x0e + offset, responseB, 0, responseB.Length);
                response = Common.getHexStringFromBytes(responseB);
            }
            return rt;
        }
        /// <summary>
        /// This method gets the check value of the EMV configuration.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVConfigurationCheckValue(ref string response)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Same flow as emv_getEMVKernelCheckValue, with the configuration sub-command in each
            // encoding and the same reply unpacking.
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x29, 0x09);
            }
            else if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460902");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724609020000");
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                int skip = 0;
                if (SPECTRUMPRO)
                {
                    skip = 8;
                }
                byte[] responseB = new byte[buffer.Length - 1 - skip];
                for (int i = 0; i < buffer.Length - 1 - skip; i++)
                {
                    responseB[i] = buffer[i + 1 + skip];
                }
                response = Common.getHexStringFromBytes(responseB);
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                // Only the length-guarded status test is made here before the data length fields
                // are read.
                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }

                byte[] responseB = new byte[(buffer[12 + offset] * 0x100) + buffer[13 + offset]];
                Array.Copy(buffer, 0x0e + offset, responseB, 0, responseB.Length);
                response = Common.getHexStringFromBytes(responseB);
            }
            return rt;
        }
        /// <summary>
        /// This method gets the EMV kernel version in ASCII.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVKernelVersionExt(ref string response)
        {
            // These families have no extended version query, so they get the plain kernel version
            // from emv_getEMVKernelVersion. Only the framed group sends the extended sub-command.
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                return emv_getEMVKernelVersion(ref response);
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x29, 0x07);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }

            byte[] responseB = new byte[(buffer[12 + offset] * 0x100) + buffer[13 + offset]];
            Array.Copy(buffer, 0x0e + offset, responseB, 0, responseB.Length);
            // The extended version is decoded as ASCII text rather than returned as hex.
            response = Encoding.ASCII.GetString(responseB);
            return rt;
        }
        /// <summary>
        /// This method gets the EMV kernel version in ASCII.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getEMVKernelVersion(ref string response)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // The version is sent back as text in all three layouts, but each layout puts it at a
            // different position, handled below.
            if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x29, 0x06);
            }
            else if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460802");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724608020000");
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            // For MINISMARTII and the AUGUSTA variants the version text is everything after the
            // ACK byte.
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                byte[] responseB = new byte[buffer.Length - 1];
                for (int i = 0; i < buffer.Length - 1; i++)
                {
                    responseB[i] = buffer[i + 1];
                }
                response = Encoding.ASCII.GetString(responseB);
            }
            else if (SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // SPECTRUMPRO gives a one-byte length at index 7 and the text from index 9.
                byte[] responseB = new byte[buffer[7]];
                Array.Copy(buffer, 7 + 2, responseB, 0, responseB.Length);
                response = Encoding.ASCII.GetString(responseB);
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                
                // Framed replies use the usual big-endian length at 12+offset and data from
                // 14+offset.
                byte[] responseB = new byte[(buffer[12 + offset] * 0x100) + buffer[13 + offset]];
                Array.Copy(buffer, 0x0e + offset, responseB, 0, responseB.Length);
                response = Encoding.ASCII.GetString(responseB);
            }
            return rt;
        }

        /// <summary>
        /// This method removes all application data from the EMV kernel for the given application identifier.
        /// For entAES encrypted readers the use of emv_setConfigurationData is preferred.
        /// </summary>
        /// <param name="AID"></param>
        /// <returns></returns>
        private RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            // Null and empty AIDs are rejected before any command is built.
            if (AID == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Wraps the AID in a small TLV and sends it with a framed command. The 9F06 length is
            // the AID byte count as two hex digits, so a 7-byte AID gives 9F06, 07, the seven AID
            // bytes, then DFEE4F0102. Only emv_removeApplicationData calls this, and only for
            // VENDIII.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                tosend = Common.grsiP2Command(0x04, 0x04, Common.getByteArray("9F06"+AID.Length.ToString("X2")+Common.getHexStringFromBytes(AID)+ "DFEE4F0102"), false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }

            return rt;
        }

        /// <summary>
        /// This method removes all application data from the EMV kernel for the given application identifier.
        /// For entAES encrypted readers the use of emv_setConfigurationData is preferred.
        /// </summary>
        /// <param name="AID"></param>
        /// <returns></returns>
        public RETURN_CODE emv_removeApplicationData(byte[] AID)
        {
            // VENDIII devices use the TLV-based removal above, which does its own parameter
            // checks.
            if (VENDIII)
            {
                return ctls_removeApplicationData(AID);
            }
            if (AID == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                // The AID follows its length as two little-endian bytes whose high byte is written
                // as 00: a 7-byte AID gives 07 00 and then the AID.
                tosend = Common.getByteArray("72460102" + AID.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(AID));
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72460102");
                byte[] data = Common.getByteArray(AID.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(AID));
                // comm.bypassCheck is set before each call into SharedController in this class.
                // commandLength then fills tosend from cmd and data.
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);

            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                tosend = Common.grsiP2Command(0x60, 0x02, AID, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                // Removal replies only need to start with ACK; no payload is read.
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V || VP8800)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                if (buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }
        /// <summary>
        /// This method removes the CAPK entry for the given CAPK record. 
        /// For entAES encrypted readers the use of emv_setConfigurationData is preferred.
        /// </summary>
        /// <param name="capk"></param>
        /// <returns></returns>
        public RETURN_CODE emv_removeCAPKIDG(byte[] capk)
        {
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // A CAPK reference must be exactly six bytes. The list built by
            // emv_retrieveCAPKListIDG uses the same size: five RID bytes followed by one index
            // byte.
            if (capk.Length != 6)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                // VP8800 puts 0x02 in front of the six bytes. buffer serves as the payload here
                // and is then overwritten by the reply.
                buffer = new byte[] { 0x02, capk[0],capk[1],capk[2],capk[3],capk[4],capk[5]};
                tosend = Common.grsiP2Command(0xd0, 0x24, buffer, false);
            }else if (VENDIII)
            {
                // VENDIII sends the six bytes unchanged under a different sub-command.
                tosend = Common.grsiP2Command(0xd0, 0x04, capk, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }
        /// <summary>
        /// This method removes the CAPK entry for the given CAPK record. 
        /// For entAES encrypted readers the use of emv_setConfigurationData is preferred.
        /// </summary>
        /// <param name="capk"></param>
        /// <returns></returns>
        public RETURN_CODE emv_removeCAPK(byte[] capk)
        {
            // VENDIII and VP8800 use the framed helper, which demands exactly six bytes. The
            // families below accept any non-empty reference.
            if (VENDIII||VP8800)
            {
                return emv_removeCAPKIDG(capk);
            }
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (capk.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                // The reference bytes follow the command directly, without a length field.
                tosend = Common.getByteArray("72460402" + Common.getHexStringFromBytes(capk));
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72460402");
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, capk, ref tosend);

            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x09, capk, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }
        /// <summary>
        /// This method removes the certificate revocation list
        /// </summary>
        /// <param name="crlList"></param>
        /// <returns></returns>
        public RETURN_CODE emv_removeCRL(byte[] crlList)
        {
            // VP8800 uses its own removal command, which accepts six- or nine-byte entries.
            if (VP8800)
            {
                return emv_removeCRLIDG(crlList);
            }
            if (crlList == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (crlList.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                // The list follows its length as two little-endian bytes: a 9-byte entry gives 09
                // 00.
                tosend = Common.getByteArray("72468502" + crlList.Length.ToString("X2")+"00" + Common.getHexStringFromBytes(crlList));
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72468502");
                byte[] data = Common.getByteArray(crlList.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(crlList));
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);

            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x0d, crlList, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }

        /// <summary>
        /// This method removes all certificate revocation lists from the terminal.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_removeAllCRL()
        {
            // VP8800 clears its lists through emv_removeAllCRLIDG instead.
            if (VP8800)
            {
                return emv_removeAllCRLIDG();
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72468504");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724685040000");
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                // The same sub-command that emv_removeCRL uses, sent here with no payload.
                tosend = Common.grsiP2Command(0x60, 0x0d);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }
        /// <summary>
        /// This method removes the transaction amount log entries from the reader.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_removeTransactionAmountLog()
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];

            // Only VP8800 has this command. The reply's status is checked, but it carries no data.
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x60, 0x0F);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }
        /// <summary>
        /// This method removes all the terminal data from the reader.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_removeTerminalData()
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Clears the terminal data set. Each family's reply is only checked for ACK or a zero
            // framed status.
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460202");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724602020000");
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x05);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }

        /// <summary>
        /// This method removes all CAPK entries from the CA public Key list.
        /// </summary>
        /// <returns></returns>
        private RETURN_CODE emv_removeAllCAPKIDG()
        {
            // buffer starts as the one-byte payload 0x02 that VP8800 needs and is then reused for
            // the reply.
            byte[] buffer=new byte[] {0x02};
            byte[] tosend = new byte[1];
            if (VP8800) { 
                tosend = Common.grsiP2Command(0xd0, 0x25, buffer, false);
            }
            else if (VENDIII){
                // VENDIII sends the sub-command with no payload.
                tosend = Common.grsiP2Command(0xd0, 0x05);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }

        /// <summary>
        /// This method removes all CAPK entries from the CA public Key list.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_removeAllCAPK()
        {
            // VENDIII and VP8800 use the framed helper above. The remaining families each have
            // their own clear-all command.
            if (VENDIII ||VP8800)
            {
                return emv_removeAllCAPKIDG();
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460404");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724604040000");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x09);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }
                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }
        /// <summary>
        /// This method removes all AID entries from the AID list.
        /// </summary>
        /// <returns></returns>
        // the configuration groups are shared with the contactless kernel (04 10 DFEE2D)
        public RETURN_CODE emv_resetConfigurationGroup(int group)
        {
            // Passes the group number unchecked to the contactless helper on comm and returns its
            // result.
            return comm.ctls.ctls_resetConfigurationGroup(group);
        }

        /// <summary>
        /// Clears all AID entries. VP8800 and VENDIII have no branch here and receive ERR_OTHER.
        /// </summary>
        public RETURN_CODE emv_removeAllApplicationData()
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460104");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724601040000");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x02);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            // The framed group is checked first. The else branch handles MINISMARTII, the AUGUSTA
            // variants and SPECTRUMPRO, the only other families that get past the sentinel check.
            if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            else
            {
                // Legacy and SPECTRUMPRO replies only need to start with ACK.
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            return rt;
        }
        /// <summary>
        /// THis method retrieves the AID record from the EMV terminal.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        private RETURN_CODE emv_retrieveAIDListIDG(ref byte[][] response)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Asks for the whole AID configuration. The AID records are extracted from the TLV
            // groups in the reply.
            if (VP8800 || VENDIII||NEO2 )
            {
                tosend = Common.grsiP2Command(0x03, 0x05);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            // Passes 2000 as the extra processCommand argument, as emv_setApplicationData does.
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true, 2000);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if(buffer==null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            if (buffer != null && buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // Everything after the 14+offset header is treated as TLV records.
            // Common.processTLVByFFE4 groups them into one dictionary set per record.
            byte[] records = new byte[buffer.Length - (14 + offset)];
            Array.Copy(buffer, 14 + offset, records, 0, records.Length);

            Dictionary<string, Dictionary<string, string>>[] items = Common.processTLVByFFE4(records, comm.ident);
            // If no records are found, response keeps whatever the caller passed in.
            if (items.Length != 0)
            {
                // isLegacyTags decides where each record's status sits (FFE7 or DFEE4F) and which
                // group tag is rebuilt (FFE4 or DFEE2D).
                bool isLegacy = Common.isLegacyTags(records);
                response = new byte[items.Length][];
                int index = 0;
                foreach (Dictionary<string, Dictionary<string, string>> stream in items)
                {
                    Dictionary<string, string> recordStream = null;
                    if (stream.TryGetValue("unencrypted", out recordStream))
                    {
                        string temp = null;
                        string key = "FFE7";
                        if (isLegacy == false)
                        {
                            key = "DFEE4F";
                        }
                        if (recordStream.TryGetValue(key, out temp))
                        {
                            if (temp == null)
                            {
                                temp = "00";
                            }
                            // The status is parsed as hex, and only records whose status is 2 are
                            // returned. A status present but null is read as 00, so that record is
                            // skipped.
                            int status = Convert.ToInt32(temp, 16);
                            if (status == 2)
                            {
                                //header is complete                                                              
                                string code = null;
                                if (recordStream.TryGetValue("9F06", out code))
                                {

                                    if (isLegacy == false)
                                    {

                                        recordStream.TryGetValue("DFEE2D", out temp);
                                        // Rebuilds a minimal header: the group tag with a one-byte
                                        // length, the AID in 9F06, and DFEE4F0102. The 9F06 length
                                        // is written as 00 and patched afterwards. With a one-byte
                                        // group value the bytes are DF EE 2D 01 gg 9F 06 00, so
                                        // index 7 gets the AID length: 14 hex characters give 7.
                                        byte[] entry = Common.getByteArray("DFEE2D01" + temp + "9F0600" + code + "DFEE4F0102");
                                        entry[7] = (byte)(code.Length / 2);
                                        response[index++] = entry;
                                    }
                                    else
                                    {
                                        recordStream.TryGetValue("FFE4", out temp);
                                        // The legacy form FF E4 01 gg 9F 06 00 puts the AID length
                                        // at index 6.
                                        byte[] entry = Common.getByteArray("FFE401" + temp + "9F0600" + code);
                                        entry[6] = (byte)(code.Length / 2);
                                        response[index++] = entry;
                                    }
                                }
                            }
                        }
                    }


                }
                // Records skipped above leave null slots at the end of response, so the array is
                // cut to the number actually filled. Three records of which two are complete give
                // a two-entry result.
                byte[][] cleaned=new byte[index][];
                for(int i=0;i<index;i++)
                {
                    cleaned[i] = response[i];
                }

                response = new byte[index][];
                for (int i = 0; i < index; i++)
                {
                    response[i] = cleaned[i];
                }
            }
            return rt;
        }
        /// <summary>
        /// THis method retrieves the AID record from the EMV terminal.
        /// </summary>
        /// <param name="response"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveAIDList(ref byte[][] response)
        {

            // Only VENDIII uses the TLV-group parser. VP8800 uses the framed list command below.
            if (VENDIII)
            {
                return emv_retrieveAIDListIDG(ref response);
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460301");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724603010000");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                tosend = Common.grsiP2Command(0x60, 0x07);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // The try block turns a count or length that runs out of range into
                // ERR_CMD_RESPONSE.
                try
                {
                    // Legacy list layout: a count at index 1, then for each AID a two-byte length
                    // of which only the first byte is used, then the AID. With count 2 and lengths
                    // 7 and 5, the AIDs occupy bytes 5–11 and 14–18.
                    response = new byte[buffer[1]][];
                    int pos = 3;
                    for (int i = 0; i < response.Length; i++)
                    {
                        response[i] = new byte[buffer[pos]];
                        pos += 2;//skip the length

                        for (int j = 0; j < response[i].Length; j++)
                        {
                            // A record that runs past the end of the reply returns
                            // ERR_CMD_RESPONSE rather than a partial list.
                            if (pos < buffer.Length)
                            {
                                response[i][j] = buffer[pos++];
                            }
                            else
                            {
                                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                            }
                        }
                    }
                }
                catch
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }

            }
            else if (SPECTRUMPRO)
            {
                // Here only a one-byte non-ACK reply or a reply shorter than two bytes is
                // rejected, unlike the stricter ACK test used for the other legacy families.
                if ((buffer.Length == 1 && buffer[0] != (byte)ZALNORIADeviceProtocol.ACK) || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                try
                {
                    // SPECTRUMPRO layout: the count at index 9 and the first length at index 11,
                    // each length again two bytes with only the first one used.
                    response = new byte[buffer[9]][];
                    int pos = 11;
                    for (int i = 0; i < buffer[9]; i++)
                    {
                        response[i] = new byte[buffer[pos++]];
                        pos++;
                        for (int j = 0; j < response[i].Length; j++)
                        {
                            response[i][j] = buffer[pos++];
                        }
                    }
                }
                catch
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                try
                {
                    // Framed layout: the count at 14+offset and entries from 16+offset, each with
                    // the same two-byte length shape.
                    response = new byte[buffer[14 + offset]][];
                    int pos = 16 + offset;
                    for (int i = 0; i < response.Length; i++)
                    {
                        response[i] = new byte[buffer[pos++]];
                        pos++;
                        for (int j = 0; j < response[i].Length; j++)
                        {
                            response[i][j] = buffer[pos++];
                        }
                    }
                }
                catch
                {
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            return rt;
        }
        /// <summary>
        /// This method retrieves the transaction result from the terminal.
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveTransactionResult(byte[] tags, ref ZALNORIATransactionData tlv)
        {
            // The tag list names which result tags to fetch, and it must not be empty.
            if (tags == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (tags.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Only MINISMARTII and AUGUSTA are listed here. An AUGUSTA_KB that is not also AUGUSTA
            // gets no command and ends with ERR_OTHER.
            if (MINISMARTII || AUGUSTA)
            {
                // The requested tags follow their count as two little-endian bytes.
                tosend = Common.getByteArray("72460701" + tags.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(tags));
            }
            else if (SPECTRUMPRO)
            {
                // SPECTRUMPRO adds an outer length that also covers the inner length field. Four
                // tag bytes give an outer length of 6, so the payload is 06 00 04 00 followed by
                // the tags.
                int len = tags.Length + 2;
                tosend = Common.getByteArray("72460701" + len.ToString("X2") + "00" + tags.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(tags));
            }
            else if (VP8800 ||VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x13, tags, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            byte[] records = null;
            if (MINISMARTII || AUGUSTA || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                int skip = 0;
                if (SPECTRUMPRO)
                {
                    skip = 8;
                }
                // The records are the reply after the ACK byte, plus eight more header bytes for
                // SPECTRUMPRO.
                records = new byte[buffer.Length - 1 - skip];
                Array.Copy(buffer, 1 + skip, records, 0, records.Length);
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }




                // Framed records start at 15+offset, one byte after the usual data start.
                records = new byte[buffer.Length - (15 + offset)];
                Array.Copy(buffer, 15 + offset, records, 0, records.Length);
            }
            // tlv is always replaced with a fresh empty container before the records are parsed
            // into it.
            tlv = new ZALNORIATransactionData((byte[])null);
            if (records == null)
            {
                return rt;
            }
            // When ZALNORIA_Device.allowEncrypt is set, every record byte is XORed with 0x55
            // before parsing. 0x9F becomes 0xCA, and XORing again restores it.
            if (ZALNORIA_Device.allowEncrypt)
            {
                for (int i = 0; i < records.Length; i++)
                {
                    records[i] ^=(byte) 0x55;
                }
            }
            Profile.processTLVStream(records, ref tlv, true);
            // The raw reply and the decoded records are both zeroed after parsing, so the data
            // remains only in tlv.
            Array.Clear(buffer, 0, buffer.Length);
            Array.Clear(records, 0, records.Length);
            return rt;
        }
        /// <summary>
        /// This method sets the configuration data for the given AID in the EMV kernel. 
        /// 
        /// The caller needs to obtain the AID configuration  lists entries from the terminal's initial configuration. 
        /// Modify the encrypted portion of the data (using xor with 0x55) and send it to the terminal. 
        /// 
        /// </summary>
        /// <param name="name"></param>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE emv_setApplicationData(byte[] name, byte[] tlv)
        {
            // VENDIII skips the name check. Only the TLV goes to the contactless setter, which
            // validates it itself.
            if (VENDIII)
            {
                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.ctls_setApplicationData(tlv, comm.ident);
            }
            if (name == null || tlv == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (name.Length == 0 || tlv.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // The TLV must parse into at least one tag. The tag count is sent ahead of the raw
            // TLV.
            Dictionary<string, string> tags = Common.processTLVUnencrypted(tlv);

            if (tags == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (tags.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                // Payload layout: the name length as two little-endian bytes, the name, the tag
                // count as two little-endian bytes, then the TLV. A 7-byte name with 12 tags gives
                // 07 00, the name, 0C 00, then the TLV bytes.
                tosend = Common.getByteArray("72460103" + name.Length.ToString("X2")+"00" + Common.getHexStringFromBytes(name) + tags.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv));
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72460103");
                byte[] data = Common.getByteArray(name.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(name) + tags.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv));
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);

            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                tosend = Common.grsiP2Command(0x60, 0x03, Common.getByteArray(name.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(name) + tags.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv)), false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            // Passes 2000 as the extra processCommand argument for this write.
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true, 2000);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }
        /// <summary>
        ///  This method sets the terminal ID of the EMV kernel.
        /// </summary>
        /// <param name="terminalID"></param>
        /// <returns></returns>
        public RETURN_CODE emv_setTerminalID(string terminalID)
        {
            if (terminalID == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The ID must be exactly eight characters. It is sent as its ASCII bytes.
            if (terminalID.Length != 8)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Only SPECTRUMPRO builds a command; all other families end with ERR_OTHER.
            if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72468703");
                byte[] data = Encoding.ASCII.GetBytes(terminalID);
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);

            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // The reply must start with ACK; a NAK is decoded the same way as elsewhere in this
            // class.
            if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
            {
                if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                {
                    if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                    {
                        return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                    }
                }
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            return rt;
        }

        /// <summary>
        /// Returns the major configuration as a number. The legacy replies hold it as an ASCII
        /// digit, the framed reply as a raw byte.
        /// </summary>
        public RETURN_CODE emv_getTerminalMajorConfiguration(ref int configuration)
        {

            byte[] recvBuffer = new byte[1];
            byte[] tosend = new byte[1];
            if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724688010000");
            }
            else if (AUGUSTA || AUGUSTA_KB || MINISMARTII)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72520128");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x15);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref recvBuffer, true);

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (recvBuffer == null || recvBuffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (SPECTRUMPRO || AUGUSTA || AUGUSTA_KB || MINISMARTII)
            {
                if (recvBuffer[0] != (byte)ZALNORIADeviceProtocol.ACK || recvBuffer.Length < 2)
                {
                    if (recvBuffer.Length == 3 || recvBuffer.Length == 6 || recvBuffer.Length == 7)
                    {
                        if (recvBuffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((recvBuffer[1] << 8) + recvBuffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }


            }
            if (SPECTRUMPRO)
            {
                // SPECTRUMPRO stores the digit at index 7 as a character, so 0x35 gives 5.
                configuration = recvBuffer[7] - 0x30;
            }
            else if (AUGUSTA || AUGUSTA_KB || MINISMARTII)
            {
                // MINISMARTII and the AUGUSTA variants store the digit at index 5.
                configuration = recvBuffer[5] - 0x30;
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (recvBuffer.Length == 1 && recvBuffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (recvBuffer != null && recvBuffer.Length > 8)
                {
                    if (recvBuffer[8] == 0x33 || recvBuffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (recvBuffer != null && recvBuffer.Length > 12 && recvBuffer[11 + offset] != 0)
                {
                    return Common.getIDGError(recvBuffer[9], recvBuffer[11 + offset], 0);
                }
                // The framed reply holds the number as a raw byte at the data start.
                configuration = recvBuffer[14 + offset];
            }






            return rt;
        }
        public RETURN_CODE emv_setTerminalMajorConfiguration(int configuration)
        {
            // Only configurations 1 through 23 are accepted.
            if (configuration < 1 || configuration > 23)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] tag = new byte[] { (byte)configuration };

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (AUGUSTA || AUGUSTA_KB || MINISMARTII)
            {
                comm.calcNextNGA = true;
                // The value is appended as decimal text after a fixed prefix. For 5 the hex string
                // ends in 0135, so the last byte sent is 0x35, the ASCII digit.
                tosend = Common.getByteArray("72530128013" + configuration.ToString());
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72468803");
                byte[] data = new byte[] { 0x01, 0x00, 0x00 };
                // SPECTRUMPRO sends 01 00 followed by 0x30 + configuration, so 5 gives 0x35.
                data[2] = (byte)(0x30 + configuration);
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                // The framed families receive the raw byte, for example 0x05.
                tosend = Common.grsiP2Command(0x60, 0x16, tag, false);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (VP3300 || NEO2 || UNIPAYI_V)
            {




                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }

            }
            else
            {
                // Legacy families and SPECTRUMPRO use the ACK/NAK check here.
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            return rt;
        }
        /// <summary>
        /// This method removes all the certificate revocation lists from the terminal.
        /// </summary>
        /// <returns></returns>
        private RETURN_CODE emv_removeAllCRLIDG()
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Only VP8800 has this clear-all command, reached through emv_removeAllCRL.
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x06);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }


        /// <summary>
        /// This method removes the certificate revocation list
        /// </summary>
        /// <param name="crl"></param>
        /// <returns></returns>
        private RETURN_CODE emv_removeCRLIDG(byte[] crl)
        {
            if (crl == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Two reference sizes are accepted, each with its own sub-command: six bytes use 0x05,
            // nine bytes use 0x0d.
            if (crl.Length != 9 && crl.Length != 6)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                if (crl.Length == 6)
                {
                    tosend = Common.grsiP2Command(0x84, 0x05, crl, false);
                }
                else
                {
                    tosend = Common.grsiP2Command(0x84, 0x0d, crl, false);
                }
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }

        /// <summary>
        /// This method sets the exception for the given PAN and PAN Sequence Number.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public RETURN_CODE emv_setException(byte[] exception)
        {
            if (exception == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The exception entry must be exactly 12 bytes and is sent unchanged. Only VP8800
            // supports it.
            if (exception.Length != 12)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x09, exception, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }
        /// <summary>
        /// This method removes the exception for the given PAN and PAN Sequence Number.
        /// </summary>
        /// <param name="exception"></param>
        /// <returns></returns>
        public RETURN_CODE emv_removeException(byte[] exception)
        {
            if (exception == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Same 12-byte entry format as emv_setException, under the removal sub-command.
            if (exception.Length !=12)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x0a, exception, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }
        /// <summary>
        /// This method removes all the exceptions that have been added to the bypass list.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_removeAllExceptions()
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Clears the whole exception list on VP8800; the reply carries only a status.
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x0b);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }
        /// <summary>
        /// This method sets the certificate revocation list
        /// </summary>
        /// <param name="crl"></param>
        /// <returns></returns>
        private RETURN_CODE emv_setCRLIDG(byte[] crl)
        {
            if (crl == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Only nine-byte entries can be added. That is the larger of the two sizes
            // emv_removeCRLIDG accepts.
            if (crl.Length != 9)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x04, crl, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }

        /// <summary>
        /// This method gets the exception list from the terminal
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveExceptionList(ref byte[] list)
        {
            // The request payload 30 00 00 00 is built in buffer, which the reply then overwrites.
            byte[] buffer = new byte[] { 0x30, 0x00, 0x00, 0x00 };
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x0C, buffer, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            if (buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // The list starts at 26+offset and is only returned when the reply is longer than
            // 36+offset bytes. A shorter reply leaves list as the caller passed it.
            if (buffer.Length > 36 + offset)
            {
                list = new byte[buffer.Length - (26 + offset)];
                Array.Copy(buffer, 26 + offset, list, 0, list.Length);
            }
            return rt;
        }
        private RETURN_CODE emv_retrieveCRLListIDG(ref byte[] record)
        {
            byte[] buffer = new byte[] { 0x30, 0x00, 0x00, 0x00 };
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x07, buffer, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // Same layout with a threshold of 30+offset: a 40-byte reply with offset 0 yields 14
            // bytes of record data.
            if (buffer.Length > 30 + offset)
            {
                record = new byte[buffer.Length - (26 + offset)];
                Array.Copy(buffer, 26 + offset, record, 0, record.Length);
            }
            return rt;
        }

        /// <summary>
        /// Fetches one transaction log record and reports how many records remain.
        /// </summary>
        public RETURN_CODE emv_getTransactionLogRecord(ref byte[] record, ref int remaining)
        {
            // Sends the request payload 01 80; buffer then receives the reply.
            byte[] buffer = new byte[] { 0x01, 0x80 };
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x02, buffer, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // remaining is reset to 0 before the size test. A reply of 100+offset bytes or fewer
            // therefore reports none left and leaves record untouched.
            remaining = 0;
            if (buffer.Length > 100 + offset)
            {
                record = new byte[buffer.Length - (26 + offset)];
                Array.Copy(buffer, 26 + offset, record, 0, record.Length);
                // remaining is a big-endian 32-bit count at 18+offset through 21+offset: bytes 00
                // 00 01 02 give 258.
                remaining = buffer[21 + offset] + (buffer[20 + offset] * 256) + (buffer[19 + offset] * 65536) + (buffer[18 + offset] * 16777216);
            }
            return rt;
        }
        /// <summary>
        /// This method gets the status of the certificate revocation lists from the terminal.
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getCRLStatus(ref byte[] status)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x03);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }




            // The status is the whole data portion after the 14+offset header. The length field is
            // not consulted.
            status = new byte[buffer.Length - (14 + offset)];
            Array.Copy(buffer, 14 + offset, status, 0, status.Length);
            return rt;
        }
        /// <summary>
        /// This method get the transaction log status
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getTransactionLogStatus(ref byte[] status)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x00);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }




            // Same extraction as emv_getCRLStatus: everything after the 14+offset header.
            status = new byte[buffer.Length - (14 + offset)];
            Array.Copy(buffer, 14 + offset, status, 0, status.Length);
            return rt;
        }
        /// <summary>
        /// This method exchanges certifcates by the kernel
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="nonce"></param>
        /// <param name="signature"></param>
        /// <returns></returns>
        public RETURN_CODE emv_exchangeCerts(ref byte[] cert, ref byte[] nonce, ref byte[] signature)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (cert == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (nonce == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (signature == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Request layout: cert, nonce and signature, each preceded by its length as two
            // big-endian bytes. A 300-byte cert gives 01 2C. The buffer holds the three values
            // plus six length bytes.
            byte[] tags = new byte[6 + cert.Length + nonce.Length + signature.Length];
            int pos = 0;
            tags[pos++] = (byte)((cert.Length >> 8) & 0xFF);
            tags[pos++] = (byte)(cert.Length & 0xFF);
            Array.Copy(cert, 0, tags, pos, cert.Length);
            pos += cert.Length;

            tags[pos++] = (byte)((nonce.Length >> 8) & 0xFF);
            tags[pos++] = (byte)(nonce.Length & 0xFF);
            Array.Copy(nonce, 0, tags, pos, nonce.Length);
            pos += nonce.Length;

            tags[pos++] = (byte)((signature.Length >> 8) & 0xFF);
            tags[pos++] = (byte)(signature.Length & 0xFF);
            Array.Copy(signature, 0, tags, pos, signature.Length);
            pos += signature.Length;

            // Only NEO2 has this command.
            if (NEO2)
            {
                tosend = Common.grsiP2Command(0x63, 0x07, tags, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }


            // The reply uses the same length-prefixed layout starting at 14+offset. Each ref array
            // is replaced in turn by the cert, nonce and signature from the reply.
            pos = 14 + offset;
            int length = 0;
            length = buffer[pos++] * 256;
            length += buffer[pos++];
            cert = new byte[length];
            Array.Copy(buffer, pos, cert, 0, length);
            pos += length;
            length = buffer[pos++] * 256;
            length += buffer[pos++];
            nonce = new byte[length];
            Array.Copy(buffer, pos, nonce, 0, length);
            pos += length;
            length = buffer[pos++] * 256;
            length += buffer[pos++];
            signature = new byte[length];
            Array.Copy(buffer, pos, signature, 0, length);
            return rt;
        }

        /// <summary>
        /// Sends the cert and signature, each with a two-byte big-endian length, to a NEO2 and
        /// returns the key bytes from the reply.
        /// </summary>
        public RETURN_CODE emv_generateDUKPT(byte[] cert, byte[] signature, ref byte[] key)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (cert == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (signature == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] tags = new byte[4 + cert.Length + signature.Length];
            int pos = 0;
            tags[pos++] = (byte)((cert.Length >> 8) & 0xFF);
            tags[pos++] = (byte)(cert.Length & 0xFF);
            Array.Copy(cert, 0, tags, pos, cert.Length);
            pos += cert.Length;

            tags[pos++] = (byte)((signature.Length >> 8) & 0xFF);
            tags[pos++] = (byte)(signature.Length & 0xFF);
            Array.Copy(signature, 0, tags, pos, signature.Length);
            pos += signature.Length;

            if (NEO2)
            {
                tosend = Common.grsiP2Command(0x63, 0x08, tags, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }

            int length = 0;

            // The key length is the big-endian data length at 12+offset and 13+offset; the key
            // follows at 14+offset.
            length = buffer[12 + offset] * 256;
            length += buffer[13 + offset];
            key = new byte[length];
            Array.Copy(buffer, 14 + offset, key, 0, length);
            return rt;
        }
        /// <summary>
        /// THis method retrieves the status of the exemption log
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public RETURN_CODE emv_getExemptionLogStatus(ref byte[] status)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x08);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }




            // Returns everything after the 14+offset header, like the other status queries.
            status = new byte[buffer.Length - (14 + offset)];
            Array.Copy(buffer, 14 + offset, status, 0, status.Length);
            return rt;
        }
        /// <summary>
        /// This method clears the transaction log
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_clearTransactionLog()
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // SPECTRUMPRO and VP8800 are the only families with a clear-log command.
            if (SPECTRUMPRO )
            {
                tosend = Common.getByteArray("72460A020000");
            }
            else if (VP8800)
            {
                tosend = Common.grsiP2Command(0x84, 0x01);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (VP8800)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }
                if (buffer != null && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                if (buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            else
            {
                // SPECTRUMPRO replies use the ACK/NAK check.
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            return rt;
        }

        /// <summary>
        /// This method sets listed terminal parameters for entry into the EMV kernel. If the data being set already exists, the existing tags will be updated to the new values. All tags that could not be updated are returned in the rejected list. 
        /// 
        /// The page also describes the structure of the TLV records and provides a sample test code that pulls all terminal data to obtain the needed tag values and then add a couple of new ones.
        /// </summary>
        /// <param name="tlv"></param>
        /// <param name="rejectedTLV"></param>
        /// <returns></returns>
        public RETURN_CODE emv_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV, bool overwrite)
        {
            if (tlv == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (tlv.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            byte[] original = null;

            // With overwrite, the current terminal data is read first so the new tags are merged
            // into it. A failed read leaves an empty base.
            if (overwrite)
            {
                emv_retrieveTerminalData(ref original);
            }
            if (original == null)
            {
                original = new byte[] { };
            }
            Common.combineTLV(ref original, tlv);

            rt = emv_setTerminalData(original); //try the full set first

            // If the merged set is accepted, nothing is rejected or converted and both ref outputs
            // stay as the caller passed them.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }


            Dictionary<string, string> tags_Original = new Dictionary<string, string>();
            Dictionary<string, string> unencrypted_tags = Common.processTLVUnencrypted(original);
            if (unencrypted_tags == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (unencrypted_tags.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Tags kept for the group write are DFEE1E plus every tag that starts with neither D
            // nor F. 9F1A and 5F2A stay in the group, while tags such as DF8120 are tried one at a
            // time below.
            foreach (KeyValuePair<string, string> pair in unencrypted_tags)
            {//if they try to set any of the encrypted bits, remove them from the list
                if (pair.Key.ToUpper().Equals("DFEE1E"))
                {
                    tags_Original.Add(pair.Key, pair.Value);
                }
                else if (!pair.Key.ToUpper().StartsWith("D") && !pair.Key.ToUpper().StartsWith("F"))
                {
                    tags_Original.Add(pair.Key, pair.Value);
                }
            }

            // The grouped tags are written as one set, and a failure here ends the whole call with
            // that code.
            byte[] orig = Common.encodeTags(tags_Original);
            rt = emv_setTerminalData(orig); //first set the tags that only worked if set as a group
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            foreach (KeyValuePair<string, string> pair in tags_Original)
            { //remove the tags already processed from the original dictionary
                unencrypted_tags.Remove(pair.Key);
            }
            StringBuilder rejected = new StringBuilder();
            StringBuilder converted = new StringBuilder();
            StringBuilder tlvConcat = new StringBuilder();
            // tlvConcat holds every tag accepted so far. Each later attempt sends all of it again
            // with one candidate tag appended.
            tlvConcat.Append(Common.getHexStringFromBytes(Common.encodeTags(tags_Original)));

            foreach (KeyValuePair<string, string> pair in unencrypted_tags)
            { 
            //now set the remaining tags
                string tag = pair.Key;
                string value= pair.Value;

                // The length byte is the value's byte count, half its hex length: value 0840 gives
                // 02.
                byte[] trythis = Common.getByteArray(tlvConcat.ToString() + tag +
                    string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                rt = emv_setTerminalData(trythis);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // A rejected tag is retried under its mapping, from Common.tagLookupOldToNew
                    // first and otherwise from tagLookupNewToOld. A success is listed in
                    // convertedTLV under the original tag and kept in tlvConcat under the mapped
                    // tag. A failure is listed in rejectedTLV under the mapped tag.
                    if (Common.tagLookupOldToNew.ContainsKey(tag))
                    {//it wasn't accepted, try with the new tag
                        trythis = Common.getByteArray(tlvConcat.ToString() + Common.tagLookupOldToNew[tag] +
                    string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                        rt = emv_setTerminalData(trythis);
                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {    //this works, so let it slide
                            converted.Append(tag + string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                            tlvConcat.Append(Common.tagLookupOldToNew[tag] +
                            string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                        }
                        else
                        {
                            rejected.Append(Common.tagLookupOldToNew[tag] +
                                           string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                        }
                    }
                    else if (Common.tagLookupNewToOld.ContainsKey(tag))
                    {//it wasn't accepted, try with the old tag
                        trythis = Common.getByteArray(tlvConcat.ToString() + Common.tagLookupNewToOld[tag] +
                    string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                        rt = emv_setTerminalData(trythis);
                        if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {    //this works, so let it slide
                            converted.Append(tag + string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                            tlvConcat.Append(Common.tagLookupNewToOld[tag] +
                            string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                        }
                        else
                        {
                            rejected.Append(Common.tagLookupNewToOld[tag] +
                            string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                        }
                    }
                    else
                    {
                        // A tag with no mapping is rejected under its own name.
                        rejected.Append(tag + string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                    }
                }
                else
                {//tag setting was accepted, don't attempt to set it separately
                    tlvConcat.Append(tag + string.Format("{0:X2}", (byte)(value.Length / 2)) + value);
                }
            }
            
            // rejectedTLV and convertedTLV are assigned only when they have content.
            if (rejected.Length>0)
            {
                rejectedTLV = Common.getByteArray(rejected.ToString());
            }
            if (converted.Length>0)
            {
                convertedTLV = Common.getByteArray(converted.ToString());

            }
            // Success is returned even when some tags were rejected; callers inspect rejectedTLV.
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// This method adds terminal data to the EMV kernel
        /// </summary>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE emv_addTerminalData(byte[] tlv)
        {
            if (tlv == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (tlv.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The current data is read and merged with tlv by Common.combineTLV, then written back
            // as one set. A failed read is treated as an empty base.
            byte[] original = null;
            emv_retrieveTerminalData(ref original);
            if(original==null)
            {
                original = new byte[] { };
            }
            Common.combineTLV(ref original, tlv);

            return emv_setTerminalData(original);
        }
        /// <summary>
        /// This method sets listed terminal parameters for entry into the EMV kernel.
        /// Sends the data  to the terminal after prepending the proper data length.
        /// Use emv_retrieveTerminalData to get the tags already set in the device in order to properly populate this variable.
        /// </summary>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE emv_setTerminalData(byte[] tlv)
        { 
            // VENDIII goes straight to the contactless setter, bypassing the checks below.
            if (VENDIII)
            {
                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.ctls_setTerminalData(tlv, comm.ident);
            }
            if (tlv == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (tlv.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            Dictionary<string, string> tags = Common.processTLVUnencrypted(tlv);

            if (tags == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (tags.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                // Payload layout: the tag count as two little-endian bytes, then the raw TLV. 12
                // tags give 0C 00.
                tosend = Common.getByteArray("72460203" + tags.Count.ToString("X2")+"00" + Common.getHexStringFromBytes(tlv));
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72460203");
                byte[] data = Common.getByteArray(tags.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv));
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);

            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                // VP8800 is not in this group. It uses emv_setTerminalDataVP8800, which adds a
                // configuration number.
                tosend = Common.grsiP2Command(0x60, 0x06, Common.getByteArray(tags.Count.ToString("X2")+"00" + Common.getHexStringFromBytes(tlv)), false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }

        /// <summary>
        /// Writes terminal data for one of four VP8800 configurations.
        /// </summary>
        public RETURN_CODE emv_setTerminalDataVP8800(byte[] tlv, int config)
        {
            if (tlv == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // config must be between 1 and 4.
            if (config<1||config>4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            }
            if (tlv.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            Dictionary<string, string> tags = Common.processTLVUnencrypted(tlv);

            if (tags == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            if (tags.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (VP8800)
            {
                // Payload layout: the config byte, the tag count as two little-endian bytes, then
                // the raw TLV. Config 2 with 5 tags gives 02 05 00.
                tosend = Common.grsiP2Command(0x60, 0x06, Common.getByteArray(config.ToString("X2") + tags.Count.ToString("X2") + "00" + Common.getHexStringFromBytes(tlv)), false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }


        /// <summary>
        /// Adds the CA public key to the EMV kernel for secure online transactions.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private RETURN_CODE emv_setCAPKIDG(byte[] key)
        {
            if (key == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Keys shorter than 33 bytes are rejected before formatting.
            if (key.Length < 33)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];

            // Writes the key-length field at bytes 32 and 33 in big-endian order, on a copy, so
            // the caller's array is unchanged.
            key = formatCAPK(key, false);
            if (VP8800){
                // VP8800 puts 0x02 in front of the formatted key.
                buffer=new byte[key.Length+1];
                buffer[0]= 0x02;
                Array.Copy(key,0,buffer,1,key.Length);
                buffer = new byte[key.Length + 1];
                buffer[0] = 0x02;
                Array.Copy(key, 0, buffer, 1, key.Length);
                tosend = Common.grsiP2Command(0xd0, 0x23, buffer, false);
            }
            else  if (VENDIII){
                tosend = Common.grsiP2Command(0xd0, 0x03, key,false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            return rt;
        }

        /// <summary>
        /// Writes the length of the key data, which is the record size minus 34, into bytes 32 and
        /// 33 of a copy. For a 290-byte record the length is 256 = 0x0100. The contact form stores
        /// 00 01 (low byte first) and the other form stores 01 00.
        /// </summary>
        public static byte[] formatCAPK(byte[] capk, bool isContact)
        {
            byte[] capk_copy = new byte[capk.Length];
            Array.Copy(capk, capk_copy, capk.Length);
            short length = (short)(capk.Length - 34);
            byte a = (byte)(length >> 8);
            byte b = (byte)(length & 0xff);
            if (isContact)
            {
                capk_copy[32] = b;
                capk_copy[33] = a;
            }
            else
            {
                capk_copy[32] = a;
                capk_copy[33] = b;
            }
            return capk_copy;
        }

        /// <summary>
        /// This method adds the CA public key to the EMV kernel.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public RETURN_CODE emv_setCAPK(byte[] key)
        {
            // VENDIII and VP8800 use the contactless byte order through emv_setCAPKIDG. The
            // families below use the contact order.
            if (VENDIII||VP8800)
            {
                return emv_setCAPKIDG(key);
            }
            if (key == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (key.Length < 34)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // Performing the_length_of_the_copy = the_length_of_the_tag - 34(length of the RID and checksum)
            //  Then we convert the length to hex INSTEAD of performing toHex
            key = formatCAPK(key, true);


            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII)
            {
                // MINISMARTII and the AUGUSTA variants append two zero bytes after the key.
                // SPECTRUMPRO wraps the key through commandLength, and the framed group sends it
                // unchanged.
                tosend = Common.getByteArray("72460403" + Common.getHexStringFromBytes(key) + "0000");
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72460403");
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, key, ref tosend);

            }
            else if (AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460403" + Common.getHexStringFromBytes(key) + "0000");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x0a, key, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;

        }
        /// <summary>
        /// This method sets the certificate revocation list in the EMV kernel.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public RETURN_CODE emv_setCRL(byte[] list)
        {
            // VP8800 adds nine-byte entries through emv_setCRLIDG.
            if (VP8800)
            {
                return emv_setCRLIDG(list);
            }
            if (list == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (list.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            int length = list.Length;
            // The list length is sent as two little-endian bytes: a 9-byte list gives 09 00.
            int b = length & 0xff;
            int a = (length >> 8) & 0xff;

            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72468503" + b.ToString("X2") + a.ToString("X2") + Common.getHexStringFromBytes(list)+"0000");
            }
            else if (SPECTRUMPRO)
            {
                byte[] cmd = Common.getByteArray("72468503");
                byte[] data = Common.getByteArray(b.ToString("X2") + a.ToString("X2") + Common.getHexStringFromBytes(list));
                comm.bypassCheck = true;
                ZALNORIA_Device.SharedController.commandLength(cmd, data, ref tosend);

            }
            else if ((NEO2))
            {
                // NEO2 appends two zero bytes after the list, as the MINISMARTII/AUGUSTA command
                // does; VP3300 and UNIPAYI_V do not.
                tosend = Common.grsiP2Command(0x60, 0x0e, Common.getByteArray(b.ToString("X2") + a.ToString("X2") + Common.getHexStringFromBytes(list)+"0000"), false);
            }
            else if (VP8800 || VP3300 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x0e, Common.getByteArray(b.ToString("X2") + a.ToString("X2") + Common.getHexStringFromBytes(list)), false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (NEO2||VP8800||VP3300||UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
            }
            return rt;
        }
        /// <summary>
        /// THis method retrieves the application entry from the terminal.
        /// </summary>
        /// <param name="AID"></param>
        /// <param name="tlv"></param>
        /// <returns></returns>
        private RETURN_CODE emv_retrieveApplicationDataVP8800(byte[] AID,  ref byte[] tlv)
        {
            // Queries one AID on VP8800 with a framed command that carries 9F06, the AID and
            // DFEE4F0102.
            if (AID == null || AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;                
            }
            byte[] tosend = Common.getByteArray("9F0600" + Common.getHexStringFromBytes(AID) + "DFEE4F0102");
            // The 9F06 length is patched in after the bytes are built: index 2 of 9F 06 00.
            tosend[2]=(byte)AID.Length;
            byte[] buffer = new byte[1];
            byte[] tosendaid = new byte[1];
            if (VP8800)
            {
                tosendaid = Common.grsiP2Command(0x03, 0x04, tosend, false);
            }

            if (tosendaid.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }

            RETURN_CODE rt = comm.processCommand(tosendaid, ref buffer, true, 2000);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }

            // Returns everything after the 14+offset header as TLV.
            tlv = new byte[buffer.Length-(14+offset)];
            Array.Copy(buffer, 14+offset, tlv, 0, tlv.Length);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// This method gets an AID record for the associated AID from the EMV terminal. 
        /// 
        /// In the initial entry the terminal contains 0 records. Use setApplicationData to ADD records to the terminal and use removeApplicationData to remove termporary records.
        /// </summary>
        /// <param name="AID"></param>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {
            if (AID == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (AID.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                // The AID follows its length as two little-endian bytes.
                tosend = Common.getByteArray("72460101" + AID.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(AID));
            }
            else if (SPECTRUMPRO)
            {
                // SPECTRUMPRO adds an outer length that covers the inner one: a 7-byte AID gives
                // 09 00 07 00 followed by the AID.
                int len = AID.Length + 2;
                tosend = Common.getByteArray("72460101" + len.ToString("X2") + "00" + AID.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(AID));
            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                tosend = Common.grsiP2Command(0x60, 0x01, AID, false);
            }
            else if (VENDIII)
            {
                tosend = Common.grsiP2Command(0x03, 0x05);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // For MINISMARTII and the AUGUSTA variants the TLV starts at index 3 of the reply.
                tlv = new byte[buffer.Length - 3];
                for (int i = 0; i < tlv.Length; i++)
                {
                    tlv[i] = buffer[i + 3];
                }
            }
            else if (SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // SPECTRUMPRO gives a little-endian length at indexes 7 and 8, with the TLV from
                // index 9. Bytes 0x2A 0x01 give 298.
                tlv = new byte[buffer[7] + (buffer[8] * 256)];
                Array.Copy(buffer, 7 + 2, tlv, 0, tlv.Length);
            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                // In framed data, two leading bytes are skipped and subtracted from the length,
                // except on VP8800. A length of 0x0040 yields 62 TLV bytes from 16+offset, or 64
                // bytes from 14+offset on VP8800.
                int minlengthoffset = 2;
                if (VP8800)
                {
                    minlengthoffset = 0;
                }

                tlv = new byte[(buffer[12 + offset] * 256) + buffer[13 + offset]- minlengthoffset];

                Array.Copy(buffer, 14 + minlengthoffset+ offset, tlv, 0, tlv.Length);
            }
            else if (VENDIII)
            {
                // VENDIII asked for the whole AID configuration; the record for the given AID is
                // searched for below.
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }

                byte[] records = new byte[buffer.Length - (14 + offset)];
                Array.Copy(buffer, 14 + offset, records, 0, records.Length);

                Dictionary<string, Dictionary<string, string>>[] items = Common.processTLVByFFE4(records,comm.ident);
                if (items.Length != 0)
                {
                    bool isLegacy = Common.isLegacyTags(records);
                    foreach (Dictionary<string, Dictionary<string, string>> stream in items)
                    {
                        Dictionary<string, string> recordStream = null;
                        if (stream.TryGetValue("unencrypted", out recordStream))
                        {
                            string temp = null;
                            string key = "FFE4";
                            if (isLegacy == false)
                            {
                                key = "DFEE4F";
                            }
                            if (recordStream.TryGetValue(key, out temp))
                            {
                                if (temp == null)
                                {
                                    temp = "00";
                                }
                                // The status value is parsed as decimal text, and only records
                                // whose status is above 7 are considered.
                                int status = Convert.ToInt32(temp);
                                if (status > 7)
                                {
                                    //header is complete                                                              
                                    string code = null;
                                    if (recordStream.TryGetValue("9F06", out code))
                                    {
                                        // The AID is matched case-insensitively on its hex text.
                                        // The first match's whole unencrypted tag set is encoded
                                        // into tlv and returned.
                                        if (code.ToUpper().Equals(Common.getHexStringFromBytes(AID).ToUpper()))
                                        {
                                            tlv = Common.encodeTags(recordStream);
                                            return rt;
                                        }
                                    }
                                }
                            }
                        }

                    }
                }

            }
            // Without a match on VENDIII, tlv is left unchanged and the command's success code is
            // still returned.
            return rt;
        }

        /// <summary>
        /// Gets the CA public key from the EMV kernel.
        /// </summary>
        /// <param name="capk"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private RETURN_CODE emv_retrieveCAPKIDG(byte[] capk, ref byte[] key)
        {
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (capk.Length != 6)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (VP8800)
            {
                // VP8800 puts 0x02 in front of the six-byte reference; buffer is reused for the
                // reply.
                buffer = new byte[] { 0x02, capk[0], capk[1], capk[2], capk[3], capk[4], capk[5] };
                tosend = Common.grsiP2Command(0xd0, 0x21, buffer, false);
            }
            else if (VENDIII)
            {
                tosend = Common.grsiP2Command(0xd0, 0x01, capk, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // The key record is everything after the 14+offset header.
            key = new byte[buffer.Length - (14 + offset)];
            Array.Copy(buffer, 14 + offset, key, 0, key.Length);
            return rt;
        }
        /// <summary>
        /// Gets the CA public key from the EMV kernel.
        /// For entAES encrypted readers this method returns the tags that were set. Any information read from a reader configuration file is not reformatted for reporting through this method.
        /// </summary>
        /// <param name="capk"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            // VENDIII and VP8800 go through emv_retrieveCAPKIDG, which applies the same six-byte
            // rule.
            if (VENDIII || VP8800)
            {
                return emv_retrieveCAPKIDG(capk, ref key);
            }
            if (capk == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (capk.Length != 6)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460401" + Common.getHexStringFromBytes(capk));
            }
            else if (SPECTRUMPRO)
            {
                // SPECTRUMPRO inserts a fixed 06 00 length before the six-byte reference.
                tosend = Common.getByteArray("724604010600" + Common.getHexStringFromBytes(capk));
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x08, capk, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // For MINISMARTII and the AUGUSTA variants the key is the reply after the ACK
                // byte.
                key = new byte[buffer.Length - 1];
                for (int i = 0; i < key.Length; i++)
                {
                    key[i] = buffer[i + 1];
                }
            }
            else if (SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // SPECTRUMPRO gives a little-endian length at indexes 5 and 6, with the data from
                // index 7.
                key = new byte[buffer[5] + (buffer[6] * 256)];
                Array.Copy(buffer, 5 + 2, key, 0, key.Length);
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                key = new byte[buffer.Length - (14 + offset)];
                Array.Copy(buffer, 14 + offset, key, 0, key.Length);
            }
            return rt;
        }

        private RETURN_CODE ctls_retrieveCAPKRIDIndexes(byte[] RID, ref byte[] indexes)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];

            if (RID == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The RID must be exactly five bytes.
            if (RID.Length != 5)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if(VP8800)
            {
                // VP8800 puts 0x02 in front of the RID; VENDIII sends it unchanged.
                buffer = new byte[] { 0x02, RID[0] ,RID[1],RID[2],RID[3],RID[4]};
                tosend = Common.grsiP2Command(0xd0, 0x27, buffer, false);
            }
            else if(VENDIII){
                tosend = Common.grsiP2Command(0xd0, 0x07, RID,false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }

            if (buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // The data repeats the five RID bytes before the indexes, so five is subtracted from
            // the length and skipped when copying. A data length of 0x0008 gives three indexes
            // taken from 19+offset through 21+offset.
            indexes = new byte[((buffer[12 + offset] * 256) + buffer[13 + offset])-5];
            // A reply of 19+offset bytes or fewer holds no indexes, and an empty array is
            // returned.
            if (buffer.Length > 19+offset)
            {
                for(int i=0;i<indexes.Length; i++)
                {
                    indexes[i] = buffer[i+14+offset+5];
                }
            }
            else
            {
                indexes=new byte[] {};
            }
            return rt;
        }

        private RETURN_CODE ctls_retrieveCAPKRIDList(ref byte[] keys)
        {
            // For VP8800 the 0x02 in buffer is the payload, and buffer then receives the reply.
            byte[] buffer = new byte[] { 0x02 };
            byte[] tosend = new byte[1];

            if (VP8800)
            {
                tosend = Common.grsiP2Command(0xd0, 0x26, buffer, false);
            }
            else if (VENDIII)
            {
                tosend = Common.grsiP2Command(0xd0, 0x06);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer.Length == 1 && buffer[0] == 0)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }

            int offset = 0;
            if (buffer != null && buffer.Length > 8)
            {
                if (buffer[8] == 0x33 || buffer[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
            {
                return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
            }
            // Returns the RIDs as five-byte entries placed back to back, the form
            // emv_retrieveCAPKListIDG walks through.
            keys = new byte[buffer.Length - (14 + offset)];
            Array.Copy(buffer, 14 + offset, keys, 0, keys.Length);
            return rt;
        }

        private RETURN_CODE emv_retrieveCAPKListIDG(ref byte[] keys)
        {
            // Builds the full key list by first reading the RIDs and then querying each RID's key
            // indexes.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                byte[] set = null;
                RETURN_CODE rt= ctls_retrieveCAPKRIDList(ref set);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                // A fixed 1000-byte scratch array collects the six-byte entries, room for 166 of
                // them, and is then cut to the bytes used.
                byte[] output = new byte[1000];
                int ptr = 0;
                // Walks the RID list five bytes at a time.
                for (int i = 0; i < set.Length; i += 5)
                {
                    byte[] rid = new byte[] { set[i], set[i + 1], set[i + 2], set[i + 3], set[i + 4] };
                    byte[] indexes = null;
                    // Common.pause(700) runs before each per-RID query.
                    Common.pause(700);
                    rt = ctls_retrieveCAPKRIDIndexes(rid, ref indexes);
                    // A failure for any RID ends the whole list with that code.
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        return rt;
                    }
                    for (int j = 0; j < indexes.Length; j++)
                    {
                        // Each index becomes the RID followed by that index. Two indexes 0x05 and
                        // 0x08 under one RID give 12 bytes.
                        output[ptr++] = rid[0];
                        output[ptr++] = rid[1];
                        output[ptr++] = rid[2];
                        output[ptr++] = rid[3];
                        output[ptr++] = rid[4];
                        output[ptr++] = indexes[j];
                    }
                }
                keys = new byte[ptr];
                for(int i=0;i<keys.Length;i++)
                {
                    keys[i] = output[i];
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            // Families outside the list get ERR_OTHER.
            return RETURN_CODE.RETURN_CODE_ERR_OTHER;
        }

        /// <summary>
        /// This method gets the entire CA public key list.
        /// Use emv_retrieveCAPK to get the full data associated with each entry.
        /// For entAES encrypted readers this method returns the tags that were set. Any information read from a reader configuration file is not reformatted for reporting through this method.
        /// </summary>
        /// <param name="keys"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveCAPKList(ref byte[] keys)
        {
            // VENDIII and VP8800 assemble the list from per-RID queries. The families below read
            // it with a single command.
            if (VENDIII||VP8800)
            {
                return emv_retrieveCAPKListIDG(ref keys);
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460405");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724604050000");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x0b);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // For MINISMARTII and the AUGUSTA variants the list starts at index 3.
                keys = new byte[buffer.Length - 3];
                for (int i = 0; i < keys.Length; i++)
                {
                    keys[i] = buffer[i + 3];
                }
            }
            else if (SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // SPECTRUMPRO gives a little-endian length at indexes 7 and 8, with the data from
                // index 9.
                keys = new byte[buffer[7] + (buffer[8] * 256)];
                Array.Copy(buffer, 7 + 2, keys, 0, keys.Length);
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                keys = new byte[buffer.Length - (14 + offset)];
                Array.Copy(buffer, 14 + offset, keys, 0, keys.Length);
            }
            return rt;
        }

        /// <summary>
        /// This method gets the entire certificate revocation list.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public RETURN_CODE emv_retrieveCRLList(ref byte[] list)
        {
            // VP8800 reads its list through emv_retrieveCRLListIDG.
            if (VP8800)
            {
                return emv_retrieveCRLListIDG(ref list);
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72468501");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724685010000");
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x0c);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                // Legacy data starts at index 3, SPECTRUMPRO data at index 9.
                int skip = 3;
                if (SPECTRUMPRO)
                {
                    skip = 9;
                }
                list = new byte[buffer.Length - skip];
                for (int i = 0; i < list.Length; i++)
                {
                    list[i] = buffer[i + skip];
                }
            }
            else if (VP8800||VP3300 || NEO2 || UNIPAYI_V)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                // Only a nonzero data length produces a list. Two bytes at the data start are
                // skipped and subtracted, so a length of 0x000B yields 9 bytes from 0x10+offset. A
                // zero length leaves list as the caller passed it.
                if ((buffer[12 + offset] * 256) + buffer[13 + offset] > 0)
                {
                    list = new byte[(buffer[12 + offset] * 256) + buffer[13 + offset] - 2];
                    Array.Copy(buffer, 0x10 + offset, list, 0, list.Length);
                }


            }
            return rt;
        }

        /// <summary>
        /// This method gets the entire list of terminal data in the EMV kernel.
        /// </summary>
        /// <param name="tlv"></param>
        /// <returns></returns>		
        public RETURN_CODE emv_retrieveTerminalData(ref byte[] tlv)
        {
            // VENDIII reads through the contactless getter.
            if (VENDIII)
            {
                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.ctls_retrieveTerminalData(ref tlv, comm.ident);
            }
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB)
            {
                comm.calcNextNGA = true;
                tosend = Common.getByteArray("72460201");
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.getByteArray("724602010000");
            }
            else if (VP3300 || NEO2 || UNIPAYI_V||VP8800)
            {
                tosend = Common.grsiP2Command(0x60, 0x04);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (buffer == null || buffer.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            if (MINISMARTII || AUGUSTA || AUGUSTA_KB || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK || buffer.Length < 2)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
                int skip = 3;
                if (SPECTRUMPRO)
                {
                    skip = 9;
                }
                tlv = new byte[buffer.Length - skip];
                for (int i = 0; i < tlv.Length; i++)
                {
                    tlv[i] = buffer[i + skip];
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V || VP8800)
            {
                if (buffer.Length == 1 && buffer[0] == 0)
                {
                    return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
                }
                int offset = 0;
                int minlengthoffset = 0;
                if (VP8800)
                {
                    minlengthoffset = 1;
                }
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }

                if (buffer != null && buffer.Length > 12 && buffer[11 + offset] != 0)
                {
                    return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                }
                // Framed TLV starts at 16+offset, one byte later on VP8800. The length field is
                // not used; the whole remainder of the reply is returned.
                tlv = new byte[buffer.Length - (16 + minlengthoffset + offset)];
                Array.Copy(buffer, 16 + minlengthoffset + offset, tlv, 0, tlv.Length);
            }
            return rt;
        }

        /// <summary>
        /// Sends a cardholder-verification result to a VP8800 during a transaction, optionally with
        /// an 8-byte PIN block, and passes the reply to a parser.
        /// </summary>
        public RETURN_CODE emv_continueTransactionForCV(int result, byte[] pinblock)
        {
            // result must be between 0 and 4.
            if (result < 0 || result > 4)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (result == 0)
            {
                if (pinblock != null)
                {
                    if (pinblock.Length != 8)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                }
            }
            byte[] buffer = new byte[1];
            byte[] userint = new byte[] { (byte)result };

            // A non-empty PIN block must be 8 bytes and is appended after the result byte, making
            // a 9-byte payload. A null or empty block sends the result byte alone.
            if (pinblock != null && pinblock.Length != 0)
            {
                if (pinblock.Length != 8)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                userint=new byte[] {(byte)result,pinblock[0], pinblock[1], pinblock[2], pinblock[3], pinblock[4], pinblock[5], pinblock[6], pinblock[7]};
            }


            // Only VP8800 builds a command. buffer holds that command, and userint is reused to
            // receive the reply.
            if (VP8800)
            {
                buffer = Common.grsiP2Command(0x02, 0x07, userint, false);
            }
            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            rt = comm.processCommand(buffer, ref userint, false, 500, false, false, false, false, false, false, false, 0, false);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {//NAK and EOT already filtered out
                if (userint != null)
                {
                    // A successful reply goes to a new MilaRex_parse for the VP8800 and is then
                    // zeroed.
                    MilaRex_parse parser = new MilaRex_parse(comm);
                    parser.processReceivedData(ZALNORIA_DEVICE_Types.IDT_DEVICE_VP8800, userint);
                    Array.Clear(userint, 0, userint.Length);
                }
                if (userint != null && ZALNORIA_Device.clearArrays)
                {
                    Array.Clear(userint, 0, userint.Length);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            }
            // UNSUPPORTED_COMMAND is downgraded to success, but a nonzero framed status in the
            // reply still returns an error first.
            if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }





            int offset = 0;
            if (userint != null && userint.Length > 8)
            {
                if (userint[8] == 0x33 || userint[8] == 0x34)
                {
                    offset = 1;
                }
            }

            if (userint != null && userint.Length > 12 && userint[11 + offset] != 0)
            {
                return Common.getIDGError(userint[9], userint[11 + offset], 0);
            }

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;

            }
            // emvEvent is set only on the success path.
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            return rt;
        }

        /// <summary>
        /// This method starts a transaction.
        /// </summary>
        /// <param name="amount"></param>
        /// <param name="amtOther"></param>
        /// <param name="exponent"></param>
        /// <param name="type"></param>
        /// <param name="timeout"></param>
        /// <param name="tags"></param>
        /// <param name="forceOnline"></param>
        /// <returns></returns>
        public RETURN_CODE emv_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, bool forceOnline, bool isFastEMV=false,CallBackIP callback=null)
        {


            // Both amounts must lie between 0 and 9999999999.99, the largest value with two
            // decimals that fits the 12-digit amount fields built below.
            if (amount < 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (amount > 9999999999.99)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (amtOther < 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (amtOther > 9999999999.99)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            // Callbacks from an earlier transaction are cleared before the new callback and the
            // fast-EMV mode are installed.
            comm.clearAllCallbacks();
            comm.transactionCallback = callback;
            comm.setFastEMV(isFastEMV);
            // VP8800 passes the whole transaction to SharedController.device_startTransaction.
            // Force-online becomes DFEE0D=01 in the tags, and a fixed four-byte argument is passed
            // along.
            if (VP8800)
            {

                Dictionary<string, string> ctlsTaglist = Common.processTLVUnencrypted(tags);
                if (forceOnline)
                {
                    ctlsTaglist.Add("DFEE0D", "01");
                }

                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.device_startTransaction(amount, amtOther, exponent, type, timeout, Common.encodeTags(ctlsTaglist), new byte[] { 0x06, 0x00, 0x00, 0x00 }, isFastEMV, 0, comm.ident);

            }
            comm.clearAllCallbacks();
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            Profile.DebugWriteLine(comm.ident,"emv_startTransaction：wait");
            
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            // Force-online and timeout are kept on comm because emv_authenticateTransaction reads
            // them later.
            comm._forceOnline = forceOnline;
            comm._timeout = timeout;
            string fb = "00";
            // fb is the fallback byte sent ahead of the timeouts: 01 when comm._allowFallback is
            // set, otherwise 00.
            if (comm._allowFallback)
            {
                fb = "01";
            }
            if (comm != null)
            {
                comm.processingEMV = true;
            }

            // timed and seconds both start as the same Common.getTimeout text; the SPECTRUMPRO
            // branch replaces both.
            string timed = Common.getTimeout(timeout);
            string seconds = Common.getTimeout(timeout);

            if (tags == null)
            {
                tags = new byte[] { };
            }
            Dictionary<string, string> taglist = Common.processTLVUnencrypted(tags);
            string value;
            char[] r = new char[] { '.' };

            // Caller-supplied tags take priority: 5F36, 9F02, 9F03 and 9C are added only when
            // missing. A supplied 5F36 also replaces the exponent used to format the amounts, so
            // "02" gives 2.
            if (!taglist.TryGetValue("5F36", out value))
            {
                taglist.Add("5F36", exponent.ToString("X2"));
            }
              else {
                exponent = Convert.ToInt32(taglist["5F36"]);
            }
            if (!taglist.TryGetValue("9F02", out value))
            {
                // Formats the amount as 12 digits whose last exponent digits are the fraction.
                // With 12.5 and exponent 2 the pieces are "12" and "5", the fraction is padded to
                // "50", and the result is 000000001250. Extra fraction digits are dropped: 1.999
                // gives 000000000199. A whole amount such as 12 gives 000000001200.
                string[] amounts = Common.Split(amount.ToString(System.Globalization.CultureInfo.InvariantCulture), r[0]);
                char[] cents = new char[] { };
                if (amounts.Length == 2)
                {
                    cents = amounts[1].ToCharArray();
                }
                // newd holds exactly exponent fraction digits, filled with zeros on the right.
                char[] newd = new char[exponent];
                char[] dollars = amounts[0].ToCharArray();
                for (int i = 0; i < exponent; i++)
                {
                    newd[i] = '0';
                }
                int j = newd.Length;
                if (cents.Length < j)
                {
                    j = cents.Length;
                }
                for (int i = 0; i < j; i++)
                {
                    newd[i] = cents[i];
                }
                char[] a = new char[12];
                for (int i = 0; i < a.Length; i++)
                {
                    a[i] = '0';
                }
                int k = 0;
                // The whole part is right-aligned so that it ends just before the fraction digits.
                int c = 12 - dollars.Length - newd.Length;
                while (k < dollars.Length)
                {
                    a[c] = dollars[k++];
                    c++;
                }
                k = 0;
                c = 12 - newd.Length;
                while (k < newd.Length)
                {
                    a[c] = newd[k++];
                    c++;
                }
                taglist.Add("9F02", new string(a));
            }
            // The other amount is formatted the same way into 9F03.
            if (!taglist.TryGetValue("9F03", out value))
            {
                string[] amounts = Common.Split(amtOther.ToString(System.Globalization.CultureInfo.InvariantCulture), r[0]);
                char[] cents = new char[] { };
                if (amounts.Length == 2)
                {
                    cents = amounts[1].ToCharArray();
                }
                char[] newd = new char[exponent];
                char[] dollars = amounts[0].ToCharArray();
                for (int i = 0; i < exponent; i++)
                {
                    newd[i] = '0';
                }
                int j = newd.Length;
                if (cents.Length < j)
                {
                    j = cents.Length;
                }
                for (int i = 0; i < j; i++)
                {
                    newd[i] = cents[i];
                }
                char[] a = new char[12];
                for (int i = 0; i < a.Length; i++)
                {
                    a[i] = '0';
                }
                int k = 0;
                int c = 12 - dollars.Length - newd.Length;
                while (k < dollars.Length)
                {
                    a[c] = dollars[k++];
                    c++;
                }
                k = 0;
                c = 12 - newd.Length;
                while (k < newd.Length)
                {
                    a[c] = newd[k++];
                    c++;
                }
                taglist.Add("9F03", new string(a));
            }
            if (!taglist.TryGetValue("9C", out value))
            {
                // The transaction type is sent as one hex byte: 32 gives 20.
                taglist.Add("9C", type.ToString("X2"));
            }
            // With auto-authenticate on, SPECTRUMPRO gets DFEF1F set to 01 followed by the
            // force-online byte, unless the caller already supplied DFEF1F.
            if (SPECTRUMPRO)
            {
                if (comm._autoAuthenticate)
                {
                    string forceonline = "00";
                    if (forceOnline)
                    {
                        forceonline = "01";
                    }
                    if (!taglist.TryGetValue("DFEF1F", out value))
                    {
                        taglist.Add("DFEF1F", "01" + forceonline);
                    }
                }
            }

            byte[] tags2 = Common.encodeTags(taglist);
            // VENDIII goes to the contactless start with emvEvent cleared. It receives the
            // caller's original tags, not the completed taglist.
            if (VENDIII)
            {
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.ctls_startTransaction(amount, amtOther, exponent, type, timeout, tags, forceOnline,isFastEMV, comm.ident);
            }



            if (MINISMARTII || AUGUSTA)
            {

                // AUGUSTA-only preparation: for one USB product id the fixed tag string is
                // appended, the key and encryption status are read once, and the ICC LED is turned
                // on.
                if (AUGUSTA)
                {
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }
                    // When the USB AUGUSTA that Profile returns has product id 0x3830, the fixed
                    // tag string is appended to the encoded tags and auto-authenticate is turned
                    // on.
                    if (Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") != null && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "").pid == 0x3830)
                    { //ksi 2.0..so add the extra FFE3 tags for 
                        comm._autoAuthenticate = true;
                        tags2 = Common.getByteArray(Common.getHexStringFromBytes(tags2) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34");

                    }

                    // The key-status and encryption-control queries run only once per comm,
                    // because needCheckDataKeyExist is cleared afterwards.
                    if (comm.needCheckDataKeyExist)
                    {
                        byte[] buffer2 = null;
                        comm.bypassCheck = true;
                        var rt2 = ZALNORIA_Device.SharedController.device_getKeyStatus(ref buffer2, comm.ident);
                        if (rt2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS && buffer2 != null)
                        {
                            // Byte 3 of the key status decides isCheckDataKeyExist: 1 sets it and
                            // any other value clears it.
                            if (buffer2[3] == 1)
                            {
                                comm.isCheckDataKeyExist = true;
                            }
                            else if (buffer2[3] == 0xff)
                            { 
                                comm.isCheckDataKeyExist = false;
                            }
                            else
                            {
                                //support check data only, so set the default to false
                                comm.isCheckDataKeyExist = false;
                            }
                            
                        }

                        bool b1=false, b2=false;             

                        comm.bypassCheck = true;
                        // Only the first flag from config_getEncryptionControl is kept, as
                        // isMSREncryptionEnabled.
                        if (ZALNORIA_Device.SharedController.config_getEncryptionControl(ref b1, ref b2, comm.ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            comm.isMSREncryptionEnabled = b1;
                        }
                        comm.needCheckDataKeyExist = false;

                    }

                    // LED mode 1 is recorded in _ledStatus so that the failure paths know to turn
                    // it off.
                    ZALNORIA_Device.SharedController.device_controlLED_ICC(1, 0, comm.ident);
                    comm._ledStatus = 1;
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                }
                // Legacy start command: the fallback byte, the two timeout fields, then the tags.
                tosend = Common.getByteArray("72460501" + fb + timed + seconds + Common.getHexStringFromBytes(tags2));
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // The framed families need a timeout from 1 to 65535. On rejection they reset
                // processingEMV and emvEvent first.
                if (timeout < 1 || timeout > 65535)
                {
                    if (comm != null)
                    {
                        comm.processingEMV = false;
                    }
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                tosend = Common.grsiP2Command(0x60, 0x10, Common.getByteArray(fb + timed + seconds + Common.getHexStringFromBytes(Common.encodeTags(taglist))), false);
                // A UNIPAYI_V over USB with product id 0x3140 gets the same fixed tag string
                // appended.
                if (UNIPAYI_V && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") != null && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "").pid == 0x3140)
                { //ksi 2.0..so add the extra FFE3 tags for 
                    comm._autoAuthenticate = true;
                    string tags3 = Common.getHexStringFromBytes(Common.encodeTags(taglist)) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34";
                    tosend = Common.grsiP2Command(0x60, 0x10, Common.getByteArray(fb + timed + seconds + tags3), false);
                }
            }
            else if (SPECTRUMPRO)
            {
                // SPECTRUMPRO writes its own lengths in little-endian order. main covers the
                // fallback byte, two 2-byte timeouts, the 2-byte tag length and the tags. 20 tag
                // bytes give main 27, sent as 1B 00, and a tag length of 14 00.
                int tagslen = tags2.Length;
                int bn2 = tagslen & 0xff; 
                int bn3 = (tagslen >> 8) & 0xff;
                int main = tagslen + 5 + 2;
                byte[] timeoutled = new byte[] { (byte)((timeout) & 0xFF), (byte)((timeout >> 8) & 0xFF) };
                byte[] timeouttransaction = new byte[] { (byte)((timeout) & 0xFF), (byte)((timeout >> 8) & 0xFF) };
                // If any of comm's removal, insert or transaction timeouts is set, the insert and
                // transaction timeouts replace timeout in the two fields. A value of 30 is sent as
                // 1E 00.
                if (comm.removalTimeout + comm.insertTimeout + comm.transactionTimeout > 0)
                {
                    timeoutled = new byte[] { (byte)((comm.insertTimeout) & 0xFF), (byte)((comm.insertTimeout >> 8) & 0xFF) };
                    timeouttransaction = new byte[] { (byte)((comm.transactionTimeout) & 0xFF), (byte)((comm.transactionTimeout >> 8) & 0xFF) };

                }
                timed = Common.getHexStringFromBytes(timeoutled);
                seconds = Common.getHexStringFromBytes(timeouttransaction);
                int bn0 = main & 0xff;
                int bn1 = (main >> 8) & 0xff;
                tosend = Common.getByteArray("72460501" + bn0.ToString("X2") + bn1.ToString("X2") + fb + timed + seconds + bn2.ToString("X2") + bn3.ToString("X2") + Common.getHexStringFromBytes(tags2));
            }
            else if (CM100)
            {
                // CM100 first enables its L2 application and then sends a separate command whose
                // reply is discarded. A failed enable is returned only after that command has been
                // sent.
                comm.bypassCheck = true;
                RETURN_CODE i = ZALNORIA_Device.SharedController.ctls_enableL2Application(true, "");
                byte[] buffer2 = null;
                comm.processCommand(Common.getByteArray("7E0201"), ref buffer2, true);
                if (i != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return i;
                }
                // After the pause the tags are rebuilt from the caller's input alone, so the
                // defaults added above are not used for CM100.
                Common.pause(200);
                comm._forceOnline = forceOnline;
                comm._timeout = timeout;
                if (tags == null)
                {
                    tags = new byte[] { };
                }

                taglist = Common.processTLVUnencrypted(tags);
                if (!taglist.TryGetValue("9F02", out value))
                {

                    // CM100 amounts are scaled to cents and rounded: 12.5 becomes 1250, written as
                    // 000000001250.
                    long yc = (long)Math.Round(amount * 100);
                    taglist.Add("9F02", yc.ToString("D12"));

                }

                if (!taglist.TryGetValue("9F03", out value))
                {
                    long yc = (long)Math.Round(amtOther * 100);
                    taglist.Add("9F03", yc.ToString("D12"));

                }
                if (!taglist.TryGetValue("9C", out value))
                {
                    taglist.Add("9C", type.ToString("X2"));
                }
                // The tags are encoded with encodeTags2Byte for this command.
                tosend = Common.getByteArray("7E6000FF00" + Common.getHexStringFromBytes(Common.encodeTags2Byte(taglist)));

            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true, 3000,true);
            // A reply longer than 100 bytes is treated as unsolicited device data. It goes to
            // comm.parse, and the start is reported as successful.
            if (buffer != null && buffer.Length > 100)
            {
                //msr swiped or wrong command format etc.
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), buffer);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            // SDK_BUSY_EMV is treated as a successful start.
            if (rt == RETURN_CODE.RETURN_CODE_SDK_BUSY_EMV)
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // On failure the AUGUSTA LED is switched off and both transaction flags are
                // cleared.
                if (AUGUSTA)
                {
                    comm.bypassCheck = true;
                    ZALNORIA_Device.SharedController.device_controlLED_ICC(0, 0, "");
                    comm._ledStatus = 0;

                }
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                return rt;
            }
            // An empty reply counts as started, with emvEvent set.
            if ((buffer == null || buffer.Length == 0))
            {
                if (comm != null)
                {
                    comm.emvEvent = true;
                }
                return rt;
            }
            else
            {
                emvStart = DateTime.Now;
                if (SPECTRUMPRO)
                {
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                    // SPECTRUMPRO passes the parameters to ZALNORIA_Device.startKIII and returns
                    // the send result.
                    ZALNORIA_Device.startKIII(amount, amtOther, exponent, type, timeout, tags, forceOnline);
                    return rt;
                }
                else if (AUGUSTA || MINISMARTII || CM100)
                {
                    if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                    {
                        if (comm != null)
                        {
                            comm.processingEMV = false;
                        }
                        if (comm != null)
                        {
                            comm.emvEvent = false;
                        }
                        if (AUGUSTA && comm._ledStatus > 0)
                        {
                            comm.bypassCheck = true;
                            ZALNORIA_Device.SharedController.device_controlLED_ICC(0, 0, "");
                            comm._ledStatus = 0;

                        }

                        if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                        {
                            if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                            {
                                return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                            }
                        }
                        // A two-byte NAK carries a one-byte code, mapped to 0x0D00 + code: NAK
                        // 0x2A gives 0x0D2A.
                        if (buffer.Length == 2 && buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((0x0D00) + (int)buffer[1]);
                        }
                        if (comm != null)
                        {
                            comm.emvEvent = false;
                        }
                        if (comm != null)
                        {
                            comm.processingEMV = false;
                        }
                        return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    }

                }
                else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
                {
                    int offset = 0;
                    if (buffer != null && buffer.Length > 8)
                    {
                        if (buffer[8] == 0x33 || buffer[8] == 0x34)
                        {
                            offset = 1;
                        }
                    }

                    // Status 0 or 0x63 counts as started. Any other status s is returned as 0x0D00
                    // + s, so 0x08 gives 0x0D08.
                    if (buffer[11 + offset] == 0 || buffer[11 + offset] == 0x63)
                    {//sometimes this is 0x63            
                        rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    else
                    {
                        if (comm != null)
                        {
                            comm.emvEvent = false;
                        }
                        return (RETURN_CODE)(buffer[11 + offset] + 0x0D00);
                    }
                }

            }
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            return rt;
        }

        /// <summary>
        /// Starts a transaction like emv_startTransaction but adds no amount, exponent or type
        /// tags; the caller's tags are sent as given.
        /// </summary>
        public RETURN_CODE emv_activateTransaction(int timeout, byte[] tags, bool forceOnline, bool isFastEMV=false)
        {
            // VP8800 delegates with the same fixed four-byte argument that emv_startTransaction
            // uses.
            if (VP8800)
            {
                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.device_activateTransaction(timeout, tags, new byte[] { 0x06, 0x00, 0x00, 0x00 }, isFastEMV, "");
            }
            comm.setFastEMV(isFastEMV);
            comm.clearAllCallbacks();
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            Profile.DebugWriteLine(comm.ident,"emv_startTransaction：wait");

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            comm._forceOnline = forceOnline;
            comm._timeout = timeout;
            string fb = "00";
            if (comm._allowFallback)
            {
                fb = "01";
            }
            if (comm != null)
            {
                comm.processingEMV = true;
            }

            string timed = Common.getTimeout(timeout);
            string seconds = Common.getTimeout(timeout);

            if (tags == null)
            {
                tags = new byte[] { };
            }
            Dictionary<string, string> taglist = Common.processTLVUnencrypted(tags);


            string value;
            if (SPECTRUMPRO)
            {
                if (comm._autoAuthenticate)
                {
                    string forceonline = "00";
                    if (forceOnline)
                    {
                        forceonline = "01";
                    }
                    if (!taglist.TryGetValue("DFEF1F", out value))
                    {
                        taglist.Add("DFEF1F", "01" + forceonline);
                    }
                }
            }

            byte[] tags2 = Common.encodeTags(taglist);
            // VENDIII and KIOSKIII go to the contactless activation with the caller's tags.
            if (VENDIII || KIOSKIII)
            {
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                comm.bypassCheck = true;
                return ZALNORIA_Device.SharedController.ctls_activateTransaction(timeout, tags, forceOnline, isFastEMV, "");
            }



            if (MINISMARTII || AUGUSTA)
            {

                if (AUGUSTA)
                {
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }

                    if (Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") != null && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "").pid == 0x3830)
                    { //ksi 2.0..so add the extra FFE3 tags for 
                        comm._autoAuthenticate = true;
                        tags2 = Common.getByteArray(Common.getHexStringFromBytes(tags2) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34");

                    }


                    if (comm.needCheckDataKeyExist)
                    {
                        byte[] list = null;
                        comm.bypassCheck = true;
                        RETURN_CODE rt2 = ZALNORIA_Device.SharedController.device_getKeyStatus(ref list,"");
                        if (rt2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS && list != null)
                        {
                            if (list[3] == 1)
                            {
                                comm.isCheckDataKeyExist = true;
                            }
                            else if (list[3] == 0xff)
                            {
                                comm.isCheckDataKeyExist = false;
                            }
                            else
                            {
                                //support check data only, so set the default to false
                                comm.isCheckDataKeyExist = false;
                            }
                        }

                        bool b1=false, b2=false;
                        comm.bypassCheck = true;
                        if (ZALNORIA_Device.SharedController.config_getEncryptionControl(ref b1, ref b2, "") == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            comm.isMSREncryptionEnabled = b1;
                        }
                        comm.needCheckDataKeyExist = false;

                    }
                    // Before starting, the ICC reader status is read. If bit 0x02 is clear the LED
                    // is set to mode 2 with 500, otherwise to mode 1, and the mode is kept in
                    // _ledStatus.
                    byte readerStatus = 0x00;
                    comm.bypassCheck = true;
                    ZALNORIA_Device.SharedController.icc_getICCReaderStatus(ref readerStatus,"");
                    if ((readerStatus & 0x02) != 0x02)
                    {
                        comm.bypassCheck = true;
                        ZALNORIA_Device.SharedController.device_controlLED_ICC(2, 500, "");
                        comm._ledStatus = 2;

                    }
                    else
                    {
                        comm.bypassCheck = true;
                        ZALNORIA_Device.SharedController.device_controlLED_ICC(1, 0, "");
                        comm._ledStatus = 1;

                    }
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                }
                tosend = Common.getByteArray("72460501" + fb + timed + seconds + Common.getHexStringFromBytes(tags2));
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                if (timeout < 1 || timeout > 65535)
                {
                    if (comm != null)
                    {
                        comm.processingEMV = false;
                    }
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                tosend = Common.grsiP2Command(0x60, 0x10, Common.getByteArray(fb + timed + seconds + Common.getHexStringFromBytes(Common.encodeTags(taglist))), false);
                if (UNIPAYI_V && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") != null && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_UNIPAYI_V, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "").pid == 0x3140)
                { //ksi 2.0..so add the extra FFE3 tags for 
                    comm._autoAuthenticate = true;
                    string tags3 = Common.getHexStringFromBytes(Common.encodeTags(taglist)) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34";
                    tosend = Common.grsiP2Command(0x60, 0x10, Common.getByteArray(fb + timed + seconds + tags3), false);
                }
            }
            else if (SPECTRUMPRO)
            {
                int tagslen = tags2.Length;
                int bn2 = tagslen & 0xff; 
                int bn3 = (tagslen >> 8) & 0xff;
                int main = tagslen + 5 + 2;
                byte[] timeoutled = new byte[] { (byte)((timeout) & 0xFF), (byte)((timeout >> 8) & 0xFF) };
                byte[] timeouttransaction = new byte[] { (byte)((timeout) & 0xFF), (byte)((timeout >> 8) & 0xFF) };
                if (comm.removalTimeout + comm.insertTimeout + comm.transactionTimeout > 0)
                {
                    timeoutled = new byte[] { (byte)((comm.insertTimeout) & 0xFF), (byte)((comm.insertTimeout >> 8) & 0xFF) };
                    timeouttransaction = new byte[] { (byte)((comm.transactionTimeout) & 0xFF), (byte)((comm.transactionTimeout >> 8) & 0xFF) };
                }
                timed = Common.getHexStringFromBytes(timeoutled);
                seconds = Common.getHexStringFromBytes(timeouttransaction);
                int bn0 = main & 0xff; 
                int bn1 = (main >> 8) & 0xff;
                tosend = Common.getByteArray("72460501" + bn0.ToString("X2") + bn1.ToString("X2") + fb + timed + seconds + bn2.ToString("X2") + bn3.ToString("X2") + Common.getHexStringFromBytes(tags2));

            }
            else if (CM100)
            {
                comm.bypassCheck = true;
                RETURN_CODE i = ZALNORIA_Device.SharedController.ctls_enableL2Application(true, comm.ident);
                byte[] buffer2 = null;
                comm.processCommand(Common.getByteArray("7E0201"), ref buffer2, true);
                if (i != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return i;
                }
                Common.pause(200);
                comm._forceOnline = forceOnline;
                comm._timeout = timeout;

                if (tags == null)
                {
                    tags = new byte[] { };
                }

                // CM100 sends only the caller's tags, with no amount or type added.
                taglist = Common.processTLVUnencrypted(tags);


                tosend = Common.getByteArray("7E6000FF00" + Common.getHexStringFromBytes(Common.encodeTags2Byte(taglist)));

            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true, 3000, true);
            if (buffer != null && buffer.Length > 100)
            {
                //msr swiped or wrong command format etc.
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), buffer);
                }                
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                if (comm != null)
                {
                    comm.emvEvent = false;
                }
                return rt;
            }
            emvStart = DateTime.Now;
            if (SPECTRUMPRO)
            {
                if (comm != null)
                {
                    comm.emvEvent = true;
                }
                ZALNORIA_Device.activateKIII(timeout, tags, forceOnline);
                return rt;
            }
            else if (AUGUSTA || MINISMARTII || CM100)
            {
                // Here a first reply byte of 0x00 is accepted as well as ACK.
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK && buffer[0] != 0x00)
                {
                    if (comm != null)
                    {
                        comm.processingEMV = false;
                    }
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }
                    if (AUGUSTA && comm._ledStatus > 0)
                    {
                        comm.bypassCheck = true;
                        ZALNORIA_Device.SharedController.device_controlLED_ICC(0, 0, comm.ident);
                        comm._ledStatus = 0;
                    }
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    if (buffer.Length == 2 && buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                    {
                        return (RETURN_CODE)((0x0D00) + (int)buffer[1]);
                    }
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }
                    if (comm != null)
                    {
                        comm.processingEMV = false;
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // Success is a single zero byte, or a reply longer than 15 bytes whose status is 0
                // or 0x63.
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }
                //some NEO2's have a couple of status 0x00 that means the transaction has been successfully activated
                if ((buffer.Length == 1 && buffer[0]==0)||(buffer.Length>15&&(buffer[11 + offset] == 0 || buffer[11 + offset] == 0x63)))
                {//sometimes this is 0x63
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    if (comm != null)
                    {
                        comm.emvEvent = false;
                    }
                    // Any other status cancels the transaction on the device before 0x0D00 +
                    // status is returned.
                    emv_cancelTransaction();
                   
                    return (RETURN_CODE)(buffer[11 + offset] + 0x0D00);
                }

            }
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            return rt;
        }


        /// <summary>
        /// Answers a display prompt raised during a transaction. The reply is discarded, and
        /// success is returned once a command has been built.
        /// </summary>
        public RETURN_CODE emv_callbackResponseLCD(EMV_LCD_DISPLAY_MODE type, Byte selection)
        {
            // Display type 0xF4 is answered by comm.writeARResponsePacket, and a fixed packet is
            // then reported through sendDataSentCallback.
            if ((int)type == 0xf4)//ACK display
            {
                comm.writeARResponsePacket();
                ZALNORIA_Device.sendDataSentCallback(comm.getDeviceType(), Common.getByteArray("5669564f74656368320061010003ff0000ead4"), comm.PATH);
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            byte[] tosend = new byte[1];
            StringBuilder userint = new StringBuilder();
            string sel = selection.ToString("X2");
            string ty =((int)type).ToString("X2");
            // Legacy payload. For cancel it is a 2-byte little-endian length of 1 and the type.
            // Otherwise it is length 4, the type, a 2-byte length of 1 and the selection: type
            // 0x02 with selection 3 gives 04 00 02 01 00 03.
            if (type==EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CANCEL)
            {
                userint.Append("0100" + ty);
            }
            else 
            {
                userint.Append("0400" + ty + "0100" + sel);
            }
            if (MINISMARTII || AUGUSTA)
            {
                // Common.makeCommand completes the MINISMARTII/AUGUSTA command; SPECTRUMPRO uses a
                // different prefix around the same payload.
                tosend = Common.makeCommand(Common.getByteArray("72490106" + userint.ToString()));
            }
            else if (SPECTRUMPRO)
            {
                tosend = Common.makeCommand(Common.getByteArray("067246B0" + userint.ToString()));
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // The framed families drop the outer length: the type alone for cancel, otherwise
                // the type, 01 00 and the selection.
                if (type == EMV_LCD_DISPLAY_MODE.EMV_LCD_DISPLAY_MODE_CANCEL)
                {
                    tosend = Common.grsiP2Command(0x61, 0x01, Common.getByteArray(ty), false);
                }
                else
                {
                    tosend = Common.grsiP2Command(0x61, 0x01, Common.getByteArray(ty + "0100" + sel), false);
                }
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            byte[] discardResponse = null;
            // The send result is not used, so a failed send still reports success.
            comm.processCommand(tosend, ref discardResponse, false, 3000, false, true);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        }
        public RETURN_CODE emv_callbackResponsePIN(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            byte[] buffer = new byte[1];
            // A PIN is required unless the response is a cancel.
            if (type != EMV_PIN_MODE.EMV_PIN_MODE_CANCEL)
            {
                if (PIN == null)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                if (PIN.Length == 0)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
            }
            StringBuilder userint = new StringBuilder();
            int len = 0;
            int livInt = (int)type;
            // Cancel sends a fixed length of 1 and a zero byte.
            if (type == EMV_PIN_MODE.EMV_PIN_MODE_CANCEL)
            {
                userint.Append("010000");
            }
            else if (type==EMV_PIN_MODE.EMV_PIN_MODE_OFFLINE||type==EMV_PIN_MODE.EMV_PIN_MODE_POG||type==EMV_PIN_MODE.EMV_PIN_MODE_MCPOG)
            {
                // The offline and POG modes carry no KSN. The length 5 + PIN covers the mode byte,
                // an empty 2-byte KSN length and the 2-byte PIN length, so an 8-byte PIN gives 0D
                // 00.
                len = 5 + PIN.Length;
                userint.Append(len.ToString("X2") + "00");
                userint.Append(livInt.ToString("X2"));
                userint.Append("0000");
                userint.Append(PIN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(PIN));

            }
            else
            {
               // Other modes include the KSN, or an empty one when it is null: the mode byte, a
               // 2-byte KSN length, the KSN, a 2-byte PIN length and the PIN. A 10-byte KSN with
               // an 8-byte PIN gives 23, sent as 17 00.
               byte[] ksnData = KSN ?? new byte[0];
               len = 3 + ksnData.Length + 2 + PIN.Length;
               userint.Append(len.ToString("X2") + "00");
               userint.Append(livInt.ToString("X2"));
               userint.Append(ksnData.Length.ToString("X2")+"00"+ Common.getHexStringFromBytes(ksnData));
               userint.Append(PIN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(PIN));
            }
            byte[] userintb = Common.getByteArray("72490206" + userint.ToString());

            if (MINISMARTII || AUGUSTA || SPECTRUMPRO)
            {
                buffer = userintb;
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // The framed families send the mode, the KSN length and KSN (or 00 00), then the
                // PIN length and PIN, without the outer length. Cancel sends only the mode byte.
                userint = new StringBuilder();
                userint.Append(livInt.ToString("X2"));
                if (type != EMV_PIN_MODE.EMV_PIN_MODE_CANCEL)
                {
                    if (KSN == null)
                    {
                        userint.Append("0000");                        
                    }
                    else if (KSN.Length == 0)
                    {
                        userint.Append("0000");
                    }
                    else
                    {
                        userint.Append(KSN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(KSN));
                    }
                    userint.Append(PIN.Length.ToString("X2") + "00" + Common.getHexStringFromBytes(PIN));
                }
                userintb = Common.getByteArray(userint.ToString());
                buffer = Common.grsiP2Command(0x61, 0x02, userintb, false);
            }
            if (buffer.Length<2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            byte[] discardResponse = null;
            // The reply is discarded and success is returned.
            comm.processCommand(buffer, ref discardResponse, false,3000,false,true); 
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// This command confirms the loading of the DUKPT data.
        /// </summary>
        /// <param name="KCV"></param>
        /// <returns></returns>
        public RETURN_CODE emv_verifyDUKPTLoaded(byte[] KCV)
        {
            byte[] tosend = new byte[1];

            if (KCV == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (KCV.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // NEO2 only. Unlike the callback responses, this returns the result of the send.
            if (NEO2)
            {
                tosend = Common.grsiP2Command(0x63, 0x09, KCV, false);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            byte[] discardResponse = null;
            return comm.processCommand(tosend, ref discardResponse, false, 3000);
        }
        public RETURN_CODE emv_callbackResponsePIN_ETC(EMV_PIN_MODE type, byte[] KSN, byte[] PIN)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[] { (byte)type };

            switch (type)//see if we need to put more placeholders for the KSN and PIN
            {
                case EMV_PIN_MODE.EMV_PIN_MODE_CANCEL: break;
                case EMV_PIN_MODE.EMV_PIN_MODE_BYPASS: break;
                // Any mode other than cancel or bypass needs a PIN of at least 8 bytes and a KSN
                // of at least 10 bytes.
                default:
                    if (PIN == null)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                    if (PIN.Length <8)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                    if (KSN == null)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                    if (KSN.Length <10)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }

                    // Layout: mode at 0, zero at 1, KSN length at 2, KSN from 3, zero at 3+K, PIN
                    // length at 4+K, PIN from 5+K. K = 10 with an 8-byte PIN gives 23 bytes, with
                    // the PIN at indexes 15 to 22.
                    tosend = new byte[5 + PIN.Length + KSN.Length];
                    tosend[0] = (byte)type;
                    tosend[2] = (byte)KSN.Length;
                    Array.Copy(KSN, 0, tosend, 3, KSN.Length);
                    tosend[KSN.Length + 4] = (byte)PIN.Length;
                    Array.Copy(PIN, 0, tosend, KSN.Length + 5, PIN.Length);
                    break;
            }


            // Only NEO2 builds the framed command. Cancel and bypass send the mode byte alone.
            if (NEO2)
            {
                buffer = Common.grsiP2Command(0x63, 0x0A, tosend, false);
            }

            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            byte[] discardResponse = null;
            comm.processCommand(buffer, ref discardResponse, false, 3000, false, true);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE emv_callbackResponseKSN(byte[] KSN)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];

            if (KSN == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The KSN must be at least ten bytes. A copy is sent, NEO2 only, and the reply is
            // discarded.
            if (KSN.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            tosend = new byte[KSN.Length];
            Array.Copy(KSN, tosend, KSN.Length);

            if (NEO2)
            {
                buffer = Common.grsiP2Command(0x63, 0x0B, tosend, false);
            }

            if (buffer.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            byte[] discardResponse = null;
            comm.processCommand(buffer, ref discardResponse, false, 3000, false, true);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }
        /// <summary>
        /// This command returns user response after application referral
        /// </summary>
        /// <param name="MSR"></param>
        /// <returns></returns>
        public RETURN_CODE emv_callbackResponseMSR(byte[] MSR)
        {
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            StringBuilder userint = new StringBuilder();
            // The card data length is written little-endian ahead of the data: 300 bytes give 2C
            // 01.
            int a = MSR.Length;
            byte b = (byte)((a >> 8) & 0xff);
            byte c = (byte)(a & 0xff);
            userint.Append(c.ToString("X2"));
            userint.Append(b.ToString("X2"));
            userint.Append(Common.getHexStringFromBytes(MSR));
            byte[] userintb= Common.getByteArray("72490306" + userint.ToString());
           
            if (MINISMARTII || AUGUSTA || SPECTRUMPRO)
            {
                tosend = userintb;
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // The framed families wrap the whole legacy command, prefix included.
                tosend = Common.grsiP2Command(0x60, 0x11, userintb, false);
            }
            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, false, 3000, false, true);
            if (buffer != null && buffer.Length > 100)
            {
                //msr swiped or wrong command format etc.
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), buffer);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (MINISMARTII || AUGUSTA || SPECTRUMPRO)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else if (VP8800 || VP3300 || NEO2 || UNIPAYI_V)
            {
                // For the framed families the reply status is not checked.
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // The reply is re-framed with Common.makeCommand. If byte 5 is 0x11 it is changed to
            // 0x07 before comm.parseData receives it.
            byte[] records = Common.makeCommand(buffer);
            if (records.Length > 10 && records[5] == 0x11)
            {
                records[5] = 0x07;
            }
            comm.parseData(records);
            // After the parsed data, a fixed packet is fed to parserEMVCallback.
            comm.parserEMVCallback(Common.getByteArray("02150049720110000300000200454e030081231c02000000b21403"));
            return rt;

        }

        /// <summary>
        /// This method authenticates an EMV transaction. This method should be called after the emv_startTransaction , not before.
        /// </summary>
        /// <param name="updatedTLV"></param>
        /// <returns></returns>

        public RETURN_CODE emv_authenticateTransaction(byte[] updatedTLV, CallBackIP callback = null)
        {

            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            comm.clearAllCallbacks();
            comm.transactionCallback = callback;
            Profile.DebugWriteLine(comm.ident,"emv_authenticateTransaction: wait");

            // With auto-authenticate, the stored _autoAuthenticateTags replace whatever the caller
            // passed, copied into a new array.
            if (comm._autoAuthenticate && comm._autoAuthenticateTags != null)
            {
                updatedTLV = new byte[comm._autoAuthenticateTags.Length];
                Array.Copy(comm._autoAuthenticateTags, updatedTLV, updatedTLV.Length);

            }

            if (comm != null)
            {
                comm.emvEvent = true;
            }

            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (comm != null)
            {
                comm.processingEMV = true;
            }
            if (updatedTLV == null)
            {
                updatedTLV = new byte[] { };
            }
            // Force-online and timeout come from the values emv_startTransaction or
            // emv_activateTransaction stored on comm.
            string fb = comm._forceOnline ? "01" : "00";

            string seconds = Common.getTimeout(comm._timeout);
            bool needAck = false;
            // The legacy command is built first; only MINISMARTII and AUGUSTA use it unchanged.
            byte[] command = Common.getByteArray("72460502" + fb + seconds + Common.getHexStringFromBytes(updatedTLV));
            if (MINISMARTII || AUGUSTA)
            {
                tosend = command;
            }
            if (AUGUSTA)
            {

                // An AUGUSTA with USB product id 0x3830 appends the fixed tag string, as in
                // emv_startTransaction.
                if (Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "") != null && Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "").pid == 0x3830)
                { //ksi 2.0..so add the extra FFE3 tags for 
                    updatedTLV = Common.getByteArray(Common.getHexStringFromBytes(updatedTLV) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34");
                    tosend = Common.getByteArray("72460502" + fb + seconds + Common.getHexStringFromBytes(updatedTLV));
                }
            }
            else if (SPECTRUMPRO)
            {
                needAck = true;
                int datalen = updatedTLV.Length;
                int b1 = datalen & 0xff; 
                int b2 = (datalen >> 8) & 0xff;
                // SPECTRUMPRO lengths are little-endian. main is the tag length plus five header
                // bytes, so 30 tag bytes give 23 00 and a tag length of 1E 00.
                int main = datalen + 1 + 4;
                int a = main & 0xff; 
                int b = (main >> 8) & 0xff;
                tosend = Common.getByteArray("72460502" + a.ToString("X2") + b.ToString("X2") + fb + seconds + b1.ToString("X2") + b2.ToString("X2") + Common.getHexStringFromBytes(updatedTLV));
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x11, Common.getByteArray(fb + seconds + Common.getHexStringFromBytes(updatedTLV)), false);
                // Here the product id is read from comm itself, not from the Profile lookup the
                // start methods use.
                if (comm.pid==0x3140)
                {//ksi 2.0..so add the extra FFE3 tags for 
                    updatedTLV = Common.getByteArray(Common.getHexStringFromBytes(updatedTLV) + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34");
                    tosend = Common.grsiP2Command(0x60, 0x11, Common.getByteArray(fb + seconds + Common.getHexStringFromBytes(updatedTLV)), false);
                }
            }
            else if (VP8800)
            {
                // VP8800 and SPECTRUMPRO set needAck, so an empty reply after a successful send
                // counts as authenticated.
                needAck = true;
                tosend = Common.grsiP2Command(0x02, 0x10, Common.getByteArray(Common.getHexStringFromBytes(updatedTLV)), false);
            }

            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true, 1000, needAck);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                return rt;
            }
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS & needAck)
            {
                if (buffer == null || buffer.Length == 0)
                {
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                    return rt;
                }
            }
            if (buffer != null && buffer.Length > 100)
            {
                //msr swiped or wrong command format etc.
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), buffer);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            emvStart = DateTime.Now;
            if (MINISMARTII || AUGUSTA)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            // A legacy NAK fails the transaction: TransactionFailed is reported
                            // through sendCallback, the transaction is cancelled, and the NAK code
                            // is returned.
                            ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, null, null, (RETURN_CODE)((buffer[1] << 8) + buffer[2]), comm.ident);
                            emv_cancelTransaction();
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    ZALNORIA_Device.sendCallback(GardaTia.DeviceState.TransactionFailed, null, null, null, RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE, comm.ident);
                    emv_cancelTransaction();
                    // For AUGUSTA with the LED on, listening for card removal starts on a
                    // background task.
                    if (AUGUSTA && comm._ledStatus > 0)
                    {
                        comm.bypassCheck = true;
                        Task.Factory.StartNew(() => ZALNORIA_Device.SharedController.device_listenForCardRemoval(comm.ident));
                    }
                    if (comm != null)
                    {
                        comm.processingEMV = false;
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
            }
            else 
            {
                if (VP8800)
                {


                    if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
                    {
                        rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }






                    int offset = 0;
                    if (buffer != null && buffer.Length > 8)
                    {
                        if (buffer[8] == 0x33 || buffer[8] == 0x34)
                        {
                            offset = 1;
                        }
                    }

                    // On VP8800 a nonzero status becomes an error only when the offset is 0.
                    if (offset == 0 && buffer != null && buffer.Length > 11 + offset && buffer[11 + offset] != 0)
                    {
                        return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                    }


                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        return rt;

                    }
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                    return rt;
                }
                else if (VP3300 || NEO2 || UNIPAYI_V)
                {
                    int offset = 0;
                    if (buffer != null && buffer.Length > 8)
                    {
                        if (buffer[8] == 0x33 || buffer[8] == 0x34)
                        {
                            offset = 1;
                        }
                    }
                    // For the other framed families, status 0 or 0x63 succeeds. Anything else
                    // cancels the transaction and returns 0x0D00 + status.
                    if (buffer[11 + offset] == 0 || buffer[11 + offset] == 0x63) {
                        rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    else
                    {

                        emv_cancelTransaction();
                        return (RETURN_CODE)(buffer[11 + offset] + 0x0D00);                          
                    }
        
                }
            }
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            return rt;
        }



        /// <summary>
        /// This method cancels an EMV transaction if one is active.
        /// </summary>
        /// <returns></returns>
        public RETURN_CODE emv_cancelTransaction()
        {
            // Cancellation goes through SharedController for every family.
            comm.bypassCheck = true;
            return ZALNORIA_Device.SharedController.device_cancelTransaction(comm.ident);
        }

        /// <summary>
        /// This method completes an EMV transaction.
        /// </summary>
        /// <param name="commError"></param>
        /// <param name="authCode"></param>
        /// <param name="iad"></param>
        /// <param name="tlvScripts"></param>
        /// <param name="tlv"></param>
        /// <returns></returns>
        public RETURN_CODE emv_completeTransaction(bool commError, byte[] authCode, byte[] iad, byte[] tlvScripts, byte[] tlv, CallBackIP callback = null)
        {
            Profile.DebugWriteLine(comm.ident,"emv_completeTransaction：wait");
            if (comm == null)
            {
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            comm.clearAllCallbacks();
            comm.transactionCallback = callback;
            byte[] buffer = new byte[1];
            byte[] tosend = new byte[1];
            if (comm != null)
            {
                comm.processingEMV = true;
            }
            // status is 01 when the host was reached and 00 on a communication error; VP8800
            // reverses this below.
            string status = commError ? "00" : "01";
            String tc = "";
            string str1 = "";
            string set16 = "";
            string set18 = "";
            bool needAck = false;
            // The authCode (tag 8A), the iad (tag 91) and the scripts are sent only when there was
            // no communication error. Each of the two tags gets a one-byte length, so a 2-byte
            // auth code gives 8A02 followed by the code.
            if (!commError)
            {
                if (authCode != null)
                {
                    str1 = "8A" + authCode.Length.ToString("X2") + Common.getHexStringFromBytes(authCode);
                }
                if (iad != null)
                {
                    set16 = "91" + iad.Length.ToString("X2") + Common.getHexStringFromBytes(iad);
                }
                if (tlvScripts != null)
                {
                    set18 = Common.getHexStringFromBytes(tlvScripts);
                }
            }
            if (tlv != null)
            {
                tc = Common.getHexStringFromBytes(tlv).ToUpper();
            }
            // If the extra TLV contains DFEF510101, comm._bypassCompletion is set and that element
            // is removed from the text before sending.
            if (tc.Contains("DFEF510101"))
            {
                comm._bypassCompletion = true;
                tc = tc.Replace("DFEF510101", "");
            }
            byte[] fb = Common.getByteArray("72460503" + status + str1 + set16
                     + set18 + tc);
            if (SPECTRUMPRO)
            {
                string cmd_name = str1 + set16
                        + set18 + tc;
                needAck = true;
                // The SPECTRUMPRO length counts the TLV bytes plus the status byte, little-endian:
                // 40 hex characters give 21, sent as 15 00.
                int cmdLen = cmd_name.Length / 2 + 1;
                int b1 = cmdLen & 0xff;
                int b2 = (cmdLen >> 8) & 0xff;
                tosend = Common.getByteArray("72460503" + b1.ToString("X2") + b2.ToString("X2") + status + cmd_name);
            }
            else if (MINISMARTII || AUGUSTA)
            {
                tosend = fb;
                // AUGUSTA with product id 0x3830, like UNIPAYI_V with 0x3140 below, appends the
                // fixed tag string to the extra TLV.
                if (AUGUSTA && comm.pid == 0x3830)
                {
                    tc = tc + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34";
                    tosend = Common.getByteArray("72460503" + status + str1 + set16
                    + set18 + tc);
                }
            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                tosend = Common.grsiP2Command(0x60, 0x12, Common.getByteArray(status + str1 + set16
                    + set18 + tc), false);
                if (UNIPAYI_V && comm.pid == 0x3140)
                {
                    tc = tc + "DFEE1A485F2857DF4ADF4C849F395F349F279F029F039F349F359F1E9F539F099F41DF4D9F269F10829F369F37959A9C9F339F15DF4FDF4F9F075F255F24DF4BDFEE23DFEE25DFEE265ADF34";
                    tosend = Common.grsiP2Command(0x60, 0x12, Common.getByteArray(status + str1 + set16
                    + set18 + tc), false);
                }
            }
            else if (VENDI || VENDIII)
            {
                needAck = true;
                tosend = Common.grsiP2Command(0x02, 0x06, Common.getByteArray(status + str1 + set16
                   + set18 + tc), false);
            }
            else if (VP8800)
            {
                // VP8800 uses 01 for a communication error and sends no extra TLV.
                status = commError ? "01" : "00";

                buffer = Common.getByteArray(status + str1 + set16
                    + set18);
                tosend = Common.grsiP2Command(0x02, 0x06, buffer, false);
            }


            if (tosend.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_ERR_OTHER;
            }
            // needAck is set for SPECTRUMPRO, VENDI and VENDIII.
            RETURN_CODE rt = comm.processCommand(tosend, ref buffer, true, 1000, needAck);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm != null)
                {
                    comm.processingEMV = false;
                }
                return rt;
            }
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS & needAck)
            {
                if (buffer == null || buffer.Length == 0)
                {
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                    return rt;
                }
            }
            if (buffer != null && buffer.Length > 100)
            {
                //msr swiped or wrong command format etc.
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), buffer);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            emvStart = DateTime.Now;
            if (MINISMARTII || AUGUSTA)
            {
                if (buffer[0] != (byte)ZALNORIADeviceProtocol.ACK)
                {
                    if (AUGUSTA && comm._ledStatus > 0)
                    {
                        comm.bypassCheck = true;
                        Task.Factory.StartNew(() => ZALNORIA_Device.SharedController.device_listenForCardRemoval(comm.ident));
                    }
                    if (buffer.Length == 3 || buffer.Length == 6 || buffer.Length == 7)
                    {
                        if (buffer[0] == (byte)ZALNORIADeviceProtocol.NAK)
                        {
                            return (RETURN_CODE)((buffer[1] << 8) + buffer[2]);
                        }
                    }
                    if (comm != null)
                    {
                        comm.processingEMV = false;
                    }
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }

            }
            else if (VP3300 || NEO2 || UNIPAYI_V)
            {
                int offset = 0;
                if (buffer != null && buffer.Length > 8)
                {
                    if (buffer[8] == 0x33 || buffer[8] == 0x34)
                    {
                        offset = 1;
                    }
                }
                if (buffer[11 + offset] == 0 || buffer[11 + offset] == 0x63) {
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    emv_cancelTransaction();
                    return (RETURN_CODE)(buffer[11 + offset] + 0x0D00);                                      
                }
            }
            else 
            {

                if (VP8800)
                {

                    // A successful VP8800 reply is parsed by a new MilaRex_parse and then zeroed.
                    if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (buffer != null)
                        {
                            MilaRex_parse parser = new MilaRex_parse(comm);
                            parser.processReceivedData(ZALNORIA_DEVICE_Types.IDT_DEVICE_VP8800, buffer);
                            Array.Clear(buffer, 0, buffer.Length);
                        }
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    if (rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND)
                    {
                        rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }

                    int offset = 0;
                    if (buffer != null && buffer.Length > 8)
                    {
                        if (buffer[8] == 0x33 || buffer[8] == 0x34)
                        {
                            offset = 1;
                        }
                    }

                    if (buffer != null && buffer[11 + offset] != 0)
                    {
                        return Common.getIDGError(buffer[9], buffer[11 + offset], 0);
                    }




                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        return rt;

                    }
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                    return rt;
                }
                // VENDI and VENDIII replies are not inspected.
                if (VENDI || VENDIII)
                {
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }
            if (comm != null)
            {
                comm.emvEvent = true;
            }
            return rt;
        }

    }

}
