/*
 * Reads and writes a device's EMV terminal setup as three strings: a check value, a major
 * configuration written as a number plus "C", and terminal TLV data in hex. Getters query
 * IDT_Device.SharedController after setting bypassCheck. They return null on timeout, an empty
 * string after reporting any other failure, and the value on success. Writers either replace the
 * TLV data, merge supplied tags into what the device already holds, or strip supplied tags from
 * it. SetTerminalData then reads the data back and compares it. Problems set verifyWarning on the
 * connection, and all messages go through sendViVOConfigCallback or Error.PrintError.
 */
namespace GardaTia.Configs
{
    using global::GardaTia;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class Terminal
    {
        [JsonProperty("checksum", NullValueHandling=NullValueHandling.Ignore)]
        public string Checksum { get; set; }

        [JsonProperty("configuration", NullValueHandling=NullValueHandling.Ignore)]
        public string Configuration { get; set; }

        [JsonProperty("data", NullValueHandling=NullValueHandling.Ignore)]
        public string Data { get; set; }

        /// <summary>
        /// Makes three separate device reads in the order checksum, configuration, data; each field
        /// independently ends up null on timeout or empty on other failure.
        /// </summary>
        public Terminal GetTerminal(string ident)
        {
            return new Terminal { Checksum = this.GetTerminalChecksum(ident), Configuration = this.GetTerminalConfiguration(ident), Data = this.GetTerminalData(ident) };
        }

        /// <summary>
        /// Formats the device's integer as text with a "C" suffix, so 2 becomes "2C";
        /// SetTerminalConfiguration parses that form back.
        /// </summary>
        public string GetTerminalConfiguration(string ident)
        {
            int num = 0;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_getTerminalMajorConfiguration(ref num, ident);
            if (rcode == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
            {
                return null;
            }
            if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + num.ToString() + "C", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return (num.ToString() + "C");
            }
            Error.PrintError(ident, "Get Terminal Configuration failed", rcode);
            return "";
        }

        public string GetTerminalChecksum(string ident)
        {
            string messageReqMsg = "";
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_getEMVConfigurationCheckValue(ref messageReqMsg, ident);
            if (rcode == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
            {
                return null;
            }
            if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "EMV Configuration Check Value: " + messageReqMsg, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return messageReqMsg;
            }
            Error.PrintError(ident, "Get EMV Configuration Check Value failed", rcode);
            return "";
        }

        /// <summary>
        /// The raw buffer is parsed into a tag dictionary and re-encoded before hex conversion, so
        /// the result is the re-encoded TLV rather than the bytes exactly as read.
        /// </summary>
        public string GetTerminalData(string ident)
        {
            byte[] buffer = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_retrieveTerminalData(ref buffer, ident);
            if (rcode == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
            {
                return null;
            }
            if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Retrieve Terminal Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                return Common.getHexStringFromBytes(Common.encodeTags(Common.processTLVUnencrypted(buffer, false)));
            }
            Error.PrintError(ident, "Retrieve Terminal failed", rcode);
            return "";
        }

        /// <summary>
        /// Timeout and command-response errors end silently; any other non-success code is
        /// reported.
        /// </summary>
        public void RemoveAllTerminalData(string ident)
        {
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_removeTerminalData(ident);
            if ((rcode != RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT) && (rcode != RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE))
            {
                if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove Terminal Data Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    Error.PrintError(ident, "Remove Terminal Data failed", rcode);
                }
            }
        }

        /// <summary>
        /// Writes the configuration first, then merges the supplied tags into the device's current
        /// data, with the device's values kept for tags present on both sides.
        /// </summary>
        public void AddTerminalData(Terminal terminal, string ident)
        {
            this.SetTerminalConfiguration(terminal.Configuration, ident);
            byte[] buffer = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_retrieveTerminalData(ref buffer, ident);
            // On timeout only the configuration step has taken effect.
            if (rcode != RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
            {
                if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Dictionary<string, string> dictionary = Common.processTLVUnencrypted(buffer, false);
                    foreach (KeyValuePair<string, string> pair in Common.processTLVUnencrypted(Common.getByteArray(terminal.Data), false))
                    {
                        // Existing device values win: if the device holds tags A and B and the
                        // input holds B and C, the write is A, B with the device value, and C.
                        if (!dictionary.ContainsKey(pair.Key))
                        {
                            dictionary.Add(pair.Key, pair.Value);
                        }
                    }
                    this.SetTerminalData(Common.encodeTags(dictionary), ident, false, false, false, false);
                }
                else
                {
                    // If reading the current data failed for another reason, the supplied data is
                    // written alone with no merge.
                    this.SetTerminalData(Common.getByteArray(terminal.Data), ident, false, false, false, false);
                }
            }
        }

        /// <summary>
        /// Replaces the configuration and TLV data, or with isVerify only checks them against the
        /// device; the ignore flags and overwrite are passed through to SetTerminalData.
        /// </summary>
        public void OverwriteTerminalData(Terminal terminal, string ident, bool isVerify = false, bool ignoreDFED22 = false, bool ignore9F1E = false, bool overwrite = false)
        {
            if (terminal.Configuration != null)
            {
                if (!isVerify)
                {
                    // In verify mode no write happens, but the read-back comparison below still
                    // runs.
                    this.SetTerminalConfiguration(terminal.Configuration, ident);
                }
                MilaRexComm c = Profile.getComm(ident);
                string terminalConfiguration = this.GetTerminalConfiguration(ident);
                // A timed-out read gives null and counts as a mismatch; the comparison ignores
                // case, so "2c" matches "2C".
                if ((terminalConfiguration != null) && terminalConfiguration.ToUpper().Equals(terminal.Configuration.ToUpper()))
                {
                    IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Terminal Type " + terminal.Configuration, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    c.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Terminal Type " + terminal.Configuration + ". Device Value = " + terminalConfiguration, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
            }
            // TLV data is written and verified only when non-empty; a null or empty Data skips
            // this step entirely.
            if (((terminal.Data != null) && (terminal.Data != null)) && (terminal.Data.Length > 0))
            {
                this.SetTerminalData(Common.getByteArray(terminal.Data), ident, isVerify, ignoreDFED22, ignore9F1E, overwrite);
            }
        }

        /// <summary>
        /// Sets the configuration, then deletes every tag named in terminal.Data from the device's
        /// current data, whatever value the input gives for it.
        /// </summary>
        public void RemoveConfigTerminalData(Terminal terminal, string ident)
        {
            this.SetTerminalConfiguration(terminal.Configuration, ident);
            byte[] buffer = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_retrieveTerminalData(ref buffer, ident);
            if (rcode != RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
            {
                if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    Dictionary<string, string> dictionary = Common.processTLVUnencrypted(buffer, false);
                    foreach (KeyValuePair<string, string> pair in Common.processTLVUnencrypted(Common.getByteArray(terminal.Data), false))
                    {
                        // Tags the device does not hold are ignored, because Dictionary.Remove
                        // returns false for them.
                        dictionary.Remove(pair.Key);
                    }
                    // When no tags remain, the data is cleared with RemoveTerminalData instead of
                    // writing an empty set.
                    if (dictionary.Count > 0)
                    {
                        this.SetTerminalData(Common.encodeTags(dictionary), ident, false, false, false, false);
                    }
                    else
                    {
                        this.RemoveTerminalData(ident);
                    }
                }
                else
                {
                    Error.PrintError(ident, "Retrieve Terminal failed", rcode);
                }
            }
        }

        /// <summary>
        /// Uppercases the text and strips every "C" before parsing, so "2C" and "2c" both give 2.
        /// Text that does not parse leaves num at 0, and that case is reported as an invalid
        /// parameter. A null or empty configuration does nothing and reports nothing.
        /// </summary>
        public void SetTerminalConfiguration(string configuration, string ident)
        {
            if ((configuration != null) && (configuration.Length >= 1))
            {
                int num = 0;
                string s = configuration.ToUpper().Replace("C", "");
                try
                {
                    num = Convert.ToInt32(s);
                }
                catch
                {
                }
                // Zero doubles as the parse-failure marker, so "0C" is rejected too.
                if (num == 0)
                {
                    Error.PrintError(ident, "Set Configuration failed for " + configuration, RETURN_CODE.RETURN_CODE_ERR_INVALID_PARAMETER);
                }
                else
                {
                    Profile.getComm(ident).bypassCheck = true;
                    RETURN_CODE rcode = IDT_Device.SharedController.emv_setTerminalMajorConfiguration(num, ident);
                    if (rcode != RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
                    {
                        if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set Terminal Configuration Successful: " + configuration, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                        }
                        else
                        {
                            Error.PrintError(ident, "Set Configuration failed for " + configuration, rcode);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes the TLV bytes unless isVerify is set, then reads the device data back and
        /// compares it with term through Common.compareTLV. The read-back check runs in both modes,
        /// and runs even after a failed write, but not after a write timeout.
        /// </summary>
        public void SetTerminalData(byte[] term, string ident, bool isVerify = false, bool ignoreDFED22 = false, bool ignore9F1E = false, bool overWrite = false)
        {
            if (!isVerify)
            {
                byte[] buffer = null;
                byte[] buffer2 = null;
                Profile.getComm(ident).bypassCheck = true;
                // Besides the return code, the firmware fills two buffers: the tags it rejected
                // and tags updated from a previous format, as the messages below report. Either
                // one being non-empty sets verifyWarning even though the save succeeded.
                RETURN_CODE rcode = IDT_Device.SharedController.emv_trySetTerminalData(term, ref buffer, ref buffer2, overWrite, ident);
                if (rcode == RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT)
                {
                    // A timeout returns here, so no verification happens.
                    return;
                }
                if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    if ((buffer != null) && (buffer.Length > 0))
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "The following TLV were rejected by firmware: " + Common.getHexStringFromBytes(buffer), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                    if ((buffer2 != null) && (buffer2.Length > 0))
                    {
                        Profile.getComm(ident).verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "The following TLV are the updated values from a previous format: " + Common.getHexStringFromBytes(buffer2), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Save Terminal Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    Error.PrintError(ident, "Save Terminal failed", rcode);
                }
            }
            MilaRexComm c = Profile.getComm(ident);
            byte[] buffer3 = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode2 = IDT_Device.SharedController.emv_retrieveTerminalData(ref buffer3, ident);
            if (rcode2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Compares what the device returned with the written bytes, honouring the two
                // ignore flags. As the branches below report, 1 means a match, another positive
                // value means matched with extra tags from the device, and zero or less means a
                // mismatch.
                int num = Common.compareTLV(buffer3, term, ignoreDFED22, ignore9F1E, false, false);
                if (num > 0)
                {
                    if (num == 1)
                    {
                        IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Terminal Settings", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                    else
                    {
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verified with warning: Tags verified, but FW returning additional tags", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                }
                else
                {
                    c.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Terminal Settings Mismatch", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
            }
            else
            {
                c.verifyWarning = true;
                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Could not read Terminal Settings", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
            }
        }

        /// <summary>
        /// Clears all terminal TLV data the same way RemoveAllTerminalData does;
        /// RemoveConfigTerminalData calls it when no tags remain.
        /// </summary>
        public void RemoveTerminalData(string ident)
        {
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rcode = IDT_Device.SharedController.emv_removeTerminalData(ident);
            if ((rcode != RETURN_CODE.RETURN_CODE_ERR_TIMEDOUT) && (rcode != RETURN_CODE.RETURN_CODE_ERR_CMD_RESPONSE))
            {
                if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Remove Terminal Data Successful", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    Error.PrintError(ident, "Remove Terminal Data failed", rcode);
                }
            }
        }
    }
}
