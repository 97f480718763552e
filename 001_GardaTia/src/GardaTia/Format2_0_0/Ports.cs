/*
 * Holds one on/off switch per communication port. Each is a nullable bool with three states: true,
 * false, and null, which is left out of the JSON rather than written as false.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Ports
    {
        /// <summary>
        /// When JSON is read back, a missing key leaves the property null, so callers must test
        /// HasValue before treating it as off.
        /// </summary>
        [JsonProperty("ethernet_a_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? EthernetAEnabled { get; set; }

        [JsonProperty("bluetooth_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? BluetoothEnabled { get; set; }

        [JsonProperty("rs232_a_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Rs232AEnabled { get; set; }

        [JsonProperty("usb_a_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? UsbAEnabled { get; set; }

        [JsonProperty("wifi_enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? WifiEnabled { get; set; }
    }
}
