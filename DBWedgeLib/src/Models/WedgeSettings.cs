/*
 * Holds the tool's persisted settings: the list of data sinks, devices, server address, add-in key
 * data, options and a password lock. Nothing here writes to disk. Every mutating method ends by
 * calling Save, which only raises SettingsChanged so that a subscriber can persist the object.
 * InitSettings seeds an empty sink list through AddDefaultDataSinks, which always ensures the
 * default group but adds the grouped sample sinks only once per sample version recorded in
 * MetaSettings. Locking stores a SHA-256 hex digest of the password in LockedHash, and IsLocked is
 * true exactly while that string is non-empty.
 */
using DBWedgeLib.Models.DataSinks;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DBWedgeLib.Models
{
  public class WedgeSettings : ISettings
  {
    /// <summary>
    /// List order carries meaning. The "Ungrouped" group is inserted at index 0, and each sample
    /// group entry is appended just before the sinks added after it. No sink in this code refers to
    /// a group by Id.
    /// </summary>
    public List<DataSinkData> DataSinks { get; internal set; } = new List<DataSinkData>();

    public List<DBWedgeDevice> Devices { get; } = new List<DBWedgeDevice>();

    public Uri ServerUrl { get; set; } = new Uri(@"wss://sto-demo.example:443");

    public DBWedgeAddin Addin { get; set; } = new DBWedgeAddin();

    public AdvancedOptions Options { get; set; } = new AdvancedOptions();

    /// <summary> Last successful hash of settings or <see cref="string.Empty"/> if settings aren't locked </summary>
    public string LockedHash { get; set; } = string.Empty;

    /// <summary>
    /// Records which sample set has already been added. If a user deletes a sample sink later,
    /// AddDefaultDataSinks does not recreate it, because the recorded version is no longer older
    /// than the sample version.
    /// </summary>
    public WedgeMetaSettings MetaSettings { get; set; } = new WedgeMetaSettings();

    /// <summary>
    /// Excluded from JSON. Save does nothing but invoke this delegate, so without a subscriber
    /// every change stays in memory only.
    /// </summary>
    [JsonIgnore]
    public Action SettingsChanged { get; set; }

    /// <summary> True is settings are locked, i.e. protected with a password </summary>
    [JsonIgnore]
    public bool IsLocked => !string.IsNullOrEmpty(LockedHash);

    public void Save()
    {
      SettingsChanged?.Invoke();
    }

    public void InitSettings()
    {

      // Only an empty list is seeded. A loaded configuration that already has sinks gets neither
      // samples nor the default group from this call.
      if (DataSinks.Count == 0)
      {
        AddDefaultDataSinks();
      }

      // The image folder is recomputed on every call and overwrites any imagePath loaded from
      // JSON. The path is built with Windows separators under the common application data folder.
      var dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\CYVAVEL\Scan-IT to Office Tools\Images";
      Options.imagePath = dir;
      // CreateDirectory also creates any missing parent folders, so the nested path works on a
      // fresh machine.
      if (!Directory.Exists(dir))
      {
        Directory.CreateDirectory(dir);
      }
    }

    /// <summary>
    /// addPaused only reaches the Access, inventory and check-in/out samples; every other sample is
    /// created paused regardless. The default group check runs on every call, while the sample
    /// block runs only when the version test passes.
    /// </summary>
    public void AddDefaultDataSinks(bool addPaused = false)
    {
      var sampleSinkVersion = new Version(2, 2, 0, 0);

      AddDefaultSinkGroup();

      if (sampleSinkVersion > MetaSettings.AddedDefaultSampleSinksForVersion)
      {
        // Each helper checks its fixed Ids before adding, so running this block again adds only
        // the entries that are missing, without duplicates.
        AddAccessSampleDataSink(addPaused);

        //SQL
        AddSQLInventorySampleDataSink(addPaused);
        AddSQLEventsSampleDataSink(addPaused);
        AddSQLMaintenanceSampleDataSink(addPaused);
        // This group is added after the maintenance sinks, so the products and table view samples
        // appended next follow it in the list.
        AddSQLSinkGroup();
        AddSQLProductsSampleDataSink(addPaused);
        AddSQLTableViewSampleDataSink(addPaused);

        //Scripting
        AddScriptingSampleDataSink(addPaused);


        // The marker is set before Save, so the single SettingsChanged event for the whole batch
        // already sees the updated version.
        MetaSettings.AddedDefaultSampleSinksForVersion = sampleSinkVersion;
        Save();
      }
    }

    private void AddDefaultSinkGroup()
    {
      if (!DataSinks.Any(x => x.Id == "defaultSinkGroup"))
      {
        // Inserting at index 0 keeps this group at the head of the list even when other sinks were
        // loaded before it.
        DataSinks.Insert(0, new GroupDataSinkData()
        {
          Id = "defaultSinkGroup",
          Name = "Ungrouped"
        });
      }
    }

    private void AddSQLSinkGroup()
    {
      if (!DataSinks.Any(x => x.Id == "sqlSinkGroup_V2_2_0"))
      {
        DataSinks.Add(new GroupDataSinkData()
        {
          Id = "sqlSinkGroup_V2_2_0",
          Name = "Other MS SQL Server Demos"
        });
      }

    }



    /// <summary>
    /// Each script is the quoted full path of a batch file followed by the %BARCODE% token; the
    /// quotes keep a path with spaces as one argument. The folder is resolved when the sample is
    /// created, so the stored string holds this machine's path, while Comments keep the literal
    /// %ProgramData% text.
    /// </summary>
    private void AddScriptingSampleDataSink(bool addPaused)
    {
      if (!DataSinks.Any(x => x.Id == "demoScriptingGroup_V2_2_0"))
      {
        DataSinks.Add(new GroupDataSinkData()
        {
          Id = "demoScriptingGroup_V2_2_0",
          Name = "Scripting Demos"
        });
      }
      if (!DataSinks.Any(x => x.Id == "demoScriptingCSV_V2_2_0"))
      {
        DataSinks.Add(new ScriptingDataSinkData()
        {
          Id = "demoScriptingCSV_V2_2_0",
          Name = "Demo Scripting (CSV)",
          IsPaused = true,
          Script = @"""" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\CYVAVEL\Scan-IT to Office Tools\csv_sample.bat"" %BARCODE%",
          Comments = "This sample executes a script to write scanned barcode data to a CSV file. The generated output can be found here \"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\csv_output.txt\""
        });
      }
      if (!DataSinks.Any(x => x.Id == "demoScriptingTFPrint_V2_2_0"))
      {
        DataSinks.Add(new ScriptingDataSinkData()
        {
          Id = "demoScriptingTFPrint_V2_2_0",
          Name = "Demo Scripting (TFPrint)",
          IsPaused = true,
          Script = @"""" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\CYVAVEL\Scan-IT to Office Tools\tfprint_sample.bat"" %BARCODE%",
          Comments = "This sample executes a script to print a simple TFORMer form with barcode data scanned by the STO app. TFORMer SDK needs to be installed for this sample to work (see https://www.vendor-sdk.example/tformer). The generated output can be found here \"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\tfprint_output.pdf\""
        });
      }
      if (!DataSinks.Any(x => x.Id == "demoScriptingREST_V2_2_0"))
      {
        DataSinks.Add(new ScriptingDataSinkData()
        {
          Id = "demoScriptingREST_V2_2_0",
          Name = "Demo Scripting (Web API)",
          IsPaused = true,
          Script = @"""" + Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\CYVAVEL\Scan-IT to Office Tools\web_api_sample.bat"" %BARCODE%",
          Comments = "This sample executes a script which calls http://numbersapi.com/ with the barcode data scanned by the STO app. The output is returned to the app as feedback."
        });
      }
    }

    private void AddSQLInventorySampleDataSink(bool addPaused)
    {
      if (!DataSinks.Any(x => x.Id == "demoInventoryGroupV2_2_0"))
      {
        DataSinks.Add(new GroupDataSinkData()
        {
          Id = "demoInventoryGroupV2_2_0",
          Name = "Inventory Demo (MS SQL Server)"
        });
      }
      if (!DataSinks.Any(x => x.Id == "demoInventoryDbV2_0_1"))
      {
        // The statement casts the %QUANTITY% token to float into @qty before calling the stored
        // procedure; this class stores %...% tokens verbatim. SupportedActions is a single
        // semicolon-separated string.
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoInventoryDbV2_0_1",
          Name = "Demo Inventory (Microsoft SQL Server)",
          IsPaused = addPaused,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Inventory;Trusted_Connection=yes;",
          SQLStatement = "DECLARE @qty float\r\n" +
          "SET @qty = CAST(%QUANTITY% as float)\r\n" +
          "EXEC inventory_action \r\n" +
          "  @action = %$ACTION%, \r\n" +
          "  @itemId = %ITEM-ID%, \r\n" +
          "  @quantity = @qty",
          Comments = "To view the content of the SQL Server inventory database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "inventory_add; inventory_subtract; inventory_set; inventory_query",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
    }
    private void AddSQLEventsSampleDataSink(bool addPaused)
    {
      if (!DataSinks.Any(x => x.Id == "demoEventsGroupV2_2_0"))
      {
        DataSinks.Add(new GroupDataSinkData()
        {
          Id = "demoEventsGroupV2_2_0",
          Name = "Check-In/Out Demo (MS SQL Server)"
        });
      }

      if (!DataSinks.Any(x => x.Id == "demoEventsDbV2_0_1"))
      {
        // The timestamp and device name come from %$...% tokens rather than scanned fields; the
        // tokens are stored unexpanded, as with the other samples.
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoEventsDbV2_0_1",
          Name = "Demo Check-In / Check-Out (Microsoft SQL Server)",
          IsPaused = addPaused,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Events;Trusted_Connection=yes;",
          SQLStatement = "EXEC eventAttendance_action \r\n" +
          "  @action = %$ACTION%, \r\n" +
          "  @attendeeId = %ATTENDEE-ID%, \r\n" +
          "  @timestamp = %$ACQUISITIONTIME%,\r\n" +
          "  @device = %$DEVICENAME%",
          Comments = "To view the content of the SQL Server events database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "event_checkin; event_checkout; event_clear_attendance; event_query_attendance",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
    }
    private void AddSQLProductsSampleDataSink(bool addPaused)
    {
      //Products
      if (!DataSinks.Any(x => x.Id == "demoProductsDbV2_2_0"))
      {
        // Always created paused, whatever addPaused says. The lookup is a SELECT, so it returns
        // rows rather than writing.
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoProductsDbV2_2_0",
          Name = "Demo Product Lookup (Microsoft SQL Server)",
          IsPaused = true,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Products;Trusted_Connection=yes;",
          SQLStatement = @"SELECT Name, Price FROM dbo.Product WHERE ProductId = Convert(nvarchar(50), %PRODUCT ID%)",
          Comments = "To view the content of the SQL Server products database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "formQuery_productLookup",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
    }
    private void AddSQLTableViewSampleDataSink(bool addPaused)
    {
      //Table Lookup
      if (!DataSinks.Any(x => x.Id == "demoTableViewDbV2_2_0"))
      {
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoTableViewDbV2_2_0",
          Name = "Demo Table View (Microsoft SQL Server)",
          IsPaused = true,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Products;Trusted_Connection=yes;",
          SQLStatement = "SELECT * FROM dbo.Product WHERE ProductId = Convert(nvarchar(50), %KEY%)",
          Comments = "To view the content of the SQL Server products database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "formQuery_tableView",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
    }

    /// <summary>
    /// One group heads three sinks on the same database: an insert for maintenance records, an
    /// unfiltered employee list, and an equipment list filtered by the %EMPLOYEE% token.
    /// </summary>
    private void AddSQLMaintenanceSampleDataSink(bool addPaused)
    {
      if (!DataSinks.Any(x => x.Id == "demoMaintenanceGroupV2_2_0"))
      {
        DataSinks.Add(new GroupDataSinkData()
        {
          Id = "demoMaintenanceGroupV2_2_0",
          Name = "Maintenance Demo (MS SQL Server)"
        });
      }
      //Maintenance
      if (!DataSinks.Any(x => x.Id == "demoMaintenanceDbV2_2_0"))
      {
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoMaintenanceDbV2_2_0",
          Name = "Demo Maintenance (Microsoft SQL Server)",
          IsPaused = true,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Maintenance;Trusted_Connection=yes;",
          SQLStatement = @"INSERT INTO dbo.Maintenance (EquipmentID, EmployeeID, Comment, [Timestamp]) VALUES (Convert(nvarchar(50), %EQUIPMENT%), Convert(nvarchar(50), %EMPLOYEE%), Convert(nvarchar(max), %COMMENT%), %$ACQUISITIONTIME%)",
          Comments = "To view the content of the SQL Server Maintenance database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "maintenance_add",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
      //Maintenance Employees
      if (!DataSinks.Any(x => x.Id == "demoMaintenanceEmployeesDbV2_2_0"))
      {
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoMaintenanceEmployeesDbV2_2_0",
          Name = "Demo Maintenance Employees (Microsoft SQL Server)",
          IsPaused = true,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Maintenance;Trusted_Connection=yes;",
          SQLStatement = @"SELECT EmployeeID as ID, Name FROM dbo.Employee",
          Comments = "To view the content of the SQL Server Maintenance database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "formQuery_maintenanceEmployees",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
      //Maintenance Equipment
      if (!DataSinks.Any(x => x.Id == "demoMaintenanceEquipmentDbV2_2_0"))
      {
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoMaintenanceEquipmentDbV2_2_0",
          Name = "Demo Maintenance Equipment (Microsoft SQL Server)",
          IsPaused = true,
          ConnectionString = @"DSN=SDBC_Interactive;Database=SDBC_Maintenance;Trusted_Connection=yes;",
          SQLStatement = @"SELECT EquipmentID as ID, Name FROM dbo.Equipment WHERE EmployeeID = Convert(nvarchar(50), %EMPLOYEE%)",
          Comments = "To view the content of the SQL Server Maintenance database open the frontend (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Interactive.mdb\") with Microsoft Access.",
          SupportedActions = "formQuery_maintenanceEquipment",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Interactive.mdb"
        });
      }
    }
    /// <summary>
    /// This sample names only a DSN, with no Database part, and sets no SupportedActions, so that
    /// property stays null.
    /// </summary>
    private void AddAccessSampleDataSink(bool addPaused)
    {
      if (!DataSinks.Any(x => x.Id == "demoDbV1_5"))
      {
        DataSinks.Add(new OdbcDataSinkData()
        {
          Id = "demoDbV1_5",
          Name = "Demo Database (Microsoft Access)",
          IsPaused = addPaused,
          ConnectionString = @"DSN=SDBC_Sample",
          SQLStatement = "INSERT INTO SDBC_Sample (BarcodeData, AllData) VALUES (%Barcode%, %$ALL%)",
          Comments = "To view the content of the demo database (\"%ProgramData%\\CYVAVEL\\Scan-IT to Office Tools\\SDBC_Sample.mdb\") open it with Microsoft Access.\n" +
          "Adjust the data source using the ODBC Data Source (32 bit) Control Panel Applet and enter the data source name in the connection string above. Databases like MS Access, SQL Server, ORACLE, Paradox, dBase and even Excel or CSV/TXT files are accessible via ODBC. See (i) for details.",
          FileLocation = "%ProgramData%/CYVAVEL/Scan-IT to Office Tools/SDBC_Sample.mdb"
        });
      }
    }

    /// <summary>
    /// The timestamp is taken in UTC at the moment the key is stored, then Save raises
    /// SettingsChanged.
    /// </summary>
    public void AddPublicKey(string publicKey)
    {
      Addin.PublicKey = publicKey;
      Addin.PublicKeyTimestamp = DateTime.UtcNow;

      Save();
    }

    /// <summary>
    /// A null or empty password hashes to an empty string, so locking with it leaves LockedHash
    /// empty and IsLocked false.
    /// </summary>
    public void LockSettings(string password)
    {
      LockedHash = GetStringSha256Hash(password);

      Save();
    }

    /// <summary> If successful, settings will no longer be locked </summary>
    /// <returns> True is successful, false otherwise </returns>
    public bool UnlockSettings(string password)
    {
      var hash = GetStringSha256Hash(password);
      // Both sides come from the same uppercase hex formatting, so an ordinal comparison is exact.
      // On a mismatch nothing changes and Save is not called.
      var success = LockedHash.Equals(hash, StringComparison.Ordinal);

      if (success)
      {
        LockedHash = string.Empty;
        Save();
      }

      return success;
    }

    /// <summary>
    /// Example: SHA-256 yields 32 bytes. BitConverter.ToString turns them into 32 uppercase hex
    /// pairs joined by 31 dashes, 95 characters in all; removing the dashes leaves 64 characters.
    /// </summary>
    internal static string GetStringSha256Hash(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return string.Empty;
      }

      using (var sha = new SHA256Managed())
      {
        byte[] textData = Encoding.UTF8.GetBytes(text);
        byte[] hash = sha.ComputeHash(textData);
        return BitConverter.ToString(hash).Replace("-", string.Empty);
      }
    }

  }

}
