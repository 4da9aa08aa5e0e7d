/*
 * Request body carrying a device, an add-in and a string id along with the common API fields.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class DeviceStatusParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }
        
        [JsonProperty(PropertyName = "addin")]
        public AddinParameters Addin { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
    }
}
