// Stands in for the Zeroconf package's ZeroconfHost (the package is not served here),
// written on Makaretu.Dns.Multicast.
using System.Collections.Generic;
using System.Linq;

namespace Zeroconf
{
    internal class ZeroconfHost : IZeroconfHost
    {
        public ZeroconfHost(string displayName, string ipAddress, IService service)
        {
            DisplayName = displayName;
            IPAddress = ipAddress;
            Services = new Dictionary<string, IService> { [service.Name] = service };
        }

        public string DisplayName { get; }

        public string IPAddress { get; }

        public IReadOnlyDictionary<string, IService> Services { get; }

        public override string ToString()
        {
            return $"{DisplayName} ({IPAddress}): " + string.Join(", ", Services.Values.Select(s => $"{s.Name}:{s.Port}"));
        }
    }
}
