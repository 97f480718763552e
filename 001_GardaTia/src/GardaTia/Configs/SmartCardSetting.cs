/*
 * Reads and writes a fixed set of smart-card (ICC) settings on the device selected by ident, and
 * also serves as the JSON shape of one setting (function_id, name, value, as hex strings).
 * GetSmartCardSettings walks the id table, queries each id through IDT_Device.SharedController and
 * collects the successful reads. InstallSmartCardSettings writes each supplied setting, unless
 * isVerify is set, then reads it back and compares it with the value it was given. Before every
 * device call it sets bypassCheck on the connection from Profile.getComm. Outcomes go out through
 * sendViVOConfigCallback or Error.PrintError, and any mismatch or failed read-back sets
 * verifyWarning on that connection.
 */
namespace GardaTia.Configs
{
    using global::GardaTia;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public class SmartCardSetting
    {
        /// <summary>
        /// Ids queried by GetSmartCardSettings, in this order, which is also the order of the
        /// returned list; GetIccName has a label for each of them.
        /// </summary>
        private readonly byte[] iccID = new byte[] { 3, 4, 5, 0x11, 0x20, 0x21, 0x22, 40, 0x29, 0x2f, 0x2a, 0x2b };
        /// <summary>
        /// Subset of the ids in iccID.
        /// </summary>
        private readonly byte[] iccMultiBytesID = new byte[] { 0x20, 0x2a, 0x2b };

        /// <summary>
        /// Required.Always makes Newtonsoft.Json fail deserialization when function_id is absent;
        /// the value is the hex text of a single id byte.
        /// </summary>
        [JsonProperty("function_id", NullValueHandling=NullValueHandling.Ignore, Required=Required.Always)]
        public string FunctionID { get; set; }

        /// <summary>
        /// Returns the display label for an id; any id not listed in the switch gets an empty
        /// string rather than null.
        /// </summary>
        private string GetIccName(byte id)
        {
            switch (id)
            {
                case 3:
                    return "Voltage Option";

                case 4:
                    return "Card Type";

                case 5:
                    return "L1 Transaction Timeout";

                case 0x11:
                    return "Reading Characteristics";

                case 0x20:
                    return "Pre/Post PAN Data Len";

                case 0x21:
                    return "ASCII Mask Data";

                case 0x22:
                    return "BCD Mask Data";

                case 40:
                    return "ICS Type Option";

                case 0x29:
                    return "L2 Transaction Mode";

                case 0x2f:
                    return "L2 Transaction Interval";

                case 0x2a:
                    return "Postfix";

                case 0x2b:
                    return "Prefix";
            }
            return "";
        }

        /// <summary>
        /// Returns only ids whose read produced a non-empty buffer with an accepted code; the list
        /// is empty if none did.
        /// </summary>
        public List<SmartCardSetting> GetSmartCardSettings(string ident)
        {
            Profile.getComm(ident).getDeviceType();
            List<SmartCardSetting> list = new List<SmartCardSetting>();
            for (int i = 0; i < this.iccID.Length; i++)
            {
                byte[] buffer = null;
                // Set again on every iteration, just before each device call, as everywhere else
                // in these files.
                Profile.getComm(ident).bypassCheck = true;
                RETURN_CODE rcode = IDT_Device.SharedController.icc_getSettings(this.iccID[i], ref buffer, ident);
                // A null or empty buffer skips the id silently, whatever the return code was.
                if ((buffer != null) && (buffer.Length > 0))
                {
                    // A write-success-with-warning code is accepted here alongside plain success.
                    if ((rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS) || (rcode == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING))
                    {
                        SmartCardSetting item = new SmartCardSetting {
                            FunctionID = Common.getHexStringFromBytes(new byte[] { this.iccID[i] }),
                            Value = Common.getHexStringFromBytes(buffer),
                            Name = this.GetIccName(this.iccID[i])
                        };
                        list.Add(item);
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get ICC Settings Successful: " + item.FunctionID + " - " + item.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                    }
                    else if (rcode != RETURN_CODE.RETURN_CODE_FAILED)
                    {
                        // RETURN_CODE_FAILED produces no message; every other unaccepted code is
                        // reported with the id's hex.
                        Error.PrintError(ident, "Get ICC Settings Failed: " + Common.getHexStringFromBytes(new byte[] { this.iccID[i] }), rcode);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Applies settings in list order; with isVerify set it skips every write and only reads
        /// back and compares.
        /// </summary>
        public void InstallSmartCardSettings(List<SmartCardSetting> settings, string ident, bool isVerify = false)
        {
            MilaRexComm c = Profile.getComm(ident);
            // A null connection means nothing is sent and nothing is reported.
            if (c != null)
            {
                c.getDeviceType();
                // Cancellation is checked once before the loop and again at the start of each
                // setting, so a cancel stops the remaining settings.
                if (!Profile.checkVivoCancel(c))
                {
                    foreach (SmartCardSetting setting in settings)
                    {
                        if (Profile.checkVivoCancel(c))
                        {
                            break;
                        }
                        // Only byteArray[0] is used as the id, so any further bytes in FunctionID
                        // are ignored.
                        byte[] byteArray = Common.getByteArray(setting.FunctionID);
                        byte[] buffer2 = Common.getByteArray(setting.Value);
                        // An empty id or value ends the whole loop, not just this setting, so
                        // later settings are not applied.
                        if ((byteArray.Length == 0) || (buffer2.Length == 0))
                        {
                            break;
                        }
                        // Values longer than one byte go through icc_setSettings with the full
                        // buffer; one-byte values take the icc_setSetting path below.
                        if (buffer2.Length > 1)
                        {
                            RETURN_CODE rcode;
                            if (!isVerify)
                            {
                                Profile.getComm(ident).bypassCheck = true;
                                rcode = IDT_Device.SharedController.icc_setSettings(byteArray[0], buffer2, ident);
                                if ((rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS) || (rcode == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING))
                                {
                                    if (!isVerify)
                                    {
                                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set ICC Settings Successful: " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                                    }
                                }
                                else if (!isVerify)
                                {
                                    Error.PrintError(ident, "Set ICC Settings Failed: " + setting.FunctionID + " - " + setting.Value, rcode);
                                }
                            }
                            byte[] b = null;
                            Profile.getComm(ident).bypassCheck = true;
                            rcode = IDT_Device.SharedController.icc_getSettings(byteArray[0], ref b, ident);
                            if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                            {
                                // Both sides are turned into hex by the same helper, so case in
                                // the setting's Value text does not matter here.
                                if (Common.getHexStringFromBytes(buffer2) == Common.getHexStringFromBytes(b))
                                {
                                    IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied ICC Setting " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                                    continue;
                                }
                                // Marks the connection so later code can see that at least one
                                // setting failed verification.
                                c.verifyWarning = true;
                                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: ICC Setting " + setting.FunctionID + " - " + setting.Value + ". Device Value = " + Common.getHexStringFromBytes(b), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                                continue;
                            }
                            c.verifyWarning = true;
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Could not read ICC Setting " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                            continue;
                        }
                        // Single-byte path: only buffer2[0] is sent.
                        if (!isVerify)
                        {
                            Profile.getComm(ident).bypassCheck = true;
                            RETURN_CODE rcode2 = IDT_Device.SharedController.icc_setSetting(byteArray[0], buffer2[0], ident);
                            if ((rcode2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS) || (rcode2 == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING))
                            {
                                if (!isVerify)
                                {
                                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set ICC Settings Successful: " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                                }
                            }
                            else if (!isVerify)
                            {
                                Error.PrintError(ident, "Set ICC Settings Failed: " + setting.FunctionID + " - " + setting.Value, rcode2);
                            }
                        }
                        byte[] buffer3 = null;
                        Profile.getComm(ident).bypassCheck = true;
                        RETURN_CODE rcode3 = IDT_Device.SharedController.icc_getSettings(byteArray[0], ref buffer3, ident);
                        if (rcode3 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                        {
                            // Compares case-insensitively against the Value text as given, so for
                            // example "0a" matches a device read of "0A".
                            if (Common.getHexStringFromBytes(buffer3).ToUpper().Equals(setting.Value.ToUpper()))
                            {
                                IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied ICC Setting " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                            }
                            else
                            {
                                c.verifyWarning = true;
                                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: ICC Setting " + setting.FunctionID + " - " + setting.Value + ". Device Value = " + Common.getHexStringFromBytes(buffer3), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                            }
                        }
                        else
                        {
                            c.verifyWarning = true;
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: Cound not read ICC Setting " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Comparison for sorting: nulls sort first, then a shorter FunctionID sorts before a
        /// longer one, then equal lengths fall back to string comparison; for example "A" sorts
        /// before "0B".
        /// </summary>
        private static int SortByFunctionID(SmartCardSetting x, SmartCardSetting y)
        {
            if (x == null)
            {
                return ((y != null) ? -1 : 0);
            }
            if (y == null)
            {
                return 1;
            }
            int num = x.FunctionID.Length.CompareTo(y.FunctionID.Length);
            if (num != 0)
            {
                return num;
            }
            return x.FunctionID.CompareTo(y.FunctionID);
        }

        /// <summary>
        /// Optional label; it is filled from GetIccName on reads and may be left out of JSON.
        /// </summary>
        [JsonProperty("name", NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }

        /// <summary>
        /// Hex text of the setting's bytes; required in JSON, and its byte length picks the write
        /// path in InstallSmartCardSettings.
        /// </summary>
        [JsonProperty("value", NullValueHandling=NullValueHandling.Ignore, Required=Required.Always)]
        public string Value { get; set; }
    }
}
