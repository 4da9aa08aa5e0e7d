// Stand-in for the relay server: see Relay.cs.
namespace RelayServer
{
    internal static class Program
    {
        private static void Main(string[] args) => Relay.Create(args).Run();
    }
}
