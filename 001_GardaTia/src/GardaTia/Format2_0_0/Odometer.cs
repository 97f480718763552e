/*
 * Mirrors a flat JSON object of device readings and counters, mapping each snake_case key to a
 * property through Newtonsoft.Json. Every property is nullable and marked to ignore nulls, so a
 * key that is missing or null in the input stays null rather than becoming 0 or false, and a null
 * property is left out when the object is written back. Nothing here converts units, checks ranges
 * or parses the timestamp strings; values pass through as read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GardaTia.Format2_0_0
{
    /// <summary>
    /// Each property's C# name differs from its JSON key only in the case of the first letter, and
    /// the JsonProperty string is the name used in the JSON, so renaming a property keeps the
    /// format but editing an attribute string changes it.
    /// </summary>
    public class Odometer
    {
        /// <summary>
        /// Readings come as a current value plus min and max companions; nothing here requires min
        /// &lt;= value &lt;= max, and any of the three may be absent on its own.
        /// </summary>
        [JsonProperty("battery_rtc_pct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Battery_rtc_pct { get; set; }

        [JsonProperty("battery_rtc_vdc", NullValueHandling = NullValueHandling.Ignore)]
        public int? Battery_rtc_vdc { get; set; }

        [JsonProperty("battery_rtc_min_vdc", NullValueHandling = NullValueHandling.Ignore)]
        public int? Battery_rtc_min_vdc { get; set; }

        [JsonProperty("battery_rtc_max_vdc", NullValueHandling = NullValueHandling.Ignore)]
        public int? Battery_rtc_max_vdc { get; set; }

        [JsonProperty("supply_pct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Supply_pct { get; set; }

        [JsonProperty("supply_vdc", NullValueHandling = NullValueHandling.Ignore)]
        public int? Supply_vdc { get; set; }

        [JsonProperty("supply_min_vdc", NullValueHandling = NullValueHandling.Ignore)]
        public int? Supply_min_vdc { get; set; }

        [JsonProperty("supply_max_vdc", NullValueHandling = NullValueHandling.Ignore)]
        public int? Supply_max_vdc { get; set; }

        [JsonProperty("internal_temp_c", NullValueHandling = NullValueHandling.Ignore)]
        public int? Internal_temp_c { get; set; }

        [JsonProperty("internal_temp_max_c", NullValueHandling = NullValueHandling.Ignore)]
        public int? Internal_temp_max_c { get; set; }

        [JsonProperty("internal_temp_min_c", NullValueHandling = NullValueHandling.Ignore)]
        public int? Internal_temp_min_c { get; set; }

        [JsonProperty("rel_humidity_pct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Rel_humidity_pct { get; set; }

        [JsonProperty("rel_humidity_max_pct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Rel_humidity_max_pct { get; set; }

        [JsonProperty("rel_humidity_min_pct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Rel_humidity_min_pct { get; set; }

        [JsonProperty("flash_total_kb", NullValueHandling = NullValueHandling.Ignore)]
        public int? Flash_total_kb { get; set; }

        /// <summary>
        /// The size keys carry their own unit suffixes (kb for the flash and RAM totals, mb here
        /// and for the ssd pair), and no conversion is done, so bring total and free to one unit
        /// before comparing them.
        /// </summary>
        [JsonProperty("flash_free_mb", NullValueHandling = NullValueHandling.Ignore)]
        public int? Flash_free_mb { get; set; }

        [JsonProperty("ram_total_kb", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ram_total_kb { get; set; }

        [JsonProperty("ram_free_kb", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ram_free_kb { get; set; }

        [JsonProperty("ssd_total_mb", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ssd_total_mb { get; set; }

        [JsonProperty("ssd_free_mb", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ssd_free_mb { get; set; }

        /// <summary>
        /// Counters come in lt and lr variants that are stored separately; nothing here derives one
        /// from the other.
        /// </summary>
        [JsonProperty("icc_lt_total_insert_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Icc_lt_total_insert_cnt { get; set; }

        [JsonProperty("icc_lr_total_lr_insert_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Icc_lr_total_lr_insert_cnt { get; set; }

        [JsonProperty("icc_lr_total_insert_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Icc_lr_total_insert_cnt { get; set; }

        /// <summary>
        /// Timestamps are typed as strings, so no date format is checked here.
        /// </summary>
        [JsonProperty("icc_last_dip_utc", NullValueHandling = NullValueHandling.Ignore)]
        public string Icc_last_dip_utc { get; set; }

        [JsonProperty("msr_lt_total_swipe_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Msr_lt_total_swipe_cnt { get; set; }

        [JsonProperty("msr_lr_total_swipe_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Msr_lr_total_swipe_cnt { get; set; }

        [JsonProperty("msr_last_swipe_utc", NullValueHandling = NullValueHandling.Ignore)]
        public string Msr_last_swipe_utc { get; set; }

        [JsonProperty("ctls_lt_total_tap_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ctls_lt_total_tap_cnt { get; set; }

        [JsonProperty("ctls_lr_total_tap_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ctls_lr_total_tap_cnt { get; set; }

        [JsonProperty("ctls_lt_total_error_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ctls_lt_total_error_cnt { get; set; }

        [JsonProperty("ctls_lr_total_error_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Ctls_lr_total_error_cnt { get; set; }

        [JsonProperty("icc_last_tap_utc", NullValueHandling = NullValueHandling.Ignore)]
        public string Icc_last_tap_utc { get; set; }

        [JsonProperty("torn_lt_transaction_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Torn_lt_transaction_cnt { get; set; }

        [JsonProperty("torn_lr_transaction_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Torn_lr_transaction_cnt { get; set; }

        [JsonProperty("pin_lt_total_entry_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Pin_lt_total_entry_cnt { get; set; }

        [JsonProperty("pin_lr_total_entry_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Pin_lr_total_entry_cnt { get; set; }

        /// <summary>
        /// Key press data is a list of plain strings with no structure checked here; a null list is
        /// omitted on output, while an empty list is written as [].
        /// </summary>
        [JsonProperty("key_lt_presses", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Key_lt_presses { get; set; }

        [JsonProperty("key_lr_presses", NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Key_lr_presses { get; set; }

        [JsonProperty("screen_press_lt_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Screen_press_lt_cnt { get; set; }

        [JsonProperty("screen_press_lr_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Screen_press_lr_cnt { get; set; }

        [JsonProperty("signatures_captured_lt_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Signatures_captured_lt_cnt { get; set; }

        [JsonProperty("signatures_captured_lr_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Signatures_captured_lr_cnt { get; set; }

        [JsonProperty("log_size_pct", NullValueHandling = NullValueHandling.Ignore)]
        public int? Log_size_pct { get; set; }

        /// <summary>
        /// A nullable bool gives three states: true, false, or null when the key is absent, and
        /// null is not written back.
        /// </summary>
        [JsonProperty("tamper_status", NullValueHandling = NullValueHandling.Ignore)]
        public bool? Tamper_status { get; set; }

        /// <summary>
        /// Uptime values carry no unit in their keys and are stored as read.
        /// </summary>
        [JsonProperty("uptime_lt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Uptime_lt { get; set; }

        [JsonProperty("uptime_lr", NullValueHandling = NullValueHandling.Ignore)]
        public int? Uptime_lr { get; set; }

        [JsonProperty("reboot_cnt", NullValueHandling = NullValueHandling.Ignore)]
        public int? Reboot_cnt { get; set; }

        /// <summary>
        /// This timestamp is also a plain string and is not checked against the other utc values.
        /// </summary>
        [JsonProperty("datetime_utc", NullValueHandling = NullValueHandling.Ignore)]
        public string Datetime_utc { get; set; }
    }
}
