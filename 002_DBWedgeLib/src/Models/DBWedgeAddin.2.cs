using Newtonsoft.Json;
using System;
using System.Reflection;
using SharedCore.Models;

namespace DBWedgeLib.Models
{
  /// <summary>
  /// Identity of this add-in; the id and name are filled on first read, so one value is kept for
  /// the settings.
  /// </summary>
  public class DBWedgeAddin : Addin
  {
    private readonly string _version = Assembly.GetExecutingAssembly().GetName().Version.ToString();

    public override string AddinId
    {
      // The first read generates a GUID and stores it, so later reads return the same id.
      get =>
          string.IsNullOrEmpty(base.AddinId) ?
              (base.AddinId = Guid.NewGuid().ToString()) :
              base.AddinId;
      set => base.AddinId = value;
    }

    public override string Name
    {
      get =>
          string.IsNullOrEmpty(base.Name) ?
              (base.Name = "Smart Database Connector") :
              base.Name;
      set => base.Name = value;
    }

    [JsonIgnore]
    public override string AddinType => "SDC";
    [JsonIgnore]
    public override string Version => _version;
  }
}
