/*
 * Serial port settings. Apart from the nullable enable flag, every line parameter is a string, so
 * a bit rate of 9600 is written as "9600" in quotes and is neither parsed nor range-checked here.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Rs232
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty("bit_rate", NullValueHandling = NullValueHandling.Ignore)]
        public string BitRate { get; set; }

        [JsonProperty("data_bits", NullValueHandling = NullValueHandling.Ignore)]
        public string DataBits { get; set; }

        [JsonProperty("stop_bits", NullValueHandling = NullValueHandling.Ignore)]
        public string StopBits { get; set; }

        [JsonProperty("parity", NullValueHandling = NullValueHandling.Ignore)]
        public string Parity { get; set; }

        [JsonProperty("flow_control", NullValueHandling = NullValueHandling.Ignore)]
        public string FlowControl { get; set; }
    }
}
