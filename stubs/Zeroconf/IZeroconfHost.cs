// Stands in for the Zeroconf package's IZeroconfHost (the package is not served here),
// written on Makaretu.Dns.Multicast.
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }

        string IPAddress { get; }

        IReadOnlyDictionary<string, IService> Services { get; }
    }
}
