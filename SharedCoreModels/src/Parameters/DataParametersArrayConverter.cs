using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    internal class DataParametersArrayConverter<T> : SingleOrArrayConverter<T>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<T> list = (List<T>)value;
            serializer.Serialize(writer, value);
        }
    }
}
