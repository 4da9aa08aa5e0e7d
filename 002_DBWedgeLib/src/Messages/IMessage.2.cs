using System.Collections.Generic;
using System.Threading.Tasks;

namespace DBWedgeLib.Messages
{
    /// <summary>
    /// Handler for one server message type, matched by any of its aliases.
    /// </summary>
    public interface IMessage
    {
        IEnumerable<string> Aliases { get; }
        /// <summary>
        /// Receives the raw message payload as a string.
        /// </summary>
        Task Handle(string data);
    }
}
