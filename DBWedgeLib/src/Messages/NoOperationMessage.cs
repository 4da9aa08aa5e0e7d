/*
 * Fallback for message types no handler claims: it has no aliases, so it is never chosen by type,
 * and it only parses the type and versionCode fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;


namespace DBWedgeLib.Messages
{
   public class NoOperationMessage : IMessage
   {
      public IEnumerable<string> Aliases => Enumerable.Empty<string>();

      public async Task Handle(string data)
      {
         var parameters                  = JsonConvert.DeserializeAnonymousType(data, new { type = "", versionCode = "" });

         string message = "Operation failed. Unknown message type '" + parameters.type + "'";

         await Task.CompletedTask.ConfigureAwait(false);
      }
   }
}
