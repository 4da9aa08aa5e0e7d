/*
 * ODBC sink settings. Table and FieldMapping are JSON-ignored, so only ConnectionString and
 * SQLStatement are saved.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DBWedgeLib.Models.DataSinks
{
  public class OdbcDataSinkData : DataSinkData
  {
    public override string Type => "ODBC";

    public string ConnectionString { get; set; }
    [JsonIgnore] public string Table { get; set; }
    [JsonIgnore] public IEnumerable<FieldMapping> FieldMapping { get; set; }
    public string SQLStatement { get; set; }
  }
}
