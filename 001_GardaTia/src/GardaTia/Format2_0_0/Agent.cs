/*
 * Holds the agent's command envelope as one JSON object. Every member is a string, and any left
 * null is dropped from the output, so only the fields that were set are written.
 */
using Newtonsoft.Json;
using System;
using GardaTia.Configs;

namespace GardaTia.Format2_0_0
{
    public class Agent
    {
        [JsonProperty("version", NullValueHandling = NullValueHandling.Ignore)]
        public string Version { get; set; }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; set; }

        [JsonProperty("api_token", NullValueHandling = NullValueHandling.Ignore)]
        public string ApiToken { get; set; }

        [JsonProperty("agent_command", NullValueHandling = NullValueHandling.Ignore)]
        public string AgentCommand { get; set; }

        /// <summary>
        /// The timestamp stays a string, so no date parsing or time-zone conversion happens during
        /// serialization.
        /// </summary>
        [JsonProperty("datetime_utc", NullValueHandling = NullValueHandling.Ignore)]
        public string DateTimeUTC { get; set; }
    }
}
