/*
 * Reads a DataSinkData entry as the subclass named by its "type" value, fills it with the same
 * serializer, and gives it a new GUID Id when none is set. Writing is turned off, so serialization
 * uses the default path.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace DBWedgeLib.Models.DataSinks
{
  internal class DataSinkDataConverter : JsonConverter
  {
    public override bool CanWrite => false;

    public override bool CanRead => true;

    public override bool CanConvert(Type objectType)
    {
      return objectType == typeof(DataSinkData);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
      // This is not reached, because CanWrite is false.
      throw new InvalidOperationException("Use default serialization.");
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      var jsonObject = JObject.Load(reader);

      DataSinkData res = null;
      // The "type" key is matched ignoring case. Without that key, or with an unknown type, the
      // entry is read as a plain DataSinkData.
      var type = jsonObject.FirstOrDefault<System.Collections.Generic.KeyValuePair<string, JToken>>(x => x.Key.Equals("type", StringComparison.InvariantCultureIgnoreCase)).Value;

      // The key is matched without regard to case, but the value is not: "odbc" falls to the
      // default case and becomes a plain DataSinkData.
      switch (type?.ToString())
      {
        case "ODBC":
          {
            res = new OdbcDataSinkData();
            break;
          }
        case "SCRIPT":
          {
            res = new ScriptingDataSinkData();
            break;
          }
        case "GROUP":
          {
            res = new GroupDataSinkData();
            break;
          }
        default:
          {
            res = new DataSinkData();
            break;
          }
      }

      // Load has already used up the original reader, so the loaded object is read again through a
      // fresh reader.
      serializer.Populate(jsonObject.CreateReader(), res);

      // A missing, empty or whitespace Id gets a new GUID on every read; it is not written back
      // here.
      if (string.IsNullOrWhiteSpace(res.Id))
      {
        res.Id = Guid.NewGuid().ToString();
      }

      return res;
    }
  }
}
