/*
 * Drives the magnetic-stripe functions of one reader, reached through the comm that its ident
 * resolves to in Profile. Each setting call builds a get frame (52 id) or a set frame (53 id len
 * data), but only when the comm's device type is one of the stripe-reader types. It sends the
 * frame with processCommand and turns a reply that starts with 0x15 into a return code through
 * nackError. Swipe start and cancel choose between an IDG frame and a stripe-reader setting frame,
 * and set comm.cardSwiped so the comm knows a swipe is awaited. The configuration and
 * terminal-data calls only store and return byte arrays held in fields.
 */
using System;
using System.Collections.Generic;

namespace GardaTia
{
    /// <summary>
    /// Magnetic-stripe feature class: one per comm, created with its ident like its siblings.
    /// ViVOtech2 readers swipe through the transaction commands (02 40 / 05 01 / 04 F0);
    /// the MSR readers (SecureMag family) use their setting commands: 52 [id] to get, 53 [id] [len] [data] to set.
    /// </summary>
    public partial class MilaRex_msr
    {
        /// <summary>
        /// Cached comm. Read it through the comm property, which replaces it when it is missing or
        /// marked uninitialized.
        /// </summary>
        MilaRexComm _comm;
        /// <summary>
        /// Key used to find the comm in Profile; msr_switchUSBInterfaceMode rewrites it when the
        /// reader comes back under a new ident.
        /// </summary>
        string _ident;

        // setting ids of the MSR readers: MSR reading (531A0131 in MilaRex_device / MilaRexComm.Notifications) is from the code, the others are assumed
        private const byte SETTING_MSR_READING = 0x1A;
        private const byte SETTING_CAPTURE_MODE = 0x1B;
        private const byte SETTING_TRACK_SELECT = 0x13;
        private const byte SETTING_CLEAR_PAN = 0x49;
        private const byte SETTING_ENCRYPTION = 0x4C;
        private const byte SETTING_EXPIRATION_MASK = 0x50;
        private const byte SETTING_WHITE_LIST = 0x70;
        private const byte SETTING_FORCED_ENCRYPTION = 0x84;
        private const byte SETTING_MASK_OPTION = 0x86;
        private const byte SETTING_MSR_BUFFER = 0x55;

        // SDK side MSR configuration (msr_setConfiguration) and terminal data (msr_setTerminalData)
        private byte[] _configuration;
        private byte[] _terminalData;

        /// <summary>
        /// Only the ident is stored here; no comm is looked up until the comm property is first
        /// read.
        /// </summary>
        public MilaRex_msr(string ident)
        {
            _ident = ident;
        }

        public MilaRexComm comm
        {
            get
            {
                // The lookup is repeated whenever the cached comm is null or marked uninitialized,
                // so a reader opened after this object was made is picked up.
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);

                // With no registered comm for the ident, a new MilaRexComm marked uninitialized is
                // cached, so the getter never returns null and the next read retries the lookup.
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

        /// <summary>
        /// Swipe start, cancel and the USB mode switch use this to decide whether to build IDG
        /// frames.
        /// </summary>
        private bool IDG
        {
            get
            {
                if (comm == null)
                    return false;

                return (comm.protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG);
            }
        }

        /// <summary>
        /// Only for these nine device types do the setting calls build 52/53 frames; every other
        /// type gets RETURN_CODE_UNSUPPORTED_COMMAND from them without anything being sent.
        /// </summary>
        private bool MSRREADER
        {
            get
            {
                if (comm == null)
                    return false;

                IDT_DEVICE_Types t = comm.getDeviceType();
                return (t == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG || t == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY || t == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2
                    || t == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG || t == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO || t == IDT_DEVICE_Types.IDT_DEVICE_IMAG
                    || t == IDT_DEVICE_Types.IDT_DEVICE_BTMAG || t == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY || t == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB);
            }
        }

        #region settings

        // NACK from an MSR reader: 15 + code
        private RETURN_CODE nackError(byte[] response)
        {
            // A NACK is 0x15 followed by a two-byte big-endian code, in a reply of 3 or 6 bytes:
            // 15 01 02 gives code 0x0102. Any other reply, including null, maps to
            // RETURN_CODE_ERR_CMD_RESPONSE.
            if (response != null && (response.Length == 3 || response.Length == 6) && response[0] == 0x15)
            {
                return (RETURN_CODE)((response[1] << 8) + response[2]);
            }
            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        // IDG status byte of a response
        private RETURN_CODE idgStatus(byte[] response, RETURN_CODE rt)
        {
            // The status byte sits at index 11, or at index 12 when byte 8 is 0x33 or 0x34.
            int offset = 0;
            if (response != null && response.Length > 8 && (response[8] == 0x33 || response[8] == 0x34))
            {
                offset = 1;
            }
            // A nonzero status becomes an error through Common.getIDGError together with byte 9. A
            // zero status, or a reply of 12 bytes or fewer, keeps the transport result rt.
            if (response != null && response.Length > 12 && response[11 + offset] != 0)
            {
                return Common.getIDGError(response[9], response[11 + offset]);
            }
            return rt;
        }

        public RETURN_CODE msr_getSettings(byte setting, ref byte[] value)
        {
            // A one-byte cmd means no frame was built; the length check below then returns
            // unsupported without sending.
            byte[] cmd = new byte[1];
            byte[] response = new byte[1];
            if (MSRREADER)
            {
                cmd = new byte[] { 0x52, setting };
            }
            if (cmd.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            RETURN_CODE rt = comm.processCommand(cmd, ref response, true, 3000);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // [id][len + 1][len][data]
            if (response == null || response.Length < 3 || response[0] != setting)
                return nackError(response);
            // The reply must echo the setting id first. The length byte at index 2 is clamped to
            // the bytes actually received, so a short reply cannot overrun: 1A 02 01 31 gives len
            // = min(1, 1) = 1 and value { 0x31 }.
            int len = Math.Min(response[2], response.Length - 3);
            value = new byte[len];
            Array.Copy(response, 3, value, 0, len);
            return rt;
        }

        /// <summary>
        /// Keeps only the first byte of the setting value; an empty value counts as a response
        /// error, and value is left unchanged on any failure.
        /// </summary>
        public RETURN_CODE msr_getSetting(byte setting, ref byte value)
        {
            byte[] data = null;
            RETURN_CODE rt = msr_getSettings(setting, ref data);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (data == null || data.Length < 1)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            value = data[0];
            return rt;
        }

        /// <summary>
        /// val is written after a one-byte length, so it is expected to be at most 255 bytes; null
        /// is rejected before any frame is built.
        /// </summary>
        public RETURN_CODE msr_setSetting(byte setting, byte[] val, bool noResponse)
        {
            if (val == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] cmd = new byte[1];
            byte[] response = new byte[1];
            if (MSRREADER)
            {
                cmd = new byte[3 + val.Length];
                cmd[0] = 0x53;
                cmd[1] = setting;
                cmd[2] = (byte)val.Length;
                Array.Copy(val, 0, cmd, 3, val.Length);
            }
            if (cmd.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            // With noResponse no reply is checked and the transport result is returned as is.
            // Otherwise a reply starting with 0x15 is turned into its NACK code.
            RETURN_CODE rt = comm.processCommand(cmd, ref response, true, 3000, false, noResponse);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || noResponse)
                return rt;
            if (response != null && response.Length > 0 && response[0] == 0x15)
                return nackError(response);
            return rt;
        }

        public RETURN_CODE msr_setSetting(byte setting, byte val, bool noResponse)
        {
            return msr_setSetting(setting, new byte[] { val }, noResponse);
        }

        public RETURN_CODE msr_getClearPANID(ref byte value)
        {
            return msr_getSetting(SETTING_CLEAR_PAN, ref value);
        }

        public RETURN_CODE msr_setClearPANID(byte val)
        {
            // The value is sent as an ASCII digit, 0x30 + val, so val 4 goes out as 0x34.
            return msr_setSetting(SETTING_CLEAR_PAN, (byte)(0x30 + val), false);
        }

        public RETURN_CODE msr_getExpirationMask(ref byte value)
        {
            return msr_getSetting(SETTING_EXPIRATION_MASK, ref value);
        }

        public RETURN_CODE msr_setExpirationMask(bool mask)
        {
            // Inverted on the wire: mask true sends '0' and false sends '1'.
            return msr_setSetting(SETTING_EXPIRATION_MASK, (byte)(mask ? 0x30 : 0x31), false);
        }

        public RETURN_CODE msr_getSwipeEncryption(ref byte encryption)
        {
            return msr_getSetting(SETTING_ENCRYPTION, ref encryption);
        }

        public RETURN_CODE msr_setSwipeEncryption(byte encryption)
        {
            // Sent unchanged, without the 0x30 offset the other setters add.
            return msr_setSetting(SETTING_ENCRYPTION, encryption, false);
        }

        public RETURN_CODE msr_getSwipeForcedEncryptionOption(ref byte option)
        {
            return msr_getSetting(SETTING_FORCED_ENCRYPTION, ref option);
        }

        // bit 0 track 1, bit 1 track 2, bit 2 track 3, bit 3 track 3 of card type 0
        public RETURN_CODE msr_setSwipeForcedEncryptionOption(bool track1, bool track2, bool track3, bool track3card0)
        {
            // For example, track1 and track3 give option 0x05, which is sent as 0x35.
            byte option = (byte)((track1 ? 0x01 : 0) | (track2 ? 0x02 : 0) | (track3 ? 0x04 : 0) | (track3card0 ? 0x08 : 0));
            return msr_setSetting(SETTING_FORCED_ENCRYPTION, (byte)(0x30 + option), false);
        }

        public RETURN_CODE msr_getSwipeMaskOption(ref byte option)
        {
            return msr_getSetting(SETTING_MASK_OPTION, ref option);
        }

        public RETURN_CODE msr_setSwipeMaskOption(bool track1, bool track2, bool track3)
        {
            // All three tracks give 0x07, sent as 0x37.
            byte option = (byte)((track1 ? 0x01 : 0) | (track2 ? 0x02 : 0) | (track3 ? 0x04 : 0));
            return msr_setSetting(SETTING_MASK_OPTION, (byte)(0x30 + option), false);
        }

        public RETURN_CODE msr_getMSRTrack(ref int val)
        {
            byte b = 0;
            RETURN_CODE rt = msr_getSetting(SETTING_TRACK_SELECT, ref b);
            // Undoes the 0x30 offset, so 0x33 reads back as 3; val stays unchanged when the read
            // fails.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                val = b - 0x30;
            return rt;
        }

        public RETURN_CODE msr_setMSRTrack(int val)
        {
            // Same offset that msr_getMSRTrack removes: 2 is sent as 0x32.
            return msr_setSetting(SETTING_TRACK_SELECT, (byte)(0x30 + val), false);
        }

        public RETURN_CODE msr_RetrieveWhiteList(ref byte[] value)
        {
            // Returns the whole stored value, not just its first byte as the single-byte getters
            // do.
            return msr_getSettings(SETTING_WHITE_LIST, ref value);
        }

        // white list followed by its MAC
        public RETURN_CODE msr_setWhiteList(byte[] value, byte[] MAC)
        {
            if (value == null || MAC == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // The MAC bytes follow the list directly in the set value, with no separator or length
            // in between.
            return msr_setSetting(SETTING_WHITE_LIST, Common.combineByteArrays(value, MAC), false);
        }

        // the MAC of the white list is the CBC-MAC (TDES, zero IV) of the list under the given key
        public RETURN_CODE msr_setWhiteListFromBDK(byte[] val, byte[] BDK)
        {
            // The key must be 16 or 24 bytes, the two- and three-key TDES lengths.
            if (val == null || BDK == null || (BDK.Length != 16 && BDK.Length != 24))
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // The list is zero-padded to a multiple of 8 for the block cipher: 10 bytes become 16,
            // and 16 stay 16.
            byte[] padded = new byte[(val.Length + 7) / 8 * 8];
            Array.Copy(val, padded, val.Length);
            byte[] mac = new byte[8];
            using (var tdes = System.Security.Cryptography.TripleDES.Create())
            {
                tdes.Key = BDK;
                tdes.IV = new byte[8];
                tdes.Mode = System.Security.Cryptography.CipherMode.CBC;
                tdes.Padding = System.Security.Cryptography.PaddingMode.None;
                byte[] enc = tdes.CreateEncryptor().TransformFinalBlock(padded, 0, padded.Length);
                // With CBC, a zero IV and no padding mode, the last ciphertext block is the
                // CBC-MAC.
                Array.Copy(enc, enc.Length - 8, mac, 0, 8);
            }
            return msr_setWhiteList(val, mac);
        }

        public RETURN_CODE msr_enable()
        {
            // '1' turns reading on; startSwipe sends this same value as its stripe-reader start
            // frame.
            return msr_setSetting(SETTING_MSR_READING, 0x31, false);
        }

        public RETURN_CODE msr_disable()
        {
            return msr_setSetting(SETTING_MSR_READING, 0x30, false);
        }

        // '0' auto transmit, '1' buffered, '2' buffered with notification
        public RETURN_CODE msr_captureMode(bool isBufferMode, bool withNotification)
        {
            // '0' is auto transmit, '1' is buffered and '2' is buffered with notification;
            // withNotification is ignored when isBufferMode is false.
            byte mode = (byte)(!isBufferMode ? 0x30 : (withNotification ? 0x32 : 0x31));
            return msr_setSetting(SETTING_CAPTURE_MODE, mode, false);
        }

        public RETURN_CODE msr_getFunctionStatus(ref bool enable, ref bool isBufferMode, ref bool withNotification)
        {
            byte reading = 0;
            byte mode = 0;
            // Reads the reading state and then the capture mode; the ref outputs are written only
            // when both reads succeed.
            RETURN_CODE rt = msr_getSetting(SETTING_MSR_READING, ref reading);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            rt = msr_getSetting(SETTING_CAPTURE_MODE, ref mode);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            // Any reading byte other than 0x31 counts as disabled, and any mode other than 0x31 or
            // 0x32 counts as auto transmit.
            enable = reading == 0x31;
            isBufferMode = mode == 0x31 || mode == 0x32;
            withNotification = mode == 0x32;
            return rt;
        }

        // card data kept by a reader in buffered mode
        public RETURN_CODE msr_getMSRData(ref IDTTransactionData card)
        {
            byte[] data = null;
            // Read through msr_getSettings, so its length clamping applies to the buffered card
            // data.
            RETURN_CODE rt = msr_getSettings(SETTING_MSR_BUFFER, ref data);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (data == null || data.Length == 0)
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // A new card object replaces whatever the caller passed in. The raw bytes are kept
            // next to the fields that the enhanced-format parser fills.
            card = new IDTTransactionData(null);
            card.msr_rawData = data;
            card.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
            Common.parserEnhancedEncryptionMSRFormat(card, data, false);
            return rt;
        }

        public RETURN_CODE msr_clearMSRData()
        {
            // A zero-length value gives the frame 53 55 00.
            return msr_setSetting(SETTING_MSR_BUFFER, new byte[0], false);
        }

        #endregion

        #region swipe

        private RETURN_CODE startSwipe(int timeout, byte[] tlv)
        {
            // timeout is in seconds and must fit the one byte the IDG frame carries;
            // comm.swipeTimeout gets it converted to milliseconds.
            if (timeout < 0 || timeout > 255)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] cmd = new byte[1];
            byte[] response = new byte[1];
            bool wrapNGA = true;
            if (IDG)
            {
                // A null tlv becomes empty so that the tag parse and re-encode below always get
                // input.
                if (tlv == null)
                    tlv = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tlv);
                // The payload is built as a hex string: the timeout as two hex digits (30 gives
                // "1E"), followed by the re-encoded tags.
                cmd = Common.grsiP2Command(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))), false);
                wrapNGA = false;
            }
            else if (MSRREADER)
            {
                // A stripe reader has no swipe command, so starting a swipe means setting MSR
                // reading to '1'; tlv is not used on this path.
                cmd = new byte[] { 0x53, SETTING_MSR_READING, 0x01, 0x31 };
            }
            if (cmd.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            // Both values are set before sending so the comm is ready for card data that follows
            // the command. cardSwiped is cleared on failure so the comm does not wait for a swipe
            // that never started.
            comm.swipeTimeout = timeout * 1000;
            comm.cardSwiped = true;
            // The IDG frame already comes framed from grsiP2Command, so it goes out with false as
            // the third argument and a 500 timeout. The stripe-reader frame goes the same way as
            // the setting calls.
            RETURN_CODE rt = wrapNGA ? comm.processCommand(cmd, ref response, true, 3000)
                                     : comm.processCommand(cmd, ref response, false, 500, true, false, false, false, false, false, false, 0);
            // IDG replies are checked for their status byte; for the others, a successful reply
            // starting with 0x15 is turned into its NACK code.
            if (IDG)
                rt = idgStatus(response, rt);
            else if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && response != null && response.Length > 0 && response[0] == 0x15)
                rt = nackError(response);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                comm.cardSwiped = false;
            return rt;
        }

        public RETURN_CODE msr_startMSRSwipe(int timeout, SwipeCallback cb, TimeoutCallback tcb, FailureCallback decb)
        {
            // The callbacks are stored on the comm before the swipe starts, so they are in place
            // for whatever arrives first.
            comm.msrCallback = cb;
            comm.msrTimeoutCallback = tcb;
            comm.msrDecodeErrorCallback = decb;
            return startSwipe(timeout, null);
        }

        public RETURN_CODE msr_startSwipeTransaction(int timeout, byte[] tlv)
        {
            return startSwipe(timeout, tlv);
        }

        // keyed entry of the card: PAN and expiry date, plus the options asked for
        public RETURN_CODE msr_startKeyedTransaction(int timeout, bool ZIP, bool CSC, bool ADR, bool Mod10Check)
        {
            // The arguments go out in a different order from this method's parameters: CSC, a
            // fixed true, ADR, then ZIP. Keep that mapping when changing either signature. The
            // timeout is cast to ushort.
            return comm.pin.pin_getPanEntry(CSC, true, ADR, ZIP, Mod10Check, (ushort)timeout, false, null, null, null);
        }

        public RETURN_CODE msr_cancelMSRSwipe()
        {
            byte[] cmd = new byte[1];
            byte[] response = new byte[1];
            if (IDG)
            {
                // IDG stop command. For stripe readers, the cancel below sets MSR reading back to
                // '0'.
                cmd = Common.grsiP2Command(0x05, 0x01);
            }
            else if (MSRREADER)
            {
                cmd = new byte[] { 0x53, SETTING_MSR_READING, 0x01, 0x30 };
            }
            if (cmd.Length < 2)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

            // The framing flag is !IDG because grsiP2Command has already framed the IDG command.
            RETURN_CODE rt = comm.processCommand(cmd, ref response, !IDG, 3000);
            // Cleared whatever the result, so a failed cancel still stops the comm waiting for a
            // swipe.
            comm.cardSwiped = false;
            if (IDG)
                return idgStatus(response, rt);
            return rt;
        }

        public RETURN_CODE msr_cancelTransaction()
        {
            return msr_cancelMSRSwipe();
        }

        // 04 F0 [01 keyboard / 00 HID]: the reader reboots into the other USB mode (MilaRexComm.willReboot)
        public RETURN_CODE msr_switchUSBInterfaceMode(bool bIsUSBKeyboardMode, ref string ident)
        {
            MilaRexComm c = comm;
            // Only an IDG reader on USB can switch. A reader already in the requested mode gets
            // success with nothing sent.
            if (!IDG || c.getDeviceConnection() != DEVICE_INTERFACE_Types.DEVICE_INTERFACE_USB)
                return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            if (c.isKB == bIsUSBKeyboardMode)
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            byte[] response = new byte[1];
            byte[] cmd = Common.grsiP2Command(0x04, 0xF0, new byte[] { (byte)(bIsUSBKeyboardMode ? 0x01 : 0x00) }, false);
            RETURN_CODE rt = idgStatus(response, c.processCommand(cmd, ref response, false, 3000));
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // isKB changes only after a successful command, so it keeps matching the reader's
                // mode.
                c.isKB = bIsUSBKeyboardMode;
            }
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && c.ident != null && c.ident.Length > 0)
            {
                // the reopened reader may carry a new ident
                ident = c.ident;
                // Keeping the new ident here lets the comm getter find the reopened reader.
                _ident = c.ident;
            }
            return rt;
        }

        #endregion

        #region SDK configuration

        public RETURN_CODE msr_setConfiguration(byte[] config)
        {
            // Stored as given, null included; after null, msr_getConfiguration reports
            // RETURN_CODE_NO_DATA_AVAILABLE.
            _configuration = config;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE msr_getConfiguration(ref byte[] config)
        {
            if (_configuration == null)
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Hands back the stored array itself, so changes the caller makes to it also change
            // the stored configuration.
            config = _configuration;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        // append: add the tags to those already set instead of replacing them
        public RETURN_CODE msr_setTerminalData(byte[] tlv, bool append)
        {
            if (tlv == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // Append concatenates raw bytes, so no tag is checked or replaced; without append, or
            // with nothing stored yet, tlv replaces the stored data.
            _terminalData = (append && _terminalData != null) ? Common.combineByteArrays(_terminalData, tlv) : tlv;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        public RETURN_CODE msr_resetTerminalData()
        {
            _terminalData = null;
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        // the terminal data TLVs whose tags are listed in tag (all of them when tag is null)
        public RETURN_CODE msr_getTerminalData(byte[] tag, ref byte[] tlv)
        {
            if (_terminalData == null)
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (tag == null)
            {
                // A null tag list returns the stored bytes as they are.
                tlv = _terminalData;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            List<string> wanted = new List<string>();
            // The tag list is cut into BER-TLV tags. A first byte whose low five bits are all set
            // starts a multi-byte tag, which goes on while bit 8 is set: 9F 1A 95 gives "9F1A" and
            // "95".
            for (int i = 0; i < tag.Length;)
            {
                int start = i;
                if ((tag[i++] & 0x1F) == 0x1F)
                {
                    while (i < tag.Length && (tag[i++] & 0x80) == 0x80) { }
                }
                wanted.Add(Common.getHexStringFromBytes(Common.subBytes(tag, start, i - start)));
            }
            Dictionary<string, string> found = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> kv in Common.processTLVUnencrypted(_terminalData))
            {
                // Stored keys are upper-cased before the lookup; requested tags that are not
                // stored are left out without an error.
                if (wanted.Contains(kv.Key.ToUpper()))
                    found.Add(kv.Key, kv.Value);
            }
            // Success is returned even when no requested tag matched.
            tlv = Common.encodeTags(found);
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        #endregion
    }
}
