/*
 * Runs a three-round key-injection exchange between a card reader and a web service. Each round
 * sends a command to the device, turns the device's reply into an uppercase hex string, and posts
 * it with the serial number in a query string. The service's reply carries the next command for
 * the device. The device type and protocol pick the transport and the flags copied onto the shared
 * `comm` object. Errors are reported by appending text to the caller's log string, not through the
 * return value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using GardaTia;
using NLog;
using NLog.Config;
using NLog.Targets;
using Logger = NLog.Logger;
using System.Security.Cryptography;
using MilaRexZSDK;

namespace RKIWeb
{
    public partial class API : IWebAPI
    {
        #region PRIVATE FUNCTIONS
        /// <summary>
        /// Performs the handshake, card start and card status rounds in order, with each round
        /// depending on the web reply to the one before. Every return inside the outer try yields
        /// true, whether the round passed or failed. Only the catch path reaches the final return,
        /// which yields the last value set by a web call, or false if none had run. Callers must
        /// read strOutputLog to learn the outcome. A null keyName is treated as empty.
        /// </summary>
        private bool ProcessRKIRevA(bool isTest, bool isQA, string serialnum, ref string strOutputLog, string ident, string keyName)
        {
            if (keyName == null)
                keyName = "";
            bool retVal = false;
            try
            {
                // Both lookups are keyed by the same ident string, which is also passed to every
                // web call.
                GardaTia.ZALNORIA_DEVICE_Types deviceType = GardaTia.ZALNORIA_Device.getDeviceType(ident);
                GardaTia.DEVICE_PROTOCOL_Types protocolType = GardaTia.ZALNORIA_Device.getProtocolType(ident);
                string strData;
                strOutputLog = "";
                strOutputLog += "Initial Handshake Request String xxxxxxxxxxx" + "\n";
                string received = "";
                string Url;
                byte[] sendData = new byte[2048];
                byte[] received_buffer = new byte[2048];
                byte[] rcv = new byte[2048];

                // These flags are passed to commprocessCommand and copied onto comm, so they
                // choose how the transport layer handles each command.
                bool calcNextITP = false;
                bool calcNextNGA = false;
                bool isPIN = false;
                int timeOut = 10;
                bool isPINRKI = false;
                bool isCalcITP = false;
                bool isPINACT = false;


                // The IDG protocol bypasses the per-device switch and keeps isPINRKI false and the
                // default timeout of 10. Only the two ITP flags are set.
                if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                {
                    calcNextITP = true;
                    isCalcITP = true;
                }
                else
                {
                    // The kiosk variants raise the timeout to 30. SCRA_USB and the later AUGUSTA
                    // case leave isCalcITP false, and any unlisted device falls to the default,
                    // which sets isCalcITP and keeps the timeout at 10.
                    switch (deviceType)
                    {
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_EDYNAMO: // EDYNAMO
                            isPINRKI = false;
                            isPINACT = false;
                            calcNextITP = true;
                            isCalcITP = true;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA:// AUGUSTA_SP
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextITP = true;
                            isCalcITP = true;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSK_IDVENDOR: // Kiosk IDVendor
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextITP = true;
                            isCalcITP = true;
                            timeOut = 30;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSK_IDVENDOR_AUG: // Kiosk IDVendor
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextITP = true;
                            isCalcITP = true;
                            timeOut = 30;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSK_IDVENDOR_SLIM: // Kiosk IDVendor SLIM
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextITP = true;
                            isCalcITP = true;
                            timeOut = 30;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_KIOSK_IDVENDOR_SLIM_AUG: // Kiosk IDVendor SLIM
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextITP = true;
                            isCalcITP = true;
                            timeOut = 30;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA: // Augusta UR
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextNGA = false;
                            timeOut = 30;
                            break;
                        case ZALNORIA_DEVICE_Types.IDT_DEVICE_SCRA_USB:
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextITP = false;
                            timeOut = 30;
                            break;
                        default:
                            isPINRKI = true;
                            isPINACT = false;
                            calcNextNGA = false;
                            isCalcITP = true;
                            timeOut = 10;
                            break;
                    }
                }


                // These comm flags are set before any command goes out, and the update flags are
                // cleared, so each exchange in this method starts from known settings.
                comm.calcNextITP = calcNextITP;
                comm.calcNextNGA = calcNextNGA;
                if (comm != null)
                    comm.rkiUpdate = false;
                if (comm != null)
                    comm.rkiUpdateSM = false;
                if (isPINACT)
                    if (comm != null)
                        comm.rkiUpdateSM = false;

                GardaTia.Common.pause(500);
                GardaTia.RETURN_CODE rtError;
                string strDataB16;
                // Handshake command string. It is sent as text through device_sendDataCommand_ext
                // or turned into bytes with getByteArray, depending on the transport.
                string strDataB17 = "80117AC70103071000";

                // Lengths of 1, 2 and 5 are tested after the call. So the buffer's length after
                // the call, not this starting size of 256, decides how a reply is read.
                received_buffer = new byte[256];
                // This replaces whatever timeout the device switch chose. The branches below then
                // set their own values.
                timeOut = 30;
                GardaTia.ZALNORIA_Device.aLog("HANDSHAKE");
                // SECUREMAG_GRSI and SECUREMAG pick the transport. A GRSI device that does not use
                // the IDG protocol gets a command wrapped by grsiP2Command with no payload,
                // instead of the raw handshake string.
                if (SECUREMAG_GRSI)
                {
                    timeOut = 10;
                    if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                    {
                        sendData = GardaTia.Common.getByteArray(strDataB17);
                        rtError = commprocessCommand(sendData, ref received_buffer, isPIN, timeOut, isPINACT, isPINRKI, isCalcITP, calcNextNGA, calcNextITP, true, false, isQA, false, 5000, false);
                    }
                    else
                    {
                        sendData = GardaTia.Common.grsiP2Command((byte)PLATFORM_CMD_Types.PLATFORM_CMD_GRSI, (byte)PLATFORM_CMD_P2_Type.EMV_A_I, null, true);
                        rtError = commprocessCommand(sendData, ref received_buffer, false, timeOut, false, false, false, false, false, true, false, isQA, false, 5000, false);
                    }
                }
                else if (SECUREMAG)
                {
                    timeOut = 10;
                    sendData = GardaTia.Common.getByteArray(strDataB17);
                    rtError = commprocessCommand(sendData, ref received_buffer, isPIN, timeOut, isPINACT, isPINRKI, isCalcITP, calcNextNGA, calcNextITP, true, false, isQA, false, 5000, false);
                }
                else
                {
                    rtError = device_sendDataCommand_ext(strDataB17, isPIN, ref received_buffer, timeOut, isQA, 5000, false);
                    if (SECUREMAG && rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        rtError = device_sendDataCommand_ext(strDataB17, isPIN, ref received_buffer, timeOut, isQA, 5000, false);
                    }
                    if (SECUREMAG && rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        rtError = device_sendDataCommand_ext(strDataB17, isPIN, ref received_buffer, timeOut, isQA, 5000, false);
                    }
                }
                received = "";
                if (received_buffer != null && received_buffer.Length > 0)
                {
                    // A first byte of 0x44 marks an error-style reply. Its length tells the form:
                    // 1 byte means no detail, and 2 bytes means a one-byte status follows.
                    if ((received_buffer[0] == 0x44))
                    {
                        if (isCalcITP)
                        {
                            int maxRetries = 0;
                            int retries = 1;
                            while (retries < maxRetries)
                            {
                                received_buffer = new byte[256];
                                rtError = device_sendDataCommand_ext(strDataB17, isPIN, ref received_buffer, timeOut, isQA, 5000, false);

                                if (rtError == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                                    break;
                            }
                        }
                        else
                        {
                            // Without ITP calculation, a bare 0x44 or a 0x44 with a status byte
                            // ends the method after logging. Any other length falls through to the
                            // generic return-code check below.
                            if ((received_buffer.Length == 1))
                            {
                                strOutputLog += DateTime.UtcNow.ToString() + " : cardReadResult : 0x44 \n";
                                return true;
                            }
                            else
                            {
                                if ((received_buffer.Length == 2))
                                {
                                    // Reads the status from byte 1, the only byte after the
                                    // 0x44 marker. For example, 0x02 gives 0x2, which is 2.
                                    short iCmdStatus = (short)(received_buffer[1]);
                                    strOutputLog += $"{DateTime.UtcNow.ToString()} : cardStatus : START ERROR" + " : " + string.Format("0x{0:X}", (UInt16)iCmdStatus) + " : ";
                                    strOutputLog += errorCode.getErrorString((RETURN_CODE)iCmdStatus) + "\n";
                                    return true;
                                }
                            }
                        }
                    }
                }

                // A failed handshake send is logged with its numeric code in hex and the matching
                // error text, then the method stops before any web call.
                if (rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog += " : cardStatus : Initial Handshake Request send - Return Code" + " : " + string.Format("0x{0:X}", (UInt16)rtError) + " : ";
                    strOutputLog += errorCode.getErrorString(rtError) + "\n";
                    GardaTia.ZALNORIA_Device.aLog("Initial Handshake Request ERROR" + strOutputLog);
                    return true;
                }
                GardaTia.ZALNORIA_Device.aLog("Initial Handshake Result :");
                // The device reply is hex-encoded, so each byte becomes two characters. A reply of
                // 0x12 0xAB gives "12AB".
                received = GardaTia.Common.getHexStringFromBytes(received_buffer).ToUpper();
                // Fewer than 4 hex characters means the device returned fewer than 2 bytes, which
                // is not enough for a handshake reply.
                if (received.Length < 4)
                {
                    strOutputLog += " : cardReadResult : ERROR - Too Short" + "\n";
                    GardaTia.ZALNORIA_Device.aLog("Initial Handshake Request ERROR" + strOutputLog);
                    return true;
                }
                if (isPINACT)
                {
                    // Removes hex characters 0–3 and 20–23, which is bytes 0–1 and 10–11. It keeps
                    // bytes 2–9 and everything from byte 12 on. The reply must have at least 24
                    // characters, or Substring throws and the outer catch logs it.
                    received = received.Substring(4, 16) + received.Substring(24);
                }
                Url = ""; strData = "";
                // The query string joins the serial number and the device hex directly, with no
                // separator between them. The server receives them as one dukpt-response value.
                Url = "action-code=C001&dukpt-response=" + serialnum + received;
                // keyName was turned from null into "" on entry, so only its length decides
                // whether the key-name parameter is added.
                if (keyName != null)
                    if ((keyName.Length > 0))
                        Url += "&key-name=" + keyName;
                GardaTia.ZALNORIA_Device.aLog("Initial Handshake Request:" + Url);
                // isQA sends the request to the QA endpoint. Both senders fill strData by
                // reference and report success through their bool result.
                if (isQA)
                    retVal = SendToWebRKIRevAQA(isTest, Url, ref strData, ident);
                else
                    retVal = SendToWebRKIRevA(isTest, Url, ref strData, ident);
                if (!retVal)
                {
                    strOutputLog += strData;
                    GardaTia.ZALNORIA_Device.aLog("Initial Handshake Web Responce ERROR" + strOutputLog);

                    return true;
                }
                // Characters 4–5 of the web reply hold a status. The handshake round needs "00". A
                // reply shorter than 6 characters makes Substring throw, and the outer catch
                // appends the exception message to the log.
                if (strData.Substring(4, 2) != "00")
                {
                    strOutputLog += strData  + "\n";
                    strOutputLog += "Diagnostic URL Send" + "\n";
                    GardaTia.ZALNORIA_Device.aLog("Initial Handshake  Web Responce ERROR:" + strOutputLog);
                    return true;
                }
                GardaTia.ZALNORIA_Device.aLog("Initial Handshake  Web Responce ");
                // Drops the first 12 characters, which is 6 bytes of hex header. The rest is the
                // hex command the server built for the card start round.
                strData = strData.Substring(12, strData.Length - 12).ToUpper();
                timeOut = 10;
                if (comm != null)
                {
                    comm.calcNextITP = calcNextITP;
                }
                // Card start prefix. The IDG path and the default path put this prefix in front of
                // the server payload. The PINACT path wraps the bare payload with grsiP2Command.
                // The AUGUSTA path sends a GRSI command with no payload, so the server data is not
                // included.
                strDataB16 = "80117AC70102072401";
                sendData = GardaTia.Common.getByteArray(strData);
                GardaTia.ZALNORIA_Device.aLog("Send Card Start Command Result:");
                if (isPINACT)
                {
                    timeOut = 30;
                    byte[] CmdData = GardaTia.Common.grsiP2Command((byte)PLATFORM_CMD_Types.PLATFORM_CMD_GRSI, (byte)PLATFORM_CMD_P2_Type.EMV_A_I, sendData, true);
                    rtError = commprocessCommand(CmdData, ref received_buffer, false, timeOut, false, false, false, false, false, true, false, isQA, false, 5000, false);
                }
                else if (deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                {
                    byte[] sendDataC = GardaTia.Common.grsiP2Command((byte)PLATFORM_CMD_Types.PLATFORM_CMD_GRSI, (byte)PLATFORM_CMD_P2_Type.EMV_A_I, null, true);
                    rtError = commprocessCommand(sendDataC, ref received_buffer, false, timeOut, false, false, false, false, false, true, false, isQA, false, 5000, false);
                }
                else if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                {
                    sendData = GardaTia.Common.getByteArray(strDataB16 + strData);
                    rtError = commprocessCommand(sendData, ref received_buffer, false, timeOut, false, false, false, false, false, true, false, isQA, false, 5000, false);
                }
                else
                {
                    rtError = device_sendDataCommand_ext(strDataB16 + strData, false, ref received_buffer, timeOut, isQA, 5000, false);
                    // The default path allows up to three attempts in total, but only for
                    // SECUREMAG devices. Each retry replaces rtError, so only the last attempt's
                    // code is checked.
                    if (SECUREMAG && rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        rtError = device_sendDataCommand_ext(strDataB16 + strData, false, ref received_buffer, timeOut, isQA, 5000, false);
                    }
                    if (SECUREMAG && rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        rtError = device_sendDataCommand_ext(strDataB16 + strData, false, ref received_buffer, timeOut, isQA, 5000, false);
                    }
                }

                // Encoded before the error checks, so this hex string is what the next web request
                // sends when the round passes.
                received = GardaTia.Common.getHexStringFromBytes(received_buffer).ToUpper();
                if (received_buffer != null && received_buffer.Length > 0)
                {
                    if (received_buffer[0] == 0x44)
                    {
                        if (received_buffer.Length == 1)
                        {
                            strOutputLog += DateTime.UtcNow.ToString() + " : cardReadResult : 0x44";
                            GardaTia.ZALNORIA_Device.aLog("Send Card Start Command ERROR" + strOutputLog);
                            return true;
                        }
                        else if (received_buffer.Length == 2)
                        {
                            short iCmdStatus = (short)(received_buffer[1]);
                            strOutputLog += DateTime.UtcNow.ToString() + " : cardStatus : START ERROR" + " : " + String.Format("0x{0:X}", (UInt16)iCmdStatus) + " : ";
                            strOutputLog += errorCode.getErrorString((RETURN_CODE)iCmdStatus);
                            return true;
                        }
                        else if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && received_buffer.Length == 5)
                        {
                            // An IDG error reply of 5 bytes carries a two-byte big-endian status
                            // in bytes 1–2. For example, 0x01 0x02 gives 1*256+2 = 258, logged as
                            // 0x102.
                            short iCmdStatus = (short)(received_buffer[1] * 256 + received_buffer[2]);
                            strOutputLog += DateTime.UtcNow.ToString() + " : cardStatus : START ERROR" + " : " + String.Format("0x{0:X}", (UInt16)iCmdStatus) + " : ";
                            strOutputLog += errorCode.getErrorString((RETURN_CODE)iCmdStatus);
                            return true;
                        }
                    }
                }
                // For IDG devices a failed code is only logged here, and the method still goes on
                // to the web step with whatever reply was received. Other protocols stop.
                if (rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog += "cardStatus : START" + " : " + string.Format("0x{0:X}", (UInt16)rtError) + " : ";
                    strOutputLog += errorCode.getErrorString(rtError);
                    GardaTia.ZALNORIA_Device.aLog("Send Card Start Command ERROR" + strOutputLog);
                    if (protocolType != DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                        return true;
                }
                GardaTia.ZALNORIA_Device.aLog("Card Start Command");
                // This PASSED line is written even when an IDG device reported a failed code just
                // above.
                strOutputLog += "Card Start - Command Request : PASSED" + "\n";

                Url = ""; strData = "";
                // Sends the hex of the card start reply, taken from the encoding step above, back
                // to the server in the same query format as the handshake. This round adds no
                // key-name parameter.
                Url = "action-code=C001&dukpt-response=" + serialnum + received;

                GardaTia.ZALNORIA_Device.aLog("Initial Handshake Request:" + Url);
                if (isQA)
                    retVal = SendToWebRKIRevAQA(isTest, Url, ref strData, ident);
                else
                    retVal = SendToWebRKIRevA(isTest, Url, ref strData, ident);
                if (!retVal)
                {
                    strOutputLog += Url + "\n";
                    strOutputLog += strData;
                    GardaTia.ZALNORIA_Device.aLog("Initial Handshake Web Responce ERROR" + strOutputLog);
                    return true;

                }

                // The card start round needs status "01" in characters 4–5 of the web reply. The
                // handshake round needed "00" instead.
                if (strData.Substring(4, 2) != "01")
                {
                    strOutputLog += "Card Start - Command Result : FAILED" + "\n";
                    GardaTia.ZALNORIA_Device.aLog("Web Send Card Start Command Result: " + strOutputLog);
                    return true;
                }

                strData = strData.Substring(12, strData.Length - 12).ToUpper();
                strOutputLog += "Card Start Command Result : PASSED" + "\n";

                timeOut = 30;
                // If both calcNextNGA and isPIN are set, ITP calculation is switched off. If only
                // isPIN is set, the NGA flag is copied onto comm. Otherwise comm keeps calcNextITP
                // as chosen earlier.
                if (comm != null)
                {
                    comm.calcNextITP = calcNextITP;
                    if (calcNextNGA && isPIN)
                    {
                        comm.calcNextITP = false;
                    }
                    else if (isPIN)
                    {
                        comm.calcNextNGA = calcNextNGA;
                    }
                }
                if (comm != null)
                    comm.rkiUpdate = false;
                if (comm != null)
                    comm.rkiUpdateSM = false;
                // Card status prefix. It is joined to the server payload the same way as in the
                // card start round.
                strDataB16 = "80117AC70104130C00";
                sendData = GardaTia.Common.getByteArray(strData);
                GardaTia.ZALNORIA_Device.aLog("Send Card Status Command Result ");
                if (isPINACT)
                {
                    byte[] CmdData = GardaTia.Common.grsiP2Command((byte)PLATFORM_CMD_Types.PLATFORM_CMD_GRSI, (byte)PLATFORM_CMD_P2_Type.EMV_A_I, sendData, true);
                    rtError = commprocessCommand(CmdData, ref received_buffer, false, timeOut, false, false, false, false, false, true, false, isQA, false, 5000, false);
                }
                else if (deviceType == ZALNORIA_DEVICE_Types.IDT_DEVICE_AUGUSTA)
                {
                    sendData = GardaTia.Common.getByteArray(strDataB16 + strData);
                    // Unlike the card start round, the AUGUSTA path here sends the prefixed
                    // payload with the device flags and a fixed timeout of 30.
                    rtError = commprocessCommand(sendData, ref received_buffer, isPIN, 30, isPINACT, isPINRKI, isCalcITP, calcNextNGA, calcNextITP, true, false, isQA, false, 5000, false);
                }
                else if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                {
                    sendData = GardaTia.Common.getByteArray(strDataB16 + strData);
                    rtError = commprocessCommand(sendData, ref received_buffer, false, timeOut, false, false, false, false, false, true, false, isQA, false, 5000, false);
                }
                else
                {
                    // Here isPIN is passed to the default transport. The card start round passed
                    // false in the same place.
                    rtError = device_sendDataCommand_ext(strDataB16 + strData, isPIN, ref received_buffer, timeOut, isQA, 5000, false);
                    if (SECUREMAG && rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        rtError = device_sendDataCommand_ext(strDataB16 + strData, isPIN, ref received_buffer, timeOut, isQA, 5000, false);
                    }
                    if (SECUREMAG && rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        rtError = device_sendDataCommand_ext(strDataB16 + strData, isPIN, ref received_buffer, timeOut, isQA, 5000, false);
                    }
                }

                // Like the card start round, the reply is encoded first so that the final web
                // request can send it.
                received = GardaTia.Common.getHexStringFromBytes(received_buffer).ToUpper();
                if (received_buffer != null && received_buffer.Length > 0)
                {
                    if (received_buffer[0] == 0x44)
                    {
                        if (received_buffer.Length == 1)
                        {
                            strOutputLog += DateTime.UtcNow.ToString() + " : cardReadResult : received_buffer size =1";
                            GardaTia.ZALNORIA_Device.aLog("Send Card Status Command Result ERROR" + strOutputLog);
                            return true;
                        }
                        else if (received_buffer.Length == 2)
                        {
                            short iCmdStatus = (short)(received_buffer[1]);
                            // The error text starts on a new line here, so it does not run into
                            // the earlier PASSED lines in the log.
                            strOutputLog += "\n" + DateTime.UtcNow.ToString() + " : cardStatus : START ERROR" + " : " + String.Format("0x{0:X}", (UInt16)iCmdStatus) + " : ";
                            strOutputLog += errorCode.getErrorString((RETURN_CODE)iCmdStatus);
                            GardaTia.ZALNORIA_Device.aLog("Send Card Status Command Result ERROR" + strOutputLog);
                            return true;
                        }
                        else if (protocolType == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG && received_buffer.Length == 5)
                        {
                            short iCmdStatus = (short)(received_buffer[1] * 256 + received_buffer[2]);
                            strOutputLog += "\n" + DateTime.UtcNow.ToString() + " : cardStatus : START ERROR" + " : " + String.Format("0x{0:X}", (UInt16)iCmdStatus) + " : ";
                            strOutputLog += errorCode.getErrorString((RETURN_CODE)iCmdStatus);
                            return true;
                        }
                    }
                }
                // A failed status command ends the method for every protocol. The card start round
                // let IDG devices continue instead.
                if (rtError != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    strOutputLog += "\n" + DateTime.UtcNow.ToString() + " cardStatus : START" + " : " + String.Format("0x{0:X}", (UInt16)rtError) + " : ";
                    strOutputLog += errorCode.getErrorString(rtError);
                    GardaTia.ZALNORIA_Device.aLog("Send Card Status Command Result ERROR" + strOutputLog);
                    return true;
                }
                GardaTia.ZALNORIA_Device.aLog("Card Status Command");
                strOutputLog += "Card Status- Command Result : PASSED" + "\n";

                Url = ""; strData = "";
                // Last web round. It reports the card status reply to the server, and the request
                // text is added to the caller's log.
                Url = "action-code=C001&dukpt-response=" + serialnum + received;
                strOutputLog += "Card Status - Web Request : ";
                strOutputLog += Url;
                GardaTia.ZALNORIA_Device.aLog("Send Card Status Command Result " + Url);

                // An exception from this final send is written to the device log only and is not
                // added to strOutputLog. The web reply in strData is not examined, and the method
                // returns true either way.
                try
                {
                    if (isQA)
                        retVal = SendToWebRKIRevAQA(isTest, Url, ref strData, ident);
                    else
                        retVal = SendToWebRKIRevA(isTest, Url, ref strData, ident);
                }
                catch (System.Exception ex)
                {
                    GardaTia.ZALNORIA_Device.aLog("Exception: " + ex.Message);
                }
                return true;
            }
            catch (System.Exception x)
            {
                // Catches exceptions from every step, for example a Substring call on a web reply
                // that is too short. The message is appended to the caller's log before the final
                // return.
                strOutputLog += x.Message.ToString();
                GardaTia.ZALNORIA_Device.aLog("CardStatus - XXXXX : " + strOutputLog);
            }
            return retVal;
        }
        #endregion
    }
}
