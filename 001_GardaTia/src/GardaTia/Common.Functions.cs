/*
 * Shared static helpers covering hex, ASCII and BCD conversions, building ViVOtech2, NGA and ITP
 * frames with their CRC and LRC bytes, a BER-TLV reader that feeds tag dictionaries, Enhanced
 * Encryption MSR parsing, version comparison and firmware package scanning. Every TLV function
 * goes through readTLV, which enters templates and sorts items by the masked or encrypted marks in
 * their length byte. toTagDictionaries then files those items, and the encode functions turn
 * dictionaries back into bytes through getByteArray. grsiP2Command writes the static lastStatus on
 * each call. processTLV with eosTag changes the caller's array, while the MSR parser works on a
 * copy.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace GardaTia
{
    /// <summary>
    /// Frame building, conversions and TLV helpers shared by the comm, parse and feature classes.
    /// </summary>
    public static partial class Common
    {
        #region Constants and state

        /// <summary>RKI key-verification protocols, compared with a device protocol string.</summary>
        public const string TDES_2KEY_KCV = "TDES_2KEY_KCV";
        public const string TREK_KCV = "TREK_KCV";

        /// <summary>Sub-command byte of the last ViVOtech2 frame built by grsiP2Command.</summary>
        public static byte lastStatus;

        /// <summary>Set while a secure command is running; transaction results then count as complete.</summary>
        public static bool isSecureCommand;

        /// <summary>Old (FFEx) configuration tags and the DFEE tags that replace them.</summary>
        public static Dictionary<string, string> tagLookupOldToNew = new Dictionary<string, string>
        {
            { "FFE0", "DFEE4A" },
            { "FFE2", "DFEE4C" },
            { "FFE4", "DFEE2D" },
            { "FFE6", "DFEE2F" },
            { "FFE7", "DFEE4F" },
        };

        /// <summary>
        /// Reverse of tagLookupOldToNew, built once from it. ToDictionary needs the DFEE values to
        /// be distinct, so a duplicate value added above would throw when the class is first used.
        /// </summary>
        public static Dictionary<string, string> tagLookupNewToOld = tagLookupOldToNew.ToDictionary(kv => kv.Value, kv => kv.Key);

        #endregion

        #region Pause

        /// <summary>
        /// Blocks the calling thread for the whole wait.
        /// </summary>
        public static void pause(int milliseconds)
        {
            System.Threading.Thread.Sleep(milliseconds);
        }

        /// <summary>
        /// Unlike pause, this returns a task that completes after the delay without holding the
        /// thread.
        /// </summary>
        public static Task pauseAsync(int milliseconds)
        {
            return Task.Delay(milliseconds);
        }

        #endregion

        #region Conversions

        /// <summary>
        /// Hex text ("0A1B..") to bytes; spaces and a trailing CR/LF are ignored, an odd length gets
        /// a leading 0, and text that is not hex gives an empty array.
        /// </summary>
        public static byte[] getByteArray(string hex)
        {
            // A null input gives an empty array instead of throwing.
            if (hex == null)
            {
                return new byte[0];
            }
            // Spaces are removed before the hex check, so "0A 1B\r\n" becomes "0A1B" and gives
            // {0x0A, 0x1B}.
            hex = hex.Replace(" ", "").TrimEnd('\r', '\n');
            // One non-hex character anywhere rejects the whole text. An empty string passes this
            // check and then produces a zero-length array.
            if (!hex.All(Uri.IsHexDigit))
            {
                return new byte[0];
            }
            // Padding happens at the front, so "ABC" becomes "0ABC" and gives {0x0A, 0xBC}. The
            // last nibble is never dropped.
            if ((hex.Length % 2) == 1)
            {
                hex = "0" + hex;
            }
            byte[] result = new byte[hex.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return result;
        }

        /// <summary>Bytes to lower-case hex text; null gives "".</summary>
        public static string getHexStringFromBytes(byte[] data)
        {
            if (data == null)
            {
                return "";
            }
            return getHexStringFromBytes(data, data.Length);
        }

        /// <summary>The first length bytes as lower-case hex text.</summary>
        public static string getHexStringFromBytes(byte[] data, int length)
        {
            if (data == null)
            {
                return "";
            }
            // A length past the end is cut back to the array size, so asking for 10 bytes of a
            // 4-byte array gives 8 hex characters.
            length = Math.Min(length, data.Length);
            StringBuilder hex = new StringBuilder(length * 2);
            for (int i = 0; i < length; i++)
            {
                // Each byte becomes exactly two lower-case digits, e.g. 0x0A gives "0a". Callers
                // that compare against upper-case tags call ToUpper on the result.
                hex.AppendFormat("{0:x2}", data[i]);
            }
            return hex.ToString();
        }

        /// <summary>length bytes from offset, one character per byte.</summary>
        public static string byteToString(byte[] data, int offset, int length)
        {
            // Each byte is used as its own character code with no decoding, so 0x41 gives 'A' and
            // 0xE9 gives 'é'. Reading past the array end throws.
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = (char)data[offset + i];
            }
            return new string(chars);
        }

        /// <summary>ASCII text to hex text ("AB" gives "4142").</summary>
        public static string stringToHexString(string text)
        {
            if (text == null)
            {
                return "";
            }
            // Characters outside ASCII are encoded by Encoding.ASCII as '?', so they come out as
            // "3f".
            return getHexStringFromBytes(Encoding.ASCII.GetBytes(text));
        }

        /// <summary>Hex text to the ASCII text it encodes.</summary>
        public static string hexStringToString(string hex)
        {
            // Text that is not hex gives an empty array from getByteArray, so this returns "".
            return Encoding.ASCII.GetString(getByteArray(hex));
        }

        /// <summary>Hex text (e.g. a tag value) to the ASCII text it encodes.</summary>
        public static string getASCIIArray(string hex)
        {
            // Same result as hexStringToString; invalid hex gives "".
            return Encoding.ASCII.GetString(getByteArray(hex));
        }

        public static byte[] getByteArrayFromString(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        public static byte[] EncodeStringToBytes(string text)
        {
            return Encoding.ASCII.GetBytes(text);
        }

        public static string EncodeBytesToString(byte[] data)
        {
            if (data == null)
            {
                return "";
            }
            return Encoding.ASCII.GetString(data);
        }

        /// <summary>
        /// Throws FormatException when the text is not valid Base64.
        /// </summary>
        public static byte[] B64ToByteArray(string base64)
        {
            return Convert.FromBase64String(base64);
        }

        public static byte DecToBcd(byte value)
        {
            // Writes the tens digit in the high nibble and the units digit in the low nibble: 42
            // gives 0x42. Only 0 to 99 give a valid BCD byte.
            return (byte)(((value / 10) << 4) | (value % 10));
        }

        public static byte BcdToDec(byte value)
        {
            // Reverse of DecToBcd: 0x42 gives 4 * 10 + 2 = 42.
            return (byte)((value >> 4) * 10 + (value & 0x0F));
        }

        public static byte[] subBytes(byte[] data, int start, int length)
        {
            // The result is always a new array. Array.Copy throws when start + length runs past
            // the source.
            byte[] result = new byte[length];
            Array.Copy(data, start, result, 0, length);
            return result;
        }

        public static byte[] combineByteArrays(byte[] first, byte[] second)
        {
            // A null half counts as empty, so combining null with {1, 2} gives a new {1, 2}.
            first = first ?? new byte[0];
            second = second ?? new byte[0];
            byte[] result = new byte[first.Length + second.Length];
            Array.Copy(first, result, first.Length);
            Array.Copy(second, 0, result, first.Length, second.Length);
            return result;
        }

        public static string[] Split(string text, char separator)
        {
            // A null text gives an empty array, so callers can test Length without a null check.
            if (text == null)
            {
                return new string[0];
            }
            return text.Split(separator);
        }

        /// <summary>Trims the given characters, or white space when none are given.</summary>
        public static string Trim(string text, char[] trimChars = null)
        {
            // With trimChars null, String.Trim removes white space.
            if (text == null)
            {
                return null;
            }
            return text.Trim(trimChars);
        }

        /// <summary>Inner text of the first &lt;name&gt;...&lt;/name&gt; element, or null.</summary>
        public static string getXMLValue(string xml, string name)
        {
            if (xml == null)
            {
                return null;
            }
            // Only an exact "<name>" opening tag matches. "<name attr='x'>" is not found, and the
            // first occurrence wins.
            string open = "<" + name + ">";
            int start = xml.IndexOf(open);
            if (start < 0)
            {
                return null;
            }
            start += open.Length;
            // The closing tag is searched only after the opening tag, so "<a>1</a>" gives "1".
            int end = xml.IndexOf("</" + name + ">", start);
            if (end < 0)
            {
                return null;
            }
            return xml.Substring(start, end - start);
        }

        /// <summary>A timeout in seconds as the 2-byte little-endian hex field of the transaction commands.</summary>
        public static string getTimeout(int timeout)
        {
            // Only the low 16 bits are kept, low byte first: 300 seconds = 0x012C gives "2c01".
            return getHexStringFromBytes(new byte[] { (byte)(timeout & 0xFF), (byte)((timeout >> 8) & 0xFF) });
        }

        public static uint getDataLength(int length)
        {
            return (uint)length;
        }

        /// <summary>Product name from the product type bytes: their text when printable, else their hex.</summary>
        public static string getProductName(byte[] data)
        {
            if (data == null)
            {
                return "";
            }
            // Zero bytes are dropped before the check, so {0x56, 0x50, 0x00} counts as printable
            // and gives "VP".
            byte[] text = data.Where(b => b != 0).ToArray();
            if (text.Length > 0 && text.All(b => b >= 0x20 && b < 0x7F))
            {
                return Encoding.ASCII.GetString(text);
            }
            // Hex is built from the original bytes, zeros included, so nothing is lost when the
            // name is not text.
            return getHexStringFromBytes(data).ToUpper();
        }

        /// <summary>Readable name of a firmware part, used in firmware update progress messages.</summary>
        public static string FirmwareType(FIRMWARE_TYPE type)
        {
            // Maps the known firmware parts to display text for progress messages.
            switch (type)
            {
                case FIRMWARE_TYPE.FIRMWARE_TYPE_External_EMV_CTL2: return "External EMV CTL2";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_PPSE: return "EMV CLL2 PPSE";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_VCPS: return "Visa Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_MChip: return "MChip Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_DPass: return "DPass Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_Amex: return "Amex Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_Interac: return "Interac Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_CUP: return "CUP Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_EMV_CLL2_JCB: return "JCB Contactless";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_APVAS: return "APVAS";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_SmartTap: return "SmartTap";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_SCRP: return "SCRP";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_SDK: return "ADF SDK";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_ADF_App: return "ADF Application";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_1050: return "Linux 1050";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_1050_DEVICE_TREE: return "Linux 1050 Device Tree";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_DEVICE_TREE_PRJ: return "Device Tree Project";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_PK_PACKAGE: return "PK Package";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_ZIP_ARCHIVE: return "Zip Archive";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_NEO3_BOOTLOADER: return "Bootloader";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_K81_BOOTLOADER_A: return "Bootloader A";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_K81_BOOTLOADER_B: return "Bootloader B";
                case FIRMWARE_TYPE.FIRMWARE_TYPE_K81: return "Firmware";
                // Other values show their number, e.g. 0x1F gives "Firmware Type 0x1F".
                default: return "Firmware Type 0x" + ((int)type).ToString("X2");
            }
        }

        #endregion

        #region Frames

        /// <summary>
        /// ViVOtech2 (IDG) frame: "ViVOtech2\0", command, sub-command, data length (big-endian), data,
        /// CRC-16/CCITT-FALSE over all of it. Requests carry the CRC low byte first; msbFirst puts the
        /// high byte first, as the reader's responses do.
        /// </summary>
        public static byte[] grsiP2Command(byte command, byte subCommand, byte[] data = null, bool msbFirst = false)
        {
            // With no data, the frame is just the 14-byte header plus the 2-byte CRC.
            if (data == null)
            {
                data = new byte[0];
            }
            // Set before the frame is built and shared by every caller, so only the most recent
            // build is remembered.
            lastStatus = subCommand;
            // 9 bytes of signature + 1 zero + command + sub-command + 2 length bytes + data + 2
            // CRC bytes = 16 + data length.
            byte[] frame = new byte[16 + data.Length];
            Encoding.ASCII.GetBytes("ViVOtech2").CopyTo(frame, 0);
            frame[9] = 0x00;
            frame[10] = command;
            frame[11] = subCommand;
            // The data length is stored high byte first: 300 data bytes give 0x01, 0x2C.
            frame[12] = (byte)((data.Length >> 8) & 0xFF);
            frame[13] = (byte)(data.Length & 0xFF);
            Array.Copy(data, 0, frame, 14, data.Length);
            // The CRC covers every byte before its own two, signature included.
            UInt16 crc = CalculateCRC(frame, frame.Length - 2);
            byte high = (byte)(crc >> 8);
            byte low = (byte)(crc & 0xFF);
            // With msbFirst false, a CRC of 0x29B1 is written as B1 29; with msbFirst true, as 29
            // B1.
            frame[frame.Length - 2] = msbFirst ? high : low;
            frame[frame.Length - 1] = msbFirst ? low : high;
            return frame;
        }

        /// <summary>Kiosk III frame; the Kiosk III takes the same ViVOtech2 request frame.</summary>
        public static byte[] grsiP2CommandKIII(byte command, byte subCommand, byte[] data = null)
        {
            // Always builds the request form, with the CRC low byte first.
            return grsiP2Command(command, subCommand, data, false);
        }

        /// <summary>CRC-16/CCITT-FALSE (poly 0x1021, init 0xFFFF) over the first length bytes.</summary>
        public static UInt16 CalculateCRC(byte[] data, int length)
        {
            // Starts at 0xFFFF and shifts MSB-first with polynomial 0x1021 and no final XOR. The
            // ASCII text "123456789" gives the standard check value 0x29B1.
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                // Each byte is folded into the high byte before the 8 shift steps.
                crc ^= (UInt16)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 0x8000) != 0 ? (UInt16)((crc << 1) ^ 0x1021) : (UInt16)(crc << 1);
                }
            }
            return crc;
        }

        /// <summary>XOR of the first length bytes.</summary>
        public static byte CalculateLRC(byte[] data, int length)
        {
            // An XOR of zero bytes is 0, and any byte XORed twice cancels out.
            byte lrc = 0;
            for (int i = 0; i < length; i++)
            {
                lrc ^= data[i];
            }
            return lrc;
        }

        private static bool isViVOFrame(byte[] command)
        {
            // Looks at the first four bytes only ("ViVO"), so any ViVOtech2 frame matches whatever
            // its version character.
            return command.Length > 3 && command[0] == 0x56 && command[1] == 0x69 && command[2] == 0x56 && command[3] == 0x4F;
        }

        /// <summary>
        /// NGA frame: 02, body length (little-endian), body, LRC (XOR of body), SUM of body, 03.
        /// ViVOtech2 frames ("5669564f...") pass through unchanged.
        /// </summary>
        public static byte[] makeCommand(byte[] command)
        {
            if (command == null)
            {
                return null;
            }
            // ViVOtech2 frames already carry their own framing, so they are returned as a copy
            // instead of being wrapped a second time.
            if (isViVOFrame(command))
            {
                return (byte[])command.Clone();
            }
            // Six bytes are added around the body. Body {0x01, 0x02} gives 02 02 00 01 02 03 03
            // 03: length 2 low byte first, LRC 01^02 = 03, SUM 01+02 = 03, then ETX.
            byte[] frame = new byte[command.Length + 6];
            frame[0] = 0x02;
            // Only the low 16 bits of the body length fit the two length bytes.
            frame[1] = (byte)(command.Length & 0xFF);
            frame[2] = (byte)((command.Length >> 8) & 0xFF);
            Array.Copy(command, 0, frame, 3, command.Length);
            byte sum = 0;
            foreach (byte b in command)
            {
                // Byte addition wraps, so the SUM is the body total modulo 256: 0xFF + 0x02 gives
                // 0x01.
                sum += b;
            }
            frame[frame.Length - 3] = CalculateLRC(command, command.Length);
            frame[frame.Length - 2] = sum;
            frame[frame.Length - 1] = 0x03;
            return frame;
        }

        /// <summary>ITP frame: 02, body, 03, LRC (XOR of everything before it). ViVOtech2 frames pass through.</summary>
        public static byte[] makeCommandITP(byte[] command)
        {
            if (command == null)
            {
                return null;
            }
            if (isViVOFrame(command))
            {
                return (byte[])command.Clone();
            }
            // Unlike makeCommand, there is no length field and the LRC also covers STX and ETX.
            // Body {0x41} gives 02 41 03 40, because 02^41^03 = 40.
            byte[] frame = new byte[command.Length + 3];
            frame[0] = 0x02;
            Array.Copy(command, 0, frame, 1, command.Length);
            frame[frame.Length - 2] = 0x03;
            frame[frame.Length - 1] = CalculateLRC(frame, frame.Length - 1);
            return frame;
        }

        /// <summary>Error of a ViVOtech2 response with a non-zero status: RETURN_CODE_P2_* = 0x0D00 + status.</summary>
        public static RETURN_CODE getIDGError(byte header, byte status, byte command = 0)
        {
            // The result depends only on the status byte: status 0x0A gives RETURN_CODE 0x0D0A.
            return (RETURN_CODE)(0x0D00 + status);
        }

        /// <summary>
        /// Unsolicited notification frames. No frame layout for them is known, so no data is taken
        /// as a notification and it goes on to the parser.
        /// </summary>
        public static bool checkNotification(byte[] data, ref EVENT_NOTIFICATION_Types type)
        {
            type = EVENT_NOTIFICATION_Types.EVENT_NOTIFICATION_UNKNOWN;
            return false;
        }

        #endregion

        #region TLV

        /// <summary>
        /// One parsed TLV item. masked and hashed come from the high bits of its length byte and
        /// decide which dictionary it lands in.
        /// </summary>
        private class TLVItem
        {
            public string tag;
            public byte[] value;
            public bool masked;
            public bool hashed;
        }

        // FF E0..EA and FF F0..FF are two-byte tags even though their second byte has bit 8 set.
        private static bool isTwoByteFFTag(List<byte> tag)
        {
            // FF E4 stops after two bytes even though E4 has bit 8 set, so it reads as "FFE4". FF
            // EC does not stop here and takes the next byte as well.
            if (tag.Count != 2 || tag[0] != 0xFF)
            {
                return false;
            }
            return (tag[1] >= 0xE0 && tag[1] <= 0xEA) || tag[1] >= 0xF0;
        }

        /// <summary>
        /// Top-level TLV items in order. Zero padding is skipped, templates (tags starting with E)
        /// are entered rather than kept, and a length byte with bits A0 / C0 set marks a masked /
        /// encrypted value whose length follows in (length byte &amp; 3) bytes.
        /// </summary>
        private static List<TLVItem> readTLV(byte[] bytes)
        {
            // Null input gives an empty list, so every TLV helper copes with null data.
            List<TLVItem> items = new List<TLVItem>();
            if (bytes == null)
            {
                return items;
            }
            int length = bytes.Length;
            int offset = 0;
            while (offset < length)
            {
                // Zero bytes between items are skipped, so a tag never starts with 00.
                while (offset < length && bytes[offset] == 0)
                {
                    offset++;
                }
                if (offset >= length)
                {
                    break;
                }
                List<byte> tagBytes = new List<byte> { bytes[offset++] };
                // A low 5-bit pattern of 1F means more tag bytes follow. For DF EE 2D, DF starts
                // the tag, EE has bit 8 set so reading goes on, and 2D ends it, giving "DFEE2D".
                if ((tagBytes[0] & 0x1F) == 0x1F)
                {
                    // Tags are capped at 50 bytes, so a run of bytes with bit 8 set cannot grow a
                    // tag without limit.
                    while (offset < length && tagBytes.Count < 50)
                    {
                        tagBytes.Add(bytes[offset++]);
                        if ((tagBytes[tagBytes.Count - 1] & 0x80) != 0x80 || isTwoByteFFTag(tagBytes))
                        {
                            break;
                        }
                    }
                }
                // A tag with no length byte after it ends the parse.
                if (offset >= length)
                {
                    break;
                }
                // A length byte of A0 or higher with the A0 bits set marks a masked value, and one
                // with the C0 bits set marks an encrypted value. Both of these also have bit 8
                // set, which the next step reads as a length-of-length.
                byte lengthByte = bytes[offset];
                bool masked = (lengthByte & 0xA0) == 0xA0;
                bool hashed = (lengthByte & 0xC0) == 0xC0;
                int dataLength = 0;
                // With bit 8 set, the low two bits count the length bytes that follow. 81 C8 gives
                // 200, 82 01 2C gives 300, and A1 10 gives a masked value of 16 bytes.
                int lengthSize = (lengthByte & 0x80) == 0x80 ? (lengthByte & 0x03) : 0;
                if (lengthSize == 0)
                {
                    dataLength = lengthByte;
                    offset++;
                }
                else if (offset + lengthSize < length)
                {
                    for (int i = 1; i <= lengthSize; i++)
                    {
                        dataLength = (dataLength << 8) | bytes[offset + i];
                    }
                    offset += lengthSize + 1;
                }
                // Upper-case hex, so lookups and the "E" template test work the same whatever the
                // input case.
                string tag = getHexStringFromBytes(tagBytes.ToArray()).ToUpper();
                // 9F37 is never filed as encrypted, even when its length byte has the C0 bits set.
                // The masked mark still applies.
                if (tag.Equals("9F37"))
                {
                    hashed = false;
                }
                // A template tag (E1, EF, ...) is not kept and its length is not skipped, so the
                // next pass reads the tags inside it. The result is always a flat list.
                if (!tag.StartsWith("E") && offset + dataLength <= length)
                {
                    TLVItem item = new TLVItem { tag = tag, value = subBytes(bytes, offset, dataLength), masked = masked, hashed = hashed };
                    offset += dataLength;
                    items.Add(item);
                }
            }
            return items;
        }

        private static void addTag(Dictionary<string, string> dict, TLVItem item)
        {
            // For repeated tags, the first value is kept unless a later one is non-empty. Tag 5A
            // with "" and then "1234" keeps "1234"; "1234" and then "" also keeps "1234".
            if (!dict.ContainsKey(item.tag))
            {
                dict.Add(item.tag, getHexStringFromBytes(item.value));
            }
            else if (item.value.Length > 0)
            {
                dict[item.tag] = getHexStringFromBytes(item.value);
            }
        }

        private static Dictionary<string, Dictionary<string, string>> toTagDictionaries(IEnumerable<TLVItem> items)
        {
            Dictionary<string, string> unencrypted = new Dictionary<string, string>();
            Dictionary<string, string> masked = new Dictionary<string, string>();
            Dictionary<string, string> encrypted = new Dictionary<string, string>();
            foreach (TLVItem item in items)
            {
                // The masked mark is checked before the encrypted one, so a length byte carrying
                // both marks files the item as masked.
                addTag(item.masked ? masked : (item.hashed ? encrypted : unencrypted), item);
            }
            return new Dictionary<string, Dictionary<string, string>>
            {
                { "unencrypted", unencrypted },
                { "masked", masked },
                { "encrypted", encrypted },
            };
        }

        /// <summary>
        /// TLV data to tag → hex value dictionaries "unencrypted", "masked" and "encrypted".
        /// With eosTag the data comes XOR 0x55 obscured (when IDT_Device.allowEncrypt) and is
        /// restored in place before it is read.
        /// </summary>
        public static Dictionary<string, Dictionary<string, string>> processTLV(byte[] bytes, bool eosTag = false)
        {
            // The XOR with 0x55 is done on the caller's array itself, so its bytes stay changed
            // afterwards, and a second call on the same array would undo it.
            if (bytes != null && eosTag && IDT_Device.allowEncrypt)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    bytes[i] = (byte)(bytes[i] ^ 0x55);
                }
            }
            return toTagDictionaries(readTLV(bytes));
        }

        public static Dictionary<string, string> processTLVUnencrypted(byte[] bytes, bool eosTag = false)
        {
            // Masked and encrypted items are parsed as well, but only the plain ones are returned.
            return processTLV(bytes, eosTag)["unencrypted"];
        }

        /// <summary>A stream of records, each starting with its group tag (FFE4 or DFEE2D), split into one set of dictionaries per record.</summary>
        public static Dictionary<string, Dictionary<string, string>>[] processTLVByFFE4(byte[] tlv, string ident)
        {
            List<Dictionary<string, Dictionary<string, string>>> records = new List<Dictionary<string, Dictionary<string, string>>>();
            List<TLVItem> current = new List<TLVItem>();
            foreach (TLVItem item in readTLV(tlv))
            {
                // Each group tag after the first item closes the record before it. Items that come
                // before any group tag form a record of their own.
                if ((item.tag == "FFE4" || item.tag == "DFEE2D") && current.Count > 0)
                {
                    records.Add(toTagDictionaries(current));
                    current = new List<TLVItem>();
                }
                current.Add(item);
            }
            // The last record has no group tag after it to close it, so it is added here. Empty
            // input gives an empty array.
            if (current.Count > 0)
            {
                records.Add(toTagDictionaries(current));
            }
            return records.ToArray();
        }

        /// <summary>True when the data uses the old tag set, i.e. has no DFEE2D group tag.</summary>
        public static bool isLegacyTags(byte[] data)
        {
            // Null or empty data has no DFEE2D, so it counts as legacy.
            return !readTLV(data).Any(item => item.tag == "DFEE2D");
        }

        /// <summary>Value of the first occurrence of tag, or null.</summary>
        public static byte[] getTagData(byte[] tlv, string tag)
        {
            // The comparison ignores case, so "dfee2d" finds DFEE2D. Tags inside templates are
            // found as well, because readTLV enters templates.
            TLVItem item = readTLV(tlv).FirstOrDefault(i => i.tag.Equals(tag, StringComparison.OrdinalIgnoreCase));
            return item == null ? null : item.value;
        }

        /// <summary>
        /// Clearing record at data[p] (01, one byte, BER length, TLV data): its tags go to dict and
        /// size is the number of bytes it takes.
        /// </summary>
        public static void getNextTag(byte[] data, int p, ref Dictionary<string, string> dict, ref int size)
        {
            // The bytes at p and p+1 are skipped, and the BER length starts at p+2.
            int pos = p + 2;
            int length = data[pos++];
            if (length == 0x81)
            {
                // A length byte of 81 takes its value from the next byte, e.g. 81 90 gives 144,
                // and 82 takes a two-byte big-endian length.
                length = data[pos++];
            }
            else if (length == 0x82)
            {
                length = data[pos] * 256 + data[pos + 1];
                pos += 2;
            }
            // The length is cut to the bytes actually present, so a short buffer gives a short
            // record instead of an out-of-range read.
            length = Math.Min(length, data.Length - pos);
            dict = processTLVUnencrypted(subBytes(data, pos, length));
            // The record size counts from p: 01 xx 81 90 followed by 144 bytes at p = 0 gives size
            // 4 + 144 = 148, ready to add to p for the next record.
            size = pos + length - p;
        }

        private static string encodeLength(int length, bool twoByte)
        {
            // Fixed two-byte form, e.g. 5 gives "0005" and 300 gives "012C".
            if (twoByte)
            {
                return length.ToString("X4");
            }
            // Short BER form for lengths under 128: 5 gives "05".
            if (length < 0x80)
            {
                return length.ToString("X2");
            }
            // 128 to 255 take "81" plus one byte (200 gives "81C8"), and larger lengths take "82"
            // plus two (300 gives "82012C").
            if (length <= 0xFF)
            {
                return "81" + length.ToString("X2");
            }
            return "82" + length.ToString("X4");
        }

        private static byte[] encode(IEnumerable<KeyValuePair<string, string>> tags, bool twoByte)
        {
            StringBuilder hex = new StringBuilder();
            if (tags != null)
            {
                foreach (KeyValuePair<string, string> pair in tags)
                {
                    string value = pair.Value ?? "";
                    // The length is half the hex text length. A null value is written as an empty
                    // item, tag followed by 00.
                    hex.Append(pair.Key + encodeLength(value.Length / 2, twoByte) + value);
                }
            }
            // All items pass through getByteArray as one string, so a single non-hex tag or value
            // makes the whole result empty.
            return getByteArray(hex.ToString());
        }

        /// <summary>Tag → hex value dictionary to TLV bytes, tags in sorted order.</summary>
        public static byte[] encodeTags(Dictionary<string, string> tags)
        {
            // Ordinal sorting puts digits before letters, so 5F2A comes before 9F02, which comes
            // before DFEE2D.
            return encode(tags == null ? null : tags.OrderBy(t => t.Key, StringComparer.Ordinal), false);
        }

        public static byte[] encodeTagsNoSort(Dictionary<string, string> tags)
        {
            // Items keep the dictionary's own enumeration order.
            return encode(tags, false);
        }

        /// <summary>As encodeTags, with every length as two bytes (big-endian).</summary>
        public static byte[] encodeTags2Byte(Dictionary<string, string> tags)
        {
            // Tag 9F02 with "000000001000" gives 9F02 0006 000000001000.
            return encode(tags == null ? null : tags.OrderBy(t => t.Key, StringComparer.Ordinal), true);
        }

        private static byte[] renameTags(byte[] tlv, Dictionary<string, string> lookup)
        {
            List<KeyValuePair<string, string>> tags = new List<KeyValuePair<string, string>>();
            // readTLV flattens templates, so the output has no E-tags, only their inner items, in
            // the order they were read.
            foreach (TLVItem item in readTLV(tlv))
            {
                string tag;
                if (!lookup.TryGetValue(item.tag, out tag))
                {
                    tag = item.tag;
                }
                // Only the tag name changes; the value bytes stay as read.
                tags.Add(new KeyValuePair<string, string>(tag, getHexStringFromBytes(item.value)));
            }
            return encode(tags, false);
        }

        public static byte[] updateTags_Old_To_New(byte[] tlv)
        {
            // FFE4 becomes DFEE2D, and so on; tags not in the table pass through unchanged.
            return renameTags(tlv, tagLookupOldToNew);
        }

        public static byte[] updateTags_New_To_Old(byte[] tlv)
        {
            // DFEE2D becomes FFE4, and so on, using the reversed table.
            return renameTags(tlv, tagLookupNewToOld);
        }

        /// <summary>Adds the tags of tlv to original, replacing those it already has.</summary>
        public static void combineTLV(ref byte[] original, byte[] tlv)
        {
            // Both sides go through processTLVUnencrypted, so only plain items reach the result.
            // The output is re-encoded in sorted tag order.
            Dictionary<string, string> tags = processTLVUnencrypted(original);
            foreach (KeyValuePair<string, string> pair in processTLVUnencrypted(tlv))
            {
                tags[pair.Key] = pair.Value;
            }
            original = encodeTags(tags);
        }

        /// <summary>
        /// Compares two TLV sets: 0 = a tag differs or is missing, 1 = same tags and values,
        /// 2 = every tag of one set is in the other with the same value, but the other has more.
        /// Flags leave DFED22 / 9F1E / the group tag out, or treat old and new tag names as one.
        /// </summary>
        public static int compareTLV(byte[] tlv1, byte[] tlv2, bool ignoreDFED22 = false, bool ignore9F1E = false, bool ignoreGroupTag = false, bool matchOldNewTags = false)
        {
            if (tlv1 == null || tlv2 == null)
            {
                return 0;
            }
            // Both sets are normalised the same way before the comparison: renamed when asked,
            // filtered, and upper-cased.
            Dictionary<string, string>[] sets = { processTLVUnencrypted(tlv1), processTLVUnencrypted(tlv2) };
            for (int i = 0; i < sets.Length; i++)
            {
                Dictionary<string, string> set = new Dictionary<string, string>();
                foreach (KeyValuePair<string, string> pair in sets[i])
                {
                    string tag = pair.Key;
                    // The old name is mapped to the new one before the ignore tests, so with both
                    // flags set, FFE4 is dropped as well as DFEE2D.
                    if (matchOldNewTags && tagLookupOldToNew.ContainsKey(tag))
                    {
                        tag = tagLookupOldToNew[tag];
                    }
                    if ((ignoreDFED22 && tag == "DFED22") || (ignore9F1E && tag == "9F1E") || (ignoreGroupTag && (tag == "FFE4" || tag == "DFEE2D")))
                    {
                        continue;
                    }
                    // Upper-casing makes "0a" and "0A" compare equal.
                    set[tag] = pair.Value.ToUpper();
                }
                sets[i] = set;
            }
            // Any shared tag with different values ends the comparison at once with 0, even when
            // one set contains the other.
            foreach (KeyValuePair<string, string> pair in sets[0])
            {
                string other;
                if (sets[1].TryGetValue(pair.Key, out other) && other != pair.Value)
                {
                    return 0;
                }
            }
            // {9F02: 01, 5F2A: 0840} against {9F02: 01} gives firstInSecond false and
            // secondInFirst true, so the result is 2. Two sets that each have a tag the other
            // lacks give 0.
            bool firstInSecond = sets[0].Keys.All(k => sets[1].ContainsKey(k));
            bool secondInFirst = sets[1].Keys.All(k => sets[0].ContainsKey(k));
            if (firstInSecond && secondInFirst)
            {
                return 1;
            }
            return (firstInSecond || secondInFirst) ? 2 : 0;
        }

        #endregion

        #region MSR

        /// <summary>
        /// Enhanced Encryption MSR data (card encode type with bit 80 set, track status, track 1-3
        /// lengths, clear/masked data sent status, encrypted/hash data sent status, [extended field],
        /// masked tracks, encrypted tracks, session ID, hashes, RSN, KSN) into cData. With eosTag the
        /// data comes XOR 0x55 obscured (when IDT_Device.allowEncrypt). With bypassRawData the caller
        /// keeps its own msr_rawData.
        /// </summary>
        public static void parserEnhancedEncryptionMSRFormat(IDTTransactionData cData, byte[] data, bool eosTag, bool bypassRawData = false)
        {
            if (cData == null || data == null || data.Length < 7)
            {
                return;
            }
            // The parser works on a copy, so the caller's data is not changed by the XOR, unlike
            // processTLV.
            byte[] d = (byte[])data.Clone();
            if (eosTag && IDT_Device.allowEncrypt)
            {
                for (int i = 0; i < d.Length; i++)
                {
                    d[i] = (byte)(d[i] ^ 0x55);
                }
            }
            // Set from the restored copy, so msr_rawData holds the un-obscured bytes.
            if (!bypassRawData)
            {
                cData.msr_rawData = (byte[])d.Clone();
            }
            cData.Event = EVENT_TRANSACTION_DATA_Types.EVENT_TRANSACTION_DATA_CARD_DATA;
            // Low nibble 0 to 5 maps to CAPTURE_ENCODE_TYPE 1 to 6; for other values msr_cardType
            // is left as it was.
            if ((d[0] & 0x0F) < 6)
            {
                cData.msr_cardType = (CAPTURE_ENCODE_TYPE)((d[0] & 0x0F) + 1);
            }
            cData.msr_captureEncodeStatus = d[1];
            int[] lengths = { d[2], d[3], d[4] };
            byte clearStatus = d[5];
            byte encStatus = d[6];
            // Bit 10 of the clear data status selects AES, with 16-byte blocks; otherwise TDES,
            // with 8-byte blocks. The block size decides how the encrypted tracks are split below.
            cData.captureEncryptType = (clearStatus & 0x10) == 0x10 ? CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES : CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_TDES;
            int blockSize = cData.captureEncryptType == CAPTURE_ENCRYPT_TYPE.CAPTURE_ENCRYPT_TYPE_AES ? 16 : 8;

            int pos = 7;
            // Bit 40 of the track status means a one-byte length and that many extended bytes come
            // before the tracks.
            if ((d[1] & 0x40) == 0x40 && pos < d.Length)
            {
                int extLength = d[pos++];
                if (pos + extLength > d.Length)
                {
                    // Truncated data stops the parse; fields set so far stay in cData.
                    return;
                }
                cData.msr_extendedField = subBytes(d, pos, extLength);
                pos += extLength;
            }

            // Bits 01, 02 and 04 of the clear status say which tracks are sent as masked text.
            // Each takes exactly its length from byte 2, 3 or 4.
            for (int t = 0; t < 3; t++)
            {
                if ((clearStatus & (1 << t)) == 0)
                {
                    continue;
                }
                if (pos + lengths[t] > d.Length)
                {
                    return;
                }
                string track = byteToString(d, pos, lengths[t]);
                pos += lengths[t];
                if (t == 0) { cData.msr_track1 = track; cData.msr_track1Length = track.Length; }
                if (t == 1) { cData.msr_track2 = track; cData.msr_track2Length = track.Length; }
                if (t == 2) { cData.msr_track3 = track; cData.msr_track3Length = track.Length; }
            }

            // In track 2, the four characters after '=' are the expiry and the fifth is the first
            // service code digit. "...=2512201..." gives '2', which marks a chip card.
            string[] item = Split(cData.msr_track2, '=');
            if (item.Length > 1 && item[1].Length >= 5)
            {
                char serviceCode = item[1][4];
                if (serviceCode == '2' || serviceCode == '6')
                {
                    cData.iccPresent = 1;
                }
            }
            // iccPresent is set to 2 only when it is still 0, so an earlier value is kept.
            if (cData.iccPresent == 0)
            {
                cData.iccPresent = 2;
            }

            for (int t = 0; t < 3; t++)
            {
                if ((encStatus & (1 << t)) == 0)
                {
                    continue;
                }
                // Encrypted tracks take whole cipher blocks: a 37-byte track takes 40 bytes under
                // TDES and 48 under AES.
                int padded = (lengths[t] + blockSize - 1) / blockSize * blockSize;
                if (pos + padded > d.Length)
                {
                    return;
                }
                byte[] enc = subBytes(d, pos, padded);
                pos += padded;
                if (t == 0) cData.msr_encTrack1 = enc;
                if (t == 1) cData.msr_encTrack2 = enc;
                if (t == 2) cData.msr_encTrack3 = enc;
            }

            // Bit 40 of the encrypted status adds an 8-byte session ID after the encrypted tracks.
            if ((encStatus & 0x40) == 0x40)
            {
                if (pos + 8 > d.Length)
                {
                    return;
                }
                cData.msr_sessionID = subBytes(d, pos, 8);
                pos += 8;
            }

            // Bits 08, 10 and 20 of the encrypted status add a 20-byte hash for tracks 1, 2 and 3,
            // in that order.
            for (int t = 0; t < 3; t++)
            {
                if ((encStatus & (0x08 << t)) == 0)
                {
                    continue;
                }
                if (pos + 20 > d.Length)
                {
                    return;
                }
                byte[] hash = subBytes(d, pos, 20);
                pos += 20;
                if (t == 0) cData.msr_hashTrack1 = hash;
                if (t == 1) cData.msr_hashTrack2 = hash;
                if (t == 2) cData.msr_hashTrack3 = hash;
            }

            // The 10-byte RSN is read only when the KSN (bit 80, 10 bytes) also fits after it.
            // Without bit 80, at least 10 bytes must remain.
            int ksnLength = (encStatus & 0x80) == 0x80 ? 10 : 0;
            if (d.Length - pos >= 10 + ksnLength)
            {
                cData.device_RSN = byteToString(d, pos, 10);
                pos += 10;
            }
            if (ksnLength > 0 && d.Length - pos >= ksnLength)
            {
                cData.msr_KSN = subBytes(d, pos, ksnLength);
            }
        }

        /// <summary>MSR frame as keyboard-style text: header as hex, masked tracks as text, the rest as hex.</summary>
        public static string msrToKB(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return "";
            }
            // Bare data is wrapped first, so every offset below counts the 02 and the two length
            // bytes. data[3] is the card encode type and data[4] is the track status.
            if (data[0] != 0x02)
            {
                data = makeCommand(data);
            }
            // Frames under 20 bytes are given back as plain hex.
            if (data.Length < 20) //Manual Entry
            {
                return getHexStringFromBytes(data);
            }
            int len1 = 0;
            // For encode type C0, len1 is the sum of the track 2 and track 3 lengths. Otherwise it
            // adds the lengths of the tracks whose bits (01, 02, 04) are set in the clear status
            // at data[8].
            if (data[3] == 0xC0)
            {
                len1 = data[6] + data[7];
            }
            else
            {
                if ((data[8] & 0x01) == 0x01)
                {
                    len1 += data[5];
                }
                if ((data[8] & 0x02) == 0x02)
                {
                    len1 += data[6];
                }
                if ((data[8] & 0x04) == 0x04)
                {
                    len1 += data[7];
                }
            }
            // The header is 3 frame bytes plus 7 body bytes. With bit 40 of the track status, it
            // also takes the extended length byte at data[10] and that many bytes.
            int len2 = 10;
            if ((data[4] & 0x40) == 0x40)
            {
                len2 = len2 + 1 + data[10];
            }
            // Lengths that run past the frame give "" instead of a partial result.
            if (len1 + len2 > data.Length)
            {
                return "";
            }
            byte[] tag = subBytes(data, 0, len2);
            byte[] track = subBytes(data, len2, len1);
            byte[] forward = subBytes(data, len2 + len1, data.Length - len1 - len2);
            // With tracks of 30 and 20 bytes and no extended field, the result is 20 hex
            // characters of header, 50 characters of track text, then the rest as hex.
            return getHexStringFromBytes(tag) + Encoding.UTF8.GetString(track) + getHexStringFromBytes(forward);
        }

        #endregion

        #region Versions

        // The last run of digits and dots in a version text, e.g. "VP3300 USB NEO v1.01.090" → 1, 1, 90.
        private static int[] versionNumbers(string version)
        {
            if (version == null)
            {
                return new int[0];
            }
            // Every run of digits and dots is found, and the last one is used.
            System.Text.RegularExpressions.MatchCollection matches = System.Text.RegularExpressions.Regex.Matches(version, @"\d+(\.\d+)*");
            if (matches.Count == 0)
            {
                return new int[0];
            }
            // "v2.0 build 15" gives [15], because the last run wins. Parts longer than 9 digits
            // keep their first 9 so int.Parse stays in range.
            return matches[matches.Count - 1].Value.Split('.').Select(s => int.Parse(s.Length > 9 ? s.Substring(0, 9) : s)).ToArray();
        }

        // -1, 0 or 1; null when either text holds no version number.
        private static int? compareVersions(string version1, string version2)
        {
            int[] v1 = versionNumbers(version1);
            int[] v2 = versionNumbers(version2);
            if (v1.Length == 0 || v2.Length == 0)
            {
                return null;
            }
            // Missing trailing parts count as 0, so "1.2" equals "1.2.0", and "1.10" is later than
            // "1.9".
            for (int i = 0; i < Math.Max(v1.Length, v2.Length); i++)
            {
                int a = i < v1.Length ? v1[i] : 0;
                int b = i < v2.Length ? v2[i] : 0;
                if (a != b)
                {
                    return a < b ? -1 : 1;
                }
            }
            return 0;
        }

        public static bool version1Equal2(string version1, string version2)
        {
            int? result = compareVersions(version1, version2);
            if (result == null)
            {
                // When either text has no number, equality falls back to a case-insensitive
                // comparison of the whole text.
                return string.Equals(version1, version2, StringComparison.OrdinalIgnoreCase);
            }
            return result == 0;
        }

        public static bool version1Later2(string version1, string version2)
        {
            // A text without a number makes the comparison null, so this and version1Earlier2
            // return false.
            return compareVersions(version1, version2) == 1;
        }

        public static bool version1Earlier2(string version1, string version2)
        {
            return compareVersions(version1, version2) == -1;
        }

        /// <summary>
        /// Module versions in the data of a C7 C7 03 response (a whole frame or its data): the
        /// "a.b.c.d" numbers of text data, else one Version per 4 bytes.
        /// </summary>
        public static Version[] getModuleVersions(byte[] response)
        {
            List<Version> versions = new List<Version>();
            if (response == null)
            {
                return versions.ToArray();
            }
            byte[] data = response;
            // A ViVOtech2 frame is recognised by its "Vi" start and at least 16 bytes; anything
            // else is used as the data itself.
            if (response.Length >= 16 && response[0] == 0x56 && response[1] == 0x69)
            {
                // When byte 8 is 0x33 or 0x34, the header is one byte longer, so the length and
                // the data both start one byte later.
                int offset = (response[8] == 0x33 || response[8] == 0x34) ? 1 : 0;
                // The big-endian length is cut to the bytes present and never goes below 0.
                int length = Math.Min(response[12 + offset] * 256 + response[13 + offset], response.Length - 14 - offset);
                data = subBytes(response, 14 + offset, Math.Max(length, 0));
            }
            // Data made only of zeros and printable bytes is read as text; an empty array also
            // goes this way and gives no versions.
            if (data.All(b => b == 0 || (b >= 0x20 && b < 0x7F)))
            {
                string text = Encoding.ASCII.GetString(data);
                // Two to four dotted numbers form a match, as Version.TryParse needs, e.g. "FW
                // 1.2.3" gives 1.2.3.
                foreach (System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(text, @"\d+(\.\d+){1,3}"))
                {
                    Version version;
                    if (Version.TryParse(m.Value, out version))
                    {
                        versions.Add(version);
                    }
                }
                return versions.ToArray();
            }
            // Binary data gives one version per 4 bytes: 01 02 03 04 gives 1.2.3.4. Leftover bytes
            // at the end are ignored.
            for (int i = 0; i + 4 <= data.Length; i += 4)
            {
                versions.Add(new Version(data[i], data[i + 1], data[i + 2], data[i + 3]));
            }
            return versions.ToArray();
        }

        #endregion

        #region Files

        /// <summary>
        /// Firmware packages (*.zip holding a FWManifest .json) in folder: package name → path, plus
        /// each package's required PIDs, its production flag and the target devices found.
        /// </summary>
        public static SortedDictionary<string, string> getAllManifestFromPackages(string folder, out Dictionary<string, List<int>> pidDict, out List<string> supportedDevices, out Dictionary<string, bool> productionDict)
        {
            SortedDictionary<string, string> packages = new SortedDictionary<string, string>();
            pidDict = new Dictionary<string, List<int>>();
            supportedDevices = new List<string>();
            productionDict = new Dictionary<string, bool>();
            // A null or missing folder gives empty results, with all out values still set.
            if (folder == null || !Directory.Exists(folder))
            {
                return packages;
            }
            foreach (string file in Directory.GetFiles(folder, "*.zip"))
            {
                FWManifest manifest = null;
                try
                {
                    using (ZipArchive zip = new ZipArchive(File.OpenRead(file), ZipArchiveMode.Read))
                    {
                        // Only the first entry whose name ends in .json is read as the manifest.
                        ZipArchiveEntry entry = zip.Entries.FirstOrDefault(e => e.Name.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
                        if (entry != null)
                        {
                            using (StreamReader reader = new StreamReader(entry.Open()))
                            {
                                manifest = Newtonsoft.Json.JsonConvert.DeserializeObject<FWManifest>(reader.ReadToEnd());
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    // A file that is not a readable zip, or whose JSON does not parse, is skipped
                    // with no error.
                    manifest = null;
                }
                // A manifest without scripts does not count as a package.
                if (manifest == null || manifest.scripts == null)
                {
                    continue;
                }
                // The package key is the file name without .zip, so the sorted dictionary orders
                // packages by that name.
                string name = Path.GetFileNameWithoutExtension(file);
                packages[name] = file;
                pidDict[name] = manifest.requiredPID ?? new List<int>();
                productionDict[name] = manifest.isProduction;
                // Each target device is listed once, in the order it is first found.
                if (!string.IsNullOrEmpty(manifest.targetDevice) && !supportedDevices.Contains(manifest.targetDevice))
                {
                    supportedDevices.Add(manifest.targetDevice);
                }
            }
            return packages;
        }

        /// <summary>True for a JSON object with a "version" entry, as ViVOconfig files have.</summary>
        public static bool validViVOConfigFile(string path)
        {
            try
            {
                Newtonsoft.Json.Linq.JObject json = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(path));
                // "version" has to be a JSON string; a number or a missing entry gives false.
                return json["version"] != null && json["version"].Type == Newtonsoft.Json.Linq.JTokenType.String;
            }
            catch (Exception)
            {
                // A missing file, invalid JSON, or a top-level value that is not an object all
                // give false.
                return false;
            }
        }

        #endregion
    }
}
