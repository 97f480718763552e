/*
 * Contact-interface EMV settings: a list of Conaids strings, lists of Capk and AID entries, and
 * terminal type and data strings. A null list is omitted from the JSON, while an empty list is
 * still written as [].
 */
using System.Collections.Generic;
using GardaTia.Configs;
using Newtonsoft.Json;

namespace GardaTia.Format2_0_0
{
    public class Contact
    {
        [JsonProperty("conaids", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Conaids { get; set; }

        [JsonProperty("capk", NullValueHandling = NullValueHandling.Ignore)]
        public List<Capk> Capk { get; set; }

        [JsonProperty("aid", NullValueHandling = NullValueHandling.Ignore)]
        public List<AID> Aid { get; set; }

        [JsonProperty("terminal_ics_type", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalIcsType { get; set; }

        [JsonProperty("terminal_data", NullValueHandling = NullValueHandling.Ignore)]
        public string TerminalData { get; set; }
    }
}
