using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    public class AddinDataParameters : ApiParameters
    {
        [JsonProperty("addin")]
        public AddinParameters Addin { get; set; }
    }
}
