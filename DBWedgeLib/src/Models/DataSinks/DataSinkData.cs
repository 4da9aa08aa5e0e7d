/*
 * Base record for every sink target. Equality and hashing use only Id. Reading JSON goes through
 * DataSinkDataConverter, which picks a subclass from the "type" key, populates it, fills
 * still-null properties from alternate keys, and assigns a GUID when Id is blank. Writing uses
 * default serialization because the converter reports CanWrite false.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace DBWedgeLib.Models.DataSinks
{
  [JsonConverter(typeof(DataSinkDataConverter))]
  public class DataSinkData : IEquatable<DataSinkData>
  {
    public virtual string Id { get; set; }
    /// <summary>
    /// Subclasses override the getter with a constant, so the stored value matters only on a plain
    /// DataSinkData, such as the copy GetSafeInstance makes.
    /// </summary>
    public virtual string Type { get; private set; }
    public virtual string Name { get; set; }
    public virtual bool IsPaused { get; set; }
    /// <summary>
    /// When SupportedActions is still null after population, the converter reads the old
    /// "RequiredActions" key instead.
    /// </summary>
    [JsonAlternateProperty("RequiredActions")]
    public virtual string SupportedActions { get; set; }
    public virtual string FileLocation { get; set; }
    public virtual string Comments { get; set; } = string.Empty;

    /// <summary>
    /// Copies only Id, Type, Name and IsPaused into a base instance. Connection strings, scripts,
    /// comments and file locations are not carried over. Type comes from the virtual getter, so the
    /// copy of an ODBC sink still reports "ODBC".
    /// </summary>
    public DataSinkData GetSafeInstance()
    {
      return new DataSinkData
      {
        Id = Id,
        Type = Type,
        Name = Name,
        IsPaused = IsPaused
      };
    }

    public override bool Equals(object obj)
    {
      return Equals(obj as DataSinkData);
    }

    public bool Equals(DataSinkData other)
    {
      return other != null && Id == other.Id;
    }

    public override int GetHashCode()
    {
      return 539060726 + EqualityComparer<string>.Default.GetHashCode(Id);
    }
  }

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
      // Load JObject from stream
      var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);

      // Create target object based on JObject
      var typeRaw = jObject.FirstOrDefault<KeyValuePair<string, Newtonsoft.Json.Linq.JToken>>(x => x.Key.Equals("type", StringComparison.InvariantCultureIgnoreCase)).Value?.ToString();
      // The key is found case-insensitively, but the value match is exact. For example, "odbc",
      // or an entry without the key, falls to the base type and loses the subclass properties.
      DataSinkData target = typeRaw switch
      {
        "ODBC" => new OdbcDataSinkData(),
        "SCRIPT" => new ScriptingDataSinkData(),
        "GROUP" => new GroupDataSinkData(),
        _ => new DataSinkData()
      };

      // Populate the object properties
      serializer.Populate(jObject.CreateReader(), target);

      //Handle alternate property names
      foreach (var prop in target.GetType().GetProperties().ToList())
      {
        // Only properties that are still null are filled. Non-nullable ones such as IsPaused never
        // are, and neither is Comments unless the JSON sets it to null.
        if (prop.CanWrite && prop.GetValue(target) == null)
        {
          // Find JsonAlternatePropertyAttribute with the alternate name.
          var jsonAltPropAttr = prop.GetCustomAttribute<JsonAlternatePropertyAttribute>();
          if (!string.IsNullOrWhiteSpace(jsonAltPropAttr?.PropertyName))
          {
            var jsonProp = jObject.Properties().FirstOrDefault(x => x.Name == jsonAltPropAttr.PropertyName);
            if (jsonProp != null)
            {
              //Set value is none set with the original property name
              prop?.SetValue(target, jsonProp.Value.ToObject(prop.PropertyType, serializer));
            }
          }
        }
      }

      // A blank Id gets a new GUID, so such an entry receives a different Id on each load.
      if (string.IsNullOrWhiteSpace(target.Id))
      {
        target.Id = Guid.NewGuid().ToString();
      }
      return target;
    }
  }

}
