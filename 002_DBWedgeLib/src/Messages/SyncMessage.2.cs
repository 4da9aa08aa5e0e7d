using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Models.Response;

namespace DBWedgeLib.Messages
{
  /// <summary>
  /// Adds a device from the server to the settings, replacing any matching entry.
  /// </summary>
  internal class SyncMessage : IMessage
  {
    private WedgeSettings _config;
    private ILogger<SyncMessage> _logger;
    private readonly IChangeNotifier _changeNotifier;
    public IEnumerable<string> Aliases { get { yield return "SYNC"; } }

    public SyncMessage(WedgeSettings config, ILogger<SyncMessage> logger, IChangeNotifier changeNotifier)
    {
      _config = config;
      _logger = logger;
      _changeNotifier = changeNotifier;
    }

    public async Task Handle(string data)
    {
      try
      {
        var devData = JsonConvert.DeserializeObject<DeviceDataResponse>(data);

        // Add sync user to configuration or overwrite
        var device = new DBWedgeDevice(devData.Device);

        // Remove then Add replaces the entry that equals this device without keeping its counters.
        _config.Devices.Remove(device);
        _config.Devices.Add(device);
        _config.Save();

        _changeNotifier.TriggerLogEntry(this, new LogArgs() { Message = "Syncing device: " + device.DeviceId });
        _changeNotifier.TriggerDeviceSync(this, new DeviceSyncArgs() { Action = DeviceSyncArgs.DeviceAction.Add, Device = device });
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error handling SYNC message");
        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = ex.Message });
      }

      await Task.CompletedTask.ConfigureAwait(false);
    }
  }
}
