/*
 * Json.NET converter that lets a List<T> accept either a JSON array or a single value. When
 * writing, it emits a one-item list as a bare value.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace SharedCore.Models.Parameters
{
    class SingleOrArrayConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(List<T>));
        }

        /// <summary>
        /// An array becomes a list of its items, and any other token becomes a one-item list. So
        /// {"x":1} and [{"x":1}] both read as one element.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);
            if (token.Type == JTokenType.Array)
            {
                return token.ToObject<List<T>>();
            }
            List<T> list = new List<T>();
            list.Add(token.ToObject<T>());
            return list;
        }

        /// <summary>
        /// A one-item list writes as that element alone, while empty or longer lists write as
        /// ordinary arrays, so [] stays [].
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            List<T> list = (List<T>)value;
            if (list.Count == 1)
            {
                value = list[0];
            }
            serializer.Serialize(writer, value);
        }

        public override bool CanWrite
        {
            get { return true; }
        }
    }
}
