/*
 * USB port settings: a nullable enable flag and the mode, polling interval, vendor ID and product
 * ID, all held as strings.
 */
using Newtonsoft.Json;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Usb
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty("mode", NullValueHandling = NullValueHandling.Ignore)]
        public string Mode { get; set; }

        /// <summary>
        /// Despite the milliseconds suffix, the interval is a string, so it is written quoted and
        /// never converted to a number here.
        /// </summary>
        [JsonProperty("polling_interval_ms", NullValueHandling = NullValueHandling.Ignore)]
        public string PollingIntervalMS { get; set; }

        [JsonProperty("vendor_id", NullValueHandling = NullValueHandling.Ignore)]
        public string VendorID { get; set; }

        [JsonProperty("product_id", NullValueHandling = NullValueHandling.Ignore)]
        public string ProductID { get; set; }
    }
}
