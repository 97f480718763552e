/*
 * Runs a list of configured commands against one connected device, identified by ident, and
 * reports each result through the device callback. For each command it first switches the device
 * between KB and HID modes if the command needs the other mode. It then sends the command by a
 * path chosen from its protocol and, if asked, compares the reply with an expected hex string. The
 * comm object from Profile.getComm(ident) is the shared state: its verifyWarning flag gathers
 * every failure and is carried across each mode switch. After the list is done, the device is put
 * back in the mode it started in.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GardaTia.Configs
{
    public class DeviceCommand
    {
        /// <summary>
        /// These names only apply to this one property, but the same rule appears on every property
        /// here. NullValueHandling.Ignore has no effect on the bool properties when writing,
        /// because a bool is never null and so is always written. When reading, a JSON null is
        /// skipped, which leaves the bool at false.
        /// </summary>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; }

        [JsonProperty("command", NullValueHandling = NullValueHandling.Ignore)]
        public string command { get; set; }

        [JsonProperty("protocol", NullValueHandling = NullValueHandling.Ignore)]
        public string protocol { get; set; }

        /// <summary>
        /// When false, the command is sent only if its protocol matches the device's current
        /// protocol, and otherwise it is skipped without any report. When true, it is sent anyway,
        /// and the calcNext flag for its protocol is set on the comm object.
        /// </summary>
        [JsonProperty("force_protocol_type", NullValueHandling = NullValueHandling.Ignore)]
        public bool forceProtocolType { get; set; }

        /// <summary>
        /// Gives the mode the device must be in when this command is sent. If it differs from the
        /// current mode, the loop switches modes first.
        /// </summary>
        [JsonProperty("requires_KB", NullValueHandling = NullValueHandling.Ignore)]
        public bool requiresKB { get; set; }

        /// <summary>
        /// Marks a command whose reply is checked against verifyResponse. In a verify pass (the
        /// method's isVerify parameter is true), only commands with this flag set are run at all.
        /// </summary>
        [JsonProperty("verify_only", NullValueHandling = NullValueHandling.Ignore)]
        public bool isVerify { get; set; }

        /// <summary>
        /// The comparison ignores case because both sides are upper-cased. A null value is replaced
        /// with an empty string before comparing.
        /// </summary>
        [JsonProperty("verify_response", NullValueHandling = NullValueHandling.Ignore)]
        public string verifyResponse { get; set; }

        /// <summary>
        /// ident is passed by ref because a mode switch can replace it, so the caller gets back the
        /// identifier that is current at the end. xMode does the switching, and isVerify limits the
        /// run to verify-only commands.
        /// </summary>
        public void InstallDeviceCommands(List<DeviceCommand> deviceCommands, ref string ident, Mode xMode, bool isVerify)
        {
            // A null or empty list returns before the device is touched, so no mode switch happens
            // and nothing needs restoring.
            if (deviceCommands == null || deviceCommands.Count == 0)
            {
                return; //bail if no commands
            }

            MilaRexComm temp = Profile.getComm(ident);

            // currentKB follows the mode as commands switch it. originalKB keeps the starting mode
            // so the final block can restore it.
            bool currentKB = temp.isKB;
            bool originalKB = currentKB;

            bool originalWarningState = false;

            // Starts as success and changes only when a send call runs; a command that is not sent
            // is skipped before this value is read.
            RETURN_CODE returnCode = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
            byte[] tempResults =  null;

            for (int i = 0; i < deviceCommands.Count; i++)
            {
                DeviceCommand cmd = deviceCommands[i];
                bool isVerifyAndMatch = true;

                // In a verify pass, a command without verify_only gets no mode switch, no send and
                // no report.
                if (isVerify && cmd.isVerify == false)
                    isVerifyAndMatch = false;
                
                if (cmd.requiresKB != currentKB && isVerifyAndMatch)
                {
                    if (currentKB) //Move To HID
                    {
                        // A switch can give a new ident and therefore a different comm object, so
                        // the warning flag is copied onto the object fetched afterwards. Without
                        // this copy, failures recorded earlier would be lost. currentKB is then
                        // read back from the device, not assumed from the direction of the switch.
                        originalWarningState = temp.verifyWarning; //If already failed in some way, we dont want to reset that
                        RETURN_CODE res = xMode.KBToHID(ref ident);
                        temp = Profile.getComm(ident);
                        temp.verifyWarning = originalWarningState;
                        currentKB = temp.isKB;
                    }
                    else
                    {

                        originalWarningState = temp.verifyWarning; //If already failed in some way, we dont want to reset that
                        RETURN_CODE res = xMode.HIDToKB(ref ident);
                        temp = Profile.getComm(ident);
                        temp.verifyWarning = originalWarningState;
                        currentKB = temp.isKB;
                    }
                }

                // The converted bytes are used for IDG framing and to decide whether anything is
                // sent at all.
                byte[] byteArray = Common.getByteArray(cmd.command);

                byte[] byteToSend = null;
                // For IDG, the first two bytes are passed separately and the rest is the payload.
                // For example, bytes {b0,b1,b2,b3} give byteToSend {b2,b3}. With only two bytes or
                // fewer, byteToSend stays null.
                if (cmd.protocol.Equals("IDG") && byteArray.Length > 2)
                {
                    byteToSend = new byte[byteArray.Length-2];
                    Array.Copy(byteArray, 2, byteToSend, 0, byteToSend.Length); //Strip out the header
                }
                

                // A command that converts to no bytes, or that the verify pass skips, is never
                // sent and never reported.
                if (byteArray != null && byteArray.Length > 0 && isVerifyAndMatch)
                {

                    bool sent = true;
                    tempResults = null;
                    // A RAW command is sent whatever the device protocol is, and with the second
                    // argument false, unlike the ITP and NGA paths. It also sets calcNextITP.
                    if (cmd.protocol.Equals("RAW"))
                    {
                        temp.calcNextITP = true;
                        Profile.getComm(ident).bypassCheck = true;
                        returnCode = IDT_Device.SharedController.device_sendDataCommand(cmd.command, false, ref tempResults, ident);
                    }
                    else
                    {
                        // Here sent becomes true only when the protocol name matches the device's
                        // current protocol. For example, an ITP command while the device reports
                        // NGA falls through every branch and is skipped.
                        if (cmd.forceProtocolType == false)
                        {
                            sent = false;
                            if (cmd.protocol.Equals("ITP") && temp.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_KB)
                            {
                                sent = true;
                                Profile.getComm(ident).bypassCheck = true;
                                returnCode = IDT_Device.SharedController.device_sendDataCommand(cmd.command, true, ref tempResults, ident);
                            }
                            if (cmd.protocol.Equals("NGA") && temp.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_NGA)
                            {
                                sent = true;
                                Profile.getComm(ident).bypassCheck = true;
                                returnCode = IDT_Device.SharedController.device_sendDataCommand(cmd.command, true, ref tempResults, ident);
                            }
                            if (cmd.protocol.Equals("IDG") && temp.getDeviceProtocol() == DEVICE_PROTOCOL_Types.DEVICE_PROTOCOL_IDG)
                            {
                                sent = true;
                                Profile.getComm(ident).bypassCheck = true;
                                returnCode = IDT_Device.SharedController.device_sendVivoCommandP2(byteArray[0], byteArray[1], byteToSend, ref tempResults, ident);
                            }
                        }
                        else
                        {

                            // A forced command is sent whatever the device reports, and the flag
                            // for its own protocol is set before the send.
                            if (cmd.protocol.Equals("ITP"))
                            {
                                temp.calcNextITP = true;
                                Profile.getComm(ident).bypassCheck = true;
                                returnCode = IDT_Device.SharedController.device_sendDataCommand(cmd.command, true, ref tempResults, ident);
                            }
                            if (cmd.protocol.Equals("NGA"))
                            {
                                temp.calcNextNGA = true;
                                Profile.getComm(ident).bypassCheck = true;
                                returnCode = IDT_Device.SharedController.device_sendDataCommand(cmd.command, true, ref tempResults, ident);
                            }
                            if (cmd.protocol.Equals("IDG"))
                            {
                                temp.calcNextIDG = true;
                                Profile.getComm(ident).bypassCheck = true;
                                returnCode = IDT_Device.SharedController.device_sendVivoCommandP2(byteArray[0], byteArray[1], byteToSend, ref tempResults, ident);
                            }
                        }

                    }

                    // Skipped sends produce no callback message and do not set verifyWarning.
                    if (!sent)
                        continue;

                    if (returnCode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                    {
                        if (cmd.isVerify)
                        {
                            
                            if (cmd.verifyResponse == null)
                                cmd.verifyResponse = "";
                            string responseBytes = "";
                            // The expected value is first checked against the comm object's last
                            // response, shown as upper-case hex.
                            if (temp._lastResponse != null)
                                responseBytes = Common.getHexStringFromBytes(temp._lastResponse).ToUpper();
                            bool successful = cmd.verifyResponse.ToUpper().Equals(responseBytes);
                            // If that does not match, the reply buffer from this send is tried
                            // instead. On failure, responseBytes therefore holds that second hex
                            // string, and the warning message shows it.
                            if(!successful)
                            {
                                responseBytes = Common.getHexStringFromBytes(tempResults).ToUpper();
                                successful = cmd.verifyResponse.ToUpper().Equals(responseBytes);
                            }
                            
                            if (successful)
                            {
                                RETURN_CODE ret = IDT_Device.sendViVOConfigCallback(ident, Constants.APP_LOG_PREFIX + "Verfied device command \"" + cmd.name + "\"", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                            }
                            else
                            {
                                // This method never clears verifyWarning, so one failed check
                                // stays visible after the remaining commands finish.
                                temp.verifyWarning = true;
                                RETURN_CODE ret = IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING+"Verification Failed: Device command \"" + cmd.name + "\"\r\nExpected: "+cmd.verifyResponse.ToUpper()+"\r\nReceived "+responseBytes, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                            }
                        }
                        else
                        {
                            RETURN_CODE ret = IDT_Device.sendViVOConfigCallback(ident, Constants.APP_LOG_PREFIX + "Successfully sent device command \"" + cmd.name + "\"", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                        }
                    }
                    else
                    {
                        // A send that returns anything other than success is marked in the same
                        // way as a failed verification.
                        temp.verifyWarning = true;
                        RETURN_CODE ret = IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED+Error.GetErrorString("Failed sending device command", returnCode), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);

                    }
                }
            }

            // The check compares against the mode the device reports now. A switch back only
            // happens if the commands left it in the other mode, and it carries the warning flag
            // across in the same way as the switches in the loop.
            if (originalKB != temp.isKB) //restore original setting
            {
                if (originalKB)
                {
                    originalWarningState = temp.verifyWarning;
                    xMode.HIDToKB(ref ident);
                    temp = Profile.getComm(ident);
                    temp.verifyWarning = originalWarningState;
                }
                else
                {
                    originalWarningState = temp.verifyWarning;
                    xMode.KBToHID(ref ident);
                    temp = Profile.getComm(ident);
                    temp.verifyWarning = originalWarningState;
                }
            }
        }
    }
}
