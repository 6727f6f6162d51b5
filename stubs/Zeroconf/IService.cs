// Stands in for the Zeroconf package's IService (the package is not served here),
// written on Makaretu.Dns.Multicast.
namespace Zeroconf
{
    public interface IService
    {
        string Name { get; }

        int Port { get; }
    }
}
