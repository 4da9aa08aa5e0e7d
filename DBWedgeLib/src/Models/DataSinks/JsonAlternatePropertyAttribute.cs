/*
 * Names a second JSON key for a property. DataSinkDataConverter reads that key only if the
 * property is still null after normal population.
 */
using System;

namespace DBWedgeLib.Models.DataSinks
{
  [AttributeUsage(AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Property, AllowMultiple = false)]
  internal class JsonAlternatePropertyAttribute : Attribute
  {
    public string PropertyName { get; set; }

    public JsonAlternatePropertyAttribute()
    {

    }

    public JsonAlternatePropertyAttribute(string propertyName)
    {
      PropertyName = propertyName;
    }
  }

}
