using DBWedgeLib.Infrastructure;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using SharedCore.Models.Response;

namespace DBWedgeLib.Messages
{
  /// <summary>
  /// Handles pairing codes from the server, where a null code means pairing has ended.
  /// </summary>
  internal class IdMessage : IMessage
  {
    private ILogger<IdMessage> _logger;
    private readonly IChangeNotifier _changeNotifier;

    public IEnumerable<string> Aliases { get { yield return "ID"; } }

    public IdMessage(ILogger<IdMessage> logger, IChangeNotifier changeNotifier)
    {
      _logger = logger;
      _changeNotifier = changeNotifier;
    }

    public async Task Handle(string data)
    {
      try
      {
        var res = JsonConvert.DeserializeObject<GetIdResponse>(data);

        _logger.LogInformation("Received pairing code: {ID},  {Timeout}", res.Data, res.Timeout);

        // Trigger change event for UI first, so the form can be closed
        if (res.Data != null)
        {
          // ID received
          _changeNotifier.TriggerLogEntry(this, new LogArgs() { Message = "Pairing started - Id " + res.Data });
        }
        else
        {
          // Pairing complete
          _changeNotifier.TriggerLogEntry(this, new LogArgs() { Message = "Pairing ended" });
        }

        // Still raised when Data is null, so the UI also learns that pairing ended.
        _changeNotifier.TriggerPairingCode(this, new PairingCodeArgs() { PairingCode = res.Data, Timeout = res.Timeout });
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error handling ID message");
        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = ex.Message });
      }

      await Task.CompletedTask.ConfigureAwait(false);
    }
  }
}
