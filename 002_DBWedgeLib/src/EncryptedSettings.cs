using System.IO;
using System.Security.Cryptography;
using DBWedgeLib.Models;
using Newtonsoft.Json;

namespace DBWedgeLib
{
  public class EncryptedSettings<T> where T : class, ISettings, new()
  {
    private T _settings;
    private readonly string _filePath;
    private readonly byte[] _aesKey;
    private readonly byte[] _base = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    private readonly byte[] _salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    public EncryptedSettings(T settings, string filePath)
    {
      _settings = settings;
      _filePath = filePath;
      _aesKey   = GenerateKey();
      LoadSettings();
    }

    private byte[] GenerateKey()
    {
      using (var pdb = new Rfc2898DeriveBytes(_base, _salt, 1000))
      {
        return pdb.GetBytes(32);
      }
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
      using (var source = new FileStream(_filePath, FileMode.Open))
      using (var aes = new AesManaged())
      {
        aes.Key = _aesKey;
        // Get starting IV value
        var iv = new byte[ aes.IV.Length ];
        source.Read(iv, 0, aes.IV.Length);
        aes.IV = iv;
        using (var cs = new CryptoStream(source, aes.CreateDecryptor(), CryptoStreamMode.Read))
        using (var sr = new StreamReader(cs))
        {
          var json = sr.ReadToEnd();
          _settings = JsonConvert.DeserializeObject<T>(json);
        }
      }

      _settings.SettingsChanged += SaveSettings;
    }

    private void SaveSettings()
    {
      var json = JsonConvert.SerializeObject(_settings, Formatting.Indented);

      var file = new FileInfo(_filePath);
      if (!file.Directory.Exists)
      {
        file.Directory.Create();
      }

      using (var source = new FileStream(_filePath, FileMode.Create))
      using (var aes = new AesManaged())
      {
        aes.Key = _aesKey;
        // Write out IV
        source.Write(aes.IV, 0, aes.IV.Length);
        using (var cs = new CryptoStream(source, aes.CreateEncryptor(), CryptoStreamMode.Write))
        using (var sw = new StreamWriter(cs))
        {
          sw.Write(json);
        }
      }
    }
  }
}
