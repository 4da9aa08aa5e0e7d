namespace DBWedgeLib.Models.DataSinks
{
  /// <summary>
  /// Maps a source field name to a target column name.
  /// </summary>
  public class FieldMapping
  {
    public string SourceFieldName { get; set; }
    public string TargetFieldName { get; set; }
  }
}
