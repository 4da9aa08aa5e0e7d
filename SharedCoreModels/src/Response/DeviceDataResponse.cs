/*
 * Response that adds the device's parameters under "device" to the common response fields.
 */
using Newtonsoft.Json;
using SharedCore.Models.Parameters;

namespace SharedCore.Models.Response
{
    public class DeviceDataResponse : Response
    {
        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }
    }
}
