/*
 * Implements the reader-level commands for one device ident on top of that ident's MilaRexComm.
 * The comm property looks the comm up through Profile on demand. The device-type properties read
 * its type to decide whether a command is sent or answered with UNSUPPORTED_COMMAND without any
 * traffic. Single commands are built as ViVOtech frames in vivoCommand, or taken from hex, and go
 * through comm.processCommand. Longer jobs (syslog reads, firmware updates, ViVOconfig loads, RKI
 * and configuration reads) run on the caller's thread or on a Task, and report through the
 * IDT_Device callbacks. They share state with the comm through flags such as firmwareUpdate,
 * rkiUpdate, fileTransfer and bypassCheck, which they set before their commands and clear
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GardaTia
{
    public partial class MilaRex_device
    {
        MilaRexComm _comm;
        string _ident;

        /// <summary>
        /// Only the ident is kept here; the comm is found the first time the comm property is read.
        /// </summary>
        public MilaRex_device(string ident)
        {
            _ident = ident;
        }
        
        public MilaRexComm comm
        {
            get
            {
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);

                // When Profile has no comm for the ident, a new comm marked uninitialized is
                // returned instead of null. Callers can still read its fields, and the next access
                // tries the lookup again.
                if (_comm == null)
                {
                    _comm = new MilaRexComm();
                    _comm.uninitialized = true;
                }

                return _comm;
            }
            set
            {
                _comm = value;
            }
        }

        private bool SPECTRUMPRO
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO);
            }
        }

        private bool AUGUSTA
        {
            get
            {
                if (comm == null)
                    return false;

                // Reading AUGUSTA has a side effect. A QC keyboard Augusta (isKB set and _isQCKB
                // equal to 1) counts as an Augusta and sets comm.calcNextNGA each time this
                // property is read.
                bool augusta = (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA);

                if (!augusta)
                {
                    if (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
                    {
                        augusta = (comm.isKB && comm._isQCKB == 1);

                        if (augusta)
                            comm.calcNextNGA = true;
                    }
                }

                return augusta;
            }
        }

        private bool AUGUSTA_KB
        {
            get
            {
                if (comm == null)
                    return false;
                //-- Version 309 and above
                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB) && comm.isKB;
            }
        }

        private bool VP3300
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300);
            }
        }

        private bool NEO2
        {
            get
            {
                if (comm == null)
                    return false;

                // A NEO2 with L100 or L80 passthrough enabled counts as L100 or L80 in the
                // properties below, not as NEO2.
                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled("") && !comm.l80PassthroughEnabled(""));
            }
        }

        private bool VP8800
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800);
            }
        }

        private bool UNIPAYI_V
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V);
            }
        }

        private bool KIOSKIII
        {
            get
            {
                if (comm == null)
                    return false;

                // True for any kiosk type that isKiosk lists, and also for IDT_DEVICE_KIOSKIII.
                return (comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII);
            }
        }

        private bool VENDIII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII);
            }
        }

        private bool VENDI
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI);
            }
        }

        private bool UNIPAY
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY);
            }
        }

        private bool MINISMARTII
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII);
            }
        }

        private bool L100
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled(""));
            }
        }

        private bool L80
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled(""));
            }
        }

        private bool K100
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100);
            }
        }

        private bool CM100
        {
            get
            {
                if (comm == null)
                    return false;

				return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100);
            }
        }

        private bool SECUREMAG
        {
            get
            {
                if (comm == null)
                    return false;

                // Five magnetic reader types share this check, UNIMAG_PRO among them, so for that
                // type both UNIMAG_PRO and SECUREMAG are true.
                return ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IMAG) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG2SE) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAGIII) || (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO));
            }
        }

        private bool SECUREKEY
        {
            get
            {
                if (comm == null)
                    return false;

                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY;
            }
        }

        private bool SREDKEY2
        {
            get
            {
                if (comm == null)
                    return false;

                return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2;
            }
        }

        private bool BTPAY
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY);
            }
        }

        private bool BTMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG);
            }
        }

        private bool UNIMAG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG);
            }
        }

        private bool UNIMAG_PRO
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO);
            }
        }

        private bool TMS
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS);
            }
        }

        private bool PIP
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_PIP);
            }
        }


        /// <summary>
        /// True when the reader speaks ViVOtech2 (IDG) frames.
        /// </summary>
        private bool IDG
        {
            get
            {
                if (comm == null)
                    return false;

                // A reader whose type is not listed still counts when its protocol is reported as
                // IDG. A NEO2 in L100 or L80 passthrough drops out of the list and then depends on
                // that protocol alone.
                return (VP3300 || UNIPAYI_V || KIOSKIII || VENDIII || VENDI || VP8800 || NEO2 || comm.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
            }
        }

        #region IDG commands

        /// <summary>
        /// Sends one ViVOtech2 command and returns the data of its response (status checked).
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP2_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse = false)
        {
            // 0x32 is the ViVOtech2 header byte, so vivoCommand sends the frame from
            // Common.grsiP2Command unchanged.
            return vivoCommand(0x32, command, subCommand, data, ref response, timeout, noResponse);
        }

        /// <summary>
        /// ViVOtech3 / ViVOtech4 requests keep the ViVOtech2 layout under their own header byte;
        /// their responses carry one byte more before the status.
        /// </summary>
        public RETURN_CODE device_sendVivoCommandP3_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse = false)
        {
            return vivoCommand(0x33, command, subCommand, data, ref response, timeout, noResponse);
        }

        public RETURN_CODE device_sendVivoCommandP3(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            // Five-second timeout with a response expected; the P2 and P4 short forms use the same
            // defaults.
            return device_sendVivoCommandP3_ext(command, subCommand, data, ref response, 5000, false);
        }

        public RETURN_CODE device_sendVivoCommandP4_ext(byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse = false)
        {
            return vivoCommand(0x34, command, subCommand, data, ref response, timeout, noResponse);
        }

        public RETURN_CODE device_sendVivoCommandP4(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return device_sendVivoCommandP4_ext(command, subCommand, data, ref response, 5000, false);
        }

        private RETURN_CODE vivoCommand(byte protocol, byte command, byte subCommand, byte[] data, ref byte[] response, int timeout, bool noResponse)
        {
            byte[] commands = Common.grsiP2Command(command, subCommand, data);
            // For 0x33 and 0x34 the header byte at index 8 of the grsiP2Command frame is replaced.
            // The CRC over all bytes except the last two is then computed again and stored low
            // byte first.
            if (protocol != 0x32)
            {
                commands[8] = protocol;
                int crc = Common.CalculateCRC(commands, commands.Length - 2);
                commands[commands.Length - 2] = (byte)(crc & 0xFF);
                commands[commands.Length - 1] = (byte)((crc >> 8) & 0xFF);
            }
            // One-byte placeholder. processCommand hands back the whole response frame, header
            // included, which the offsets below index into.
            byte[] obuf = new byte[1];
            RETURN_CODE rETURN_CODE = comm.processCommand(commands, ref obuf, true, timeout, false, noResponse);
            // With noResponse set, nothing is parsed and response keeps whatever it held before.
            if (noResponse)
            {
                return rETURN_CODE;
            }
            int num = 0;
            // A response whose header byte at index 8 is 0x33 or 0x34 carries one extra byte. num
            // shifts the status, length and data offsets by one.
            if (obuf != null && obuf.Length > 8 && (obuf[8] == 51 || obuf[8] == 52))
            {
                num = 1;
            }
            // A nonzero status in a frame starting with 0x56 takes priority over processCommand's
            // own code. It is mapped together with the command byte at index 9. The status sits at
            // index 11 in a ViVOtech2 reply and at index 12 in a ViVOtech3 or ViVOtech4 reply.
            if (obuf != null && obuf.Length > 11 + num && obuf[0] == 0x56 && obuf[11 + num] != 0)
            {
                return Common.getIDGError(obuf[9], obuf[11 + num]);
            }
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            // A successful reply must hold the 14-byte header (15 bytes with the extra byte)
            // before its length can be read.
            if (obuf == null || obuf.Length < 14 + num)
            {
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }
            // The length is two bytes, big-endian: 00 05 means 5 data bytes starting at index 14
            // plus num. A length larger than what arrived is cut to the bytes present; for
            // example, 5 announced but only 3 after the header gives 3.
            int len = obuf[12 + num] * 256 + obuf[13 + num];
            if (len > obuf.Length - 14 - num)
            {
                len = obuf.Length - 14 - num;
            }
            response = new byte[len];
            Array.Copy(obuf, 14 + num, response, 0, len);
            return rETURN_CODE;
        }

        public RETURN_CODE device_sendVivoCommandP2(byte command, byte subCommand, byte[] data, ref byte[] response)
        {
            return device_sendVivoCommandP2_ext(command, subCommand, data, ref response, 5000, false);
        }

        /// <summary>
        /// Sends the bytes of a hex string as they are (calcLRC: wrap them in the NGA frame) and returns the raw response.
        /// </summary>
        public RETURN_CODE device_sendDataCommand_ext(string cmd, bool calcLRC, ref byte[] response, int timeout, bool noResponse = false)
        {
            // getByteArray converts the hex string. A null or empty result is rejected before
            // anything is sent.
            byte[] commands = Common.getByteArray(cmd);
            if (commands == null || commands.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] obuf = new byte[1];
            RETURN_CODE rETURN_CODE = comm.processCommand(commands, ref obuf, calcLRC, timeout, false, noResponse);
            // The response is returned as it arrived, frame header and all, with no status check
            // here beyond processCommand's return code.
            response = obuf;
            return rETURN_CODE;
        }

        public RETURN_CODE device_sendDataCommand(string cmd, bool calcLRC, ref byte[] response)
        {
            return device_sendDataCommand_ext(cmd, calcLRC, ref response, 5000, false);
        }

        /// <summary>
        /// Get Version (29): 00 firmware, 01 hardware, 02 USB bootloader, 03 bootloader, 04 RT1050 firmware,
        /// 05 RT1050 bootloader, 0A device tree, 0B module versions (06-09 are the EMV kernel's); the response data is ASCII.
        /// </summary>
        public RETURN_CODE device_getVersion(byte version, ref string response)
        {
            // Readers that are not IDG get UNSUPPORTED_COMMAND without any frame being sent.
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            byte[] obuf = null;
            RETURN_CODE rETURN_CODE = device_sendVivoCommandP2_ext(0x29, version, null, ref obuf, 3000);
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            // Trailing NUL padding is removed; NUL characters inside the text are kept.
            response = Encoding.ASCII.GetString(obuf).TrimEnd('\0');
            return rETURN_CODE;
        }

        public RETURN_CODE device_getFirmwareVersion(ref string response)
        {
            RETURN_CODE rETURN_CODE = device_getVersion(0x00, ref response);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Only a successful read updates the comm's cached firmware version, so
                // device_pingDevice and the firmware update paths refresh it as well.
                comm.firmwareVersion = response;
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_getHardwareInfor(ref string ascii)
        {
            return device_getVersion(0x01, ref ascii);
        }

        public RETURN_CODE device_getUsbBootLoader(ref string bootLoader)
        {
            return device_getVersion(0x02, ref bootLoader);
        }

        public RETURN_CODE device_getBootloaderVersion(ref string response)
        {
            return device_getVersion(0x03, ref response);
        }

        public RETURN_CODE device_getRT1050FirmwareVersion(ref string response)
        {
            return device_getVersion(0x04, ref response);
        }

        public RETURN_CODE device_get1050BootloaderVersion(ref string response)
        {
            return device_getVersion(0x05, ref response);
        }

        public RETURN_CODE device_getDeviceTreeVersion(ref string response, bool isDeviceTree)
        {
            // With isDeviceTree false this asks for version 04, the same request as
            // device_getRT1050FirmwareVersion.
            return device_getVersion((byte)(isDeviceTree ? 0x0A : 0x04), ref response);
        }

        public RETURN_CODE device_getModuleVer(ref string moduleVer)
        {
            return device_getVersion(0x0B, ref moduleVer);
        }

        /// <summary>
        /// The serial number as config_getSerialNumber reads it (12 01).
        /// </summary>
        public RETURN_CODE device_getSerialNumber(ref string serialNumber)
        {
            // Without a config feature object the request is refused instead of sent.
            if (comm.config == null)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return comm.config.config_getSerialNumber(ref serialNumber);
        }

        /// <summary>
        /// Ping: the get firmware version frame the SDK also uses as handshake (29 00).
        /// </summary>
        public RETURN_CODE device_pingDevice()
        {
            string version = "";
            return device_getFirmwareVersion(ref version);
        }

        /// <summary>
        /// Restart (77 05); MilaRexComm.willReboot recognises it and waits for the reader to come back.
        /// </summary>
        public RETURN_CODE device_rebootDevice()
        {
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            byte[] obuf = null;
            // rebootLock is held only while the 77 05 frame is sent and answered, so this call is
            // serialised with any other code that locks it.
            lock (rebootLock)
            {
                return device_sendVivoCommandP2_ext(0x77, 0x05, null, ref obuf, 3000);
            }
        }

        #endregion

        #region syslog

        /// <summary>
        /// Syslog directory (4C 4C, data [is1050][recursive][getFileSize]): ASCII "NAME:SIZE,NAME:SIZE,...".
        /// </summary>
        public RETURN_CODE device_SyslogList(bool getFileSize, bool recursive, bool is1050, ref string listing)
        {
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            byte[] obuf = null;
            // Three flag bytes, each 1 or 0, in the order is1050, recursive, getFileSize. For
            // example, a recursive listing with sizes on the main processor sends 00 01 01.
            byte[] data = new byte[] { (byte)(is1050 ? 1 : 0), (byte)(recursive ? 1 : 0), (byte)(getFileSize ? 1 : 0) };
            RETURN_CODE rETURN_CODE = device_sendVivoCommandP2_ext(0x4C, 0x4C, data, ref obuf, 5000);
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            listing = Encoding.ASCII.GetString(obuf).TrimEnd('\0');
            return rETURN_CODE;
        }

        /// <summary>
        /// Reads one syslog file (4C 52, data [is1050][name]); the reader streams it in 83 frames that
        /// MilaRexComm.DataReceived writes to savePath.
        /// </summary>
        public RETURN_CODE device_readSyslog(bool is1050, string filename, string savePath, bool isForeground)
        {
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            if (String.IsNullOrEmpty(filename) || String.IsNullOrEmpty(savePath))
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            string listing = "";
            // The size comes from a recursive listing with sizes. This also confirms the file
            // exists before any transfer state on the comm is touched.
            RETURN_CODE rETURN_CODE = device_SyslogList(true, true, is1050, ref listing);
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            int size = -1;
            // Each entry is split at its last colon, so a name containing colons still matches. If
            // the name is listed twice, the later entry wins. A listed name whose size cannot be
            // read parses to 0, not -1, and the read goes ahead.
            foreach (string entry in listing.Split(','))
            {
                int index = entry.LastIndexOf(':');
                if (index > 0 && entry.Substring(0, index).Trim() == filename)
                {
                    Int32.TryParse(entry.Substring(index + 1).Trim(), out size);
                }
            }
            // size stays at -1 only when the name does not appear in the listing.
            if (size < 0)
            {
                return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
            }
            if (isForeground)
            {
                return readSyslog(is1050, filename, savePath, size);
            }
            // In the background this call returns success at once, and the outcome of the read
            // itself is not returned to the caller.
            Task.Factory.StartNew(() => readSyslog(is1050, filename, savePath, size));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        private RETURN_CODE readSyslog(bool is1050, string filename, string savePath, int size)
        {
            // The comm is read once, so every step below works on the same instance even if the
            // comm property would later resolve to another one.
            MilaRexComm c = comm;
            c.fileTransferPath = savePath;
            c.fileTransferBytesTotal = size;
            c.fileTransferBytesCompleted = 0;
            // The transfer fields are set before the 4C 52 command so that frames arriving during
            // or right after the reply find the stream open. FileMode.Create truncates any
            // existing file at savePath.
            c.fileTransferStream = new FileStream(savePath, FileMode.Create, FileAccess.Write);
            c.fileTransfer = true;

            byte[] name = Encoding.ASCII.GetBytes(filename);
            byte[] data = new byte[name.Length + 1];
            data[0] = (byte)(is1050 ? 1 : 0);
            Array.Copy(name, 0, data, 1, name.Length);
            byte[] obuf = null;
            RETURN_CODE rETURN_CODE = device_sendVivoCommandP2_ext(0x4C, 0x52, data, ref obuf, 5000);

            // the last 83 frame closes the stream; allow 1 s per 4 KB on top of 10 s
            DateTime end = DateTime.Now.AddMilliseconds(10000 + size / 4);
            // The loop ends when the command failed, when the receiving side cleared the stream,
            // or at the deadline. For a 40960-byte file the deadline is 10000 + 10240 ms after the
            // command returned.
            while (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS && c.fileTransferStream != null && DateTime.Now < end)
            {
                Common.pause(100);
            }
            // A stream that is still open means the transfer did not finish. It is closed and the
            // progress fields are reset; a successful command becomes P2_TIMEOUT, while a failed
            // command keeps its own code.
            if (c.fileTransferStream != null)
            {
                c.fileTransferStream.Close();
                c.fileTransferStream = null;
                c.fileTransfer = false;
                c.fileTransferBytesCompleted = 0;
                c.fileTransferBytesTotal = 0;
                if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    rETURN_CODE = RETURN_CODE.RETURN_CODE_P2_TIMEOUT;
                }
            }
            // Even when the stream was closed in time, success also requires the file to exist at
            // savePath.
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS && !File.Exists(savePath))
            {
                rETURN_CODE = RETURN_CODE.RETURN_CODE_FAILED;
            }
            return rETURN_CODE;
        }

        #endregion

        #region firmware update

        /// <summary>
        /// Firmware update over this comm (serial, TCP or USB), with the C7 sequences of the
        /// FirmwareUpdate HID path; progress goes to the firmware update callback.
        /// </summary>
        public RETURN_CODE device_updateFirmwareType(FIRMWARE_TYPE type, byte[] firmwareData, uint address = 0, bool performOnForeground = false, int manifestScriptsCount = 0, int processedScriptCount = 0, string DT_PRJ_filename = "")
        {
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            // An empty or null image is rejected before anything reaches the reader.
            if (firmwareData == null || firmwareData.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // A background run returns success at once. Progress and the final result then reach
            // the caller only through the firmware update callback.
            if (performOnForeground)
            {
                return updateFirmwareIDG(type, firmwareData);
            }
            Task.Factory.StartNew(() => updateFirmwareIDG(type, firmwareData));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_updateDeviceFirmware(byte[] firmwareData, bool isForeground = false)
        {
            return device_updateFirmwareType(FIRMWARE_TYPE.FIRMWARE_TYPE_K81, firmwareData, 0, isForeground);
        }

        public RETURN_CODE device_updateFirmwareType_ext(string path, FIRMWARE_TYPE type, FirmwareUpdateCallback callback, uint address = 0)
        {
            if (path == null || !File.Exists(path))
            {
                return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
            }
            // The callback is registered for this ident before the update starts. The image is
            // read whole into memory and the update always runs in the background.
            IDT_Device.setFWUpdateCallback(callback, _ident);
            return device_updateFirmwareType(type, File.ReadAllBytes(path), address, false);
        }

        /// <summary>
        /// An archive without a manifest holds one firmware file (.fm or .txt), unzipped by the
        /// controller into the comm's temp folder.
        /// </summary>
        public RETURN_CODE device_updateFirmwareFromZip(byte[] zipfile, bool isForeground, bool allUSB, FirmwareUpdateCallback callback, bool bypassCheck)
        {
            // getSingleFWFile names the one firmware file left after unzipping. A missing name or
            // missing file stops here.
            string fwFile = comm.getSingleFWFile();
            if (fwFile == null || !File.Exists(fwFile))
            {
                return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
            }
            byte[] firmwareData = File.ReadAllBytes(fwFile);
            // The temporary files are deleted only after the image is held in memory, so the
            // update no longer needs them.
            comm.deleteTempFiles();
            if (allUSB)
            {
                // With allUSB the image and the callback go to
                // FirmwareUpdate.updateFirmwareNEOII_All_USB instead of this comm's path. On that
                // route bypassCheck is not set and the callback is not registered here.
                return FirmwareUpdate.updateFirmwareNEOII_All_USB(FIRMWARE_TYPE.FIRMWARE_TYPE_K81, firmwareData, callback, isForeground);
            }
            if (callback != null)
            {
                IDT_Device.setFWUpdateCallback(callback, _ident);
            }
            comm.bypassCheck = bypassCheck;
            return device_updateFirmwareType(FIRMWARE_TYPE.FIRMWARE_TYPE_K81, firmwareData, 0, isForeground);
        }

        private void fwCallback(byte[] data, RETURN_CODE rc)
        {
            // Every progress or error report goes out with the comm's current device type and this
            // ident.
            IDT_Device.sendFirmwareUpdateCallback(comm.getDeviceType(), data, rc, _ident);
        }

        private RETURN_CODE fwCommand(byte subCommand, byte[] data, byte[] fwStatus, int timeout = 3000)
        {
            byte[] obuf = null;
            // bypassCheck is raised again before every C7 command. On failure the current progress
            // bytes go out with the error code before the code is returned to the caller.
            comm.bypassCheck = true;
            RETURN_CODE rt = device_sendVivoCommandP2_ext(0xC7, subCommand, data, ref obuf, timeout);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                fwCallback(fwStatus, rt);
            }
            return rt;
        }

        private RETURN_CODE updateFirmwareIDG(FIRMWARE_TYPE type, byte[] firmwareFile)
        {
            RETURN_CODE rt;
            // firmwareUpdate stays set for the whole update and is cleared on success and failure
            // alike. The starting callback goes out before the image is checked.
            comm.firmwareUpdate = true;
            fwCallback(null, RETURN_CODE.RETURN_CODE_FW_STARTING_UPDATE);
            // Types 0 to 10 take the kernel sequence, and the two 1050 types take the 1050
            // sequence. Every other type, K81 included, takes the main sequence.
            if ((int)type >= 0 && (int)type <= 10)
            {
                rt = updateFirmwareKernelIDG(type, firmwareFile);
            }
            else if (type == FIRMWARE_TYPE.FIRMWARE_TYPE_1050 || type == FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE)
            {
                rt = updateFirmware1050IDG(type, firmwareFile);
            }
            else
            {
                rt = updateFirmwareMainIDG(type, firmwareFile);
            }
            comm.firmwareUpdate = false;
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // After success the version is read again, which also updates
                // comm.firmwareVersion, before the final success callback.
                string version = "";
                device_getFirmwareVersion(ref version);
                fwCallback(null, RETURN_CODE.RETURN_CODE_DO_SUCCESS);
            }
            return rt;
        }

        // C7 41 to the bootloader, C7 43 two 256-byte header blocks, the 1 KB blocks, the last 256 bytes with FFFFFFFF (reboot)
        private RETURN_CODE updateFirmwareMainIDG(FIRMWARE_TYPE type, byte[] firmwareFile)
        {
            // the whole image is checked before the reader leaves its application: 64-byte header, 512, the blocks, 256
            if (firmwareFile.Length < 64 || firmwareFile.Length < 64 + 512 + (firmwareFile[16] + firmwareFile[17] * 256) * 1024 + 256)
            {
                // Reached when the file is shorter than 64 + 512 + blocks × 1024 + 256 bytes, with
                // the block count taken from byte 16 (low) and byte 17 (high). For example, 10 00
                // means 16 blocks and requires at least 17216 bytes. The check runs before the
                // reader is sent into its bootloader.
                fwCallback(null, RETURN_CODE.RETURN_CODE_FW_BLOCK_MISMATCH);
                return RETURN_CODE.RETURN_CODE_FW_BLOCK_MISMATCH;
            }
            // strData is the progress record passed to the callbacks: blocks done (high, low),
            // block total (high, low), then the type. The total is copied from the file with bytes
            // 17 and 16 swapped into big-endian order.
            byte[] strData = new byte[] { 0x00, 0x00, firmwareFile[17], firmwareFile[16], (byte)type };
            string version = "";
            RETURN_CODE rt = device_getFirmwareVersion(ref version);
            // An UNSUPPORTED_COMMAND reply, or a version string containing BOOT (in any case) or
            // -BL-, is taken to mean the reader already runs its bootloader. In that case C7 41 is
            // skipped.
            bool inBootloader = rt == RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND || (version != null && (version.ToUpper().Contains("BOOT") || version.Contains("-BL-")));
            if (!inBootloader)
            {
                fwCallback(strData, RETURN_CODE.RETURN_CODE_ENTERING_BOOTLOADER_MODE);
                rt = fwCommand(0x41, null, strData);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                comm.bypassCheck = true;
                // The version read after entering the bootloader is not checked; its result is
                // discarded.
                device_getFirmwareVersion(ref version);
            }

            // Each header block is 4 index bytes followed by 256 data bytes. The first block goes
            // with index 00 00 00 00 and carries file bytes 64 to 319.
            byte[] ourCommandToSend = new byte[260];
            int numBlock = firmwareFile[16] + firmwareFile[17] * 256;
            int fwPosition = 64;
            Array.Copy(firmwareFile, fwPosition, ourCommandToSend, 4, 256);
            fwPosition += 256;
            rt = fwCommand(0x43, ourCommandToSend, strData);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // The second header block differs only in its first index byte, 01, and carries file
            // bytes 320 to 575.
            ourCommandToSend[0] = 0x01;
            Array.Copy(firmwareFile, fwPosition, ourCommandToSend, 4, 256);
            fwPosition += 256;
            rt = fwCommand(0x43, ourCommandToSend, strData);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }

            // The load address is the big-endian value of bytes 18 to 21; for example, 00 01 00 00
            // gives 0x10000.
            int p0 = (firmwareFile[18] * 65536 * 256) + (firmwareFile[19] * 65536) + (firmwareFile[20] * 256) + firmwareFile[21];
            byte[] fwData = new byte[1028];
            for (int i = 0; i < numBlock; i++)
            {
                // Each 1 KB block starts with its address low byte first. An address of 0x10000 is
                // sent as 00 00 01 00, and the next block as 00 04 01 00.
                fwData[0] = (byte)(p0 & 0xFF);
                fwData[1] = (byte)((p0 >> 8) & 0xFF);
                fwData[2] = (byte)((p0 >> 16) & 0xFF);
                fwData[3] = (byte)((p0 >> 24) & 0xFF);
                Array.Copy(firmwareFile, fwPosition, fwData, 4, 1024);
                rt = fwCommand(0x43, fwData, strData);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                fwPosition += 1024;
                p0 += 1024;
                // After block i succeeds, the done count i + 1 is written big-endian into strData
                // and reported.
                strData[0] = (byte)(((i + 1) >> 8) & 0xFF);
                strData[1] = (byte)((i + 1) & 0xFF);
                fwCallback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS);
            }

            // The closing 256 bytes go with index FF FF FF FF and are taken from directly after
            // the last 1 KB block.
            ourCommandToSend[0] = 0xFF;
            ourCommandToSend[1] = 0xFF;
            ourCommandToSend[2] = 0xFF;
            ourCommandToSend[3] = 0xFF;
            Array.Copy(firmwareFile, fwPosition, ourCommandToSend, 4, 256);
            // The applying callback is sent before the final block goes out. If that last command
            // fails, fwCommand reports the error as well.
            fwCallback(strData, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE);
            // the reader reboots into the new firmware after the last block
            return fwCommand(0x43, ourCommandToSend, strData);
        }

        // C7 48 (C7 45 on the second bank) [type, length LE], C7 46 [type, 0, block LE, 1 KB], C7 47 10 (reboot)
        private RETURN_CODE updateFirmware1050IDG(FIRMWARE_TYPE type, byte[] fwFile)
        {
            byte[] strData = new byte[5];
            strData[4] = (byte)type;
            int img_data_len = fwFile.Length;
            // The header is the type followed by the image length in four bytes, low byte first;
            // 2500 bytes gives C4 09 00 00.
            byte[] header = new byte[] { (byte)type, (byte)(img_data_len & 0xFF), (byte)((img_data_len >> 8) & 0xFF), (byte)((img_data_len >> 16) & 0xFF), (byte)((img_data_len >> 24) & 0xFF) };
            byte[] obuf = null;
            comm.bypassCheck = true;
            // C7 48 is sent directly, so its failure is not reported. Only when it fails is C7 45
            // tried through fwCommand, whose failure is reported and ends the update.
            RETURN_CODE rt = device_sendVivoCommandP2_ext(0xC7, 0x48, header, ref obuf, 3000);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                rt = fwCommand(0x45, header, strData);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
            }

            int maxSize = 1024;
            // For 2500 bytes, numBlock is 2 and leftOver is 452. Blocks 0 and 1 carry 1024 bytes
            // and block 2 carries the remaining 452. When the length is an exact multiple of 1024,
            // the loop's extra pass stops at the break.
            int numBlock = img_data_len / maxSize;
            int leftOver = img_data_len % maxSize;
            strData[2] = (byte)((numBlock >> 8) & 0xFF);
            strData[3] = (byte)(numBlock & 0xFF);
            int num = 0;
            for (int i = 0; i <= numBlock; i++)
            {
                int size = i < numBlock ? maxSize : leftOver;
                if (size == 0)
                {
                    break;
                }
                // Block data is the type, 00, the block number low byte first, then the image
                // bytes. num tracks the offset into the file.
                byte[] data2 = new byte[size + 4];
                data2[0] = (byte)type;
                data2[1] = 0x00;
                data2[2] = (byte)(i & 0xFF);
                data2[3] = (byte)((i >> 8) & 0xFF);
                Array.Copy(fwFile, num, data2, 4, size);
                // The applying callback goes out just before the final short block is sent.
                if (i == numBlock)
                {
                    fwCallback(strData, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE);
                }
                rt = fwCommand(0x46, data2, strData);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                num += size;
                // Progress is reported only for full blocks, as a big-endian done count next to
                // the total in strData[2] and strData[3].
                if (i < numBlock)
                {
                    strData[0] = (byte)(((i + 1) >> 8) & 0xFF);
                    strData[1] = (byte)((i + 1) & 0xFF);
                    fwCallback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS);
                }
            }
            // the reader applies the image and reboots
            return fwCommand(0x47, new byte[] { 0x10 }, strData);
        }

        // C7 11 [type, size LE3, 0...], C7 14 [type, 0, 0, 0, up to 2 KB], C7 15 [type]
        private RETURN_CODE updateFirmwareKernelIDG(FIRMWARE_TYPE type, byte[] fwFile)
        {
            // The same progress record as the other sequences: done count, total, type.
            byte[] strData = new byte[5];
            strData[4] = (byte)type;
            int newSize = fwFile.Length;
            // C7 11 receives 12 bytes: the type, the size in three bytes low first, then eight
            // zero bytes. A size of 70000 goes as 70 11 01. This command waits up to 15 s.
            byte[] final = new byte[12];
            final[0] = (byte)type;
            final[1] = (byte)(newSize & 0xFF);
            final[2] = (byte)((newSize >> 8) & 0xFF);
            final[3] = (byte)((newSize >> 16) & 0xFF);
            RETURN_CODE rt = fwCommand(0x11, final, strData, 15000);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            // numBlock counts whole 2 KB blocks only, and count is capped at it so the progress
            // never exceeds the total. For example, 5000 bytes are sent as 2048, 2048 and 904
            // bytes, with counts 1, 2 and 2.
            int numBlock = newSize / 2048;
            strData[2] = (byte)((numBlock >> 8) & 0xFF);
            strData[3] = (byte)(numBlock & 0xFF);
            int num = 0;
            int count = 0;
            while (num < newSize)
            {
                int size = Math.Min(2048, newSize - num);
                // A block frame is the type, three zero bytes, then up to 2048 image bytes.
                byte[] data2 = new byte[size + 4];
                data2[0] = (byte)type;
                Array.Copy(fwFile, num, data2, 4, size);
                rt = fwCommand(0x14, data2, strData);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                num += size;
                count = Math.Min(count + 1, numBlock);
                strData[0] = (byte)((count >> 8) & 0xFF);
                strData[1] = (byte)(count & 0xFF);
                fwCallback(strData, RETURN_CODE.RETURN_CODE_BLOCK_TRANSFER_SUCCESS);
            }
            fwCallback(strData, RETURN_CODE.RETURN_CODE_APPLYING_FIRMWARE_UPDATE);
            // C7 15 with the type byte ends the transfer, after the applying callback.
            return fwCommand(0x15, new byte[] { (byte)type }, strData);
        }

        #endregion

        #region ViVOconfig

        /// <summary>
        /// Loads a ViVOconfig JSON file into the reader through its format's profile class
        /// (Format1_0_0.DeviceConfig); progress goes to the ViVOconfig callback.
        /// </summary>
        public RETURN_CODE device_sendConfiguration(string filename, VC_OPERATION_TYPE type, bool matchFW, bool isForeground = false)
        {
            string ident = _ident;
            // When the named file is missing, its bare file name is looked up among the unzipped
            // files, and that path is used if one is found.
            if (filename != null && !File.Exists(filename))
            {
                // a file named by a firmware archive lies in the unzipped archive
                string path = comm.getFilePathFromPartialName(Path.GetFileName(filename));
                if (path != null && path.Length > 0)
                {
                    filename = path;
                }
            }
            if (filename == null || !File.Exists(filename))
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "ViVOconfig file not found", RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FILE_ERROR);
                return RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FILE_ERROR;
            }

            Format1_0_0.DeviceConfig config;
            try
            {
                // Only the version field is checked before binding, and it must start with "1.":
                // 1.0.0 and 1.2 pass, while 2.0 or a missing field fail with VERSION_ERROR. Any
                // parse or binding exception is reported as a file error.
                JObject json = JObject.Parse(File.ReadAllText(filename));
                string version = (string)json["version"];
                if (version == null || !version.StartsWith("1."))
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "ViVOconfig format version not supported: " + version, RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_VERSION_ERROR);
                    return RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_VERSION_ERROR;
                }
                config = json.ToObject<Format1_0_0.DeviceConfig>();
            }
            catch (Exception e)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "ViVOconfig file error: " + e.Message, RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FILE_ERROR);
                return RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FILE_ERROR;
            }

            // Any operation type other than VERIFY is treated as a write.
            config.IsVerify = type == VC_OPERATION_TYPE.VC_OPERATION_TYPE_VERIFY;

            // The firmware check is a substring match: a config naming 1.2 passes on a reader
            // whose version contains 1.2 anywhere. The check is skipped when matchFW is false or
            // the config names no version.
            if (matchFW && config.ConfigMeta != null && !String.IsNullOrEmpty(config.ConfigMeta.firmwareVersion))
            {
                string fw = "";
                comm.bypassCheck = true;
                RETURN_CODE rt = device_getFirmwareVersion(ref fw);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || fw == null || !fw.Contains(config.ConfigMeta.firmwareVersion))
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "Firmware version " + fw + " does not match " + config.ConfigMeta.firmwareVersion, RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FW_MISMATCH);
                    return RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FW_MISMATCH;
                }
            }

            if (isForeground)
            {
                return loadProfile(config, ident);
            }
            // In the background success is returned at once; the result of loadProfile is not
            // passed back to the caller.
            Task.Factory.StartNew(() => loadProfile(config, ident));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        private RETURN_CODE loadProfile(Format1_0_0.DeviceConfig config, string ident)
        {
            MilaRexComm c = comm;
            // verifyWarning is cleared before loading, so a true value afterwards can only come
            // from this load.
            c.verifyWarning = false;
            // LoadProfile can change ident, so the comm is looked up again by the new ident,
            // falling back to the comm held before.
            if (!config.LoadProfile(ref ident))
            {
                c = Profile.getComm(ident) ?? c;
                c.vivoUpdate = false;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "ViVOconfig > Loading profile to device failed", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_FAILED);
                return RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_FAILED;
            }
            c = Profile.getComm(ident) ?? c;
            // No warning means success for both write and verify. With a warning, a verify run
            // fails and a write run succeeds with a warning.
            if (!c.verifyWarning)
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return config.IsVerify ? RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_VERIFY_FAILED : RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING;
        }

        public RETURN_CODE device_sendConfigurationFromZip(byte[] zip, string filename, VC_OPERATION_TYPE type, bool matchFW, bool isForeground = false)
        {
            if (zip == null || zip.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // The archive is saved as vivoconfig.zip and unzipped into the vivoconfig folder for
            // this ident; failure at either step is a file error.
            if (!comm.saveFile("vivoconfig.zip", zip, _ident) || !comm.unzipFile("vivoconfig.zip", "vivoconfig", _ident))
            {
                return RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FILE_ERROR;
            }
            // Without a file name, the partial name .json is looked up in that folder.
            string path = comm.getFilePathFromPartialName(String.IsNullOrEmpty(filename) ? ".json" : filename, "vivoconfig");
            if (path == null || path.Length == 0)
            {
                return RETURN_CODE.RETURN_CODE_VIVOCONFIG_FAILED_FILE_ERROR;
            }
            return device_sendConfiguration(path, type, matchFW, isForeground);
        }

        #endregion

        #region delegated to the sibling feature objects

        public RETURN_CODE device_setTerminalData(byte[] tlv)
        {
            // Handed to the comm's EMV feature object; nothing is checked here.
            return comm.emv.emv_setTerminalData(tlv);
        }

        public RETURN_CODE device_retrieveTerminalData(ref byte[] tlv)
        {
            return comm.emv.emv_retrieveTerminalData(ref tlv);
        }

        public RETURN_CODE device_retrieveAIDList(ref byte[][] response)
        {
            return comm.emv.emv_retrieveAIDList(ref response);
        }

        public RETURN_CODE device_resetConfigurationGroup(int group)
        {
            // Handed to the comm's ctls feature object unchanged.
            return comm.ctls.ctls_resetConfigurationGroup(group);
        }

        public RETURN_CODE device_getKeyFormatForICCDUKPT(ref byte format)
        {
            return comm.icc.icc_getKeyFormatForICCDUKPT(ref format);
        }

        public RETURN_CODE device_getKeyTypeForICCDUKPT(ref byte type)
        {
            return comm.icc.icc_getKeyTypeForICCDUKPT(ref type);
        }

        #endregion

        #region remote key injection

        /// <summary>
        /// Symmetric RKI: 0/1 RevA demo/production, 2/3 RevB demo/production, 4/5 RevB with a key set id.
        /// </summary>
        public RETURN_CODE device_StartRKI(int type, bool performOnForeground = false, string keyName = null)
        {
            // The message filled in by the symmetric RKI is discarded on both paths. In the
            // background the call returns success at once.
            string message = null;
            if (performOnForeground)
            {
                return device_startRKI_Symmetric(type, keyName, out message);
            }
            Task.Factory.StartNew(() => device_startRKI_Symmetric(type, keyName, out message));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// PKI RKI: the device certificates go to the key server, whose keys are loaded into the device.
        /// </summary>
        public RETURN_CODE device_startRKI(bool isTest = false, bool performOnForeground = false, string keyName = null)
        {
            if (performOnForeground)
            {
                return startRKI_PKI(isTest, keyName);
            }
            Task.Factory.StartNew(() => startRKI_PKI(isTest, keyName));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_PKI_RKI(bool isProduction, bool performOnForeground = false)
        {
            return device_startRKI(!isProduction, performOnForeground, null);
        }

        private RETURN_CODE startRKI_PKI(bool isTest, string keyName)
        {
            MilaRexComm c = comm;
            // RUNNING is reported before any check. Every exit path below clears rkiUpdate and
            // sends one final callback.
            IDT_Device.sendRKICallback(c.deviceType, null, errorCodeSDK.rT_RKI_PROCESS_RUNNING, _ident);
            c.rkiUpdate = true;
            try
            {
                string serialNumber = "";
                if ((device_getSerialNumber(ref serialNumber) != errorCodeSDK.rT_SUCCESS) || serialNumber == null || serialNumber.Length == 0)
                {
                    c.rkiUpdate = false;
                    IDT_Device.sendRKICallback(c.deviceType, null, errorCodeSDK.rT_RKI_PRE_INFO_ERROR, _ident);
                    return errorCodeSDK.rT_RKI_PRE_INFO_ERROR;
                }
                // Only the first 10 characters of the serial number go to the key server;
                // 1234567890AB becomes 1234567890.
                if (serialNumber.Length > 10)
                    serialNumber = serialNumber.Substring(0, 10);

                byte[] certCSK = null;
                byte[] certCEK = null;
                // A missing or empty certCSK fails this step; certCEK may be empty.
                if (GetDeviceCert2(ref certCSK, ref certCEK) != errorCodeSDK.rT_SUCCESS || certCSK == null || certCSK.Length == 0)
                {
                    c.rkiUpdate = false;
                    IDT_Device.sendRKICallback(c.deviceType, null, RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES, _ident);
                    return RETURN_CODE.RETURN_CODE_RKI_ERROR_RETRIEVING_CERTIFICATES;
                }

                global::RKIWeb.IWebAPI webapi = new GardaTia.RKIWeb.WebAPIGen4(_ident);
                string rkmsBB = "";
                string output = "";
                bool ok;
                // With a certCEK, both certificates go to the key server through ProcessRKIPKI2;
                // otherwise only certCSK goes through ProcessRKIPKI.
                if (certCEK != null && certCEK.Length > 0)
                    ok = webapi.ProcessRKIPKI2(c.getDeviceProtocol(), serialNumber, certCSK, certCEK, ref rkmsBB, ref output, _ident, isTest, keyName);
                else
                    ok = webapi.ProcessRKIPKI(c.getDeviceProtocol(), serialNumber, certCSK, ref rkmsBB, ref output, _ident, isTest, keyName);
                c.rkiUpdate = false;
                if (!ok)
                {
                    // On failure, any output text from the server goes with the callback as ASCII
                    // bytes.
                    IDT_Device.sendRKICallback(c.deviceType, String.IsNullOrEmpty(output) ? null : Encoding.ASCII.GetBytes(output), errorCodeSDK.rT_RKI_PROCESS_FAIL, _ident);
                    return errorCodeSDK.rT_RKI_PROCESS_FAIL;
                }
                IDT_Device.sendRKICallback(c.deviceType, null, errorCodeSDK.rT_RKI_PROCESS_SUCCESS, _ident);
                return errorCodeSDK.rT_SUCCESS;
            }
            catch
            {
                // Any exception, from the device or from the server call, ends as
                // RKI_PROCESS_EXCEPTION with rkiUpdate cleared.
                c.rkiUpdate = false;
                IDT_Device.sendRKICallback(c.deviceType, null, errorCodeSDK.rT_RKI_PROCESS_EXCEPTION, _ident);
                return errorCodeSDK.rT_RKI_PROCESS_EXCEPTION;
            }
        }

        public RETURN_CODE device_RemoteKeyInjection(RKI_KEY_TYPE type, string keyName, bool performOnForeground = false)
        {
            // The Rev A and Rev B types map to symmetric types 0 to 3. The PKI types map to a demo
            // or production PKI run.
            switch (type)
            {
                case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_A_DEMO:
                    return device_StartRKI(0, performOnForeground, keyName);
                case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_A_PROD:
                    return device_StartRKI(1, performOnForeground, keyName);
                case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_B_DEMO:
                    return device_StartRKI(2, performOnForeground, keyName);
                case RKI_KEY_TYPE.RKI_KEY_TYPE_REV_B_PROD:
                    return device_StartRKI(3, performOnForeground, keyName);
                case RKI_KEY_TYPE.RKI_KEY_TYPE_PKI_DEMO:
                    return device_startRKI(true, performOnForeground, keyName);
                case RKI_KEY_TYPE.RKI_KEY_TYPE_PKI_PROD:
                    return device_startRKI(false, performOnForeground, keyName);
                case RKI_KEY_TYPE.RKI_KEY_TYPE_AUTO:
                    {
                        string status = "";
                        Dictionary<string, RKI_KEY_TYPE> keys = null;
                        // AUTO asks the key server for demo keys first and for production keys
                        // when none are found. A failure of that inquiry is returned unchanged.
                        RETURN_CODE rt = device_getAnyRKIStatus(false, ref status, ref keys);
                        if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            return rt;
                        // The first key whose type is neither AUTO nor NONE is injected by
                        // recursion under its own name. When no usable key exists, the result is
                        // AUTO_FAILED.
                        foreach (KeyValuePair<string, RKI_KEY_TYPE> key in keys)
                        {
                            if (key.Value != RKI_KEY_TYPE.RKI_KEY_TYPE_AUTO && key.Value != RKI_KEY_TYPE.RKI_KEY_TYPE_NONE)
                                return device_RemoteKeyInjection(key.Value, key.Key, performOnForeground);
                        }
                        return RETURN_CODE.RETURN_CODE_RKI_AUTO_FAILED;
                    }
            }
            // Reached for any type value not handled above.
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        }

        /// <summary>
        /// 0 no PKI certificate, 1 demo, 2 production certificate.
        /// </summary>
        public RETURN_CODE device_certificateType(ref int type)
        {
            // Refused while an RKI run has rkiUpdate set.
            if (comm.rkiUpdate)
                return RETURN_CODE.RETURN_CODE_SDK_BUSY_RKI_UPDATE;
            byte[] certCSK = null;
            byte[] certCEK = null;
            // Any failure to read the certificates, with a 10 s timeout, counts as not a PKI
            // device. An empty certCSK means type 0 without asking the server.
            RETURN_CODE rt = GetDeviceCert2(ref certCSK, ref certCEK, 10000);
            if (rt != errorCodeSDK.rT_SUCCESS)
                return RETURN_CODE.RETURN_CODE_FAILED_NOT_PKI_DEVICE;
            if (certCSK == null || certCSK.Length == 0)
            {
                type = 0;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            global::RKIWeb.IWebAPI webapi = new GardaTia.RKIWeb.WebAPIGen4(_ident);
            // isTestCert decides between demo (1) and production (2).
            type = webapi.isTestCert(certCSK) ? 1 : 2;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Key inquiry at the key server: "MILAREXKS" + serial + ";" + (P|D) + ";" + (M|S) + ";" + certificate type;
        /// the reply "OK;NAME=TYPE;..." names each key with its RKI_KEY_TYPE (without the prefix).
        /// </summary>
        public RETURN_CODE device_getRKIStatus(bool isProd, bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys)
        {
            string serialNumber = "";
            if ((device_getSerialNumber(ref serialNumber) != errorCodeSDK.rT_SUCCESS) || serialNumber == null || serialNumber.Length == 0)
                return RETURN_CODE.RETURN_CODE_RKI_NO_SERIAL_NUMBER;
            if (serialNumber.Length > 10)
                serialNumber = serialNumber.Substring(0, 10);
            // certType stays 0 when device_certificateType fails, and its return code is not
            // checked.
            int certType = 0;
            device_certificateType(ref certType);

            global::RKIWeb.IWebAPI webapi = new GardaTia.RKIWeb.WebAPIGen4(_ident);
            // Serial 1234567890, production, single key and certificate type 2 give
            // MILAREXKS1234567890;P;S;2.
            string postData = "MILAREXKS" + serialNumber + ";" + (isProd ? "P" : "D") + ";" + (isMultiKey ? "M" : "S") + ";" + certType;
            string responseText = "";
            string strweb = "";
            // keys is replaced before the server call, so after any failure below it is empty
            // rather than null.
            keys = new Dictionary<string, RKI_KEY_TYPE>();
            if (!webapi.GetRKIDataFromServer(isProd, false, false, postData, ref responseText, ref strweb, _ident))
            {
                status = responseText;
                return RETURN_CODE.RETURN_CODE_RKI_FAIL_SERVER_ERROR_AUTHORIZE;
            }
            // The reply must begin with the field OK. Any other first field, or a server failure,
            // puts the raw reply into status.
            string[] fields = responseText.Trim().Split(';');
            if (fields.Length == 0 || fields[0] != "OK")
            {
                status = responseText;
                return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
            }
            status = "";
            // Each later NAME=TYPE field is split at its last '='. KEY1=pki_prod maps KEY1 to
            // RKI_KEY_TYPE_PKI_PROD because case is ignored. An unknown type or a field without
            // '=' is skipped, and a repeated name keeps its last type.
            for (int i = 1; i < fields.Length; i++)
            {
                int index = fields[i].LastIndexOf('=');
                RKI_KEY_TYPE keyType;
                if (index > 0 && Enum.TryParse<RKI_KEY_TYPE>("RKI_KEY_TYPE_" + fields[i].Substring(index + 1).Trim(), true, out keyType))
                {
                    keys[fields[i].Substring(0, index).Trim()] = keyType;
                }
            }
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Keys of either kind: demo first, production when the demo inquiry finds none.
        /// </summary>
        public RETURN_CODE device_getAnyRKIStatus(bool isMultiKey, ref string status, ref Dictionary<string, RKI_KEY_TYPE> keys)
        {
            // When the demo inquiry fails or finds no keys, the production inquiry follows, and
            // its results replace status and keys.
            RETURN_CODE rt = device_getRKIStatus(false, isMultiKey, ref status, ref keys);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && keys != null && keys.Count > 0)
                return rt;
            return device_getRKIStatus(true, isMultiKey, ref status, ref keys);
        }

        #endregion

        #region device functions

        public RETURN_CODE device_activateTransaction(int timeout, byte[] tags, byte[] options, bool isFastEMV = false)
        {
            // Activate Transaction (02 05): timeout, options, tags; the results come as notifications
            byte[] commands = new byte[1];
            // Only these seven types build the frame. For any other type commands stays one byte
            // long and the call ends as UNSUPPORTED_COMMAND.
            if (VP8800 || NEO2 || VP3300 || VENDIII || VENDI || UNIPAYI_V || KIOSKIII)
            {
                if (options == null || options.Length != 4)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                // The data is the timeout as four hex digits, then the four option bytes, then the
                // tags; a timeout of 30 is sent as 00 1E.
                commands = Common.grsiP2Command(2, 5, Common.getByteArray(timeout.ToString("X4") + Common.getHexStringFromBytes(options) + Common.getHexStringFromBytes(tags)));
            }
            if (commands.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            // Callbacks are cleared and fast EMV is chosen before the frame is sent, so
            // notifications for this transaction see the new settings.
            comm.clearAllCallbacks();
            comm.setFastEMV(isFastEMV);
            byte[] ibuf = new byte[1];
            // Only 500 ms is waited for the first reply.
            RETURN_CODE rETURN_CODE = comm.processCommand(commands, ref ibuf, true, 500, true);
            int num = 0;
            if (ibuf != null && ibuf.Length > 8 && (ibuf[8] == 51 || ibuf[8] == 52))
            {
                num = 1;
            }
            // Status 99 (0x63, GRSI_P2_CONTINUE_TO_GET) passes like 0, so a reply that announces
            // further frames is not treated as an error.
            if (ibuf != null && ibuf.Length > 11 + num && ibuf[0] == 0x56 && ibuf[11 + num] != 0 && ibuf[11 + num] != 99)
            {
                return Common.getIDGError(ibuf[9], ibuf[11 + num]);
            }
            // No reply within the 500 ms counts as success, and success sets comm.emvEvent.
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE)
            {
                rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                comm.emvEvent = true;
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_buzzer()
        {
            return device_buzzerOnOff();
        }

        public RETURN_CODE device_capturePINFromLast12(int min, int max, int timeout, string last12)
        {
            // Null or any length other than 12 is rejected. min and max go to pin_capturePinExt
            // unchecked, with PIN mode 0.
            if (last12 == null || last12.Length != 12)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            return comm.pin.pin_capturePinExt(timeout, 0x00, last12, min, max, null, null, null, null);
        }

        public RETURN_CODE device_setPIPMode(int mode)
        {
            // PIP mode (D1 31): without data it is read, with the mode byte it is set
            byte[] obuf = null;
            if (!PIP)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return device_sendVivoCommandP2_ext(0xD1, 0x31, new byte[] { (byte)mode }, ref obuf, 2000);
        }

        public RETURN_CODE device_setDateTime()
        {
            DateTime now = DateTime.Now;
            // The date is sent first; the time is sent only when the date succeeded, and seconds
            // are never sent.
            RETURN_CODE rETURN_CODE = comm.config.config_setDate(now.Year, now.Month, now.Day);
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            comm.bypassCheck = true;
            return comm.config.config_setTime(now.Hour, now.Minute);
        }

        public RETURN_CODE device_getDeviceTime(ref DateTime time)
        {
            int year = 0, month = 0, day = 0, hour = 0, minute = 0;
            RETURN_CODE rETURN_CODE = comm.config.config_getDate(ref year, ref month, ref day);
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            comm.bypassCheck = true;
            rETURN_CODE = comm.config.config_getTime(ref hour, ref minute);
            if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rETURN_CODE;
            }
            // Two-digit years get 2000 added and four-digit years are kept. Values the DateTime
            // constructor rejects throw from it, and seconds are always 0.
            if (year < 100)
            {
                year += 2000;
            }
            time = new DateTime(year, month, day, hour, minute, 0);
            return rETURN_CODE;
        }

        public RETURN_CODE device_getDateTime(ref byte[] dateTime)
        {
            DateTime time = DateTime.MinValue;
            RETURN_CODE rETURN_CODE = device_getDeviceTime(ref time);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Six bytes: year modulo 100, month, day, hour, minute, second (always 0 here).
                dateTime = new byte[] { (byte)(time.Year % 100), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second };
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_getDateTimeString(ref string str)
        {
            DateTime time = DateTime.MinValue;
            RETURN_CODE rETURN_CODE = device_getDeviceTime(ref time);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                str = time.ToString("yyyy-MM-dd HH:mm:ss");
            }
            return rETURN_CODE;
        }

        public bool device_isSRED()
        {
            return comm.isSRED;
        }

        // the per-device form of IDT_Device.monitorNetworkForDevices
        public void device_listenForNotifications(bool enable)
        {
            IDT_Device.monitorNetworkForDevices(enable);
        }

        /// <summary>
        /// MiniSmart II with SecureMag: after the swipe was armed, a card inserted instead starts the
        /// EMV transaction with the amounts device_startTransaction kept.
        /// </summary>
        private void waitForInsert(bool isFastEMV)
        {
            // The MiniSmart II comm is looked up on USB first, then on the audio jack; if neither
            // exists, nothing happens.
            MilaRexComm milaRexComm = Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB, "");
            if (milaRexComm == null)
            {
                milaRexComm = Profile.getComm(ZALNORIA_DEVICE_Types.IDT_DEVICE_MINISMARTII, DEVICE_INTERFACE_Types.DEVICE_INTERFACE_AUDIO_JACK, "");
            }
            if (milaRexComm == null)
            {
                return;
            }
            DateTime end = DateTime.Now.AddSeconds(_timeout);
            // Polls every 500 ms while the swipe flag stays set, for at most _timeout seconds.
            while (milaRexComm.cardSwiped && DateTime.Now < end)
            {
                byte value = 0;
                milaRexComm.bypassCheck = true;
                // When the ICC status has bit 0x02 set, cardSwiped is cleared first so the loop
                // ends. The EMV transaction then starts through the shared controller under that
                // comm's ident.
                if (IDT_Device.SharedController.icc_getICCReaderStatus(ref value, milaRexComm.ident) == RETURN_CODE.RETURN_CODE_DO_SUCCESS && (value & 2) == 2)
                {
                    milaRexComm.cardSwiped = false;
                    milaRexComm.bypassCheck = true;
                    IDT_Device.SharedController.emv_startTransaction(_amount, _amtOther, _exponent, _type, _timeout, _tags, false, isFastEMV, milaRexComm.ident);
                    return;
                }
                Common.pause(500);
            }
        }

        /// <summary>
        /// Polls the ICC reader status until the card is taken out (as MilaRex_parse waits for it),
        /// then marks the removal and, on the Augusta, turns its ICC LED off.
        /// </summary>
        public void device_listenForCardRemoval()
        {
            MilaRexComm c = comm;
            byte present = 1;
            // Up to 60 polls 500 ms apart, about 30 s in total. A failed status read ends the wait
            // without marking the card as removed.
            for (int j = 0; j < 60 && present > 0; j++)
            {
                c.bypassCheck = true;
                if (comm.icc.icc_getICCReaderStatus(ref present) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return;
                }
                if (present > 0)
                {
                    Common.pause(500);
                }
            }
            // If the card is still present after the last poll, cardRemoved is not set.
            if (present > 0)
            {
                return;
            }
            c.cardRemoved = true;
            // Reading AUGUSTA may also set comm.calcNextNGA. The LED is switched off only when
            // _ledStatus shows it was on.
            if (AUGUSTA && c._ledStatus > 0)
            {
                device_controlLED_ICC(0, 0);
                c._ledStatus = 0;
            }
        }

        public RETURN_CODE device_pollCardReader(ref byte[] status)
        {
            byte value = 0;
            comm.bypassCheck = true;
            // bypassCheck lets the status read through; on success the status byte is returned as
            // a one-byte array.
            RETURN_CODE rETURN_CODE = comm.icc.icc_getICCReaderStatus(ref value);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                status = new byte[] { value };
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_sendPAE(string command, ref string response, int timeout)
        {
            // PAE commands are ASCII "*P..." frames sent as they are
            if (String.IsNullOrEmpty(command))
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            byte[] obuf = new byte[1];
            // calcLRC is false, so the ASCII bytes go out unchanged, and the reply is decoded as
            // ASCII with no framing check.
            RETURN_CODE rETURN_CODE = comm.processCommand(Encoding.ASCII.GetBytes(command), ref obuf, false, timeout);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS && obuf != null)
            {
                response = Encoding.ASCII.GetString(obuf);
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_getConfigurationFromMemory(ref string json)
        {
            // Filled by device_readConfigurationToMemory; null or empty gives NO_DATA_AVAILABLE.
            if (String.IsNullOrEmpty(comm.JsonConfig))
            {
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            json = comm.JsonConfig;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_setBurstMode(byte mode)
        {
            // burst and poll mode are one setting: burst on is poll off
            RETURN_CODE rETURN_CODE = device_setPollMode((byte)(mode == 0 ? 1 : 0));
            // Mode 0 sends poll mode 1, and any other mode sends 0. Mode 1 therefore sets autoPoll
            // true through device_setPollMode and burstMode true. burstMode changes only when the
            // reader accepted the mode.
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                comm.burstMode = mode != 0;
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_setPollMode(byte mode)
        {
            // Set Poll Mode (01 01): 0 auto poll, 1 poll on demand; MilaRexComm.willReboot waits for the reader
            byte[] obuf = null;
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            RETURN_CODE rETURN_CODE = device_sendVivoCommandP2_ext(0x01, 0x01, new byte[] { mode }, ref obuf, 3000);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // autoPoll changes only after the reader accepted the mode.
                comm.autoPoll = mode == 0;
            }
            return rETURN_CODE;
        }

        public RETURN_CODE device_getPollMode(ref byte mode)
        {
            // The cached mode is returned without asking the reader, and mode is written even when
            // the result is UNSUPPORTED_COMMAND.
            mode = (byte)(comm.autoPoll ? 0 : 1);
            return IDG ? RETURN_CODE.RETURN_CODE_DO_SUCCESS : RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_controlLED_ICC(int controlMode, int interval)
        {
            // the ICC LED is the reader's yellow LED: 0/3 off, 2 on, 1 on/off (interval ms)
            if (controlMode == 0 || controlMode == 3)
            {
                // Modes 0 and 3 turn the LED off; every other mode turns it on.
                return device_offYellowLED();
            }
            return device_onYellowLED();
        }

        public RETURN_CODE device_controlLED(byte indexLED, byte control, int intervalOn = 500, int intervalOff = 500)
        {
            // LED 0 is the blue LED (F0 F6 / F0 F7 [on LE2][off LE2]), LED 1 the yellow one (F0 FA / F0 FB)
            if (indexLED == 0)
            {
                if (control == 0)
                {
                    return device_disBlueLED();
                }
                // Intervals go low byte first, so 500 ms on and 500 ms off is sent as F4 01 F4 01.
                return device_enaBlueLED(new byte[] { (byte)(intervalOn & 0xFF), (byte)((intervalOn >> 8) & 0xFF), (byte)(intervalOff & 0xFF), (byte)((intervalOff >> 8) & 0xFF) });
            }
            if (indexLED == 1)
            {
                return control == 0 ? device_offYellowLED() : device_onYellowLED();
            }
            // Only LEDs 0 and 1 are handled; any other index is an invalid parameter.
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        }

        public RETURN_CODE device_setBuzzerLED(byte buzzer, byte led, bool ledON)
        {
            RETURN_CODE rETURN_CODE = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // The buzzer sounds first, and its failure stops the call before the LED changes. The
            // LED is then set with both intervals at 0.
            if (buzzer != 0)
            {
                rETURN_CODE = device_buzzerOnOff();
                if (rETURN_CODE != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rETURN_CODE;
                }
            }
            return device_controlLED(led, (byte)(ledON ? 1 : 0), 0, 0);
        }

        /// <summary>
        /// Runs the read commands, keeps each response as the command's verify_response and stores the
        /// result as a ViVOconfig (format 1.0.0) JSON in the comm, where device_getConfigurationFromMemory finds it.
        /// </summary>
        public RETURN_CODE device_readConfigurationToMemory(string memo, Configs.InstallRules rules, List<Configs.DeviceCommand> cmds, bool isForeground = false)
        {
            if (cmds == null || cmds.Count == 0)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (isForeground)
            {
                return readConfiguration(memo, rules, cmds);
            }
            Task.Factory.StartNew(() => readConfiguration(memo, rules, cmds));
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        private RETURN_CODE readConfiguration(string memo, Configs.InstallRules rules, List<Configs.DeviceCommand> cmds)
        {
            MilaRexComm c = comm;
            foreach (Configs.DeviceCommand cmd in cmds)
            {
                byte[] response = null;
                RETURN_CODE rt;
                c.bypassCheck = true;
                // An IDG command string is the command byte, the sub-command byte, then data; 2900
                // sends 29 00 with no data. A string shorter than two bytes ends the whole read.
                if (cmd.protocol != null && cmd.protocol.Equals("IDG"))
                {
                    byte[] bytes = Common.getByteArray(cmd.command);
                    if (bytes == null || bytes.Length < 2)
                    {
                        return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                    }
                    byte[] data = new byte[bytes.Length - 2];
                    Array.Copy(bytes, 2, data, 0, data.Length);
                    rt = device_sendVivoCommandP2(bytes[0], bytes[1], data, ref response);
                }
                else
                {
                    // Other protocols send the hex string as a framed data command.
                    rt = device_sendDataCommand(cmd.command, true, ref response);
                }
                // The first failing command ends the read with a callback, and JsonConfig keeps
                // its previous value.
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(_ident, Constants.DEVICE_LOG_PREFIX_FAILED + "Read configuration failed: " + cmd.name, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_READ_CONFIG_FAILED);
                    return RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_READ_CONFIG_FAILED;
                }
                cmd.isVerify = true;
                // The verify response is the comm's _lastResponse when it is set, otherwise the
                // returned data, written as upper-case hex.
                cmd.verifyResponse = Common.getHexStringFromBytes(c._lastResponse != null ? c._lastResponse : response).ToUpper();
            }
            // The JSON holds version 1.0.0, a config_meta of type device carrying the memo,
            // install_rules (an empty object when no rules are given) and the command list.
            JObject config = new JObject();
            config["version"] = "1.0.0";
            config["config_meta"] = new JObject { ["type"] = "device", ["version"] = "1.0.0", ["memo"] = memo };
            config["install_rules"] = rules != null ? JObject.FromObject(rules) : new JObject();
            config["device_commands"] = JArray.FromObject(cmds);
            c.JsonConfig = config.ToString(Formatting.Indented);
            IDT_Device.sendViVOConfigCallback(_ident, "ViVOconfig > Configuration read to memory", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_READ_CONFIG_SUCCESS);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_enablePassThrough(bool enablePassThrough)
        {
            // Only the comm flag changes; nothing is sent and the result is always success.
            comm.enablePassthrough = enablePassThrough;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_enableL100PassThrough(bool enablePassThrough)
        {
            comm.enablePassthrough = enablePassThrough;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_enableL80PassThrough(bool enablePassThrough)
        {
            comm.enablePassthroughl80 = enablePassThrough;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE device_setPassThroughMode(bool on)
        {
            return device_enablePassThrough(on);
        }

        public RETURN_CODE device_logRead(DeviceLogCallback callback)
        {
            // Read Log (4C 47): the log text comes back as 4C 47 frames to the device log callback
            byte[] obuf = null;
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            // The callback is stored on IDT_Device before the frame goes out with noResponse, so
            // the 4C 47 reply is not parsed here.
            IDT_Device.deviceLogCallback = callback;
            return device_sendVivoCommandP2_ext(0x4C, 0x47, null, ref obuf, 3000, true);
        }

        public RETURN_CODE device_logClear()
        {
            byte[] obuf = null;
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return device_sendVivoCommandP2_ext(0x4C, 0x43, null, ref obuf, 3000);
        }

        public RETURN_CODE device_logEnable(bool enable)
        {
            byte[] obuf = null;
            if (!IDG)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            return device_sendVivoCommandP2_ext(0x4C, 0x45, new byte[] { (byte)(enable ? 1 : 0) }, ref obuf, 3000);
        }

        public RETURN_CODE device_updateFirmware(byte[] firmwareData, string firmwareName, int encryptionType, byte[] keyBlob, bool isForeground = false)
        {
            return device_updateFirmwareType(FIRMWARE_TYPE.FIRMWARE_TYPE_K81, firmwareData, 0, isForeground);
        }

        public RETURN_CODE device_updateFirmwareIP(string path, int type, FirmwareUpdateCallback callback, bool performOnForeground = false)
        {
            if (path == null || !File.Exists(path))
            {
                return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
            }
            if (callback != null)
            {
                IDT_Device.setFWUpdateCallback(callback, _ident);
            }
            // The int type is cast unchanged, so updateFirmwareIDG's routing applies: 0 to 10 take
            // the kernel sequence, the 1050 types the 1050 sequence, and any other value the main
            // sequence.
            return device_updateFirmwareType((FIRMWARE_TYPE)type, File.ReadAllBytes(path), 0, performOnForeground);
        }

        public RETURN_CODE device_updateFirmwareKernels(string path, FirmwareUpdateCallback callback, string ip = "", uint address = 0)
        {
            // a kernel capsule file names its kernel type in its first byte
            if (path == null || !File.Exists(path))
            {
                return RETURN_CODE.RETURN_CODE_FW_FIRMWARE_FILE_NOT_FOUND;
            }
            if (callback != null)
            {
                IDT_Device.setFWUpdateCallback(callback, _ident);
            }
            // Always runs in the background, with the address passed through.
            return device_updateFirmwareType(FIRMWARE_TYPE.FIRMWARE_TYPE_External_EMV_CTL2, File.ReadAllBytes(path), address, false);
        }

        /// <summary>
        /// ADF mode (C7 C7 FF 01 on / FF 00 off); the reader reboots into the mode (MilaRexComm.willReboot).
        /// </summary>
        public RETURN_CODE adf_setADFMode(bool enable)
        {
            byte[] obuf = null;
            if (!NEO2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            // The data is FF followed by 01 to switch the mode on or 00 to switch it off; NEO2
            // only.
            return device_sendVivoCommandP2_ext(0xC7, 0xC7, new byte[] { 0xFF, (byte)(enable ? 0x01 : 0x00) }, ref obuf, 5000);
        }

        /// <summary>
        /// Module versions of the ADF SDK (C7 C7 03 00) or application (C7 C7 03 01), as the
        /// controller reads them before an ADF update.
        /// </summary>
        public RETURN_CODE adf_getModuleBytes(ADF_TYPE type, ref List<byte[]> adfInfo)
        {
            byte[] obuf = null;
            if (!NEO2)
            {
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            }
            RETURN_CODE rETURN_CODE = device_sendVivoCommandP2_ext(0xC7, 0xC7, new byte[] { 0x03, (byte)type }, ref obuf, 5000);
            if (rETURN_CODE == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // On success the response data is returned as the single element of a new list.
                adfInfo = new List<byte[]> { obuf };
            }
            return rETURN_CODE;
        }

        #endregion

        #region functions whose frames none of the SDK's readers here define

        /// <summary>
        /// Each method from here on returns UNSUPPORTED_COMMAND without sending anything, whatever
        /// its arguments; device_isTTK returns false.
        /// </summary>
        public RETURN_CODE device_controlBeep(int index, int frequency, int duration)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_sendBeep(int time)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public bool device_isTTK()
        {
            return false;
        }

        public RETURN_CODE device_getTransactionResults(ref IDTTransactionData results)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getProductType(ref byte[] type)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_sendMacDataCommand(byte taskID, byte[] functionID, byte[] data, bool macData, ref byte[] response)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_cardNotification(bool enable, byte option, bool captureMSR)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_controlIndicator(int indicator, bool enable)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_controlUserInterface(byte[] values)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_createDirectory(string directoryName)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_deleteDirectory(string directoryName)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_deleteFile(string filename, bool isSD = false)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_disableAugustaLED(bool disable)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_enableAdminKey(bool enable)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_enableSecureHeadForMSII()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_enterStopMode()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_extendedErrorCondition(bool enable)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_get1050FuseStatus(ref byte[] status)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getAudioVolume(ref int volume)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getBLEName(ref string name)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getBatteryVoltage(ref string voltage)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getCashTranRiskPara(ref byte[] tlv)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getDRS(ref byte[] codeDRS)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getDriveFreeSpace(ref int free, ref int flash)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getDrlReaderRiskPara(byte index, ref byte[] tlv)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getKeyStatus(ref byte[] status)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getKeyStatus_new(ref byte[] status)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getMerchantRecord(int index, ref byte[] record)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getMsrSecurePar(bool b0, bool b1, bool b2, bool b3, ref byte[] tlv)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getNonce(byte[] hostnonce, ref byte[] devicenonce)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getOutputType(bool isSwipe, ref int response)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getProcessorType(ref byte[] type)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getQuickChipMode(ref bool isOn)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getRemoteKeyInjectionTO(ref int timeout)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getSpectrumProKSN(int type, ref byte[] KSN)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getTransArmorID(ref string TID)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getUIDofMCU(ref string uid)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_getVersions(ref SpectrumInfoExt info)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_listDirectory(string directoryName, bool recursive, bool onSD, ref string directory)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_loadCertCA(byte certType, byte[] certData)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_lowPowerMode(bool stopMode, bool wakeOnTrans)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_queryFile(string directory, string filename, bool isSD, ref bool exists, ref string timestamp, ref int fileSize)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_readFileFromSD(string directory, string filename, string savePath)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_resetNVM()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_rrcConnect()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_rrcDisconnect()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_rrcDownloadApp(string appName, byte[] appData)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_rrcInstallApp(string appName)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_rrcRunApp(string appName)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_rrcUninstallApp(string appName)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_selfCheck()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setAudioVolume(int volume)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setLanguage(int val)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setMerchantRecord(int index, bool enabled, string merchantID, string merchantURL)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setOutputType(bool isSwipe, int value)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setQuickChipHIDMode(byte mode)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setQuickChipMode(bool turnON)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setSleepModeTime(int time)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setSpectrumProBDK(string BDK)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setTransArmorEncryption(byte[] cert)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setTransArmorID(string TID)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_setUID(string UID, int keyType, ref SpectrumInfo info, int sessionTimeout)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_terminalInfo(ref byte[] tlv)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_transferFile(string fileName, byte[] file, bool isSD)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE device_verifyBackdoorKey()
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        /// <summary>
        /// The ADF methods here also return UNSUPPORTED_COMMAND without contacting the reader.
        /// </summary>
        public RETURN_CODE adf_ApplicationControl(ADF_APP_CONTROL state)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE adf_eraseFlash(ADF_TYPE type)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE adf_getADFMode(ref bool enable)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE adf_getModuleInfo(ADF_TYPE type, ref List<ADF_Info> adfInfo)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        public RETURN_CODE adf_setJTAG(bool enable)
        {
            return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
        }

        #endregion
    }
}
