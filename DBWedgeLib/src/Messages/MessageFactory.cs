/*
 * Sends a raw JSON message to the registered handler whose aliases contain the message's type, and
 * falls back to a handler that does nothing when none matches. It can also list every concrete
 * IMessage type found in the loaded assemblies.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SharedCore.Models.Parameters;
using SharedCore.Models.Response;


namespace DBWedgeLib.Messages
{
   public class MessageFactory
   {
      private readonly IEnumerable<IMessage> _messages;

      public MessageFactory(IEnumerable<IMessage> messages) => _messages = messages;

      public void HandleMessage(string jsonData)
      {
         // Only the type is needed here; the chosen handler parses the full JSON again.
         // SingleOrDefault throws if two handlers share an alias.
         var messageParameters = JsonConvert.DeserializeObject<ApiParameters>(jsonData);

         (_messages
            .SingleOrDefault(msg => msg.Aliases.Contains(messageParameters.Type))
            ?? new NoOperationMessage())
            .Handle(jsonData);
      }

      public static IEnumerable<Type> GetAllMessageTypes()
      {
         var baseType = typeof(IMessage);
         return AppDomain.CurrentDomain.GetAssemblies()
                         .SelectMany(s => s.GetTypes())
                         .Where(p => baseType.IsAssignableFrom(p) && !p.IsInterface);
      }
   }
}
