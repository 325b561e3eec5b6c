/*
 * Describes one release package, with target and configuration written to JSON as enum member
 * names instead of numbers.
 */
using System;
using Newtonsoft.Json;

namespace Scout.Common14
{
    public class Manifest
    {
        public string Version { get; set; }
        public string DisplayName { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public eTarget Target { get; set; }

        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public eConfiguration Configuration { get; set; }
        public string Url { get; set; }
    }
}
