/*
 * Maps the install_rules JSON object to the flags and mode strings that DeviceConfig.LoadProfile
 * reads. They decide which categories to clear, how each list is applied, and which optional steps
 * run.
 */
using Newtonsoft.Json;

namespace GardaTia.Format1_0_0
{
    /// <summary>
    /// A missing boolean key deserializes to false and a missing mode key to null. A null mode
    /// makes LoadProfile skip that section's list, so a profile must name each mode it wants
    /// applied.
    /// </summary>
    public class InstallRules
    {
        [JsonProperty("execute_device_commands", NullValueHandling = NullValueHandling.Ignore)]
        public bool ExecuteDeviceCommands { get; set; }

        [JsonProperty("finalize_in_kb_mode", NullValueHandling = NullValueHandling.Ignore)]
        public bool FinalizeInKbMode { get; set; }

        /// <summary>
        /// Mode strings are compared case-sensitively against ADD, OVERWRITE and REMOVE; any other
        /// value applies nothing for that section.
        /// </summary>
        [JsonProperty("install_Mode_AID", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeAID { get; set; }

        [JsonProperty("install_Mode_AID_CTLS", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeAIDCTLS { get; set; }

        [JsonProperty("install_Mode_CAPK", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeCAPK { get; set; }

        [JsonProperty("install_Mode_CAPK_CTLS", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeCAPKCTLS { get; set; }

        [JsonProperty("install_Mode_CRL", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeCRL { get; set; }

        /// <summary>
        /// For configuration groups, ADD and OVERWRITE are applied before the contactless AIDs and
        /// REMOVE after them.
        /// </summary>
        [JsonProperty("install_Mode_configuration_groups", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeConfigurationGroups { get; set; }

        [JsonProperty("install_Mode_terminal_data", NullValueHandling = NullValueHandling.Ignore)]
        public string InstallModeTerminalData { get; set; }

        [JsonProperty("remove_all_AID", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllAID { get; set; }

        [JsonProperty("remove_all_AID_CTLS", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllAIDCTLS { get; set; }

        /// <summary>
        /// Each remove-all flag clears a whole category before that category's list is applied, and
        /// is ignored during a verify.
        /// </summary>
        [JsonProperty("remove_all_CAPK", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllCAPK { get; set; }

        [JsonProperty("remove_all_CAPK_CTLS", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllCAPKCTLS { get; set; }

        [JsonProperty("remove_all_CRL", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllCRL { get; set; }

        [JsonProperty("remove_all_configuration_groups", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllConfigurationGroups { get; set; }

        [JsonProperty("remove_all_terminal_data", NullValueHandling = NullValueHandling.Ignore)]
        public bool RemoveAllTerminalData { get; set; }

        /// <summary>
        /// Read together with the device type; only the KB device type is switched to HID.
        /// </summary>
        [JsonProperty("requires_hid_mode", NullValueHandling = NullValueHandling.Ignore)]
        public bool RequiresHidMode { get; set; }

        [JsonProperty("set_encryption", NullValueHandling = NullValueHandling.Ignore)]
        public bool SetEncryption { get; set; }

        [JsonProperty("set_msr_settings", NullValueHandling = NullValueHandling.Ignore)]
        public bool SetMsrSettings { get; set; }
    }
}
