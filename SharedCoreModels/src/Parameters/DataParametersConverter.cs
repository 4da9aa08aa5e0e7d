/*
 * Reads DataParameters from JSON with Newtonsoft.Json, accepting either an object with type, name
 * and value keys or any other token; writing is disabled, so serialization uses the default
 * behaviour.
 */
using System;
using Newtonsoft.Json;

namespace SharedCore.Models.Parameters
{
    class DataParametersConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DataParameters);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var obj = Newtonsoft.Json.Linq.JToken.Load(reader);
            var data = new DataParameters();
            if (obj.Type == Newtonsoft.Json.Linq.JTokenType.Object)
            {
                // A missing key leaves its property null; values are stringified, so a value of 5
                // becomes "5".
                data.DataType = obj["type"]?.ToString();
                data.Name = obj["name"]?.ToString();
                data.Value = obj["value"]?.ToString();
            }
            else
            {
                // Any non-object token, such as the string "ABC", becomes a plain-text value named
                // Barcode holding its text.
                data.DataType = "text/plain";
                data.Name = "Barcode";
                data.Value = obj.ToString();
            }
            return data;
        }

        public override bool CanWrite => false;

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
