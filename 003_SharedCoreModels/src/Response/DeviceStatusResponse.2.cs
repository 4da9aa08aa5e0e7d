using Newtonsoft.Json;
using SharedCore.Models.Parameters;

namespace SharedCore.Models.Response
{
    public class DeviceStatusResponse : ResponseWithAddins
    {
        [JsonProperty("id")]
        public string Id { get; set; }
    }
}
