using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    [JsonConverter(typeof(DataParametersConverter))]
    public class DataParameters
    {   
        [JsonProperty("type")]
        public string DataType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }
    }
}
