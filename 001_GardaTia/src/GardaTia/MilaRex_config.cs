/*
 * Configures and queries card readers. For each setting it builds a model-specific command, sends
 * it over the shared MilaRexComm connection, and decodes the reply into ref parameters and a
 * RETURN_CODE. Each method tests private model properties, which read comm.getDeviceType() from a
 * lazily fetched connection, and picks either a legacy hex command or a framed command from
 * Common.grsiP2Command. Where the method sends to the reader and no model matches, the one-byte
 * placeholder request stays in place and RETURN_CODE_UNSUPPORTED_COMMAND is returned before
 * anything is sent. Legacy replies start with 0x06 on success, or with 0x15 followed by a two-byte
 * code. Framed replies carry a status byte at offset 11 and a big-endian payload length at offsets
 * 12-13, with data from offset 14; these offsets shift by one when byte 8 is 0x33 or 0x34. Some
 * calls write back into comm or IDT_Device, such as the cached serial number, the MSR encryption
 * flag, calcNextNGA and the LED and beeper control flags.
 */
namespace GardaTia;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

/// <summary>
/// One instance serves the reader named by the ident given to the constructor, and every command
/// goes through the comm property rather than through _comm directly, so a missing connection is
/// looked up again on each access.
/// </summary>
public class MilaRex_config
{
    /// <summary>
    /// Cached connection. It may hold a placeholder flagged uninitialized, which the comm getter
    /// replaces through Profile.getComm on its next read.
    /// </summary>
    private MilaRexComm _comm;

    /// <summary>
    /// Key handed to Profile.getComm to find this reader's connection.
    /// </summary>
    private string _ident;

    public MilaRex_config(string ident) => _ident = ident;

    /// <summary>
    /// Never returns null: it keeps a cached connection that is initialized, otherwise asks
    /// Profile.getComm, and if that yields nothing it builds a new MilaRexComm marked
    /// uninitialized. The setter stores whatever it is given, and a null or uninitialized value is
    /// replaced on the next read.
    /// </summary>
    public MilaRexComm comm
    {
        get
        {
            // An uninitialized placeholder is not kept for good; every read retries the profile
            // lookup until a real connection is available.
            if (_comm == null || _comm.uninitialized)
                _comm = Profile.getComm(_ident);
            if (_comm == null)
            {
                // The placeholder stops callers from receiving null, and the uninitialized flag
                // set next is what makes the first check in this getter retry the lookup later.
                _comm = new MilaRexComm();
                _comm.uninitialized = true;
            }

            return _comm;
        }

        set { _comm = value; }
    }

    /// <summary>
    /// Each model property below returns false when comm is null and otherwise compares the type
    /// reported by comm.getDeviceType(); methods combine them with || to choose which command
    /// format to build.
    /// </summary>
    private bool SPECTRUMPRO
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO;
        }
    }

    /// <summary>
    /// True for a plain Augusta, and for an Augusta KB reader only while isKB is set and _isQCKB is
    /// 1. In that second case, reading the property sets comm.calcNextNGA, so merely testing
    /// AUGUSTA writes to comm.
    /// </summary>
    private bool AUGUSTA
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            var augusta = comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA;
            if (!augusta && comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB)
            {
                // Both conditions must hold; an Augusta KB reader with _isQCKB other than 1 stays
                // false here and is handled through AUGUSTA_KB instead.
                augusta = comm.isKB && comm._isQCKB == 1;
                if (augusta)
                {
                    comm.calcNextNGA = true;
                }
            }

            return augusta;
        }
    }

    /// <summary>
    /// True only for an Augusta KB reader with isKB set. A reader with _isQCKB equal to 1 therefore
    /// satisfies both this and AUGUSTA.
    /// </summary>
    private bool AUGUSTA_KB
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_AUGUSTA_KB && comm.isKB;
        }
    }

    private bool VP3300
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP3300;
        }
    }

    /// <summary>
    /// A NEO2 reader counts as NEO2 only while neither L100 nor L80 passthrough is enabled. With
    /// either one on, it is reported through L100 or L80 instead, which moves every method onto
    /// that legacy command set.
    /// </summary>
    private bool NEO2
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && !comm.l100PassthroughEnabled()
                                                                            && !comm.l80PassthroughEnabled();
        }
    }

    private bool VP8800
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VP8800;
        }
    }

    private bool UNIPAYI_V
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAYI_V;
        }
    }

    /// <summary>
    /// Also true for any reader whose comm reports isKiosk(), whatever its device type.
    /// </summary>
    private bool KIOSKIII
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.isKiosk() || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_KIOSKIII;
        }
    }

    private bool VENDIII
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDIII;
        }
    }

    private bool VENDI
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_VENDI;
        }
    }

    private bool UNIPAY
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIPAY;
        }
    }

    private bool MINISMARTII
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_MINISMARTII;
        }
    }

    /// <summary>
    /// Covers a real L100 and a NEO2 with L100 passthrough on. Because &amp;&amp; binds tighter
    /// than ||, the passthrough test applies only to the NEO2 comparison.
    /// </summary>
    private bool L100
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L100
                || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l100PassthroughEnabled();
        }
    }

    /// <summary>
    /// Same pattern as L100: a real L80, or a NEO2 whose L80 passthrough is enabled.
    /// </summary>
    private bool L80
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_L80
                || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_NEO2 && comm.l80PassthroughEnabled();
        }
    }

    private bool K100
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_K100;
        }
    }

    private bool CM100
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_CM100;
        }
    }

    /// <summary>
    /// Also true for BTMAG readers, so every method that tests SECUREMAG treats BTMAG the same way.
    /// </summary>
    private bool SECUREMAG
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG
                || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREMAG
                || comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG;
        }
    }

    private bool SECUREKEY
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SECUREKEY;
        }
    }

    private bool SREDKEY2
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2;
        }
    }

    private bool BTPAY
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTPAY;
        }
    }

    private bool BTMAG
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_BTMAG;
        }
    }

    private bool UNIMAG
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG;
        }
    }

    private bool UNIMAG_PRO
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_UNIMAG_PRO;
        }
    }

    private bool TMS
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_TMS;
        }
    }

    private bool IMAG
    {
        get
        {
            if (comm is null)
            {
                return false;
            }

            return comm.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_IMAG;
        }
    }

    /// <summary>
    /// Sends one of three legacy commands or the SPECTRUMPRO request, with a wait argument of 3000,
    /// and decodes the ASCII model text into mNumber. mNumber is written only on paths that reach a
    /// success return.
    /// </summary>
    public RETURN_CODE config_getModelNumber(ref string mNumber)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var numResponse = true;
        // This test and the if/else chain after it are evaluated independently, so a model
        // matching both has buffer overwritten by the later branch. For K100 this first block
        // leaves buffer unchanged and the chain supplies the command.
        if (UNIPAY || MINISMARTII || L100 || L80 || AUGUSTA || SREDKEY2)
        {
            comm.calcNextNGA = true;
            buffer = Common.getByteArray("784620"); //command to get model number
        }

        if (K100)
        {
            comm.calcNextNGA = true;
            buffer = Common.getByteArray("75460A"); //command to get model
        }
        else if (AUGUSTA_KB || SECUREMAG || SECUREKEY)
        {
            numResponse = true;
            buffer = Common.getByteArray("52A2"); //command to get model number
        }
        else if (SPECTRUMPRO)
        {
            buffer = Common.getByteArray("7646210e000800000102030405060702006400");
        }

        // No model matched, so buffer is still the one-byte placeholder and nothing is sent.
        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, numResponse, 3000);

        // A transport-level failure from processCommand is returned unchanged, and mNumber keeps
        // its incoming value.
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (UNIPAY || MINISMARTII || L100 || L80 || K100 || AUGUSTA || SREDKEY2)
        {
            // An ACK reply must start with 0x06 and carry at least one byte after it. A 3- or
            // 6-byte reply starting with 0x15 carries an error code in bytes 1 and 2: for example,
            // 0x15 0x60 0x01 becomes RETURN_CODE value 0x6001. Any other reply is reported as
            // RETURN_CODE_ERR_CMD_RESPONSE.
            if (response[0] != 6 || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // Everything after the ACK byte is taken as the model text, so a reply of 0x06
            // followed by 8 bytes yields an 8-character string.
            var data = new byte[response.Length - 1];
            for (var i = 0; i < response.Length - 1; i++) data[i] = response[i + 1];

            mNumber = Encoding.ASCII.GetString(data);
        }
        else if (AUGUSTA_KB || SECUREMAG || SECUREKEY)
        {
            // These readers send the text with no ACK byte, so the whole reply is decoded. A reply
            // of one byte always falls into the error branch, because its length is below 2.
            if (response.Length > 1) mNumber = Encoding.ASCII.GetString(response);
            else if (response[0] != 6 || response.Length < 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }
        else if (SPECTRUMPRO)
        {
            if (response[0] != 6 || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            //find length of response
            if (response.Length <= 16) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            // The reply is walked as length-prefixed fields. Example: if byte 16 is 4, len becomes
            // 20. If byte 22 is then 3, len becomes 25 and then 27. Byte 27 gives the model
            // length, and the text starts at byte 29.
            var len = 16 + response[16];
            // Each step checks that the next length byte lies inside the reply before reading it.
            if (len + 2 >= response.Length) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            len += 2 + response[len + 2];
            len += 2;
            // Rejects a final length that would run past the end of the reply, so the copy loop
            // below stays in bounds.
            if (len >= response.Length || response[len] > response.Length - len - 2)
                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            var bytes = new byte[response[len]];
            for (var i = 0; i < bytes.Length; i++) bytes[i] = response[i + len + 2];
            mNumber = Encoding.ASCII.GetString(bytes);
        }

        return rCode;
    }

    /// <summary>
    /// Stores a PIN key slot (0-9) on a VP8800 with framed command 81 05. Success is returned
    /// unless the reply's status byte is nonzero. The reply is written back into buffer, replacing
    /// the one-byte slot payload.
    /// </summary>
    public RETURN_CODE config_setPINKeySlot(int slot)
    {
        var response = new byte[1];

        // The range is checked before the device type, so an out-of-range slot returns
        // RETURN_CODE_ERR_INVALID_PARAMETER even on a model that has no such command.
        if (slot < 0 || slot > 9) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var buffer = new byte[] { (byte)slot };

        if (VP8800) response = Common.grsiP2Command(0x81, 0x05, buffer);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        // Framed replies put their status byte at offset 11, but when byte 8 is 0x33 or 0x34 the
        // header is one byte longer, so status and payload move up by one. For example, a reply
        // with 0x34 at offset 8 has its status at offset 12. The same shift is computed in every
        // framed method below.
        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        // A nonzero status is turned into a RETURN_CODE by Common.getIDGError from the command
        // byte at offset 9 and that status byte. Replies of 12 bytes or fewer skip this check and
        // count as success.
        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Reads the PIN key slot from a VP8800 with framed command 81 07. The slot number is the
    /// single byte at offset 14 of the reply.
    /// </summary>
    public RETURN_CODE config_getPINKeySlot(ref int slot)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        if (VP8800) buffer = Common.grsiP2Command(0x81, 0x07);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        // slot is written only after the transport and status checks pass, so on any error the
        // caller's value is left unchanged.
        slot = response[14];
        return rCode;
    }

    /// <summary>
    /// Same exchange as the PIN key slot setter, but with command 81 09 for the data key slot. The
    /// slot is again limited to 0-9.
    /// </summary>
    public RETURN_CODE config_setDataKeySlot(int slot)
    {
        var response = new byte[1];

        if (slot < 0 || slot > 9) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var buffer = new byte[] { (byte)slot };

        if (VP8800) response = Common.grsiP2Command(0x81, 0x09, buffer);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Reads the data key slot with command 81 08. Like the PIN getter, it takes the slot from
    /// offset 14 of the reply.
    /// </summary>
    public RETURN_CODE config_getDataKeySlot(ref int slot)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        if (VP8800) buffer = Common.grsiP2Command(0x81, 0x08);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        slot = response[14];
        return rCode;
    }

    /// <summary>
    /// Asks a VP8800 or SREDKEY2 for the status of all key slots with command 81 0C, using a wait
    /// argument of 6000 instead of the usual default. The whole payload is returned as raw bytes
    /// for the caller to interpret.
    /// </summary>
    public RETURN_CODE config_getStatusKeySlots(ref byte[] keyslots)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        if (VP8800 || SREDKEY2) buffer = Common.grsiP2Command(0x81, 0x0C);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 6000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        // The reply must at least reach the payload start, or keyslots is left untouched and an
        // error is returned.
        if (response == null || response.Length < 14 + tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // The payload length is the big-endian value at offsets 12-13; for example, 0x00 0x0A
        // gives 10. The copy then starts at offset 14 plus the shift.
        var slotsLen = response[12] * 0x100 + response[13];
        // Rejects a length larger than the bytes actually present, so the Array.Copy below cannot
        // read past the reply.
        if (slotsLen > response.Length - 14 - tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        keyslots = new byte[slotsLen];
        Array.Copy(response, 14 + tResponse, keyslots, 0, keyslots.Length);
        return rCode;
    }

    /// <summary>
    /// Reads information about one key slot. Index and slot are validated per model and packed into
    /// a three-byte payload. VP8800 uses command 81 0D and NEO2 uses 81 0B. Other models are sent
    /// nothing and get RETURN_CODE_UNSUPPORTED_COMMAND.
    /// </summary>
    public RETURN_CODE config_getKeySlotInfo(int index, int slot, ref byte[] keyslot)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        if (VP8800)
        {
            //validate index
            if (index != 0x01 && index != 0x02 && index != 0x05 && index != 0x14)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            //validate slot
            if (index == 0x01 || index == 0x02)
            {
                // For indexes 1 and 2 the 0-9 range test runs first, and the next check then
                // narrows the only accepted slot to 0.
                if (slot < 0 || slot > 9) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                //validate keyslot to 0 only once it is known that the index is 1 or 2
                if (slot != 0) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            // VP8800 payload: index, a zero byte, then the slot as a single byte. Indexes 5 and
            // 0x14 accept any slot value, which is truncated to its low byte.
            buffer = new byte[] { (byte)index, 0x00, (byte)slot };
            response = Common.grsiP2Command(0x81, 0x0D, buffer);
        }
        else if (NEO2)
        {
            //validate index
            if (index != 0x01 && index != 0x02 && index != 0x05 && index != 0x14 && index != 0x0A)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

            // NEO2 sends the slot big-endian in two bytes; for example, slot 0x0102 becomes 0x01
            // 0x02. NEO2 also accepts index 0x0A, and its slot range is not checked.
            buffer = new byte[] { (byte)index, (byte)((slot >> 8) & 0xFF), (byte)(slot & 0xFF) };
            response = Common.grsiP2Command(0x81, 0x0B, buffer);
        }

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        // The payload is extracted the same way as in config_getStatusKeySlots: length at offsets
        // 12-13, data from offset 14 plus the shift.
        if (buffer == null || buffer.Length < 14 + tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        var slotLen = buffer[12] * 0x100 + buffer[13];
        if (slotLen > buffer.Length - 14 - tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        keyslot = new byte[slotLen];
        Array.Copy(buffer, 14 + tResponse, keyslot, 0, keyslot.Length);
        return rCode;
    }

    /// <summary>
    /// Sets the Ethernet MAC address on a VP8800 from exactly six raw bytes. The address is sent as
    /// colon-separated upper-case hex text with command D1 16.
    /// </summary>
    public RETURN_CODE config_setEthernetMACAddress(byte[] address)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        if (address == null || address.Length != 6)
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (VP8800)
        {
            // The Substring offsets 0 to 10 assume two hex characters per byte. For example, bytes
            // 00 1A 2B 3C 4D 5E become "00:1A:2B:3C:4D:5E", which is 17 characters.
            var tempStr = Common.getHexStringFromBytes(address).ToUpper();
            var ethMACAddr = $"{tempStr.Substring(0, 2)}:{tempStr.Substring(2, 2)}:{tempStr.Substring(4, 2)}:{tempStr.Substring(6, 2)}:{tempStr.Substring(8, 2)}:{tempStr.Substring(10, 2)}";
            response = Common.grsiP2Command(0xD1, 0x16, Encoding.UTF8.GetBytes(ethMACAddr));
        }

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// The three public MAC getters differ only in the option byte they pass: 0x00 here, 0x01 for
    /// Wi-Fi and 0x02 for BLE.
    /// </summary>
    public RETURN_CODE config_getEthernetMACAddress(ref byte[] address)
    {
        return config_getMACAddress(ref address, 0x00);
    }

    public RETURN_CODE config_getWiFiMACAddress(ref byte[] address)
    {
        return config_getMACAddress(ref address, 0x01);
    }

    public RETURN_CODE config_getBLEMACAddress(ref byte[] address)
    {
        return config_getMACAddress(ref address, 0x02);
    }

    /// <summary>
    /// Shared MAC reader. The option byte is the one-byte payload: VP8800 uses command D1 11 and
    /// answers only for Ethernet, while NEO2 uses D1 1B for all three interfaces. address is
    /// replaced by a new six-byte array only when the reader reports one.
    /// </summary>
    private RETURN_CODE config_getMACAddress(ref byte[] address, byte option)
    {
        //option 0x00-ethernet, 0x01-wifi, 0x02-BLE

        var requestData = new byte[] { option };
        var response = new byte[1];
        var request = new byte[1];
        if (VP8800)
        {
            // A VP8800 asked for Wi-Fi or BLE gets RETURN_CODE_UNSUPPORTED_COMMAND without
            // anything being sent.
            if (option != 0x00) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
            request = Common.grsiP2Command(0xD1, 0x11, requestData);
        }
        else if (NEO2)
        {
            request = Common.grsiP2Command(0xD1, 0x1B, requestData);
        }

        if (request.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(request, ref response, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);
        // A zero at offset 13 means the reader has no address for that interface. Success is
        // returned and address keeps whatever the caller passed in.
        if (response[13] == 0)
        {
            //MAC address not exist
            return rCode;
        }

        address = new byte[6];
        // The six address bytes are taken from the payload start, including the header shift.
        Array.Copy(response, 14 + tResponse, address, 0, 6);
        return rCode;
    }

    /// <summary>
    /// True when every character is '0' through '9'. An empty string returns true, so callers must
    /// check the length separately, as config_setBluetoothParameters does before calling it.
    /// </summary>
    private static bool IsDigitsOnly(string str)
    {
        foreach (var c in str)
            if (c < '0' || c > '9')
                return false;
        return true;
    }

    /// <summary>
    /// Sets the Bluetooth name and pairing password on a NEO2 with framed command 77 81 and a wait
    /// argument of 8000. Passing all three arguments as null selects the default mode, which sends
    /// a null payload.
    /// </summary>
    public RETURN_CODE config_setBluetoothParameters(string name, string oldPW, string newPW)
    {
        var isDefault = false;
        // If only some of the arguments are null, the call is not in default mode and the
        // validation below rejects it.
        if (name == null && oldPW == null && newPW == null) isDefault = true;
        var response = new byte[1];
        var buffer = new byte[1];
        byte[] data = null;
        if (!isDefault)
        {
            // Name length is 1-25 characters, and both passwords must be exactly six digits.
            if (name == null || name.Length == 0 || name.Length > 25)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (oldPW == null || oldPW.Length != 6) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (newPW == null || newPW.Length != 6) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (!IsDigitsOnly(oldPW)) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            if (!IsDigitsOnly(newPW)) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            //name+\0+oldPW+newPW
            data = new byte[13 + name.Length];
            var offset = 0;
            var bytes = Encoding.ASCII.GetBytes(name);
            Array.Copy(bytes, 0, data, offset, bytes.Length);
            offset += bytes.Length;
            data[offset++] = 0x00;
            bytes = Encoding.ASCII.GetBytes(oldPW);
            Array.Copy(bytes, 0, data, offset, bytes.Length);
            offset += bytes.Length;
            bytes = Encoding.ASCII.GetBytes(newPW);
            Array.Copy(bytes, 0, data, offset, bytes.Length);
            offset += bytes.Length;
        }

        // In default mode data is still null here and is passed to grsiP2Command as is.
        if (NEO2) buffer = Common.grsiP2Command(0x77, 0x81, data);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 8000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Switches a VP8800 or NEO2 between DHCP and a static IPv4 setup with command D1 13. The text
    /// fields are sent as NUL-terminated ASCII.
    /// </summary>
    public RETURN_CODE config_setNetworkConfiguration(bool isStatic, string address, string subnet, string gateway, string dns)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        // The default payload "0" plus NUL selects DHCP, and the four address arguments are then
        // ignored.
        var data = "0" + '\0';
        if (isStatic)
        {
            if (address == null) address = "";
            if (subnet == null) subnet = "";
            if (gateway == null) gateway = "";
            if (dns == null) dns = "";
            // Static payload: "1", then address, subnet, gateway and dns, each followed by a NUL.
            // A null field was turned into an empty string above, so it shows up as two NULs in a
            // row.
            data = "1" + '\0' + address + '\0' + subnet + '\0' + gateway + '\0' + dns + '\0';
        }

        if (VP8800 || NEO2) buffer = Common.grsiP2Command(0xD1, 0x13, Encoding.ASCII.GetBytes(data));

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 8000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Sends a NEO2 Wi-Fi setup with command D1 17. The payload is the mode digit followed by
    /// NUL-terminated text fields, and dns is included only when remote connection details are
    /// given.
    /// </summary>
    public RETURN_CODE config_setWifiConfigNEO3(int mode, string ssid, string password, string address, string subnet,
        string gateway, string dns, string remoteIP = null, string remotePort = null)
    {
        // mode 0-3 is sent as its ASCII digit, so mode 2 becomes the character '2'.
        if (mode < 0 || mode > 3) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        // ssid and password must be 1-32 characters; address, subnet and gateway must be 1-16.
        // These five arguments must not be null, because their Length is read directly. dns,
        // remoteIP and remotePort are not length-checked.
        if (ssid.Length == 0 || ssid.Length > 32 || password.Length == 0 || password.Length > 32
            || address.Length == 0 || address.Length > 16 || subnet.Length == 0 || subnet.Length > 16
            || gateway.Length == 0 || gateway.Length > 16)
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

        var response = new byte[1];
        var buffer = new byte[1];

        var data = "0" + '\0';

        if (remoteIP == null) remoteIP = "";
        if (remotePort == null) remotePort = "";
        // With both remote values empty, the payload stops after gateway and dns is not sent.
        // Otherwise dns, remoteIP and remotePort follow, and a null dns concatenates as an empty
        // field.
        if (remoteIP.Length == 0 && remotePort.Length == 0)
            data = mode.ToString() + '\0' + ssid + '\0' + password + '\0' + address + '\0' + subnet + '\0' + gateway + '\0';
        else
            data = mode.ToString() + '\0' + ssid + '\0' + password + '\0' + address + '\0' + subnet + '\0' + gateway + '\0' +
                   dns + '\0' + remoteIP + '\0' + remotePort + '\0';

        if (NEO2) buffer = Common.grsiP2Command(0xD1, 0x17, Encoding.ASCII.GetBytes(data));

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 8000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Reads a NEO2 Wi-Fi setup with command D1 18 and splits the payload into up to eight
    /// NUL-terminated fields. The fields are assigned in order to ssid, password, address, subnet,
    /// gateway, dns, remoteIP and remotePort.
    /// </summary>
    public RETURN_CODE config_getWifiConfigNEO3(ref int mode, ref string ssid, ref string password, ref string address,
        ref string subnet, ref string gateway, ref string dns, ref string remoteIP, ref string remotePort)
    {
        var buffer = new byte[1];
        var response = new byte[1];

        // The one-byte zero array is passed as the command payload, and processCommand then writes
        // the reply into that same variable.
        if (NEO2) response = Common.grsiP2Command(0xD1, 0x18, buffer);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        // A payload length of zero at offsets 12-13 means no setup is stored. Success is returned
        // and every ref argument is left as passed in.
        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        //No config found
        if (buffer[12] * 0x100 + buffer[13] == 0) return rCode;
        //valid config found

        mode = buffer[14] - 48;
        // The mode digit at offset 14 is converted by subtracting 48, so '3' becomes 3. The first
        // text field begins at offset 16, after the mode byte and its NUL.
        var i = 16; //mode+status+length
        var k = i + 1;
        var settings = new string[8];
        var j = 0;

        // Each pass copies from i up to the next NUL (or the end of the reply) into one field,
        // then moves both indexes past that NUL. The loop stops after eight fields or at the end
        // of the reply.
        while (k < buffer.Length && j < settings.Length)
        {
            while (k < buffer.Length && buffer[k] != 0x00) k++;
            var arr = new byte[k - i];
            Array.Copy(buffer, i, arr, 0, arr.Length);
            k++;
            i = k;
            var sBuilder = new StringBuilder(arr.Length * 2);
            // The bytes are turned into hex text and then back into characters one code at a time.
            // Each byte maps to the character with the same code: for example, 0x41 0x42 becomes
            // "4142" and then "AB".
            foreach (var b in arr) sBuilder.AppendFormat("{0:x2}", b);
            var temp = sBuilder.ToString();
            var response1 = string.Empty;
            for (var f = 0; f < temp.Length; f += 2)
            {
                var eachHex = string.Empty;
                var dec = Convert.ToChar(Convert.ToUInt32(temp.Substring(f, 2), 16)).ToString();
                response1 += dec;
            }

            settings[j] = response1;
            j++;
        }

        // settings always has eight entries, so every assignment below runs. A field the reply did
        // not reach stays null and sets its ref argument to null.
        if (settings.Length > 0) ssid = settings[0];

        if (settings.Length > 1) password = settings[1];

        if (settings.Length > 2) address = settings[2];

        if (settings.Length > 3) subnet = settings[3];

        if (settings.Length > 4) gateway = settings[4];

        if (settings.Length > 5) dns = settings[5];

        if (settings.Length > 6) remoteIP = settings[6];

        if (settings.Length > 7) remotePort = settings[7];

        return rCode;
    }

    /// <summary>
    /// Older NEO2 Wi-Fi setter using the same command D1 17 and the same field limits as
    /// config_setWifiConfigNEO3, but its longer payload adds only remoteIP and remotePort, with no
    /// dns field.
    /// </summary>
    public RETURN_CODE config_setWifiConfig(int mode, string ssid, string password, string address, string subnet,
        string gateway, string remoteIP = null, string remotePort = null)
    {
        if (mode < 0 || mode > 3) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (ssid.Length == 0 || ssid.Length > 32 || password.Length == 0 || password.Length > 32
            || address.Length == 0 || address.Length > 16 || subnet.Length == 0 || subnet.Length > 16
            || gateway.Length == 0 || gateway.Length > 16)
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

        var response = new byte[1];
        var buffer = new byte[1];

        //0+"SSID"+"Password"+"IP"+"SubnetMask"+"Gateway"
        var data = "0" + '\0';

        if (remoteIP == null) remoteIP = "";
        if (remotePort == null) remotePort = "";
        // As in the NEO3 variant, the remote pair is sent only when at least one of the two is
        // non-empty. An empty one is still sent as an empty field between NULs.
        if (remoteIP.Length == 0 && remotePort.Length == 0)
            data = mode.ToString() + '\0' + ssid + '\0' + password + '\0' + address + '\0' + subnet + '\0' + gateway + '\0';
        else
            data = mode.ToString() + '\0' + ssid + '\0' + password + '\0' + address + '\0' + subnet + '\0' + gateway + '\0' +
                   remoteIP + '\0' + remotePort + '\0';

        if (NEO2) buffer = Common.grsiP2Command(0xD1, 0x17, Encoding.ASCII.GetBytes(data));

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 8000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Reads the same D1 18 payload as config_getWifiConfigNEO3, but splits it into seven fields.
    /// The field after gateway is read as remoteIP rather than dns.
    /// </summary>
    public RETURN_CODE config_getWifiConfig(ref int mode, ref string ssid, ref string password, ref string address, ref string subnet, ref string gateway,
       ref string remoteIP, ref string remotePort)
    {
        var buffer = new byte[1];
        var response = new byte[1];

        if (NEO2)
            response = Common.grsiP2Command(0xD1, 0x18, buffer);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        //No config found
        if (buffer[12] * 0x100 + buffer[13] == 0) return rCode;
        //valid config found

        mode = buffer[14] - 48;
        var i = 16; //mode+status+length
        var k = i + 1;     //Skip the first '\0',start second buffer
        var settings = new string[7];
        var j = 0;  //set string index

        // Walks up to seven NUL-terminated fields starting at offset 16, converting each byte to
        // the character with the same code. This is the same loop as in the NEO3 reader.
        while (k < buffer.Length && j < settings.Length)
        {
            while (k < buffer.Length && buffer[k] != 0x00) k++;  //move k to position next '\0'
            var arr = new byte[k - i];  //if i=k, result is an empty byte array
            Array.Copy(buffer, i, arr, 0, arr.Length);
            k++;  //skip '\0'
            i = k; //reset i to the start of next value
            var sBuilder = new StringBuilder(arr.Length * 2);
            foreach (var b in arr) sBuilder.AppendFormat("{0:x2}", b);
            var temp = sBuilder.ToString();
            var response1 = string.Empty;
            for (var f = 0; f < temp.Length; f += 2)
            {
                var eachHex = string.Empty;
                var dec = Convert.ToChar(Convert.ToUInt32(temp.Substring(f, 2), 16)).ToString();
                response1 += dec;
            }

            settings[j] = response1;
            j++;
        }

        // settings has seven entries, so every assignment runs, and any field the reply did not
        // reach arrives as null.
        if (settings.Length > 0) ssid = settings[0];

        if (settings.Length > 1) password = settings[1];

        if (settings.Length > 2) address = settings[2];

        if (settings.Length > 3) subnet = settings[3];

        if (settings.Length > 4) gateway = settings[4];

        if (settings.Length > 5) remoteIP = settings[5];

        if (settings.Length > 6) remotePort = settings[6];

        return rCode;
    }

    /// <summary>
    /// Sets the NEO2 wireless work mode (0-5) with command D1 19, using a wait argument of 8000.
    /// </summary>
    public RETURN_CODE config_setWirelessWorkMode(int mode)
    {
        if (mode < 0 || mode > 5) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var response = new byte[1];
        var buffer = new byte[1];
        // The mode is sent as its ASCII digit followed by a NUL byte; for example, mode 3 becomes
        // 0x33 0x00.
        if (NEO2)
            buffer = Common.grsiP2Command(0xD1, 0x19,
                new[] { (byte)(mode + '0'), (byte)(0)});

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 8000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Reads the work mode with command D1 1A. The digit at offset 14 is converted back by
    /// subtracting 48, without a payload length check.
    /// </summary>
    public RETURN_CODE config_getWirelessWorkMode(ref int mode)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (NEO2) response = Common.grsiP2Command(0xD1, 0x1A, buffer);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        //valid config found
        mode = buffer[14] - 48;
        return rCode;
    }

    /// <summary>
    /// Stores the Ethernet SSL server address and port on a NEO2 with command D2 01. The payload is
    /// the address text followed by four trailing bytes that carry the port.
    /// </summary>
    public RETURN_CODE config_setSSLServerEthernet(string address, int port)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (address == null || address.Length < 7 || address.Length > 16)
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        // A port of 0 is replaced with 1443 before encoding.
        if (port == 0) port = 1443;
        // The four appended NULs form the tail of the payload. The port is written big-endian over
        // the third- and second-to-last of them, leaving a NUL after the address and a NUL at the
        // end. For example, 1443 (0x05A3) is written as 0x05 and 0xA3.
        var data = Common.getByteArrayFromString(address + '\0' + '\0' + '\0' + '\0');
        data[data.Length - 3] = (byte)(port >> 8);
        data[data.Length - 2] = (byte)(port & 0xFF);
        if (NEO2) response = Common.grsiP2Command(0xD2, 0x01, data);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true, 8000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Reads the Ethernet SSL server address and port from a NEO2 with command D2 02. This reverses
    /// the layout written by config_setSSLServerEthernet.
    /// </summary>
    public RETURN_CODE config_getSSLServerEthernet(ref string address, ref int port)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (NEO2) response = Common.grsiP2Command(0xD2, 0x02, buffer);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        //No config found
        if (buffer == null || buffer.Length < 14) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // The payload length at offsets 12-13 includes the four-byte tail. A length of 0 means
        // nothing is stored, and success is returned with address and port unchanged.
        var len = buffer[12] * 0x100 + buffer[13];
        if (len == 0) return rCode;
        //valid config found
        if (len < 4 || len - 4 > buffer.Length - 14) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        var temp = new byte[len - 4];
        Array.Copy(buffer, 14, temp, 0, temp.Length);
        address = Common.EncodeBytesToString(temp);
        // The port is read from the third- and second-to-last bytes of the whole reply, matching
        // where the setter placed it; bytes 0x05 0xA3 give 1443.
        port = (buffer[buffer.Length - 3] * 0x100) + buffer[buffer.Length - 2];

        return rCode;
    }

    /// <summary>
    /// Queries a NEO2 or kiosk reader for the attributes of one DUKPT key slot with command C7 A3.
    /// The request payload is 0x01 followed by the slot number.
    /// </summary>
    public RETURN_CODE config_getDUKPT_DEK_Attribution(byte keyslot, ref byte mode, ref byte outputMode_workingKey,
        ref byte variant_keyUsage)
    {
        var data = new byte[2];
        data[0] = 0x01;
        data[1] = keyslot;
        var response = new byte[1];
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0xA3, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        // The reply overwrites data, which held the request payload.
        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        // The three attribute bytes are read from offsets 14-16 with no payload length check.
        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        //mode 1:AES 0:DUKPT
        mode = data[14];
        //When mode=1:AES enc mode 0:fixed 1:random 2:incremental;When mode=0:DUKPT output mode 1:2TDES 2:3TDES
        outputMode_workingKey = data[15];
        //When keyslot=0:One TDES(DEK)--variant;keyslot =1 to 9:Data Authentication(DAK)--keyUsage
        variant_keyUsage = data[16];
        return rCode;
    }

    /// <summary>
    /// Sends a remote key loading block to a NEO2 or kiosk reader with command 90 24. The reply
    /// supplies the key check bytes, the device nonce and the device HMAC through the ref
    /// arguments.
    /// </summary>
    public RETURN_CODE config_setRKLKeys(short keyNumber, byte[] tr31, byte[] nonce, byte[] hmac, ref byte[] kv,
        ref byte[] nonce_device, ref byte[] hmac_device)
    {
        // The TR-31 block must be non-empty, the nonce exactly 8 bytes and the HMAC exactly 32
        // bytes. Any null array is rejected before the lengths are read.
        if (tr31 == null || nonce == null || hmac == null) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (tr31.Length == 0) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (nonce.Length != 8) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (hmac.Length != 32) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        // Payload layout: the key number big-endian in 2 bytes, then the TR-31 block, the 8-byte
        // nonce and the 32-byte HMAC. Its size is therefore TR-31 length plus 42; for example, a
        // 100-byte block gives 142 bytes.
        var data = new byte[42 + tr31.Length];
        var offset = 0;
        data[0] = (byte)(keyNumber >> 8);
        data[1] = (byte)(keyNumber & 0xFF);
        offset += 2;
        Array.Copy(tr31, 0, data, offset, tr31.Length);
        offset += tr31.Length;
        Array.Copy(nonce, 0, data, offset, 8);
        offset += 8;
        Array.Copy(hmac, 0, data, offset, 32);
        var response = new byte[1];
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0x90, 0x24, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        offset = 14 + tResponse;
        if (data == null || data.Length < 14 + tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // The reply payload length is read with the header shift applied, and it must cover the
        // fixed 40 bytes of nonce plus HMAC.
        var len = data[12 + tResponse] * 0x100 + data[13 + tResponse];
        if (len < 40 || len > data.Length - offset) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // kv gets whatever precedes those 40 bytes. For example, a payload length of 56 yields a
        // 16-byte kv, followed by the 8-byte nonce and the 32-byte HMAC.
        kv = new byte[len - 40];
        Array.Copy(data, offset, kv, 0, kv.Length);
        offset += kv.Length;
        nonce_device = new byte[8];
        Array.Copy(data, offset, nonce_device, 0, 8);
        offset += 8;
        hmac_device = new byte[32];
        Array.Copy(data, offset, hmac_device, 0, 32);
        return rCode;
    }

    //PEK:true;DEK:false
    public RETURN_CODE config_setKeyslot_PEK_DEK(bool isPEK, byte keyslot)
    {
        // Selects which key slot (0-9) a NEO2 or kiosk reader uses for PEK or DEK, with command C7
        // A4. The other role's fields are sent as zeros.
        if (keyslot > 9) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var data = new byte[3];
        // PEK form: 0x01, the slot, 0x00. DEK form: 0x00, 0x01, the slot. In each form the 0x01
        // appears to flag the role being set.
        if (isPEK)
        {
            data[0] = 0x01;
            data[1] = keyslot;
            data[2] = 0x00;
        }
        else
        {
            data[0] = 0x00;
            data[1] = 0x01;
            data[2] = keyslot;
        }

        var response = new byte[1];
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0xA4, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Reads both the PEK and DEK slot selections with command C7 A5.
    /// </summary>
    public RETURN_CODE config_getKeyslot_PEK_DEK(ref byte keyslotPEK, ref byte keyslotDEK)
    {
        // Both outputs start at 255, which is what the caller sees for a role the reader does not
        // report as set, and also on any error return.
        keyslotPEK = 255;
        keyslotDEK = 255;
        var data = new byte[1];
        var response = new byte[1];
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0xA5);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        // Each role is reported as a flag byte followed by its slot: a PEK slot is taken from
        // offset 15 only when offset 14 is 0x01, and a DEK slot from offset 17 only when offset 16
        // is 0x01.
        if (data[14] == 0x01) keyslotPEK = data[15];
        if (data[16] == 0x01) keyslotDEK = data[17];
        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    //keyUsage:When mode=0:keyUsage 0:Encryption 1:Authentication;When mode=1 keyUsage 0:Encryption 1:Data Authentication(DAK);
    //workingKey:0x00:PEK 0x01:DEK 0x02:ICC
    public RETURN_CODE config_setDUKPT_DEK_Attribution_AES(byte keyslot, byte workingKey, byte keyUsage)
    {
        // Marks a key slot as AES DUKPT with command C7 A2. The eight-byte payload is 0x01, the
        // slot, 0x01, workingKey, keyUsage and three zero bytes.
        var data = new byte[8];
        data[0] = 0x01;
        data[1] = keyslot;
        data[2] = 0x01;
        data[3] = workingKey;
        data[4] = keyUsage;
        data[5] = 0x00;
        data[6] = 0x00;
        data[7] = 0x00;
        var response = new byte[1];
        // workingKey above 2 or keyUsage above 1 is rejected after the payload is built but before
        // anything is sent.
        if (workingKey > 2) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (keyUsage > 1) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0xA2, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// TDES counterpart of the AES setter. It uses the same command C7 A2 and layout, but byte 2 is
    /// 0x00, followed by outputMode (0-2) and variant (0-1).
    /// </summary>
    public RETURN_CODE config_setDUKPT_DEK_Attribution_TDES(byte keyslot, byte outputMode, byte variant)
    {
        var data = new byte[8];
        data[0] = 0x01;
        data[1] = keyslot;
        data[2] = 0x00;
        data[3] = outputMode;
        data[4] = variant;
        data[5] = 0x00;
        data[6] = 0x00;
        data[7] = 0x00;
        var response = new byte[1];
        if (outputMode > 2) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (variant > 1) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0xA2, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Sets the DEK variant type (0 or 1) on a NEO2 or kiosk reader with command C7 2F. Values
    /// above 1 are rejected before sending.
    /// </summary>
    public RETURN_CODE config_setDEKVariantType(byte type)
    {
        var data = new[] { type };
        var response = new byte[1];
        if (type > 1) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0x2F, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Reads the DEK variant type with command C7 30. The result is the byte at offset 14 plus the
    /// header shift.
    /// </summary>
    public RETURN_CODE config_getDEKVariantType(ref byte type)
    {
        var data = new byte[1];
        var response = new byte[1];
        // This check reads the caller's incoming value of type before anything is sent, so a
        // starting value above 1 returns RETURN_CODE_ERR_INVALID_PARAMETER.
        if (type > 1) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0xC7, 0x30);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        type = data[14 + tResponse];
        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Checks one DUKPT key with command 81 04 and returns the reply payload as raw bytes in val.
    /// </summary>
    public RETURN_CODE config_checkDUKPTKey(byte keyindex, ref byte[] val)
    {
        var data = new[] { keyindex };
        var response = new byte[1];
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0x81, 0x04, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        if (data == null || data.Length < 14 + tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // The payload length here is the single byte at offset 13 plus the shift, so val holds at
        // most 255 bytes. A length larger than the bytes present is rejected.
        if (data[13 + tResponse] > data.Length - 14 - tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        val = new byte[data[13 + tResponse]];
        Array.Copy(data, 14 + tResponse, val, 0, val.Length);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    // the DUKPT encryption type is the DUKPT key format (C7 32 / C7 33)
    public RETURN_CODE config_getDUKPTEncryptionType(ref byte type)
    {
        // Handled by comm.icc, so the result depends on that object rather than on the model
        // checks in this class.
        return comm.icc.icc_getKeyFormatForICCDUKPT(ref type);
    }

    /// <summary>
    /// Likewise handled by comm.icc, which writes the key format.
    /// </summary>
    public RETURN_CODE config_setDUKPTEncryptionType(byte type)
    {
        return comm.icc.icc_setKeyFormatForICCDUKPT(type);
    }

    /// <summary>
    /// Calls the shared KSN/KCV reader with isKCV false.
    /// </summary>
    public RETURN_CODE config_getDUKPT_KSN(ref byte[] ksn)
    {
        return config_getKSN_KCV(false, ref ksn);
    }

    // no reader here names a salt key
    public RETURN_CODE config_getSalt_KCV(ref byte[] kcv)
    {
        // Returns unsupported without contacting the reader.
        return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;
    }

    //isKCV false:get Key Serial Number true:get Key Check Value
    public RETURN_CODE config_getKSN_KCV(bool isKCV, ref byte[] val)
    {
        // The one-byte payload is 0x00 to request the KSN, or the character 'Q' to request the
        // KCV. Both use command 81 0A on NEO2 and kiosk readers.
        var data = new byte[1];
        if (isKCV) data[0] = (byte)'Q';
        var response = new byte[1];
        if (NEO2 || KIOSKIII) response = Common.grsiP2Command(0x81, 0x0A, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (data != null && data.Length > 8)
        {
            if (data[8] == 0x33 || data[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (data != null && data.Length > 12 && data[11 + tResponse] != 0x00)
            return Common.getIDGError(data[9], data[11 + tResponse]);

        if (data == null || data.Length < 14 + tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // As in config_checkDUKPTKey, the length is one byte at offset 13 plus the shift, and it
        // is checked against the bytes present before copying.
        if (data[13 + tResponse] > data.Length - 14 - tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        val = new byte[data[13 + tResponse]];
        Array.Copy(data, 14 + tResponse, val, 0, val.Length);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Asks a NEO2 to open an SSL connection over Wi-Fi with command D1 1C. The address is sent as
    /// NUL-terminated text, followed by the port and a trailing zero byte.
    /// </summary>
    public RETURN_CODE config_sendSSLRequestWiFi(string address, int port)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (address == null || address.Length < 7 || address.Length > 16)
            return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        // As with the Ethernet setter, the address must be 7-16 characters, and port 0 becomes
        // 1443.
        if (port == 0) port = 1443;

        var tBuffer = Common.getByteArrayFromString(address + '\0');

        // Three bytes are reserved after the address. For port 1443 the tail is 0x05, 0xA3, 0x00,
        // and the copy on the next step fills the front with the address bytes.
        var data = new byte[tBuffer.Length + 3];
        data[data.Length - 1] = 0x00;
        data[data.Length - 2] = (byte)(port & 0xFF);
        data[data.Length - 3] = (byte)(port / 0x100);
        Array.Copy(tBuffer, data, tBuffer.Length);
        if (NEO2) response = Common.grsiP2Command(0xD1, 0x1C, data);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        return rCode;
    }

    /// <summary>
    /// Reads the network setup from a VP8800 or NEO2 with command D1 15, sending a single zero byte
    /// as the payload. It reports DHCP or static mode and up to four address strings.
    /// </summary>
    public RETURN_CODE config_getNetworkConfiguration(ref bool isStatic, ref string address, ref string subnet,
        ref string gateway, ref string dns)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (VP8800 || NEO2)
            buffer = Common.grsiP2Command(0xD1, 0x15, response);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        int tResponse = 0;
        // Replies shorter than 16 bytes are rejected before the header is read. This also guards
        // the read of offset 14 below.
        if (response == null || response.Length < 16) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse]);

        rCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

        // The mode byte at offset 14 is the character '1' (0x31) for static; anything else means
        // DHCP.
        isStatic = response[14] == 0x31;

        // The payload length minus 2 skips the mode byte and its NUL, and the text then starts at
        // offset 16 plus the shift. For example, a payload length of 40 leaves 38 bytes of address
        // text.
        var arrLen = response[12 + tResponse] * 0x100 + response[13 + tResponse] - 2;
        if (arrLen < 0 || arrLen > response.Length - 16 - tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        var arr = new byte[arrLen];
        Array.Copy(response, 16 + tResponse, arr, 0, arr.Length);
        for (var k = 0; k < arr.Length; k++)
        {
            if (arr[k] == 0)
            {
                arr[k] = 0x5E;
            }
        }

        var str = Encoding.UTF8.GetString(arr);

        //Set Network settings (^ separated)
        var SplitChar = new[] { '^' };
        var set = Common.Split(str, SplitChar[0]);
        // Only the parts the split returns are assigned; missing parts leave those ref arguments
        // unchanged.
        if (set.Length > 0) address = set[0];

        if (set.Length > 1) subnet = set[1];

        if (set.Length > 2) gateway = set[2];

        if (set.Length > 3) dns = set[3];

        return rCode;
    }

    /// <summary>
    /// Sets PAN masking on a NEO2 by writing the DFEE1D setting with command 04 00 and a wait
    /// argument of 3000.
    /// </summary>
    public RETURN_CODE config_setMasking(byte prePAN, byte postPAN, byte asciiMask, byte hexMask, bool maskExp)
    {
        // prePAN and postPAN are limited to 0-6 digits, asciiMask to printable characters 32-127
        // and hexMask to 10-15. The < 0 tests on these byte values can never be true.
        if (prePAN < 0 || prePAN > 6) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (postPAN < 0 || postPAN > 6) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (asciiMask < 32 || asciiMask > 127) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (hexMask < 10 || hexMask > 15) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        // The setting is sent as tag DFEE1D, length 05 and five value bytes. The last byte is 0x31
        // by default and 0x30 when maskExp is set.
        var data = new byte[] { 0xDF, 0xEE, 0x1D, 0x05, prePAN, postPAN, asciiMask, hexMask, 0x31 };
        if (maskExp) data[8] = 0x30;
        var response = new byte[1];
        var numResponse = true;
        if (NEO2) response = Common.grsiP2Command(0x04, 0x00, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        // A reply consisting of a single zero byte is reported as RETURN_CODE_NO_DATA_AVAILABLE.
        if (data.Length == 1 && data[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        // Unlike the framed methods above, this status check uses the fixed offset 11 with no
        // header shift.
        if (data[11] != 0x00) return Common.getIDGError(data[9], data[11]);

        return rCode;
    }

    /// <summary>
    /// Reads the masking settings by fetching the settings block with command 03 02 and extracting
    /// tag DFEE1D with Common.getTagData.
    /// </summary>
    public RETURN_CODE config_getMasking(ref byte prePAN, ref byte postPAN, ref byte asciiMask, ref byte hexMask,
        ref bool maskExp)
    {
        var response = new byte[1];
        var data = new byte[1];
        var numResponse = true;
        if (NEO2) data = Common.grsiP2Command(0x03, 0x02);
        if (data.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(data, ref response, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        if (response[11] != 0x00) return Common.getIDGError(response[9], response[11]);

        if (response.Length < 14) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        // The settings block is the payload whose length is stored at offsets 12-13. A length
        // larger than the bytes present is rejected.
        var len = response[12] * 0x100 + response[13];
        if (len > response.Length - 14) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        var tBytes = new byte[len];
        Array.Copy(response, 14, tBytes, 0, len);
        var bytes = Common.getTagData(tBytes, "DFEE1D");
        // A value shorter than five bytes, or a missing tag, makes the outputs fall back to 4 and
        // 4 digits, mask character 0x2A, hex mask 0x0C and maskExp false.
        if (bytes != null && bytes.Length >= 5)
        {
            prePAN = bytes[0];
            postPAN = bytes[1];
            asciiMask = bytes[2];
            hexMask = bytes[3];
            // maskExp is true only for 0x30, matching the byte written by config_setMasking when
            // its maskExp is true.
            maskExp = bytes[4] == 0x30;
        }
        else
        {
            prePAN = 0x04;
            postPAN = 0x04;
            asciiMask = 0x2A;
            hexMask = 0x0C;
            maskExp = false;
        }

        return rCode;
    }

    //0 is no format
    //1 is HID enhanced
    //2 is HID Keyboard
    public RETURN_CODE config_setTrackFormat(byte option)
    {
        // Writes tag DFEE7D with a one-byte value on a NEO2, using the same command 04 00 as
        // config_setMasking.
        if (option < 0 || option > 0x02) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var data = new byte[] { 0xDF, 0xEE, 0x7D, 0x01, option };
        var response = new byte[1];
        var numResponse = true;
        if (NEO2) response = Common.grsiP2Command(0x04, 0x00, data);
        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref data, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (data.Length == 1 && data[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        if (data[11] != 0x00) return Common.getIDGError(data[9], data[11]);

        return rCode;
    }

    /// <summary>
    /// Fetches the settings block with command 03 02 and reads tag DFEE7D.
    /// </summary>
    public RETURN_CODE config_getTrackFormat(ref byte option)
    {
        var response = new byte[1];
        var data = new byte[1];
        var numResponse = true;
        if (NEO2) data = Common.grsiP2Command(0x03, 0x02);
        if (data.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(data, ref response, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;
        // Replies shorter than 16 bytes are rejected up front. As a result the single-zero-byte
        // test that follows can never match.
        if (response == null || response.Length < 16) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;

        if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        if (response[11] != 0x00) return Common.getIDGError(response[9], response[11]);

        var len = response[12] * 0x100 + response[13];
        if (len > response.Length - 14) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        var tBytes = new byte[len];
        Array.Copy(response, 14, tBytes, 0, len);
        var bytes = Common.getTagData(tBytes, "DFEE7D");
        // An empty or missing tag reports 2 rather than an error.
        if (bytes != null && bytes.Length != 0)
            option = bytes[0]; //0 is No Format, 1 is HID Enhanced, 2 is HID Keyboard
        else
            option = 0x02;

        return rCode;
    }

    /// <summary>
    /// Loads a whitelist as a sequence of three framed commands separated by pauses. The first step
    /// is 90 07 with 0x00 on NEO2, or 91 10 with the blob on VP3300. Next comes 91 15 with the
    /// blob, and last 90 07 with 0x01. Each step must succeed before the next is sent.
    /// </summary>
    public RETURN_CODE config_setWhiteList(byte[] blob)
    {
        var response = new byte[1];
        var data = new byte[1];
        var numResponse = true;
        if (NEO2)
            data = Common.grsiP2Command(0x90, 0x07, new byte[1]);
        else if (VP3300) data = Common.grsiP2Command(0x91, 0x10, blob);
        if (data.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(data, ref response, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        // The header shift is computed once from the first reply and reused for the later replies.
        int tResponse = 0;
        if (response != null && response.Length > 8)
        {
            if (response[8] == 0x33 || response[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        // The status check here has no length guard. Its getIDGError call also passes the byte
        // just before the status as a third argument.
        if (response != null && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse], response[10 + tResponse]);

        // Common.pause(200) separates the steps. The second and third commands are sent the same
        // way whichever model built the first one.
        Common.pause(200);
        data = Common.grsiP2Command(0x91, 0x15, blob);
        rCode = comm.processCommand(data, ref response, numResponse, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        if (response != null && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse], response[10 + tResponse]);

        Common.pause(200);
        data = Common.grsiP2Command(0x90, 0x07, new byte[] { 0x01 });
        rCode = comm.processCommand(data, ref response, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        if (response != null && response[11 + tResponse] != 0x00)
            return Common.getIDGError(response[9], response[11 + tResponse], response[10 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Reads the NEO2 whitelist with command 2C 51 into a dictionary keyed by hex string. Device
    /// entries map to their attribute bytes as hex, and PAN entries map to an empty string.
    /// </summary>
    public RETURN_CODE config_getWhiteList(ref Dictionary<string, string> blob)
    {
        var response = new byte[1];
        var data = new byte[1];
        var numResponse = true;
        if (NEO2) data = Common.grsiP2Command(0x2C, 0x51);
        if (data.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(data, ref response, numResponse, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        if (response[11] != 0x00) return Common.getIDGError(response[9], response[11]);

        // blob is replaced by a new empty dictionary once the status passes, even when the reply
        // holds no whitelist tag.
        blob = new Dictionary<string, string>();
        // The whitelist must arrive as tag FF EE 0C starting at offset 14; otherwise the empty
        // dictionary is returned with success.
        if (response.Length > 17 && response[14] == 0xFF && response[15] == 0xEE && response[16] == 0x0C)
        {
            var len = 17;
            // The length uses the short and extended forms: 0x81 means the next byte is the
            // length, and 0x82 means the next two bytes are a big-endian length. For example, 0x82
            // 0x01 0x10 gives 272.
            int blobLen = response[len++];
            if (blobLen == 0x81 && len < response.Length) blobLen = response[len++];
            if (blobLen == 0x82 && len + 1 < response.Length) blobLen = response[len++] * 256 + response[len++];
            if (blobLen > response.Length - len) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            var buffer = new byte[blobLen];
            Array.Copy(response, len, buffer, 0, blobLen);
            len = 0;
            while (len < blobLen)
            {
                // Each entry stores its body length at entry offset 3 and occupies that length
                // plus 4 bytes. An entry that would run past the blob stops parsing with an error.
                if (len + 3 >= blobLen || buffer[len + 3] + 4 > blobLen - len)
                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                if (buffer[len] == 0xFF)
                {
                    // An entry starting with 0xFF is a device entry. Its ID length is at offset 7
                    // and its ID starts at offset 8. The attributes begin 4 bytes after the ID and
                    // run to the end of the entry, so the body must be at least 8 bytes plus the
                    // ID.
                    if (buffer[len + 3] < 8) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    var udlen = buffer[len + 7];
                    var alen = buffer[len + 3] - 8 - udlen;
                    if (alen < 0) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                    var udid = new byte[udlen];
                    var attributes = new byte[alen];
                    Array.Copy(buffer, len + 8, udid, 0, udlen);
                    Array.Copy(buffer, len + 12 + udlen, attributes, 0, alen);
                    var key = Common.getHexStringFromBytes(udid);
                    // When a key appears twice, the first entry is kept and later duplicates are
                    // skipped.
                    if (!blob.ContainsKey(key)) blob.Add(key, Common.getHexStringFromBytes(attributes));
                }
                else
                {
                    // Any other entry is a plain value of body length bytes starting at offset 4,
                    // stored as a hex key with an empty value.
                    var slen = buffer[len + 3];
                    var pan = new byte[slen];
                    Array.Copy(buffer, len + 4, pan, 0, slen);
                    var key = Common.getHexStringFromBytes(pan);
                    if (!blob.ContainsKey(key)) blob.Add(key, "");
                }

                // Moves to the next entry, so the loop ends exactly at blobLen when every length
                // is consistent.
                len += buffer[len + 3] + 4;
            }
        }

        return rCode;
    }

    /// <summary>
    /// Sets the reader date on VP3300, kiosk, vending and UNIPAYI_V models with command 25 03,
    /// encoding each part with Common.DecToBcd.
    /// </summary>
    public RETURN_CODE config_setDate(int year, int month, int day)
    {
        // The year must be 1950-2030 and the day 1-31 for every month, so the reader is left to
        // reject a day that does not exist in the chosen month.
        if (year < 1950 || year > 2030) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (month < 1 || month > 12) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (day < 1 || day > 31) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var response = new byte[1];
        byte[] buffer = null;
        if (VP3300 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
        {
            // The year is split into century and two-digit year before encoding; for example, 1987
            // becomes 19 and 87. These are followed by month and day.
            var data = new[]
            {
                Common.DecToBcd((byte)(year / 100)), Common.DecToBcd((byte)(year % 100)), Common.DecToBcd((byte)month),
                Common.DecToBcd((byte)day)
            };
            response = Common.grsiP2Command(0x25, 0x03, data);
        }

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        // Here the reply array starts as null. The status check below runs only when a reply
        // longer than 12 bytes came back; otherwise processCommand's code is returned as is.
        var rCode = comm.processCommand(response, ref buffer, true, 3000);
        if (buffer != null && buffer.Length == 1 && buffer[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Reads the reader date with command 25 04 and decodes the BCD bytes at offsets 14-17 with
    /// Common.BcdToDec.
    /// </summary>
    public RETURN_CODE config_getDate(ref int year, ref int month, ref int day)
    {
        var response = new byte[1];
        byte[] buffer = null;
        if (VP3300 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V) response = Common.grsiP2Command(0x25, 0x04);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true, 3000);
        if (buffer != null && buffer.Length == 1 && buffer[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        // A null reply turns a successful transport result into RETURN_CODE_ERR_CMD_RESPONSE,
        // while a transport failure is passed through.
        if (buffer == null)
        {
            if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;
            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }


        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer.Length > 8 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        // The date outputs are written only when the reply reaches offset 17; a shorter successful
        // reply leaves them unchanged.
        if (buffer.Length > 17)
        {
            var y1 = buffer[14];
            var y2 = buffer[15];
            var m = buffer[16];
            var d = buffer[17];
            // The century and year bytes are recombined, so decoded values 19 and 87 give 1987.
            year = Common.BcdToDec(y1) * 100 + Common.BcdToDec(y2);
            month = Common.BcdToDec(m);
            day = Common.BcdToDec(d);
        }

        return rCode;
    }

    /// <summary>
    /// Sets the reader time (hour 0-23, minute 0-59) with command 25 01, sending each value through
    /// Common.DecToBcd.
    /// </summary>
    public RETURN_CODE config_setTime(int hour, int minute)
    {
        if (hour < 0 || hour > 23) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (minute < 0 || minute > 59) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        var response = new byte[1];
        byte[] buffer = null;
        if (VP3300 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V)
        {
            var data = new[] { Common.DecToBcd((byte)hour), Common.DecToBcd((byte)minute) };
            response = Common.grsiP2Command(0x25, 0x01, data);
        }

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true, 3000);

        if (buffer != null && buffer.Length == 1 && buffer[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer != null && buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        return rCode;
    }

    /// <summary>
    /// Reads the reader time with command 25 02. Hour and minute are decoded from offsets 14 and 15
    /// only when the reply is longer than 15 bytes.
    /// </summary>
    public RETURN_CODE config_getTime(ref int hour, ref int minute)
    {
        var response = new byte[1];
        byte[] buffer = null;
        if (VP3300 || KIOSKIII || VENDIII || VENDI || UNIPAYI_V) response = Common.grsiP2Command(0x25, 0x02);

        if (response.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(response, ref buffer, true, 3000);
        if (buffer != null && buffer.Length == 1 && buffer[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

        // Same null-reply handling as config_getDate.
        if (buffer == null)
        {
            if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;
            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        int tResponse = 0;
        if (buffer != null && buffer.Length > 8)
        {
            if (buffer[8] == 0x33 || buffer[8] == 0x34)
            {
                tResponse = 1;
            }
        }

        if (buffer.Length > 12 && buffer[11 + tResponse] != 0x00)
            return Common.getIDGError(buffer[9], buffer[11 + tResponse]);

        if (buffer.Length > 15)
        {
            var h = buffer[14];
            var m = buffer[15];
            hour = Common.BcdToDec(h);
            minute = Common.BcdToDec(m);
        }

        return rCode;
    }

    /// <summary>
    /// Reads the serial number by model family, with a different request and reply layout per
    /// family. Finally NUL characters are stripped and, unless a passthrough mode is on, the value
    /// is cached in comm.serialNumber.
    /// </summary>
    public RETURN_CODE config_getSerialNumber(ref string sNumber)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var numResponse = true;
        if (UNIPAY || MINISMARTII || L100 || L80 || K100 || AUGUSTA)
        {
            //serial number
            buffer = Common.getByteArray("784602"); //command to get serial number
        }
        else if (AUGUSTA_KB || BTMAG || SECUREMAG || SECUREKEY || SREDKEY2 || UNIMAG || UNIMAG_PRO || IMAG)
        {
            numResponse = true;
            // numResponse is already true, so this assignment leaves it unchanged.
            buffer = Common.getByteArray("524E"); //command to get serial number ascii encrypted
        }
        else if (SPECTRUMPRO)
        {
            buffer = Common.getByteArray("7646210e000800000102030405060702006400");
        }
        else if (VP3300 || UNIPAYI_V || KIOSKIII || VENDIII || VENDI || VP8800 || NEO2)
        {
            // All framed models share command 12 01.
            buffer = Common.grsiP2Command(0x12, 0x01);
        }

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, numResponse, 3000);
        // A null reply is treated as empty, so the length test that follows covers both null and
        // short replies.
        if (response == null) response = new byte[0];
        // On a transport failure or a reply under two bytes, the caller gets an empty serial
        // number, the empty value is cached in comm, and processCommand's code is returned.
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS || response.Length < 2)
        {
            sNumber = "";
            comm.serialNumber = sNumber;
            return rCode;
        }

        if (UNIPAY || MINISMARTII || L100 || L80 || K100 || AUGUSTA)
        {
            // For these ACK-based readers a reply without 0x06 is not an error: unless it carries
            // a 0x15 code, the result is the text "No Serial Number" with success.
            if (response.Length < 2 || response[0] != 0x06)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                sNumber = "No Serial Number";
                // The cache is written only when both passthrough flags are off, so a reader in
                // passthrough mode keeps its own stored serial number.
                if (comm != null && !comm.enablePassthrough && !comm.enablePassthroughl80)
                    comm.serialNumber = sNumber;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // At most 10 bytes after the ACK are taken as the serial number.
            var len = response.Length - 1;
            if (len > 10) len = 10;
            var bytes = new byte[len];
            Array.Copy(response, 1, bytes, 0, bytes.Length);
            var NONE = new byte[] { 0x15, 0x62, 0x00 };
            // A reply whose bytes after the ACK are exactly 0x15 0x62 0x00 is reported as "No
            // Serial Number".
            if (bytes.SequenceEqual(NONE))
                sNumber = "No Serial Number";
            else
                sNumber = Encoding.ASCII.GetString(bytes);
        }
        else if (AUGUSTA_KB)
        {
            // A reply shorter than two bytes has already returned above, so this branch cannot be
            // entered here.
            if (response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                sNumber = "No Serial Number";
                comm.serialNumber = sNumber;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // The reply is scanned for the first 0x0A byte, and the 10 bytes after it are taken as
            // the serial number; with no 0x0A the text "No Serial Number" is used.
            var i = 0;
            var n = 0;
            while (i < response.Length && n != 0x0A) //10 bytes
                n = response[i++];
            if (n == 0x0A)
            {
                var bytes = new byte[10];
                Array.Copy(response, i, bytes, 0, 10);
                sNumber = Encoding.ASCII.GetString(bytes);
            }
            else
                sNumber = "No Serial Number";

            // This family caches its result and returns here without the final NUL stripping.
            comm.serialNumber = sNumber;
            return rCode;
        }
        else if (BTMAG || SECUREMAG || SECUREKEY || SREDKEY2 || UNIMAG || UNIMAG_PRO || IMAG)
        {
            // These readers answer with 0x4E first; anything else is reported as "No Serial
            // Number" with success, unless it is a 0x15 error reply.
            if (response.Length < 2 || response[0] != 0x4E)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                sNumber = "No Serial Number";
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // The framing must agree: byte 1 equals byte 2 plus 1, and the total length equals
            // byte 2 plus 3. For example, byte 2 of 10 requires byte 1 of 11 and a 13-byte reply.
            if (response.Length > 2)
                if (response[1] != response[2] + 1 || response.Length != response[2] + 3)
                {
                    sNumber = "No Serial Number";
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }

            // Byte 2 is the serial length, capped at 10, and the text starts at offset 3.
            var len = response[2];
            if (len > 10) len = 10;
            var bytes = new byte[len];
            Array.Copy(response, 3, bytes, 0, bytes.Length);
            var NONE = new byte[] { 0x15, 0x62, 0x00 };
            if (bytes.SequenceEqual(NONE))
                sNumber = "No Serial Number";
            else
                sNumber = Encoding.ASCII.GetString(bytes);
        }
        else if (VP3300 || UNIPAYI_V || KIOSKIII || VENDIII || VENDI || VP8800 || NEO2)
        {
            // Framed replies use the usual status byte and header shift; the payload length is
            // capped at 10 before it is checked against the bytes present.
            if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            int tResponse = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                {
                    tResponse = 1;
                }
            }

            if (response != null && response[11 + tResponse] != 0x00)
                return Common.getIDGError(response[9], response[11 + tResponse]);

            if (response.Length < 14 + tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            var len = response[12 + tResponse] * 0x100 + response[13 + tResponse];
            if (len > 10) len = 10;
            if (len > response.Length - 14 - tResponse) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            var bytes = new byte[len];
            Array.Copy(response, 14 + tResponse, bytes, 0, bytes.Length);
            sNumber = Encoding.ASCII.GetString(bytes);
        }
        else if (SPECTRUMPRO)
        {
            if (response[0] != 0x06 || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

            // The reply is walked past four length-prefixed fields. Example: byte 16 of 4 gives
            // 22. Byte 22 of 3 gives 27, byte 27 of 5 gives 34, and byte 34 of 2 gives 38. Byte 38
            // then holds the serial length, and the text starts at offset 40.
            if (response.Length <= 16) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            var len = 16 + response[16] + 2;
            if (len >= response.Length) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            len += 2 + response[len];
            if (len >= response.Length) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            len += 2 + response[len];
            if (len >= response.Length) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            len += 2 + response[len];
            if (len >= response.Length) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            var bytes = new byte[response[len]];
            // The serial is capped at 10 bytes before the bounds check and copy.
            if (bytes.Length > 10) bytes = new byte[10];
            if (bytes.Length > response.Length - len - 2) return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            for (var i = 0; i < bytes.Length; i++) bytes[i] = response[i + len + 2];
            sNumber = Encoding.ASCII.GetString(bytes);
        }

        // NULs inside the decoded text are removed, so padded values shrink.
        if (sNumber != null) sNumber = sNumber.Replace("\0", string.Empty);
        if (comm != null && !comm.enablePassthrough && !comm.enablePassthroughl80) comm.serialNumber = sNumber;
        return rCode;
    }

    /// <summary>
    /// On an Augusta, chooses whether firmware or host software drives the MSR and ICC LEDs. The
    /// command writes one flag byte per LED, where 1 means software control. After the reader
    /// acknowledges, the matching IDT_Device flag is updated.
    /// </summary>
    public RETURN_CODE config_setLEDController(bool firmwareControlMSRLED, bool firmwareControlICCLED = true)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var numResponse = true;
        if (AUGUSTA)
        {
            byte msrControl = 0;
            byte iccControl = 0;
            // The flags are inverted relative to the arguments: firmwareControlMSRLED false sends
            // 1 for the MSR byte.
            if (!firmwareControlMSRLED) msrControl = 1;

            if (!firmwareControlICCLED) iccControl = 1;
            buffer = Common.getByteArray(
                "785301" + "11" + "08" + msrControl.ToString("X2") + iccControl.ToString("X2") + "000000000000");
        }

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, numResponse, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        // The reply must start with 0x06; a 3- or 6-byte 0x15 reply returns its embedded code.
        if (response[0] != 0x06)
        {
            if (response.Length == 3 || response.Length == 6)
            {
                if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
            }

            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        // comm.bypassCheck is set immediately before the IDT_Device update, and that update passes
        // comm.ident to say which reader it belongs to.
        comm.bypassCheck = true;
        // Only the MSR flag is updated here; the ICC choice is not stored on this path.
        IDT_Device.setsoftwareControlMSRLED(!firmwareControlMSRLED, comm.ident);
        return rCode;
    }

    /// <summary>
    /// Reads the Augusta LED control bytes. Offset 5 is the MSR byte and offset 6 the ICC byte,
    /// where 0 means firmware control, and both IDT_Device flags are updated from the result.
    /// </summary>
    public RETURN_CODE config_getLEDController(ref bool firmwareControlMSRLED, ref bool firmwareControlICCLED)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var numResponse = true;
        if (AUGUSTA) buffer = Common.getByteArray("78520111");

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, numResponse, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response[0] != 0x06)
        {
            if (response.Length == 3 || response.Length == 6)
            {
                if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
            }

            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        if (response[5] == 0)
            firmwareControlMSRLED = true;
        else
            firmwareControlMSRLED = false;

        if (response[6] == 0)
            firmwareControlICCLED = true;
        else
            firmwareControlICCLED = false;

        comm.bypassCheck = true;
        IDT_Device.setsoftwareControlMSRLED(!firmwareControlMSRLED, comm.ident);
        comm.bypassCheck = true;
        // The ICC flag is assigned directly on IDT_Device, without an ident, after bypassCheck is
        // set again.
        IDT_Device.softwareControlICCLED = !firmwareControlICCLED;
        return rCode;
    }

    /// <summary>
    /// Chooses firmware or software beeper control on an Augusta. As with the LEDs, 1 is sent for
    /// software control, and IDT_Device is updated after an ACK.
    /// </summary>
    public RETURN_CODE config_setBeeperController(bool firmwareControlBeeper)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var numResponse = true;
        if (AUGUSTA)
        {
            byte control = 0;
            if (!firmwareControlBeeper) control = 1;
            buffer = Common.getByteArray("78530112" + "04 " + control.ToString("X2") + "000000");
        }

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, numResponse, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response[0] != 0x06)
        {
            if (response.Length == 3 || response.Length == 6)
            {
                if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
            }

            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        comm.bypassCheck = true;
        IDT_Device.setsoftwareControlBeeper(!firmwareControlBeeper, comm.ident);
        return rCode;
    }

    /// <summary>
    /// Reads the Augusta beeper control byte at offset 5. A value of 0, or a reply too short to
    /// hold that byte, decides the result, and IDT_Device is updated to match.
    /// </summary>
    public RETURN_CODE config_getBeeperController(ref bool firmwareControlBeeper)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var numResponse = true;
        if (AUGUSTA) buffer = Common.getByteArray("78520112");

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, numResponse, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response[0] != 0x06)
        {
            if (response.Length == 3 || response.Length == 6)
            {
                if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
            }

            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        if (response.Length > 5 && response[5] == 0)
            firmwareControlBeeper = true;
        else
            firmwareControlBeeper = false;

        comm.bypassCheck = true;
        IDT_Device.setsoftwareControlBeeper(!firmwareControlBeeper, comm.ident);
        return rCode;
    }

    /// <summary>
    /// Enables MSR and ICC encryption as bit flags, through a legacy command on Augusta and framed
    /// command C7 36 on VP3300, NEO2 and UNIPAYI_V.
    /// </summary>
    public RETURN_CODE config_setEncryptionControl(bool msr, bool icc)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (AUGUSTA)
        {
            byte control = 0;
            // Bit 0 is MSR and bit 1 is ICC, so enabling both sends 0x03 and only ICC sends 0x02.
            if (msr) control = control |= 0x01;
            if (icc) control = control |= 0x02;
            buffer = Common.getByteArray("785301" + "07" + "02" + control.ToString("X2") + "00");
        }
        else if (VP3300 || NEO2 || UNIPAYI_V)
        {
            // The one-byte placeholder starts at zero and is built up to the same bit value, then
            // wrapped as the framed payload.
            if (msr) buffer[0]++;
            if (icc) buffer[0] += 2;
            buffer = Common.grsiP2Command(0xC7, 0x36, buffer);
        }

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        // The ACK check applies only to Augusta. Framed models are checked for their status byte
        // in the next block.
        if (AUGUSTA && response[0] != 0x06)
        {
            if (response.Length == 3 || response.Length == 6)
            {
                if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
            }

            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        if (VP3300 || NEO2 || UNIPAYI_V)
        {
            if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            int tResponse = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                {
                    tResponse = 1;
                }
            }

            if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
                return Common.getIDGError(response[9], response[11 + tResponse]);
        }

        return rCode;
    }

    /// <summary>
    /// Reads the encryption flags with the Augusta legacy command or framed command C7 37, decodes
    /// bits 0 and 1, and caches the MSR bit in comm.isMSREncryptionEnabled.
    /// </summary>
    public RETURN_CODE config_getEncryptionControl(ref bool msr, ref bool icc)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        if (AUGUSTA)
            buffer = Common.getByteArray("78520107");
        else if (VP3300 || NEO2 || UNIPAYI_V) buffer = Common.grsiP2Command(0xC7, 0x37);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 3000);
        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (AUGUSTA)
            if (response[0] != 0x06 || response.Length < 2)
            {
                if (response.Length == 3 || response.Length == 6)
                {
                    if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                }

                return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
            }

        if (VP3300 || NEO2 || UNIPAYI_V)
        {
            if (response.Length == 1 && response[0] == 0) return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            int tResponse = 0;
            if (response != null && response.Length > 8)
            {
                if (response[8] == 0x33 || response[8] == 0x34)
                {
                    tResponse = 1;
                }
            }

            if (response != null && response.Length > 12 && response[11 + tResponse] != 0x00)
                return Common.getIDGError(response[9], response[11 + tResponse]);
        }

        // Augusta reports the flags at offset 5 and framed models at offset 14. For example, 0x02
        // gives msr false and icc true.
        var msrIccEncoding = response[5];
        if (VP3300 || NEO2 || UNIPAYI_V) msrIccEncoding = response[14];
        msr = (msrIccEncoding & 0x01) == 0x01 ? true : false;
        icc = (msrIccEncoding & 0x02) == 0x02 ? true : false;
        comm.isMSREncryptionEnabled = msr;
        return rCode;
    }

    /// <summary>
    /// Changes the reader's serial baud rate from a rate code, then reopens a serial connection at
    /// the matching speed. Device type, protocol, connection kind and port are captured first so
    /// the link can be reopened with the same settings afterwards.
    /// </summary>
    public RETURN_CODE config_setBaudRate(int baud)
    {
        var response = new byte[1];
        var buffer = new byte[1];
        var type = comm.getDeviceType();
        var proto = comm.getDeviceProtocol();
        var conn = comm.getDeviceConnection();
        var currentPort = IDT_Device.getSerialPort();
        if (KIOSKIII || VENDI || VENDIII || NEO2)
        {
            // Framed models accept codes 4-14, which map to payload bytes 0x01-0x0A; for example,
            // code 9 sends 0x05. Any other code is rejected before sending.
            switch (baud)
            {
                case 4:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x01 });
                    break;

                case 6:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x02 });
                    break;

                case 7:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x03 });
                    break;

                case 8:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x04 });
                    break;

                case 9:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x05 });
                    break;

                case 10:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x06 });
                    break;

                case 11:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x07 });
                    break;

                case 12:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x08 });
                    break;

                case 13:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x09 });
                    break;

                case 14:
                    buffer = Common.grsiP2Command(0x30, 0x01, new byte[] { 0x0A });
                    break;

                default:
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
        }
        else if (L100 || L80 || K100)
        {
            // L100, L80 and K100 accept only codes 2, 3, 4, 6, 7 and 9.
            if (baud < 0x02 || baud > 0x09 || baud == 0x05 || baud == 0x08)
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            buffer = Common.getByteArray("705301" + "41" + "013" + baud);
        }

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 3000);

        // RETURN_CODE_NO_DATA_AVAILABLE skips the reply checks and still goes on to reopen the
        // port, and that code is what the caller receives.
        if (rCode != RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE)
        {
            if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

            if (L100 || L80 || K100)
                if (response[0] != 0x06)
                {
                    if (response.Length == 3 || response.Length == 6)
                    {
                        if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
                    }

                    return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
                }
        }

        // On a serial link the device is closed and reopened at the speed for the code; for
        // example, code 9 gives 115200. Codes 1 and 5, and codes above 9, reopen with a rate of 0.
        if (conn == DEVICE_INTERFACE_Types.DEVICE_INTERFACE_SERIAL)
        {
            Profile.closeDevice(comm.ident);
            var br = 0;
            switch (baud)
            {
                case 1:
                    br = 0;
                    break;

                case 2:
                    br = 2400;
                    break;

                case 3:
                    br = 4800;
                    break;

                case 4:
                    br = 9600;
                    break;

                case 5:
                    br = 0;
                    break;

                case 6:
                    br = 19200;
                    break;

                case 7:
                    br = 38400;
                    break;

                case 8:
                    br = 57600;
                    break;

                case 9:
                    br = 115200;
                    break;
            }

            IDT_Device.useSerialPort(type, proto, currentPort, br);
        }

        return rCode;
    }

    /// <summary>
    /// Reads the baud code from an L100, L80 or K100. The ASCII digit at offset 4 of the ACK reply
    /// is converted by subtracting 48, so '9' gives 9.
    /// </summary>
    public RETURN_CODE config_getBaudRate(ref int baud)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (L100 || L80 || K100) buffer = Common.getByteArray("705201" + "41");

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response[0] != 0x06)
        {
            if (response.Length == 3 || response.Length == 6)
            {
                if (response[0] == 0x15) return (RETURN_CODE)((response[1] << 8) + response[2]);
            }

            return RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE;
        }

        baud = response[4] - 48;

        return rCode;
    }

    //First for Swipe, second for Done, 0 means disabled, 1 means enabled. From 31 to 255 is reserved.
    public RETURN_CODE config_setSwipeandDone(byte swipeVal, byte doneVal, byte delay)
    {
        // Sets the NEO2 swipe and done flags (each 0 or 1) and a delay of 0-30 with command F0 F4.
        // processCommand's result is returned without inspecting the reply bytes.
        var response = new byte[1];
        var buffer = new byte[1];

        if (swipeVal != 0 && swipeVal != 1) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (doneVal != 0 && doneVal != 1) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
        if (delay > 30) return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;

        if (NEO2) buffer = Common.grsiP2Command(0xF0, 0xF4, new byte[] { swipeVal, doneVal, delay });

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 3000);

        return rCode;
    }

    /// <summary>
    /// Reads the swipe flag, done flag and delay from offsets 14, 15 and 16 of the F0 F5 reply.
    /// Each is written only when the reply reaches it, with no status check.
    /// </summary>
    public RETURN_CODE config_getSwipeandDone(ref byte swipeVal, ref byte doneVal, ref byte delay)
    {
        var response = new byte[1];
        var buffer = new byte[1];

        if (NEO2) buffer = Common.grsiP2Command(0xF0, 0xF5);

        if (buffer.Length < 2) return RETURN_CODE.RETURN_CODE_UNSUPPORTED_COMMAND;

        var rCode = comm.processCommand(buffer, ref response, true, 3000);

        if (rCode != RETURN_CODE.RETURN_CODE_DO_SUCCESS) return rCode;

        if (response.Length > 14) swipeVal = response[14];
        if (response.Length > 15) doneVal = response[15];
        if (response.Length > 16) delay = response[16];

        return rCode;
    }
}
