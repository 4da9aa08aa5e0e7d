using DBWedgeLib.Models.DataSinks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;

namespace DBWedgeLib.Models
{
  /// <summary>
  /// All configuration. Changes are persisted only when Save raises SettingsChanged.
  /// </summary>
  public class WedgeSettings : ISettings
  {
    [JsonIgnore]
    public Action SettingsChanged { get; set; }

    public Uri ServerUrl { get; set; } = new Uri("wss://sto-demo.example:443");

    public DBWedgeAddin Addin { get; set; } = new DBWedgeAddin();

    /// <summary>
    /// Settings count as locked while a hash is stored.
    /// </summary>
    [JsonIgnore]
    public bool IsLocked => !string.IsNullOrEmpty(LockedHash);

    /// <summary>
    /// Private, so the default JSON serializer skips it.
    /// </summary>
    private string LockedHash { get; set; } = string.Empty;

    public List<DataSinkData> DataSinks { get; } = new List<DataSinkData>();

    public List<DBWedgeDevice> Devices { get; } = new List<DBWedgeDevice>();

    public AdvancedOptions Options { get; set; } = new AdvancedOptions();

    public void Save()
    {
      SettingsChanged?.Invoke();
    }

    public void InitSettings()
    {
      // Adds the sample sink only when no sinks are configured.
      if (DataSinks.Count == 0)
      {
        AddDefaultDataSinks();
      }
    }

    public void AddDefaultDataSinks()
    {
      DataSinks.Add(new OdbcDataSinkData
      {
        Name = "Demo Database (Microsoft Access)",
        ConnectionString = "DSN=SDBC_Sample",
        SQLStatement = "INSERT INTO SDBC_Sample (BarcodeData, AllData) VALUES (%Barcode%, %$ALL%)",
        Comments = "To view the content of the demo database (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Sample.mdb\") open it with Microsoft Access.\n" +
                   "Adjust the data source using the ODBC Data Source (32 bit) Control Panel Applet and enter the data source name in the connection string above. Databases like MS Access, SQL Server, ORACLE, Paradox, dBase and even Excel or CSV/TXT files are accessible via ODBC. See (i) for details."
      });

      Save();
    }

    public void AddPublicKey(string publicKey)
    {
      Addin.PublicKey = publicKey;
      Addin.PublicKeyTimestamp = DateTime.UtcNow;

      Save();
    }

    /// <summary>
    /// An empty or null password stores an empty hash, which leaves the settings unlocked.
    /// </summary>
    public void LockSettings(string password)
    {
      LockedHash = GetStringSha256Hash(password);
      Save();
    }

    /// <summary>
    /// Returns <c>true</c>, if the password is correct
    /// </summary>
    public bool UnlockSettings(string password)
    {
      // Compares the uppercase hex of the SHA-256 of the given password with the stored hash.
      var res = LockedHash.Equals(GetStringSha256Hash(password), StringComparison.Ordinal);
      if (res)
      {
        LockedHash = string.Empty;
        Save();
      }

      return res;
    }

    /// <summary>
    /// Returns 64 uppercase hex characters, or an empty string for empty or null input.
    /// </summary>
    internal static string GetStringSha256Hash(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }

      using (var sha = new SHA256Managed())
      {
        var textData = Encoding.UTF8.GetBytes(text);
        var hash = sha.ComputeHash(textData);
        return BitConverter.ToString(hash).Replace("-", string.Empty);
      }
    }
  }
}
