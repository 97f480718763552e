/*
 * Binds one MSR setting from JSON (a function identifier, an optional name and a value, both as
 * strings) and installs a list of such settings on a reader. InstallMSRSettings turns each setting
 * into bytes, writes it through IDT_Device.SharedController, reads it back and compares the hex
 * text, reporting every step through ViVOconfig callbacks. A reader found in keyboard mode is
 * switched to HID first and back at the end. Each switch can rebind ident to a different comm, so
 * verifyWarning is carried over from the old comm to the new one. The method works only on its
 * parameters, not on this instance's properties.
 */
namespace GardaTia.Configs
{
    using global::GardaTia;
    using Newtonsoft.Json;
    using System.Collections.Generic;

    public class MsrSetting
    {
        /// <summary>
        /// Json.NET rejects input where function_id is absent or null; with
        /// NullValueHandling.Ignore, a null property is left out when serializing.
        /// </summary>
        [JsonProperty("function_id", NullValueHandling=NullValueHandling.Ignore, Required=Required.Always)]
        public string FunctionID { get; set; }

        /// <summary>
        /// Optional, unlike function_id and value; it is never used during installation.
        /// </summary>
        [JsonProperty("name", NullValueHandling=NullValueHandling.Ignore)]
        public string Name { get; set; }

        [JsonProperty("value", NullValueHandling=NullValueHandling.Ignore, Required=Required.Always)]
        public string Value { get; set; }

        /// <summary>
        /// Writes each MSR setting and reads it back. A reader in keyboard mode is switched to HID
        /// for the writes and back afterwards; ident follows the switches.
        /// </summary>
        public void InstallMSRSettings(List<MsrSetting> settings, ref string ident, Mode xMode)
        {
            // If no comm is bound to ident, the method returns without any callback.
            MilaRexComm c = Profile.getComm(ident);
            if (c == null || Profile.checkVivoCancel(c))
            {
                return;
            }
            bool wasKB = Device.IsKBMode(c);
            if (wasKB)
            {
                // Saved because the KBToHID switch can leave ident pointing at a different comm
                // object, which is fetched again below.
                bool warning = c.verifyWarning;
                if (xMode.KBToHID(ref ident) != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    // On a failed switch nothing is written, and the reader stays in keyboard
                    // mode.
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_FAILED + "Failed switching mode for MSR Settings", RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_FAILED_TO_CHANGE_MODE);
                    return;
                }
                c = Profile.getComm(ident);
                c.verifyWarning = warning;
            }
            foreach (MsrSetting setting in settings)
            {
                // Cancellation is checked before every setting; breaking out still reaches the
                // switch back to keyboard mode below.
                if (Profile.checkVivoCancel(c))
                {
                    break;
                }
                // Only byteArray[0] is sent as the function, so extra bytes from FunctionID are
                // ignored.
                byte[] byteArray = Common.getByteArray(setting.FunctionID);
                byte[] value = Common.getByteArray(setting.Value);
                // An empty conversion stops the whole loop rather than skipping one entry, so
                // later settings are not written.
                if ((byteArray.Length == 0) || (value.Length == 0))
                {
                    break;
                }
                // Set on the comm looked up again by ident, and set once more before the
                // read-back.
                Profile.getComm(ident).bypassCheck = true;
                // A value of more than one byte uses the multi-byte call; a single byte is passed
                // on its own.
                RETURN_CODE rcode = (value.Length > 1) ? IDT_Device.SharedController.msr_setSettings(byteArray[0], value, ident) : IDT_Device.SharedController.msr_setSetting(byteArray[0], value[0], ident);
                // A write that succeeds with a warning is reported the same as a plain success.
                if ((rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS) || (rcode == RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_WRITE_SUCCESS_WITH_WARNING))
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set MSR Settings Successful: " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    // A failed write is logged, but the read-back below still runs.
                    Error.PrintError(ident, "Set MSR Settings Failed: " + setting.FunctionID + " - " + setting.Value, rcode);
                }
                byte[] buffer = null;
                Profile.getComm(ident).bypassCheck = true;
                // The read-back runs whatever the write returned, so verification reports the
                // device's actual state.
                rcode = IDT_Device.SharedController.msr_getSettings(byteArray[0], ref buffer, ident);
                // Both sides are upper-cased, so "0a" in Value matches a device rendering of "0A";
                // any other text difference between Value and the hex of the buffer counts as a
                // mismatch.
                if (rcode == RETURN_CODE.RETURN_CODE_DO_SUCCESS && buffer != null && Common.getHexStringFromBytes(buffer).ToUpper().Equals(setting.Value.ToUpper()))
                {
                    IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied MSR Setting " + setting.FunctionID + " - " + setting.Value, RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
                else
                {
                    // Set on c, the comm fetched at the start or after the mode switch; nothing
                    // here clears it.
                    c.verifyWarning = true;
                    // A null buffer shows as an empty device value.
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING + "Verification Failed: MSR Setting " + setting.FunctionID + " - " + setting.Value + ". Device Value = " + (buffer == null ? "" : Common.getHexStringFromBytes(buffer)), RETURN_CODE.RETURN_CODE_SDK_VIVOCONFIG_MESSAGE);
                }
            }
            if (wasKB)
            {
                // The flag gathered during the writes is carried across the switch back, as at the
                // start.
                bool warning = c.verifyWarning;
                xMode.HIDToKB(ref ident);
                c = Profile.getComm(ident);
                // Checked here because the switch back may leave no comm bound to ident.
                if (c != null)
                {
                    c.verifyWarning = warning;
                }
            }
        }
    }
}
