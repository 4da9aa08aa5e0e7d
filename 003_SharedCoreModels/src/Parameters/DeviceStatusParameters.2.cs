using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class DeviceStatusParameters : ApiParameters
    {
        [JsonProperty("device")]
        public DeviceParameters Device { get; set; }

        [JsonProperty("addin")]
        public AddinParameters Addin { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
