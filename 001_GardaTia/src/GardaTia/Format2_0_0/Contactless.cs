/*
 * Maps a JSON object of four optional lists through Newtonsoft.Json; a list left null is omitted
 * on output, while an empty list is written as [].
 */
using GardaTia.Configs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GardaTia.Format2_0_0
{
    public class Contactless
    {
        /// <summary>
        /// Entries are plain strings, so no format check is made here.
        /// </summary>
        [JsonProperty("conaids", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Conaids { get; set; }
        
        [JsonProperty("capk", NullValueHandling = NullValueHandling.Ignore)]
        public List<Capk> Capk { get; set; }

        [JsonProperty("aids", NullValueHandling = NullValueHandling.Ignore)]
        public List<AID> Aid { get; set; }

        [JsonProperty("configuration_groups", NullValueHandling = NullValueHandling.Ignore)]
        public List<ConfigGroup> ConfigurationGroups { get; set; }
    }
}
