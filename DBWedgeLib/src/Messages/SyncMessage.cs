/*
 * Adds or refreshes a paired device. The device in the message is wrapped in a DBWedgeDevice, an
 * equal stored entry is replaced by it, and the settings are saved. A log entry and an Add
 * device-sync event are then raised. Errors are logged and raised as error log entries rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DBWedgeLib.Infrastructure;
using DBWedgeLib.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedCore.Models.Response;


namespace DBWedgeLib.Messages
{
   internal class SyncMessage : IMessage
   {
      private              WedgeSettings      _config;
      private              ILogger<SyncMessage>   _logger;
      private              IChangeNotifier    _changeNotifier;

      public SyncMessage(WedgeSettings config, ILogger<SyncMessage> logger, IChangeNotifier changeNotifier)
      {
         _config         = config;
         _logger         = logger;
         _changeNotifier = changeNotifier;
      }

      public IEnumerable<string> Aliases { get { yield return "SYNC"; } }

      public async Task Handle(string data)
      {
         try
         {
            var device = JsonConvert.DeserializeObject<DeviceDataResponse>(data).Device;
            var stored = _config.Devices.Find(d => d.Equals(device));
            var syncedDevice = stored == null ? new DBWedgeDevice(device)
                  : new DBWedgeDevice(device, stored.TotalReceived, stored.LastReceived) { IsPaused = stored.IsPaused, Encrypted = stored.Encrypted };
            // Remove drops the first entry that compares equal, and Add appends the newly built
            // one, so a known device ends up once, at the end of the list, with the message's data
            // and the stored counters and pause flag.
            _config.Devices.Remove(syncedDevice);
            _config.Devices.Add(syncedDevice);
            _config.Save();
            _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Syncing device: " + syncedDevice.DeviceId });
            _changeNotifier.TriggerDeviceSync(this, new DeviceSyncArgs { Action = DeviceSyncArgs.DeviceAction.Add, Device = syncedDevice });
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, "Error handling SYNC message");
            _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = ex.Message });
         }

         await Task.CompletedTask.ConfigureAwait(false);
      }
   }
}
