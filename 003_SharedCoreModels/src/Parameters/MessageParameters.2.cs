using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    public class MessageParameters : ApiParameters
    {
        [JsonProperty("data")]
        [JsonConverter(converterType: typeof(DataParametersArrayConverter<DataParameters>))]
        public List<DataParameters> Data { get; set; }

        [JsonProperty("device")]
        public DeviceParameters Device { get; set; }

        [JsonProperty("timestamp")]
        public DateTime? Timestamp { get; set; }
    }
}
