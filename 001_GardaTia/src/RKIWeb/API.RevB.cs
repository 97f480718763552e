/*
 * Runs a three-round remote key injection exchange between a card reader and a web service, in
 * ProcessRKIRevB. The device type and protocol read from ident pick the calcNext flags, which are
 * copied onto the shared comm object before any reader command is sent. Each round sends a command
 * to the reader, turns the reader's reply into a hex string, posts it with the serial number to
 * the server (QA or normal endpoint), and checks that the server reply echoes the request keyword
 * before the rest goes back to the reader. The rounds run in a fixed order: key request, then
 * LOADKEYS with the load result, then KEYCHECK with the activation result; any failure returns
 * false with the reason appended to strOutputLog.
 */
using System;
using GardaTia;
using System.Security.Cryptography;

namespace RKIWeb
{
    public partial class API : IWebAPI
    {

        /// <summary>
        /// Returns true only when every reader command succeeds and all three server replies pass
        /// the keyword check. strOutputLog is cleared on entry and collects a timestamped trace. A
        /// non-empty KSID takes precedence over keyName in the first request.
        /// </summary>
        public bool ProcessRKIRevB(bool isTest, bool isQA, string serialnum, string KSID, ref string strOutputLog, string ident, string keyName)
        {
            bool retVal = true;
            string errClass = "";
            string errMsg = "";
            strOutputLog = "";
            ZALNORIA_DEVICE_Types devType = ZALNORIA_Device.getDeviceType(ident);
            DEVICE_PROTOCOL_Types deviceProtocol = ZALNORIA_Device.getProtocolType(ident);

            // calcNextNGA starts true. The protocol check, the device switch and the SECUREKEY
            // check below override these defaults in that order, and later assignments win.
            // Example: a VP5300 ends with MainBoot and ITP set and NGA cleared, whatever its
            // protocol.
            bool calcNextITP = false;
            bool calcNextNGA = true;
            bool calcNextLocal = false;
            bool calcNextMainBoot = false;
            bool calcExtLoad = false;

            // KB-protocol devices drop NGA before the per-device switch runs.
            if (deviceProtocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                calcNextNGA = false;
            }
            else if (devType != ZALNORIA_DEVICE_Types.IDT_DEVICE_UIC)
            {
                calcNextNGA = true;
                calcNextITP = false;
            }

            switch (devType)
            {
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_VP5300:
                    calcNextMainBoot = true;
                    calcNextITP = true;
                    calcNextNGA = false;
                    break;
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_TDYNAMO:
                    calcNextLocal = true;
                    calcNextITP = true;
                    calcNextNGA = false;
                    break;
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_N3_WISC:
                    calcNextITP = false;
                    calcNextNGA = false;
                    break;
                // SREDKEY2 marks an external load, which later sets comm.rkiUpdateSM. It clears
                // NGA only on the KB protocol.
                case ZALNORIA_DEVICE_Types.IDT_DEVICE_SREDKEY2:
                    calcExtLoad = true;
                    if (deviceProtocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                    {
                        calcNextNGA = false;
                    }
                    calcNextITP = false;
                    break;
                default:
                    break;
            }

            // This runs after the switch, so for a SECUREKEY whose comm reports isQCKB it replaces
            // what the earlier steps chose, leaving only ITP set.
            if (devType == ZALNORIA_DEVICE_Types.IDT_DEVICE_SECUREKEY)
            {
                if (comm.isQCKB)
                {
                    calcNextLocal = false;
                    calcNextITP = true;
                    calcNextNGA = false;
                }
            }

            string returnable = "";
            // Reused for all three reader replies; each reader command overwrites it through the
            // ref argument.
            byte[] responseBuffer = new byte[2048];
            byte[] commandBuffer = null;
            int responseBufferLength = 0;
            RETURN_CODE rt = RETURN_CODE.RETURN_CODE_DO_SUCCESS;

            // The flags reach the reader layer only through these comm fields. rkiUpdate is always
            // cleared, and rkiUpdateSM ends up set only for an external-load device.
            comm.calcNextITP = calcNextITP;
            comm.calcNextNGA = calcNextNGA;
            if (comm != null)
                comm.rkiUpdate = false;
            if (comm != null)
                comm.rkiUpdateSM = false;

            if (calcExtLoad)
            {
                if (comm != null)
                    comm.rkiUpdateSM = true;
            }

            bool verbose = true;

            GardaTia.Common.pause(200);

            // Default first command for non-KB devices. MainBoot and Local devices replace it
            // below with a fixed hex command, and their comm flags are cleared first.
            System.String csr = TelsaLio.Resources.STRINGS.LOADKEYS_KSID;
            int bufferLength;
            System.String url, requestString;

            if (deviceProtocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                // KB-protocol devices get a framed RKI command with the DEK subcommand instead of
                // the hex command string. commandBuffer is still null here, so no payload is
                // attached.
                byte[] cmdBuf1 = GardaTia.Common.grsiP2Command((byte)GardaTia.MILAREX_COMMAND_IDS.MILAREX_RKI_COMMAND_ID, GardaTia.CLI_SUBCOMMANDS.DEK, commandBuffer, false);
                rt = commprocessCommand(cmdBuf1, ref responseBuffer, false, responseBufferLength, false, false, false, false, false, false, false, 0xE100, false);
            }
            else
            {
                if (calcNextMainBoot | calcNextLocal)
                {
                    comm.calcNextITP = false;
                    comm.calcNextNGA = false;
                    csr = "A0E1000008080000000000000000000B00008000000000000000009E9E9703".Substring(0, 0) + "A0E10000080800000000000000000B000080000000000000009E9E9703";
                }
                if (verbose)
                {
                    strOutputLog = strOutputLog + "AT NGACSR @ " + csr + "\r\n";
                }
                commandBuffer = GardaTia.Common.getByteArray(csr);
                rt = commprocessCommand(commandBuffer, ref responseBuffer, false, responseBufferLength, false, false, false, false, false, false, false, 0xE100, false);
            }

            // (UInt16)rt prints the numeric status in decimal, next to its text from errorCode.
            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                errMsg = "Error Status: " + String.Format("{0:D}", (UInt16)rt) + "\r\n" + GardaTia.errorCode.getErrorString(rt) + "\r\n";
                strOutputLog = strOutputLog + errMsg + "\r\n";
                return false;
            }

            // From here on the reader reply is handled as uppercase hex and sent to the server as
            // is.
            returnable = GardaTia.Common.getHexStringFromBytes(responseBuffer).ToUpper();
            bufferLength = returnable.Length;

            // When a reply begins with 8D2E, those four characters are left out of the length
            // count, so it needs at least 66 characters to reach the 62-character minimum. For
            // example, a 64-character reply starting with 8D2E counts as 60 and is rejected.
            if (returnable.Substring(0, 4) == "8D2E")
                bufferLength -= 4;

            if (bufferLength < 62)
            {
                strOutputLog = strOutputLog + "Invalid Response length \r\n" + returnable + "\r\n";
                strOutputLog = strOutputLog + "Invalid Response length";
                return false;
            }

            url = TelsaLio.Resources.URLS.REQUESTKEYDOWNLOAD;
            errMsg = "";
            returnable = returnable.Replace("-", "");

            // The request is built as prefix + serialnum + reader hex. With a KSID, the
            // LOADKEYS_SN prefix is used and ",KSID" is appended; otherwise the prefix is
            // REQUESTKEYDOWNLOAD, with ",keyName" added when keyName is non-empty. url keeps the
            // chosen prefix because the reply check compares against it.
            if (!string.IsNullOrEmpty(KSID))
            {
                url = TelsaLio.Resources.URLS.LOADKEYS_SN;
                requestString = url + serialnum + returnable + "," + KSID;
            }
            else
            {
                requestString = TelsaLio.Resources.URLS.REQUESTKEYDOWNLOAD + serialnum + returnable;
                if (keyName != null)
                {
                    if (keyName.Length > 0)
                        requestString = requestString + "," + keyName;
                }
            }

            if (verbose)
            {
                strOutputLog = strOutputLog + "\r\nSREDKEY Query\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + requestString + "\r\n";
            }

            // isQA chooses the QA endpoint. Both calls report success in retVal and return the
            // server's reply text in errMsg, which is parsed below as the payload.
            if (isQA)
                retVal = SendToWebRKIRevBQA(isTest, requestString, ref errClass, ref errMsg, ident);
            else
                retVal = SendToWebRKIRevB(isTest, requestString, ref errClass, ref errMsg, ident);

            // Puts a header and errClass in front of the trace built so far, rather than appending
            // them.
            strOutputLog = "SERVER RKI RESPONSE\r\n" + errClass + "\r\n" + strOutputLog + "\r\n";

            // A failed call or an empty reply ends the run, and any reply text is logged.
            if (!retVal || string.IsNullOrEmpty(errMsg))
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
                return false;
            }

            // The reply must carry the request keyword plus CRLF at characters 5 to 14, so this
            // check only works for an 8-character url. "LOADKEYS" and "KEYCHECK" are both 8
            // characters. A reply shorter than 15 characters also returns false.
            if (errMsg.Length < 15 || errMsg.Substring(5, 10) != url + "\r\n")
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
                return false;
            }

            strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Key pieces request accepted\r\n";
            csr = "";
            // Drops the 15-character header: 5 leading characters, the 8-character keyword and
            // CRLF. For example, "xxxxxLOADKEYS\r\nAB12" leaves "AB12" as the reader payload.
            errMsg = errMsg.Substring(15, errMsg.Length - 15);

            // Round two: KB devices wrap the payload in an RKI LOADPC command. Other devices send
            // it as raw hex, prefixed by LOADKEYS_KSID only for MainBoot or Local devices, because
            // csr was just emptied.
            if (deviceProtocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                commandBuffer = GardaTia.Common.getByteArray(errMsg);
                byte[] cmdBuf2 = GardaTia.Common.grsiP2Command((byte)GardaTia.MILAREX_COMMAND_IDS.MILAREX_RKI_COMMAND_ID, GardaTia.CLI_SUBCOMMANDS.LOADPC, commandBuffer, false);
                rt = commprocessCommand(cmdBuf2, ref responseBuffer, false, responseBufferLength, false, false, false, false, false, false, false, 0xE100, false);
            }
            else
            {
                if (calcNextMainBoot | calcNextLocal)
                {
                    comm.calcNextITP = false;
                    comm.calcNextNGA = false;
                    csr = TelsaLio.Resources.STRINGS.LOADKEYS_KSID;
                    responseBufferLength = 0;
                }
                if (verbose)
                {
                    strOutputLog = strOutputLog + "\r\nLoading into reader:\r\n" + csr + errMsg + "\r\n";
                }
                commandBuffer = GardaTia.Common.getByteArray(csr + errMsg);
                rt = commprocessCommand(commandBuffer, ref responseBuffer, false, responseBufferLength, false, false, false, false, false, false, false, 0xE100, false);
            }

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                errMsg = "Error occured loading key into reader. Status: " + String.Format("{0:D}", (UInt16)rt) + "\r\n" + GardaTia.errorCode.getErrorString(rt) + "\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
                return false;
            }

            returnable = GardaTia.Common.getHexStringFromBytes(responseBuffer).ToUpper();

            if (verbose)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Reader response:\r\n" + returnable + "\r\n";
            }

            bufferLength = returnable.Length;

            if (returnable.Substring(0, 4) == "8D2E")
                bufferLength -= 4;

            // Applies the same 62-character minimum, with the same 8D2E adjustment, as the first
            // reply.
            if (bufferLength < 62)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Reader response:\r\n" + returnable + "\r\n";
                strOutputLog = strOutputLog + "Invalid Response length";
                return false;
            }

            errMsg = "";
            // From here the keyword is fixed, and neither KSID nor keyName is appended.
            url = "LOADKEYS";
            requestString = url + serialnum + returnable;

            if (verbose)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Sending request\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + requestString + "\r\n";
            }

            if (isQA)
                retVal = SendToWebRKIRevBQA(isTest, requestString, ref errClass, ref errMsg, ident);
            else
                retVal = SendToWebRKIRevB(isTest, requestString, ref errClass, ref errMsg, ident);

            if (verbose)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Server response received\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
            }

            // This pause happens whether or not the server call succeeded, before the reply is
            // checked.
            GardaTia.Common.pause(500);

            if (!retVal || string.IsNullOrEmpty(errMsg))
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
                return false;
            }

            // On a keyword mismatch only a generic line is logged; the reply text was already
            // written to the trace above.
            if (errMsg.Length < 15 || errMsg.Substring(5, 10) != url + "\r\n")
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Unexpected server response\r\n";
                return false;
            }

            strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Key load confirmed\r\n";
            csr = "";
            errMsg = errMsg.Substring(15, errMsg.Length - 15);

            // Round three sends the LOADKEYS reply payload to the reader. KB devices use the
            // LSKEYPC subcommand; others get raw hex with the same conditional LOADKEYS_KSID
            // prefix.
            if (deviceProtocol == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
            {
                commandBuffer = GardaTia.Common.getByteArray(errMsg);
                byte[] cmdBuf3 = GardaTia.Common.grsiP2Command((byte)GardaTia.MILAREX_COMMAND_IDS.MILAREX_RKI_COMMAND_ID, GardaTia.CLI_SUBCOMMANDS.LSKEYPC, commandBuffer, false);
                rt = commprocessCommand(cmdBuf3, ref responseBuffer, false, responseBufferLength, false, false, false, false, false, false, false, 0xE100, false);
            }
            else
            {
                if (calcNextMainBoot | calcNextLocal)
                {
                    comm.calcNextITP = false;
                    comm.calcNextNGA = false;
                    csr = TelsaLio.Resources.STRINGS.LOADKEYS_KSID;
                }
                if (verbose)
                {
                    strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Loading into reader:\r\n" + csr + errMsg + "\r\n";
                }
                commandBuffer = GardaTia.Common.getByteArray(csr + errMsg);
                rt = commprocessCommand(commandBuffer, ref responseBuffer, false, 0, false, false, false, false, false, false, false, 0xE100, false);
            }

            GardaTia.Common.pause(500);

            if (rt != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                errMsg = "Error occured activating key. Status: " + String.Format("{0:D}", (UInt16)rt) + "\r\n" + GardaTia.errorCode.getErrorString(rt) + "\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
                return false;
            }

            // The activation reply goes to the server unchanged, after the KEYCHECK keyword and
            // the serial number.
            returnable = GardaTia.Common.getHexStringFromBytes(responseBuffer).ToUpper();

            if (verbose)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Activation response:\r\n" + returnable + "\r\n";
            }

            strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Key activated\r\n";
            errMsg = "";
            url = "KEYCHECK";
            requestString = url + serialnum + returnable;

            if (verbose)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Sending request\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + requestString + "\r\n";
            }

            if (isQA)
                retVal = SendToWebRKIRevBQA(isTest, requestString, ref errClass, ref errMsg, ident);
            else
                retVal = SendToWebRKIRevB(isTest, requestString, ref errClass, ref errMsg, ident);

            if (verbose)
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Server response received\r\n";
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
            }

            if (!retVal || string.IsNullOrEmpty(errMsg))
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg + "\r\n";
                return false;
            }

            // Logs only the part after the 15-character header. Math.Min keeps Substring in range
            // when the reply is shorter than 15 characters.
            if (errMsg.Length < 15 || errMsg.Substring(5, 10) != url + "\r\n")
            {
                strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + "\r\n" + errMsg.Substring(Math.Min(15, errMsg.Length)) + "\r\n";
                return false;
            }

            strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " Key check accepted\r\n";
            strOutputLog = strOutputLog + DateTime.UtcNow.ToString() + " RKI completed\r\n";

            // retVal is true here, since every failing path has already returned false.
            return (retVal);
        }

    }
}
