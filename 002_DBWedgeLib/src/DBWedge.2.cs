using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using DBWedgeLib.Crypto;
using Microsoft.Extensions.Logging;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib.Models.DataSinks;

namespace DBWedgeLib
{
    /// <summary>
    /// Facade over the websocket client and settings. Every mutating call checks IsLocked first
    /// and, when locked, logs and returns without saving or sending anything.
    /// </summary>
    public class DBWedge : IDBWedge
    {
        private const string _lockedConfigMessage = "Can not change settings - configuration is locked";
        private readonly WebsocketClient _client;
        private readonly WedgeSettings _config;
        private ILogger<DBWedge> _logger;
        private IChangeNotifier _changeNotifier;
        private readonly STOCrypto _crypto;

        /// <summary>
        /// The events forward straight to the change notifier, so handlers attach to that shared
        /// instance and not to this object.
        /// </summary>
        public event EventHandler<LogArgs> LogEntry
        {
            add => _changeNotifier.LogEntry += value;
            remove => _changeNotifier.LogEntry -= value;
        }

        public event EventHandler<DataArgs> DataReceived
        {
            add => _changeNotifier.DataReceived += value;
            remove => _changeNotifier.DataReceived -= value;
        }

        public event EventHandler<PairingCodeArgs> PairingCode
        {
            add => _changeNotifier.PairingCode += value;
            remove => _changeNotifier.PairingCode -= value;
        }

        public event EventHandler<DeviceSyncArgs> DeviceSync
        {
            add => _changeNotifier.DeviceSync += value;
            remove => _changeNotifier.DeviceSync -= value;
        }

        public event EventHandler<ConnectionOpenedArgs> ConnectionOpened
        {
            add => _changeNotifier.ConnectionOpened += value;
            remove => _changeNotifier.ConnectionOpened -= value;
        }

        public event EventHandler<ConnectionClosedArgs> ConnectionClosed
        {
            add => _changeNotifier.ConnectionClosed += value;
            remove => _changeNotifier.ConnectionClosed -= value;
        }

        public DBWedge(WebsocketClient client, WedgeSettings config, ILogger<DBWedge> logger, IChangeNotifier changeNotifier, STOCrypto crypto)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
            _config = config ?? throw new ArgumentNullException(nameof(config));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _changeNotifier = changeNotifier ?? throw new ArgumentNullException(nameof(changeNotifier));
            _crypto = crypto ?? throw new ArgumentNullException(nameof(crypto));

            // With end-to-end on but no stored public key, a key is fetched without forcing a new
            // one, so the first connection already carries a key.
            if (_config.Options.EndToEndEnabled && 
                string.IsNullOrWhiteSpace(_config.Addin.PublicKey))
            {
                string publicKeyString = _crypto.GetPublicKey(false);
                _config.AddPublicKey(publicKeyString);
            }

            // Every (re)connection replays the add-in data and all device subscriptions, so the
            // server's state is rebuilt from local settings.
            _client.Connected += Client_Connected;
        }

        /// <summary>
        /// async void because it is an event handler: an exception here is not observed by any
        /// caller.
        /// </summary>
        private async void Client_Connected(object sender, EventArgs e)
        {
            //Update the addin data for DbWedge
            await UpdateAddinData(_config.Addin.ToParameters()).ConfigureAwait(false);

            //Subscribe to all devices
            if (_config.Devices != null)
            {
                // Order matters: a device must be subscribed before PAUSE is sent, otherwise the
                // pause has nothing to act on.
                foreach (DBWedgeDevice dev in _config.Devices)
                {
                    await Subscribe(dev).ConfigureAwait(false);
                    if (dev.IsPaused)
                    {
                        // PauseDevice returns early when the configuration is locked, so a locked
                        // config reconnects paused devices as active on the server.
                        await PauseDevice(dev).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Every outgoing message passes through here, so Lang and VersionCode are overwritten on
        /// every send, including any value set by the caller.
        /// </summary>
        private async Task SendAsync(ApiParameters parameters)
        {
            parameters.Lang = "en_US";
            parameters.VersionCode = _config.Addin.GetVersionCode();
            await _client.SendAsync(parameters).ConfigureAwait(false);
        }

        public async Task StartAsync()
        {
            _logger.LogDebug("DBWedge starting");
            await _client.Connect().ConfigureAwait(false);
        }

        public async Task StopAsync()
        {
            _logger.LogDebug("DBWedge stopping");
            await _client.Close().ConfigureAwait(false);
        }

        public async Task Subscribe(DeviceParameters device)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Subscribing to device: " + device.DeviceId, Source = device.DisplayName });

            // Subscribe does not check IsLocked and does not add the device to settings; it only
            // tells the server.
            DeviceStatusParameters p = new DeviceStatusParameters
            {
                Type = "SUBSCRIBE",
                Device = device,
                Addin = _config.Addin.ToParameters()
            };

            await SendAsync(p).ConfigureAwait(false);
        }

        /// <summary>
        /// Tells the DBIntegrator to begin pairing mode
        /// </summary>
        public async Task StartPairing()
        {
            // Only starting pairing is blocked by the lock; StopPairing below always sends.
            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            AddinDataParameters p = new AddinDataParameters
            {
                Type = "STARTPAIRING",
                Addin = _config.Addin.ToParameters()
            };

            await SendAsync(p).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns off pairing mode in the DBIntegrator
        /// </summary>
        public async Task StopPairing()
        {
            AddinDataParameters p = new AddinDataParameters
            {
                Type = "STOPPAIRING",
                Addin = _config.Addin.ToParameters()
            };

            await SendAsync(p).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets any informational messages which should be displayed to the Using regarding the 
        /// Addin, the DBIntegrator or the connections between the two
        /// </summary>
        public async Task<List<InfoMessageResponseData>> GetInfoMessages()
        {
            // The VersionCode set here is replaced in SendAsync by the add-in's own version code.
            InfoMessageParameters p = new InfoMessageParameters
            {
                Type = "GETINFOMESSAGES",
                VersionCode = "O_0.1"
            };

            await SendAsync(p).ConfigureAwait(false);

            // The reply arrives through the notifier; the wait is limited to 2000 ms.
            return await _changeNotifier.WaitInfoMessages(2000).ConfigureAwait(false);
        }

        /// <summary>
        /// Sets the Addin name and sends the Addin data to the DBIntegrator
        /// </summary>
        public async Task SetAddin(AddinParameters addin)
        {
            if (addin is null)
            {
                throw new ArgumentNullException(nameof(addin));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }
            // Only the name is copied into the stored add-in, but the whole passed object is sent
            // to the server.
            _config.Addin.Name = addin.Name;
            _config.Save();
            await UpdateAddinData(addin).ConfigureAwait(false);
        }

        private async Task UpdateAddinData(AddinParameters addin)
        {
            DeviceStatusParameters p = new DeviceStatusParameters
            {
                Type = "UPDATEADDINDATA",
                Addin = addin
            };

            await SendAsync(p).ConfigureAwait(false);
            _logger.LogDebug("Updated addin data");
        }

        /// <summary>
        /// Returns the AddinParameters for currently active Addin
        /// </summary>
        /// <returns>AddinParameters for current addin</returns>
        public AddinParameters GetAddin()
        {
            return _config.Addin.ToParameters();
        }

        /// <summary>
        /// Takes the user entered server url and convertes it to a Uri
        /// </summary>
        /// <param name="userEnteredServerAddress">Server URL entered by user</param>
        public async Task SetServerUrl(string userEnteredServerAddress)
        {
            if(userEnteredServerAddress is null)
            {
                throw new ArgumentNullException(nameof(userEnteredServerAddress));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            //Make sure a schema is specified
            if (!userEnteredServerAddress.Contains(Uri.SchemeDelimiter))
            {
                userEnteredServerAddress = "wss" + Uri.SchemeDelimiter + userEnteredServerAddress;
            }

            if (!Uri.TryCreate(userEnteredServerAddress, UriKind.Absolute, out Uri address))
            {
                // An invalid URL is reported through the error log event, not thrown, and the
                // current connection stays up.
                _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = "Invalid Server Url - " + userEnteredServerAddress });
                return;
            }
            
            // The URL is saved only between a full stop and restart, so the client never runs with
            // half-updated settings.
            await SetServerUrl(address).ConfigureAwait(false);
        }

        /// <summary>
        /// Stops the current client, stores the new server url in settings and starts the client again
        /// </summary>
        /// <param name="url">url of new server to connect to</param>
        public async Task SetServerUrl(Uri url)
        {
            if (url is null)
            {
                throw new ArgumentNullException(nameof(url));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            //Closing the connection/Disconnecting the client
            await StopAsync().ConfigureAwait(false);

            //Updating the server's endpoint
            _config.ServerUrl = url;
            _config.Save();

            //Starting up the current client and connect to the Server
            await StartAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the server uri being used
        /// </summary>
        /// <returns>the Uri of the server</returns>
        public Uri GetServerUrl()
        {
            return _config.ServerUrl;
        }

        /// <summary>
        /// Returns a list of all configured devices
        /// </summary>
        /// <returns>list of DBWedgeDevice</returns>
        public List<DBWedgeDevice> GetDevices()
        {
            return _config.Devices;
        }

        /// <summary>
        /// Returns all settings for the Addin
        /// </summary>
        /// <returns>WedgeSettings</returns>
        public WedgeSettings GetSettings()
        {
            return _config;
        }

        /// <summary>
        /// Pauses the scanning device at the DBIntegrator
        /// </summary>
        public async Task PauseDevice(DeviceParameters device)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Pausing device: " + device.DeviceId, Source = device.DisplayName });

            //Update our local copy
            DBWedgeDevice dev = _config.Devices.SingleOrDefault(e => e.Equals(device));

            if (dev != null)
            {
                dev.IsPaused = true;
                // The paused flag is saved before PAUSE is sent, so a later reconnect replays the
                // pause even if this send fails.
                _config.Save();

                DeviceStatusParameters parameters = new DeviceStatusParameters
                {
                    Type = "PAUSE",
                    Device = device,
                    Addin = _config.Addin.ToParameters()
                };
                await SendAsync(parameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Resumes a paused device at the DBIntegrator
        /// </summary>
        public async Task ResumeDevice(DeviceParameters device)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Resuming device: " + device.DeviceId, Source = device.DisplayName });

            //Update our local copy
            DBWedgeDevice dev = _config.Devices.SingleOrDefault(e => e.Equals(device));
            if (dev != null)
            {
                dev.IsPaused = false;
                _config.Save();

                DeviceStatusParameters parameters = new DeviceStatusParameters
                {
                    Type = "RESUME",
                    Device = device,
                    Addin = _config.Addin.ToParameters()
                };
                await SendAsync(parameters).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes the scanning device from the DBIntegrator
        /// </summary>
        public async Task RemoveDevice(DeviceParameters device)
        {
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            //Remove and save the device
            if (_config.Devices.RemoveAll(x => device.Equals(x)) > 0)
            {
                _config.Save();
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Unsubscribing from device: " + device.DeviceId, Source = device.DisplayName });

                DeviceStatusParameters p = new DeviceStatusParameters
                {
                    Type = "UNSUBSCRIBE",
                    Device = device,
                    Addin = _config.Addin.ToParameters()
                };

                await SendAsync(p).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the configured Datasinks
        /// </summary>
        public List<DataSinkData> GetDataSinks()
        {
            if (_config.IsLocked)
            {
                // When locked, callers get copies from GetSafeInstance. Otherwise they get the
                // live list, and editing it changes the settings without a save.
                return _config.DataSinks.Select(e => e.GetSafeInstance()).ToList();
            }

            return _config.DataSinks;
        }

        /// <summary>
        /// Removes the datasink
        /// </summary>
        public void RemoveDataSink(DataSinkData sink)
        {
            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            // Remove and IndexOf use the sink's Equals, so an update replaces the entry that
            // compares equal with the new object.
            if (_config.DataSinks.Remove(sink))
            {
                _config.Save();
            }
        }

        /// <summary>
        /// Adds or updates an existing DataSink with the passed information
        /// </summary>
        /// <param name="sink">new datasink configuaration</param>
        public void AddOrUpdateDataSink(DataSinkData sink)
        {
            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            int indexOf = _config.DataSinks.IndexOf(sink);

            if(indexOf != -1)
            {
                _config.DataSinks[indexOf] = sink;
                _logger.LogDebug("Updated DataSink configuration", sink);
            }
            else
            {
                _config.DataSinks.Add(sink);
                _logger.LogDebug("Added new DataSink configuration", sink);
            }

            _config.Save();
        }

        public void PauseDataSink(DataSinkData sink)
        {   
            if(sink is null)
            {
                throw new ArgumentNullException(nameof(sink));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            // SingleOrDefault throws if two sinks compare equal. The debug log after the block
            // runs even when no sink matched.
            DataSinkData ds = _config.DataSinks.SingleOrDefault(e => e.Equals(sink));

            if (ds != null)
            {
                ds.IsPaused = true;
                _config.Save();
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Paused Target", Source = sink.Name });
            }
            _logger.LogDebug("Paused DataSink", sink);
        }

        public void ResumeDatasink(DataSinkData sink)
        {
            if (sink is null)
            {
                throw new ArgumentNullException(nameof(sink));
            }

            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            DataSinkData ds = _config.DataSinks.SingleOrDefault(e => e.Equals(sink));

            if (ds != null)
            {
                ds.IsPaused = false;
                _config.Save();
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Resumed Target", Source = sink.Name });
            }
            _logger.LogDebug("Resumed DataSink", sink);
        }

        /// <summary>
        /// Sets up a new key that can be used for encryption with the host.
        /// </summary>
        public async Task GenerateNewRSAKey()
        {
           if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }

            // true forces a new key pair, unlike the constructor's call with false. The new public
            // key is pushed to the server right away.
            string keystring = _crypto.GetPublicKey(true);

            _config.AddPublicKey(keystring);
            _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Generated new RSA key" });
            _logger.LogDebug("Generated new RSA key");

            await UpdateAddinData(_config.Addin.ToParameters()).ConfigureAwait(false);
        } 

        public async Task SetEndToEndEnabled(bool enable)
        {
            if (_config.IsLocked)
            {
                _logger.LogInformation(_lockedConfigMessage);
                return;
            }
            // The option is saved only at the end, after the server update. If the send throws,
            // the flag is changed in memory only.
            _config.Options.EndToEndEnabled = enable;

            if(enable)
            {
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Enabled End To End encryption" });
                _logger.LogDebug("Enabled End To End encryption");

                await GenerateNewRSAKey().ConfigureAwait(false);
            }
            else
            {
                //Clear the public key
                _config.Addin.PublicKey = string.Empty;
                // The timestamp is refreshed on clearing, so the server also sees the removal as a
                // key change.
                _config.Addin.PublicKeyTimestamp = DateTime.UtcNow;
                _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Disabled End To End encryption" });
                _logger.LogDebug("Disabled End To End encryption");
                //Call update data to update the DBIntegrator
                await UpdateAddinData(_config.Addin.ToParameters()).ConfigureAwait(false);
            }
            _config.Save();
        }

    }
}
