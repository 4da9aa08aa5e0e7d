using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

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
    }

    // Converts both single DataParameters and a list of DataParameters to a List
    class DataParametersArrayConverter<T> : SingleOrArrayConverter<T>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<T> list = (List<T>)value;
            serializer.Serialize(writer, value);
        }
    }

    // Converts a single DataParameters value if not an object
    class DataParametersConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(DataParameters));
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            DataParameters result = new DataParameters();
            if (token.Type == JTokenType.Object)
            {
                result.DataType = token["type"]?.ToString();
                result.Name = token["name"]?.ToString();
                result.Value = token["value"]?.ToString();
            }
            else
            {
                result.DataType = "text/plain";
                result.Name = "Barcode";
                result.Value = token.ToString();
            }
            return result;
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
