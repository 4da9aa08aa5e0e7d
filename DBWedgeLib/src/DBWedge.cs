/*
 * Connects a websocket client to the stored wedge settings and a shared change notifier. Outgoing
 * requests are built as typed parameter objects, and all of them pass through SendAsync, which
 * stamps the language and version before queuing. Each time the client raises Connected, the addin
 * data is sent again and every stored device is re-subscribed, with its pause state restored. Most
 * setting changes first check IsLocked and, when it is set, only log and return; otherwise they
 * change the shared settings, call Save and, where the server needs to know, queue a message.
 * StartAsync must be called before anything connects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib.Crypto;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using DBWedgeLib.Models.DataSinks;
using Microsoft.Extensions.Logging;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;

namespace DBWedgeLib
{
  public class DBWedge : IDBWedge
  {
    /// <summary>
    /// Logged at information level by each guarded method that refuses to run because the settings
    /// are locked.
    /// </summary>
    private const string _lockedConfigMessage = "Can not change settings - configuration is locked";
    private readonly WebsocketClient               _client;
    private readonly WedgeSettings                 _config;
    private          ILogger<DBWedge>              _logger;
    private          IChangeNotifier               _changeNotifier;
    private readonly STOCrypto                     _crypto;

    /// <summary>
    /// Each event accessor attaches to or detaches from the notifier itself, so subscribers receive
    /// whatever any code raises through that notifier's Trigger methods, not only what this class
    /// raises.
    /// </summary>
    public event EventHandler<LogArgs>            LogEntry
    {
      add { _changeNotifier.LogEntry += value; }
      remove { _changeNotifier.LogEntry -= value; }
    }
    public event EventHandler<DataArgs>           DataReceived
    {
      add { _changeNotifier.DataReceived += value; }
      remove { _changeNotifier.DataReceived -= value; }
    }
    public event EventHandler<PairingCodeArgs>     PairingCode
    {
      add { _changeNotifier.PairingCode += value; }
      remove { _changeNotifier.PairingCode -= value; }
    }
    public event EventHandler<DeviceSyncArgs>      DeviceSync
    {
      add { _changeNotifier.DeviceSync += value; }
      remove { _changeNotifier.DeviceSync -= value; }
    }
    public event EventHandler<ConnectionOpenedArgs> ConnectionOpened
    {
      add { _changeNotifier.ConnectionOpened += value; }
      remove { _changeNotifier.ConnectionOpened -= value; }
    }
    public event EventHandler<ConnectionClosedArgs> ConnectionClosed
    {
      add { _changeNotifier.ConnectionClosed += value; }
      remove { _changeNotifier.ConnectionClosed -= value; }
    }
    public event EventHandler<FeedbackParameters>  SendFeedback
    {
      add { _changeNotifier.SendFeedback += value; }
      remove { _changeNotifier.SendFeedback -= value; }
    }

    /// <summary>
    /// Every dependency is required, and a null one throws before any wiring is done.
    /// </summary>
    public DBWedge(
      WebsocketClient      client,
      WedgeSettings        config,
      ILogger<DBWedge>     logger,
      IChangeNotifier  changeNotifier,
      STOCrypto            crypto
      )
    {
      _client                 = client         ?? throw new ArgumentNullException(nameof(client));
      _config                 = config         ?? throw new ArgumentNullException(nameof(config));
      _logger                 = logger         ?? throw new ArgumentNullException(nameof(logger));
      _changeNotifier         = changeNotifier ?? throw new ArgumentNullException(nameof(changeNotifier));
      _crypto                 = crypto         ?? throw new ArgumentNullException(nameof(crypto));
      
      // Makes sure a key exists when end-to-end is on. This path calls GetPublicKey(false), while
      // GenerateNewRSAKey passes true.
      if (_config.Options.EndToEndEnabled && string.IsNullOrWhiteSpace(_config.Addin.PublicKey))
      {
        _config.AddPublicKey(_crypto.GetPublicKey(false));
      }

      // Wired in the constructor, before StartAsync can connect, so the first connection also runs
      // the resync.
      _client.Connected += Client_Connected;
      // Subscribing to its own event adds this handler to the notifier. Feedback raised through
      // the notifier is then sent out over the websocket.
      SendFeedback      += SendFeedbackMessage;
      config.AddDefaultDataSinks(true);
    }

    /// <summary>
    /// The steps run in order for each connection. Addin data goes first, and then each device gets
    /// its SUBSCRIBE, followed by PAUSE only when it is stored as paused.
    /// </summary>
    async void Client_Connected(object? sender, EventArgs e)
    {
      // ToParameters includes the public key data, unlike most other messages, so the server
      // receives the current key again on every connection.
      await UpdateAddinData( _config.Addin.ToParameters() ).ConfigureAwait( false );
      if (_config.Devices != null)
      {
        foreach (var device in _config.Devices)
        {
          await Subscribe(device).ConfigureAwait(false);
          if (device.IsPaused)
          {
            // Sent as is, since PauseDevice refuses while the settings are locked and the stored
            // device is paused already.
            await SendAsync(new DeviceStatusParameters
            {
              Type   = "PAUSE",
              Device = device,
              Addin  = _config.Addin.ToParametersWithoutPublicKeyData()
            }).ConfigureAwait(false);
          }
        }
      }
    }

    /// <summary>
    /// Changes the object it is given: Lang and VersionCode are overwritten here, whatever the
    /// caller set.
    /// </summary>
    private async Task SendAsync(ApiParameters parameters)
    {
      parameters.Lang        = "en_US";
      parameters.VersionCode = _config.Addin.GetVersionCode();
      await _client.QueueMessage(parameters);
    }

    /// <summary>
    /// Connect is called without awaiting anything, so the returned task completes as soon as
    /// Connect returns, not when the connection opens.
    /// </summary>
    public async Task StartAsync()
    {
      _logger.LogDebug("DBWedge starting");
      _client.Connect();
    }

    public async Task StopAsync()
    {
      _logger.LogDebug("DBWedge stopping");
      await _client.Close().ConfigureAwait(false);
    }

    /// <summary>
    /// Has no lock check, because it also serves the resync in Client_Connected. The log entry is
    /// raised before the message is queued.
    /// </summary>
    public async Task Subscribe(DeviceParameters device)
    {
      if (device == null)
      {
        throw new ArgumentNullException(nameof(device));
      }
      _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Subscribing to device: " + device.DeviceId, Source = device.DisplayName});
      var data = new DeviceStatusParameters
      {
        Type   = "SUBSCRIBE",
        Device = device,
        Addin  = _config.Addin.ToParametersWithoutPublicKeyData()
      };
      await SendAsync(data).ConfigureAwait(false);
    }

    /// <summary>
    /// Starting is refused while locked, but StopPairing has no such check, so pairing can still be
    /// stopped on locked settings.
    /// </summary>
    public async Task StartPairing()
    {
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      var data = new AddinDataParameters
      {
        Type    = "STARTPAIRING",
        Addin   = _config.Addin.ToParametersWithoutPublicKeyData()
      };
      _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Starting Pairing"});
      await SendAsync(data).ConfigureAwait(false);
    }
    
    public async Task StopPairing()
    {
      var data = new AddinDataParameters
      {
        Type   = "STOPPAIRING",
        Addin  = _config.Addin.ToParametersWithoutPublicKeyData()
      };
      _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Stopping Pairing"});
      await SendAsync(data).ConfigureAwait(false);
    }

    /// <summary>
    /// The waiter is created before the request is sent, so an answer that arrives quickly still
    /// completes it.
    /// </summary>
    public async Task<List<InfoMessageResponseData>> GetInfoMessages()
    {
      var data = new InfoMessageParameters
      {
        Type        = "GETINFOMESSAGES",
        VersionCode = "O_0.1"
      };
      var answer = _changeNotifier.WaitInfoMessages(2000);
      await SendAsync(data).ConfigureAwait(false);
      return await answer.ConfigureAwait(false);
    }

    /// <summary>
    /// Only Name is copied into the stored addin and saved. The whole passed object, with all its
    /// other fields, is sent to the server.
    /// </summary>
    public async Task SetAddin(AddinParameters addin)
    {
      if (addin == null)
      {
        throw new ArgumentNullException(nameof(addin));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      _config.Addin.Name = addin.Name;
      _config.Save();
      await UpdateAddinData(addin).ConfigureAwait(false);
    }

    /// <summary>
    /// Callers decide whether public key data is included by choosing ToParameters or
    /// ToParametersWithoutPublicKeyData.
    /// </summary>
    private async Task UpdateAddinData(AddinParameters addin)
    {
      var data = new DeviceStatusParameters
      {
        Type   = "UPDATEADDINDATA",
        Addin  = addin,
      };
      await SendAsync(data).ConfigureAwait(false);
      _logger.LogDebug("Updated addin data");
    }

    /// <summary>
    /// Null feedback is ignored. Addin is replaced with the key-less form before sending, whatever
    /// the raiser put there.
    /// </summary>
    private async void SendFeedbackMessage(object? sender, FeedbackParameters feedback)
    {
      if (feedback != null)
      {
        feedback.Addin = _config.Addin.ToParametersWithoutPublicKeyData();
        await SendAsync(feedback).ConfigureAwait(false);
        _logger.LogDebug("Feedback sent");
      }
    }

    public async Task SetServerUrl(string userEnteredServerAddress)
    {
      if (userEnteredServerAddress == null)
      {
        throw new ArgumentNullException(nameof(userEnteredServerAddress));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      if (!userEnteredServerAddress.Contains(Uri.SchemeDelimiter))
      {
        userEnteredServerAddress = "wss" + Uri.SchemeDelimiter + userEnteredServerAddress;
      }
      if (!Uri.TryCreate(userEnteredServerAddress, UriKind.Absolute, out var url))
      {
        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = "Invalid Server Url - " + userEnteredServerAddress});
        return;
      }
      await SetServerUrl(url).ConfigureAwait(false);
    }

    /// <summary>
    /// The old connection is closed before the new URL is saved. Reconnecting then raises
    /// Connected, which replays the addin data and device subscriptions to the new server.
    /// </summary>
    public async Task SetServerUrl(Uri? url)
    {
      if (url == null)
      {
        throw new ArgumentNullException(nameof(url));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      await _client.Close().ConfigureAwait(false);
      _config.ServerUrl = url;
      _config.Save();
      _client.Connect();
    }
    public AddinParameters GetAddin()
    {
      return _config.Addin.ToParameters();
    }

    public Uri? GetServerUrl()
    {
      return _config.ServerUrl;
    }

    /// <summary>
    /// Returns the stored list itself, not a copy, so changes made through it affect the shared
    /// settings directly.
    /// </summary>
    public List<DBWedgeDevice>? GetDevices()
    {
      return _config.Devices;
    }

    /// <summary>
    /// Returns the shared settings instance. Edits through it skip the IsLocked checks in this
    /// class and stay unsaved until Save is called.
    /// </summary>
    public WedgeSettings GetSettings()
    {
      return _config;
    }

    /// <summary>
    /// The stored copy is found with Equals and is the one marked and saved, while the message
    /// carries the passed object. SingleOrDefault throws if two stored devices are equal. An
    /// unknown device is logged, but nothing is saved or sent.
    /// </summary>
    public async Task PauseDevice(DeviceParameters device)
    {
      if (device == null)
      {
        throw new ArgumentNullException(nameof(device));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Pausing device: " + device.DeviceId, Source = device.DisplayName});
      var existingDevice = _config.Devices.SingleOrDefault(e => e.Equals(device));
      if (existingDevice != null)
      {
        existingDevice.IsPaused = true;
        _config.Save();
        var data = new DeviceStatusParameters
        {
          Type  = "PAUSE",
          Device = device,
          Addin  = _config.Addin.ToParametersWithoutPublicKeyData()
        };
        await SendAsync(data).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Mirrors PauseDevice: the same matching and save rules, but it clears IsPaused and sends
    /// RESUME.
    /// </summary>
    public async Task ResumeDevice(DeviceParameters device)
    {
      if (device == null)
      {
        throw new ArgumentNullException(nameof(device));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Resuming device: " + device.DeviceId, Source = device.DisplayName});
      var existingDevice = _config.Devices.SingleOrDefault(e => e.Equals(device));
      if (existingDevice != null)
      {
        existingDevice.IsPaused = false;
        _config.Save();
        var data = new DeviceStatusParameters
        {
          Type   = "RESUME",
          Device = device,
          Addin  = _config.Addin.ToParametersWithoutPublicKeyData()
        };
        await SendAsync(data).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// RemoveAll drops every entry equal to the device. Saving and UNSUBSCRIBE happen only when at
    /// least one entry was removed.
    /// </summary>
    public async Task RemoveDevice(DeviceParameters device)
    {
      if (device == null)
      {
        throw new ArgumentNullException(nameof(device));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      if (_config.Devices.RemoveAll(x => device.Equals(x)) > 0)
      {
        _config.Save();
        _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Unsubscribing from device: " + device.DeviceId, Source = device.DisplayName});
        var data = new DeviceStatusParameters
        {
          Type   = "UNSUBSCRIBE",
          Device = device,
          Addin  = _config.Addin.ToParametersWithoutPublicKeyData()
        };
        await SendAsync(data).ConfigureAwait(false);
      }
    }

    /// <summary>
    /// Remove takes out the first equal entry and Add appends, so an updated device moves to the
    /// end of the list and a new one is simply added. No message is sent.
    /// </summary>
    public void SaveDevice(DBWedgeDevice device)
    {
      if (device == null)
      {
        throw new ArgumentNullException(nameof(device));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      _config.Devices.Remove(device);
      _config.Devices.Add(device);
      _config.Save();
    }

    /// <summary>
    /// While locked, callers get a new list of GetSafeInstance results. Unlocked, they get the live
    /// list.
    /// </summary>
    public List<DataSinkData> GetDataSinks()
    {
      if (_config.IsLocked)
      {
        return _config.DataSinks.Select(e => e.GetSafeInstance()).ToList();
      }
      return _config.DataSinks;
    }

    /// <summary>
    /// Unlike the other guarded methods, this returns silently when locked. Otherwise the whole
    /// list reference is replaced.
    /// </summary>
    public void SetDataSinks(List<DataSinkData> sinks)
    {
      if (_config.IsLocked)
      {
        return;
      }
      _config.DataSinks = sinks;
      _config.Save();
    }

    public void RemoveDataSink(DataSinkData sink)
    {
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      if (_config.DataSinks.Remove(sink))
      {
        _config.Save();
      }
    }

    /// <summary>
    /// IndexOf matches with Equals. An existing sink is replaced at its own position, so list order
    /// is kept; PublishMessage runs sinks in that order.
    /// </summary>
    public void AddOrUpdateDataSink(DataSinkData sink)
    {
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      var index = _config.DataSinks.IndexOf(sink);
      if (index != -1)
      {
        _config.DataSinks[index] = sink;
        _logger.LogDebug("Updated DataSink configuration", sink);
      }
      else
      {
        _config.DataSinks.Add(sink);
        _logger.LogDebug("Added new DataSink configuration", sink);
      }
      _config.Save();
    }

    /// <summary>
    /// Local only: no server message is sent. The debug log is written even when no stored sink
    /// matched.
    /// </summary>
    public void PauseDataSink(DataSinkData sink)
    {
      if (sink == null)
      {
        throw new ArgumentNullException(nameof(sink));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      var existingSink = _config.DataSinks.SingleOrDefault(e => e.Equals(sink));
      if (existingSink != null)
      {
        existingSink.IsPaused = true;
        _config.Save();
        _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Paused Endpoint", Source = sink.Name});
      }
      _logger.LogDebug("Paused DataSink", sink);
    }

    public void ResumeDatasink(DataSinkData sink)
    {
      if (sink == null)
      {
        throw new ArgumentNullException(nameof(sink));
      }
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      var existingSink = _config.DataSinks.SingleOrDefault(e => e.Equals(sink));
      if (existingSink != null)
      {
        existingSink.IsPaused = false;
        _config.Save();
        _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Resumed Endpoint", Source = sink.Name});
      }
      _logger.LogDebug("Resumed DataSink", sink);
    }

    /// <summary>
    /// The new key is stored through AddPublicKey and then sent with the full addin data, so the
    /// server learns the new key at once.
    /// </summary>
    public async Task GenerateNewRSAKey()
    {
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      _config.AddPublicKey(_crypto.GetPublicKey(true));
      _changeNotifier.TriggerLogEntry(this, new LogArgs {Message = "Generated new RSA key"});
      _logger.LogDebug("Generated new RSA key");
      await UpdateAddinData( _config.Addin.ToParameters() ).ConfigureAwait( false );
    }

    /// <summary>
    /// The flag is set before GenerateNewRSAKey runs, and that method repeats the lock check.
    /// Disabling clears the key, stamps the time in UTC and sends the key-less addin data. Save
    /// comes last, so it is skipped if sending throws.
    /// </summary>
    public async Task SetEndToEndEnabled(bool enable)
    {
      if (_config.IsLocked)
      {
        _logger.LogInformation(_lockedConfigMessage);
        return;
      }
      _config.Options.EndToEndEnabled = enable;
      if (enable)
      {
        _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Enabled End To End encryption" });
        _logger.LogDebug("Enabled End To End encryption");
        await GenerateNewRSAKey().ConfigureAwait(false);
      }
      else
      {
        _config.Addin.PublicKey = string.Empty;
        _config.Addin.PublicKeyTimestamp = DateTime.UtcNow;
        _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Disabled End To End encryption" });
        _logger.LogDebug("Disabled End To End encryption");
        await UpdateAddinData(_config.Addin.ToParameters()).ConfigureAwait(false);
      }
      _config.Save();
    }

    /// <summary>
    /// Has no lock check, so this meta setting is saved even on locked settings.
    /// </summary>
    public void SetWhatsNewVersionShown(Version version)
    {
      _config.MetaSettings.WhatsNewShownForVersion = version;
      _config.Save();
    }
  }
}
