/*
 * Carries two string values under the keys KSN_KID and TR31_block, copied as text with no parsing
 * or checks.
 */
using Newtonsoft.Json;

namespace GardaTia.Format2_0_0
{
    public class Keys
    {
        [JsonProperty("KSN_KID", NullValueHandling = NullValueHandling.Ignore)]
        public string KsnKid { get; set; }

        [JsonProperty("TR31_block", NullValueHandling = NullValueHandling.Ignore)]
        public string Tr31Block { get; set; }
    }
}
