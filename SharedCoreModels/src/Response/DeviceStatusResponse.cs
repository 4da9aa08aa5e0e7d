/*
 * Response with add-ins that also returns a string id.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Response
{
    public class DeviceStatusResponse : ResponseWithAddins
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
    }
}
