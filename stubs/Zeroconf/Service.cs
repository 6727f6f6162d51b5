// Stands in for the Zeroconf package's Service (the package is not served here),
// written on Makaretu.Dns.Multicast.
namespace Zeroconf
{
    internal class Service : IService
    {
        public Service(string name, int port)
        {
            Name = name;
            Port = port;
        }

        public string Name { get; }

        public int Port { get; }
    }
}
