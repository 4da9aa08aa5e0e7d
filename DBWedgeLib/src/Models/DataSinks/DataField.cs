/*
 * Name, value and database type of one field, all kept as unchecked strings.
 */
namespace DBWedgeLib.Models.DataSinks
{
  /// <summary>
  /// One <see cref="DataField"/> has a given <see cref="DataType"/> as defined in a database
  /// and a <see cref="Name"/> and <see cref="Value"/>
  /// </summary>
  public class DataField
  {
    public string Name { get; set; }

    public string Value { get; set; }

    public string DataType { get; set; }
  }
}
