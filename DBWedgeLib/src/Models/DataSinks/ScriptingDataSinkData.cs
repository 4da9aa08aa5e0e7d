/*
 * Script sink holding a command-line Script string and a ScriptingHost value.
 */
namespace DBWedgeLib.Models.DataSinks
{
  public class ScriptingDataSinkData : DataSinkData
  {
    public override string Type => "SCRIPT";

    public ScriptingHost ScriptingHost { get; set; }
    public string Script { get; set; }
  }
}
