using System.IO;
using DBWedgeLib.Models;
using Newtonsoft.Json;

namespace DBWedgeLib
{
  public class PersistentSettings<T> where T : class, ISettings, new()
  {
    private T _settings;

    private readonly string _filePath;

    public PersistentSettings(T settings, string filePath)
    {
      _settings           = settings;
      _filePath           = filePath;
      LoadSettings();
    }

    public T Value => _settings;

    private void LoadSettings()
    {
      if (!File.Exists(_filePath))
      {
        // File doesn't exist.
        _settings.InitSettings();
        SaveSettings();
      }
      _settings.SettingsChanged -= SaveSettings;
      _settings                 = JsonConvert.DeserializeObject<T>(File.ReadAllText(_filePath));
      _settings.SettingsChanged += SaveSettings;
    }

    private void SaveSettings()
    {
      var json = JsonConvert.SerializeObject(_settings, Formatting.Indented);
      File.WriteAllText(_filePath, json);
    }
  }
}
