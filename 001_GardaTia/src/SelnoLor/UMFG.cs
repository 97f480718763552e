/*
 * Sends device setup commands (reset, clock, certificates, lock, secure task, serial number) by
 * choosing a transport from the protocol that IDT_Device.getProtocolType reports. On IDG and KB
 * protocols most calls become command 0x90, or 0x91 for the master reset, with a subcommand sent
 * through IDT_Device.SharedController.device_sendVivoCommandP2_ext. On NGA, most methods build raw
 * frames that start with a class byte of 0x75, or 0x76 for IDT_DEVICE_SPECTRUM_PRO, and send them
 * through MilaRexComm.sendCommand or device_sendDataCommand_ext. NGA replies are classified by
 * their first byte against ACK and NACK, and a NACK carries a two-byte device status that is
 * returned as the RETURN_CODE. The ActivateDeviceSecurity family unpacks length-prefixed
 * certificate blocks from the reply into certCSK and certCEK. Besides ACK and NACK, the only
 * shared state touched is the static calcNextITP and calcNextNGA flags on MilaRexComm, which are
 * set just before each device_sendDataCommand_ext call.
 */
using System;
using System.Linq;
using GardaTia;

namespace SelnoLor
{
    /// <summary>
    /// Holds no instance state: every member is static, so results depend only on the protocol and
    /// device type that IDT_Device reports at the moment of the call.
    /// </summary>
    public class UMFG
    {
        /// <summary>
        /// Master reset runs only on IDG or KB protocols, with the caller's data as payload and a
        /// 1.5 s timeout. On any other protocol nothing is sent and RETURN_CODE_NO_DATA_AVAILABLE
        /// comes back. The device reply lands in the local result and is not passed out.
        /// </summary>
        public static RETURN_CODE SMFG_MasterReset(byte[] data)
        {
            byte[] result = null;
            int timeout = 1500;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            // This is the value callers get when the protocol matches no branch below; the
            // RETURN_CODE_FAILED set above is always replaced before use.
            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                // Both hex strings are parsed and only their first byte is kept, giving command
                // 0x91 and subcommand 0x00.
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("91")[0], Common.getByteArray("00")[0], data, ref result, timeout, false, "");
            }
            return retVal;
        }
        /// <summary>
        /// Main function for device reset command 
        /// </summary>
        public static RETURN_CODE DeviceReset(byte[] data)
        {
            byte[] result = null;
            byte[] cmd = null;
            int timeout = 5000;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            string strResponse = "";
            string strCommand = "";
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // NGA devices reset through UMFG_DeviceResetNGA, which builds its own time-stamped
            // frame and uses its own 120 s timeout. Every other protocol, not only IDG and KB,
            // gets command 0x90 subcommand 0x00 with a null payload and a 5 s timeout.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                timeout = 15000;
                retVal = UMFG_DeviceResetNGA(ref strResponse, ref strCommand);
            }
            else
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("00")[0], cmd, ref result, timeout, false, "");

            return retVal;
        }
        /// <summary>
        /// Main function for device reset command 
        /// </summary>
        public static RETURN_CODE DeviceResetWithTimeout(byte[] data, int timeout = 5000)
        {
            byte[] result = null;
            byte[] cmd = null;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            string strResponse = "";
            string strCommand = "";
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Uses the same split as DeviceReset, but the caller's timeout (default 5000 ms)
            // applies only to the non-NGA 0x90/0x00 send; the NGA path keeps the 120 s wait inside
            // UMFG_DeviceResetNGA.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
				timeout = 15000;
                retVal = UMFG_DeviceResetNGA(ref strResponse, ref strCommand);
            }
            else
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("00")[0], cmd, ref result, timeout, false, "");

            return retVal;
        }
        /// <summary>
        /// used to send UMF commands that require no data and waiting for a response from the device that needs a very long time to response
        /// </summary>
        /// <param name="strCommand">full command with no header or length in string format</param>
        /// <param name="strSubCommand">second part of the command</param>
        /// <param name="data">full command with no header or length in byte format</param>
        /// <param name="timeout">custom timeout for this command because this command might require more than 8 seconds to get a response from the device.</param>
        /// <returns>return code describing if the command was sucessfull or failed</returns>
        public static RETURN_CODE SendCommand_SecureKey(String strCommand, String strSubCommand, ref byte[] data, int timeout)
        {
            RETURN_CODE ret;
            byte[] commandSend = new byte[1];

            // Only the first byte of each parsed hex string is used, so "90" and "00" give command
            // 0x90 subcommand 0x00; Common.grsiP2Command wraps them into the frame that is sent.
            commandSend = Common.grsiP2Command(Common.getByteArray(strCommand)[0], Common.getByteArray(strSubCommand)[0]);

            // A frame shorter than two bytes is treated as an unavailable command, and nothing is
            // sent.
            if (commandSend.Length < 2)
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;

            ret = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // A positive timeout selects the sendCommand overload that takes it; zero or a
            // negative value falls back to the overload without one. The reply comes back through
            // the ref data argument.
            if (timeout > 0)
                ret = MilaRexComm.sendCommand(commandSend, ref data, true, timeout, "");
            else
                ret = MilaRexComm.sendCommand(commandSend, ref data, true, "");

            return ret;
        }
        /// <summary>
        /// Device reset command
        /// </summary>
        /// <param name="_devicenonce"></param>
        /// <returns></returns>
        public static RETURN_CODE UMFG_DeviceReset(byte[] _devicenonce)
        {
            byte[] result = null;
            byte[] cmd = null;
            int timeout = 15000;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            string strResponse = "";
            string strCommand = "";
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Uses the same dispatch as DeviceReset, with a 15 s timeout on the non-NGA path; the
            // _devicenonce argument is not included in the frame.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                retVal = UMFG_DeviceResetNGA(ref strResponse, ref strCommand);
            else
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("00")[0], cmd, ref result, timeout, false, "");
            
            return retVal;
        }
        /// <summary>
        /// Function to send current RTC date/time to device in utc format
        /// </summary>
        /// <param name="rtcdate">if not null and device RTC clock checking is enabled, rtcdate will be sent</param>
        /// <returns></returns>
        public static RETURN_CODE SetRTC(ref string rtcdate)
        {
            byte[] result = null;
            byte[] cmd = null;
            int timeout = 3000;

            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Only IDG and KB devices get the clock update. On other protocols rtcdate keeps the
            // caller's value and RETURN_CODE_NO_DATA_AVAILABLE is returned.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                // Utility.getUTCDate fills cmd with the payload bytes and returns a string, which
                // is handed back through rtcdate; cmd then becomes the payload of command 0x90
                // subcommand 0x01.
                rtcdate = Utility.getUTCDate(ref cmd);
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("01")[0], cmd, ref result, timeout, false, "");
            }
            return retVal;
        }
        /// <summary>
        /// Function to send current RTC date/time to device in utc format
        /// </summary>
        /// <param name="rtcdate">if not null and device RTC clock checking is enabled, rtcdate will be sent</param>
        /// <param name="timeout">timeout of the command</param>
        /// <returns></returns>
        public static RETURN_CODE SetRTCWithTimeout(ref string rtcdate, int timeout)
        {
            byte[] result = null;
            byte[] cmd = null;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // The IDT_DEVICE_SREDKEY2 device type is checked before the protocol, so it takes this
            // branch whatever protocol is reported. It sends command 0x90 subcommand 0x00 through
            // SendCommand_SecureKey with no payload, and rtcdate is left unchanged.
            if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SREDKEY2)
            {
                retVal = SendCommand_SecureKey("90", "00", ref result, timeout);
            }
            else
                if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
                {
                    rtcdate = Utility.getUTCDate(ref cmd);
                    retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("01")[0], cmd, ref result, timeout, false, "");
                }
            return retVal;
        }
        /// <summary>
        /// ActivateDeviceSecurity1
        /// </summary>
        /// <param name="certCSK"></param>
        /// <returns></returns>
        public static RETURN_CODE ActivateDeviceSecurity(ref byte[] certCSK)
        {
            byte[] result = null;
            byte[] data = null;
            byte[] certCEK = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            int timeout = 10000;

            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // On IDG and KB the request is command 0x90 subcommand 0x02 with a 10 s timeout and a
            // null payload, because certCEK is still null at this point.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("02")[0], certCEK, ref result, timeout, false, "");
                data = result;
                // A null reply returns whatever code the send produced and leaves certCSK as the
                // caller passed it.
                if (result == null)
                {
                    return retVal;
                }
                string strResponse = Common.getHexStringFromBytes(result).ToUpper();
                data = result;
                // Parsing happens only when the send succeeded; a non-null reply that came with
                // another code also leaves certCSK untouched.
                if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // When the hex form of the reply holds this fixed marker, the reply carries
                    // two little-endian length-prefixed blocks: the CEK length in bytes 6 and 7
                    // with its data from byte 8, then the CSK length in the next two bytes with
                    // its data right behind. Example: bytes 6 and 7 of 0x10 0x01 give 272, so the
                    // CEK is bytes 8 to 279, the CSK length sits in bytes 280 and 281, and the CSK
                    // starts at 282. Here certCEK is a local, so only certCSK reaches the caller.
                    if (strResponse.Contains("066746F4D6020000"))
                    {
                        certCEK = new byte[result[6] + result[7] * 256];
                        certCSK = new byte[result[8 + certCEK.Length] + result[9 + certCEK.Length] * 256];
                        Array.Copy(data, 8, certCEK, 0, (certCEK.Length));
                        Array.Copy(data, 10 + certCEK.Length, certCSK, 0, (certCSK.Length));
                    }
                    else
                    {
                        // Without the marker, the whole reply is handed back as certCSK.
                        certCSK = new byte[result.Length];
                        certCSK = result;
                    }
                }
            }
            else
            {
                // Any protocol other than IDG and KB, NGA included, goes to
                // UMFG_ActivateDeviceSecurityNGA, which fills certCSK from its own reply.
                string strCommand = "", strResponse = "";
                retVal = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);
            }

            return retVal;
        }

        //ActivateDeviceSecurity2
        public static RETURN_CODE ActivateDeviceSecurity2(ref byte[] certCSK, ref byte[] certCEK)
        {
            byte[] result = null;
            byte[] data = null;
            byte[] certCEK_CSK = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            int timeout = 30000;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Sends the same 0x90/0x02 request with a null payload as ActivateDeviceSecurity, but
            // with a 30 s timeout and both certificates passed back by ref.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("02")[0], certCEK_CSK, ref result, timeout, false, "");
                data = result;
                // Unlike the other variants, a null reply here returns
                // RETURN_CODE_NO_DATA_AVAILABLE rather than the send's own code.
                if (result == null)
                {
                    return RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
                }
                int length = result.Length;
                string strResults = Common.getHexStringFromBytes(result).ToUpper();
                if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // Uses the same marker layout as in ActivateDeviceSecurity, but certCEK now
                    // reaches the caller.
                    if (strResults.Contains("066746F4D6020000"))
                    {
                        certCEK = new byte[result[6] + result[7] * 256];
                        certCSK = new byte[result[8 + certCEK.Length] + result[9 + certCEK.Length] * 256];
                        Array.Copy(data, 8, certCEK, 0, (certCEK.Length));
                        Array.Copy(data, 10 + certCEK.Length, certCSK, 0, (certCSK.Length));
                    }
                    else
                    {
                        int offset = 0;
                        // Without the marker, a reply over 1000 bytes is read as CSK first, then
                        // CEK, each behind a big-endian two-byte length, which is the opposite
                        // byte order to the marker branch. Example: bytes 0 and 1 of 0x02 0x00
                        // give a 512-byte CSK at bytes 2 to 513; Start becomes 514, bytes 514 and
                        // 515 hold the CEK length high byte first, and the CEK starts at 516.
                        if (length > 1000)
                        {
                            int Start = 0;
                            certCSK = new byte[result[1] + result[0] * 256];
                            offset = certCSK.Length;
                            Array.Copy(data, 2, certCSK, 0, (certCSK.Length));
                            string strCSR = Common.getHexStringFromBytes(certCSK);
                            Start = offset + 2;
                            byte bLenHi = result[Start + 1];
                            byte bLenLo = result[Start + 2];
                            certCEK = new byte[result[Start + 1] + result[Start] * 256];
                            Array.Copy(data, Start + 2, certCEK, 0, (certCEK.Length));
                            string strCSK = Common.getHexStringFromBytes(certCEK);
                        }
                        else
                        {
                            // A reply of 1000 bytes or fewer is returned whole as certCSK, and
                            // certCEK keeps its incoming value.
                            string strCSK_CEK = Common.getHexStringFromBytes(result);
                            certCSK = new byte[result.Length];
                            certCSK = result;
                        }
                    }
                }
            }
            else
            {
                string strCommand = "", strResponse = "";
                // Non-IDG/KB devices split by type. IDT_DEVICE_SPECTRUM_PRO uses
                // UMFG_ActivateDeviceSecurityNGA, which sets only certCSK. Every other type uses
                // ActivateDeviceSecuritNGA_L100, which can set both certificates.
                if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    retVal = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);
                }
                else
                    retVal = ActivateDeviceSecuritNGA_L100(ref certCEK, ref certCSK, ref strResponse);
            }


            return retVal;
        }
        /// <summary>
        /// //ActivateDeviceSecurity2 with timeout
        /// </summary>
        /// <param name="certCSK"></param>
        /// <param name="certCEK"></param>
        /// <returns></returns>
        public static RETURN_CODE ActivateDeviceSecurity2WithTimeout(ref byte[] certCSK, ref byte[] certCEK, int timeout = 10000)
        {
            byte[] result = null;
            byte[] data = null;
            byte[] certCEK_CSK = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Parsing matches ActivateDeviceSecurity2, with the caller's timeout (default 10 s) on
            // the IDG/KB send. A null reply here returns the send's own code instead of
            // RETURN_CODE_NO_DATA_AVAILABLE.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("02")[0], certCEK_CSK, ref result, timeout, false, "");
                data = result;
                if (result == null)
                {
                    return retVal;
                }
                data = result;
                int length = result.Length;
                string strResults = Common.getHexStringFromBytes(result).ToUpper();
                if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (strResults.Contains("066746F4D6020000"))
                    {
                        certCEK = new byte[result[6] + result[7] * 256];
                        certCSK = new byte[result[8 + certCEK.Length] + result[9 + certCEK.Length] * 256];
                        Array.Copy(data, 8, certCEK, 0, (certCEK.Length));
                        Array.Copy(data, 10 + certCEK.Length, certCSK, 0, (certCSK.Length));
                    }
                    else
                    {
                        int offset = 0;
                        if (length > 1000)
                        {
                            int Start = 0;
                            certCSK = new byte[result[1] + result[0] * 256];
                            offset = certCSK.Length;
                            Array.Copy(data, 2, certCSK, 0, (certCSK.Length));
                            string strCSR = Common.getHexStringFromBytes(certCSK);
                            Start = offset + 2;
                            byte bLenHi = result[Start + 1];
                            byte bLenLo = result[Start + 2];
                            certCEK = new byte[result[Start + 1] + result[Start] * 256];
                            Array.Copy(data, Start + 2, certCEK, 0, (certCEK.Length));
                            string strCSK = Common.getHexStringFromBytes(certCEK);
                        }
                        else
                        {
                            string strCSK_CEK = Common.getHexStringFromBytes(result);
                            certCSK = new byte[result.Length];
                            certCSK = result;
                        }
                    }
                }
            }
            else
            {
                string strCommand = "", strResponse = "";

                // The caller's timeout is not passed to the NGA helpers; they use their own fixed
                // timeouts of 30 s and 300 s.
                if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    retVal = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);
                }
                else
                    retVal = ActivateDeviceSecuritNGA_L100(ref certCEK, ref certCSK, ref strResponse);
            }
            return retVal;
        }
        /// <summary>
        /// ActivateDeviceSecurity2 with timeout without clearing instructions
        /// </summary>
        /// <param name="certCSK"></param>
        /// <param name="certCEK"></param>
        /// <param name="_timeout">Custom timeout for the device</param>
        /// <returns></returns>
        public static RETURN_CODE ActivateDeviceSecurity2WithTimeoutClearInst(ref byte[] certCSK, ref byte[] certCEK, int _timeout)
        {
            byte[] result = null;
            byte[] data = null;
            byte[] certCEK_CSK = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Behaves exactly like ActivateDeviceSecurity2WithTimeout except that _timeout has no
            // default; the request, the parsing of both layouts and the NGA split are the same.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("02")[0], certCEK_CSK, ref result, _timeout, false, "");
                data = result;
                if (result == null)
                {
                    return retVal;
                }
                data = result;
                int length = result.Length;
                string strResults = Common.getHexStringFromBytes(result).ToUpper();
                if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (strResults.Contains("066746F4D6020000"))
                    {
                        certCEK = new byte[result[6] + result[7] * 256];
                        certCSK = new byte[result[8 + certCEK.Length] + result[9 + certCEK.Length] * 256];
                        Array.Copy(data, 8, certCEK, 0, (certCEK.Length));
                        Array.Copy(data, 10 + certCEK.Length, certCSK, 0, (certCSK.Length));
                    }
                    else
                    {
                        int offset = 0;
                        if (length > 1000)
                        {
                            int Start = 0;
                            certCSK = new byte[result[1] + result[0] * 256];
                            offset = certCSK.Length;
                            Array.Copy(data, 2, certCSK, 0, (certCSK.Length));
                            string strCSR = Common.getHexStringFromBytes(certCSK);
                            Start = offset + 2;
                            byte bLenHi = result[Start + 1];
                            byte bLenLo = result[Start + 2];
                            certCEK = new byte[result[Start + 1] + result[Start] * 256];
                            Array.Copy(data, Start + 2, certCEK, 0, (certCEK.Length));
                            string strCSK = Common.getHexStringFromBytes(certCEK);
                        }
                        else
                        {
                            string strCSK_CEK = Common.getHexStringFromBytes(result);
                            certCSK = new byte[result.Length];
                            certCSK = result;
                        }
                    }
                }
            }
            else
            {
                string strCommand = "", strResponse = "";

                // As in the other variants, _timeout is not passed to the NGA helpers.
                if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    retVal = UMFG_ActivateDeviceSecurityNGA(ref certCSK, ref strResponse, ref strCommand);
                }
                else
                    retVal = ActivateDeviceSecuritNGA_L100(ref certCEK, ref certCSK, ref strResponse);
            }

            return retVal;
        }
        /// <summary>
        /// LoadCertificate
        /// </summary>
        /// <param name="cert"></param>
        /// <returns></returns>
        public static RETURN_CODE LoadCertificate(byte[] cert)
        {
            byte[] result = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            int timeout = 3000;
            RETURN_CODE retVal;
            // NGA devices get a framed 0xF5 request through LoadCertificate_NGA, with its fixed
            // 1.5 s wait. Every other protocol sends the certificate unchanged as the payload of
            // 0x90/0x03 with a 3 s timeout.
            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                retVal = LoadCertificate_NGA(cert);
            else
                //command 0x90 and subcommand 0x03 for loading certificate
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("03")[0], cert, ref result, timeout, false, "");

            return retVal;
        }
        /// <summary>
        /// LoadCertificate
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="timeout">Custom Timeout</param>
        /// <returns></returns>
        public static RETURN_CODE LoadCertificateWithTimeout(byte[] cert, int timeout = 3000)
        {
            byte[] result = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];

            RETURN_CODE retVal;
            // Uses the same split as LoadCertificate, but the caller's timeout (default 3000 ms)
            // is passed to both paths.
            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                retVal = LoadCertificate_NGA_WithTimeout(cert, timeout);
            else
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("03")[0], cert, ref result, timeout, false, "");

            return retVal;
        }

        /// <summary>
        /// ValidateCertTree
        /// </summary>
        /// <param name="strResponse"></param>
        /// <returns></returns>
        public static RETURN_CODE ValidateCertTree(ref string strResponse, int _timeout)
        {
            byte[] res = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            // On NGA the request is an 0xF6 instruction with an empty data list, so only the class
            // byte and instruction reach createCommandString; the class byte is 0x75, or 0x76 for
            // IDT_DEVICE_SPECTRUM_PRO.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

                string cla = "0x75";
                if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    cla = "0x76";
                }

                byte[] result = new byte[1];
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string cmd = "";
                string[] PersonalizationDataList = new string[] { };

                util.createCommandString(PersonalizationDataList, cla, "0xF6", ref cmd);

                // The frame is parsed from hex and sent through MilaRexComm with the caller's
                // timeout; a transport failure is returned as is, before the reply is examined.
                retVal = MilaRexComm.sendCommand(Common.getByteArray(cmd), ref result, true, _timeout, "");
                if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return retVal;
                }
                else
                {
                    // The same reply check recurs in the other NGA methods here. A first byte
                    // other than ACK is decoded as a NACK only when the reply is 3, 6 or 7 bytes
                    // long, and then bytes 1 and 2 form a big-endian status returned as the
                    // RETURN_CODE; for example {0x15, 0x01, 0x02} gives 0x0102. Any other non-ACK
                    // reply is RETURN_CODE_FAILED, and so is an ACK shorter than two bytes.
                    if (result[0] != (byte)(ACK))
                    {
                        if ((result.Length == 3) || (result.Length == 6) || (result.Length == 7))
                        {
                            if (result[0] == (byte)NACK)
                            {
                                return (RETURN_CODE)((result[1] << 8) + result[2]);
                            }
                            else
                                return RETURN_CODE.RETURN_CODE_FAILED;
                        }
                        else
                            return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    else if (result.Length < 2)
                        return RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            else
            {
                // Non-NGA devices get 0x90/0x04 with a null payload, and the reply bytes stay
                // local.
                byte[] _sn = null;
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("04")[0], _sn, ref res, _timeout, false, "");
            }
            return retVal;
        }

        /// <summary>
        /// ValidateCertTree
        /// </summary>
        /// <param name="strResponse"></param>
        /// <returns></returns>
        public static RETURN_CODE ValidateCertTreeWithInputData(ref string strResponse, int _timeout)
        {
            byte[] res = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            // Sends the same empty 0xF6 frame as ValidateCertTree and treats the reply the same
            // way; as written, the two methods are interchangeable.
            if (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

                string cla = "0x75";
                if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                {
                    cla = "0x76";
                }

                byte[] result = new byte[1];
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                string cmd = "";
                string[] PersonalizationDataList = new string[] { };

                util.createCommandString(PersonalizationDataList, cla, "0xF6", ref cmd);

                retVal = MilaRexComm.sendCommand(Common.getByteArray(cmd), ref result, true, _timeout, "");
                if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return retVal;
                }
                else
                {
                    if (result[0] != (byte)(ACK))
                    {
                        if ((result.Length == 3) || (result.Length == 6) || (result.Length == 7))
                        {
                            if (result[0] == (byte)NACK)
                            {
                                return (RETURN_CODE)((result[1] << 8) + result[2]);
                            }
                            else
                                return RETURN_CODE.RETURN_CODE_FAILED;
                        }
                        else
                            return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    else if (result.Length < 2)
                        return RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            else
            {
                byte[] _sn = null;
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("04")[0], _sn, ref res, _timeout, false, "");
            }
            return retVal;
        }
        /// <summary>
        /// ActivateDeviceLock
        /// </summary>
        /// <returns></returns>
        public static RETURN_CODE ActivateLock()
        {
            byte[] res = null;
            byte[] result_ = new byte[1];
            byte[] data_ = new byte[1];
            int timeout = 15000;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Only IDG and KB devices are locked, with command 0x90 subcommand 0x05, no payload
            // and the timeout raised to 30 s. Any other protocol returns
            // RETURN_CODE_NO_DATA_AVAILABLE without sending anything.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                timeout = 30000;
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("05")[0], null, ref res, timeout, false, "");
            }
            return retVal;
        }
        /// <summary>
        /// StartSecureTask
        /// </summary>
        /// <param name="strResponse">
        /// String containing error codes giving details on why the command returned as failed
        /// </param>
        /// <returns></returns>
        public static RETURN_CODE StartSecureTask(ref string strResponse)
        {
            byte[] res = new byte[1];
            byte[] cmd = new byte[1];

            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            try
            {
                // Start and end share subcommand 0x07; the single payload byte tells them apart,
                // 0x00 here and 0x01 in EndSecureTask.
                if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
                {
                    cmd[0] = 0;
                    retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("07")[0], cmd, ref res, 3000, false, "");
                }
                else
                {
                    // This branch runs for any protocol other than IDG or KB, without sending
                    // anything. retVal is still RETURN_CODE_NO_DATA_AVAILABLE, so the message
                    // reports that code in hex followed by its errorCode text, and that code is
                    // returned.
                    strResponse = "Error encounterred. Please verify if device lock was already activated.\r\n";
                    strResponse = strResponse + "UMFG Start Secure Task Command failed. Error Code: " + string.Format("0x{0:X}", (UInt16)retVal) + ": " +
                    errorCode.getErrorString(retVal) + "\r\n";
                }
            }
            catch (Exception ex)
            {
                // An exception from the send or from building the message is reported as
                // RETURN_CODE_FAILED.
                retVal = RETURN_CODE.RETURN_CODE_FAILED;
            }
            return retVal;
        }
        /// <summary>
        /// EndSecureTask
        /// </summary>
        /// <param name="strResponse">
        /// String containing error codes giving details on why the command returned as failed
        /// </param>
        /// <returns></returns>
        public static RETURN_CODE EndSecureTask(ref string strResponse)
        {
            byte[] res = new byte[1];
            byte[] cmd = new byte[] { 0x01 };

            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_FAILED;
            DEVICE_PROTOCOL_Types protocol = IDT_Device.getProtocolType();

            retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;
            // Mirrors StartSecureTask with payload 0x01, but without a try block, so an exception
            // from the send reaches the caller.
            if ((protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG) || (protocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB))
            {
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("07")[0], cmd, ref res, 3000, false, "");
            }
            else
            {
                strResponse = "Error encounterred. Please verify if device lock was already activated.\r\n";
                strResponse = strResponse + "UMFG END Secure Task Command failed. Error Code: " + string.Format("0x{0:X}", (UInt16)retVal) + ": " +
                    errorCode.getErrorString(retVal) + "\r\n";
            }

            return retVal;
        }

        /// <summary>
        /// Writes the serial number by protocol: NGA gets a raw frame and other protocols get
        /// 0x90/0x10. Both paths convert the string to hex text before the bytes are built.
        /// </summary>
        public static RETURN_CODE SetSerialNumber(String serialNum)
        {
            byte[] result = null;
            byte[] data = null;
            int timeout = 1500;
            RETURN_CODE retVal = RETURN_CODE.RETURN_CODE_NO_DATA_AVAILABLE;

            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
            {
                byte[] Response = new byte[1];
                byte[] cmd = new byte[1];
                // The NGA frame is a fixed hex prefix followed by the serial number as converted
                // by Common.stringToHexString, sent with a 3 s timeout; the reply is checked for
                // ACK or NACK as in ValidateCertTree.
                retVal = MilaRexComm.sendCommand(Common.getByteArray("7246F10A00" + Common.stringToHexString(serialNum)), ref Response, true, 3000, "");
                if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    return retVal;
                }
                else
                {
                    if (Response[0] != (byte)(ACK))
                    {
                        if ((Response.Length == 3) || (Response.Length == 6) || (Response.Length == 7))
                        {
                            if (Response[0] == (byte)NACK)
                            {
                                return (RETURN_CODE)((Response[1] << 8) + Response[2]);
                            }
                            else
                                return RETURN_CODE.RETURN_CODE_FAILED;
                        }
                        else
                            return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    else if (Response.Length < 2)
                        return RETURN_CODE.RETURN_CODE_FAILED;
                }
            }
            else
            {
                // Non-NGA devices get the serial's hex form from StringHelper.ASCIItoHex as the
                // payload of 0x90/0x10, with a 1.5 s timeout.
                data = Common.getByteArray(StringHelper.ASCIItoHex(serialNum));
                retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("10")[0], data, ref result, timeout, false, "");
            }
            return retVal;
        }

        /// <summary>
        /// Writes four bytes of data to allow the device to enter initial mode at next startup.
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        public static RETURN_CODE SetDeviceInitalMode(byte[] command)
        {
            byte[] result = null;
            byte[] cmd = null;
            int timeout = 3000;
            // NGA devices are refused with RETURN_CODE_COMMAND_UNAVAILABLE before anything is
            // sent; other protocols pass the caller's bytes unchanged as the 0x90/0x16 payload.
            if (IDT_Device.getProtocolType() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            else
            {
                //0x16 is the subcommand for this command
                RETURN_CODE retVal = IDT_Device.SharedController.device_sendVivoCommandP2_ext(Common.getByteArray("90")[0], Common.getByteArray("16")[0], command, ref result, timeout, false, "");
                return retVal;
            }
        }

        /// <summary>
        /// These are the expected first bytes of an NGA reply: 0x06 and 0x15 are the ASCII ACK and
        /// NAK control codes, and every reply check in this class compares against them.
        /// </summary>
        internal static int ACK = 0x06;
        internal static int NACK = 0x15;
        #region NGA functions definition
        /// <summary>
        /// First Loading Certification function for NGA
        /// </summary>
        public static RETURN_CODE LoadCertificate_NGA(byte[] cert)
        {
            byte[] Response = new byte[1];
            byte[] cmd = new byte[1];

            // A null certificate, or one shorter than 10 bytes, is rejected with
            // RETURN_CODE_ERR_INVALID_PARAMETER before any frame is built.
            if (cert == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (cert.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            int cert_size = cert.Length;
            // The frame is five header bytes plus the certificate: the class byte, 0x46, 0xF5,
            // then the certificate length low byte first. Example: a 300-byte certificate gives
            // length bytes 0x2C 0x01 and a 305-byte frame. Only the low 16 bits of the length fit,
            // so sizes above 65535 are sent modulo 65536.
            cmd = new byte[5 + cert_size];
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                cmd[0] = 0x76;
            else
                cmd[0] = 0x75;
            cmd[1] = 0x46;
            cmd[2] = (byte)0xF5;
            cmd[3] = (byte)(cert_size & 0xFF);
            cmd[4] = (byte)((cert_size >> 8) & 0xFF);
            Array.Copy(cert, 0, cmd, 5, cert.Length);

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            }

            // The frame is sent through MilaRexComm with a fixed 1.5 s timeout; the reply check
            // that follows is the same as in ValidateCertTree.
            RETURN_CODE retVal = MilaRexComm.sendCommand(cmd, ref Response, true, 1500, "");

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }
            else
            {
                if (Response[0] != (byte)(ACK))
                {
                    if ((Response.Length == 3) || (Response.Length == 6) || (Response.Length == 7))
                    {
                        if (Response[0] == (byte)NACK)
                        {
                            return (RETURN_CODE)((Response[1] << 8) + Response[2]);
                        }
                        else
                            return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    else
                        return RETURN_CODE.RETURN_CODE_FAILED;
                }
                else if (Response.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
            }


            return retVal;
        }
        /// <summary>
        /// First Loading Certification function for NGA
        /// </summary>
        public static RETURN_CODE LoadCertificate_NGA_WithTimeout(byte[] cert, int timeout)
        {
            byte[] Response = new byte[1];
            byte[] cmd = new byte[1];

            if (cert == null)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }
            if (cert.Length < 10)
            {
                return RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER;
            }

            int cert_size = cert.Length;
            cmd = new byte[5 + cert_size];
            if (IDT_Device.getDeviceType() == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
                cmd[0] = 0x76;
            else
                cmd[0] = 0x75;
            cmd[1] = 0x46;
            cmd[2] = (byte)0xF5;
            cmd[3] = (byte)(cert_size & 0xFF);
            cmd[4] = (byte)((cert_size >> 8) & 0xFF);
            Array.Copy(cert, 0, cmd, 5, cert.Length);

            if (cmd.Length < 2)
            {
                return RETURN_CODE.RETURN_CODE_COMMAND_UNAVAILABLE;
            }

            // Builds the same frame as LoadCertificate_NGA, but turns it back into hex text
            // because device_sendDataCommand_ext takes a string.
            string strData = Common.getHexStringFromBytes(cmd);

            bool IsSendingBackgroundCommands = false;
            bool IsNGA = true;

            // These two static MilaRexComm flags are set just before each
            // device_sendDataCommand_ext call in this class. Because they are shared static state,
            // any later sender in the process sees the values left here.
            MilaRexComm.calcNextITP = false;
            MilaRexComm.calcNextNGA = IsNGA;

            // The caller's timeout is used here and the background-command flag is passed as
            // false.
            RETURN_CODE retVal = IDT_Device.SharedController.device_sendDataCommand_ext(strData, IsNGA, ref Response, Convert.ToInt32(timeout), IsSendingBackgroundCommands, "");
            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }
            else
            {
                if (Response[0] != (byte)(ACK))
                {
                    if ((Response.Length == 3) || (Response.Length == 6) || (Response.Length == 7))
                    {
                        if (Response[0] == (byte)NACK)
                        {
                            return (RETURN_CODE)((Response[1] << 8) + Response[2]);
                        }
                        else
                            return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    else
                        return RETURN_CODE.RETURN_CODE_FAILED;
                }
                else if (Response.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retVal;
        }

        /// <summary>
        /// Device Reset function for NGA
        /// </summary>
        /// <param name="strResponse">
        /// String containing error codes giving details on why the command returned as failed(write command response and timeout)
        /// </param>
        public static RETURN_CODE UMFG_DeviceResetNGA(ref string strResponse, ref string strCommand)
        {
            byte[] Response = new byte[1];
            byte[] cmd = new byte[1];

            // The frame carries an end time: the current UTC time plus 60 s, or plus 20 s for
            // IDT_DEVICE_SPECTRUM_PRO, which also switches the class byte from 75 to 76.
            DateTime Start = DateTime.UtcNow;

            IDT_DEVICE_Types deviceType = IDT_Device.getDeviceType();

            int addTimeout = 60;
            string cla = "75";
            int timeout = 120000;

            if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
            {
                cla = "76";
                addTimeout = 20;
            }

            // Formatting as yyyyMMddHHmmss and taking 12 characters from index 2 drops the
            // century, leaving yyMMddHHmmss. These decimal digits are appended to a hex string, so
            // each pair becomes one byte whose two nibbles are those digits.
            string endString = Start.AddSeconds(addTimeout).ToString("yyyyMMddHHmmss");

            // strCommand is passed back by ref, so the caller receives the exact hex frame, fixed
            // header and time digits included.
            strCommand = cla + "46F00B000100010600" + endString.Substring(2, 12);

            cmd = Common.getByteArray(strCommand);
            // strResponse reports only the 120 s timeout; it is set before the send and is not
            // changed by the reply.
            strResponse = "Timeout: " + timeout.ToString();

            RETURN_CODE retVal;

            bool IsSendingBackgroundCommands = false;
            bool IsNGA = true;

            MilaRexComm.calcNextITP = false;
            MilaRexComm.calcNextNGA = IsNGA;

            // IDT_DEVICE_SPECTRUM_PRO sends the hex string through device_sendDataCommand_ext,
            // while other types send the parsed bytes through MilaRexComm.sendCommand. Both wait
            // up to 120 s, and the reply check matches ValidateCertTree.
            if (deviceType == IDT_DEVICE_Types.IDT_DEVICE_SPECTRUM_PRO)
            {
                retVal = IDT_Device.SharedController.device_sendDataCommand_ext(strCommand, IsNGA, ref Response, Convert.ToInt32(timeout), IsSendingBackgroundCommands, "");
            }
            else
                retVal = MilaRexComm.sendCommand(cmd, ref Response, true, timeout, "");

            if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return retVal;
            }
            else
            {
                if (Response[0] != (byte)(ACK))
                {
                    if ((Response.Length == 3) || (Response.Length == 6) || (Response.Length == 7))
                    {
                        if (Response[0] == (byte)NACK)
                        {
                            return (RETURN_CODE)((Response[1] << 8) + Response[2]);
                        }
                        else
                            return RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    else
                        return RETURN_CODE.RETURN_CODE_FAILED;
                }
                else if (Response.Length < 2)
                    return RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retVal;
        }
        /// <summary>
        /// ActivateDeviceSecurity function for NGA
        /// </summary>
        /// <param name="signCSR">
        /// Certificate data
        /// </param>
        /// <param name="strResponse">
        /// String containing error codes giving details on why the command returned as failed
        /// </param>
        /// <returns></returns>
        public static RETURN_CODE UMFG_ActivateDeviceSecurityNGA(ref byte[] signCSR, ref string strResponse, ref string strCommand)
        {
            RETURN_CODE retVal;

            try
            {
                byte[] result = new byte[1];
                byte[] data = null;
                byte[] cmd = null;

                // A fixed hex payload constant is the only entry in the data list.
                // createCommandString wraps it with class 0x76 and instruction 0xF4 and writes the
                // hex frame into strCommand, which the caller gets back. The class byte is 0x76
                // whatever the device type.
                const String plainText = "308202863082016E0201003041310B3009060355040613025553310B300906035504080C0243413110300E060355040A0C07494420544543483113301106035504030C0A3031323334353637383930820122300D06092A864886F70D01010105000382010F003082010A0282010100D8FB9A3E3193B715A637C81CDCA3499103773DD631FA6971AC04ADDA1EF576FEC71BD246B8F3E2E4143507EEB31DA02DC20E7149804C71B06A0354C9150348489790D4D79D31A13C04DED2C284D459B6F696399DEB1B43178ECAACD78B0402FC03BAA3DD968092ED52C0015D68299EE43FCF0930D253E055807953B74E2ECF34F024677F99C8310B3C2965625E06F5D4DC3596EC7807CC7AE7E32F9CADD217CFF52AF7672D55F55104B2CFC26B36245CFBDF3C1783F3BBDD5697517D4D115E2DBF299FE5DAF5FA4A5858E568CCA0D12B9CDC6E6770A44AED614E00D470E156E4128A9FD82F51A5B1000A2208D9ABB724804C5EB23A321D43527330FC92B56EE10203010001A000300D06092A864886F70D01010B05000382010100610039B5BA5786C59ECDBA4A4510749F3BDD0827B5953F54DE40FB29E55A9B2B9AD1D11AD4BBA866C4F4A7BA7CEA1821C921B88458C3C9D2AAA2709D057B7BDC0A51B448BFC136DC6E08EC8561C823142B521EC539F93094C0E79AF0A27A36DBDD9340743641B5F92DF689F497B4DE4EFC77A9929BBB1BA142F22D0AFE6B85A43D6B0D277CB009BBF43828B339F5F1F23C3C5D43BF8598330DFA1C0E1E0AE661EB13F9B80A0FC618CBA94C3B3C80133AD93D2AA1FA3687E10D0AA357D0BC9C9C56CF9F060B3414044CC7542184C3617877AED3E7E67794F9EE17556A24E538DCDD170E62078E81C91A37E02B07E9F1FFD89E344AA061A1DCCA149904D74A51A8";

                string[] PersonalizationDataList = new string[] { plainText };
                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();
                util.createCommandString(PersonalizationDataList, "0x76", "0xF4", ref strCommand);
                byte[] command = Common.getByteArray(strCommand);

                int timeout = 30000;

                bool IsSendingBackgroundCommands = false;
                bool IsNGA = true;

                MilaRexComm.calcNextITP = false;
                MilaRexComm.calcNextNGA = IsNGA;

                // The hex text goes to device_sendDataCommand_ext with a 30 s timeout.
                retVal = IDT_Device.SharedController.device_sendDataCommand_ext(strCommand, IsNGA, ref result, Convert.ToInt32(timeout), IsSendingBackgroundCommands, "");
                // On a failed send the reply is still inspected: a 3, 6 or 7-byte NACK replaces
                // retVal with its big-endian device status, and any other reply keeps the
                // transport's code.
                if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (result[0] != (byte)(ACK))
                    {
                        if ((result.Length == 3) || (result.Length == 6) || (result.Length == 7))
                        {
                            if (result[0] == (byte)NACK)
                            {
                                retVal = (RETURN_CODE)((result[1] << 8) + result[2]);
                            }
                        }
                    }
                }

                if (retVal == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // On success, everything after the first six reply bytes becomes signCSR.
                    // Example: a 206-byte reply yields a 200-byte signCSR copied from byte 6.
                    int potentialCSRLength = (int)result.Count() - 6;

                    signCSR = new byte[potentialCSRLength];
                    System.Array.Copy(result, 6, signCSR, 0, potentialCSRLength);

                    if (result.Length == 0)
                    {
                        retVal = RETURN_CODE.RETURN_CODE_NO_FILE;
                    }
                    else
                    {
                        strResponse = "Device CSR was generated successfully.\r\n";
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception inside the try, including one from the copy when a reply is too
                // short to skip six bytes, is reported as RETURN_CODE_MISSING_DLL.
                retVal = RETURN_CODE.RETURN_CODE_MISSING_DLL;
            }
            return retVal;
        }

        /// <summary>
        /// ActivateDeviceSecurity function for NGA
        /// </summary>
        /// <param name="certCEK"></param>
        /// <param name="certCSK"></param>
        /// <param name="strResponse">
        /// String containing error codes giving details on why the command returned as failed
        /// </param>
        public static RETURN_CODE ActivateDeviceSecuritNGA_L100(ref byte[] certCEK, ref byte[] certCSK, ref string strResponse)
        {
            RETURN_CODE retVal;

            try
            {
                byte[] result = new byte[1];
                byte[] data = null;
                byte[] cmd = null;


                string commandGenerateCertificate = "";

                RKIUtility.RKIUtil util = new RKIUtility.RKIUtil();


                int longTimeout = 300000;


                // A fixed preliminary frame goes out first with a 200 s timeout; its return code
                // is overwritten by the next send and is not checked.
                retVal = MilaRexComm.sendCommand(Common.getByteArray("784606"), ref result, true, 200000, "");

                const String plainText = "308202863082016E0201003041310B3009060355040613025553310B300906035504080C0243413110300E060355040A0C07494420544543483113301106035504030C0A3031323334353637383930820122300D06092A864886F70D01010105000382010F003082010A0282010100D8FB9A3E3193B715A637C81CDCA3499103773DD631FA6971AC04ADDA1EF576FEC71BD246B8F3E2E4143507EEB31DA02DC20E7149804C71B06A0354C9150348489790D4D79D31A13C04DED2C284D459B6F696399DEB1B43178ECAACD78B0402FC03BAA3DD968092ED52C0015D68299EE43FCF0930D253E055807953B74E2ECF34F024677F99C8310B3C2965625E06F5D4DC3596EC7807CC7AE7E32F9CADD217CFF52AF7672D55F55104B2CFC26B36245CFBDF3C1783F3BBDD5697517D4D115E2DBF299FE5DAF5FA4A5858E568CCA0D12B9CDC6E6770A44AED614E00D470E156E4128A9FD82F51A5B1000A2208D9ABB724804C5EB23A321D43527330FC92B56EE10203010001A000300D06092A864886F70D01010B05000382010100610039B5BA5786C59ECDBA4A4510749F3BDD0827B5953F54DE40FB29E55A9B2B9AD1D11AD4BBA866C4F4A7BA7CEA1821C921B88458C3C9D2AAA2709D057B7BDC0A51B448BFC136DC6E08EC8561C823142B521EC539F93094C0E79AF0A27A36DBDD9340743641B5F92DF689F497B4DE4EFC77A9929BBB1BA142F22D0AFE6B85A43D6B0D277CB009BBF43828B339F5F1F23C3C5D43BF8598330DFA1C0E1E0AE661EB13F9B80A0FC618CBA94C3B3C80133AD93D2AA1FA3687E10D0AA357D0BC9C9C56CF9F060B3414044CC7542184C3617877AED3E7E67794F9EE17556A24E538DCDD170E62078E81C91A37E02B07E9F1FFD89E344AA061A1DCCA149904D74A51A8";

                string[] PersonalizationDataList = new string[] { plainText };

                // Uses the same fixed payload as UMFG_ActivateDeviceSecurityNGA, but framed with
                // class 0x75 and instruction 0xF4 and sent with a 300 s timeout.
                util.createCommandString(PersonalizationDataList, "0x75", "0xF4", ref commandGenerateCertificate);

                retVal = MilaRexComm.sendCommand(Common.getByteArray(commandGenerateCertificate), ref result, true, longTimeout, "");

                // strResponse first holds the upper-case hex of the raw reply; it is overwritten
                // later with a status message whenever the method gets past the send without an
                // exception.
                strResponse = Common.getHexStringFromBytes(result).ToUpper();

                if (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if (result[0] != (byte)(ACK))
                    {
                        if ((result.Length == 3) || (result.Length == 6) || (result.Length == 7))
                        {
                            if (result[0] == (byte)NACK)
                            {
                                retVal = (RETURN_CODE)((result[1] << 8) + result[2]);
                            }
                        }
                    }
                }
                // This second NACK check runs whatever the send returned, so a NACK reply turns
                // even a successful send into the device's status code.
                if ((result.Length == 3) || (result.Length == 6) || (result.Length == 7))
                {
                    if (result[0] == (byte)NACK)
                    {
                        retVal = (RETURN_CODE)((result[1] << 8) + result[2]);
                    }
                }

                int offset = 0;
                int Start = 0;
                byte[] certCSK_CEK = new byte[1];

                // Replies under 100 bytes are treated as having no CSR: the send's code is
                // returned if it was an error, otherwise RETURN_CODE_FAILED.
                if (result.Length < 100)
                {
                    strResponse = "No device CSR or length of device response is too short.";
                    return (retVal != RETURN_CODE.RETURN_CODE_DO_SUCCESS) ? retVal : RETURN_CODE.RETURN_CODE_FAILED;
                }

                // Here the CSK length is little-endian in bytes 4 and 5 with data from byte 6, and
                // the CEK that follows uses a big-endian length. Example: bytes 4 and 5 of 0x00
                // 0x02 give a 512-byte CSK at bytes 6 to 517, and Start becomes 518. If the reply
                // is longer than 524 bytes, the CEK length is read from bytes 518 (high) and 519
                // (low), with data from 520.
                certCSK = new byte[result[4] + result[5] * 256];
                offset = (int)certCSK.Length;

                Array.Copy(result, 6, certCSK, 0, (certCSK.Length));

                string strCSR = Common.getHexStringFromBytes(certCSK);

                Start = offset + 6;

                // When there is no room for more than six bytes past the CSK, certCEK keeps the
                // caller's value.
                if ((int)result.Length > (Start + 6))
                {
                    byte s = result[Start + 1];
                    byte e = result[Start + 2];

                    certCEK = new byte[result[Start + 1] + result[Start] * 256];
                    Array.Copy(result, Start + 2, certCEK, 0, (certCEK.Length));
                    string strCSK = Common.getHexStringFromBytes(certCEK);
                }
                // This message is set whenever the reply was long enough to parse, and the method
                // still returns retVal as it stands.
                strResponse = "Device CSR was generated successfully.\r\n";
            }
            catch (Exception ex)
            {
                // Any exception, such as a length prefix that runs past the end of the reply, is
                // reported as RETURN_CODE_FAILED.
                retVal = RETURN_CODE.RETURN_CODE_FAILED;
            }

            return retVal;
        }
        #endregion
    }
}
