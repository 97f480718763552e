/*
 * Holds install-time options read from JSON. Each option is a plain string under its JSON key, and
 * the type has no logic of its own, so the code that reads these properties decides what each text
 * value means.
 */
using Newtonsoft.Json;

namespace GardaTia.Configs
{
    public class InstallRules
    {
        /// <summary>
        /// NullValueHandling.Ignore leaves a null property out when writing. When reading, a JSON
        /// null leaves the property unchanged, and a missing key leaves it null.
        /// </summary>
        [JsonProperty("finalize_in_hid_mode", NullValueHandling = NullValueHandling.Ignore)]
        public string FinalizeInHIDMode { get; set; }

        [JsonProperty("finalize_in_kb_mode", NullValueHandling = NullValueHandling.Ignore)]
        public string FinalizeInKbMode { get; set; }

        /// <summary>
        /// Several keys mix upper and lower case, as keep_all_Contact_AID does. When reading,
        /// Json.NET tries an exact name match first and then a case-insensitive one. When writing,
        /// it uses the key exactly as given here.
        /// </summary>
        [JsonProperty("keep_all_Contact_AID", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllAID { get; set; }

        [JsonProperty("keep_all_Contact_CAPK", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllCAPK { get; set; }

        [JsonProperty("keep_all_Contact_CRL", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllCRL { get; set; }

        [JsonProperty("keep_all_Contactless_AID", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllAIDCtls { get; set; }

        [JsonProperty("keep_all_Contactless_CAPK", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllCAPKCtls { get; set; }

        [JsonProperty("keep_all_Configuration_Groups", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllConfigGroups { get; set; }

        [JsonProperty("keep_all_terminal_data", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllTerminalData { get; set; }

        [JsonProperty("keep_all_images", NullValueHandling = NullValueHandling.Ignore)]
        public string KeepAllImages { get; set; }

        [JsonProperty("bypass_Contactless_reset", NullValueHandling = NullValueHandling.Ignore)]
        public string bypassCTLSReset { get; set; }

        /// <summary>
        /// Like every other option here, the value is kept as raw text under its key, with no
        /// parsing or validation in this type.
        /// </summary>
        [JsonProperty("Set_DFED22", NullValueHandling = NullValueHandling.Ignore)]
        public string setDFED22 { get; set; }

        [JsonProperty("Set_9F1E", NullValueHandling = NullValueHandling.Ignore)]
        public string set9F1E { get; set; }

        [JsonProperty("Set_Self_Check_Time", NullValueHandling = NullValueHandling.Ignore)]
        public string setSelfCheckTime { get; set; }

        [JsonProperty("Set_Date_Time", NullValueHandling = NullValueHandling.Ignore)]
        public string setDateTime { get; set; }

        [JsonProperty("Load_Images", NullValueHandling = NullValueHandling.Ignore)]
        public string loadImages { get; set; }
    }
}
