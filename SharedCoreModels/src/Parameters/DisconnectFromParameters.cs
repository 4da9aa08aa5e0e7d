/*
 * Request body pairing one add-in with one device, in addition to the common API fields.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class DisconnectFromParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "addin")]
        public AddinParameters Addin { get; set; }
        
        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }
    }
}
