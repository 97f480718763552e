/*
 * Collects the reader's general setup under one JSON object: contact and contactless data,
 * card-reader setting lists, terminal details, user interface and encryption. Each member is a
 * nested object or list that is left out of the JSON while null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class GeneralConfiguration
    {
        [JsonProperty("contact", NullValueHandling = NullValueHandling.Ignore)]
        public Contact Contact { get; set; }

        [JsonProperty("contactless", NullValueHandling = NullValueHandling.Ignore)]
        public Contactless Contactless { get; set; }

        /// <summary>
        /// A null list is omitted entirely, while an empty list is still written as [], so null and
        /// empty differ in the output.
        /// </summary>
        [JsonProperty("msr_settings", NullValueHandling = NullValueHandling.Ignore)]
        public List<MsrSetting> MsrSettings { get; set; }

        [JsonProperty("smartcard_settings", NullValueHandling = NullValueHandling.Ignore)]
        public List<SmartCardSetting> SmartCardSettings { get; set; }

        [JsonProperty("terminal_info", NullValueHandling = NullValueHandling.Ignore)]
        public TerminalInfo TerminalInfo { get; set; }

        [JsonProperty("terminal_user_interface", NullValueHandling = NullValueHandling.Ignore)]
        public TerminalUserInterface TerminalUserInterface { get; set; }

        [JsonProperty("encryption", NullValueHandling = NullValueHandling.Ignore)]
        public Encryption Encryption { get; set; }
    }
}
