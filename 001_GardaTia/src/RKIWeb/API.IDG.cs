/*
 * Runs a three-round remote key injection exchange, alternating between device commands built with
 * grsiP2Command and sent through commprocessCommand, and requests to the key server sent through
 * SendToWebAPI. Each server reply starts with a two-character status, and each reply's payload is
 * sliced at fixed enum-derived offsets into a nonce and command data for the next device command.
 * Each device reply, as upper-case hex after the serial number, becomes the next server request.
 * Progress and errors accumulate in strOutputLog, any failed step returns RETURN_CODE_FAILED at
 * once, and EndSecureTask sends the closing command to the device.
 */
using System;
using NLog;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.ServiceModel;
using MilaRexZSDKClient;

namespace RKIWeb
{
    /// <summary>
    /// This class handles all the communication with device.  This class also handles the calls to call to 
    /// ZALNORIA Server
    /// </summary>
    public partial class API: IWebAPI
    {
        /// <summary>
        /// Process RKI command response with IDG key
        /// </summary>
        private GardaTia.RETURN_CODE ProcessRKI_IDG(bool isTest, bool isMfg, string serialnum, string stringCSK, ref string rkmsBB, ref string strOutputLog, string ident, string keyName = "")
        {
            // Turning null into empty lets the later Length check treat both the same, so a
            // missing key name just leaves out the "iksn" field.
            if (keyName == null)
                keyName = "";

            RKIUtility.RKIUtil rkiutil = new RKIUtility.RKIUtil();

            byte[] globalRespData = null;
            // deviceProtocol is always this hex string, and Create_KeyRequestCommandString
            // compares against the same value, so in this method the key request step always takes
            // its pass-through branch.
            String deviceProtocol = GardaTia.Common.getHexStringFromBytes(Bytes.VP3300_INTERAC_MERCHANT_PROTOCOL);
            String nonce = "";
            String cmdData = "";
            byte[] commandData = null;
            String strCmd;
            String decryptedResponse = "";
            int nOffset;
            String tmpStr = "";
            // Cleared at the start so that every early failure leaves the caller with an empty
            // rkmsBB; only the "78" path below sets it before failing.
            rkmsBB = "";
            nOffset = (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;

            GardaTia.RETURN_CODE sdkResult;

            // The first server request is the serial number followed by the caller's stringCSK,
            // with an "iksn" field added only for a non-empty key name; both values are appended
            // as they are.
            strCmd = "{\"serial\":\"" + serialnum + stringCSK;
            if (keyName != null)
            {
                if (keyName.Length > 0)
                {
                    strCmd = strCmd + ",\"iksn\":\"" + keyName;
                }
            }

            // When SendToWebAPI returns false, whatever it put in decryptedResponse is logged as
            // the reason.
            bool approved = SendToWebAPI(isTest, isMfg, strCmd, ref decryptedResponse, ident);
            if (!approved)
            {
                strOutputLog += decryptedResponse + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Any status other than "00" aborts and logs the rest of the reply. A reply shorter
            // than two characters makes Substring throw ArgumentOutOfRangeException instead of
            // returning a failure code.
            if (decryptedResponse.Substring(0, 2) != "00")
            {
                strOutputLog += decryptedResponse.Substring(2, decryptedResponse.Length - 2) + "\r\n";
                strOutputLog += "\r\nCreating RKI Key Request...\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            nOffset = (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;
            int count = (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;

            // In manufacturing mode the reply holds an extra length-prefixed field: a decimal
            // count read at nOffset, then count characters kept in tmpStr for the log. nOffset
            // then moves on by count plus IDG_HID_PROTOCOL. int.Parse throws if the count text is
            // not a number.
            if (isMfg)
            {
                count = int.Parse(decryptedResponse.Substring(nOffset, (int)DEVICE_PROTOCOL_VALUES.MILAREX_HID_PROTOCOL));
                tmpStr = decryptedResponse.Substring(nOffset + (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL, count);
                nOffset = nOffset + count + (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;
            }

            strOutputLog += "\r\nCreating RKI Key Request...\r\n";
            // Drops everything before nOffset, so the nonce and command offsets below are counted
            // from the payload. The payload must be long enough for these fixed positions, or
            // Substring throws.
            decryptedResponse = decryptedResponse.Substring(nOffset, decryptedResponse.Length - nOffset);
            nonce = decryptedResponse.Substring((int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL, (int)DEVICE_PROTOCOL_VALUES.MILAREX_VP3300_NONENCRYPTED_PROTOCOL);
            cmdData = decryptedResponse.Substring((int)DEVICE_PROTOCOL_VALUES.EMM_ON, decryptedResponse.Length - (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL);

            commandData = GardaTia.Common.getByteArray(cmdData);
            int timeout = (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;

            // The payload after the nonce goes to the device as command A8 03. Any nonzero status
            // counts as a NAK and is logged as four hex digits.
            byte[] grsiCmd = GardaTia.Common.grsiP2Command(0xA8, 0x03, commandData, false);
            sdkResult = commprocessCommand(grsiCmd, ref globalRespData, false, timeout, true);

            if ((ushort)sdkResult != 0)
            {
                strOutputLog += "Response - NAK, D8 03 "
                            + string.Format("{0:X04}", (ushort)sdkResult) + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }
            strOutputLog += "Response - ACK\r\n";

            // tmpStr still holds the manufacturing field taken out above, and here it is only
            // written to the log.
            if (isMfg)
            {
                strOutputLog += "- Transaction 3 - Data Request to Server with response type 0x04\r\n  Send to Server: " + tmpStr + "\r\n";
            }

            tmpStr = "";
            // With the fixed deviceProtocol this yields the nonce itself as the command text,
            // which becomes the data of device command A0 9B.
            sdkResult = Create_KeyRequestCommandString(deviceProtocol, nonce, ref tmpStr);
            if (sdkResult != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "createRKIKeyRequestCommandString - FAILED : "
                            + string.Format("{0:X04}", (ushort)sdkResult) + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            commandData = GardaTia.Common.getByteArray(tmpStr);
            byte[] CmdA09b = GardaTia.Common.grsiP2Command(0xA0, 0x9b, commandData, false);
            sdkResult = commprocessCommand(CmdA09b, ref globalRespData, false, timeout, true);
            // The device reply becomes upper-case hex before the status check, and that hex after
            // the serial number forms the second server request.
            tmpStr = GardaTia.Common.getHexStringFromBytes(globalRespData).ToUpper();

            if (sdkResult != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "createRKIKeyRequestCommandString - FAILED : "
                            + string.Format("{0:X04}", (ushort)sdkResult) + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }
            strOutputLog += "Response - ACK\r\n\r\nSending RKI Key Response...\r\n";

            strCmd = "{\"serial\":\"" + serialnum + tmpStr;

            approved = SendToWebAPI(isTest, isMfg, strCmd, ref decryptedResponse, ident);
            if (!approved)
            {
                strOutputLog += decryptedResponse;
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            // The second reply uses the same "00" status rule. On failure the whole reply, status
            // included, is logged.
            if (decryptedResponse.Substring(0, 2) != "00")
            {
                strOutputLog += decryptedResponse + "\r\n";
                strOutputLog += "send kme key response failed\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog += "send RKI-KME key response success\r\n";
            nOffset = (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;
            timeout = (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL;
            // This reply has no manufacturing field: a prefix of IDG_HID_PROTOCOL characters is
            // dropped, a nonce of that length is read at the same offset, and the rest from three
            // times that offset goes to the device as A0 9F.
            decryptedResponse = decryptedResponse.Substring(nOffset, decryptedResponse.Length - nOffset);
            nonce = decryptedResponse.Substring(nOffset, (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL);
            cmdData = decryptedResponse.Substring(3 * (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL, decryptedResponse.Length - 3 * (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL);

            commandData = GardaTia.Common.getByteArray(cmdData);

            byte[] cmdData1f = GardaTia.Common.grsiP2Command(0xA0, 0x9f, commandData, false);
            sdkResult = commprocessCommand(cmdData1f, ref globalRespData, false, timeout, true);

            if (sdkResult == GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "Response - ACK\r\n";
                tmpStr = GardaTia.Common.getHexStringFromBytes(globalRespData).ToUpper();
            }
            else
            {
                strOutputLog += "Response - NAK, D8 03 "
                            + string.Format("{0:X04}", (ushort)sdkResult) + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            tmpStr = "";
            // Only the status of the verification helper decides whether to go on; tmpStr is set
            // again from the device reply after A0 F1.
            sdkResult = Create_KeyVerificationCommandString(deviceProtocol, nonce, ref tmpStr);
            if (sdkResult != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "createRKIKeyVerificationCommandString - FAILED : "
                            + string.Format("{0:X04}", (ushort)sdkResult) + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            // A0 F1 carries no data. The device's reply, as upper-case hex after the serial
            // number, is the third and last server request.
            byte[] cmdDataf10 = GardaTia.Common.grsiP2Command(0xA0, 0xf1, null, false);
            sdkResult = commprocessCommand(cmdDataf10, ref globalRespData, false, timeout, true);
            if (sdkResult != GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                strOutputLog += "Response - NAK, D8 03 "
                            + string.Format("{0:X04}", (ushort)sdkResult) + "\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            strOutputLog += "Response - ACK\r\n";
            tmpStr = GardaTia.Common.getHexStringFromBytes(globalRespData).ToUpper();
            strCmd = "{\"serial\":\"" + serialnum + tmpStr;
            approved = SendToWebAPI(isTest, isMfg, strCmd, ref decryptedResponse, ident);
            if (!approved)
            {
                strOutputLog += decryptedResponse;
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            // Status "78" is handled apart from other errors: it logs the reply, sets rkmsBB to a
            // fixed string and still tells the device to finish through EndSecureTask, yet reports
            // failure.
            if (decryptedResponse.Substring(0, 2) == "78")
            {
                strOutputLog += decryptedResponse + "\r\n";
                rkmsBB = "1234567890";
                sdkResult = EndSecureTask(ref decryptedResponse);
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }
            if (decryptedResponse.Substring(0, 2) != "00")
            {
                strOutputLog += decryptedResponse + "\r\n";
                strOutputLog += "send kme key response failed\r\n";
                return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
            }

            // On "00" the status is stripped and the first ten characters of the rest become
            // rkmsBB; a shorter remainder throws.
            decryptedResponse = decryptedResponse.Substring(2, decryptedResponse.Length - 2);
            rkmsBB = decryptedResponse.Substring(0, 10);
            // bypassCheck is set on the shared comm object before the closing device command and
            // is not reset in this method, so later commands on the same comm see it set.
            if (comm != null) comm.bypassCheck = true;
            // Success is returned once the server accepts the verification, whatever status
            // EndSecureTask gives back.
            sdkResult = EndSecureTask(ref decryptedResponse);

            return GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
        }

        /// <summary>
        /// This code is processed at the end of a rest call to tell the device to move on.
        /// </summary>
        public GardaTia.RETURN_CODE EndSecureTask(ref string strResponse)
        {
            // Response is a 2700-byte buffer passed by ref, so commprocessCommand may fill or
            // replace it. The single data byte 0x01 is the argument of command A8 04.
            byte[] Response = new byte[2700];
            byte[] Data = new byte[1];
            Data[0] = 0x01;
            byte[] commandData = Data;
            // Starting as failed means a device on any other protocol gets RETURN_CODE_FAILED with
            // no command sent.
            GardaTia.RETURN_CODE responseData = GardaTia.RETURN_CODE.RETURN_CODE_FAILED;

            GardaTia.DEVICE_PROTOCOL_Types dptype = comm.getDeviceProtocol();
            // Only the IDG protocol and the shared-buffer protocol receive A8 04, sent with
            // MILAREX_VP3300_NONENCRYPTED_PROTOCOL in the timeout position.
            if (dptype == GardaTia.DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG || dptype == GardaTia.DEVICE_PROTOCOL_Types.MILAREX_EMV_ITC_PROTOCOL_SHARED_BUFFER)
            {
                byte[] cmdDatak204 = GardaTia.Common.grsiP2Command(0xA8, 0x04, commandData, false);
                responseData = commprocessCommand(cmdDatak204, ref Response, false, (int)DEVICE_PROTOCOL_VALUES.MILAREX_VP3300_NONENCRYPTED_PROTOCOL, true, false, false, false, false, false, false, (int)DEVICE_PROTOCOL_VALUES.IDG_HID_PROTOCOL, false);
            }

            // The device's status goes back to the caller; strResponse is taken by ref but is not
            // changed here.
            return responseData;
        }

        public GardaTia.RETURN_CODE Create_KeyRequestCommandString(string deviceProtocol, string rkmsNonce, ref string strCommand)
        {
            // Cleared first so that a caller gets an empty command for an unknown protocol.
            strCommand = "";

            // For the VP3300 protocol string the nonce passes through unchanged; for example,
            // nonce "AB12" gives command "AB12".
            if (deviceProtocol == GardaTia.Common.getHexStringFromBytes(Bytes.VP3300_INTERAC_MERCHANT_PROTOCOL))
            {
                strCommand = rkmsNonce;
                return GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            }

            // For protocol "400" an RKIUtil instance builds the command, and success requires it
            // to return true. Otherwise the method falls through to failure, keeping whatever
            // strCommand the utility left.
            if (deviceProtocol == "400")
            {
                RKIUtility.RKIUtil rkiutil = new RKIUtility.RKIUtil();
                if (rkiutil.cmdStringKeyRequest(rkmsNonce, ref strCommand))
                {
                    return GardaTia.RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                }
            }

            return GardaTia.RETURN_CODE.RETURN_CODE_FAILED;
        }
    }
}
