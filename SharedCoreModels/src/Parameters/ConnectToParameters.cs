/*
 * Request body naming a connection ID and a device, on top of the common API fields.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class ConnectToParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "connectionId")]
        public string ConnectionId { get; set; }
        
        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }
    }
}
