/*
 * Contract for a handler that answers to several alias names and handles raw string data.
 */
using System.Threading.Tasks;
using SharedCore.Models.Parameters;

namespace DBWedgeLib.Messages
{
    public interface IMessage
    {
        System.Collections.Generic.IEnumerable<string> Aliases { get; }

        Task Handle(string data);
    }
}
