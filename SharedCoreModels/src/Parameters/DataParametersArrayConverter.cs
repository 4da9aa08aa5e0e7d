/*
 * Reads JSON with the reading logic inherited from SingleOrArrayConverter, but writes each value
 * by passing it straight to the serializer.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    internal class DataParametersArrayConverter<T> : SingleOrArrayConverter<T>
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Skips the base class's write logic and hands the whole value to the serializer.
            serializer.Serialize(writer, value);
        }
    }
}
