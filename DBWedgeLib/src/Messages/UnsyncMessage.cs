/*
 * Removes a device after a REMOVESYNC message: every stored device equal to the one in the message
 * is dropped. Settings are saved and a Remove device-sync event is raised only when at least one
 * entry was removed. Errors are logged and raised as error log entries rather than thrown.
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
   internal class UnsyncMessage : IMessage
   {
      private              WedgeSettings          _config;
      private              ILogger<UnsyncMessage> _logger;
      private              IChangeNotifier        _changeNotifier;

      public UnsyncMessage(WedgeSettings config, ILogger<UnsyncMessage> logger, IChangeNotifier changeNotifier)
      {
         _config         = config;
         _logger         = logger;
         _changeNotifier = changeNotifier;
      }
      public IEnumerable<string> Aliases
      {
         get { yield return "REMOVESYNC"; }
      }

      public async Task Handle(string data)
      {
         try
         {
            var messageData = JsonConvert.DeserializeObject<DeviceDataResponse>(data);

            // RemoveAll drops every equal entry, not just the first. A device that was not stored
            // leaves the settings unsaved and raises no event.
            var numRemoved = _config.Devices.RemoveAll(x => messageData.Device.Equals(x));
            if (numRemoved > 0)
            {
               _config.Save();
               _changeNotifier.TriggerDeviceSync(this, new DeviceSyncArgs { Action = DeviceSyncArgs.DeviceAction.Remove, Device = messageData.Device });
            }
         }
         catch (Exception ex)
         {
            _logger.LogError(ex, "Error handling UNSYNC message");
            _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = ex.Message });
         }

         await Task.CompletedTask.ConfigureAwait(false);
      }
   }
}
