/*
 * Bluetooth port settings: a nullable enable flag and an address string that is passed through
 * unparsed, with nulls omitted.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Bluetooth
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty("bd_address", NullValueHandling = NullValueHandling.Ignore)]
        public string BdAddress { get; set; }
    }
}
