/*
 * Holds the contactless section: AIDs, CAPKs and configuration groups, which LoadProfile applies
 * only on devices that report contactless support; CAPKs and AIDs are passed with the contactless
 * flag true.
 */
using GardaTia.Configs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GardaTia.Format1_0_0
{
    public class Contactless
    {
        [JsonProperty("aid", NullValueHandling = NullValueHandling.Ignore)]
        public List<AID> AID { get; set; }

        [JsonProperty("capk", NullValueHandling = NullValueHandling.Ignore)]
        public List<Capk> Capk { get; set; }

        [JsonProperty("configuration_groups", NullValueHandling = NullValueHandling.Ignore)]
        public List<ConfigGroup> ConfigurationGroups { get; set; }
    }
}
