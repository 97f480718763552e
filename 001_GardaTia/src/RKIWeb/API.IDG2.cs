/*
 * Runs a key-loading exchange that alternates between a web server and an attached device. The
 * serial number and the two supplied strings go to the server, and the server's nonce and IV are
 * loaded onto the device. The device's key request and key verification outputs are then posted
 * back, and the final reply yields a 32-character key block. ProcessRKI_IDG2_URL drives this
 * sequence, using Create_KeyVerificationCommandString to build a protocol-specific command, while
 * GetRKIDataFromServer picks an endpoint and posts data. Progress and errors accumulate in a
 * caller-owned log string passed by ref, and each step runs only if the one before it succeeded.
 */
using System;
using RKIUtility;
using GardaTia;
using static GardaTia.Common;

namespace RKIWeb
{
    public partial class API : IWebAPI
    {
        /// <summary>
        /// rkmsBB is cleared before any work, so every failure path leaves it empty. DO_SUCCESS is
        /// returned only when the third server reply starts with "MSRSK". webURL is refreshed by
        /// both SendToWebPKIRKI calls but not by the final SendToWebAPI call.
        /// </summary>
        private RETURN_CODE ProcessRKI_IDG2_URL(bool isTest, bool isMfg, string serialnum, string stringCSK, string stringCEK, 
            ref string rkmsBB, ref string strOutputLog, ref string webURL, string ident, string keyName)
		{
            if (keyName == null) 
            {
                // Normalising null to empty makes the length test below the only thing deciding
                // whether keyName is appended.
                keyName = "";
            }
            RKIUtil rkiUtility = new RKIUtil();
            GardaTia.RETURN_CODE rtn;
            string deviceProtocol = Common.TDES_2KEY_KCV;
            string strCreateDUBPDK_Command;
            string transRMKSNonce;
            string transRMKSIV;
            byte[] byte_CSK;
            string urlParamIDGMFG = "";
            byte[] rspData = null;
            rkmsBB = "";
            
            int transDataLen = 0;
            // Expected response length, in bytes, for the first device command that loads the
            // server's IV.
            int lenCMK = 32;
            {
                string capktest;
                // Example: serial "S1", CSK " A ", CEK "B" gives "S1" + "A" + testCAPK + "B",
                // followed by testCAPK + keyName when keyName is non-empty.
                capktest = serialnum + stringCSK.Trim() + Common.testCAPK + stringCEK.Trim();
                if (keyName != null)
                {
                    if (keyName.Length > 0)
                    {
                        capktest = capktest + Common.testCAPK + keyName;
                    }
                }
                //send 1st datapacket 
                string strValidateDUKPT_Request = "";
                int j;
                // On a failed send, the ref string holds the error text rather than a reply, so it
                // is logged as-is.
                if (!SendToWebPKIRKI(isTest, isMfg, capktest, ref strValidateDUKPT_Request, ref webURL, ident))
                {
                    strOutputLog = strOutputLog + strValidateDUKPT_Request + "\r\n";
                    return GardaTia.RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
                }
                // The reply must be at least five characters long, otherwise Substring throws
                // ArgumentOutOfRangeException. A reply starting with "ERROR" skips to the failure
                // logging at the end of the method.
                if (strValidateDUKPT_Request.Substring(0, 5) != "ERROR")
                {
                    j = 2;
                    int iMFGPayloadDataLen = 0;
                    if (isMfg == true)
                    {
                        // Manufacturing replies carry a length-prefixed payload after the first
                        // two characters. For example, "0005" at index 2 reads a 5-character
                        // payload from index 6, and j becomes 2 + 5 + 12 = 19, skipping 12 more
                        // characters after the payload.
                        iMFGPayloadDataLen = int.Parse(strValidateDUKPT_Request.Substring(j, 4));
                        urlParamIDGMFG = strValidateDUKPT_Request.Substring(j + 4, iMFGPayloadDataLen);
                        j = j + iMFGPayloadDataLen + 12;
                    }
                    strOutputLog = strOutputLog + "Response: [CAPK Verification passed]\r\n";
                    // After trimming, index 12 begins a 16-character nonce and index 28 begins the
                    // IV, which runs to the end of the reply. The nonce is kept for the key
                    // request and the IV is sent to the device.
                    strValidateDUKPT_Request = strValidateDUKPT_Request.Substring(j, strValidateDUKPT_Request.Length - j);
                    transRMKSNonce = strValidateDUKPT_Request.Substring(12, 16);
                    transRMKSIV = strValidateDUKPT_Request.Substring(28, strValidateDUKPT_Request.Length - 28);
                    byte_CSK = Common.getByteArray(transRMKSIV);
                    transDataLen = lenCMK;
                    // Opcode 0x0A wraps the IV bytes; the device call then expects lenCMK bytes in
                    // return.
                    byte[] transDataGRSICMD = Common.grsiP2Command(0x0A, 0x00, byte_CSK, false);
                    {
                        rtn = commprocessCommand(transDataGRSICMD, ref rspData, false, transDataLen, false, false, false, false, false, false, false, false, false, 0, false);
                    }
                    if (rtn != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        // Any non-success device status is logged in hex, e.g. 0x0102, but is
                        // reported to the caller as a plain FAILED.
                        strOutputLog = strOutputLog + "DUBPDK_USB_CMD_CreateKBPK failed with status code [" + "0x" + System.String.Format("{0:X4}", ((ushort)rtn)) + "]" + "\r\n";
                        return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    }
                    strOutputLog = strOutputLog + "Response: [CAPK Verification]\r\n";
                    if (isMfg)
                    {
                        strOutputLog = strOutputLog + "Response (data) : [" + urlParamIDGMFG + "]\r\n";
                    }
                    strCreateDUBPDK_Command = "";
                    // Builds the key request from the nonce the server returned in the first
                    // reply.
                    rtn = Create_KeyRequestCommandString(deviceProtocol, transRMKSNonce, ref strCreateDUBPDK_Command);
                    if (rtn != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        strOutputLog = strOutputLog + "Create_KeyRequestCommandString failed with status code [" + "0x" + System.String.Format("{0:X4}", ((ushort)rtn)) + "]" + "\r\n";
                        return rtn;
                    }
                    byte_CSK = Common.getByteArray(strCreateDUBPDK_Command);
                    // Opcode 0xC0 sends the key request; the device's answer in rspData is what
                    // gets forwarded to the server.
                    byte[] approvalByte = Common.grsiP2Command(0xC0, 0x00, byte_CSK, false);
                    {
                        {
                            rtn = commprocessCommand(approvalByte, ref rspData, false, transDataLen, false, false, false, false, false, false, false, false, false, 0, false);
                        }

                    }
                    // rspData is converted to hex before the status check, so it must be non-null
                    // even when the command fails.
                    strCreateDUBPDK_Command = Common.getHexStringFromBytes(rspData).ToUpper();
                    if (rtn != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        strOutputLog = strOutputLog + "Create_KeyRequestCommandString failed with status code [" + "0x" + System.String.Format("{0:X4}", ((ushort)rtn)) + "]" + "\r\n";
                        return rtn;
                    }
                    strOutputLog = strOutputLog + "Response: [RMKS Request command executed successfully]\r\n";
                    // The "CL" prefix marks this second server message as the device's key request
                    // output.
                    capktest = "CL" + serialnum + strCreateDUBPDK_Command;
                    if (!SendToWebPKIRKI(isTest, isMfg, capktest, ref strValidateDUKPT_Request, ref webURL, ident))
                    {
                        strOutputLog = strOutputLog + strValidateDUKPT_Request;
                        return GardaTia.RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
                    }
                    // Only a reply starting with "RMKSN" continues; any other reply, including
                    // "ERROR", ends with FAILED below.
                    if (strValidateDUKPT_Request.Substring(0, 5) == "RMKSN")
                    {
                        j = 0;
                        strOutputLog = strOutputLog + "Response: [RMKS Request server validation passed]\r\n";
                        // From here on, device commands pass 0 as the expected response length
                        // instead of 32.
                        transDataLen = 0;
                        strValidateDUKPT_Request = strValidateDUKPT_Request.Substring(j, strValidateDUKPT_Request.Length - j);
                        // The second reply uses the same layout as the first, with no prefix
                        // skipped: nonce at 12 to 27, IV from 28 onward.
                        transRMKSNonce = strValidateDUKPT_Request.Substring(12, 16);
                        transRMKSIV = strValidateDUKPT_Request.Substring(28, strValidateDUKPT_Request.Length - 28);
                        byte_CSK = Common.getByteArray(transRMKSIV);
                        byte[] transDataGRSICMDD = Common.grsiP2Command(0x0A, 0x00, byte_CSK, false);
                        {
                            rtn = commprocessCommand(transDataGRSICMDD, ref rspData, false, transDataLen, false, false, false, false, false, false, false, false, false, 0, false);
                        }
                        if (rtn == GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            strCreateDUBPDK_Command = Common.getHexStringFromBytes(rspData).ToUpper();
                        }
                        else
                        {
                            strOutputLog = strOutputLog + "DUBPDK_USB_CMD_CreateKBPK failed with status code [" + "0x" + System.String.Format("{0:X4}", ((ushort)rtn)) + "]" + "\r\n";
                            return rtn;
                        }
                        strCreateDUBPDK_Command = "";
                        rtn = Create_KeyVerificationCommandString(deviceProtocol, transRMKSNonce, ref strCreateDUBPDK_Command);
                        if (rtn != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            strOutputLog = strOutputLog + "Create_KeyVerificationCommandString failed with status code [" + "0x" + System.String.Format("{0:X4}", ((ushort)rtn)) + "]\r\n";
                            return rtn;
                        }
                        byte[] transData1 = null;
                        // Opcode 0xC2 is sent with no payload; the device's response becomes the
                        // verification data posted next.
                        transData1 = Common.grsiP2Command(0xC2, 0x00, transData1, false);
                        {
                            rtn = commprocessCommand(transData1, ref rspData, false, transDataLen, false, false, false, false, false, false, false, false, false, 0, false);
                        }
                        if (rtn != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            strOutputLog = strOutputLog + "Sending the RMKSNonce command to Kernel failed with status code [" + "0x" + System.String.Format("{0:X4}", ((ushort)rtn)) + "]\r\n";
                            return rtn;
                        }
                        strOutputLog = strOutputLog + "Response: [Key Verification commanded executed successfully]\r\n";
                        strCreateDUBPDK_Command = Common.getHexStringFromBytes(rspData).ToUpper();
                        // The "CV" prefix marks this third message as the key verification output,
                        // again followed by the serial number.
                        capktest = "CV" + serialnum + strCreateDUBPDK_Command;
                        // This final post goes through SendToWebAPI, which takes no URL parameter,
                        // so webURL keeps the value set by the earlier calls.
                        if (!SendToWebAPI(isTest, isMfg, capktest, ref strValidateDUKPT_Request, ident))
                        {
                            strOutputLog = strOutputLog + strValidateDUKPT_Request;
                            return GardaTia.RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
                        }
                        if (strValidateDUKPT_Request.Substring(0, 5) == "MSRSK")
                        {
                            // After the 5-character tag is removed, characters 4 to 35 (0x20 = 32
                            // characters) become rkmsBB. Example: with tag "MSRSK", this is
                            // characters 9 to 40 of the original reply.
                            strValidateDUKPT_Request = strValidateDUKPT_Request.Substring(5, strValidateDUKPT_Request.Length - 5);
                            rkmsBB = strValidateDUKPT_Request.Substring(4, 0x20);
                            rtn = EndSecureTask(ref strValidateDUKPT_Request);
                            return GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                        }
                        // A reply that is neither "MSRSK" nor "ERROR" is logged as a signing
                        // failure, without calling EndSecureTask.
                        if (strValidateDUKPT_Request.Substring(0, 5) != "ERROR")
                        {
                            strOutputLog = strOutputLog + strValidateDUKPT_Request + "\r\n";
                            strOutputLog = strOutputLog + "[Rcvd from Server]: " + "CAPK Signing Failed\r\n";
                            return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                        }
                        strOutputLog = strOutputLog + strValidateDUKPT_Request + "\r\n";
                        // For "ERROR" replies, the tag is stripped and the remaining text is
                        // handed to EndSecureTask before returning HOST_UNREACHABLE.
                        strValidateDUKPT_Request = strValidateDUKPT_Request.Substring(5, strValidateDUKPT_Request.Length - 5);
                        rtn = EndSecureTask(ref strValidateDUKPT_Request);
                        return GardaTia.RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
                    }
                    strOutputLog = strOutputLog + strValidateDUKPT_Request + "\r\n";
                    strOutputLog = strOutputLog + "[Rcvd from Server]: " + "RMKS Request Server validation Failed\r\n";
                    return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
                    
                }
                // Drops the last 0x40 (64) characters before logging, so a first reply beginning
                // with "ERROR" must be at least 64 characters long.
                strOutputLog = strOutputLog + strValidateDUKPT_Request.Substring(0, strValidateDUKPT_Request.Length - 0x40) + "\r\n";
                strOutputLog = strOutputLog + "[Rcvd from Server]: " + "CAPK Verification Server validation Failed\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_HOST_UNREACHABLE;
            }
        }

        /// <summary>
        /// Chooses the RKIUtil builder by protocol. TDES_2KEY_KCV uses the IDG variant, TREK_KCV
        /// uses the plain one, and any other protocol, or a false result from either builder,
        /// yields RKI_FAILURE.
        /// </summary>
        public RETURN_CODE Create_KeyVerificationCommandString(string deviceProtocol, string rmksNonce, ref string strCommand)
        {
            if (deviceProtocol == Common.TDES_2KEY_KCV || deviceProtocol == Common.TREK_KCV)
            {
                string responseText = "";
                RKIUtil rkiUtility = new RKIUtil();
                if (deviceProtocol == Common.TDES_2KEY_KCV)
                {
                    // The IDG builder also fills responseText, which is discarded here; only its
                    // boolean result matters.
                    if (rkiUtility.cmdStringKeyVerificationIDG(rmksNonce, ref strCommand, ref responseText))
                    {
                        return GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                    else
                    {
                        return GardaTia.RETURN_CODE.RETURN_CODE_RKI_FAILURE;
                    }
                }
                else
                {
                    if (rkiUtility.cmdStringKeyVerification(rmksNonce, ref strCommand))
                    {
                        return GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                    }
                }
            }    
            return GardaTia.RETURN_CODE.RETURN_CODE_RKI_FAILURE;
        }

        /// <summary>
        /// Returns the result of SubmitPostData. strweb is set before posting, so the caller
        /// receives the chosen URL even when the post fails.
        /// </summary>
        public bool GetRKIDataFromServer(bool IsProduction, bool isMFG, bool isQA, string postData, ref string responseText, ref string strweb)
        {
            string reqType = "csi/api/rki";
            string reqProtocol = @"https://";
            string productionURl = "accessrki.ralberix.net";
            string certServer = productionURl;
            
            // The path is built once here, so the later reassignment of reqType does not change
            // the URL.
            string webPtah = @"/" + reqType;
            
            // Starts with the production endpoint, which is also used when neither IsProduction
            // nor isQA is set.
            strweb = reqProtocol + certServer + webPtah;
            
            // IsProduction takes priority: when both flags are true, the production endpoint is
            // used.
            if (IsProduction == true)
            {
                strweb = reqProtocol + productionURl + webPtah;
           
            }
            else if (isQA == true)
            {
                reqType = "csi/api/rki";
                // The QA host replaces the production host but keeps the same https scheme and
                // path.
                certServer = "accessrkiqa.ralberix.net";
                strweb = reqProtocol + certServer + webPtah;
            }

            bool isSucess = false;

            
            
            try
            {
                // Only WebException is caught below; any other exception from SubmitPostData
                // reaches the caller.
                isSucess = SubmitPostData(strweb, postData, ref responseText);
            }
            catch (System.Net.WebException p)
            {
                // The exception message is appended to whatever responseText already held, so
                // earlier text is kept ahead of the error.
                responseText = responseText + p.Message.ToString();
                return false;
            }

            return isSucess;
        }
        
    }
}
