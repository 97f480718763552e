/*
 * Describes the Ethernet port's addressing as plain strings with no format checks, plus nullable
 * flags for enabling the port and choosing DHCP. Any null member is dropped from the JSON.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Ethernet
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty("mac_address", NullValueHandling = NullValueHandling.Ignore)]
        public string MacAddress { get; set; }

        [JsonProperty("use_dhcp", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UseDhcp { get; set; }

        /// <summary>
        /// StaticIP and DhcpAssignedIP are independent fields. Nothing here clears one when UseDhcp
        /// changes, so both can appear in the same payload.
        /// </summary>
        [JsonProperty("static_ip", NullValueHandling = NullValueHandling.Ignore)]
        public string StaticIP { get; set; }

        [JsonProperty("dhcp_assigned_ip", NullValueHandling = NullValueHandling.Ignore)]
        public string DhcpAssignedIP { get; set; }

        [JsonProperty("net_mask", NullValueHandling = NullValueHandling.Ignore)]
        public string NetMask { get; set; }

        [JsonProperty("gateway", NullValueHandling = NullValueHandling.Ignore)]
        public string Gateway { get; set; }

        [JsonProperty("dns1", NullValueHandling = NullValueHandling.Ignore)]
        public string Dns1 { get; set; }
    }
}
