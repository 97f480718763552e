/*
 * Reads device certificates and nonces and sends signed manufacturing commands to a connected
 * device, choosing one of two paths from IDT_Device.getProtocolType(). On the NGA path, command
 * frames are built as hex strings by RKIUtil and sent through MilaRexComm.sendCommand. On the
 * other protocols, payloads are packed by CommandHelperRKI.create_IDGCommandString and sent with
 * device_sendVivoCommandP2_ext as a command/sub-command byte pair. Signed commands follow a fixed
 * order: read a device nonce (or build a timestamp), concatenate it with the serial number,
 * command bytes and file content into a hex "data to sign", get a signature from the PKIWeb API
 * through pki_SecureMFG or pki_SecureMFGWithUser, then append that signature to the payload and
 * send it. The class keeps no state of its own; everything a call depends on is the controller's
 * current protocol and device type plus the ref parameters it writes back.
 */
using GardaTia;
using PKIWeb;
using RKIUtility;
using System;

namespace SelnoLor
{
	/// <summary>
	/// Static-only helper: results come back as RETURN_CODE values, while certificates, nonces,
	/// signed data and human-readable log text are returned through ref parameters that callers
	/// must pass in initialised.
	/// </summary>
	public class SMFG
	{
        /// <summary>
        /// Returns a single certificate in certCSK. On NGA it sends a 0x32 command and parses the
        /// certificate out of the reply frame; on every other protocol it sends 92-00 and hands the
        /// reply bytes back unparsed.
        /// </summary>
        public static GardaTia.RETURN_CODE GetDeviceCert(ref byte[] certCSK, int timeout = 30000)
        {
            RETURN_CODE result;
            System.Byte[] CertName = new System.Byte[1];
            System.Byte[] respCert = null;

            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                byte[] sRSP = new byte[1];
                byte[] deviceResponse = new byte[1];
                byte[] nonceresponse = new byte[1];
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string _dataTosign = "";
                string[] filecontent = new string[0];
                // Command head defaults to "0x75"; Spectrum Pro devices get "0x76", and the head
                // is combined with sub-command "0x32" to build the request.
                string _head = "0x75";
                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    _head = "0x76";
                }
                util.createCommandString(filecontent, _head, "0x32", ref _dataTosign);
                byte[] command = Common.getByteArray(_dataTosign);

                // The caller's timeout is overwritten here, so on NGA the request always waits
                // 10000 ms; the parameter only reaches the non-NGA branch.
                timeout = 10000;
                result = MilaRexComm.sendCommand(command, ref sRSP, true, timeout, "");
                // A reply shorter than two bytes or not starting with 0x06 is a failure. Only
                // replies of exactly 3, 6 or 7 bytes that start with 0x15 carry an error code,
                // read big-endian from bytes 1-2: 15 01 02 gives 0x0102 = 258. Any other failed
                // reply keeps the return code from sendCommand.
                if (sRSP.Length < 2 || sRSP[0] != 0x06)
                {
                    if (sRSP.Length == 3 ||
                        sRSP.Length == 6 ||
                        sRSP.Length == 7)
                    {
                        // device returned an error response
                        if (sRSP[0] == 0x15)
                        {
                            result = (RETURN_CODE)(((UInt32)sRSP[1] << 8) + sRSP[2]);
                        }
                    }
                }

                // The certificate length is little-endian in bytes 4-5: 0x20 then 0x03 gives 32 +
                // 3*256 = 800, so the reply must hold at least 6 + 800 = 806 bytes. Replies under
                // 6 bytes yield -1 and fail the check below.
                int certLength = sRSP.Length >= 6 ? sRSP[4] + sRSP[5] * 256 : -1;
                // When the certificate does not fit in the reply, a success code from the
                // transport is turned into NO_DATA_AVAILABLE, but any device error code parsed
                // above is returned unchanged. In both cases certCSK is left as the caller passed
                // it.
                if (certLength < 0 || sRSP.Length < 6 + certLength)
                {
                    if (result == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                    }
                    return result;
                }
                // The copy does not look at the first status byte again, so a reply that fits the
                // length check fills certCSK even when an error code was parsed above; the
                // returned code still reflects that error.
                certCSK = new byte[certLength];
                Array.Copy(sRSP, 6, certCSK, 0, certCSK.Length);
            }
            else//IDG and KIOSK
            {
                // Non-NGA path: command 92-00 with a null payload and the caller's timeout, with
                // the raw device reply written straight into certCSK.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], respCert, ref certCSK, timeout);
            }

            return result;
        }

        /// <summary>
        /// Returns up to two certificates, CSK and CEK. Non-NGA replies are parsed in one of three
        /// ways depending on a marker and the reply size. The NGA reply carries the CEK first and
        /// then the CSK, each with its own two-byte length. certCEK is only written when a CEK is
        /// found, so callers must not assume it changed.
        /// </summary>
        public static GardaTia.RETURN_CODE GetDeviceCert2(ref byte[] certCSK, ref byte[] certCEK, int timeout = 30000)
        {
            System.Byte[] respCert = null;
            // This initial code is replaced in both switch branches before the method returns.
            RETURN_CODE result = RETURN_CODE.RETURN_CODE_RKI_FAIL_CANNOT_INITIALIZE;
            System.Byte[] deviceResponse = new System.Byte[1];
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            switch (protocolType)
            {
                default:
                    // Every protocol other than NGA lands here, including UNKNOWN, and sends 92-00
                    // with the caller's timeout.
                    result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], respCert, ref deviceResponse, timeout);
                    String responseHex = Common.getHexStringFromBytes(deviceResponse).ToUpper();
                    int tempInteger = deviceResponse.Length;
                    // certCSK starts as a full copy of the raw reply. If neither parsing branch
                    // below replaces it, the caller receives the unparsed bytes.
                    certCSK = new byte[tempInteger];
                    Array.Copy(deviceResponse, 0, certCSK, 0, deviceResponse.Length);
                    // When the uppercase hex of the reply contains this fixed marker, the reply is
                    // read with the same layout as the NGA single-certificate frame: a
                    // little-endian length in bytes 4-5 and the certificate from byte 6.
                    if (responseHex.Contains("066746F4D6020000"))
                    {
                        // If the declared length runs past the reply, the method returns
                        // NO_DATA_AVAILABLE. certCSK still holds the raw copy made above.
                        if (deviceResponse.Length < 6 || deviceResponse.Length < 6 + deviceResponse[4] + deviceResponse[5] * 256)
                        {
                            result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                            break;
                        }
                        certCSK = new byte[deviceResponse[4] + deviceResponse[5] * 256];
                        Array.Copy(deviceResponse, 6, certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        // Replies longer than 1000 bytes without the marker are read as
                        // length-prefixed blocks with big-endian lengths. Bytes 03 20 give 3*256 +
                        // 32 = 800, so the CSK occupies bytes 2..801.
                        if (tempInteger > 1000)
                        {
                            String responseHex1 = Common.getHexStringFromBytes(deviceResponse);
                            int responseLen = deviceResponse.Length;
                            int cskLen = deviceResponse[1] + deviceResponse[0] * 256;
                            // The reply must hold the two length bytes plus the whole CSK;
                            // otherwise NO_DATA_AVAILABLE is returned with certCSK still the raw
                            // copy.
                            if (responseLen < 2 + cskLen)
                            {
                                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                                break;
                            }
                            certCSK = new byte[cskLen];
                            int cskLenNew = certCSK.Length;
                            Array.Copy(deviceResponse, 2, certCSK, 0, certCSK.Length);
                            String cskHex = Common.getHexStringFromBytes(certCSK);
                            // stepper is the index of the CEK length field just after the CSK.
                            // With an 800-byte CSK it is 802, the CEK length is in bytes 802-803
                            // and the CEK starts at 804.
                            int stepper = cskLenNew + 2;
                            // A CEK is read only when both of its length bytes exist. A reply that
                            // ends right after the CSK returns with certCEK untouched and the
                            // transport result unchanged.
                            if (responseLen > stepper + 1)
                            {
                                string certcCekString = deviceResponse[stepper].ToString();
                                string certCEKLen = deviceResponse[stepper + 1].ToString();
                                // Same big-endian rule as the CSK: the CEK length is
                                // deviceResponse[stepper]*256 + deviceResponse[stepper+1], and the
                                // whole CEK must fit inside the reply.
                                if (responseLen < stepper + 2 + deviceResponse[stepper + 1] + deviceResponse[stepper] * 256)
                                {
                                    result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                                    break;
                                }
                                certCEK = new byte[deviceResponse[stepper + 1] + deviceResponse[stepper] * 256];
                                Array.Copy(deviceResponse, stepper + 2, certCEK, 0, certCEK.Length);
                                String CEKHex = Common.getHexStringFromBytes(certCEK);

                            }
                        }
                    }
                    // A reply of 1000 bytes or fewer without the marker ends here, leaving certCSK
                    // as the raw reply and the transport result as returned.
                    break;
                // NGA replies carry two certificates back to back, each with its own little-endian
                // length field.
                case DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA:
                    result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                    System.Byte[] sRSP = new System.Byte[1];
                    System.Byte[] deviceResponse1 = new System.Byte[1];
                    System.Byte[] nonceresponse = new System.Byte[1];
                    RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                    string _dataTosign = "";
                    string[] filecontent = new string[0];
                    // Only the Spectrum Pro gets head "0x76" and a fixed 10000 ms timeout; other
                    // NGA devices use "0x75" with the caller's timeout.
                    if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                    {
                        util.createCommandString(filecontent, "0x76", "0x32", ref _dataTosign);
                        timeout = 10000;
                    }
                    else
                    {
                        util.createCommandString(filecontent, "0x75", "0x32", ref _dataTosign);
                    }
                    result = MilaRexComm.sendCommand(Common.getByteArray(_dataTosign), ref sRSP, true, timeout, "");
                    // Same status handling as in GetDeviceCert: only 3-, 6- or 7-byte replies
                    // starting with 0x15 replace the result with the big-endian code in bytes 1-2.
                    if (sRSP.Length < 2 || sRSP[0] != 0x06)
                    {
                        if (sRSP.Length == 3 ||
                            sRSP.Length == 6 ||
                            sRSP.Length == 7)
                        {
                            // device returned an error response
                            if (sRSP[0] == 0x15)
                            {
                                result = (RETURN_CODE)(((UInt32)sRSP[1] << 8) + sRSP[2]);
                            }
                        }
                    }
                    // The CEK length is little-endian in bytes 6-7, and the CEK starts at byte 8.
                    int cekLength = sRSP.Length >= 8 ? sRSP[6] + sRSP[7] * 256 : -1;
                    // The || chain short-circuits, so the CSK length bytes at 8+cekLength and
                    // 9+cekLength are read only after the reply is known to hold at least
                    // 10+cekLength bytes. The last test then requires the whole CSK to fit as
                    // well.
                    if (cekLength < 0 || sRSP.Length < 10 + cekLength ||
                        sRSP.Length < 10 + cekLength + sRSP[8 + cekLength] + sRSP[9 + cekLength] * 256)
                    {
                        if (result == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                        }
                        break;
                    }
                    // Both device branches extract the same layout. With a CEK length of 500 (F4
                    // 01), the CEK is bytes 8..507, the CSK length is read from bytes 508-509, and
                    // the CSK starts at byte 510.
                    if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                    {
                        certCEK = new byte[sRSP[6] + sRSP[7] * 256];
                        certCSK = new byte[sRSP[8 + certCEK.Length] + sRSP[9 + certCEK.Length] * 256];
                        Array.Copy(sRSP, 8, certCEK, 0, certCEK.Length);
                        Array.Copy(sRSP, 10 + certCEK.Length, certCSK, 0, certCSK.Length);
                    }
                    else
                    {
                        certCEK = new byte[sRSP[6] + sRSP[7] * 256];
                        certCSK = new byte[sRSP[8 + certCEK.Length] + sRSP[9 + certCEK.Length] * 256];
                        Array.Copy(sRSP, 8, certCEK, 0, certCEK.Length);
                        Array.Copy(sRSP, 10 + certCEK.Length, certCSK, 0, certCSK.Length);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Like GetDeviceCert, but the raw NGA reply is also returned in deviceResponse. The NGA
        /// request uses head "0x76" for every device type and a fixed 10000 ms timeout; the non-NGA
        /// path waits 30000 ms.
        /// </summary>
        public static GardaTia.RETURN_CODE GetDeviceCertReturnResponse(ref byte[] certCSK, ref byte[] deviceResponse)
        {
            RETURN_CODE result;
            System.Byte[] deviceRSP = new System.Byte[1];
            System.Byte[] sRSP = new System.Byte[1];
            System.Byte[] nonceresponse = new System.Byte[1];
            System.Byte[] respCert = null;
            
            int timeout = 30000;
            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string _dataTosign = "";
                string[] filecontent = new string[0];
                util.createCommandString(filecontent, "0x76", "0x32", ref _dataTosign);
                // deviceResponse is replaced by the raw reply, so the caller can inspect the whole
                // frame even when no certificate can be extracted.
                result = MilaRexComm.sendCommand(Common.getByteArray(_dataTosign), ref deviceResponse, true, 10000, "");
                if (deviceResponse.Length < 2 || deviceResponse[0] != 0x06)
                {
                    if (deviceResponse.Length == 3 ||
                        deviceResponse.Length == 6 ||
                        deviceResponse.Length == 7)
                    {
                        // device returned an error response
                        if (deviceResponse[0] == 0x15)
                        {
                            result = (RETURN_CODE)(((UInt32)deviceResponse[1] << 8) + deviceResponse[2]);
                        }
                    }
                }

                // Little-endian length in bytes 4-5, with the certificate from byte 6. A success
                // code becomes NO_DATA_AVAILABLE when the certificate does not fit.
                int certLength = deviceResponse.Length >= 6 ? deviceResponse[4] + deviceResponse[5] * 256 : -1;
                if (certLength < 0 || deviceResponse.Length < 6 + certLength)
                {
                    if (result == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                    }
                    return result;
                }
                certCSK = new byte[certLength];

                Array.Copy(deviceResponse, 6, certCSK, 0, certCSK.Length);
            }
            else//IDG
            {
                // On this path only certCSK receives the reply; deviceResponse keeps whatever the
                // caller passed in.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("92")[0], Common.getByteArray("00")[0], respCert, ref certCSK, timeout);
            }
            return result;
        }

        /// <summary>
        /// Sends an already signed CRL payload as 91-04. ArrayString must hold at least one
        /// element, and the first must be non-empty; that first element is taken as the signature,
        /// and an empty one yields KEY_NOT_FOUND with a message.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_SetCRL(string[] ArrayString, ref string strResponse)
        {
            string hexString = "";
            byte[] response = null;
            byte[] commandbyte = null;
            int previousTimeout = 3000;

            GardaTia.RETURN_CODE _signResult = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            // Only IDG and KB are handled. Every other protocol returns NO_DATA_AVAILABLE and
            // leaves strResponse unchanged.
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                if (string.IsNullOrEmpty(ArrayString[0])){
                    strResponse = "No signature found.";
                    return GardaTia.RETURN_CODE.RETURN_CODE_KEY_NOT_FOUND;
                }
                
                CommandHelperRKI _commandHelper = new CommandHelperRKI();
                // The helper turns the string array into one hex payload. When it reports failure,
                // strResponse holds whatever it wrote there and the method returns FAILED.
                if (!_commandHelper.create_IDGCommandString(ArrayString, ref hexString, ref strResponse))
                {
                    return RETURN_CODE.RETURN_CODE_FAILED;
                }

                commandbyte = Common.getByteArray(hexString);
              
                // Fixed 3000 ms timeout. The device reply bytes are not returned to the caller;
                // only the code and a text line are.
                _signResult = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("91")[0], Common.getByteArray("04")[0], commandbyte, ref response, previousTimeout);
                if (_signResult == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // strResponse is overwritten rather than appended, so any text the command
                    // helper wrote is replaced by this success or error line.
                    strResponse = "Successfully signed command 91-04" + "\r\n";
                }
                else
                {
                    strResponse = "SMFG Set CRL Error: " + errorCode.getErrorString(_signResult) + "\r\n";
                }
            }
            else
            {
                _signResult = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }

            return _signResult;
        }

        /// <summary>
        /// Mirror of SMFG_SetCRL using 91-05, but the protocol test is inverted: only NGA and
        /// UNKNOWN are refused, so any other protocol value is sent. An empty first element returns
        /// FAILED instead of KEY_NOT_FOUND.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_RemoveCRL(string[] ArrayString, ref string strResponse)
        {
            String hexString = "";
            byte[] response = null;
            byte[] commandbyte = null;
            int previousTimeout = 3000;
            GardaTia.RETURN_CODE _signResult = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                _signResult = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            else
            {
                // The returned code here is the initial FAILED value, not a dedicated "not found"
                // code.
                if (string.IsNullOrEmpty(ArrayString[0]))
                {
                    strResponse = "No signature found.";
                    return _signResult;
                }

                CommandHelperRKI _commandHelper = new CommandHelperRKI();
                if (!_commandHelper.create_IDGCommandString(ArrayString, ref hexString, ref strResponse))
                {
                    return _signResult;
                }

                commandbyte = Common.getByteArray(hexString);
                // Sub-command 0x05 with a 3000 ms timeout. strResponse is then overwritten with
                // the outcome line.
                _signResult = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("91")[0], Common.getByteArray("05")[0], commandbyte, ref response, previousTimeout);
                if (_signResult == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strResponse = "Successfully signed command 91-05" + "\r\n";
                }
                else
                {
                    strResponse = "SMFG Remove CRL Error: " + errorCode.getErrorString(_signResult) + "\r\n";
                }
            }

            return _signResult;
        }

        /// <summary>
        /// Reads a device nonce into devicenonce. NGA devices get the serial number in the request;
        /// other protocols send 91-08 with no payload.
        /// </summary>
        public static GardaTia.RETURN_CODE GetDeviceNonce(string _serialnum, ref byte[] devicenonce)
        {
            RETURN_CODE result;
            System.Byte[] reqNonce = null;
            System.Byte[] deviceRSP = new System.Byte[1];
            int previousTimeout = 3000;
            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                byte[] sRSP = new byte[1];
                String outputString = Common.hexStringToString(_serialnum);
                // The serial is prefixed with six '0' characters before hex conversion: "AB12"
                // becomes "000000AB12", and that string is converted by StringHelper.ASCIItoHex
                // and then to bytes.
                sRSP = Common.getByteArray(SelnoLor.StringHelper.ASCIItoHex("000000" + _serialnum));
                result = IDT_Device.sharedController.device_getNonce(sRSP, ref devicenonce);
            }
            else
            {
                // Non-NGA nonce request: 91-08, null payload, 3000 ms timeout, with the reply
                // written straight into devicenonce.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("91")[0], Common.getByteArray("08")[0], reqNonce, ref devicenonce, previousTimeout);
            }

            return result;
        }

        /// <summary>
        /// Same as GetDeviceNonce except that the non-NGA request carries a one-byte payload
        /// instead of null.
        /// </summary>
        public static GardaTia.RETURN_CODE GetDeviceNonceSpectrumPro(string _serialnum, ref byte[] devicenonce)
        {
            RETURN_CODE result;
            System.Byte[] idgData = new System.Byte[1];
            System.Byte[] reqNonce = new System.Byte[1];
            System.Byte[] deviceRSP = new System.Byte[1];
            int previousTimeout = 3000;
            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                byte[] sRSP = new byte[1];
                String outputString = Common.hexStringToString(_serialnum);
                sRSP = Common.getByteArray(SelnoLor.StringHelper.ASCIItoHex("000000" + _serialnum));
                result = IDT_Device.sharedController.device_getNonce(sRSP, ref devicenonce);
            }
            else
            {
                // reqNonce is a freshly allocated one-element array, so its single byte is zero.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("91")[0], Common.getByteArray("08")[0], reqNonce, ref devicenonce, previousTimeout);
            }
            return result;
        }

        /// <summary>
        /// Sends 91-08 without checking the protocol, so callers must only use it on a non-NGA
        /// device.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_GetDeviceNonceIDG(string _serialnum, ref byte[] devicenonce)
        {
            System.Byte[] reqNonce = null;
            int previousTimeout = 3000;
            return IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("91")[0], Common.getByteArray("08")[0], reqNonce, ref devicenonce, previousTimeout);
        }

        /// <summary>
        /// Calls device_getNonce without checking the protocol. The request is the
        /// "000000"-prefixed serial, converted as in GetDeviceNonce.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_GetDeviceNonceNGA(string _serialnum, ref byte[] devicenonce)
        {
            System.Byte[] deviceRSP = new System.Byte[1];
            System.Byte[] idgData = new System.Byte[1];
            byte[] sRSP = new byte[1];

            //get serial
            String outputString = Common.hexStringToString(_serialnum);


            sRSP = Common.getByteArray(SelnoLor.StringHelper.ASCIItoHex("000000" + _serialnum));
            return IDT_Device.sharedController.device_getNonce(sRSP, ref devicenonce);
        }

        /// <summary>
        /// Like SMFG_SendCommandNonce, but the caller supplies the nonce bytes, so no device round
        /// trip happens before signing. Signing always uses isTest = true.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_SendCommandUsingNonce(byte[] commandbyte, byte[] subcommandbyte, byte[] noncebyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            System.Byte[] response = null, commandToSend = null;
            int previousTimeout = 3000;
            RETURN_CODE result;
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();


            // NGA and UNKNOWN are refused with NO_DATA_AVAILABLE before anything is signed,
            // leaving the ref outputs untouched.
            if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            else
            {
                string cpuNonce = Common.getHexStringFromBytes(noncebyte).ToUpper();
                string serialnumber = SelnoLor.StringHelper.ASCIItoHex(serialnum);
                string command = Common.getHexStringFromBytes(commandbyte);
                string subcommand = Common.getHexStringFromBytes(subcommandbyte);
                // The signed data is the uppercase nonce hex, then the serial as hex, then the hex
                // of every command and sub-command byte, then fileContent as given. A null or
                // empty fileContent simply adds nothing to the end.
                dataTosign = cpuNonce + serialnumber + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + fileContent;
                
                byte[] commandToSign = Common.getByteArray(dataTosign);
                // The signature is returned through signdata. If signing fails, its code is
                // returned at once and nothing is sent to the device.
                result = SMFG.pki_SecureMFG(true, commandToSign, serialnum, ref signdata, ref strResponse);
                if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return result;
                }

                // A success code with an empty signature is still treated as an error, because
                // sending an unsigned payload would be meaningless.
                if (String.IsNullOrEmpty(signdata))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                string[] filecontent;
                // Payload order is the optional file content first and the signature last.
                // create_IDGCommandString packs the elements in this order.
                if (String.IsNullOrEmpty(fileContent))
                {
                    filecontent = new string[1];
                    filecontent[0] = signdata;
                }
                else
                {
                    filecontent = new string[2];
                    filecontent[0] = fileContent;
                    filecontent[1] = signdata;
                }
                

                string hexString = "";
                CommandHelperRKI _commandHelper = new CommandHelperRKI();
                if (!_commandHelper.create_IDGCommandString(filecontent, ref hexString, ref strResponse))
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                commandToSend = Common.getByteArray(hexString);
                
                // The bytes go through a hex round trip and only the first byte of each array is
                // used as the frame's command and sub-command, even though all their bytes were
                // part of the signed data.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(command)[0], Common.getByteArray(subcommand)[0], commandToSend, ref response, previousTimeout);
            }
            return result;
        }
        

        /// <summary>
        /// Fetches a fresh nonce, signs the nonce, serial, command and file content, then sends the
        /// signed payload as the given command/sub-command pair. This is the shared path for the
        /// fixed 91-xx nonce commands below.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_SendCommandNonce(byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            System.Byte[] response = null, commandToSend = null;
            int previousTimeout = 3000;
            byte[] devicenonce = null;
            // The nonce is read before the protocol check. On NGA a nonce is therefore still
            // requested through device_getNonce, and the method then returns NO_DATA_AVAILABLE.
            RETURN_CODE result = GetDeviceNonce(serialnum, ref devicenonce);
            if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return result;
            }

            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();
            if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            else
            {
                // SREDKEY2 devices get 20000 ms for the final command; all others use 3000 ms.
                if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2)
                {
                    previousTimeout = 20000;
                }
                string cpuNonce = Common.getHexStringFromBytes(devicenonce).ToUpper();
                string serialnumber = SelnoLor.StringHelper.ASCIItoHex(serialnum);
                string command = Common.getHexStringFromBytes(commandbyte);
                string subcommand = Common.getHexStringFromBytes(subcommandbyte);

                // Both branches build the same layout. fileContent is appended only when it is
                // non-empty, matching the one- or two-element payload built below.
                if (String.IsNullOrEmpty(fileContent))
                {
                    dataTosign = cpuNonce + serialnumber + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte);
                }
                else
                {
                    dataTosign = cpuNonce + serialnumber + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + fileContent;
                }
                
                byte[] commandToSign = Common.getByteArray(dataTosign);
                // Signing uses isTest = true regardless of caller. A failure code is returned as
                // is, with any exception text already in strResponse.
                result = SMFG.pki_SecureMFG(true, commandToSign, serialnum, ref signdata, ref strResponse);
                if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return result;
                }

                if (String.IsNullOrEmpty(signdata))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                string[] filecontent;
                // The signature is always the last payload element, whether or not file content
                // precedes it.
                if (String.IsNullOrEmpty(fileContent))
                {
                    filecontent = new string[1];
                    filecontent[0] = signdata;
                }
                else
                {
                    filecontent = new string[2];
                    filecontent[0] = fileContent;
                    filecontent[1] = signdata;
                }
                

                string hexString = "";
                CommandHelperRKI _commandHelper = new CommandHelperRKI();
                if (!_commandHelper.create_IDGCommandString(filecontent, ref hexString, ref strResponse))
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                commandToSend = Common.getByteArray(hexString);
                
                // The reply bytes from the device are dropped; only the return code reports the
                // outcome.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(command)[0], Common.getByteArray(subcommand)[0], commandToSend, ref response, previousTimeout);
            }
            return result;
        }

        /// <summary>
        /// Same sequence as SMFG_SendCommandNonce, but signing goes through the credential-based
        /// service with the caller's isTest flag, and the caller's timeout is used for the final
        /// command.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_SendCommandNonceWithUser(bool isTest, string username, string encryptedpwd, byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse, int timeout = 3000)
        {
            System.Byte[] response = null, commandToSend = null;
            int previousTimeout = timeout;
            byte[] devicenonce = null;
            // As in SMFG_SendCommandNonce, the nonce is read before the protocol check, so NGA
            // devices still get a nonce request.
            RETURN_CODE result = GetDeviceNonce(serialnum, ref devicenonce);
            if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return result;
            }

            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            else
            {
                string cpuNonce = Common.getHexStringFromBytes(devicenonce).ToUpper();
                string serialnumber = SelnoLor.StringHelper.ASCIItoHex(serialnum);
                string command = Common.getHexStringFromBytes(commandbyte);
                string subcommand = Common.getHexStringFromBytes(subcommandbyte);
                if (String.IsNullOrEmpty(fileContent))
                {
                    dataTosign = cpuNonce + serialnumber + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte);
                }
                else
                {
                    dataTosign = cpuNonce + serialnumber + Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + fileContent;
                }
                
                byte[] commandToSign = Common.getByteArray(dataTosign);
                // username and encryptedpwd are passed through unchanged, and the service's reply
                // text lands in strResponse.
                result = SMFG.pki_SecureMFGWithUser(isTest, username, encryptedpwd, commandToSign, serialnum, ref signdata, ref strResponse);
                if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // On a signing failure, "No signature found." is put in front of the service's
                    // text rather than replacing it.
                    strResponse = "No signature found."+ strResponse;
                    return result;
                }
                if (String.IsNullOrEmpty(signdata))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                string[] filecontent;
                if (String.IsNullOrEmpty(fileContent))
                {
                    filecontent = new string[1];
                    filecontent[0] = signdata;
                }
                else
                {
                    filecontent = new string[2];
                    filecontent[0] = fileContent;
                    filecontent[1] = signdata;
                }

                string hexString = "";
                CommandHelperRKI _commandHelper = new CommandHelperRKI();
                if (!_commandHelper.create_IDGCommandString(filecontent, ref hexString, ref strResponse))
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                commandToSend = Common.getByteArray(hexString);
                
                // timeout defaults to 3000 ms; LoadCertificateNonce_WithUser forwards its own
                // timeout here.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(command)[0], Common.getByteArray(subcommand)[0], commandToSend, ref response, previousTimeout);
            }
            return result;
        }

        /// <summary>
        /// Signs and sends a command bound to a validity window instead of a device nonce. The
        /// window runs from now (UTC) to 30 days later, so no nonce round trip is needed and the
        /// serial number is not part of the signed data.
        /// </summary>
        public static GardaTia.RETURN_CODE SMFG_SendCommandTimestamp(byte[] commandbyte, byte[] subcommandbyte, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse, int timeout = 3000)
        {
            System.Byte[] response = null, commandToSend = null;
            int previousTimeout = timeout;
            RETURN_CODE result;
            DEVICE_PROTOCOL_Types protocolType = IDT_Device.getProtocolType();
            // Only IDG passes. KB and every other protocol get NO_DATA_AVAILABLE, even when the
            // calling wrapper accepted them.
            if (protocolType != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            else
            {
                // Two timestamps from Utility.getStringTimeStamp, now and 30 days ahead, are
                // concatenated into one string that is both signed and sent.
                string localTimestampString = Utility.getStringTimeStamp(DateTime.UtcNow);
                string futureTimestampString = Utility.getStringTimeStamp(DateTime.UtcNow.AddDays(30));
                string timeStamp = localTimestampString + futureTimestampString;
                string command = Common.getHexStringFromBytes(commandbyte);
                string subcommand = Common.getHexStringFromBytes(subcommandbyte);
                
                // The signed layout is command hex, then sub-command hex, then the timestamp pair,
                // then fileContent. There is no nonce and no serial.
                dataTosign = Common.getHexStringFromBytes(commandbyte) + Common.getHexStringFromBytes(subcommandbyte) + timeStamp + fileContent;
                byte[] commandToSign = Common.getByteArray(dataTosign);
                result = SMFG.pki_SecureMFG(true, commandToSign, serialnum, ref signdata, ref strResponse);
                if (result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return result;
                }

                if (String.IsNullOrEmpty(signdata))
                {
                    strResponse = "No signature found.";
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                string[] filecontent;
                // The timestamp pair is always the first payload element and the signature the
                // last; the file content sits between them only when present.
                if (String.IsNullOrEmpty(fileContent))
                {
                    filecontent = new string[2];
                    filecontent[0] = timeStamp;
                    filecontent[1] = signdata;
                }
                else
                {
                    filecontent = new string[3];
                    filecontent[0] = timeStamp;
                    filecontent[1] = fileContent;
                    filecontent[2] = signdata;
                }
                

                string hexString = "";
                CommandHelperRKI _commandHelper = new CommandHelperRKI();
                if (!_commandHelper.create_IDGCommandString(filecontent, ref hexString, ref strResponse))
                {
                    return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
                }

                commandToSend = Common.getByteArray(hexString);
                                
                // Only the first byte of each command array is used, as in the nonce-based
                // senders.
                result = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray(command)[0], Common.getByteArray(subcommand)[0], commandToSend, ref response, previousTimeout);
            }
            return result;
        }

        /// <summary>
        /// Master reset for IDG and KB devices: signed 91-00 through SMFG_SendCommandNonce. Other
        /// protocols return FAILED without contacting the device.
        /// </summary>
        public static GardaTia.RETURN_CODE MasterReset(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_FAILED;        
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {

                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x00;
            
                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            
            return _result;
        }

        /// <summary>
        /// IDG and KB send a signed 91-00 through the credential-based nonce path. NGA builds and
        /// sends a signed "0x2F" frame directly. Any other protocol, or an NGA nonce failure,
        /// returns the FAILED or nonce code.
        /// </summary>
        public static GardaTia.RETURN_CODE MasterResetWithUser(bool isTest, string username, string encryptedpwd, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_FAILED;
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {

                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x00;

                _result = SMFG_SendCommandNonceWithUser(isTest, username, encryptedpwd, command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse, 3000);
            }
            else
            {
                string hexString = "";
                IDT_DEVICE_Types _deviceType = IDT_Device.getDeviceType();
                // Head "0x75" by default and "0x76" for the Spectrum Pro, used both for the frame
                // that gets signed and for the frame that gets sent.
                string _head = "0x75";
                if (_deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    _head = "0x76";
                }
                if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                {
                    RKIUtility.RKIUtil _commandHelper = new RKIUtility.RKIUtil();
                    // This fixed hex payload is the only file content of the reset frame; the
                    // caller's fileContent is not used on this path.
                    string datatosign = "3072020101316D30";
                    byte[] _devicenonce = new byte[1];
                    string subcommandString = "";
                    // The nonce is requested directly with device_getNonce; if that fails, the
                    // method falls through and returns the nonce's error code.
                    _result = SMFG_GetDeviceNonceNGA(serialnum, ref _devicenonce);
                    if (_result == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        string cpuNonce = Common.getHexStringFromBytes(_devicenonce).ToUpper();

                        strResponse = "";
                        string[] fileContent_t = { datatosign };
                        // Builds the unsigned "0x2F" frame as hex so that it can be included in
                        // the data to sign.
                        _commandHelper.createSignCommandString(fileContent_t, _head, "0x2F", ref subcommandString);
                        string _serialnumber = SelnoLor.StringHelper.ASCIItoHex(serialnum);
                        // The signed data is the uppercase nonce hex, then the serial as hex, then
                        // the unsigned frame, all uppercased together.
                        dataTosign = cpuNonce + _serialnumber + subcommandString;
                        dataTosign = dataTosign.ToUpper();
                        byte[] commandToSign = Common.getByteArray(dataTosign);
                        strResponse += "Command 2F: \r\n";
                        strResponse += "Data To Sign:\r\n" + dataTosign + "\r\n";
                        string ReplyString = "";
                        // The signature goes into signdata and the service's text into
                        // ReplyString, which is appended to the log in strResponse.
                        _result = API.pki_SignMFGCommand_NGA_WithUser(isTest, username, encryptedpwd, serialnum, commandToSign, ref signdata, ref ReplyString);
                        strResponse += "Server Response: \r\n";
                        strResponse += ReplyString + "\r\n";
                        if (_result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            strResponse += @"Error signing Full Reset Command. " + "\r\n";
                            return _result;
                        }
                        string hex = "";


                        // Rebuilds the same frame with the signature attached. fileContent_t must
                        // match the one used for signing, or the signed bytes and the sent bytes
                        // differ.
                        _commandHelper.createSignCommandStringWithSignData(fileContent_t, _head, "0x2F", ref hex, signdata);

                        System.Byte[] response1 = new System.Byte[1];
                        System.Byte[] ISRresponse = new System.Byte[1];
                        System.Byte[] commandToSend = null;
                        commandToSend = Common.getByteArray(hex);

                        int _timeOut = 3000;
                        strResponse += "Command data to send:\r\n";
                        strResponse += (hex + "\r\n");
                        // L100 devices get 150000 ms for the reset frame; all others use 3000 ms.
                        if (_deviceType == IDT_DEVICE_Types.IDT_DEVICE_L100)
                        {
                            _timeOut = 150000;
                        }

                        _result = MilaRexComm.sendCommand(commandToSend, ref response1, true, _timeOut, "");
                        // strResponse is replaced by the hex of the device reply, so the
                        // step-by-step log built above is lost from here on.
                        strResponse = Common.getHexStringFromBytes(response1);

                        // A reply shorter than 2 bytes or not starting with 0x06 is a failure.
                        // Only 3-, 6- or 7-byte replies starting with 0x15 replace the code with
                        // the big-endian value in bytes 1-2.
                        if (response1.Length < 2 || response1[0] != 0x06)
                        {
                            if (response1.Length == 3 ||
                                response1.Length == 6 ||
                                response1.Length == 7)
                            {
                                // device returned an error response
                                if (response1[0] == 0x15)
                                {
                                    _result = (RETURN_CODE)(((UInt32)response1[1] << 8) + response1[2]);
                                }
                            }

                            
                            // The code is printed as uppercase hex without leading zeros: 258
                            // becomes "0x102".
                            strResponse += "SFMG Master Reset Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";                         
                            return _result;
                        }

                        // Success is decided by the reply's first byte being 0x06, not by the
                        // transport code in _result.
                        return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                }
            }

            return _result;
        }

        /// <summary>
        /// NGA-only master reset using the signing service without credentials. The service's reply
        /// string is used directly as the signature, and signdata is not written. Non-NGA protocols
        /// return FAILED.
        /// </summary>
        public static GardaTia.RETURN_CODE MasterResetNGA(bool isTest, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            string hexString = "";
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            IDT_DEVICE_Types _deviceType = IDT_Device.getDeviceType();
            string _head = "0x75";
            if (_deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
            {
                _head = "0x76";
            }
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_FAILED;
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                RKIUtility.RKIUtil _commandHelper = new RKIUtility.RKIUtil();
                string datatosign = "3072020101316D30";
                byte[] _devicenonce = new byte[1];
                string subcommandString = "";
                _result = SMFG_GetDeviceNonceNGA(serialnum, ref _devicenonce);
                if (_result == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    string cpuNonce = Common.getHexStringFromBytes(_devicenonce).ToUpper();

                    strResponse = "";
                    string[] fileContent_t = { datatosign };
                    _commandHelper.createSignCommandString(fileContent_t, _head, "0x2F", ref subcommandString);
                    string _serialnumber = SelnoLor.StringHelper.ASCIItoHex(serialnum);
                    dataTosign = cpuNonce + _serialnumber + subcommandString;
                    dataTosign = dataTosign.ToUpper();
                    byte[] commandToSign = Common.getByteArray(dataTosign);
                    strResponse += "Command 2F: \r\n";
                    strResponse += "Data To Sign:\r\n" + dataTosign + "\r\n";
                    string ReplyString = "";
                    // PKIWeb.API.pki_SignMFGCommand_NGA is called with the caller's isTest, and
                    // its reply text is treated as the signature.
                    _result = PKIWeb.API.pki_SignMFGCommand_NGA(isTest, serialnum, commandToSign, ref ReplyString);
                    strResponse += "Server Response: \r\n";
                    strResponse += ReplyString + "\r\n";
                    if (_result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        strResponse += @"Error signing Full Reset Command. " + "\r\n";
                        return _result;
                    }
                    string hex = "";


                    // ReplyString, not signdata, supplies the signature for the final frame.
                    _commandHelper.createSignCommandStringWithSignData(fileContent_t, _head, "0x2F", ref hex, ReplyString);

                    System.Byte[] response1 = new System.Byte[1];
                    System.Byte[] ISRresponse = new System.Byte[1];
                    System.Byte[] commandToSend = null;
                    commandToSend = Common.getByteArray(hex);

                    int _timeOut = 3000;
                    strResponse += "Command data to send:\r\n";
                    strResponse += (hex + "\r\n");
                    // The L100 gets 150000 ms here, matching MasterResetWithUser.
                    if (_deviceType == IDT_DEVICE_Types.IDT_DEVICE_L100)
                    {
                        _timeOut = 150000;
                    }

                    _result = MilaRexComm.sendCommand(commandToSend, ref response1, true, _timeOut, "");
                    // As in MasterResetWithUser, strResponse becomes the reply hex and drops the
                    // earlier log lines.
                    strResponse = Common.getHexStringFromBytes(response1);

                    if (response1.Length < 2 || response1[0] != 0x06)
                    {
                        if (response1.Length == 3 ||
                            response1.Length == 6 ||
                            response1.Length == 7)
                        {
                            // device returned an error response
                            if (response1[0] == 0x15)
                            {
                                _result = (RETURN_CODE)(((UInt32)response1[1] << 8) + response1[2]);
                            }
                        }


                        strResponse += "SFMG Master Reset Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";
                        return _result;
                    }

                    // Returns DO_SUCCESS once the reply starts with 0x06 and is at least two bytes
                    // long.
                    return RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }

            return _result;
        }

        /// <summary>
        /// Signed 91-01 through SMFG_SendCommandNonce, for IDG only. KB, NGA and UNKNOWN get
        /// NO_DATA_AVAILABLE.
        /// </summary>
        public static GardaTia.RETURN_CODE SetUTCNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x01;

                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }

        /// <summary>
        /// Signed 91-02 for IDG and KB. Other protocols return COMMAND_UNAVAILABLE without
        /// contacting the device.
        /// </summary>
        public static GardaTia.RETURN_CODE LoadCertificateNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {

                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x02;

                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            
            return _result;
        }

        /// <summary>
        /// Credential-based variant of LoadCertificateNonce that forwards the caller's timeout to
        /// the final send.
        /// </summary>
        public static GardaTia.RETURN_CODE LoadCertificateNonce_WithUser(bool isTest, string username, string encryptedpwd, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse, int timeout = 3000)
        {
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {

                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x02;

                _result = SMFG_SendCommandNonceWithUser(isTest, username, encryptedpwd, command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse, timeout);
            }
            return _result;
        }

        /// <summary>
        /// Signed 91-03 for every protocol except NGA and UNKNOWN.
        /// </summary>
        public static GardaTia.RETURN_CODE DeleteCertNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x03;

                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }

        /// <summary>
        /// Signed 91-04 with a fresh nonce. Only NGA is refused here, so UNKNOWN reaches
        /// SMFG_SendCommandNonce, which then returns NO_DATA_AVAILABLE after reading a nonce.
        /// </summary>
        public static GardaTia.RETURN_CODE SetCRLNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            }
            else {

            byte[] command = { 0x91 };
            byte[] subcommand = new byte[1];
            subcommand[0] = 0x04;

            _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            
            
                }
            return _result;
        }

        /// <summary>
        /// On NGA it builds, signs and sends a "0x41" frame with head "0x76" for every device type;
        /// on other protocols it sends a signed 91-09 through SMFG_SendCommandNonce.
        /// </summary>
        public static GardaTia.RETURN_CODE DeleteKeys(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            System.Byte[] _devicenonce = null;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                //get device nonce
                _result = SMFG.GetDeviceNonce(serialnum, ref _devicenonce);

                if (_result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return _result;
                }
                string cpuNonce = Common.getHexStringFromBytes(_devicenonce).ToUpper();
                string[] filecontent = null;
                // With a null file-content array, the unsigned frame is written straight into the
                // caller's dataTosign and then prefixed below.
                util.createSignCommandString(filecontent, "0x76", "0x41", ref dataTosign);
                string _serialnumber = SelnoLor.StringHelper.ASCIItoHex(serialnum);
                // The signed layout is nonce hex, serial hex, then the unsigned frame, uppercased
                // as a whole.
                dataTosign = cpuNonce + _serialnumber + dataTosign;
                dataTosign = dataTosign.ToUpper();

                byte[] commandToSign = Common.getByteArray(dataTosign);

                //sign command
                string signature = "";
                // The signature is kept in a local, so the caller's signdata is not updated on the
                // NGA path.
                _result = SMFG.pki_SecureMFG(true, commandToSign,serialnum, ref signature, ref strResponse);

                if (_result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return _result;
                }
                
                string hex = "";
                // The frame that is sent is rebuilt from the same null content plus the signature,
                // so it matches what was signed.
                util.createSignCommandStringWithSignData(filecontent, "0x76", "0x41", ref hex, signature);

                System.Byte[] response1 = new System.Byte[1];
                System.Byte[] ISRresponse = new System.Byte[1];
                System.Byte[] commandToSend = null;
                commandToSend = Common.getByteArray(hex);

                int _timeOut = 3000;

                _result = MilaRexComm.sendCommand(commandToSend, ref response1, true, _timeOut, "");
                // On success, strResponse holds only the reply hex and the method returns the
                // transport code from sendCommand.
                strResponse = Common.getHexStringFromBytes(response1);

                if (response1.Length < 2 || response1[0] != 0x06)
                {
                    if (response1.Length == 3 ||
                        response1.Length == 6 ||
                        response1.Length == 7)
                    {
                        // device returned an error response
                        if (response1[0] == 0x15)
                        {
                            _result = (RETURN_CODE)(((UInt32)response1[1] << 8) + response1[2]);
                        }
                    }


                    // On failure, strResponse is replaced by the error line, and the reply hex
                    // written just above is dropped.
                    strResponse = "SFMG Delete All Keys Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";
                    return _result;
                }



            }
            else
            {
                // Non-NGA protocols, including UNKNOWN, go through SMFG_SendCommandNonce, which
                // refuses UNKNOWN after reading a nonce.
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x09;
                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }

            return _result;
        }

        /// <summary>
        /// Signed 91-12 for every protocol except NGA and UNKNOWN.
        /// </summary>
        public static GardaTia.RETURN_CODE SetParameterNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x12;

                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }

        /// <summary>
        /// Signed 91-13 for every protocol except NGA and UNKNOWN.
        /// </summary>
        public static GardaTia.RETURN_CODE SetWhiteListNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x13;

                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }

        /// <summary>
        /// Signed 91-14 for every protocol except NGA and UNKNOWN.
        /// </summary>
        public static GardaTia.RETURN_CODE ClearWhitelistNonce(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x14;

                _result = SMFG_SendCommandNonce(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }
        /// <summary>
        /// Timestamp-signed 91-15. The outer check lets KB through, but SMFG_SendCommandTimestamp
        /// accepts only IDG, so KB still ends with NO_DATA_AVAILABLE.
        /// </summary>
        public static GardaTia.RETURN_CODE SetWhiteListTimeStamp(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result;
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA ||
                _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_UNKNOWN)
            {
                _result = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x15;

                _result = SMFG_SendCommandTimestamp(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }

        /// <summary>
        /// On NGA it signs and sends a "0xF9" frame holding a 30-day date window plus the caller's
        /// file content; on other protocols it sends a timestamp-signed 91-16.
        /// </summary>
        public static GardaTia.RETURN_CODE LoadCertificateTimestamp(string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse)
        {
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;

            // Despite its name, this local holds the protocol type, not the device type.
            DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                // Dates come from Utility.getStringDate_NGA instead of the timestamp format used
                // on IDG; the now and now-plus-30-days values are joined into the first content
                // element.
                string localTimestampString_NGA = Utility.getStringDate_NGA(DateTime.UtcNow);
                string futureTimestampString_NGA = Utility.getStringDate_NGA(DateTime.UtcNow.AddDays(30));
                string[] fileContent_t = new string[2];
                fileContent_t[0] = localTimestampString_NGA + futureTimestampString_NGA;
                fileContent_t[1] = fileContent;

                // The unsigned frame becomes dataTosign as it stands, with no nonce or serial
                // prefix, unlike the NGA reset and delete paths.
                util.createSignCommandString(fileContent_t, "0x76", "0xF9", ref dataTosign);

                byte[] commandToSign = Common.getByteArray(dataTosign);
                _result = SMFG.pki_SecureMFG(true, commandToSign, serialnum, ref signdata, ref strResponse);
                if (_result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return _result;
                }

                string hex = "";
                util.createSignCommandStringWithSignData(fileContent_t, "0x76", "0xF9", ref hex, signdata);

                System.Byte[] response1 = new System.Byte[1];
                System.Byte[] ISRresponse = new System.Byte[1];
                int timeout1 = 3000;
                System.Byte[] commandToSend = null;
                commandToSend = Common.getByteArray(hex);
                // Fixed 3000 ms timeout. On success the method returns sendCommand's code with
                // strResponse set to the reply hex.
                _result = MilaRexComm.sendCommand(commandToSend, ref response1, true, timeout1, "");
                strResponse = Common.getHexStringFromBytes(response1);

                if (response1.Length < 2 || response1[0] != 0x06)
                {
                    if (response1.Length == 3 ||
                        response1.Length == 6 ||
                        response1.Length == 7)
                    {
                        // device returned an error response
                        if (response1[0] == 0x15)
                        {
                            _result = (RETURN_CODE)(((UInt32)response1[1] << 8) + response1[2]);
                        }
                    }
                    // The failure text keeps the reply hex behind a "Command Response: " prefix,
                    // then appends the code in hex and its description.
                    strResponse = "Command Response: " + strResponse;
                    strResponse += "\r\n" + "SMFG Load Certificate Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";
                    return _result;
                }

                

               
            }
            else
            {
                // Non-NGA protocols use sub-command 0x16 through SMFG_SendCommandTimestamp, which
                // accepts only IDG.
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x16;

                _result = SMFG_SendCommandTimestamp(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }

        /// <summary>
        /// Same frame as LoadCertificateTimestamp on NGA, but signed with the caller's credentials
        /// and isTest flag and sent with the caller's timeout.
        /// </summary>
        public static GardaTia.RETURN_CODE LoadCertificateTimestamp_WithUser(bool isTest, string username, string encryptedpwd, string serialnum, string fileContent, ref string dataTosign, ref string signdata, ref string strResponse, int timeout = 3000)
        {
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;

            DEVICE_PROTOCOL_Types deviceType = IDT_Device.getProtocolType();
            if (deviceType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string localTimestampString_NGA = Utility.getStringDate_NGA(DateTime.UtcNow);
                string futureTimestampString_NGA = Utility.getStringDate_NGA(DateTime.UtcNow.AddDays(30));
                string[] fileContent_t = new string[2];
                fileContent_t[0] = localTimestampString_NGA + futureTimestampString_NGA;
                fileContent_t[1] = fileContent;

                util.createSignCommandString(fileContent_t, "0x76", "0xF9", ref dataTosign);

                byte[] commandToSign = Common.getByteArray(dataTosign);
                // The service writes its own text into strResponse, which is overwritten once the
                // frame has been sent.
                _result = PKIWeb.API.pki_SignMFGCommand_NGA_WithUser(isTest, username, encryptedpwd, serialnum, commandToSign, ref signdata, ref strResponse);
                if (_result != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return _result;
                }

                string hex = "";
                util.createSignCommandStringWithSignData(fileContent_t, "0x76", "0xF9", ref hex, signdata);

                System.Byte[] response1 = new System.Byte[1];
                System.Byte[] ISRresponse = new System.Byte[1];
                
                System.Byte[] commandToSend = null;
                commandToSend = Common.getByteArray(hex);
                // Uses the caller's timeout (3000 ms by default) instead of a fixed value.
                _result = MilaRexComm.sendCommand(commandToSend, ref response1, true, timeout, "");
                strResponse = Common.getHexStringFromBytes(response1);

                if (response1.Length < 2 || response1[0] != 0x06)
                {
                    if (response1.Length == 3 ||
                        response1.Length == 6 ||
                        response1.Length == 7)
                    {
                        // device returned an error response
                        if (response1[0] == 0x15)
                        {
                            _result = (RETURN_CODE)(((UInt32)response1[1] << 8) + response1[2]);
                        }
                    }
                    strResponse = "Command Response: " + strResponse;
                    strResponse += "\r\n" + "SMFG Load Certificate Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";
                    return _result;
                }




            }
            else
            {
                byte[] command = { 0x91 };
                byte[] subcommand = new byte[1];
                subcommand[0] = 0x16;

                // The non-NGA path ignores the credentials, isTest and timeout, and signs through
                // pki_SecureMFG with the fixed 3000 ms default.
                _result = SMFG_SendCommandTimestamp(command, subcommand, serialnum, fileContent, ref dataTosign, ref signdata, ref strResponse);
            }
            return _result;
        }
        
        /// <summary>
        /// IDG and KB send a fixed raw frame through RunDeviceSendCommand and get DO_SUCCESS or
        /// FAILED back. Other protocols return UNKNOWN_COMMAND without contacting the device.
        /// </summary>
        public static GardaTia.RETURN_CODE StartSecureTask(ref string strResponse)
        {
            DEVICE_PROTOCOL_Types _protocolType = IDT_Device.getProtocolType();
            byte[] response = null;
            string hexString = "5669564F7465636832001200000100B8CA";
            RETURN_CODE _signResult = RETURN_CODE.RETURN_CODE_UNKNOWN_COMMAND;
            if (_protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || _protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                _signResult = RETURN_CODE.RETURN_CODE_FAILED;
                // Only a failure writes strResponse, so on success it keeps whatever the caller
                // passed in.
                if (RunDeviceSendCommand(hexString, ref response, ref strResponse))
                {
                    _signResult = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }

            return _signResult;
        }
        /// <summary>
        /// NGA-only read of a certificate with a fixed request frame. The raw reply is returned in
        /// data; other protocols return COMMAND_UNAVAILABLE with data untouched.
        /// </summary>
        public static GardaTia.RETURN_CODE GetCACert(int timeout, ref byte[] data, ref string strResponse)
        {
           

            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;


            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string[] fileContent_t = { "0F" };
                string hex = "76463401000F";

                // data is replaced by the whole device reply, status byte included; no certificate
                // is extracted from it.
                _result = MilaRexComm.sendCommand(Common.getByteArray(hex), ref data, true, timeout, "");
                strResponse = "Command: " + hex + "\r\n";
                // The reply is logged as UTF-8 text, so binary content may show as unreadable
                // characters in strResponse.
                strResponse += "Response: " + System.Text.Encoding.UTF8.GetString(data);
                if (data.Length < 2 || data[0] != 0x06)
                {
                    if (data.Length == 3 ||
                        data.Length == 6 ||
                        data.Length == 7)
                    {
                        // device returned an error response
                        if (data[0] == 0x15)
                        {
                            _result = (RETURN_CODE)(((UInt32)data[1] << 8) + data[2]);
                        }
                    }
                    // On failure the UTF-8 response line is dropped, and strResponse keeps only
                    // the command and the error line.
                    strResponse = "Command: " + hex + "\r\n";
                    strResponse += "GET CA Certificate Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";
                    return _result;
                }
            }

          

            // On NGA success, this returns the transport code from sendCommand, not a fixed
            // success value.
            return _result;
        }

        /// <summary>
        /// Same flow as GetCACert with a different fixed request frame. Its failure text reuses the
        /// "GET CA Certificate" wording.
        /// </summary>
        public static GardaTia.RETURN_CODE GetSubCACert(int timeout, ref byte[] data, ref string strResponse)
        {


            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;


            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string[] fileContent_t = { "0D" };
                string hex = "76463401000D";

                _result = MilaRexComm.sendCommand(Common.getByteArray(hex), ref data, true, timeout, "");
                strResponse = "Command: " + hex + "\r\n";
                strResponse += "Response: " + System.Text.Encoding.UTF8.GetString(data);
                if (data.Length < 2 || data[0] != 0x06)
                {
                    if (data.Length == 3 ||
                        data.Length == 6 ||
                        data.Length == 7)
                    {
                        // device returned an error response
                        if (data[0] == 0x15)
                        {
                            _result = (RETURN_CODE)(((UInt32)data[1] << 8) + data[2]);
                        }
                    }
                    strResponse = "Command: " + hex + "\r\n";
                    strResponse += "GET CA Certificate Failed Error Code: 0x" + string.Format("{0:X}", (UInt16)_result) + ": " + errorCode.getErrorString(_result) + "\r\n";
                    return _result;
                }
            }



            return _result;
        }

        /// <summary>
        /// Sends a raw hex frame with a 15000 ms timeout and reduces the result to a bool, writing
        /// strResponse only when the command fails.
        /// </summary>
        public static bool RunDeviceSendCommand(string hexString, ref byte[] response, ref string strResponse)
        {
            RETURN_CODE retAPIRet = IDT_Device.SharedController.device_sendDataCommand_ext(hexString,false, ref response, 15000);
            if (retAPIRet == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return true;
            }
            else
            {
                strResponse = "Command failed. Error Code: 0x" + string.Format("{0:X}", (UInt16)retAPIRet) + ": " + errorCode.getErrorString(retAPIRet) + "\r\n";
                return false;
            }
        }

        
        /// <summary>
        /// Gets a signature from API.pki_SignMFGCommand_NGA for commandToSign. An empty array
        /// returns FAILED without calling the service, and a null array throws inside the try and
        /// is caught as FAILED.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SecureMFG(bool isTest, byte[] commandToSign, string serialnum, ref string _signdata, ref string response)
        {
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                if (commandToSign.Length == 0)
                {
                    _result = RETURN_CODE.RETURN_CODE_FAILED;
                }
                else
                {
                    string data = Common.getHexStringFromBytes(commandToSign);
                    string domain = System.Environment.UserDomainName + @"\" + System.Environment.UserName;
                    // The signature comes back through _signdata. response is not passed to the
                    // service, so it changes only when an exception is caught.
                    _result = API.pki_SignMFGCommand_NGA(isTest, serialnum, commandToSign, ref _signdata);
                    string signs = "Sign Data:" + _signdata;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception becomes FAILED, with its message put in response behind an "Error:
                // " prefix.
                response = "Error: " + ex.Message.ToString();
                _result = RETURN_CODE.RETURN_CODE_FAILED;
            }
            return _result;
        }

        /// <summary>
        /// Credential-based version of pki_SecureMFG that forwards username and encryptedpwd and
        /// lets the service write its reply text into response.
        /// </summary>
        public static GardaTia.RETURN_CODE pki_SecureMFGWithUser(bool isTest, string username, string encryptedpwd, byte[] commandToSign, string serialnum, ref string _signdata, ref string response)
        {
            RETURN_CODE _result = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            try
            {
                if (commandToSign.Length == 0)
                {
                    _result = RETURN_CODE.RETURN_CODE_FAILED;
                }
                else
                {
                    string data = Common.getHexStringFromBytes(commandToSign);
                    // The service's return code is passed back unchanged; an empty signature with
                    // a success code is checked by the callers.
                    _result = API.pki_SignMFGCommand_NGA_WithUser(isTest, username, encryptedpwd, serialnum, commandToSign, ref _signdata, ref response);
                    string signs = "Sign Data:" + _signdata;
                }
            }
            catch (System.Exception ex)
            {
                // An exception replaces any text the service already wrote into response and turns
                // the result into FAILED.
                response = "Error: " + ex.Message.ToString();
                _result = RETURN_CODE.RETURN_CODE_FAILED;
            }
            return _result;
        }

    
    }
}
