using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class GetConnectionsParameters : ApiParameters
    {
        [JsonProperty("device")]
        public DeviceParameters Device { get; set; }

        [JsonProperty("addins")]
        public AddinParameters[] Addins { get; set; }
    }
}
