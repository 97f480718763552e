/*
 * Holds the contact section of a profile: AID and CAPK lists plus terminal data, which LoadProfile
 * applies only on devices that report contact support.
 */
using GardaTia.Configs;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GardaTia.Format1_0_0
{
    public class Contact
    {
        [JsonProperty("aid", NullValueHandling = NullValueHandling.Ignore)]
        public List<AID> AID { get; set; }

        [JsonProperty("capk", NullValueHandling = NullValueHandling.Ignore)]
        public List<Capk> Capk { get; set; }

        [JsonProperty("terminal", NullValueHandling = NullValueHandling.Ignore)]
        public Terminal Terminal { get; set; }
    }
}
