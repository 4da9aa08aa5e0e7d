using DBWedgeLib.Infrastructure;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharedCore.Models.Response;

namespace DBWedgeLib.Messages
{
  /// <summary>
  /// Replaces the shown info messages with those received from the server.
  /// </summary>
  internal class InfoMessagesMessage : IMessage
  {
    private ILogger<InfoMessagesMessage> _logger;
    private readonly IChangeNotifier _changeNotifier;

    public IEnumerable<string> Aliases { get { yield return "INFOMESSAGES"; } }

    public InfoMessagesMessage(ILogger<InfoMessagesMessage> logger, IChangeNotifier changeNotifier)
    {
      _logger = logger;
      _changeNotifier = changeNotifier;
    }

    public async Task Handle(string data)
    {
      try
      {
        _logger.LogDebug("Handling InfoMessages");

        var res = JsonConvert.DeserializeObject<InfoMessageResponse>(data);

        // No list at all is passed on as null, which clears the messages.
        if (res.Messages == null)
        {
          _logger.LogInformation("Received info messages - Count: {Count}", 0);
          _changeNotifier.SetInfoMessages(null);
        }
        else
        {
          _logger.LogInformation("Received info messages - Count: {Count}", res.Messages.Length);
          _changeNotifier.SetInfoMessages(res.Messages.ToList());
        }
      }
      catch (Exception ex)
      {
        _logger.LogError(ex, "Error handling INFOMESSAGES message");
        _changeNotifier.TriggerErrorLogEntry(this, new LogArgs() { Message = ex.Message });
      }

      await Task.CompletedTask.ConfigureAwait(false);
    }
  }
}
