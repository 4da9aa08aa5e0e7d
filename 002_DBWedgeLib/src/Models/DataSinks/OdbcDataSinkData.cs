/*
 * ODBC sink holding a connection string and SQL statement. JSON ignores Table and FieldMapping, so
 * they are lost on save and reload.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DBWedgeLib.Models.DataSinks
{
  public class OdbcDataSinkData : DataSinkData
  {
    public override string Type => "ODBC";

    public string ConnectionString { get; set; }

    [JsonIgnore]
    public string Table { get; set; }

    [JsonIgnore]
    public IEnumerable<FieldMapping> FieldMapping { get; set; }

    public string SQLStatement { get; set; }
  }
}
