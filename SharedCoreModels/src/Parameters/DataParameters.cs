/*
 * A named, typed string value, mapped to JSON as type, name and value and converted through
 * DataParametersConverter.
 */
using Newtonsoft.Json;
using System;

namespace SharedCore.Models.Parameters
{
    [JsonConverter(typeof(DataParametersConverter))]
    public class DataParameters
    {
        [JsonProperty(PropertyName = "type")]
        public string DataType { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        [JsonProperty(PropertyName = "value")]
        public string Value { get; set; }
        /// <summary>
        /// Kept only in memory: the serializer never writes or reads it.
        /// </summary>
        [JsonIgnore]
        public Exception SaveError { get; set; }
    }
}
