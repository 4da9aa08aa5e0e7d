namespace DBWedgeLib.Models
{
  /// <summary>
  /// Both options are on by default.
  /// </summary>
  public class AdvancedOptions
  {
    public bool LogData { get; set; } = true;
    public bool EndToEndEnabled { get; set; } = true;
  }
}
