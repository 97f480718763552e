/*
 * Builds, sends and parses the four remote key injection exchanges with a card device: sending the
 * device and CSK certificates, a key request, set keys, and key verification. The RKI_ methods
 * read IDT_Device.getProtocolType() and send the exchange live. IDG devices get command 0x92 with
 * subcommands 01 to 04 through device_sendVivoCommandP2_ext. Other devices get a framed command
 * through MilaRexComm.sendCommand or RunCommand. The Create_ and Parse_ methods do only one half,
 * either building the hex command or splitting a hex response, for a protocol named "IDG" or
 * "NGA". Device responses carry three length-prefixed fields, which readLengthPrefixed reads as
 * big-endian from offset 0 for IDG and little-endian from offset 6 otherwise.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Linq;
using System.ServiceModel;
using System.Reflection;
using GardaTia;
using RKIUtility;

namespace SelnoLor
{
    /// <summary>
    /// Holds only a constant and static methods, so each call stands alone and no state carries
    /// over from one exchange to the next.
    /// </summary>
    public class RKI
    {
        /// <summary>
        /// Parse_ASN1_Structure compares this constant with its hPassword argument by ordinary
        /// string equality before it parses anything.
        /// </summary>
        const String ASN_pwd = "milarex";

        /// <summary>
        /// Loads the certificate bytes, takes the raw value of its Authority Key Identifier
        /// extension and compares it whole against two fixed byte arrays. The result is false only
        /// when that value equals n1. A match with n2, a different value or a missing extension all
        /// give true.
        /// </summary>
        public static bool isTestCert(byte[] certCSK)
        {
            // The X509Certificate2 constructor throws a CryptographicException when the bytes are
            // not a certificate it can read, and nothing here catches it.
            X509Certificate2 cert = new X509Certificate2(certCSK);

            var pub = cert.GetPublicKeyString();
            byte[] n1 = new byte[]{ 0x30, 0x16, 0x80, 0x14, 0x01, 0xf4, 0xb3, 0xdf, 0x26, 0x56, 0x2f, 0x5f, 0x55, 0x0d, 0x89, 0x38, 0x1d, 0x2f, 0x72, 0xc3, 0x14, 0x2d, 0x3c, 0x8b };
            byte[] n2 = new byte[] { 0x30, 0x16, 0x80, 0x14, 0x23, 0x24, 0xee, 0xe5, 0x18, 0x00, 0x05, 0xd7, 0x68, 0x56, 0x8e, 0xff, 0xf2, 0xb5, 0xdc, 0x0e, 0x63, 0x6b, 0xce, 0xa6 };
            // Stays empty when the certificate has no matching extension, so neither SequenceEqual
            // matches and the default result is kept.
            byte[] cert_aki_store = new byte[0];

            foreach (X509Extension ex in cert.Extensions)
            {
                // The match is on the OID's friendly name, not the OID value. If more than one
                // extension matched, the last one seen would win.
                if (ex.Oid.FriendlyName == "Authority Key Identifier")
                {
                    cert_aki_store = ex.RawData;
                }
            }

            // Releases the certificate's resources. Only the copied extension bytes are used after
            // this point.
            cert.Reset();
            // The default of true is also what the n2 branch sets, so in practice only an n1 match
            // changes the result.
            bool isProduction = true;
            if (n1.SequenceEqual(cert_aki_store))
            {
                isProduction = false;
            }
            else if (n2.SequenceEqual(cert_aki_store))
            {
                isProduction = true;
            }           

            return isProduction;
        }

        /// <summary>
        /// Sends Device and CSK certificates to a device.
        /// This should only be used internaly by the SDK. This .dll should be provided to a third party.
        /// </summary>
        /// <param name="rkmsCEK"></param> Device certificate.
        /// <param name="rkmsCSK"></param> CSK certificate.
        /// <param name="response"></param> Byte[] containing the return buffer from the command.
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE RKI_SendCertificates(byte[] rkmsCEK, byte[] rkmsCSK, ref byte[] response)
        {
            // In the non-IDG path this buffer receives the device reply and is handed back through
            // response. The IDG path writes straight into response instead.
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];//send in or return
            // Each certificate must be non-null and at least 10 bytes long, checked in the order
            // CEK then CSK. Anything shorter returns ERR_INVALID_PARAMETER before any buffer is
            // built or any device call is made.
            if (rkmsCEK == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCEK.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCSK == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCSK.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            int deviceCertLength = rkmsCEK.Length;
            int cskCertlength = rkmsCSK.Length;

            // IDG layout: two-byte big-endian CEK length, the CEK, two-byte big-endian CSK length,
            // the CSK. Example with a 900-byte CEK (0x0384) and an 800-byte CSK (0x0320): the
            // buffer is 1704 bytes, cmd[0..1] = 03 84, the CEK sits at 2..901, cmd[902..903] = 03
            // 20, and the CSK starts at 904.
            cmd = new byte[2 + 2 + deviceCertLength + cskCertlength];

            // The masks keep only the low 16 bits of each length, so a two-byte field can only
            // describe sizes up to 65535.
            cmd[0] = (byte)((deviceCertLength >> 8) & 0xFF);
            cmd[1] = (byte)(deviceCertLength & 0xFF);
            Array.Copy(rkmsCEK, 0, cmd, 2, deviceCertLength);
            cmd[2 + deviceCertLength] = (byte)((cskCertlength >> 8) & 0xFF);
            cmd[3 + deviceCertLength] = (byte)(cskCertlength & 0xFF);
            Array.Copy(rkmsCSK, 0, cmd, 4 + deviceCertLength, cskCertlength);
            // Used only by the IDG branch. The other branch passes its own 10000 ms to
            // MilaRexComm.sendCommand.
            int timeout = 30000;
            RETURN_CODE returnValue;

            // Non-IDG devices replace the buffer built above with a framed command, so the IDG
            // layout is thrown away on this path.
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                // Frame: lead byte 0x76, the ASCII characters 'F' and '3', a two-byte
                // little-endian count of all bytes after the first five, then the CEK and CSK,
                // each after its own little-endian two-byte length. With the 900/800 example the
                // frame is 1707 bytes, the count is 1702 = 0x06A6 written as A6 06, the CEK length
                // is 84 03, and the CSK length sits at 907..908 followed by the CSK at 909.
                cmd = new byte[1 + 2 + 2 + 2 + deviceCertLength + cskCertlength];
                cmd[0] = 0x76;
                // Convert.ToChar of a one-character string gives that character, so these bytes
                // are the ASCII codes 0x46 and 0x33.
                cmd[1] = (byte)Convert.ToChar("F");
                cmd[2] = (byte)Convert.ToChar("3");
                cmd[3] = (byte)((cmd.Length - 5) & 0xFF);
                cmd[4] = (byte)(((cmd.Length - 5) >> 8) & 0xFF);
                cmd[5] = (byte)(deviceCertLength & 0xFF);
                cmd[6] = (byte)((deviceCertLength >> 8) & 0xFF);
                Array.Copy(rkmsCEK, 0, cmd, 7, deviceCertLength);
                cmd[deviceCertLength + 7] = (byte)(cskCertlength & 0xFF);
                cmd[deviceCertLength + 8] = (byte)((cskCertlength >> 8) & 0xFF);
                Array.Copy(rkmsCSK, 0, cmd, 9 + deviceCertLength, cskCertlength);

                if (cmd.Length < 2)
                {
                    return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
                }
                // response is set to the raw reply before the result is checked, so the caller
                // sees the device bytes even when the call fails.
                returnValue = MilaRexComm.sendCommand(cmd, ref nonce, true, 10000, "");
                response = nonce;
                if (returnValue != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return returnValue;
                }
                else if (nonce.Length < 2 || nonce[0] != 0x06)
                {
                    if (nonce.Length == 3 || nonce.Length == 6 || nonce.Length == 7)
                    {
                        if (nonce[0] == 0x15)
                        {
                            return (RETURN_CODE)((UInt16)(nonce[1] << 8) + (UInt16)(nonce[2]));
                        }
                    }
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }                
            }
            else
            {
                // The hex strings "92" and "01" give the command and subcommand bytes. The reply
                // goes straight into response, and the return code from the device call is passed
                // back without further checks.
                returnValue = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("01")[0], cmd, ref response, timeout, false, "");
            }

            return returnValue;
        }

        /// <summary>
        /// Internal use only - Sends key request command and returns the device response.
        /// This should only be used internaly by the SDK. This .dll should be provided to a third party.
        /// </summary>
        /// <param name="nonce_rkms"></param> 16 hex bytes host generated nonce string for signing by device. 
        /// <param name="maxkey"></param> Byte array containing device certificate.
        /// <param name="sign1"></param> Byte array containing device generated signature.
        /// <param name="nonce_device"></param> Byte array containing device nonce.
        /// <param name="responselog"></param> String containing debug data.
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE RKI_KeyRequest(String nonce_rkms, ref byte[] maxkey, ref byte[] sign1, ref byte[] nonce_device, ref string responselog)
        {
            string strCommand = "";
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            byte[] buffer2 = new byte[1];
            int timeout = 15000;
            RKIUtil rki = new RKIUtil();
            RETURN_CODE returnValue;
            // The protocol is read once. All later branching in this call uses this snapshot.
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            responselog = "";

            // IDG sends the host nonce, converted from hex, as the whole data field of 92/02. The
            // timeout is raised to 30 s from the 15 s set above.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                timeout = 30000;
                buffer2 = Common.getByteArray(nonce_rkms);

                returnValue = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("02")[0], buffer2, ref nonce, timeout, false, "");
                // The reply hex is logged before the result is tested, so a failed call still
                // shows what came back.
                strCommand = Common.getHexStringFromBytes(nonce).ToUpper();
                responselog = "Key Request Device returned:   \r\n";
                responselog += strCommand + "\r\n";

                if (returnValue == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Reads three big-endian length-prefixed fields from offset 0: certificate
                    // into maxkey, then the device nonce, then the signature. Example: 00 03 AA BB
                    // CC 00 02 11 22 00 01 FF gives AABBCC, 1122 and FF. Bytes after the third
                    // field are ignored. If a later field overruns, any earlier fields have
                    // already been replaced in the caller's variables.
                    int pos = 0;
                    if (!readLengthPrefixed(nonce, ref pos, true, ref maxkey) ||
                        !readLengthPrefixed(nonce, ref pos, true, ref nonce_device) ||
                        !readLengthPrefixed(nonce, ref pos, true, ref sign1))
                    {
                        returnValue = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                }
            }
            else
            {
                // RKIUtil builds the complete framed key request as hex from the host nonce. It is
                // converted to bytes and sent with a 10 s timeout.
                rki.cmdStringKeyRequest(nonce_rkms, ref strCommand);
                buffer2 = Common.getByteArray(strCommand);
                returnValue = MilaRexComm.sendCommand(buffer2, ref nonce, true, 10000, "");
                string hexString = Common.getHexStringFromBytes(nonce);
                if (returnValue != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    responselog = "Key request failed.   \r\n";
                }
                // This line is appended whatever the result, so a successful call also logs its
                // code and that code's error text.
                responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";

                // Same reply check as RKI_SendCertificates, but a frame that fails it is not
                // forced to a failure code. A 0x15 reply of length 3, 6 or 7 replaces returnValue
                // with its embedded code. Otherwise sendCommand's result stands, and the field
                // parse below decides the outcome.
                if (nonce.Length < 2 || nonce[0] != 0x06)
                {
                    if (nonce.Length == 3 || nonce.Length == 6 || nonce.Length == 7)
                    {
                        if (nonce[0] == 0x15)
                        {
                            returnValue = (RETURN_CODE)((UInt16)(nonce[1] << 8) + (UInt16)(nonce[2]));
                        }
                    }
                    responselog = "Key request failed.   \r\n";
                    responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";
                }

                if (returnValue == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Non-IDG replies put the fields at offset 6, and each length is
                    // little-endian. Bytes 03 00 at offsets 6 and 7 therefore mean a three-byte
                    // certificate at offsets 8..10.
                    int pos = 6;
                    if (!readLengthPrefixed(nonce, ref pos, false, ref maxkey) ||
                        !readLengthPrefixed(nonce, ref pos, false, ref nonce_device) ||
                        !readLengthPrefixed(nonce, ref pos, false, ref sign1))
                    {
                        returnValue = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                }
                else
                {
                    // Replaces any earlier log text, so on failure only this final code line
                    // remains.
                    responselog = "Key request failed.   \r\n";
                    responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Internal use only - Sends key request command and returns the device response.
        /// This should only be used internaly by the SDK. This .dll should be provided to a third party.
        /// </summary>
        /// <param name="nonce_rkms"></param> 16 hex bytes host generated nonce string for signing by device.
        /// <param name="maxkey"></param> Byte array containing device certificate.
        /// <param name="sign1"></param> Byte array containing device generated signature.
        /// <param name="nonce_device"></param> Byte array containing device nonce.
        /// <param name="strCommand"></param> String containing the command raw command string.
        /// <param name="responselog"></param> String containing debug data.
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE RKI_KeyRequestTEST(String nonce_rkms, ref byte[] maxkey, ref byte[] sign1, ref byte[] nonce_device, ref string strCommand, ref string responselog)
        {
            // Same flow as RKI_KeyRequest, except that on the non-IDG path the uppercased reply
            // hex is also returned through strCommand. This local holds the built command on that
            // path and the reply hex on the IDG path.
            string commandstring = "";
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            byte[] buffer2 = new byte[1];
            int timeout = 15000;
            RKIUtil rki = new RKIUtil();
            RETURN_CODE returnValue;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            responselog = "";

            // On IDG strCommand is left as the caller passed it, and only responselog carries the
            // reply hex.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                timeout = 30000;
                buffer2 = Common.getByteArray(nonce_rkms);

                returnValue = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("02")[0], buffer2, ref nonce, timeout, false, "");
                commandstring = Common.getHexStringFromBytes(nonce).ToUpper();
                responselog = "Key Request Device returned:   \r\n";
                responselog += commandstring + "\r\n";

                if (returnValue == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    int pos = 0;
                    if (!readLengthPrefixed(nonce, ref pos, true, ref maxkey) ||
                        !readLengthPrefixed(nonce, ref pos, true, ref nonce_device) ||
                        !readLengthPrefixed(nonce, ref pos, true, ref sign1))
                    {
                        returnValue = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                }
            }
            else
            {
                rki.cmdStringKeyRequest(nonce_rkms, ref commandstring);
                buffer2 = Common.getByteArray(commandstring);
                returnValue = MilaRexComm.sendCommand(buffer2, ref nonce, true, 10000, "");
                string hexString = Common.getHexStringFromBytes(nonce);
                // Filled before the reply is checked, so the caller gets the raw device bytes even
                // when the key request fails.
                strCommand = hexString.ToUpper();

                if (returnValue != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    responselog = "Key request failed.   \r\n";
                }
                responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";

                // A 0x15 reply of length 3, 6 or 7 turns its bytes 1 and 2 into the returned code.
                // Other malformed replies keep sendCommand's code, and the parse below decides the
                // result.
                if (nonce.Length < 2 || nonce[0] != 0x06)
                {
                    if (nonce.Length == 3 || nonce.Length == 6 || nonce.Length == 7)
                    {
                        if (nonce[0] == 0x15)
                        {
                            returnValue = (RETURN_CODE)((UInt16)(nonce[1] << 8) + (UInt16)(nonce[2]));
                        }
                    }
                    responselog = "Key request failed.   \r\n";
                    responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";
                }

                if (returnValue == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Reads the same three fields as RKI_KeyRequest, using little-endian lengths
                    // starting at offset 6.
                    int pos = 6;
                    if (!readLengthPrefixed(nonce, ref pos, false, ref maxkey) ||
                        !readLengthPrefixed(nonce, ref pos, false, ref nonce_device) ||
                        !readLengthPrefixed(nonce, ref pos, false, ref sign1))
                    {
                        returnValue = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                }
                else
                {
                    responselog = "Key request failed.   \r\n";
                    responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sends Set Key command and handles device response.
        /// This should only be used internaly by the SDK. This .dll should be provided to a third party.
        /// </summary>
        /// <param name="rkmsKN"></param> Key name
        /// <param name="rkmsAP"></param> TR-31 formatted host key
        /// <param name="rkmsKB"></param> CSK Certificate
        /// <param name="rkmsKA"></param> Signature of Key Name and Host Key
        /// <param name="rmksNonce"></param> Nonce used to sign AP, KB, KA, and SC
        /// <param name="rkmsSC"></param> Storage Control might easier changed in the sdk
        /// <param name="commandstring"></param> String containing command raw command string
        /// <param name="responselog"></param> String containing debug data.
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE RKI_SetKeys(string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string commandstring, ref string responselog)
        {
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            // Applies only to the IDG 92/03 call. The non-IDG path goes through RunCommand, which
            // uses its own 15 s timeout.
            int timeout = 3000;
            RKIUtil rki = new RKIUtil();
            // Returned unchanged when the IDG builder fails, when RunCommand reports no usable
            // reply, or when parseSetKeys rejects the reply.
            RETURN_CODE returnValue = RETURN_CODE.RETURN_CODE_UNKNOWN_COMMAND;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            responselog = "";

            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                // On IDG, RKIUtil builds the data field and writes its own notes into responselog.
                // Only the device return code of 92/03 is checked; the reply body is not
                // inspected.
                if (rki.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring, ref responselog))
                {
                    cmd = Common.getByteArray(commandstring);
                    returnValue = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("03")[0], cmd, ref nonce, timeout, false, "");
                    if (returnValue == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        responselog = "Set Key command was successful. \r\n";
                    }
                    else
                    {
                        responselog = "IDG - Set Keys failed.   \r\n";
                        responselog += "Error: 0x" + string.Format("{0:X}", (UInt16)returnValue) + ": " + errorCode.getErrorString(returnValue) + "\r\n";
                    }
                }
            }
            else
            {
                // A builder failure stops the call before anything is sent and returns RKI_FAILURE
                // with a fixed log line.
                if (!rki.cmdStringSetKey(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref commandstring))
                {
                    responselog = "Command error Set Keys";
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }

                // RunCommand returns true only for a successful send with a non-empty reply.
                // parseSetKeys then alone decides success. If it rejects the reply, the method
                // falls through and returns RETURN_CODE_UNKNOWN_COMMAND.
                if ((!String.IsNullOrEmpty(commandstring)) && RunCommand(commandstring, ref nonce, "Set Keys", ref responselog))
                {
                    bool check = rki.parseSetKeys(nonce);
                    if (check == true)
                    {
                        responselog = "Set Key command was successful. \r\n";
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    responselog = "NGA - Set Key command failed. \r\n";
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sends key request to device and handles device response.
        /// This should only be used internaly by the SDK. This .dll should be provided to a third party.
        /// </summary>
        /// <param name="rmksNonce"></param> Nonce used by device to sign PEDV and PEDk
        /// <param name="pedkKV"></param> String containing device PEDV ASN1 key information
        /// <param name="pedkKA"></param> String containing device PEDV Signature for newly loaded key
        /// <param name="pedknonce"></param> String containing device nonce for newly loaded key
        /// <param name="responselog"></param> String containing debug data.
        /// <param name="outputlog"></param> String containing PEDV and PEDk information
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE RKI_KeyVerification(string rmksNonce, ref string pedkKV, ref string pedkKA, ref string pedknonce, ref string responselog, ref string outputlog)
        {
            string strCommand = "";
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];//send in or return
            byte[] cmd2 = new byte[1];//send in or return
            // The 30 s limit is passed only to the IDG 92/04 call. The non-IDG path uses
            // RunCommand's own timeout.
            int timeout = 30000;

            // These stay null until a parse fills them. The ref outputs are assigned only after
            // all three fields are read successfully.
            byte[] PEDV_KeyInfo = null;
            byte[] PEDV_sign = null;
            byte[] returnedNonce = null;
            string txt = "";
            responselog = "";
            RKIUtil rki = new RKIUtil();
            RETURN_CODE returnValue = RETURN_CODE.RETURN_CODE_UNKNOWN_COMMAND;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            responselog = "";

            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                // Fails before sending when RKIUtil cannot build the IDG payload, for example from
                // the nonce string. Whatever the builder wrote stays in responselog.
                if (!rki.cmdStringKeyVerificationIDG(rmksNonce, ref strCommand, ref responselog))
                {
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }

                cmd = Common.getByteArray(strCommand);
                returnValue = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("04")[0], cmd, ref nonce, timeout, false, "");

                txt = Common.getHexStringFromBytes(nonce).ToUpper();
                responselog = "Key Verification Device returned:   \r\n";
                responselog += txt + "\r\n";

                if (returnValue == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // The device can report success with no data. That case is turned into
                    // RKI_FAILURE here, before any field is indexed.
                    if (nonce.Length == 0)
                    {
                        responselog = "Keys verification failed. No data returned. \r\n";
                        return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                    else
                    {
                        try
                        {
                            int first = 0;
                            // Three big-endian two-byte lengths are read first, at offsets 0, 2+L1
                            // and 4+L1+L2, and only then is any data copied. Example: 00 02 A1 A2
                            // 00 01 B1 00 03 C1 C2 C3 gives key info A1A2, nonce B1 and signature
                            // C1C2C3. A reply too short for any length or field throws, and the
                            // catch below handles it.
                            PEDV_KeyInfo = new byte[nonce[1] + (nonce[0] * 256)];
                            int second = PEDV_KeyInfo.Length;
                            first = second;
                            returnedNonce = new byte[nonce[3 + first] + (nonce[2 + first] * 256)];
                            int third = returnedNonce.Length;
                            first = second + third;
                            PEDV_sign = new byte[nonce[5 + first] + (nonce[4 + first] * 256)];
                            // Key info of zero length is rejected even when the nonce and
                            // signature fields are present.
                            if (PEDV_KeyInfo.Count() == 0)
                            {
                                responselog += "Keys verification failed. Missing ASN.1. \r\n";
                                return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                            }

                            // The copy offsets repeat the length arithmetic above: each field
                            // starts two bytes after the end of the one before it.
                            Array.Copy(nonce, 2, PEDV_KeyInfo, 0, PEDV_KeyInfo.Length);
                            Array.Copy(nonce, 4 + PEDV_KeyInfo.Length, returnedNonce, 0, returnedNonce.Length);
                            Array.Copy(nonce, 6 + PEDV_KeyInfo.Length + returnedNonce.Length, PEDV_sign, 0, PEDV_sign.Length);

                            // The ref outputs keep the case that Common.getHexStringFromBytes
                            // produces, while outputlog shows them uppercased.
                            pedkKV = Common.getHexStringFromBytes(PEDV_KeyInfo);
                            outputlog = "PEDV ASN:" + pedkKV.ToUpper() + "\r\n";
                            pedkKA = Common.getHexStringFromBytes(PEDV_sign);
                            outputlog += "PEDV SIGN:" + pedkKA.ToUpper() + "\r\n";
                            pedknonce = Common.getHexStringFromBytes(returnedNonce);
                            outputlog += "PEDV NONCE-DEVICE:" + pedknonce.ToUpper() + "\r\n";
                            responselog = "Keys verified successfully. \r\n";

                        }
                        catch (Exception)
                        {
                            // Every exception, including an ArgumentException from Array.Copy,
                            // gets this same fixed text naming an index error.
                            responselog = "IDG - Device keys verification failed.   \r\n";
                            responselog += "Error: System.IndexOutOfRangeException: Index was outside the bounds of the array.";
                            return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                        }
                    }
                }
                else
                {
                    // Keeps the device's failure code as the result. This line replaces the reply
                    // dump written above.
                    responselog = "IDG - Device keys verification failed.   \r\n";
                }
            }
            else
            {
                // RKIUtil builds the full non-IDG frame. A build failure returns RKI_FAILURE
                // without sending anything.
                if (!rki.cmdStringKeyVerification(rmksNonce, ref strCommand))
                {
                    responselog = "NGA - Device keys verification failed. \r\n";
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }

                if (!String.IsNullOrEmpty(strCommand))
                {
                    // outputlog is written only on this path once a command exists. An empty
                    // command string skips the send and returns RETURN_CODE_UNKNOWN_COMMAND.
                    outputlog = "KEY VERIFICATION COMMAND:" + strCommand.ToUpper() + "\r\n";
                    outputlog += "Preparing PEDV SIGN Keys..\r\n";
                    // When RunCommand fails or gets an empty reply, returnValue stays
                    // RETURN_CODE_UNKNOWN_COMMAND and responselog holds whatever RunCommand wrote.
                    if (RunCommand(strCommand, ref nonce, "Key Verification", ref responselog))
                    {
                        // Success is set before parsing, so the else branch below has to put
                        // RKI_FAILURE back when the reply cannot be split.
                        returnValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        txt = Common.getHexStringFromBytes(nonce);
                        outputlog += txt + "\r\n";

                        // RKIUtil splits the reply into key info, device nonce and signature.
                        // Their layout is defined there, not here.
                        if (rki.parseKeyVerification(nonce, ref PEDV_KeyInfo, ref returnedNonce, ref PEDV_sign))
                        {
                            pedkKV = Common.getHexStringFromBytes(PEDV_KeyInfo);
                            outputlog += "PEDV ASN:" + pedkKV.ToUpper() + "\r\n";
                            pedkKA = Common.getHexStringFromBytes(PEDV_sign);
                            outputlog += "PEDV SIGN:" + pedkKA.ToUpper() + "\r\n";
                            pedknonce = Common.getHexStringFromBytes(returnedNonce);
                            outputlog += "PEDK NONCE:" + pedknonce.ToUpper() + "\r\n";
                            responselog = "Device verified keys successfully. r\n";
                        }
                        else
                        {
                            txt = Common.getHexStringFromBytes(nonce);
                            responselog = "NGA - Device keys verification failed:\r\n";
                            returnValue = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                            responselog += txt + "\r\n";
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads a two-byte length at pos in the chosen byte order, copies that many following
        /// bytes into a new array, and moves pos past both. Example: pos 6 and bytes 02 00 in
        /// little-endian give len 2, field = data[8..9], and pos ends at 10. On any failure it
        /// returns false and leaves both field and pos unchanged.
        /// </summary>
        private static bool readLengthPrefixed(byte[] data, ref int pos, bool bigEndian, ref byte[] field)
        {
            // Rejects a null buffer, a negative position, or fewer than two bytes left for the
            // length itself.
            if (data == null || pos < 0 || pos + 2 > data.Length)
            {
                return false;
            }
            // A length of zero is allowed. It yields an empty field and advances pos by exactly 2.
            int len = bigEndian ? (data[pos] * 256) + data[pos + 1] : data[pos] + (data[pos + 1] * 256);
            // The remaining space is computed by subtraction rather than as pos + 2 + len, so the
            // bound check never adds the length to the offset.
            if (len > data.Length - pos - 2)
            {
                return false;
            }
            field = new byte[len];
            Array.Copy(data, pos + 2, field, 0, len);
            pos += 2 + len;
            return true;
        }

        /// <summary>
        /// Sends a hex command string through
        /// IDT_SpectrumPro.SharedController.device_sendDataCommand_ext with a 15 s timeout. It
        /// returns true only for DO_SUCCESS with a non-empty reply. A failed send leaves
        /// responselog untouched, and an empty reply writes a note to it and returns false.
        /// </summary>
        private static bool RunCommand(string hexString, ref byte[] response, string commandName, ref string responselog)
        {
            if (IDT_SpectrumPro.SharedController.device_sendDataCommand_ext(hexString, false, ref response, 15000, false) == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                responselog = commandName + ":\r\n";
                if (response.Length == 0)
                {
                    responselog += "No data returned.\r\n";
                }
                else
                {
                    responselog += commandName + " response:\r\n";
                    responselog += Common.getHexStringFromBytes(response) + "\r\n";
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates the Send Certificates command - allows the function id to be specified
        /// </summary>
        /// <param name="deviceProtocol"></param>
        /// <param name="hfunctionID"></param>
        /// <param name="strRKMSCEK"></param>
        /// <param name="strRKMSCSK"></param>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public static RETURN_CODE Create_SendCertificatesCommandStringWithFunctionID(string deviceProtocol, string hfunctionID, string strRKMSCEK, string strRKMSCSK, ref string strCommand)
        {
            // Builds the same two certificate layouts as RKI_SendCertificates, but only returns
            // them as uppercase hex and sends nothing. For NGA, the first byte of hfunctionID
            // replaces the fixed lead byte 0x76.
            strCommand = "";
            byte command = Common.getByteArray(hfunctionID)[0];
            byte[] rkmsCEK = Common.getByteArray(strRKMSCEK);
            byte[] rkmsCSK = Common.getByteArray(strRKMSCSK);
            byte[] rkmsCEKMS = new byte[1];
            byte[] cmd = new byte[1];

            // The validation matches RKI_SendCertificates: each decoded certificate must be
            // non-null and at least 10 bytes long.
            if (rkmsCEK == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCEK.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCSK == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCSK.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            int deviceCertLength = rkmsCEK.Length;
            int cskCertlength = rkmsCSK.Length;

            if (deviceProtocol == "IDG")
            {
                cmd = new byte[2 + 2 + deviceCertLength + cskCertlength];
                cmd[0] = (byte)((deviceCertLength >> 8) & 0xFF);
                cmd[1] = (byte)(deviceCertLength & 0xFF);
                Array.Copy(rkmsCEK, 0, cmd, 2, deviceCertLength);
                cmd[2 + deviceCertLength] = (byte)((cskCertlength >> 8) & 0xFF);
                cmd[3 + deviceCertLength] = (byte)(cskCertlength & 0xFF);
                Array.Copy(rkmsCSK, 0, cmd, 4 + deviceCertLength, cskCertlength);
            }

            // For a protocol other than "IDG" or "NGA", neither block runs, so cmd stays a single
            // zero byte and "00" is returned with DO_SUCCESS.
            if (deviceProtocol == "NGA")
            {
                cmd = new byte[1 + 2 + 2 + 2 + deviceCertLength + cskCertlength];
                // The caller-chosen lead byte takes the place of 0x76. The bytes after it follow
                // the same layout as RKI_SendCertificates.
                cmd[0] = (byte)command;
                cmd[1] = (byte)Convert.ToChar("F");
                cmd[2] = (byte)Convert.ToChar("3");
                cmd[3] = (byte)((cmd.Length - 5) & 0xFF);
                cmd[4] = (byte)(((cmd.Length - 5) >> 8) & 0xFF);
                cmd[5] = (byte)(deviceCertLength & 0xFF);
                cmd[6] = (byte)((deviceCertLength >> 8) & 0xFF);
                Array.Copy(rkmsCEK, 0, cmd, 7, deviceCertLength);
                cmd[deviceCertLength + 7] = (byte)(cskCertlength & 0xFF);
                cmd[deviceCertLength + 8] = (byte)((cskCertlength >> 8) & 0xFF);
                Array.Copy(rkmsCSK, 0, cmd, 9 + deviceCertLength, cskCertlength);
            }

            strCommand = Common.getHexStringFromBytes(cmd).ToUpper();
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Creates the Send Certificates command
        /// </summary>
        /// <param name="deviceProtocol"></param>
        /// <param name="strRKMSCEK"></param> Device certificate.
        /// <param name="strRKMSCSK"></param> CSK certificate.
        /// <param name="strCommand"></param> String containing command raw command string
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE Create_SendCertificatesCommandString(string deviceProtocol, string strRKMSCEK, string strRKMSCSK, ref string strCommand)
        {
            // Same as Create_SendCertificatesCommandStringWithFunctionID, but the NGA frame always
            // starts with 0x76.
            strCommand = "";

            byte[] rkmsCEK = Common.getByteArray(strRKMSCEK);
            byte[] rkmsCSK = Common.getByteArray(strRKMSCSK);
            byte[] rkmsCEKMS = new byte[1];
            byte[] cmd = new byte[1];

            if (rkmsCEK == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCEK.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCSK == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (rkmsCSK.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            int deviceCertLength = rkmsCEK.Length;
            int cskCertlength = rkmsCSK.Length;

            // IDG uses big-endian lengths and no header. NGA adds the five-byte header and
            // little-endian lengths. With 900/800-byte certificates that gives 1704 versus 1707
            // bytes.
            if (deviceProtocol == "IDG")
            {
                cmd = new byte[2 + 2 + deviceCertLength + cskCertlength];
                cmd[0] = (byte)((deviceCertLength >> 8) & 0xFF);
                cmd[1] = (byte)(deviceCertLength & 0xFF);
                Array.Copy(rkmsCEK, 0, cmd, 2, deviceCertLength);
                cmd[2 + deviceCertLength] = (byte)((cskCertlength >> 8) & 0xFF);
                cmd[3 + deviceCertLength] = (byte)(cskCertlength & 0xFF);
                Array.Copy(rkmsCSK, 0, cmd, 4 + deviceCertLength, cskCertlength);
            }

            if (deviceProtocol == "NGA")
            {
                cmd = new byte[1 + 2 + 2 + 2 + deviceCertLength + cskCertlength];
                cmd[0] = 0x76;
                cmd[1] = (byte)Convert.ToChar("F");
                cmd[2] = (byte)Convert.ToChar("3");
                cmd[3] = (byte)((cmd.Length - 5) & 0xFF);
                cmd[4] = (byte)(((cmd.Length - 5) >> 8) & 0xFF);
                cmd[5] = (byte)(deviceCertLength & 0xFF);
                cmd[6] = (byte)((deviceCertLength >> 8) & 0xFF);
                Array.Copy(rkmsCEK, 0, cmd, 7, deviceCertLength);
                cmd[deviceCertLength + 7] = (byte)(cskCertlength & 0xFF);
                cmd[deviceCertLength + 8] = (byte)((cskCertlength >> 8) & 0xFF);
                Array.Copy(rkmsCSK, 0, cmd, 9 + deviceCertLength, cskCertlength);
            }

            strCommand = Common.getHexStringFromBytes(cmd).ToUpper();
            return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// Creates the Key Request command
        /// </summary>
        /// <param name="deviceProtocol"></param>
        /// <param name="rkmsNonce"></param> 16 hex bytes host generated nonce string for signing by device.
        /// <param name="strCommand"></param> String containing command raw command string.
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE Create_KeyRequestCommandString(string deviceProtocol, string rkmsNonce, ref string strCommand)
        {
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            strCommand = "";

            // For IDG the nonce hex is itself the command data, since RKI_KeyRequest sends it
            // unchanged as the 92/02 data field.
            if (deviceProtocol == "IDG")
            {
                strCommand = rkmsNonce;
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            else if (deviceProtocol == "NGA")
            {
                RKIUtil rki = new RKIUtil();
                // NGA delegates framing to RKIUtil. Any other protocol, or a builder failure,
                // returns RETURN_CODE_FAILED.
                if (rki.cmdStringKeyRequest(rkmsNonce, ref strCommand))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }
            return RETURN_CODE.RETURN_CODE_FAILED;
        }

        /// <summary>
        /// Creates the Key Request command - allows the specification of the function ID
        /// </summary>
        /// <param name="rkmsNonce"></param> // 16 hex bytes host generated nonce string for signing by device
        /// <param name="functionID"></param>
        /// <param name="strCommand"></param>
        /// <returns></returns>
        public static RETURN_CODE Create_KeyRequestCommandStringFunctionID(string rkmsNonce, string functionID, ref string strCommand)
        {
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            strCommand = "";

            // Takes no protocol argument: the RKIUtil function-ID builder always produces the
            // frame.
            RKIUtil rki = new RKIUtil();
            if (rki.cmdStringKeyRequestWithFunctionID(rkmsNonce, functionID, ref strCommand))
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            return RETURN_CODE.RETURN_CODE_FAILED;
        }

        /// <summary>
        /// Creates the Set Keys command
        /// </summary>
        /// <param name="deviceProtocol"></param>
        /// <param name="rkmsKN"></param> Key name
        /// <param name="rkmsAP"></param> TR-31 formatted host key
        /// <param name="rkmsKB"></param> CSK Certificate
        /// <param name="rkmsKA"></param> Signature of Key Name and Host Key
        /// <param name="rmksNonce"></param> Nonce used to sign AP, KB, KA, and SC
        /// <param name="rkmsSC"></param> Storage Control may easier changed in the UI
        /// <param name="strCommand"></param> String containing command raw command string.
        /// <param name="responselog"></param> String containing debug data
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE Create_SetKeysCommandString(string deviceProtocol, string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string strCommand, ref string responselog)
        {
            // Unrecognised protocol names return NO_DATA_AVAILABLE before anything else runs.
            if ((deviceProtocol != "NGA") && (deviceProtocol != "IDG"))
            {
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];

            // Whatever storage control the caller passes is replaced with the hex of the single
            // byte 0x59 before either builder sees it.
            rkmsSC = Common.getHexStringFromBytes(new byte[] { 0x59 });

            RKIUtil rki = new RKIUtil();
            RETURN_CODE returnValue = RETURN_CODE.RETURN_CODE_UNKNOWN_COMMAND;
            responselog = "";

            if (deviceProtocol == "IDG")
            {
                // The IDG builder also writes to responselog, so on failure its own diagnostic
                // text is kept.
                if (rki.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand, ref responselog))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }
            }
            else if (deviceProtocol == "NGA")
            {
                // The NGA builder reports no detail, so a fixed error line is logged on failure.
                if (rki.cmdStringSetKey(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    responselog = "Command error Set Keys";
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Creates the Set Keys command - allows the specification of the function ID
        /// </summary>
        /// <param name="deviceProtocol"></param>
        /// <param name="hfunctionID"></param>
        /// <param name="rkmsKN"></param> Key name
        /// <param name="rkmsAP"></param> TR-31 formatted host key
        /// <param name="rkmsKB"></param> CSK Certificate
        /// <param name="rkmsKA"></param> Signature of Key Name and Host Key
        /// <param name="rmksNonce"></param> Nonce used to sign AP, KB, KA, and SC
        /// <param name="rkmsSC"></param> Storage Control may easier changed in the UI
        /// <param name="strCommand"></param> String containing command raw command string.
        /// <param name="responselog"></param> String containing debug data
        /// <returns></returns> RETURN_CODE object.
        public static RETURN_CODE Create_SetKeysCommandStringFunctionID(string deviceProtocol, string hfunctionID, string rkmsKN, string rkmsAP, string rkmsKB, string rkmsKA, string rmksNonce, string rkmsSC, ref string strCommand, ref string responselog)
        {
            if ((deviceProtocol != "NGA") && (deviceProtocol != "IDG"))
            {
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];

            // As in Create_SetKeysCommandString, the storage control argument is overwritten with
            // the hex of 0x59.
            rkmsSC = Common.getHexStringFromBytes(new byte[] { 0x59 });

            RKIUtil rki = new RKIUtil();
            RETURN_CODE returnValue = RETURN_CODE.RETURN_CODE_UNKNOWN_COMMAND;
            responselog = "";

            // hfunctionID has no effect on IDG. Only the NGA builder below receives it.
            if (deviceProtocol == "IDG")
            {
                if (rki.cmdStringSetKeyIDG(rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand, ref responselog))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }
            }
            else if (deviceProtocol == "NGA")
            {
                if (rki.cmdStringSetKeyWithFunctionID(hfunctionID, rkmsKN, rkmsAP, rkmsKB, rkmsKA, rmksNonce, rkmsSC, ref strCommand))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                else
                {
                    responselog = "Command error Set Keys";
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Creates the Key Verification command.
        /// </summary>
        /// <param name="deviceProtocol"></param> String, used to specify protocol
        /// <param name="rmksNonce"></param> 16 hex bytes nonce generated by the host, used to sign the PEDV and device nonce.
        /// <param name="strCommand"></param> String, used to return the raw command.
        /// <returns></returns> Command successful or fail.
        public static RETURN_CODE Create_KeyVerificationCommandString(string deviceProtocol, string rmksNonce, ref string strCommand)
        {
            // Unknown protocol names return NO_DATA_AVAILABLE. Builder failures for known
            // protocols return RETURN_CODE_FAILED.
            if ((deviceProtocol != "IDG") && (deviceProtocol != "NGA"))
            {
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            // Receives the IDG builder's diagnostics, which are thrown away because this method
            // returns no log.
            string responselog = "";

            RKIUtil rki = new RKIUtil();

            if (deviceProtocol == "IDG")
            {
                if (rki.cmdStringKeyVerificationIDG(rmksNonce, ref strCommand, ref responselog))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                return RETURN_CODE.RETURN_CODE_FAILED;
            }
            else if (deviceProtocol == "NGA")
            {
                if (rki.cmdStringKeyVerification(rmksNonce, ref strCommand))
                {
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                return RETURN_CODE.RETURN_CODE_FAILED;
            }

            return RETURN_CODE.RETURN_CODE_FAILED;
        }

        /// <summary>
        /// Creates the Key Verification command - allows the specification of the function ID.
        /// </summary>
        /// <param name="rmksNonce"></param> 16 hex bytes nonce generated by the host, used to sign the PEDV and device nonce.
        /// <param name="functionID"></param> FunctionID is the function ID used in the command.
        /// <param name="strCommand"></param> String, used to return the raw command.
        /// <returns></returns> Command successful or fail.
        public static RETURN_CODE Create_KeyVerificationCommandStringFunctionID(string rmksNonce, string functionID, ref string strCommand)
        {
            // Always uses the function-ID builder, with no protocol choice. Its bool result maps
            // to DO_SUCCESS or FAILED.
            RKIUtil rki = new RKIUtil();
            if (rki.cmdStringKeyVerificationFunctionID(rmksNonce, functionID, ref strCommand))
            {
                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }
            return RETURN_CODE.RETURN_CODE_FAILED;
        }

        /// <summary>
        /// Splits a hex ASN.1 blob into TR-31 payload, key type, KSN, key slot, key name and check
        /// value, all returned as hex. Checks run in a fixed order: empty blob, then empty
        /// password, then password mismatch. Each fails with its own log line and returns false.
        /// </summary>
        public static bool Parse_ASN1_Structure(string hPassword, string hASN1, ref string hTR31, ref string hKeyType, ref string hKSN, ref string hKeySlot, ref string hKeyName, ref string hCheckValue, ref string responselog)
        {
            bool successFlag = false;

            if (String.IsNullOrEmpty(hASN1))
            {
                responselog = "Invalid ASN";
                return successFlag;
            }
            if (String.IsNullOrEmpty(hPassword))
            {
                responselog = "Invalid password";
                return successFlag;
            }
            if (hPassword != ASN_pwd)
            {
                responselog = "Invalid password";
                return successFlag;
            }

            try
            {
                hASN1.Substring(24, hASN1.Length - 24);

                RKIUtil rki = new RKIUtil();
                byte[] data = Common.getByteArray(hASN1);

                // Each field is a one-byte length followed by that many bytes. The first length is
                // at byte 13, and the next length sits two bytes past the end of the current
                // field's content. Example: data[13] = 04 puts the TR-31 payload at 14..17, and
                // the key type length is read at 13+4+2 = 19.
                int pos = 13;
                int len = data[pos];
                byte[] h_payload = new byte[1]; 
                h_payload = new byte[len];
                // A length that runs past the end makes Array.Copy throw. The catch below then
                // returns false, though outputs assigned before that point keep their new values.
                Array.Copy(data, pos + 1, h_payload, 0, len);
                hTR31 = Common.getHexStringFromBytes(h_payload);
                pos = pos + h_payload.Length + 2;

                byte[] get_type = new byte[1];
                len = data[pos];
                get_type = new byte[len];
                Array.Copy(data, pos + 1, get_type, 0, get_type.Length);
                hKeyType = Common.getHexStringFromBytes(get_type);
                pos = pos + get_type.Length + 2;


                byte[] get_ksn = new byte[1];
                len = data[pos];
                get_ksn = new byte[len];
                Array.Copy(data, pos + 1, get_ksn, 0, get_ksn.Length);
                hKSN = Common.getHexStringFromBytes(get_ksn);
                pos = pos + get_ksn.Length + 2;

                byte[] get_slot = new byte[1];
                len = data[pos];
                get_slot = new byte[len];
                Array.Copy(data, pos + 1, get_slot, 0, get_slot.Length);
                hKeySlot = Common.getHexStringFromBytes(get_slot);
                pos = pos + get_slot.Length + 2;

                byte[] get_keyname = new byte[1];
                len = data[pos];
                get_keyname = new byte[len];
                Array.Copy(data, pos + 1, get_keyname, 0, get_keyname.Length);
                hKeyName = Common.getHexStringFromBytes(get_keyname);
                pos = pos + get_keyname.Length + 2;
                

                byte[] get_check_value = new byte[1];
                len = data[pos];
                get_check_value = new byte[len];
                Array.Copy(data, pos + 1, get_check_value, 0, get_check_value.Length);
                // The check value is the last field read, so pos is not advanced after it and any
                // trailing bytes are ignored.
                hCheckValue = Common.getHexStringFromBytes(get_check_value);

                successFlag = true;
            }

            catch (Exception error)
            {
                // The exception message becomes the whole log, and successFlag stays false.
                responselog = "Error: " + error.Message.ToString();
            }
            return successFlag;
        }

        /// <summary>
        /// Parses a device response from the key request command.
        /// </summary>
        /// <param name="deviceProtocol"></param> String, used to determine protocol
        /// <param name="strCommandData"></param> String, device response to parse
        /// <param name="KN"></param> String, KN device certificate key name
        /// <param name="strRSA"></param> String, strRSA device signed certificate
        /// <param name="deviceNonce"></param> String, 16 hex bytes generated by device.
        /// <param name="responselog"></param> String, debug data
        /// <returns></returns> RETURN_CODE Success or fail.
        public static RETURN_CODE Parse_KeyRequest(string deviceProtocol, string strCommandData, ref string KN, ref string strRSA, ref string deviceNonce, ref string responselog)
        {
            // Parses a hex key request reply taken from elsewhere into hex strings. The field
            // rules match the live RKI_KeyRequest: IDG big-endian from offset 0, NGA little-endian
            // from offset 6.
            RKIUtil rki = new RKIUtil();
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            byte[] cmd2 = new byte[1];
            responselog = "";
            // Only "NGA" and "IDG" are accepted. Any other name returns NO_DATA_AVAILABLE with an
            // empty log.
            if ((deviceProtocol != "NGA") && (deviceProtocol != "IDG"))
            {
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }

            rki = new RKIUtil();
            responselog = "";

            RETURN_CODE returnValue;
            byte[] maxkey = new byte[1];
            byte[] nonce_device = new byte[1];
            byte[] sign1 = new byte[1];
            int pos;

            if (deviceProtocol == "IDG")
            {
                nonce = Common.getByteArray(strCommandData);
                pos = 0;
                // Any field overrun returns RKI_FAILURE. The string outputs are written only after
                // all three fields have been read.
                if (!readLengthPrefixed(nonce, ref pos, true, ref maxkey) ||
                    !readLengthPrefixed(nonce, ref pos, true, ref nonce_device) ||
                    !readLengthPrefixed(nonce, ref pos, true, ref sign1))
                {
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }

                // KN keeps the hex case from Common.getHexStringFromBytes, while the nonce and
                // signature are uppercased.
                KN = Common.getHexStringFromBytes(maxkey).ToString();
                deviceNonce = Common.getHexStringFromBytes(nonce_device).ToUpper();
                strRSA = Common.getHexStringFromBytes(sign1).ToUpper();

                return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            returnValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            nonce = Common.getByteArray(strCommandData);

            // For these lengths the first readLengthPrefixed call below also fails, since offset 6
            // leaves no room for a two-byte length, so the method returns RKI_FAILURE either way.
            if (nonce.Length < 7)
            {
                returnValue = RETURN_CODE.RETURN_CODE_RKI_FAILURE;
            }

            // NGA replies put the three fields after a six-byte prefix, each with a little-endian
            // length.
            pos = 6;
            if (!readLengthPrefixed(nonce, ref pos, false, ref maxkey) ||
                !readLengthPrefixed(nonce, ref pos, false, ref nonce_device) ||
                !readLengthPrefixed(nonce, ref pos, false, ref sign1))
            {
                return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
            }

            KN = Common.getHexStringFromBytes(maxkey).ToString();
            deviceNonce = Common.getHexStringFromBytes(nonce_device).ToUpper();
            strRSA = Common.getHexStringFromBytes(sign1).ToUpper();

            return returnValue;
        }

        /// <summary>
        /// Parses the output of the Key Verification command.
        /// </summary>
        /// <param name="deviceProtocol"></param> Parameter used to determine protocol.
        /// <param name="strCommandData"></param> String to parse, device response.
        /// <param name="pedkKV"></param> String, key verification content
        /// <param name="pedkKA"></param> String, key verification signature
        /// <param name="pedknonce"></param> String, key verification nonce
        /// <param name="responselog"></param> String, debug data
        /// <returns></returns> RETURN_CODE Success on fail
        public static RETURN_CODE Parse_KeyVerification(string deviceProtocol, string strCommandData, ref string pedkKV, ref string pedkKA, ref string pedknonce, ref string responselog)
        {
            // Parses a hex key verification reply. IDG uses the same fixed three-field layout as
            // the IDG branch of RKI_KeyVerification, and NGA goes through
            // RKIUtil.parseKeyVerification. Unknown protocol names return NO_DATA_AVAILABLE.
            if ((deviceProtocol != "IDG") && (deviceProtocol != "NGA"))
            {
                return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            string txt = "";
            byte[] nonce = new byte[1];//send in or return
            byte[] cmd = new byte[1];
            byte[] cmd2 = new byte[1];
            byte[] PEDV_KeyInfo = null;
            byte[] PEDV_sign = null;
            byte[] returnedNonce = null;
            responselog = "";

            RKIUtil rki = new RKIUtil();
            RETURN_CODE returnValue = RETURN_CODE.RETURN_CODE_UNKNOWN_COMMAND;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            responselog = "";

            if (deviceProtocol == "IDG")
            {
                nonce = Common.getByteArray(strCommandData);
                try
                {
                    int first = 0;

                    // Lengths are read big-endian at offsets 0, 2+L1 and 4+L1+L2 before any copy.
                    // A short reply throws, and the catch below turns that into RKI_FAILURE.
                    PEDV_KeyInfo = new byte[nonce[1] + (nonce[0] * 256)];
                    int second = PEDV_KeyInfo.Length;
                    first = second;
                    returnedNonce = new byte[nonce[3 + first] + (nonce[2 + first] * 256)];
                    int third = returnedNonce.Length;
                    first = second + third;
                    PEDV_sign = new byte[nonce[5 + first] + (nonce[4 + first] * 256)];

                    // A reply with zero-length key info fails even when the nonce and signature
                    // fields are present.
                    if (PEDV_KeyInfo.Count() == 0)
                    {
                        responselog += "Keys verification failed. Missing ASN.1.";
                        return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }

                    Array.Copy(nonce, 2, PEDV_KeyInfo, 0, PEDV_KeyInfo.Length);
                    Array.Copy(nonce, 4 + PEDV_KeyInfo.Length, returnedNonce, 0, returnedNonce.Length);
                    Array.Copy(nonce, 6 + PEDV_KeyInfo.Length + returnedNonce.Length, PEDV_sign, 0, PEDV_sign.Length);

                    pedkKV = Common.getHexStringFromBytes(PEDV_KeyInfo);
                    txt = "PEDV ASN:" + pedkKV.ToUpper() + "\r\n";
                    pedkKA = Common.getHexStringFromBytes(PEDV_sign);
                    txt += "PEDV SIGN:" + pedkKA.ToUpper() + "\r\n";
                    pedknonce = Common.getHexStringFromBytes(returnedNonce);
                    txt += "PEDV NONCE-DEVICE:" + pedknonce.ToUpper() + "\r\n";
                    // On success the log holds only this line. The field dump built in txt is not
                    // returned.
                    responselog = "Keys verified successfully.";

                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
                catch (Exception)
                {
                    responselog = "IDG - Device keys verification failed.   \r\n";
                    responselog += "Error: System.IndexOutOfRangeException: Index was outside the bounds of the array.";
                    return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                }
            }
            else
            {
                // An empty NGA reply skips parsing and returns RETURN_CODE_UNKNOWN_COMMAND with an
                // empty log.
                if (!String.IsNullOrEmpty(strCommandData))
                {
                    returnValue = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    nonce = Common.getByteArray(strCommandData);

                    // The split into key info, nonce and signature is done by RKIUtil. A false
                    // result returns RKI_FAILURE, and the ref outputs stay as the caller passed
                    // them.
                    if (rki.parseKeyVerification(nonce, ref PEDV_KeyInfo, ref returnedNonce, ref PEDV_sign))
                    {
                        pedkKV = Common.getHexStringFromBytes(PEDV_KeyInfo);
                        txt += "PEDV ASN:" + pedkKV.ToUpper() + "\r\n";
                        pedkKA = Common.getHexStringFromBytes(PEDV_sign);
                        txt += "PEDV SIGN:" + pedkKA.ToUpper() + "\r\n";
                        pedknonce = Common.getHexStringFromBytes(returnedNonce);
                        txt += "PEDK NONCE:" + pedknonce.ToUpper() + "\r\n";
                        responselog = "Host verified key was succesfully loaded in the device. r\n";
                    }
                    else
                    {
                        txt = Common.getHexStringFromBytes(nonce);
                        responselog = "Host received an invalid device response to validate key was loaded.\r\n";
                        return RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                }
                return returnValue;
            }
        }
    }
}
