/*
 * Sends secure-message commands to the device through IDT_Device.SharedController, using command
 * byte 0x93 and a subcommand byte, but only while the device protocol is IDG or KB, and provides
 * hex and string conversion helpers. The nonce path runs in a fixed order: fetch a device nonce
 * with SMFG.GetDeviceNonce, build a hex string from the nonce, the serial number, the command
 * bytes and the file content, have pki_SecureMSG sign it through a SOAP web service, then pack the
 * file content and signature with CommandHelperRKI.create_IDGCommandString into the command data.
 * The timestamp path signs a 30-day UTC window instead of a nonce and works only over IDG. Other
 * methods send fields that the caller has already prepared. StringHelper keeps no state, and its
 * static ASCIItoHex encodes the serial number on the nonce path.
 */
using System;
using System.Linq;
using System.Text;
using GardaTia;
using System.Security.Cryptography;
using RKIUtility;

namespace SelnoLor
{
    public class SMSG
    {
        /// <summary>
        /// Sends caller-prepared fields as command 0x93, subcommand 0x00. It returns
        /// RETURN_CODE_NO_DATA_AVAILABLE when the protocol is neither IDG nor KB, and
        /// RETURN_CODE_ERR_INVALID_PARAMETER when the first field is empty or the command string
        /// can't be built. Otherwise it returns the device's result code. The device's response
        /// bytes stay in a local and are never handed back.
        /// </summary>
        public static RETURN_CODE SMSG_ActivatedRemoval(string[] ArrayString, ref string strResponse)
        {
            byte[] response = null;
            byte[] data = null;
            int timeout = 3000;
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            // This default is what the caller gets when the protocol check below fails and nothing
            // is sent.
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                // Only the first field is checked, and it is expected to hold the signature.
                if (string.IsNullOrEmpty(ArrayString[0]))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                string idgCommand = "";
                CommandHelperRKI objIDGCmd = new CommandHelperRKI();
                // Builds the IDG command as a hex string from the fields in their array order. If
                // the build fails, its error text is reported through strResponse.
                if (objIDGCmd.create_IDGCommandString(ArrayString, ref idgCommand, ref strResponse) == false)//create command
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                // The hex command text becomes the raw data bytes of the device command.
                data = Common.getByteArray(idgCommand);
                // Parsing the hex text "93" or "00" and taking element 0 yields the single command
                // or subcommand byte for the send.
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("93")[0],Common.getByteArray("00")[0], data, ref response, timeout, false, "");
            }
            return rt;
        }
        /// <summary>
        /// Same flow as SMSG_ActivatedRemoval, but with subcommand 0x01.
        /// </summary>
        public static RETURN_CODE SMSG_SetMSRWhitelist(string[] ArrayString, ref string strResponse)
        {
            byte[] response = null;
            byte[] data = null;
            int timeout = 3000;
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                if (string.IsNullOrEmpty(ArrayString[0]))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                string idgCommand = "";
                CommandHelperRKI objIDGCmd = new CommandHelperRKI();
                if (objIDGCmd.create_IDGCommandString(ArrayString, ref idgCommand, ref strResponse) == false)//create command 
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                data = Common.getByteArray(idgCommand);
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("93")[0], Common.getByteArray("01")[0], data, ref response, timeout, false, "");
            }
            return rt;
        }
        /// <summary>
        /// Sends the given bytes unchanged with subcommand 0x02 and a longer 5000 timeout. No
        /// signature check or command building happens here. ClearWhiteListNonce uses subcommand
        /// 0x04, not this one.
        /// </summary>
        public static RETURN_CODE SMSG_ClearMSRWhitelist(byte[] data)
        {
            byte[] response = null;
            int timeout = 5000;//5sec
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("93")[0], Common.getByteArray("02")[0], data, ref response, timeout, false, "");
            }
            return rt;
        }
        /// <summary>
        /// Same flow as SMSG_ActivatedRemoval with subcommand 0x03, the same subcommand that
        /// SetWhiteListNonce uses.
        /// </summary>
        public static RETURN_CODE SMSG_SetWhitelist(string[] ArrayString, ref string strResponse)
        {
            byte[] response = null;
            byte[] data = null;
            int timeout = 3000;
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                if (string.IsNullOrEmpty(ArrayString[0]))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                string idgCommand = "";
                CommandHelperRKI objIDGCmd = new CommandHelperRKI();
                if (objIDGCmd.create_IDGCommandString(ArrayString, ref idgCommand, ref strResponse) == false)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                data = Common.getByteArray(idgCommand);
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("93")[0], Common.getByteArray("03")[0], data, ref response, timeout, false, "");
            }
            return rt;
        }
        /// <summary>
        /// Signs and sends one command bound to a fresh device nonce. dataTosign and signdata
        /// return the exact text that was signed and the signer's output, so the caller can inspect
        /// them. Any failure code from the nonce fetch or the signing is returned unchanged.
        /// </summary>
        public static RETURN_CODE SMSG_SendCommandNonce(byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            byte[] response = null;
            byte[] data = null;
            int timeout = 3000;
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                byte[] Nonce = null;
                // The nonce must come before signing because it is the first part of the signed
                // data.
                rt = SMFG.GetDeviceNonce(serialnum, ref Nonce);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                string hexNonce = Common.getHexStringFromBytes(Nonce).ToUpper();
                string cmdBytes = Common.getHexStringFromBytes(commandbyte);
                string subcmdBytes = Common.getHexStringFromBytes(subcommandbyte);
                // Each character of the serial number becomes two hex digits, so serial "AB1"
                // becomes "414231".
                string sn=StringHelper.ASCIItoHex(serialnum);
                // Worked example: nonce bytes 01 02, serial "A", command 0x93, subcommand 0x05 and
                // empty file content give "0102" + "41" + "93" + "05" = "0102419305". fileContent
                // is joined as is and the whole string is then parsed by getByteArray, so it is
                // expected to be hex text.
                dataTosign = (hexNonce + sn
                                            + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte)
                                            + fileContent).ToUpper();
                // On success, signdata holds the service result text. On failure, it holds an
                // error text or is left unchanged.
                rt = pki_SecureMSG(Common.getByteArray(dataTosign), ref signdata);
                if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return rt;
                }
                // A successful call can still return an empty result, and the device command has
                // no meaning without a signature.
                if (string.IsNullOrEmpty(signdata))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                string[] ArrayString;
                // The field order is the order create_IDGCommandString packs them: the signature
                // alone, or the file content followed by the signature.
                if (string.IsNullOrEmpty(fileContent))
                {
                    ArrayString = new string[] { signdata };
                }
                else
                {
                    ArrayString = new string[] {  fileContent, signdata };
                }
                string idgCommand = "";
                CommandHelperRKI objIDGCmd = new CommandHelperRKI();
                if (objIDGCmd.create_IDGCommandString(ArrayString, ref idgCommand, ref strResponse) == false)
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }
                data = Common.getByteArray(idgCommand);
                // Only the first byte of commandbyte and of subcommandbyte goes into the command
                // header, although all of their bytes went into the signed data.
                rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(cmdBytes)[0], Common.getByteArray(subcmdBytes)[0], data, ref response, timeout, false, "");
            }
            return rt;
        }

        /// <summary>
        /// Timestamp variant of SMSG_SendCommandNonce: no nonce is fetched, and KB devices are
        /// refused along with every protocol other than IDG.
        /// </summary>
        public static RETURN_CODE SMSG_SendCommandTimestamp(byte[] commandbyte, byte[] subcommandbyte,  string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            byte[] response = null;
            byte[] data = null;
            int timeout = 3000;
            RETURN_CODE rt;
            if (IDT_Device.getProtocolType() != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                return rt;
            }
            
            // The validity window runs from now to 30 days from now, in UTC. The string format
            // comes from Utility.getStringTimeStamp. UtcNow is read twice, so the two ends can
            // differ by a tick beyond 30 days.
            string timestampFrom = Utility.getStringTimeStamp(System.DateTime.UtcNow);
            string timestampEnd = Utility.getStringTimeStamp(System.DateTime.UtcNow.AddDays(30));

            string subStart = timestampFrom;
            string subEnd = timestampEnd;
            
            // The start and end stamps are joined into one field, which is signed between the
            // command bytes and the file content and also sent as the first field.
            string timeStamp = subStart + subEnd;

            string cmdBytes = Common.getHexStringFromBytes(commandbyte);
            string subcmdBytes = Common.getHexStringFromBytes(subcommandbyte);
            dataTosign = (Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte)
                                       + timeStamp + fileContent).ToUpper();
            rt = pki_SecureMSG(Common.getByteArray(dataTosign), ref signdata);
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rt;
            }
            if (string.IsNullOrEmpty(signdata))
            {
                strResponse = "No signature found.";
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            // Unlike the nonce path, the file content is always sent as a field here, even when it
            // is empty.
            string[] ArrayString = new string[] { timeStamp, fileContent, signdata };
            string idgCommand = "";
            CommandHelperRKI objIDGCmd = new CommandHelperRKI();
            if (objIDGCmd.create_IDGCommandString(ArrayString, ref idgCommand, ref strResponse) == false)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            data = Common.getByteArray(idgCommand);
            rt = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(cmdBytes)[0], Common.getByteArray(subcmdBytes)[0], data, ref response, timeout, false, "");
            return rt;
        }
       
       

        /// <summary>
        /// Gets a signature for commandData from the certificate SOAP service and writes the
        /// service's text reply to response. It returns RETURN_CODE_FAILED for empty input (leaving
        /// response unchanged), for any exception (with response set to "Error: " plus the
        /// message), or when the reply contains "errorlist". Otherwise it returns success. A null
        /// commandData throws inside the try and is reported as a failure.
        /// </summary>
        public static RETURN_CODE pki_SecureMSG( byte[] commandData, ref string response)
        {
            GardaTia.RETURN_CODE rt = GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            string hex;
            try
            {
                if (commandData.Length == 0)
                {
                    rt = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    return rt;
                }
                hex = Common.getHexStringFromBytes(commandData);
                
                string tolken = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                
                GardaTia.PKIService.CertServiceSoapClient ws = new GardaTia.PKIService.CertServiceSoapClient();
                GardaTia.PKIService2.SecuredWebServiceHeader hd = new GardaTia.PKIService2.SecuredWebServiceHeader();
                hd.Username = System.Environment.UserDomainName + "\\" + System.Environment.UserName;
                hd.Password = "";
                hd.DeviceSerialNumber = "0";
                hd.AuthenticatedToken = tolken;
                hd.EchoMsg = tolken;
                // The service receives the data as upper-case hex text, not as raw bytes.
                hd.DataContent = hex.ToUpper();
                string result;
                // Close is used on success and Abort on failure, because a WCF client whose
                // channel has faulted throws when it is closed. The rethrow then reaches the outer
                // catch, which turns it into RETURN_CODE_FAILED.
                try
                {
                    result = ws.MSGSigning(hd).ToString();
                    ws.Close();
                }
                catch
                {
                    ws.Abort();
                    throw;
                }
                response = result;
                // The error test is a plain, case-sensitive substring match on the reply text, and
                // the reply is still returned in response when it fails.
                if (result.Contains("errorlist"))
                {
                    rt = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                }
                return rt;
            }
            catch (Exception ex)
            {
                response = "Error: " + ex.Message.ToString();
                rt = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                return rt;
            }
        }

        /// <summary>
        /// Nonce-signed command 0x93, subcommand 0x00. SMSG_SendCommandNonce checks the protocol
        /// again with the same rule.
        /// </summary>
        public static RETURN_CODE ActivateRemovalNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                byte[] byteCommand = { 0x93 };
                byte[] subcommandbyte = { 0x00 };
                rt = SMSG_SendCommandNonce(byteCommand, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return rt;
        }

        /// <summary>
        /// Nonce-signed command 0x93, subcommand 0x03.
        /// </summary>
        public static RETURN_CODE SetWhiteListNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                byte[] byteCommand = { 0x93 };
                byte[] subcommandbyte = { 0x03 };
                rt = SMSG_SendCommandNonce(byteCommand, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return rt;
        }
        /// <summary>
        /// Nonce-signed command 0x93, subcommand 0x04.
        /// </summary>
        public static RETURN_CODE ClearWhiteListNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                byte[] byteCommand = { 0x93 };
                byte[] subcommandbyte = { 0x04 };
                rt = SMSG_SendCommandNonce(byteCommand, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return rt;
        }
        /// <summary>
        /// Nonce-signed command 0x93, subcommand 0x05.
        /// </summary>
        public static RETURN_CODE SetUTCNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE rt;
            GardaTia.DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            rt = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                byte[] byteCommand = { 0x93 };
                byte[] subcommandbyte = { 0x05 };
                rt = SMSG_SendCommandNonce(byteCommand, subcommandbyte, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return rt;

        }
   
    }
    /// <summary>
    /// Hex and text conversion helpers. The instance methods need a StringHelper object, while
    /// ASCIItoHex and the timestamp builders are static.
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// Parses a hex value and writes it back in lower case with at least two digits: "A"
        /// becomes "0a" and "1FF" stays "1ff". Non-hex input throws FormatException.
        /// </summary>
        public string Formatx2(string value)
        {
            int Part = Convert.ToInt32(value, 16);
            return Part.ToString("x2");
        }
        /// <summary>
        /// Normalises a comma-separated hex list. Blank items are dropped and each value is
        /// re-emitted as lower-case, two-digit hex, so "A, 1f,,3" becomes "0a,1f,03". A non-hex
        /// item throws.
        /// </summary>
        public string CleanStringArray(string hexstring)
        {
            string[] strarray = hexstring.Split(',');
            string newStr = "";
            var newStringBuilder = new StringBuilder();

            int index = 0;
            foreach (string item in strarray)
            {
                if (!string.IsNullOrEmpty(item.Trim()))
                {
                    int _int = Convert.ToInt32(item.Trim(), 16);
                    newStringBuilder.Append(_int.ToString("x2")+",");
                }
                index++;
            }
            newStr = newStringBuilder.ToString();
            if (newStr.Length > 0)
                newStr = newStr.Substring(0, newStr.ToString().Length - 1);
            return newStr;
        }
        /// <summary>
        /// Keeps only hex digits, drops a trailing unpaired digit, then converts each pair to a
        /// byte. For example, "0A:1B:C" becomes "0A1BC", then "0A1B", then {0x0A, 0x1B}. Input with
        /// no hex digits gives an empty array.
        /// </summary>
        public byte[] GetBytes(string hexString)
        {
            string newString = "";
            char c;
            for (int i = 0; i < hexString.Length; i++)
            {

                c = hexString[i];
                if (IsHexDigit(c))
                    newString += c;

            }

            if (newString.Length % 2 != 0)
            {
                newString = newString.Substring(0, newString.Length - 1);
            }

            byte[] returnBytes = new byte[newString.Length / 2];
            int cnt = 0;
            for (int i = 0; i < returnBytes.Length; i++)
            {
                string tube = new string(new char[2] { 
                      newString[cnt], newString[cnt + 1]
                    });
                returnBytes[i] = HexToByte(tube);
                cnt += 2;

            }
            return returnBytes;
        }
        /// <summary>
        /// Writes each character's UTF-16 code as upper-case hex with at least two digits, so "A1"
        /// becomes "4131". A character above 0xFF produces more than two digits, which breaks the
        /// fixed pairing.
        /// </summary>
        public string ConvertStringToHexString(string _regString)
        {
            string HexValue = "";
            string StrValue = string.Empty;
            StrValue = _regString;
            for (int i = 0; i < StrValue.Length; i++)
            {
                char TempChar = StrValue[i];
                int TempAsciiTocode = TempChar;
                HexValue = HexValue + TempAsciiTocode.ToString("X2");
            }
            return HexValue;
           
        }
        public byte ConvertHexToByte(string hex)
        {
            return (HexToByte(hex));
        }
        /// <summary>
        /// Appends lower-case hex to whatever HexString already holds, so the caller should pass an
        /// empty string. A null array makes Count throw before anything is appended, and the method
        /// returns false.
        /// </summary>
        public bool getHexStringFromBytes(byte[] arrayByte, ref string HexString)
        {
            try
            {
                string strHex = "";
                int count = arrayByte.Count();
                for (int i = 0; i < arrayByte.Count(); i++)
                {
                    strHex = int.Parse(arrayByte[i].ToString()).ToString("x2");
                    HexString += strHex;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        /// <summary>
        /// Concatenates the elements in order. A null element throws.
        /// </summary>
        public static string ArrayToString(string[] arrayString)
        {
            string _str = "";
            for (int i = 0; i < arrayString.Count(); i++)
            {
                _str = _str + arrayString[i].ToString();
            }
            return _str;
        }
     
        /// <summary>
        /// Appends each byte's lower-case hex to the element at the same index. arrayHex must be at
        /// least as long as arrayByte. If it is shorter, the method returns false after the earlier
        /// elements have already been changed.
        /// </summary>
        public bool ArrayByteToArrayHex(byte[] arrayByte, ref string[] arrayHex)
        {
            try
            {
                int count = arrayByte.Count();
                for (int i = 0; i < count; i++)
                {
                    int value = int.Parse(arrayByte[i].ToString());
                    arrayHex[i] += value.ToString("x2");
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
      
        /// <summary>
        /// Same filtering and odd-digit trimming as GetBytes, but returns the pairs as text joined
        /// by commas, so "0a-1b-2" becomes "0a,1b".
        /// </summary>
        public string ParseHexWithComma(string hexString)
        {
            string newString = "";
            string finalStr = "";
            char c;
            for (int i = 0; i < hexString.Length; i++)
            {

                c = hexString[i];
                if (IsHexDigit(c))
                    newString += c;
            }

            if (newString.Length % 2 != 0)
            {
                newString = newString.Substring(0, newString.Length - 1);
            }

            string[] arrayHex = new string[newString.Length / 2];
            int cnt1 = 0;
            for (int i = 0; i < arrayHex.Length; i++)
            {
                string tube1 = new string(new char[2] { 
                      newString[cnt1], newString[cnt1 + 1]
                    });
                finalStr = finalStr + tube1 + ",";
                cnt1 += 2;
            }
            if (finalStr.Length > 0)
                finalStr = finalStr.Substring(0, finalStr.Length - 1);
            return finalStr;

        }
        /// <summary>
        /// Splits text into two-character pieces, resizing arrayString to fit. A single character
        /// is padded ("A" becomes ["0A"]), an odd trailing character is dropped ("ABC" becomes
        /// ["AB"]), and empty input gives an empty array. Characters are not checked for being hex,
        /// and the method always returns true.
        /// </summary>
        public bool StringToArray(string hexString, ref string[] arrayString)
        {
            string newString = "";
            bool isSuccess = false;
            if (hexString.Length == 1)
            {
                Array.Resize(ref arrayString, 1);
                arrayString[0] = "0" + hexString;
                isSuccess = true;
            }
            else
            {
                newString = hexString;
                if (newString.Length % 2 != 0)
                {
                    newString = newString.Substring(0, newString.Length - 1);
                }

                int size = newString.Length / 2;
                Array.Resize(ref arrayString, size);
                char[] c = hexString.ToCharArray();
                int count = c.Count();
                int cnt = 0;
                for (int i = 0; i < size; i++)
                {
                    string tube2 = c[cnt].ToString();
                    string tube1 = c[cnt + 1].ToString();
                    if (string.IsNullOrEmpty(tube2) || string.IsNullOrEmpty(tube1))
                    {
                        break;
                    }
                    string tube = new string(new char[2] { 
                      c[cnt], c[cnt + 1]
                    });
                    arrayString[i] = tube.ToString();
                    cnt += 2;

                }
                isSuccess = true;
            }

            return isSuccess;
        }

        /// <summary>
        /// Upper-cases the character, then accepts codes from 'A' to 'F' or from '0' to '9'.
        /// </summary>
        static bool IsHexDigit(Char c)
        {
            // Look for this character in the digits
            int ucDigitOffset = Convert.ToInt32('A');
            int lcDigitOffset = Convert.ToInt32('0');

            c = Char.ToUpper(c);
            int vOff = Convert.ToInt32(c);

            if (vOff >= ucDigitOffset && vOff < ucDigitOffset + 6)
                return true;
            if (vOff >= lcDigitOffset && vOff < lcDigitOffset + 10)
                return true;

            return false;

        }

      
        /// <summary>
        /// Accepts one or two characters and throws ArgumentException otherwise. byte.Parse throws
        /// FormatException on non-hex text.
        /// </summary>
        static byte HexToByte(string hex)
        {
            if (hex.Length > 2 || hex.Length <= 0)
                throw new ArgumentException("hex must be 1 or 2 characters in length");
            byte newByte = byte.Parse(hex, System.Globalization.NumberStyles.HexNumber);
            return newByte;
        }
        /// <summary>
        /// Casts each character to a byte and writes it as two lower-case hex digits, so "AB1"
        /// becomes "414231". A character above 0xFF keeps only its low 8 bits.
        /// </summary>
        public static string ASCIItoHex(string Value)
        {
            StringBuilder sb = new StringBuilder();
            string value = Value;
            for (int i = 0; i < value.Length; i++)
            {
                byte b = (byte)value[i];
                sb.Append(string.Format("{0:x2}", b));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds a 12-character stamp from the current UTC time as two-digit upper-case hex fields
        /// in this order: hour, minute, century part of the year, year within the century, month,
        /// day. For example, hour 14 becomes "0E" and a year ending in 24 contributes "18". The
        /// Substring calls assume a four-digit year.
        /// </summary>
        public static string getUTCDateString()
        {
         
            System.DateTime dt = System.DateTime.UtcNow;
            string syear = dt.Year.ToString();
            string shours = short.Parse(dt.Hour.ToString()).ToString("X2");
            string sminutes = short.Parse(dt.Minute.ToString()).ToString("X2");
            string first2Year = dt.Year.ToString();
            string last2Year = "";
            last2Year = short.Parse(syear.Substring(2, syear.Length - 2)).ToString("X2");
            first2Year = short.Parse(syear.Substring(0, syear.Length - 2)).ToString("X2");
            string smonth = short.Parse(dt.Month.ToString()).ToString("X2");
            string sday = short.Parse(dt.Day.ToString()).ToString("X2");
            return shours + sminutes + first2Year + last2Year + smonth + sday;

        }

        /// <summary>
        /// Builds a 12-character stamp from the current UTC time as two-digit upper-case hex fields
        /// in this order: year within the century, month, day, hour, minute, second. For example,
        /// second 59 becomes "3B".
        /// </summary>
        public static string getSMFG_TimeStamp1()
        {

            System.DateTime dt = System.DateTime.UtcNow;
            string syear = dt.Year.ToString();
            string first2Year = dt.Year.ToString();
            string last2Year = "";
            last2Year = short.Parse(syear.Substring(2, syear.Length - 2)).ToString("X2");
            first2Year = short.Parse(syear.Substring(0, syear.Length - 2)).ToString("X2");
            string smonth = short.Parse(dt.Month.ToString()).ToString("X2");
            string sday = short.Parse(dt.Day.ToString()).ToString("X2");
            string shours = short.Parse(dt.Hour.ToString()).ToString("X2");
            string sminutes = short.Parse(dt.Minute.ToString()).ToString("X2");
            string ssecs = short.Parse(dt.Second.ToString()).ToString("X2");
            return last2Year + smonth + sday + shours + sminutes + ssecs;         
        }

    }
}
