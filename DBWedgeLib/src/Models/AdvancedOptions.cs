/*
 * Plain options serialized with the settings; InitSettings overwrites imagePath.
 */
namespace DBWedgeLib.Models
{
  public class AdvancedOptions
  {
    public bool LogData { get; set; } = true;

    public bool EndToEndEnabled { get; set; } = true;

    public string imagePath { get; set; } = "";
  }
}
