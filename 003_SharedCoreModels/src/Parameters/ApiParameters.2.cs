using Newtonsoft.Json;
using System;

namespace SharedCore.Models.Parameters
{
    public class ApiParameters
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }

        [JsonProperty("versionCode")]
        public string VersionCode { get; set; }
    }
}
