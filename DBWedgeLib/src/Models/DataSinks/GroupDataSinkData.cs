/*
 * Sink entry with a fixed GROUP type and no extra data.
 */
namespace DBWedgeLib.Models.DataSinks
{
  public class GroupDataSinkData : DataSinkData
  {
    public override string Type => "GROUP";
  }
}
