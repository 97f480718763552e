/*
 * Groups three optional nested objects under the keys beeper, lcd and led, which Newtonsoft.Json
 * maps to and from JSON; any object or value left null is omitted when written.
 */
using GardaTia.Configs;
using Newtonsoft.Json;

namespace GardaTia.Format2_0_0
{
    public class TerminalUserInterface
    {
        [JsonProperty("beeper", NullValueHandling = NullValueHandling.Ignore)]
        public Beeper Beeper { get; set; }

        [JsonProperty("lcd", NullValueHandling = NullValueHandling.Ignore)]
        public LCD LCD { get; set; }

        [JsonProperty("led", NullValueHandling = NullValueHandling.Ignore)]
        public LED LED { get; set; }
    }

    public class LCD
    {
        /// <summary>
        /// Kept as a string, so the percentage is not range-checked here and is written out as a
        /// JSON string.
        /// </summary>
        [JsonProperty("contrast_pct", NullValueHandling = NullValueHandling.Ignore)]
        public string ContrastPct { get; set; }
    }

    public class LED
    {
        [JsonProperty("enabled", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Enabled { get; set; }

        [JsonProperty("control", NullValueHandling = NullValueHandling.Ignore)]
        public string Control { get; set; }


        [JsonProperty("color_rgb", NullValueHandling = NullValueHandling.Ignore)]
        public string ColorRgb { get; set; }

        /// <summary>
        /// Blink timings are strings too, so no numeric or non-negative check applies before use.
        /// </summary>
        [JsonProperty("blink_on_ms", NullValueHandling = NullValueHandling.Ignore)]
        public string BlinkOnMs { get; set; }

        [JsonProperty("blink_off_ms", NullValueHandling = NullValueHandling.Ignore)]
        public string BlinkOffMs { get; set; }
    }
}
