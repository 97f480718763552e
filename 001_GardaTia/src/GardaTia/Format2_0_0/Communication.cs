/*
 * Groups the reader's port settings into one JSON object: a Ports block of on/off switches and one
 * nested object per interface. Each is left out of the output while null, so a payload carries
 * only the interfaces that were set.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Communication
    {
        /// <summary>
        /// The switches in Ports sit beside each interface's own Enabled flag, and nothing here
        /// keeps the two in agreement.
        /// </summary>
        [JsonProperty("ports", NullValueHandling = NullValueHandling.Ignore)]
        public Ports Ports { get; set; }

        [JsonProperty("bluetooth", NullValueHandling = NullValueHandling.Ignore)]
        public Bluetooth Bluetooth { get; set; }

        [JsonProperty("ethernet_a", NullValueHandling = NullValueHandling.Ignore)]
        public Ethernet EthernetA { get; set; }

        [JsonProperty("rs232_a", NullValueHandling = NullValueHandling.Ignore)]
        public Rs232 Rs232A { get; set; }

        [JsonProperty("usb_a", NullValueHandling = NullValueHandling.Ignore)]
        public Usb USBA { get; set; }

        [JsonProperty("wifi", NullValueHandling = NullValueHandling.Ignore)]
        public Wifi Wifi { get; set; }
    }
}
