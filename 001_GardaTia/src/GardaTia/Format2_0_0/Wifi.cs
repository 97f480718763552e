/*
 * Wi-Fi port settings: a nullable enable flag plus network name, security type, encryption type
 * and key. All of these are strings, each omitted from the JSON while null.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Wifi
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty("ssid", NullValueHandling = NullValueHandling.Ignore)]
        public string SSID { get; set; }

        [JsonProperty("security_type", NullValueHandling = NullValueHandling.Ignore)]
        public string SecurityType { get; set; }

        [JsonProperty("encryption_type", NullValueHandling = NullValueHandling.Ignore)]
        public string EncryptionType { get; set; }

        /// <summary>
        /// The key is held and serialized as plain text, like the other fields.
        /// </summary>
        [JsonProperty("security_key", NullValueHandling = NullValueHandling.Ignore)]
        public string SecurityKey { get; set; }
    }
}
