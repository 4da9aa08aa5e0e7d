using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;

namespace DBWedgeLib.Models.DataSinks
{
  /// <summary>
  /// Reads sinks polymorphically from their "type" property; writing uses the default serializer.
  /// </summary>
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
      throw new InvalidOperationException("Use default serialization.");
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
      var jsonObject = JObject.Load(reader);

      DataSinkData res = null;
      // The "type" key is matched ignoring case. Without that key the switch below throws on a
      // null reference.
      var type = jsonObject.FirstOrDefault<System.Collections.Generic.KeyValuePair<string, JToken>>(x => x.Key.Equals("type", StringComparison.InvariantCultureIgnoreCase)).Value;

      switch (type.ToString())
      {
        case "ODBC":
          {
            // ODBC is the only known type; any other leaves res null, so Populate and the Id check
            // fail.
            res = new OdbcDataSinkData();
            break;
          }
      }

      serializer.Populate(jsonObject.CreateReader(), res);

      // Sinks without a stored id receive a new GUID.
      if (string.IsNullOrWhiteSpace(res.Id))
      {
        res.Id = Guid.NewGuid().ToString();
      }

      return res;
    }
  }
}
