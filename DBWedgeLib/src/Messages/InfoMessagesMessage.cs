/*
 * Takes the info messages sent with an INFOMESSAGES message and hands them to the change notifier
 * as a list, replacing whatever was set before. When the JSON has no messages array, null is
 * passed on and a count of zero is logged. Parse or notifier errors are caught, logged and raised
 * as error log entries, so the caller never sees an exception from this handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DBWedgeLib.Infrastructure;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedCore.Models.Response;


namespace DBWedgeLib.Messages
{
   internal class InfoMessagesMessage : IMessage
   {
      private              ILogger<InfoMessagesMessage>   _logger;
      private              IChangeNotifier                _changeNotifier;
      public IEnumerable<string> Aliases { get { yield return "INFOMESSAGES"; } }

      public InfoMessagesMessage(ILogger<InfoMessagesMessage> logger, IChangeNotifier changeNotifier)
      {
         _logger         = logger;
         _changeNotifier = changeNotifier;
      }

      public async Task Handle(string data)
      {
         try
         {
            _logger.LogDebug("Handling InfoMessages");
            var parameters = JsonConvert.DeserializeObject<InfoMessageResponse>(data);
            // Null is forwarded as it is, not turned into an empty list, so SetInfoMessages must
            // cope with null.
            if (parameters.Messages == null) {
               _logger.LogInformation("Received info messages - Count: {Count}", 0);
               _changeNotifier.SetInfoMessages(null);
            } else { 
               _logger.LogInformation("Received info messages - Count: {Count}", parameters.Messages.Length);
               _changeNotifier.SetInfoMessages(parameters.Messages.ToList());
            }
         } catch (Exception ex)
         {
            _logger.LogError(ex, "Error handling INFOMESSAGES message");
            _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = ex.Message });
         }

         await Task.CompletedTask.ConfigureAwait(false);
      }
   }
}
