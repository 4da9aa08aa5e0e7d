/*
 * Request body that adds one add-in under "addin" to the common API fields.
 */
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class AddinDataParameters : ApiParameters
    {
        [JsonProperty(PropertyName = "addin")]
        public AddinParameters Addin { get; set; }
    }
}
