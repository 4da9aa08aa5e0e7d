/*
 * Holds one destination string, read from the JSON name "destination".
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class MessageOptionsParameters
    {
        [JsonProperty(PropertyName = "destination")]
        public string Destination { get; set; }
    }
}
