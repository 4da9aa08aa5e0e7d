/*
 * Base request body whose type, lang and versionCode fields are inherited by the parameter classes
 * derived from it here.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class ApiParameters
    {
        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }
        
        [JsonProperty(PropertyName = "lang")]
        public string Lang { get; set; }
        
        [JsonProperty(PropertyName = "versionCode")]
        public string VersionCode { get; set; }

        public ApiParameters() { }
    }
}
