/*
 * Turns hex text into remote key loading command strings and parses their binary replies. The NGA
 * builders write the command and sub-command bytes and then append the hex parameters. The set key
 * builders pack six fields, each behind a two-byte byte count, and the NGA set key variant passes
 * that packed data on as its single parameter. The IDG builders return only the data, with no
 * command bytes. Replies are either checked for a leading ACK or walked as three length-prefixed
 * fields with one shared cursor.
 */
using System;
using System.Text;

namespace RKIUtility
{
    /// <summary>
    /// Builds the remote key loading command strings (hex) and reads their replies. An NGA command
    /// string is the command byte, the sub-command byte and the parameters; processCommand puts it
    /// in the NGA frame. Key fields travel as [length, 2 bytes high first][data], the layout in which
    /// MilaRex_device.RKI_KeyVerification reads the IDG key verification reply.
    /// </summary>
    public class RKIUtil
    {
        /// <summary>
        /// These hex texts are parsed with Convert.ToByte(value, 16), which accepts the "0x"
        /// prefix.
        /// </summary>
        private const string NGA_KEY_COMMAND = "0x75";
        private const string NGA_KEY_REQUEST = "0x37";
        private const string NGA_SET_KEY = "0x38";
        private const string NGA_KEY_VERIFICATION = "0x39";

        // the comm the caller talks to the reader through
        public GardaTia.MilaRexComm comm { get; set; }

        public bool createCommandString(string[] parameters, string command, string subCommand, ref string commandString)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // Each byte becomes two uppercase hex digits, so the key request starts with
                // "7537". Text that is not hex, or is above FF, throws and lands in the catch
                // below.
                sb.Append(Convert.ToByte(command, 16).ToString("X2"));
                sb.Append(Convert.ToByte(subCommand, 16).ToString("X2"));
                foreach (string parameter in parameters)
                {
                    // Every "0x" and space is removed, so "0x12 34" becomes "1234". An odd length
                    // or a non-hex digit fails the whole build and leaves commandString unchanged.
                    string hex = parameter.Replace("0x", "").Replace(" ", "");
                    if (!isHex(hex))
                    {
                        return false;
                    }
                    sb.Append(hex);
                }
                commandString = sb.ToString();
                return true;
            }
            catch (Exception)
            {
                // A null parameters array or a null parameter also ends up here, returning false.
                return false;
            }
        }

        public bool cmdStringKeyRequest(string rkmsNonce, ref string commandString)
        {
            return createCommandString(new string[] { rkmsNonce }, NGA_KEY_COMMAND, NGA_KEY_REQUEST, ref commandString);
        }

        public bool cmdStringKeyVerification(string rkmsNonce, ref string commandString)
        {
            return createCommandString(new string[] { rkmsNonce }, NGA_KEY_COMMAND, NGA_KEY_VERIFICATION, ref commandString);
        }

        // the IDG key verification (92 04) carries the server nonce as its data
        public bool cmdStringKeyVerificationIDG(string rkmsNonce, ref string commandString, ref string responselog)
        {
            if (!isHex(rkmsNonce))
            {
                responselog = "Key verification nonce is not hex.\r\n";
                return false;
            }
            // The nonce is passed through as given, keeping its case and adding no length prefix.
            commandString = rkmsNonce;
            return true;
        }

        // the IDG set key (92 03) data: key name, application, key block, key authentication, nonce, signature
        public bool cmdStringSetKeyIDG(string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string commandString, ref string responselog)
        {
            string data = "";
            foreach (string field in new string[] { rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC })
            {
                if (!isHex(field))
                {
                    responselog = "Set Keys field is not hex.\r\n";
                    return false;
                }
                // The prefix is the byte count in four hex digits, e.g. the 16-character field
                // "0123456789ABCDEF" becomes "0008" followed by the field. An empty field is valid
                // and gives "0000". On failure commandString is left unchanged and only
                // responselog is set.
                data += (field.Length / 2).ToString("X4") + field;
            }
            commandString = data;
            return true;
        }

        public bool cmdStringSetKey(string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string commandString)
        {
            string data = "";
            string log = "";
            // The IDG error text is dropped, and the packed hex becomes the one parameter after
            // "7538".
            if (!cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref data, ref log))
            {
                return false;
            }
            return createCommandString(new string[] { data }, NGA_KEY_COMMAND, NGA_SET_KEY, ref commandString);
        }

        // an NGA reply starts with ACK (06)
        public bool parseSetKeys(byte[] response)
        {
            return response != null && response.Length > 0 && response[0] == 0x06;
        }

        public bool parseKeyVerification(byte[] response, ref byte[] field1, ref byte[] field2, ref byte[] field3)
        {
            if (response == null || response.Length == 0)
            {
                return false;
            }
            // A leading ACK is skipped. Without one, the fields start at byte 0.
            int pos = response[0] == 0x06 ? 1 : 0;
            // With {06, 00 02, AA BB, 00 00, 00 01, CC}, the fields come out as AABB, empty and
            // CC. Bytes after the third field are ignored. A failure can leave the earlier fields
            // already set.
            return readField(response, ref pos, ref field1) && readField(response, ref pos, ref field2) && readField(response, ref pos, ref field3);
        }

        private static bool readField(byte[] data, ref int pos, ref byte[] field)
        {
            if (pos + 2 > data.Length)
            {
                return false;
            }
            // The length is stored high byte first.
            int len = data[pos] * 256 + data[pos + 1];
            // A declared length that runs past the end fails instead of reading a short field.
            if (pos + 2 + len > data.Length)
            {
                return false;
            }
            field = new byte[len];
            Array.Copy(data, pos + 2, field, 0, len);
            pos += 2 + len;
            return true;
        }

        private static bool isHex(string hex)
        {
            // An empty string passes, so an empty field is accepted.
            if (hex == null || hex.Length % 2 != 0)
            {
                return false;
            }
            foreach (char c in hex)
            {
                if (!Uri.IsHexDigit(c))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
