/*
 * Holds the metadata block of a configuration profile, serialized by Json.NET with null values
 * omitted and version required. It also builds that block and a descriptive note from the
 * connected reader. GetConfigMeta fills in fixed defaults plus the device name and version.
 * GetNotes queries the serial number, encryption settings and key status through the shared
 * controller and joins them into one sentence.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace GardaTia.Configs
{
    public class ConfigMeta
    {
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("production", NullValueHandling = NullValueHandling.Ignore)]
        public bool Production { get; set; }

        [JsonProperty("customer", NullValueHandling = NullValueHandling.Ignore)]
        public Customer Customer { get; set; }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public long ID { get; set; }

        [JsonProperty("notes", NullValueHandling = NullValueHandling.Ignore)]
        public string Notes { get; set; }

        /// <summary>
        /// Required.Always makes Json.NET reject input in which version is missing or null.
        /// </summary>
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore, Required = Required.Always)]
        public string Version { get; set; }

        [JsonProperty("terminal_type", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalType { get; set; }

        [JsonProperty("hash", NullValueHandling = NullValueHandling.Ignore)]
        public string HashData { get; set; }

        [JsonProperty("memo", NullValueHandling = NullValueHandling.Ignore)]
        public string Memo { get; set; }

        [JsonProperty("Firmware Version", NullValueHandling = NullValueHandling.Ignore)]
        public string firmwareVersion { get; set; }

        /// <summary>
        /// Builds a new instance with fixed defaults and neither reads nor changes the current one:
        /// ID 0, not production, and an empty customer.
        /// </summary>
        public ConfigMeta GetConfigMeta(System.Version version, string memo, string mode, string pollmode, MilaRexComm comm)
        {
            return new ConfigMeta()
            {
                Type = "device",
                ID = 0,
                Production = false,
                Customer = new Customer(),
                TerminalType = Device.GetDeviceName(comm.ident),
                Memo = memo,
                Version = version.ToString()
            };
        }

        /// <summary>
        /// Returns an empty string when no connection exists. Each reader query is independent, so
        /// a failed query drops only its own part of the note.
        /// </summary>
        public string GetNotes(string ident, string firmwareVersion, ref string serialNumber)
        {
            if (Profile.getComm(ident) == null) return "";

            string deviceName = Device.GetDeviceName(ident);
            string sn = null;
            string snw = null;
            Profile.getComm(ident).bypassCheck = true;
            RETURN_CODE rt = IDT_Device.SharedController.config_getSerialNumber(ref sn, ident);
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                snw = ", with Serial Number " + sn;
            }
            else
            {
                Error.PrintError(ident, "Get Serial Number for Notes failed", rt);
            }

            // The parameter is reused to hold the finished fragment; for example, 1.2 becomes "
            // Firmware Version = 1.2.".
            firmwareVersion = " Firmware Version = " + firmwareVersion + ".";

            // The caller's serialNumber is overwritten only when a serial number was read;
            // otherwise it keeps its incoming value.
            if (sn != null)
            {
                serialNumber = sn;
            }

            byte keyFormatType = 0;
            Profile.getComm(ident).bypassCheck = true;
            rt = IDT_Device.SharedController.icc_getKeyFormatForICCDUKPT(ref keyFormatType, ident);
            // rtStatus keeps the first failure among the three encryption queries, and the
            // encryption part is built only when all three succeed.
            RETURN_CODE rtStatus = rt;

            bool bMsrEnabled = false;
            bool bICCEnabled = false;
            Profile.getComm(ident).bypassCheck = true;
            rt = IDT_Device.SharedController.config_getEncryptionControl(ref bMsrEnabled, ref bICCEnabled, ident);
            if (rtStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS) rtStatus = rt;

            string sEncryptionMode = "";
            byte keyUsageType = 0;
            Profile.getComm(ident).bypassCheck = true;
            rt = IDT_Device.SharedController.icc_getKeyTypeForICCDUKPT(ref keyUsageType, ident);
            if (rtStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS) rtStatus = rt;
            if (rtStatus == RETURN_CODE.RETURN_CODE_DO_SUCCESS)
            {
                // Format 1 maps to AES, 2 to T.A., and anything else to TDES; usage 1 maps to PIN
                // and anything else to DATA. For example, format 1, usage 0, MSR on and ICC off
                // give " Encryption Status = AES-DATA: MSR ON / ICC OFF.".
                string sKeyType = "TDES";
                string sKeyUT = "DATA";
                if (keyUsageType == 1)
                {
                    sKeyUT = "PIN";
                }
                if (keyFormatType == 1)
                {
                    sKeyType = "AES";
                }
                else if (keyFormatType == 2)
                {
                    sKeyType = "T.A.";
                }

                string sMsr = "MSR OFF";
                if (bMsrEnabled == true)
                {
                    sMsr = "MSR ON";
                }

                string sIcc = "ICC OFF";
                if (bICCEnabled == true)
                {
                    sIcc = "ICC ON";
                }

                sEncryptionMode = string.Format(" Encryption Status = {0}-{1}: {2} / {3}.", sKeyType, sKeyUT, sMsr, sIcc);
            }
            else
            {
                Error.PrintError(ident, "Get Encryption Status for Notes failed", rtStatus);
            }

            string sKeyStatus = "";
            byte[] keyStatus = null;
            Profile.getComm(ident).bypassCheck = true;
            rt = IDT_Device.SharedController.device_getKeyStatus(ref keyStatus, ident);
            // Only a six-byte status is used, and each byte equal to 1 adds its key name in order.
            // For example, [1,0,0,1,0,0] gives "PIN DUKPT Key, Data MSR DUKPT Key". Any other
            // result leaves this part out.
            if (rt == RETURN_CODE.RETURN_CODE_DO_SUCCESS && keyStatus != null && keyStatus.Length == 6)
            {
                string strKS = "";
                if (keyStatus[0] == 1)
                {
                    strKS += "PIN DUKPT Key";
                }
                if (keyStatus[1] == 1)
                {
                    if (strKS.Length > 0) strKS += ", ";
                    strKS += "PIN Master Key";

                }
                if (keyStatus[2] == 1)
                {
                    if (strKS.Length > 0) strKS += ", ";
                    strKS += "PIN Session Key";
                }
                if (keyStatus[3] == 1)
                {
                    if (strKS.Length > 0) strKS += ", ";
                    strKS += "Data MSR DUKPT Key";
                }
                if (keyStatus[4] == 1)
                {
                    if (strKS.Length > 0) strKS += ", ";
                    strKS += "Data ICC DUKPT Key";
                }
                if (keyStatus[5] == 1)
                {
                    if (strKS.Length > 0) strKS += ", ";
                    strKS += "RKI-KEK Key";
                }
                sKeyStatus = " Key Status = " + strKS + ".";
            }

            string timestamp = DateTime.UtcNow.ToString("MM/dd/yyyy HH:mm:ss");
            // The SDK prefix is cached in a shared static field on first use and reused by later
            // calls.
            if(IDT_Device.commonString == null)
            {
                IDT_Device.commonString = "SDK " + IDT_Device.SDK_Version() + ". ";
            }
            // The prefix comes first through placeholder {3}. snw is still null after a failed
            // serial read, and string.Format renders it as empty.
            return string.Format("{3}This profile was automatically generated from Device {0}{1}, on {2} UTC.", deviceName, snw, timestamp, IDT_Device.commonString) + firmwareVersion + sEncryptionMode + sKeyStatus;
        }
    }
}
