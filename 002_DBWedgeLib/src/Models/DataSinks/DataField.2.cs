namespace DBWedgeLib.Models.DataSinks
{
  /// <summary>
  /// One named value with its data type.
  /// </summary>
  public class DataField
  {
    public string Name { get; set; }
    public string Value { get; set; }
    public string DataType { get; set; }
  }
}
