/*
 * Reads and sets the reader's beeper flag, reported as the strings "true" or "false".
 * GetBeeperStatus first tries config_getBeeperController. Only if that call comes back canceled
 * does it send a raw command (1, 5) and return the two-byte answer in res, with res[0] = 0xFF
 * marking that the first path answered. SetBeeperEnableStatus uses that marker to choose between
 * config_setBeeperController and a raw write of a changed first byte plus the unchanged second
 * byte. It then reads the state again to verify and sets verifyWarning on a mismatch.
 */
using Newtonsoft.Json;
using System;

namespace GardaTia.Configs
{
    /// <summary>
    /// The JSON keys are fixed by the attributes, so renaming a property does not change the
    /// serialized form. Null properties are left out of the output.
    /// </summary>
    public class Beeper
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public String Enabled { get; set; }
        [JsonProperty("volume_pct", NullValueHandling = NullValueHandling.Ignore)]
        public String VolumePct { get; set; }
        [JsonProperty("duratioin_ms", NullValueHandling = NullValueHandling.Ignore)]
        public String DurationMs { get; set; }
        [JsonProperty("delay_ms", NullValueHandling = NullValueHandling.Ignore)]
        public String DelayMs { get; set; }
        [JsonProperty("frequency_hz", NullValueHandling = NullValueHandling.Ignore)]
        public String FrequencyHz { get; set; }

        /// <summary>
        /// Only Enabled is filled in. The other settings stay null and are left out of the JSON,
        /// and so is Enabled itself when the query fails.
        /// </summary>
        public Beeper GetBeeper(String ident)
        {
            return new Beeper() { Enabled = GetBeeperEnableStatus(ident) };
        }

        /// <summary>
        /// A true device flag maps to "true" and a false one to "false". On failure the error is
        /// printed and null is returned.
        /// </summary>
        public String GetBeeperEnableStatus(String ident)
        {
            Boolean mute = false;
            byte[] tmpResult = null;
            RETURN_CODE rc = GetBeeperStatus(ref mute, ident, ref tmpResult);
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                IDT_Device.sendViVOConfigCallback(ident, GardaTia.Constants.DEVICE_LOG_PREFIX_SUCCESS + "Get beeper status Successful", RETURN_CODE.RETURN_CODE_DO_SUCCESS);

                if (!mute)
                {
                    return "false";
                }
                else
                {
                    return "true";
                }
            }
            else
            {
                Error.PrintError(ident, "Get beeper status failed", rc);
                return null;
            }

        }

        /// <summary>
        /// The setting only matches "true" or "false" exactly. Any other string never counts as
        /// matching, so it ends in a verification warning. In verify mode nothing is written, and a
        /// failed query also counts as a failed verification.
        /// </summary>
        public void SetBeeperEnableStatus(String enableSetting, String ident, Boolean isVerify = false)
        {

            Boolean mute = false;
            byte[] tmpAn = null;
            MilaRexComm comm = Profile.getComm(ident);

            // query device to see if it currently enabled or muted 
            RETURN_CODE rc = GetBeeperStatus(ref mute, ident, ref tmpAn);

            // verify everything match 
            if (isVerify)
            {
                if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS && ((enableSetting.Equals("true") && mute) || (enableSetting.Equals("false") && !mute)))
                {
                    IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Beeper Status ", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                }
                else
                {
                    comm.verifyWarning = true;
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                        "Verification Failed: Beeper Status", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                }
                return;
            }

            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // A 0xFF marker means the state came from config_getBeeperController. If it
                // already matches, success is reported and the state is re-read to confirm. If
                // not, the code falls through to the write below.
                if (tmpAn[0] == 0xFF)
                {
                    // device does not support selecting mute ro unmute, so try legacy check state and change state 
                    // verify if device successfully enabled or muted
                    if ((enableSetting.Equals("true") && mute) || (enableSetting.Equals("false") && !mute))
                    {
                        if (!isVerify)
                        {
                            IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set beeper status Successful", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            GetBeeperStatus(ref mute, ident, ref tmpAn);
                            if ((enableSetting.Equals("true") && mute) || (enableSetting.Equals("false") && !mute))
                            {
                                IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Beeper Status ", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            }
                            else
                            {
                                comm.verifyWarning = true;
                                IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                                    "Verification Failed: Beeper Status", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                            }
                        }
                        else
                        {
                            IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Beeper Status ", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                        }
                        return;
                    }
                }
                byte data = 0;
                // According to device content and set data state (enable or mute) by the desired setting
                if (enableSetting.Equals("true") && !mute)
                {
                    // Sets bit 0, so the device's two-bit test reads true: 0x00 becomes 0x01. The
                    // 0xFC mask clears bits 0 and 1: 0x03 becomes 0x00. With the 0xFF marker, the
                    // write below sends a boolean instead, so this byte matters only for the raw
                    // write.
                    data = (byte)(tmpAn[0] | 0x01);
                }
                else if (enableSetting.Equals("false") && mute)
                {
                    data = (byte)(tmpAn[0] & 0xFC);
                }
                else                                // do nothing when device content = setting 
                {
                    // This branch is reached when the state already matches, or when enableSetting
                    // is neither string. Nothing is written, but the state is re-read and checked.
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set beeper status Successful", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    GetBeeperStatus(ref mute, ident, ref tmpAn);
                    if ((enableSetting.Equals("true") && mute) || (enableSetting.Equals("false") && !mute))
                    {
                        IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Beeper Status ", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                    else
                    {
                        comm.verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                            "Verification Failed: Beeper Status", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                    return;
                }


                byte[] tmpResult = null;
                RETURN_CODE rc2 = RETURN_CODE.RETURN_CODE_DO_SUCCESS;
                // Apply command to device to enable or mute the beeper 
                Profile.getComm(ident).bypassCheck = true;
                if (tmpAn[0] == 0xFF)  // widget legacy way
                {
                    rc2 = IDT_Device.SharedController.config_setBeeperController(enableSetting.Equals("true"), ident);
                }
                else // RP way
                {
                    // Sends the new first byte together with the second byte as it was read, so
                    // only the first is changed, with a 3000 ms timeout.
                    rc2 = IDT_Device.SharedController.device_sendVivoCommandP2_ext(1, 5, new byte[] { data, tmpAn[1] }, ref tmpResult, 3000, false, ident);
                }

                if (rc2 == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
                {
                    IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_SUCCESS + "Set beeper status Successful", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    // to verify 
                    GetBeeperStatus(ref mute, ident, ref tmpAn);
                    if ((enableSetting.Equals("true") && mute) || (enableSetting.Equals("false") && !mute))
                    {
                        IDT_Device.sendViVOConfigCallback(ident, "ViVOconfig > Verfied Beeper Status ", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                    else
                    {
                        comm.verifyWarning = true;
                        IDT_Device.sendViVOConfigCallback(ident, Constants.DEVICE_LOG_PREFIX_WARNING +
                            "Verification Failed: Beeper Status", RETURN_CODE.RETURN_CODE_DO_SUCCESS);
                    }
                }
                else
                {
                    Error.PrintError(ident, "Set beeper status failed", rc2);
                }
            }
            else
            {
                Error.PrintError(ident, "Set beeper status failed", rc);
            }
        }

        /* Check with the device that is using the command to determine whether the beeper is enabled or disabled */
        public RETURN_CODE GetBeeperStatus(ref Boolean response, String ident, ref byte[] res)
        {

            // Starts res as 0xFF, 0x00, the marker SetBeeperEnableStatus reads as the
            // config-controller path.
            res = new byte[2];
            res[0] = 0xFF;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rc = IDT_Device.SharedController.config_getBeeperController(ref response, ident);
            if (rc == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rc;
            }
            else if (rc != RETURN_CODE.RETURN_CODE_CANCELED)
            {
                return rc;
            }

            // Now, we have 2 way, we will use RP way 
            // using raw RP command to get current device status
            // result is 2 bytes: 1st for beeper, 2nd for light
            byte[] result = null;
            Profile.getComm(ident).bypassCheck = true;
            // A null payload asks the device for its current two-byte state.
            rc = IDT_Device.SharedController.device_sendVivoCommandP2_ext(1, 5, null, ref result, 3000, false, ident);
            if (rc != RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                return rc;
            }

            // An answer shorter than two bytes leaves res at the 0xFF marker and response
            // unchanged, while rc still reports success.
            if (result != null && result.Length > 1)
            {
                res = new byte[2];
                res[0] = result[0];
                res[1] = result[1];
                // Only the low two bits count: 0x02 gives true and 0x04 gives false.
                response = ((int)result[0] & 0x3) > 0;
            }

            return rc;
        }
    }
}
