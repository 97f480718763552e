/*
 * Maps a customer record to JSON, where Company and Contact start as empty strings rather than
 * null, so they are still written out.
 */
using Newtonsoft.Json;

namespace GardaTia.Configs
{
    public class Customer
    {
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public long ID { get; set; }

        [JsonProperty("company", NullValueHandling = NullValueHandling.Ignore)]
        public string Company { get; set; } = "";

        [JsonProperty("contact", NullValueHandling = NullValueHandling.Ignore)]
        public string Contact { get; set; } = "";
    }
}
