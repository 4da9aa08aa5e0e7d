/*
 * Handles pairing-code messages: it reads the code and timeout from the JSON, logs whether pairing
 * started or ended, and passes both on as a pairing-code event through the shared change notifier.
 * A null code means pairing has ended, and that null is still passed on with the timeout, so
 * listeners can clear a code they are showing. Parse or notifier failures are logged and raised as
 * error log entries instead of being thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DBWedgeLib.Infrastructure;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using SharedCore.Models.Response;


namespace DBWedgeLib.Messages
{
   internal class IdMessage : IMessage
   {
      private              ILogger<IdMessage>   _logger;
      private              IChangeNotifier      _changeNotifier;
      public IEnumerable<string> Aliases { get { yield return "ID"; } }

      public IdMessage(ILogger<IdMessage> logger, IChangeNotifier changeNotifier)
      {
         _logger         = logger;
         _changeNotifier = changeNotifier;
      }

      public async Task Handle(string data)
      {
         try
         {
            var parameters = JsonConvert.DeserializeObject<GetIdResponse>(data);
            _logger.LogInformation("Received pairing code: {ID},  {Timeout}", parameters.Data, parameters.Timeout);
            // A code starts pairing; a missing code marks the end of the pairing period.
            if (parameters.Data != null)
            {
               _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Pairing started - Id " + parameters.Data });
            }
            else
            {
               _changeNotifier.TriggerLogEntry(this, new LogArgs { Message = "Pairing ended" });
            }
            _changeNotifier.TriggerPairingCode(this, new PairingCodeArgs { PairingCode = parameters.Data, Timeout = parameters.Timeout});
         } catch (Exception ex)
         {
            _logger.LogError(ex, "Error handling ID message");
            _changeNotifier.TriggerErrorLogEntry(this, new LogArgs { Message = ex.Message });
         }

         await Task.CompletedTask.ConfigureAwait(false);
      }
   }
}
