/*
 * Wraps contactless reader operations for one connection identifier. Most public methods check
 * their arguments, build a command for the connected device family, send it through the
 * MilaRexComm returned by comm, and turn the reply into a RETURN_CODE plus any output bytes. When
 * no device branch matches, commandToSend stays one byte long and the method returns
 * RETURN_CODE_FAILED before anything is sent. Replies are read with one layout: byte 8 equal to
 * 0x33 or 0x34 shifts the later fields by one, the status byte sits at 11 (or 12), a big-endian
 * length sits at 12-13 (or 13-14), and the payload starts at 14 (or 15). The transaction-start
 * methods set state on comm (emvEvent, _forceOnline, _timeout, bypassCheck). The AID-list readers
 * reuse comm.lastResponse when the previous command was the same list request.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using NLog;

namespace GardaTia
{
    /// <summary>
    /// Holds only an identifier and a cached connection. Every device query goes through comm, so
    /// one instance follows whatever connection Profile reports for that identifier.
    /// </summary>
    public class MilaRex_ctls
    {
        /// <summary>
        /// Cached connection. The comm getter replaces it whenever it is null or flagged
        /// uninitialized.
        /// </summary>
        private MilaRexComm _comm;
        /// <summary>
        /// Key passed to Profile.getComm to find this instance's connection. It is set once in the
        /// constructor.
        /// </summary>
        private string _ident;

        public MilaRex_ctls(string ident) { _ident = ident; }

        /// <summary>
        /// Never returns null. It returns either a connection from Profile or an uninitialized
        /// placeholder, so callers can dereference it without checks.
        /// </summary>
        public MilaRexComm comm
        {
            get
            {
                // Profile is asked again whenever there is no connection or only the placeholder,
                // so a connection registered later is picked up on the next access.
                if (_comm == null || _comm.uninitialized)
                    _comm = Profile.getComm(_ident);
                if (_comm == null)
                {
                    // Placeholder used when Profile has nothing for this identifier. Its
                    // uninitialized flag makes the next get call retry the lookup instead of
                    // keeping the placeholder.
                    _comm = new MilaRexComm();
                    _comm.uninitialized = true;
                }
                return _comm;
            }
            // Assigning a live connection skips the lookup. Assigning null, or a connection
            // flagged uninitialized, makes the next get call query Profile again.
            set { _comm = value; }
        }

        #region properties

        /// <summary>
        /// Each device property calls getDeviceType on every read rather than caching it, so the
        /// answer follows the current connection.
        /// </summary>
        private Boolean SPECTRUMPRO
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO) ? true : false;
            }
        }

        /// <summary>
        /// True for the plain Augusta type, or for the KB type when the connection is in KB mode
        /// and _isQCKB is 1.
        /// </summary>
        private Boolean AUGUSTA
        {
            get
            {
                if (comm == null)
                    return false;
                else
                {
                    Boolean bRet = (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA) ? true : false;
                    // The KB variant counts as AUGUSTA only in that mode, and only the AUGUSTA_KB
                    // type reaches this extra check.
                    if (!bRet && comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
                    {
                        // Both conditions must hold. For example, isKB true with _isQCKB 0 leaves
                        // the result false and comm untouched.
                        bRet = comm.isKB && comm._isQCKB == 1;
                        if (bRet)
                        {
                            // Reading this property has a side effect: it sets calcNextNGA on comm
                            // whenever the KB case matches.
                            comm.calcNextNGA = true;
                        }
                    }
                    return bRet;
                }
            }
        }

        /// <summary>
        /// Unlike AUGUSTA, this needs the KB type with isKB true and ignores _isQCKB.
        /// </summary>
        private Boolean AUGUSTA_KB
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB && comm.isKB) ? true : false;
            }
        }

        private bool VP3300
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300) ? true : false;
            }
        }

        /// <summary>
        /// NEO2 counts as NEO2 only while both L100 and L80 passthrough are off. With either one
        /// on, the same device reports as L100 or L80 below instead.
        /// </summary>
        private bool NEO2
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled(string.Empty) && !comm.l80PassthroughEnabled(string.Empty)) ? true : false;
            }
        }

        private bool VP8800
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800) ? true : false;
            }
        }

        private bool UNIPAYI_V
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V) ? true : false;
            }
        }

        /// <summary>
        /// True when comm reports itself as a kiosk, even if the device type is something else.
        /// </summary>
        private bool KIOSKIII
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII) ? true : false;
            }
        }

        private bool VENDIII
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII) ? true : false;
            }
        }

        private bool VENDI
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI) ? true : false;
            }
        }

        private bool UNIPAY
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY) ? true : false;
            }
        }

        private bool MINISMARTII
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII) ? true : false;
            }
        }

        /// <summary>
        /// True for the L100 type, or for a NEO2 with L100 passthrough enabled.
        /// </summary>
        private bool L100
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100 || ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2) && comm.l100PassthroughEnabled(string.Empty))) ? true : false;
            }
        }

        /// <summary>
        /// True for the L80 type, or for a NEO2 with L80 passthrough enabled.
        /// </summary>
        private bool L80
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80 || ((comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2) && comm.l80PassthroughEnabled(string.Empty))) ? true : false;
            }
        }

        private bool K100
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100) ? true : false;
            }
        }

        private bool CM100
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100) ? true : false;
            }
        }

        /// <summary>
        /// Groups several magnetic reader types under one flag: SecureMag, BTMag, UniMag and UniMag
        /// Pro.
        /// </summary>
        private bool SECUREMAG
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG
                        || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG
                        || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG
                        || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG
                        || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO) ? true : false;
            }
        }

        private bool SECUREKEY
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY) ? true : false;
            }
        }

        private bool SREDKEY2
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2) ? true : false;
            }
        }

        private bool BTPAY
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY) ? true : false;
            }
        }

        private bool BTMAG
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG) ? true : false;
            }
        }

        private bool UNIMAG
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG) ? true : false;
            }
        }

        private bool UNIMAG_PRO
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO) ? true : false;
            }
        }

        private bool TMS
        {
            get
            {
                if (comm == null)
                    return false;
                else
                    return (comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS) ? true : false;
            }
        }

        #endregion

        #region methods


        //remove application data
        public RETURN_CODE ctls_removeApplicationData(byte[] AID)
        {
            // The AID must be non-null and non-empty. Both cases return
            // RETURN_CODE_ERR_INVALID_PARAMETER without touching the device.
            if (AID == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (AID.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // Both buffers start one byte long. If no branch below replaces commandToSend, the
            // length check returns RETURN_CODE_FAILED and nothing is sent.
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The AID is sent as the value of tag 9F06, with its byte count written as two hex
                // digits. For example, a 7-byte AID becomes 9F0607 followed by its 14 hex digits.
                commandToSend = Common.grsiP2Command(0x04, 0x04, Common.getByteArray("9F06" + AID.Length.ToString("X2") + Common.getHexStringFromBytes(AID)), false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // Blocking send with a 3000 ms timeout. processCommand writes the device reply back
            // into response through ref.
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            // A reply of one 0x00 byte is reported as a disconnect. This is checked before any
            // header byte is read.
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            // Byte 8 equal to 0x33 or 0x34 marks the extended header, which moves the status,
            // length and data one byte later. isExtHead holds that 0 or 1 shift.
            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            // A non-zero status at index 11 (12 with the extended header) is turned into an error
            // by Common.getIDGError together with byte 9. Replies of 12 bytes or fewer skip this
            // check and count as success.
            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// remove failed

            // rt is RETURN_CODE_DO_SUCCESS here, because every other result has already returned.
            return rt;
        }

        // This method was used to display the server validation result.
        public RETURN_CODE ctls_displayOnlineAuthResult(Boolean isOK, byte[] TLV)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // Only VP8800 builds a command. Every other device falls through to
            // RETURN_CODE_FAILED.
            if (VP8800)
            {
                // The payload is one status byte followed by the caller's TLV. With a null or
                // empty TLV, the original one-byte buffer carries the status alone.
                if (TLV != null && TLV.Length > 0)
                {
                    response = new byte[TLV.Length + 1];
                    Array.Copy(TLV, 0, response, 1, TLV.Length);
                }
                // isOK true sends 0x00 and false sends 0x01. For example, a declined result with a
                // 10-byte TLV gives an 11-byte payload starting with 0x01.
                response[0] = 0x00;
                if (!isOK)
                    response[0] = 0x01;

                commandToSend = Common.grsiP2Command(0x03, 0x03, response, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // The payload buffer doubles as the reply buffer, so after this call response holds
            // the device reply rather than what was sent.
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            // Same status check as the other commands. Only a non-zero status byte in a reply
            // longer than 12 bytes becomes an error.
            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// display failed

            return rt;
        }

        public RETURN_CODE ctls_displayOnlineAuthResult_ext(byte statusCode, byte[] TLV)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];

            // Codes 0, 1 and 2 are accepted. Any larger value is rejected before the device is
            // contacted.
            if (statusCode < 0 || statusCode > 2)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // 0 and 1 are swapped before sending. A caller's 1 goes out as 0x00 and 0 as 0x01, the
            // same bytes ctls_displayOnlineAuthResult sends for true and false; 2 is sent
            // unchanged.
            if (statusCode == 0x01)
                statusCode = 0x00;
            else if (statusCode == 0x00)
                statusCode = 0x01;

            if (VP8800)
            {
                if (TLV != null && TLV.Length > 0)
                {
                    response = new byte[TLV.Length + 1];
                    Array.Copy(TLV, 0, response, 1, TLV.Length);
                }
                // The status byte always goes first, whether or not a TLV was supplied.
                response[0] = statusCode;

                // VP8800 is the only family that builds this command, so other devices return
                // RETURN_CODE_FAILED at the length check.
                commandToSend = Common.grsiP2Command(0x03, 0x03, response, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// display failed

            return rt;
        }

        //remove capk
        public RETURN_CODE ctls_removeCAPK(byte[] capk)
        {
            // capk must be exactly 6 bytes. Null or any other length is rejected.
            if (capk == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (capk.Length != 6)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP8800 and the other families use different command pairs and payload shapes.
            if (VP8800)
            {
                // VP8800 prefixes the six bytes with 0x01, giving a 7-byte payload under
                // 0xD0/0x24.
                response = new byte[] { 0x01, capk[0], capk[1], capk[2], capk[3], capk[4], capk[5] };
                commandToSend = Common.grsiP2Command(0xd0, 0x24, response, false);
            }
            else if (VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The other families send the six bytes unchanged under 0xD0/0x04.
                commandToSend = Common.grsiP2Command(0xd0, 0x04, capk, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // response was set to the VP8800 payload above, and this call overwrites it with the
            // reply.
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// remove failed

            return rt;
        }

        //remove all capk's
        public RETURN_CODE ctls_removeAllCAPK()
        {
            // The one-byte 0x01 array is the VP8800 payload. It is then reused as the reply
            // buffer.
            byte[] response = new byte[] { 0x01 };
            byte[] commandToSend = new byte[1];
            // VP8800 sends 0xD0/0x25 carrying that single byte.
            if (VP8800)
            {
                commandToSend = Common.grsiP2Command(0xd0, 0x25, response, false);
            }
            else if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The remaining families send 0xD0/0x05 with no payload.
                commandToSend = Common.grsiP2Command(0xd0, 0x05);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// remove failed

            return rt;
        }

        // ctls_getAllConfigurationGroups
        public RETURN_CODE ctls_getAllConfigurationGroups(ref byte[][] response)
        {

            byte[] receivedData = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP8800 is not in this list, so on that device the method returns RETURN_CODE_FAILED
            // without sending.
            if (VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                commandToSend = Common.grsiP2Command(0x03, 0x07);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // Uses a 10000 ms timeout, longer than the 3000 ms most single-item commands use.
            RETURN_CODE rt = comm.processCommand(commandToSend, ref receivedData, true, 10000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (receivedData.Length == 1 && receivedData[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (receivedData != null && receivedData.Length > 8)
            {
                if (receivedData[8] == 0x33 || receivedData[8] == 0x34)
                    isExtHead = 1;
            }

            if (receivedData != null && receivedData.Length > 12 && receivedData[11 + isExtHead] != 0x00)
                return Common.getIDGError(receivedData[9], receivedData[11 + isExtHead], 0x00);// get failed

            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Replies of 50 bytes or fewer leave response untouched and still return success,
                // so the caller gets back whatever array it passed in.
                if (receivedData != null && receivedData.Length > 50)
                {
                    // The payload length is the big-endian pair at bytes 12-13, shifted by
                    // isExtHead. For example, 0x01 0x2C gives a 300-byte array copied from index
                    // 14.
                    byte[] tlv = new byte[receivedData[12 + isExtHead] * 256 + receivedData[13 + isExtHead]];
                    Array.Copy(receivedData, 14 + isExtHead, tlv, 0, tlv.Length);

                    // Common.processTLVByFFE4 splits the payload into an array of entries. Only
                    // each entry's "unencrypted" map is used after this.
                    Dictionary<string, Dictionary<string, string>>[] xx = Common.processTLVByFFE4(tlv, comm.ident);
                    if (xx.Length > 0)
                    {
                        int resultCount = 0;
                        // The output is sized to the entry count. An entry without an
                        // "unencrypted" map does not advance resultCount, so it leaves a null slot
                        // at the end of the array.
                        response = new byte[xx.Length][];
                        foreach (Dictionary<string, Dictionary<string, string>> x in xx)
                        {
                            Dictionary<string, string> tags = null;
                            if (x.TryGetValue("unencrypted", out tags))
                            {
                                // Each kept entry is re-encoded to bytes by Common.encodeTags, in
                                // the order the parser returned them.
                                response[resultCount++] = Common.encodeTags(tags);
                            }
                        }
                    }
                }
            }
            // Success is returned even when nothing was placed in response.
            return rt;

        }

        //update balance
        public RETURN_CODE ctls_updateBalance(byte statusCode, byte[] authCode, byte[] date, byte[] time)
        {
            // Each optional part is skipped when null. When present, authCode must be 8 bytes, and
            // date and time 3 bytes each.
            if (authCode != null && authCode.Length != 8)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (date != null && date.Length != 3)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (time != null && time.Length != 3)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // The payload starts with statusCode as two hex digits, then appends authCode after
            // E30008, date after 9A03 and time after 9F2103. For example, status 0x00 with only a
            // date gives "00" + "9A03" + six hex digits.
            string dataToSend = Common.getHexStringFromBytes(new byte[] { statusCode });
            if (authCode != null)
                dataToSend += "E30008" + Common.getHexStringFromBytes(authCode);
            if (date != null)
                dataToSend += "9A03" + Common.getHexStringFromBytes(date);
            if (time != null)
                dataToSend += "9F2103" + Common.getHexStringFromBytes(time);

            // The hex string is turned back into bytes. The same array later receives the reply.
            byte[] tlvs = Common.getByteArray(dataToSend);
            byte[] commandToSend = new byte[1];
            // Only NEO2, KIOSKIII and VP3300 build this command. It is sent with a 2000 ms
            // timeout.
            if (NEO2 || KIOSKIII || VP3300)
            {
                commandToSend = Common.grsiP2Command(0x03, 0x03, tlvs, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;

            // tlvs is passed by ref, so the outgoing TLV bytes are replaced by the reply.
            RETURN_CODE rt = comm.processCommand(commandToSend, ref tlvs, true, 2000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (tlvs.Length == 1 && tlvs[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (tlvs != null && tlvs.Length > 8)
            {
                if (tlvs[8] == 0x33 || tlvs[8] == 0x34)
                    isExtHead = 1;
            }

            if (tlvs != null && tlvs.Length > 12 && tlvs[11 + isExtHead] != 0x00)
                return Common.getIDGError(tlvs[9], tlvs[11 + isExtHead], 0x00);// update failed

            // The constant equals rt here, because any non-success rt has already returned.
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        //retrieve application data
        RETURN_CODE ctls_retrieveApplicationDataVP8800(byte[] AID, ref byte[] tlv)
        {

            // Helper reached only from ctls_retrieveApplicationData when the device is VP8800. A
            // null or empty AID is rejected.
            if (AID == null || AID.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // The request is tag 9F06 with a placeholder length, the AID, and then the fixed
            // DFEE4F0101 entry.
            byte[] result = Common.getByteArray("9F0600" + Common.getHexStringFromBytes(AID) + "DFEE4F0101");

            // Byte 2 is the placeholder written as 00 in the hex string; it becomes the AID
            // length. For example, a 7-byte AID sets it to 0x07.
            result[2] = (byte)AID.Length;
            byte[] commandToSend = new byte[1];
            if (VP8800)
            {
                // Command pair 0x03/0x04 carries the request. Other families never reach this
                // helper.
                commandToSend = Common.grsiP2Command(0x03, 0x04, result, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // result is reused, so after this call it holds the reply instead of the request.
            RETURN_CODE rt = comm.processCommand(commandToSend, ref result, true, 2000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (result.Length == 1 && result[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (result != null && result.Length > 8)
            {
                if (result[8] == 0x33 || result[8] == 0x34)
                    isExtHead = 1;
            }

            if (result != null && result.Length > 12 && result[11 + isExtHead] != 0x00)
                return Common.getIDGError(result[9], result[11 + isExtHead], 0x00);// retrieve failed

            // Everything after the header is copied, from index 14 plus isExtHead to the end. The
            // length field at bytes 12-13 is not used.
            tlv = new byte[result.Length - (14 + isExtHead)];
            Array.Copy(result, 14 + isExtHead, tlv, 0, tlv.Length);

            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        }

        public RETURN_CODE ctls_retrieveApplicationData(byte[] AID, ref byte[] tlv)
        {

            // VP8800 asks the device for the one AID directly. Every other family downloads the
            // full application list with 0x03/0x05 and searches it here.
            if (VP8800)
                return ctls_retrieveApplicationDataVP8800(AID, ref tlv);

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                commandToSend = Common.grsiP2Command(0x03, 0x05);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // If the last command on this connection was a 16-byte request with 0x03 0x05 at bytes
            // 10-11, the cached reply is copied and nothing is sent. ctls_retrieveAIDList uses the
            // same shortcut.
            if (comm.lastCommand != null && comm.lastCommand.Length == 16 && comm.lastCommand[10] == 0x03 && comm.lastCommand[11] == 0x05 && comm.lastResponse != null)
            {
                response = new byte[comm.lastResponse.Length];
                Array.Copy(comm.lastResponse, response, response.Length);
            }
            else
                rt = comm.processCommand(commandToSend, ref response, true, 2000, false, false, false, false, false, false, false, 0);         

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// retrieve failed

            // The list payload runs from index 14 plus isExtHead to the end of the reply.
            byte[] tvlFFE4 = new byte[response.Length - (14 + isExtHead)];
            Array.Copy(response, 14 + isExtHead, tvlFFE4, 0, tvlFFE4.Length);

            // Each parsed entry is a map of sections, and only its "unencrypted" map is searched.
            Dictionary<string, Dictionary<string, string>>[] xx = Common.processTLVByFFE4(tvlFFE4, comm.ident);
            if (xx.Length > 0)
            {
                // Common.isLegacyTags chooses the tag set. Legacy data marks the selection
                // indicator with FFE7, newer data with DFEE4F.
                Boolean legacyTags = Common.isLegacyTags(tvlFFE4);

                foreach (Dictionary<string, Dictionary<string, string>> x in xx)
                {
                    Dictionary<string, string> tags = null;
                    if (x.TryGetValue("unencrypted", out tags))
                    {
                        string tmp = null;
                        // appSelInd tag
                        string appSelTag = "FFE7";
                        if (!legacyTags)
                            appSelTag = "DFEE4F";
                        // Entries that carry the selection indicator are filtered by its value
                        // before the AID is compared.
                        if (tags.TryGetValue(appSelTag, out tmp))
                        {
                            if (tmp == null)
                                tmp = "00";
                            // An indicator of 0x02 skips the entry. Any other value, including a
                            // null value treated as 00, moves on to the AID match.
                            if (Convert.ToInt32(tmp, 16) != 0x02)  //  blocked application is excluded
                            {
                                // match aid
                                string aid = null;
                                if (tags.TryGetValue("9F06", out aid))
                                {
                                    // Both sides are compared as upper-cased hex strings, so
                                    // lower-case hex from the parser still matches. The first
                                    // match is encoded and returned.
                                    if (aid.ToUpper().Equals(Common.getHexStringFromBytes(AID).ToUpper()))
                                    {
                                        tlv = Common.encodeTags(tags);
                                        return rt;
                                    }
                                }
                            }
                        }
                        else
                        {// no tag for appSelTag, it is android format, only one entry
                            // Entries without the selection indicator are matched on the 9F06
                            // value alone.
                            string aid = null;
                            if (tags.TryGetValue("9F06", out aid))
                            {
                                if (aid.ToUpper().Equals(Common.getHexStringFromBytes(AID).ToUpper()))
                                {
                                    tlv = Common.encodeTags(tags);
                                    return rt;
                                }
                            }
                        }
                    }
                }
            }

            // Reached when the list parses to no entries or when no entry's 9F06 equals the
            // requested AID.
            return RETURN_CODE.RETURN_CODE_FAILED;
        }


        //retrieve AID list
        public RETURN_CODE ctls_retrieveAIDList(ref byte[][] response)
        {

            byte[] receivedData = new byte[1];
            byte[] commandToSend = new byte[1];
            // This sends the same 0x03/0x05 list request as ctls_retrieveApplicationData, and
            // VP8800 also uses it here.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                commandToSend = Common.grsiP2Command(0x03, 0x05);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            // Reuses the cached reply when the last command was the same 16-byte list request, and
            // skips the 10000 ms send.
            if (comm.lastCommand != null && comm.lastCommand.Length == 16 && comm.lastCommand[10] == 0x03 && comm.lastCommand[11] == 0x05 && comm.lastResponse != null)
            {
                receivedData = new byte[comm.lastResponse.Length];
                Array.Copy(comm.lastResponse, receivedData, receivedData.Length);
            }
            else
                rt = comm.processCommand(commandToSend, ref receivedData, true, 10000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            // A null reply is also reported as a disconnect, along with the single 0x00 byte.
            if (receivedData == null || (receivedData.Length == 1 && receivedData[0] == 0x00))
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (receivedData != null && receivedData.Length > 8)
            {
                if (receivedData[8] == 0x33 || receivedData[8] == 0x34)
                    isExtHead = 1;
            }

            if (receivedData != null && receivedData.Length > 12 && receivedData[11 + isExtHead] != 0x00)
                return Common.getIDGError(receivedData[9], receivedData[11 + isExtHead], 0x00);// retrieve failed

            // The list payload is everything after the header, which is the same extraction
            // ctls_retrieveApplicationData uses.
            byte[] tvlFFE4 = new byte[receivedData.Length - (14 + isExtHead)];
            Array.Copy(receivedData, 14 + isExtHead, tvlFFE4, 0, tvlFFE4.Length);

            Dictionary<string, Dictionary<string, string>>[] xx = Common.processTLVByFFE4(tvlFFE4, comm.ident);
            if (xx.Length > 0)
            {
                // Allocated for every parsed entry, then trimmed to resultCount at the end.
                response = new byte[xx.Length][];
                int resultCount = 0;

                Boolean legacyTags = Common.isLegacyTags(tvlFFE4);

                foreach (Dictionary<string, Dictionary<string, string>> x in xx)
                {
                    Dictionary<string, string> tags = null;
                    if (x.TryGetValue("unencrypted", out tags))
                    {
                        string tmp = null;
                        // appSelInd tag
                        string appInd = "00";
                        // appInd comes from DFEE2F in the new tag set or FFE6 in the legacy set.
                        // When the tag is absent, TryGetValue sets appInd to null, which is
                        // treated as 00 further down.
                        if (!legacyTags)
                            tags.TryGetValue("DFEE2F", out appInd);
                        else
                            tags.TryGetValue("FFE6", out appInd);
                        string appSelTag = "FFE7";
                        if (!legacyTags)
                            appSelTag = "DFEE4F";
                        // Entries carrying the selection indicator are kept only when it equals
                        // 0x01 and appInd is not 0x80. For example, indicator 01 with appInd 80 is
                        // skipped, and indicator 01 with appInd 00 is kept.
                        if (tags.TryGetValue(appSelTag, out tmp))
                        {
                            if (tmp == null)
                                tmp = "00";
                            int iAppInd = Convert.ToInt32(tmp, 16);
                            // A missing appInd counts as 00, so by itself it never excludes an
                            // entry.
                            if (appInd == null)
                                appInd = "00";
                            int iOtherAppInd = Convert.ToInt32(appInd, 16);
                            if (iAppInd == 0x01 && iOtherAppInd != 0x80)  //  blocked application is excluded
                            {
                                // aid tag
                                string aid = null;
                                if (tags.TryGetValue("9F06", out aid))
                                {
                                    // selinx tag
                                    tags.TryGetValue("FFE4", out tmp);
                                    // build command
                                    byte[] selTag = Common.getByteArray("FFE401" + tmp + "9F0600" + aid);
                                    // In FF E4 01 gg 9F 06 00 the byte at index 6 is the 9F06
                                    // length placeholder. It becomes the AID byte count; for
                                    // example, a 14-hex-digit AID sets it to 7.
                                    selTag[6] = (byte)((aid.Length) / 2);

                                    // With the newer tag set the entry is rebuilt around DFEE2D
                                    // and ends with DFEE4F0101. The extra byte in the tag moves
                                    // the length placeholder to index 7.
                                    if (!legacyTags)
                                    {
                                        tags.TryGetValue("DFEE2D", out tmp);
                                        selTag = Common.getByteArray("DFEE2D01" + tmp + "9F0600" + aid + "DFEE4F0101");
                                        selTag[7] = (byte)((aid.Length) / 2);
                                    }

                                    response[resultCount++] = selTag;
                                }
                            }
                        }
                        else
                        {// no tag for appSelTag, it is android format, only one entry
                         // add it if it appInd is not blocked
                            string aid = null;
                            // Entries without the selection indicator are kept unless appInd is
                            // 0x80. No 0x01 check applies to them.
                            if (appInd == null)
                                appInd = "00";
                            int iOtherAppInd = Convert.ToInt32(appInd, 16);
                            if (tags.TryGetValue("9F06", out aid))
                            {
                                // Same selection-entry layout as the indicator branch above,
                                // including the index 6 or 7 length patch.
                                if (iOtherAppInd != 0x80)
                                {
                                    // selinx tag
                                    tags.TryGetValue("FFE4", out tmp);
                                    // build command
                                    byte[] selTag = Common.getByteArray("FFE401" + tmp + "9F0600" + aid);
                                    selTag[6] = (byte)((aid.Length) / 2);

                                    if (!legacyTags)
                                    {
                                        tags.TryGetValue("DFEE2D", out tmp);
                                        selTag = Common.getByteArray("DFEE2D01" + tmp + "9F0600" + aid + "DFEE4F0101");
                                        selTag[7] = (byte)((aid.Length) / 2);
                                    }

                                    response[resultCount++] = selTag;
                                }

                            }
                        }
                    }
                }

                // The filled slots are copied into an array of exactly resultCount elements, so
                // callers see no null entries. If nothing qualified, the result is a zero-length
                // array.
                byte[][] reponseResized = new byte[resultCount][];
                for (int i = 0; i < resultCount; i++)
                    reponseResized[i] = response[i];

                response = new byte[resultCount][];
                for (int i = 0; i < resultCount; i++)
                    response[i] = reponseResized[i];

            }

            // When the parser returns no entries, response is left as the caller passed it and the
            // result is still success.
            return rt;
        }

        //set application data
        public RETURN_CODE ctls_setApplicationData(byte[] tlv)
        {

            // Null or empty TLVs are rejected before any device check.
            if (tlv == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (tlv.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // These families share command pair 0x04/0x02. Others fall through to
            // RETURN_CODE_FAILED.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The TLV is converted to a hex string and back before being wrapped. It is sent
                // with a 5000 ms timeout.
                commandToSend = Common.grsiP2Command(0x04, 0x02, Common.getByteArray(Common.getHexStringFromBytes(tlv)), false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 5000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// set failed


            // Success here means only that the reply carried no non-zero status byte.
            return rt;
        }

        //set application group
        public RETURN_CODE ctls_setConfigurationGroup(byte[] tlv)
        {

            // Null or empty TLVs are rejected. Otherwise the method mirrors
            // ctls_setApplicationData but uses command pair 0x04/0x03.
            if (tlv == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (tlv.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The caller's TLV is sent as the whole payload, and the group it targets comes
                // from the TLV itself.
                commandToSend = Common.grsiP2Command(0x04, 0x03, Common.getByteArray(Common.getHexStringFromBytes(tlv)), false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 5000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// set failed


            return rt;

        }

        //set default configuration
        public RETURN_CODE ctls_setDefaultConfiguration()
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // No payload is sent, only command pair 0x04/0x09, with a 5000 ms timeout.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // This uses the same family list and reply checks as the other set commands.
                commandToSend = Common.grsiP2Command(0x04, 0x09);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 5000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// set default failed


            return rt;
        }

        /// <summary>
        /// Reads terminal data from the device and returns true only when the parsed tags contain
        /// DFEE2D, in upper or lower case. A failed read or an empty reply returns false.
        /// </summary>
        public Boolean isNewTags()
        {
            byte[] t = null;

            if (ctls_retrieveTerminalData(ref t) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return false;
            if (t == null || t.Length == 0)
                return false;

            // Parsed without decryption flags. Only the presence of the key matters, not its
            // value.
            Dictionary<string, string> d = Common.processTLVUnencrypted(t, false);

            if (d.ContainsKey("DFEE2D"))
                return true;
            if (d.ContainsKey("dfee2d"))
                return true;

            return false;

        }


        /// <summary>
        /// Tries the whole TLV first. Only if that fails does it set tags one at a time, falling
        /// back to the other tag-name set for any tag the device refuses.
        /// </summary>
        public RETURN_CODE ctls_trySetTerminalData(byte[] tlv, ref byte[] rejectedTLV, ref byte[] convertedTLV)
        {
            if (tlv == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (tlv.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            RETURN_CODE ret = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // A full success returns at once, and rejectedTLV and convertedTLV are left untouched.
            ret = ctls_setTerminalData(tlv);
            if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return ret;

            // If the device reports the new tag set, old tag names in the input are translated
            // first with Common.updateTags_Old_To_New.
            if (isNewTags())
                tlv = Common.updateTags_Old_To_New(tlv);

            // Input that parses to no tags is reported as an invalid parameter, even though the
            // first send already went out.
            Dictionary<string, string> d = Common.processTLVUnencrypted(tlv, false);
            if (d == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (d.Count == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            StringBuilder sbRejectedTags = new StringBuilder();
            StringBuilder sbConvertedTags = new StringBuilder();

            foreach (KeyValuePair<string, string> entry in d)
            {
                string key = entry.Key;
                string val = entry.Value;

                // Each tag is rebuilt as name, then a one-byte hex length equal to half the hex
                // digit count, then the value. For example, value "0840" gets length 02.
                byte[] newTLV = Common.getByteArray(key + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                ret = ctls_setTerminalData(newTLV);
                if (ret != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // When the single tag fails, its alternate name is tried: first through
                    // tagLookupOldToNew, otherwise through tagLookupNewToOld. A key in neither
                    // table is rejected as is.
                    if (Common.tagLookupOldToNew.ContainsKey(key))
                    {
                        newTLV = Common.getByteArray(Common.tagLookupOldToNew[key] + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                        ret = ctls_setTerminalData(newTLV);
                        // A successful retry is recorded in convertedTLV under the caller's key. A
                        // failed retry is recorded in rejectedTLV under the alternate name.
                        if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            sbConvertedTags.Append(key + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                        else
                            sbRejectedTags.Append(Common.tagLookupOldToNew[key] + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                    }
                    else if (Common.tagLookupNewToOld.ContainsKey(key))
                    {
                        // Mirror of the old-to-new branch for keys found only in the new-to-old
                        // table.
                        newTLV = Common.getByteArray(Common.tagLookupNewToOld[key] + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                        ret = ctls_setTerminalData(newTLV);
                        if (ret == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            sbConvertedTags.Append(key + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                        else
                            sbRejectedTags.Append(Common.tagLookupNewToOld[key] + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                    }
                    else
                        sbRejectedTags.Append(key + string.Format("{0:X2}", (byte)(val.Length / 2)) + val);
                }
            }

            // Each output is assigned only when it has content, so otherwise the caller's
            // rejectedTLV and convertedTLV keep their prior values.
            if (sbRejectedTags.Length > 0)
                rejectedTLV = Common.getByteArray(sbRejectedTags.ToString());
            if (sbConvertedTags.Length > 0)
                convertedTLV = Common.getByteArray(sbConvertedTags.ToString());

            // Returns success even when some tags were rejected. Callers detect partial failure
            // through rejectedTLV.
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Sends a TLV block of terminal settings under 0x04/0x00. UNIPAYI_V is accepted here along
        /// with the usual families.
        /// </summary>
        public RETURN_CODE ctls_setTerminalData(byte[] tlv)
        {
            if (tlv == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (tlv.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                // The TLV is parsed only to reject input that yields no tags. The original bytes
                // are what gets sent.
                Dictionary<string, string> d = Common.processTLVUnencrypted(tlv, false);
                if (d == null)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                if (d.Count == 0)
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

                // The caller's bytes become the payload unchanged, and the reply goes through the
                // usual status checks.
                commandToSend = Common.grsiP2Command(0x04, 0x00, tlv, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// set failed


            return rt;

        }

        //set CAPK
        public RETURN_CODE ctls_setCAPK(byte[] key)
        {
            // Null keys are rejected before the length check.
            if (key == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // Keys shorter than 33 bytes are rejected before MilaRex_emv.formatCAPK reshapes the
            // key.
            if (key.Length < 33)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // The formatted bytes, not the caller's input, are what both device branches send.
            key = MilaRex_emv.formatCAPK(key, false);

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP8800 prefixes 0x01 to the formatted key and uses 0xD0/0x23, so its payload is one
            // byte longer than the key.
            if (VP8800)
            {
                response = new byte[key.Length + 1];
                response[0] = 0x01;
                Array.Copy(key, 0, response, 1, key.Length);
                commandToSend = Common.grsiP2Command(0xd0, 0x23, response, false);
            }
            else if (VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The other families send the formatted key bare under 0xD0/0x03.
                commandToSend = Common.grsiP2Command(0xd0, 0x03, key, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// set failed

            return rt;
        }

        //retrieve CAPK
        public RETURN_CODE ctls_retrieveCAPK(byte[] capk, ref byte[] key)
        {
            // capk must be exactly 6 bytes, the same rule as ctls_removeCAPK.
            if (capk == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (capk.Length != 6)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (VP8800)
            {
                // VP8800 sends 0x01 and then the six bytes under 0xD0/0x21.
                response = new byte[] { 0x01, capk[0], capk[1], capk[2], capk[3], capk[4], capk[5] };
                commandToSend = Common.grsiP2Command(0xd0, 0x21, response, false);
            }
            else if (VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // The other families send the six bytes unchanged under 0xD0/0x01.
                commandToSend = Common.grsiP2Command(0xd0, 0x01, capk, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// get failed

            // The key bytes are everything after the header, from index 14 plus isExtHead to the
            // end. The length field is not consulted.
            key = new byte[response.Length - (14 + isExtHead)];
            Array.Copy(response, 14 + isExtHead, key, 0, key.Length);

            return rt;
        }

        //retrieve CAPK RID INDEXES
        RETURN_CODE ctls_retrieveCAPKRIDIndexes(byte[] RID, ref byte[] indexes)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // RID must be exactly 5 bytes. The method is private and is called once per RID by
            // ctls_retrieveCAPKList.
            if (RID == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            else if (RID.Length != 5)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // VP8800 sends 0x01 and then the RID under 0xD0/0x27. The others send the bare RID
            // under 0xD0/0x07.
            if (VP8800)
            {
                response = new byte[] { 0x01, RID[0], RID[1], RID[2], RID[3], RID[4] };
                commandToSend = Common.grsiP2Command(0xd0, 0x27, response, false);
            }
            else if (VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                commandToSend = Common.grsiP2Command(0xd0, 0x07, RID, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// get failed

            // The length at bytes 12-13 includes an echoed 5-byte RID, which is subtracted and
            // skipped. For example, length 0x0008 yields 3 index bytes read from offset 19, or 20
            // with the extended header.
            indexes = new byte[response[12 + isExtHead] * 256 + response[13 + isExtHead] - 5];
            // A reply of 19 bytes or fewer is taken as having no indexes, and an empty array is
            // returned.
            if (response.Length > 19)
            {
                for (Int32 i = 0; i < indexes.Length; i++)
                    indexes[i] = response[i + 14 + isExtHead + 5];
            }
            else
                indexes = Array.Empty<byte>();

            return rt;

        }

        //retrieve CAPK RID LIST
        RETURN_CODE ctls_retrieveCAPKRIDList(ref byte[] keys)
        {

            // The one-byte 0x01 array is the VP8800 payload and is then reused for the reply.
            byte[] response = new byte[] { 0x01 };
            byte[] commandToSend = new byte[1];
            if (VP8800)
            {
                // VP8800 uses 0xD0/0x26 with that byte. The other families use 0xD0/0x06 with no
                // payload.
                commandToSend = Common.grsiP2Command(0xd0, 0x26, response, false);
            }
            else if (VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                commandToSend = Common.grsiP2Command(0xd0, 0x06);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// get failed

            // The output is the raw payload, which ctls_retrieveCAPKList reads as consecutive
            // 5-byte RIDs.
            keys = new byte[response.Length - (14 + isExtHead)];
            Array.Copy(response, 14 + isExtHead, keys, 0, keys.Length);

            return rt;

        }

        //retrieve CAPK List
        public RETURN_CODE ctls_retrieveCAPKList(ref byte[] keys)
        {
            // Supported families build the list from two kinds of query. All others return
            // RETURN_CODE_FAILED without sending.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                byte[] tmpTVL = null;
                // First fetches every RID. A failure here is returned unchanged.
                RETURN_CODE rt = ctls_retrieveCAPKRIDList(ref tmpTVL);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rt;

                // Fixed 1000-byte buffer. Each RID and index pair takes six bytes, so it holds 166
                // pairs.
                byte[] giantResult = new byte[1000];
                Int32 x2 = 0;
                // Walks the RID list five bytes at a time, issuing one index query per RID.
                for (int x1 = 0; x1 < tmpTVL.Length; x1 += 5)
                {
                    byte[] rids = new byte[] { tmpTVL[x1], tmpTVL[x1 + 1], tmpTVL[x1 + 2], tmpTVL[x1 + 3], tmpTVL[x1 + 4] };
                    byte[] _indexes = null;
                    // Waits 700 ms before each per-RID query, so ten RIDs add seven seconds.
                    Common.pause(700);
                    rt = ctls_retrieveCAPKRIDIndexes(rids, ref _indexes);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        return rt;

                    // Each index becomes a 6-byte record: the RID followed by one index. For
                    // example, a RID with indexes 01 and 02 adds 12 bytes.
                    for (Int32 x3 = 0; x3 < _indexes.Length; x3++)
                    {
                        giantResult[x2++] = rids[0];
                        giantResult[x2++] = rids[1];
                        giantResult[x2++] = rids[2];
                        giantResult[x2++] = rids[3];
                        giantResult[x2++] = rids[4];
                        giantResult[x2++] = _indexes[x3];
                    }
                }

                // Trims the result to the x2 bytes actually written.
                keys = new byte[x2];
                for (Int32 x3 = 0; x3 < keys.Length; x3++)
                    keys[x3] = giantResult[x3];

                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            }

            // Reached only by device types outside the supported list.
            return RETURN_CODE.RETURN_CODE_FAILED;

        }

        //remove configuration group
        public RETURN_CODE ctls_removeConfigurationGroup(int group)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP3300, KIOSKIII, VENDIII and VENDI first address the group with an FFE4 entry. The
            // group number is written as two hex digits, so group 10 becomes FFE4010A.
            if (VP3300 || KIOSKIII || VENDIII || VENDI)
            {
                // The group entry is the whole payload of command pair 0x04/0x05.
                commandToSend = Common.grsiP2Command(0x04, 0x05, Common.getByteArray("FFE401" + group.ToString("X2")), false);
            }
            else if (VP8800 || NEO2)
            {
                // VP8800 and NEO2 address the group with a DFEE2D entry instead.
                commandToSend = Common.grsiP2Command(0x04, 0x05, Common.getByteArray("DFEE2D01" + group.ToString("X2")), false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            // A failed first send triggers a second attempt only for the FFE4 families.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // These families retry with the DFEE2D form. If the retry also fails, the first
                // error rt is returned; if it succeeds, rt becomes success and the retry's reply
                // is checked below.
                if (VP3300 || KIOSKIII || VENDIII || VENDI)
                {
                    commandToSend = Common.grsiP2Command(0x04, 0x05, Common.getByteArray("DFEE2D01" + group.ToString("X2")), false);
                    RETURN_CODE rt2 = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
                    if (rt2 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        return rt;
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }

            // After a retry, response holds the retry's reply, so these checks apply to the second
            // command.
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// remove failed

            return rt;
        }

        //reset configuration group
        public RETURN_CODE ctls_cancelTransaction()
        {
            // Delegates to the device object held by comm. No command is built here.
            return comm.device.device_cancelTransaction();
        }

        /// <summary>
        /// Removes every application that ctls_retrieveAIDList reports, one entry at a time.
        /// </summary>
        public RETURN_CODE ctls_removeAllApplicationData()
        {
            byte[][] aids = null;
            // A failed list read, or a null list, returns that result without removing anything.
            RETURN_CODE rt = ctls_retrieveAIDList(ref aids);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS || aids == null)
                return rt;
            // Stops at the first removal that does not succeed and returns its code, leaving later
            // entries in place.
            foreach (byte[] aid in aids)
            {
                rt = ctls_removeApplicationData(aid);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rt;
            }
            return rt;
        }

        public RETURN_CODE ctls_resetConfigurationGroup(int group)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // Only VP8800 and NEO2 build this command. The group goes in a DFEE2D entry under
            // 0x04/0x10, so group 3 gives DFEE2D0103.
            if (VP8800 || NEO2)
            {
                commandToSend = Common.grsiP2Command(0x04, 0x10, Common.getByteArray("DFEE2D01" + group.ToString("X2")), false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// reset failed

            return rt;

        }

        // FELICA LITE-S authentication
        public RETURN_CODE fls_authentication(byte[] key)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // The key must be exactly 16 bytes, otherwise RETURN_CODE_ERR_INVALID_PARAMETER.
            if (key == null || key.Length != 16)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // Only NEO2 builds this command, so other devices return RETURN_CODE_FAILED.
            if (NEO2)
            {
                // The 16-byte key is the whole payload of 0x04/0x10.
                commandToSend = Common.grsiP2Command(0x04, 0x10, key, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;

            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// auth failed

            return rt;

        }

        // FELICA LITE-S
        public RETURN_CODE fls_readWithMac(byte[] blockList, ref byte[] blocks)
        {
            // The payload is a zero-filled buffer two bytes longer than blockList. A null
            // blockList would fail here, before any device check.
            byte[] response = new byte[blockList.Length + 2];
            byte[] commandToSend = new byte[1];
            if (VP8800 || NEO2)
            {
                // VP8800 and NEO2 wrap that buffer under 0x04/0x10.
                commandToSend = Common.grsiP2Command(0x04, 0x10, response, false);
                // response is emptied after the payload is wrapped, so processCommand fills it
                // with the reply.
                response = Array.Empty<byte>();
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// read failed

            return rt;
        }

        // FELICA LITE-S
        public RETURN_CODE fls_writeWithMac(byte blockNum, byte[] blockData, byte[] response)
        {
            // The reply is received into the local response2 and checked with the usual status
            // rules.
            byte[] response2 = new byte[1];
            byte[] commandToSend = new byte[1];
            if (VP8800 || NEO2)
            {
                // VP8800 and NEO2 send 0x04/0x10 with a null payload.
                commandToSend = Common.grsiP2Command(0x04, 0x10, null, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response2, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response2.Length == 1 && response2[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response2 != null && response2.Length > 8)
            {
                if (response2[8] == 0x33 || response2[8] == 0x34)
                    isExtHead = 1;
            }

            if (response2 != null && response2.Length > 12 && response2[11 + isExtHead] != 0x00)
                return Common.getIDGError(response2[9], response2[11 + isExtHead], 0x00);// write failed

            return rt;
        }

        // FELICA LITE-S
        public RETURN_CODE fls_read(byte[] blockList)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP8800 and NEO2 are the only families that build a command here.
            if (VP8800 || NEO2)
            {
                // Sent with a null payload, so only the command pair reaches the device.
                commandToSend = Common.grsiP2Command(0x04, 0x10, null, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// read failed

            return rt;
        }

        // FELICA LITE-S
        public RETURN_CODE fls_write(byte[] blockList, byte[] blockData)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP8800 and NEO2 are the only families that build a command here.
            if (VP8800 || NEO2)
            {
                // Sent with a null payload under 0x04/0x10, followed by the standard status
                // checks.
                commandToSend = Common.grsiP2Command(0x04, 0x10, null, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// write failed

            return rt;
        }

        //retrieve Card's configuration Group
        public RETURN_CODE ctls_getConfigurationGroup(int group, ref byte[] tlv)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // VP3300, KIOSKIII, VENDIII and VENDI first request the group with an FFE4 entry under
            // 0x03/0x06.
            if (VP3300 || KIOSKIII || VENDIII || VENDI)
            {
                commandToSend = Common.grsiP2Command(0x03, 0x06, Common.getByteArray("FFE401" + group.ToString("X2")), false);
            }
            else if (VP8800 || NEO2)
            {
                // VP8800 and NEO2 request the group with a DFEE2D entry.
                commandToSend = Common.grsiP2Command(0x03, 0x06, Common.getByteArray("DFEE2D01" + group.ToString("X2")), false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            // On a failed send the FFE4 families retry with the DFEE2D form. If the retry fails,
            // the first error is returned; if it succeeds, the retry's reply is parsed.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (VP3300 || KIOSKIII || VENDIII || VENDI)
                {
                    commandToSend = Common.grsiP2Command(0x03, 0x06, Common.getByteArray("DFEE2D01" + group.ToString("X2")), false);
                    RETURN_CODE rt2 = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
                    if (rt2 != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        return rt;
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }


            // Any family other than the FFE4 group stops here on failure.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response.Length > 12 && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// get failed

            // The data length comes from bytes 12-13. For example, 0x00 0x40 copies 64 bytes
            // starting at index 14, plus isExtHead.
            tlv = new byte[response[13 + isExtHead] + response[12 + isExtHead] * 256];
            Array.Copy(response, 14 + isExtHead, tlv, 0, tlv.Length);

            return rt;

        }

        //retrieve Card's terminal's data
        public RETURN_CODE ctls_retrieveTerminalData(ref byte[] tlv)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // UNIPAYI_V is included alongside the usual families. The request has no payload.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                commandToSend = Common.grsiP2Command(0x03, 0x02);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            // A non-zero status is mapped through Common.getIDGError.
            if (response != null && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// get failed

            // The length at bytes 12-13 sizes the output, which is copied from index 14 plus
            // isExtHead.
            tlv = new byte[response[13 + isExtHead] + response[12 + isExtHead] * 256];
            Array.Copy(response, 14 + isExtHead, tlv, 0, tlv.Length);

            return rt;

        }

        // ENABLE L2
        public RETURN_CODE ctls_enableL2Application(Boolean enable)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // Only CM100 builds a command. It is a raw byte string rather than a wrapped command.
            if (CM100)
            {
                // 7816 is followed by 00 to enable or 01 to disable. For example, enable true
                // sends 78 16 00.
                commandToSend = Common.getByteArray("7816" + (enable ? "00" : "01"));
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // CM100 replies start with 0x06 when acknowledged. Any other first byte goes through
            // the error decoding below.
            if (response[0] != 0x06) // wasn't acknowledged
            {
                // A 0x15 reply of 3 or 6 bytes carries a code in bytes 1-2. For example, 15 01 02
                // gives RETURN_CODE 0x0102.
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15)
                    {
                        return (RETURN_CODE)((response[1] << 8) + response[2]);
                    }
                }
                // A two-byte 0x15 reply folds its second byte into 0xBB00. For example, 15 05
                // gives 0xBB05.
                if (response.Length == 2 && response[0] == 0x15)
                {
                    return (RETURN_CODE)(0xBB00 | response[1]);
                }
                // A non-0x06 reply that matches neither shape is reported as RETURN_CODE_FAILED.
                return RETURN_CODE.RETURN_CODE_FAILED; // something else happened
            }

            return rt;
        }

        public RETURN_CODE ctls_activateTransaction(int timeout, byte[] tags, Boolean forceOnline, bool isFastEMV = false)
        {

            // timeout is later written as one hex byte (X2), which is why only 0 to 255 is
            // accepted.
            if (timeout < 0 || timeout > 255)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // The fast EMV setting is stored on comm before any device branch runs, VP8800
            // included.
            comm.setFastEMV(isFastEMV);

            // VP8800 is handed to the shared controller with a fixed 4-byte array, and its result
            // is returned directly, so none of the code below runs for it.
            if (VP8800)
            {
                comm.bypassCheck = true;
                // bypassCheck is set on comm just before the controller call.
                return IDT_Device.SharedController.device_activateTransaction(timeout, tags, new byte[] { 0x01, 0x00, 0x00, 0x00 }, isFastEMV, comm.ident);
            }

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            bool blocking = false;
            bool doEvents = false;

            // These families keep forceOnline and timeout on comm and send a command built from
            // the caller's tags.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // Both values are stored before anything is sent.
                comm._forceOnline = forceOnline;
                comm._timeout = timeout;

                // Null tags become an empty array so the parser always receives one.
                if (tags == null)
                    tags = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);

                if (comm != null)
                {
                    // With burst mode on, the shared controller sets burst mode to 0. With
                    // autoPoll on, it sets poll mode to 1. bypassCheck is set before each call.
                    if (comm.burstMode)
                    {
                        comm.bypassCheck = true;
                        IDT_Device.SharedController.device_setBurstMode(0, comm.ident);
                    }
                    // Poll mode is changed independently of burst mode, so both calls can run.
                    if (comm.autoPoll)
                    {
                        comm.bypassCheck = true;
                        IDT_Device.SharedController.device_setPollMode(1, comm.ident);
                    }
                }
                // doEvents makes the later send return without a full reply, which the empty-reply
                // check below depends on.
                doEvents = true;
                if (VP3300 || VENDI || KIOSKIII)
                {
                    // The payload is the timeout as one hex byte, then the tags re-encoded by
                    // Common.encodeTags. For example, timeout 30 starts the payload with 0x1E.
                    commandToSend = Common.grsiP2Command(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))), false);
                }
                else if (NEO2)
                {
                    doEvents = true;
                    commandToSend = Common.grsiP2Command(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))), false);
                }
            }
            else if (CM100)
            {
                // CM100 enables the L2 application, then sends 7E0201 and ignores that reply. A
                // failed enable is returned only after 7E0201 has gone out.
                blocking = true;
                RETURN_CODE rtc = ctls_enableL2Application(true);
                byte[] l2resp = null;
                // A blocking 3000 ms send whose reply is discarded.
                comm.processCommand(Common.getByteArray("7E0201"), ref l2resp, true, 3000, false, false, false, false, false, false, false, 0);
                if (rtc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rtc;
                // Waits 200 ms after those two commands before the start command is built.
                Common.pause(200);
                comm._forceOnline = forceOnline;
                comm._timeout = timeout;

                if (tags == null)
                    tags = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);

                // The tags are encoded with encodeTags2Byte behind the fixed prefix 7E6000FF00.
                commandToSend = Common.getByteArray("7E6000FF00" + Common.getHexStringFromBytes(Common.encodeTags2Byte(d)));
            }

            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // Both branches send non-blocking-unless-CM100 with a 500 ms timeout, and each returns
            // RETURN_CODE_FAILED if no command was built.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                if (commandToSend.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
                rt = comm.processCommand(commandToSend, ref response, blocking, 500, doEvents, false, false, false, false, false, false, 0);
            }
            else
            {
                if (commandToSend.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
                rt = comm.processCommand(commandToSend, ref response, blocking, 500, doEvents, false, false, false, false, false, false, 0);
            }

            // A successful send with doEvents and no reply bytes is taken as the transaction now
            // running. emvEvent is set and success is returned.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && doEvents) // check response
            {
                if (response == null || response.Length == 0)  // possibly an EMV event
                {
                    comm.emvEvent = true;
                    return rt;
                }
            }

            // Replies longer than 100 bytes are passed straight to comm.parse as received data,
            // and success is returned.
            if (response != null && response.Length > 100)
            {
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), response);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // CM100 replies are decoded with the same ACK and 0x15 rules as
            // ctls_enableL2Application.
            if (CM100)
            {
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rt;

                if (response[0] != 0x06) // wasn't acknowledged
                {
                    if (response.Length == 3 || response.Length == 6)
                    {
                        if (response[0] == 0x15)
                        {
                            return (RETURN_CODE)((response[1] << 8) + response[2]);
                        }
                    }
                    if (response.Length == 2 && response[0] == 0x15)
                    {
                        return (RETURN_CODE)(0xBB00 | response[1]);
                    }
                    return RETURN_CODE.RETURN_CODE_FAILED; // something else happened
                }
            }
            else if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // For these families a disconnect result is turned into success.
                if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    // With header byte 8 equal to 0x32 the status is at index 11.
                    if (response.Length > 11 && response[11] != 0x00 && response[8] == 0x32)
                    {
                        // Status 0x23 has the reply parsed and returns success.
                        if (response[11] == 0x23)
                        {
                            if (comm != null)
                            {
                                comm.parse.processReceivedData(comm.getDeviceType(), response);
                            }
                            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                        else
                        {
                            // Any other non-zero status clears emvEvent and is mapped to an error.
                            if (comm != null)
                                comm.emvEvent = false;
                            return Common.getIDGError(response[9], response[11], 0x00);// start failed
                        }
                    }
                    else if (response.Length > 12 && response[12] != 0x00)
                    {
                        // With the extended header the status is at index 12, and any non-zero
                        // value there is mapped to an error without the 0x23 case.
                        if (response[8] == 0x33 || response[8] == 0x34)
                            return Common.getIDGError(response[9], response[12], 0x00);// start failed
                    }
                }
            }

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;

            // Every path that reaches here marks comm as in a transaction.
            comm.emvEvent = true;
            return rt;

        }

        public RETURN_CODE ctls_activateTransactionKIII(int timeout, byte[] tags, Boolean forceOnline)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            bool blocking = false;

            // The timeout argument is always replaced by 200, so the caller's value has no effect.
            timeout = 200;
            // Only KIOSKIII builds a command. Any other device returns RETURN_CODE_FAILED at the
            // length check.
            if (KIOSKIII)
            {
                if (tags == null)
                    tags = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);

                // Burst and poll settings are adjusted on Profile.KioskIIIComm, not on this
                // instance's comm.
                MilaRexComm c = Profile.KioskIIIComm;
                if (c != null)
                {
                    if (c.burstMode)
                    {
                        c.bypassCheck = true;
                        IDT_Device.SharedController.device_setBurstMode(0, c.ident);
                    }
                    if (c.autoPoll)
                    {
                        c.bypassCheck = true;
                        IDT_Device.SharedController.device_setPollMode(1, c.ident);
                    }
                }

                // Built with grsiP2CommandKIII. The payload is timeout byte 0xC8 followed by the
                // encoded tags.
                commandToSend = Common.grsiP2CommandKIII(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))));
            }

            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // Sent through the static MilaRexComm.sendCommandKIII, non-blocking with 500 ms,
            // rather than through comm.
            rt = MilaRexComm.sendCommandKIII(commandToSend, ref response, blocking, 500);


            // Long replies are parsed through this instance's comm, even though the command went
            // out on the KIII path.
            if (response != null && response.Length > 100)
            {
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), response);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // A disconnect result counts as success, the same as in ctls_activateTransaction.
            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else
            {
                // Status at 11 (header byte 0x32) or at 12 (extended header) is mapped to an
                // error. There is no 0x23 special case here.
                if (response.Length > 11 && response[11] != 0x00 && response[8] == 0x32)
                {
                    return Common.getIDGError(response[9], response[11], 0x00);// start failed
                }
                else if (response.Length > 12 && response[12] != 0x00)
                {
                    if (response[8] == 0x33 || response[8] == 0x34)
                        return Common.getIDGError(response[9], response[12], 0x00);// start failed
                }
            }

            return rt;

        }

        public RETURN_CODE ctls_startTransaction(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, Boolean forceOnline, bool isFastEMV = false)
        {

            // Amounts must lie between 0 and 9,999,999,999.99, and timeout between 0 and 255.
            if (amount < 0 || amount > 9999999999.99)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (amtOther < 0 || amtOther > 9999999999.99)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // timeout becomes a single hex byte in the payload, which is why it is capped at 255.
            if (timeout < 0 || timeout > 255)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            bool blocking = false;

            // The fast EMV setting is stored before the VP8800 branch, so every family gets it.
            comm.setFastEMV(isFastEMV);
            // Callbacks on comm are cleared before any device is contacted.
            comm.clearAllCallbacks();

            // VP8800 hands the raw amounts, exponent and type to the shared controller and returns
            // its result.
            if (VP8800)
            {
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);
                // forceOnline is expressed for VP8800 by adding DFEE0D with value 01 to the tags.
                if (forceOnline)
                    d.Add("DFEE0D", "01");
                comm.bypassCheck = true;
                return IDT_Device.SharedController.device_startTransaction(amount, amtOther, exponent, type, timeout, Common.encodeTags(d), new byte[] { 0x01, 0x00, 0x00, 0x00 }, isFastEMV, 0, comm.ident);
            }

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            bool doEvents = false;

            // These families fill in any missing amount, exponent and type tags before building
            // the 0x02/0x40 payload.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                comm._forceOnline = forceOnline;
                comm._timeout = timeout;

                if (tags == null)
                    tags = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);
                string tmp;
                // The exponent comes from the argument unless tag 5F36 is present. When absent, it
                // is written as two hex digits, so 2 becomes 02.
                if (!d.TryGetValue("5F36", out tmp))
                {
                    d.Add("5F36", exponent.ToString("X2"));
                }
                else
                {
                    // A supplied 5F36 value is parsed as decimal and overrides the argument, so
                    // "02" gives 2. A non-decimal value such as 0A makes Convert.ToInt32 throw.
                    exponent = Convert.ToInt32(d["5F36"]);
                }

                char[] separator = { '.' };
                // 9F02 is built from the amount only when the caller did not supply it.
                if (!d.TryGetValue("9F02", out tmp))
                {
                    // The amount is printed with the invariant culture so the split is always on
                    // '.'.
                    string[] s = Common.Split(amount.ToString(System.Globalization.CultureInfo.InvariantCulture), separator[0]);
                    char[] strDec = Array.Empty<char>();
                    if (s.Length == 2)
                        strDec = s[1].ToCharArray();
                    // tmpDec holds exactly exponent digits. Fractional digits are copied in, and
                    // any extra are truncated or any missing are padded with zeros.
                    char[] tmpDec = new char[exponent];
                    char[] strNum = s[0].ToCharArray();

                    for (Int32 j = 0; j < exponent; j++)
                        tmpDec[j] = '0';
                    int decLen = tmpDec.Length;
                    // Only as many fractional digits as fit are copied. For example, 1.239 at
                    // exponent 2 keeps 23.
                    if (strDec.Length < decLen)
                        decLen = strDec.Length;
                    for (Int32 j = 0; j < decLen; j++)
                        tmpDec[j] = strDec[j];

                    // final is twelve '0' characters, and the integer digits are right-aligned
                    // just before the exponent digits.
                    char[] final = new char[12];
                    for (Int32 j = 0; j < final.Length; j++)
                        final[j] = '0';
                    int j2 = 0;
                    // Worked case: 12.5 at exponent 2 gives integer "12" and decimals "50". They
                    // are placed at positions 8-9 and 10-11, producing 000000001250.
                    for (Int32 j = 12 - strNum.Length - tmpDec.Length; j < (12 - strNum.Length - tmpDec.Length) + strNum.Length; j++)
                        final[j] = strNum[j2++];
                    j2 = 0;
                    // The exponent digits fill the last positions. Ten integer digits plus two
                    // exponent digits use all twelve.
                    for (Int32 j = 12 - tmpDec.Length; j < (12 - tmpDec.Length) + tmpDec.Length; j++)
                        final[j] = tmpDec[j2++];

                    d.Add("9F02", (new String(final)));
                }

                // The other amount is formatted into 9F03 the same way. For example, 0 at exponent
                // 2 gives 000000000000.
                Boolean sAmtOther = !d.TryGetValue("9F03", out tmp);
                if (sAmtOther)
                {
                    string[] s = Common.Split(amtOther.ToString(System.Globalization.CultureInfo.InvariantCulture), separator[0]);
                    char[] strDec = Array.Empty<char>();
                    if (s.Length == 2)
                        strDec = s[1].ToCharArray();
                    char[] tmpDec = new char[exponent];
                    char[] strNum = s[0].ToCharArray();

                    for (Int32 j = 0; j < exponent; j++)
                        tmpDec[j] = '0';
                    int decLen = tmpDec.Length;
                    if (strDec.Length < decLen)
                        decLen = strDec.Length;
                    for (Int32 j = 0; j < decLen; j++)
                        tmpDec[j] = strDec[j];

                    char[] final = new char[12];
                    for (Int32 j = 0; j < final.Length; j++)
                        final[j] = '0';
                    int j2 = 0;
                    for (Int32 j = 12 - strNum.Length - tmpDec.Length; j < (12 - strNum.Length - tmpDec.Length) + strNum.Length; j++)
                        final[j] = strNum[j2++];
                    j2 = 0;
                    for (Int32 j = 12 - tmpDec.Length; j < (12 - tmpDec.Length) + tmpDec.Length; j++)
                        final[j] = tmpDec[j2++];

                    d.Add("9F03", (new String(final)));
                }

                // The transaction type goes into 9C as two hex digits unless the caller set 9C.
                if (!d.TryGetValue("9C", out tmp))
                {
                    d.Add("9C", type.ToString("X2"));
                }

                // doEvents is set for every family in this branch, so an empty successful reply is
                // treated as the transaction running.
                doEvents = true;

                if (VP3300 || VENDI || KIOSKIII)
                {
                    commandToSend = Common.grsiP2Command(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))), false);
                }
                else if (NEO2)
                {
                    doEvents = true;

                    commandToSend = Common.grsiP2Command(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))), false);
                }
            }
            else if (CM100)
            {
                // CM100 uses the same L2 enable, 7E0201 and 200 ms pause sequence as
                // ctls_activateTransaction.
                blocking = true;
                RETURN_CODE rtc = ctls_enableL2Application(true);
                byte[] l2resp = null;
                comm.processCommand(Common.getByteArray("7E0201"), ref l2resp, true, 3000, false, false, false, false, false, false, false, 0);
                if (rtc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    return rtc;
                Common.pause(200);
                comm._forceOnline = forceOnline;
                comm._timeout = timeout;

                if (tags == null)
                    tags = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);
                string tmp;

                if (!d.TryGetValue("9F02", out tmp))
                {
                    // CM100 always scales by 100, whatever the exponent. For example, 12.5 becomes
                    // 1250 and then 000000001250.
                    long t = (long)Math.Round(amount * 100);
                    d.Add("9F02", t.ToString("D12"));
                }
                if (!d.TryGetValue("9F03", out tmp))
                {
                    long t = (long)Math.Round(amtOther * 100);
                    d.Add("9F03", t.ToString("D12"));
                }
                if (!d.TryGetValue("9C", out tmp))
                {
                    d.Add("9C", type.ToString("X2"));
                }
                // The local clock supplies 9A as yyMMdd and 9F21 as HHmmss when the caller gave
                // neither.
                string dateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                if (!d.TryGetValue("9A", out tmp))
                {
                    // Characters 2-7 of yyyyMMddHHmmss are the two-digit year, month and day.
                    d.Add("9A", dateTime.Substring(2, 6));
                }
                if (!d.TryGetValue("9F21", out tmp))
                {
                    d.Add("9F21", dateTime.Substring(8, 6));
                }

                // The same 7E6000FF00 prefix and encodeTags2Byte encoding as the CM100 activate
                // path.
                commandToSend = Common.getByteArray("7E6000FF00" + Common.getHexStringFromBytes(Common.encodeTags2Byte(d)));
            }

            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                if (commandToSend.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
                // emvEvent is raised before sending, and the failure paths below clear it.
                if (comm != null)
                {
                    comm.emvEvent = true;
                }

                // VP3300 sends with the sixth processCommand argument set and doEvents off, then
                // returns right after the send without inspecting any reply.
                if (VP3300)
                {
                    rt = comm.processCommand(commandToSend, ref response, blocking, 200, false, true, false, false, false, false, false, 0);
                    if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        comm.emvEvent = false;
                        return rt;
                    }
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

                // The other families send non-blocking with 200 ms and doEvents.
                rt = comm.processCommand(commandToSend, ref response, blocking, 200, doEvents, false, false, false, false, false, false, 0);

            }
            else
            {
                if (commandToSend.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
                // CM100 is sent blocking with 3000 ms.
                rt = comm.processCommand(commandToSend, ref response, blocking, 3000, false, false, false, false, false, false, false, 0);

            }

            // A successful send with doEvents and no reply bytes counts as the transaction
            // running.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && doEvents) // check response
            {
                if (response == null || response.Length == 0)  // possibly an EMV event
                {
                    if (comm != null)
                    {
                        comm.emvEvent = true;
                    }
                    return rt;
                }
            }

            // Replies over 100 bytes are parsed at once as received data.
            if (response != null && response.Length > 100)
            {
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), response);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // CM100 ACK and 0x15 decoding matches ctls_enableL2Application, and emvEvent is
            // cleared on any failure.
            if (CM100)
            {
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (comm != null)
                        comm.emvEvent = false;
                    return rt;
                }

                if (response[0] != 0x06) // wasn't acknowledged
                {
                    if (response.Length == 3 || response.Length == 6)
                    {
                        if (response[0] == 0x15)
                        {
                            return (RETURN_CODE)((response[1] << 8) + response[2]);
                        }
                    }
                    if (response.Length == 2 && response[0] == 0x15)
                    {
                        return (RETURN_CODE)(0xBB00 | response[1]);
                    }
                    if (comm != null)
                        comm.emvEvent = false;
                    return RETURN_CODE.RETURN_CODE_FAILED; // something else happened
                }
            }
            else if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI)
            {
                // A disconnect result counts as success for these families.
                if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
                {
                    rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    // With header byte 8 equal to 0x32, status 0x23 at index 11 has the reply
                    // parsed as success. Any other non-zero status clears emvEvent and maps to an
                    // error.
                    if (response.Length > 11 && response[11] != 0x00 && response[8] == 0x32)
                    {
                        if (response[11] == 0x23)
                        {
                            if (comm != null)
                            {
                                comm.parse.processReceivedData(comm.getDeviceType(), response);
                            }
                            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                        else
                        {
                            if (comm != null)
                                comm.emvEvent = false;
                            return Common.getIDGError(response[9], response[11], 0x00);// start failed
                        }
                    }
                    else if (response.Length > 12 && response[12] != 0x00)
                    {
                        // Unlike ctls_activateTransaction, the extended-header case also treats
                        // status 0x23, at index 12, as success.
                        if (response[8] == 0x33 || response[8] == 0x34)
                        {
                            // 0x23 at index 12 has the reply parsed and returns success, just as
                            // at index 11.
                            if (response[12] == 0x23)
                            {
                                if (comm != null)
                                {
                                    comm.parse.processReceivedData(comm.getDeviceType(), response);
                                }
                                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                            }
                            else
                            {
                                if (comm != null)
                                    comm.emvEvent = false;
                                return Common.getIDGError(response[9], response[12], 0x00);// start failed
                            }
                        }
                    }
                }
            }

            // Any remaining failure clears emvEvent before it is returned.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                if (comm != null)
                    comm.emvEvent = false;
                return rt;
            }

            // Successful paths end with emvEvent set.
            if (comm != null)
                comm.emvEvent = true;
            return rt;

        }

        public RETURN_CODE ctls_startTransactionKIII(double amount, double amtOther, int exponent, int type, int timeout, byte[] tags, Boolean forceOnline)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            bool blocking = false;
            // The timeout argument is always replaced by 200.
            timeout = 200;
            if (KIOSKIII)
            {
                if (tags == null)
                    tags = Array.Empty<byte>();
                Dictionary<string, string> d = Common.processTLVUnencrypted(tags);

                string tmp;
                // Missing amount, type, date and time tags are filled in the same way as in the
                // CM100 path, except for how amounts are scaled.
                if (!d.TryGetValue("9F02", out tmp))
                {
                    // Amounts are scaled by ten to the power of exponent. For example, 12.5 at
                    // exponent 2 gives 1250, then 000000001250.
                    long t2 = (long)Math.Round(amount * (Math.Pow(10, exponent)));
                    d.Add("9F02", t2.ToString("D12"));
                }
                if (!d.TryGetValue("9F03", out tmp))
                {
                    long t2 = (long)Math.Round(amtOther * (Math.Pow(10, exponent)));
                    d.Add("9F03", t2.ToString("D12"));
                }
                if (!d.TryGetValue("9C", out tmp))
                {
                    d.Add("9C", type.ToString("X2"));
                }
                // Date and time come from the local clock as yyMMdd and HHmmss when they are
                // absent.
                string dateTime = DateTime.Now.ToString("yyyyMMddHHmmss");
                if (!d.TryGetValue("9A", out tmp))
                {
                    d.Add("9A", dateTime.Substring(2, 6));
                }
                if (!d.TryGetValue("9F21", out tmp))
                {
                    d.Add("9F21", dateTime.Substring(8, 6));
                }


                // Burst and poll settings are changed on Profile.KioskIIIComm.
                MilaRexComm c = Profile.KioskIIIComm;
                if (c != null)
                {
                    if (c.burstMode)
                    {
                        c.bypassCheck = true;
                        IDT_Device.SharedController.device_setBurstMode(0, c.ident);
                    }
                    if (c.autoPoll)
                    {
                        c.bypassCheck = true;
                        IDT_Device.SharedController.device_setPollMode(1, c.ident);
                    }
                }

                // The payload is timeout byte 0xC8 followed by the encoded tags, built with
                // grsiP2CommandKIII.
                commandToSend = Common.grsiP2CommandKIII(0x02, 0x40, Common.getByteArray(timeout.ToString("X2") + Common.getHexStringFromBytes(Common.encodeTags(d))));
            }

            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            // Sent through the static MilaRexComm.sendCommandKIII, non-blocking with 500 ms.
            rt = MilaRexComm.sendCommandKIII(commandToSend, ref response, blocking, 500);


            // Long replies are parsed through this instance's comm and return success.
            if (response != null && response.Length > 100)
            {
                if (comm != null)
                {
                    comm.emvEvent = true;
                    comm.parse.processReceivedData(comm.getDeviceType(), response);
                }
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // A disconnect result counts as success.
            if (rt == RETURN_CODE.RETURN_CODE_ERR_DISCONNECT)
            {
                rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else
            {
                // Status at 11 or 12 maps to an error, with no 0x23 special case.
                if (response.Length > 11 && response[11] != 0x00 && response[8] == 0x32)
                {
                    return Common.getIDGError(response[9], response[11], 0x00);// start failed
                }
                else if (response.Length > 12 && response[12] != 0x00)
                {
                    if (response[8] == 0x33 || response[8] == 0x34)
                        return Common.getIDGError(response[9], response[12], 0x00);// start failed
                }
            }

            return rt;

        }

        // FELICA AUTHENTICATION
        public RETURN_CODE felica_authentication(byte[] key)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // The key must be non-null and exactly 16 bytes.
            if (key == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (key.Length != 16)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // UNIPAYI_V is supported along with the usual families. The key is the whole 0x2C/0x42
            // payload.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                commandToSend = Common.grsiP2Command(0x2c, 0x42, key, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            // The status byte is read without the 12-byte length guard the other checks use.
            if (response != null && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// auth failed

            return rt;

        }

        // FELICA read blocks mac
        public RETURN_CODE felica_readWithMac(int numBlocks, byte[] blockList, ref byte[] blocks)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // numBlocks must be 1 to 3, and blockList must hold 2 to 3 bytes per block. For
            // example, 2 blocks allow 4 to 6 bytes.
            if (numBlocks < 1 || numBlocks > 3 || blockList == null || blockList.Length < numBlocks * 2 || blockList.Length > numBlocks * 3)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                // The payload is 0x06, then the block count, then the block list, so two 2-byte
                // entries give 6 bytes.
                response = new byte[blockList.Length + 2];
                response[0] = 0x06;
                response[1] = (byte)numBlocks;
                Array.Copy(blockList, 0, response, 2, blockList.Length);
                commandToSend = Common.grsiP2Command(0x2c, 0x43, response, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// read failed

            // The length at bytes 12-13 sizes the returned blocks, which are copied from index 14
            // plus isExtHead.
            blocks = new byte[response[13 + isExtHead] + response[12 + isExtHead] * 256];
            Array.Copy(response, 14 + isExtHead, blocks, 0, blocks.Length);

            return rt;
        }

        // FELICA write blocks mac
        public RETURN_CODE felica_writeWithMac(int blockNumber, byte[] block)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (block == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // The block must be exactly 16 bytes.
            if (block.Length != 16)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                // The payload is 0x08, then the block number cast to one byte, then the 16 data
                // bytes: 18 bytes in all.
                response = new byte[block.Length + 2];
                response[0] = 0x08;
                response[1] = (byte)blockNumber;
                Array.Copy(block, 0, response, 2, block.Length);
                commandToSend = Common.grsiP2Command(0x2c, 0x43, response, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// write failed

            return rt;
        }

        // FELICA SendCommand
        public RETURN_CODE felica_SendCommand(byte[] command, ref byte[] response)
        {
            byte[] response2 = new byte[1];
            byte[] commandToSend = new byte[1];
            // Only null is rejected. An empty command is wrapped and sent as is.
            if (command == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                // The caller's bytes are passed through as the 0x2C/0x44 payload.
                commandToSend = Common.grsiP2Command(0x2c, 0x44, command, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response2, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response2.Length == 1 && response2[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response2 != null && response2.Length > 8)
            {
                if (response2[8] == 0x33 || response2[8] == 0x34)
                    isExtHead = 1;
            }

            if (response2 != null && response2[11 + isExtHead] != 0x00)
                return Common.getIDGError(response2[9], response2[11 + isExtHead], 0x00);// failed

            // The output holds the reply payload, sized by bytes 12-13.
            response = new byte[response2[13 + isExtHead] + response2[12 + isExtHead] * 256];
            Array.Copy(response2, 14 + isExtHead, response, 0, response.Length);

            return rt;
        }

        // FELICA read blocks
        public RETURN_CODE felica_read(byte[] serviceCode, int numBlocks, byte[] blockList, ref byte[] blocks)
        {
            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            if (blockList == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // Block lists of 2, 3, 4, 6, 8, 9 or 12 bytes pass this first filter.
            if (blockList.Length != 2 && blockList.Length != 4 && blockList.Length != 6 && blockList.Length != 8
               && blockList.Length != 3 && blockList.Length != 6 && blockList.Length != 9 && blockList.Length != 12)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (serviceCode == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (serviceCode.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // numBlocks must be 1 to 4 with 2 to 3 list bytes per block. serviceCode must have a
            // positive even length, one 2-byte code per service.
            if (numBlocks < 1 || numBlocks > 4 || blockList == null || blockList.Length < numBlocks * 2 || blockList.Length > numBlocks * 3 ||
               serviceCode == null || serviceCode.Length < 2 || serviceCode.Length % 2 != 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // Each service code is two bytes, so a 4-byte serviceCode counts as 2 services.
            int numberOfServices = serviceCode.Length / 2;
            // The payload is 0x06, the service count, the codes, the block count and the list. For
            // example, one service with one 2-byte list entry gives 7 bytes.
            response = new byte[serviceCode.Length + blockList.Length + 3];
            response[0] = 0x06;
            response[1] = (byte)numberOfServices;
            Array.Copy(serviceCode, 0, response, 2, serviceCode.Length);
            // The block count sits right after the last service code.
            response[serviceCode.Length + 2] = (byte)numBlocks;
            Array.Copy(blockList, 0, response, serviceCode.Length + 3, blockList.Length);

            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                commandToSend = Common.grsiP2Command(0x2c, 0x41, response, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// read failed

            // The returned blocks are the reply payload, sized by bytes 12-13.
            blocks = new byte[response[13 + isExtHead] + response[12 + isExtHead] * 256];
            Array.Copy(response, 14 + isExtHead, blocks, 0, blocks.Length);

            return rt;
        }

        // FELICA write blocks
        public RETURN_CODE felica_write(byte[] serviceCode, int blockCount, byte[] blockList, byte[] blockData, ref byte[] statusFlag)
        {

            byte[] response = new byte[1];
            byte[] commandToSend = new byte[1];
            // blockCount must be 1 to 255, with 2 to 4 list bytes per block and exactly 16 data
            // bytes per block. serviceCode must be even and at least 2 bytes.
            if (blockCount < 1 || blockCount > 255 || blockList == null || blockList.Length < blockCount * 2 || blockList.Length > blockCount * 4
               || blockData == null || blockData.Length != 16 * blockCount || serviceCode == null || serviceCode.Length < 2 || serviceCode.Length % 2 != 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            int numberOfServices = serviceCode.Length / 2;
            // The layout matches felica_read but starts with 0x08 and ends with the block data.
            // For example, one service and one block with a 2-byte list give 2+2+3+16 = 23 bytes.
            response = new byte[serviceCode.Length + blockList.Length + 3 + blockData.Length];
            response[0] = 0x08;
            response[1] = (byte)numberOfServices;
            Array.Copy(serviceCode, 0, response, 2, serviceCode.Length);
            // The block count follows the service codes, just as in the read payload.
            response[serviceCode.Length + 2] = (byte)blockCount;
            Array.Copy(blockList, 0, response, serviceCode.Length + 3, blockList.Length);
            // The data bytes are appended after the block list.
            Array.Copy(blockData, 0, response, serviceCode.Length + 3 + blockList.Length, blockData.Length);

            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                commandToSend = Common.grsiP2Command(0x2c, 0x41, response, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response.Length == 1 && response[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                    isExtHead = 1;
            }

            if (response != null && response[11 + isExtHead] != 0x00)
                return Common.getIDGError(response[9], response[11 + isExtHead], 0x00);// write failed

            // statusFlag receives the reply payload, sized by bytes 12-13.
            statusFlag = new byte[response[13 + isExtHead] + response[12 + isExtHead] * 256];
            Array.Copy(response, 14 + isExtHead, statusFlag, 0, statusFlag.Length);

            return rt;
        }

        // nfcCommand
        public RETURN_CODE ctls_nfcCommand(byte[] nfcCmdPkt, ref byte[] response)
        {
            byte[] response2 = new byte[1];
            byte[] commandToSend = new byte[1];
            int timeout = 3000;
            // Null or empty packets are rejected. The default wait is 3000 ms.
            if (nfcCmdPkt == null || nfcCmdPkt.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            // A 2-byte packet starting with 0xFF sets the wait to the second byte plus 5 seconds.
            // For example, FF 0A waits 15000 ms.
            if (nfcCmdPkt.Length == 2 && nfcCmdPkt[0] == 0xFF)
            {
                timeout = (nfcCmdPkt[1] + 5) * 1000;
            }

            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                // The packet is passed unchanged as the 0x2C/0x40 payload.
                commandToSend = Common.grsiP2Command(0x2c, 0x40, nfcCmdPkt, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response2, true, timeout, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response2.Length == 1 && response2[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response2 != null && response2.Length > 8)
            {
                if (response2[8] == 0x33 || response2[8] == 0x34)
                    isExtHead = 1;
            }

            if (response2 != null && response2[11 + isExtHead] != 0x00)
                return Common.getIDGError(response2[9], response2[11 + isExtHead], 0x00);// failed

            // The output is the reply payload, sized by bytes 12-13 and copied from index 14 plus
            // isExtHead.
            response = new byte[response2[13 + isExtHead] + response2[12 + isExtHead] * 256];
            Array.Copy(response2, 14 + isExtHead, response, 0, response.Length);

            return rt;
        }

        // felica request service
        public RETURN_CODE felica_requestService(byte[] nodeCode, ref byte[] response)
        {
            byte[] response2 = new byte[1];
            byte[] commandToSend = new byte[1];
            if (nodeCode == null)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (nodeCode.Length == 0)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // The payload is 0x02, 0x01, then nodeCode. For example, a 2-byte node code gives a
            // 4-byte payload.
            response2 = new byte[nodeCode.Length + 2];
            response2[0] = 0x02;
            response2[1] = 0x01;
            Array.Copy(nodeCode, 0, response2, 2, nodeCode.Length);

            // It uses the same 0x2C/0x41 pair as felica_read and felica_write, told apart by the
            // payload's first byte.
            if (VP8800 || VP3300 || NEO2 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
            {
                commandToSend = Common.grsiP2Command(0x2c, 0x41, response2, false);
            }

            if (commandToSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_FAILED;
            RETURN_CODE rt = comm.processCommand(commandToSend, ref response2, true, 3000, false, false, false, false, false, false, false, 0);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                return rt;
            if (response2.Length == 1 && response2[0] == 0x00)
                return RETURN_CODE.RETURN_CODE_ERR_DISCONNECT;

            int isExtHead = 0;
            if (response2 != null && response2.Length > 8)
            {
                if (response2[8] == 0x33 || response2[8] == 0x34)
                    isExtHead = 1;
            }

            if (response2 != null && response2[11 + isExtHead] != 0x00)
                return Common.getIDGError(response2[9], response2[11 + isExtHead], 0x00);// failed

            // The output is the reply payload, sized by the length at bytes 12-13.
            response = new byte[response2[13 + isExtHead] + response2[12 + isExtHead] * 256];
            Array.Copy(response2, 14 + isExtHead, response, 0, response.Length);

            return rt;


        }
        #endregion

    }
}
