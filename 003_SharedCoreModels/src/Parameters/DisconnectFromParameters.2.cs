using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class DisconnectFromParameters : ApiParameters
    {
        [JsonProperty("addin")]
        public AddinParameters Addin { get; set; }

        [JsonProperty("device")]
        public DeviceParameters Device { get; set; }
    }
}
