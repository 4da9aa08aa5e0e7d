using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DBWedgeLib.Messages
{
  /// <summary>
  /// Fallback for unknown message types; it only parses the type.
  /// </summary>
  public class NoOperationMessage : IMessage
  {
    public IEnumerable<string> Aliases => new List<string>();

    public async Task Handle(string data)
    {
      var message = new { type = "", data = "" };
      var obj = JsonConvert.DeserializeAnonymousType(data, message);
      var errorMessage = $"Operation failed. Unknown message type '{obj.type}'";

      await Task.CompletedTask.ConfigureAwait(false);
    }
  }
}
