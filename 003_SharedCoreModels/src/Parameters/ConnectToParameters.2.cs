using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class ConnectToParameters : ApiParameters
    {
        [JsonProperty("connectionId")]
        public string ConnectionId { get; set; }

        [JsonProperty("device")]
        public DeviceParameters Device { get; set; }
    }
}
