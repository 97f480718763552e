/*
 * Holds one named device command that Newtonsoft reads from or writes to JSON. The attributes fix
 * the JSON keys, which differ from the C# names. Null values are skipped when writing, so unset
 * strings are left out of the output.
 */
using Newtonsoft.Json;

namespace GardaTia.Configs
{
    public class DeviceCommand
    {
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string name { get; set; }

        [JsonProperty("command", NullValueHandling = NullValueHandling.Ignore)]
        public string command { get; set; }

        [JsonProperty("protocol", NullValueHandling = NullValueHandling.Ignore)]
        public string protocol { get; set; }

        /// <summary>
        /// These bools cannot be null, so the null setting only matters when reading: a JSON null
        /// leaves the value false.
        /// </summary>
        [JsonProperty("force_protocol_type", NullValueHandling = NullValueHandling.Ignore)]
        public bool forceProtocolType { get; set; }

        [JsonProperty("requires_KB", NullValueHandling = NullValueHandling.Ignore)]
        public bool requiresKB { get; set; }

        /// <summary>
        /// The JSON key verify_only binds to isVerify.
        /// </summary>
        [JsonProperty("verify_only", NullValueHandling = NullValueHandling.Ignore)]
        public bool isVerify { get; set; }

        [JsonProperty("verify_response", NullValueHandling = NullValueHandling.Ignore)]
        public string verifyResponse { get; set; }
    }
}
