using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Globalization;

namespace GardaTia
{
    public static class JSON
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            DateParseHandling = DateParseHandling.None,
            Converters = { new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal} },
            Formatting = Formatting.Indented
        };
                
        /// <summary>
        /// Convert to Json with which the Settings above are used.
        /// </summary>
        public static string Stringify<T>(this T self) => JsonConvert.SerializeObject(self, Settings);

        /// <summary>
        /// Parses Json string into specified Type.
        /// </summary>
        public static T Parse<T>(string json) => JsonConvert.DeserializeObject<T>(json, Settings);
    }
}
