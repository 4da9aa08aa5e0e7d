/*
 * Pairs a scanned field name with a target database field name, both unchecked strings.
 */
namespace DBWedgeLib.Models.DataSinks
{
  /// <summary> One <see cref="FieldMapping"/> defines which field of the scanned data
  /// should be mapped to which database field in SQL mode.</summary>
  public class FieldMapping
  {
    public string SourceFieldName { get; set; }

    public string TargetFieldName { get; set; }
  }
}
