/*
 * Request body with one device and a list of add-ins.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    public class GetConnectionsParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "device")]
        public DeviceParameters Device { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is null only when the JSON sets "addins" to null
        /// explicitly.
        /// </summary>
        [JsonProperty(PropertyName = "addins")]
        public List<AddinParameters> Addins { get; set; } = new List<AddinParameters>();
    }
}
