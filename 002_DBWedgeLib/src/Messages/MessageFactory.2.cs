using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SharedCore.Models.Parameters;

namespace DBWedgeLib.Messages
{
  /// <summary>
  /// Sends each received JSON message to the handler whose aliases contain its type.
  /// </summary>
  public class MessageFactory
  {
    private readonly IEnumerable<IMessage> _messages;

    public MessageFactory(IEnumerable<IMessage> messages)
    {
      _messages = messages;
    }

    public void HandleMessage(string jsonData)
    {
      var baseApiData = JsonConvert.DeserializeObject<ApiParameters>(jsonData);
      // Throws if two handlers claim the same type; unknown types go to a handler that does
      // nothing.
      var message = _messages.SingleOrDefault(msg => msg.Aliases.Contains(baseApiData.Type)) ?? new NoOperationMessage();
      message.Handle(jsonData);
    }

    /// <summary>
    /// Scans every loaded assembly for concrete IMessage implementations.
    /// </summary>
    public static IEnumerable<Type> GetAllMessageTypes()
    {
      var baseType = typeof(IMessage);
      return AppDomain.CurrentDomain.GetAssemblies()
          .SelectMany(s => s.GetTypes())
          .Where(p => baseType.IsAssignableFrom(p) && !p.IsInterface);
    }
  }
}
