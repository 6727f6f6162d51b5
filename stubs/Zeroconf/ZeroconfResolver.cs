// Stands in for the Zeroconf package's ZeroconfResolver (the package is not served here),
// written on Makaretu.Dns.Multicast: it sends mDNS PTR queries and reads the answers that
// come back during the scan window.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    public static class ZeroconfResolver
    {
        private static readonly TimeSpan DefaultScanTime = TimeSpan.FromSeconds(2);

        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime = default, int retries = 2, int retryDelayInMilliseconds = 2000, CancellationToken cancellationToken = default)
        {
            var serviceName = new DomainName(protocol.TrimEnd('.'));
            var records = (await QueryAsync(serviceName, scanTime, retries, retryDelayInMilliseconds, cancellationToken))
                .Select(r => r.Record).ToList();
            var hosts = new Dictionary<string, IZeroconfHost>();
            foreach (var ptr in records.OfType<PTRRecord>().Where(r => r.Name == serviceName))
            {
                var srv = records.OfType<SRVRecord>().FirstOrDefault(r => r.Name == ptr.DomainName);
                var address = srv == null ? null : records.OfType<ARecord>().FirstOrDefault(r => r.Name == srv.Target)?.Address.ToString();
                if (address != null && !hosts.ContainsKey(address))
                {
                    hosts[address] = new ZeroconfHost(ptr.DomainName.Labels[0], address, new Service(protocol, srv.Port));
                }
            }
            return hosts.Values.ToList();
        }

        public static async Task<ILookup<string, string>> BrowseDomainsAsync(TimeSpan scanTime = default, int retries = 2, int retryDelayInMilliseconds = 2000, CancellationToken cancellationToken = default)
        {
            var records = await QueryAsync(ServiceDiscovery.ServiceName, scanTime, retries, retryDelayInMilliseconds, cancellationToken);
            return records
                .Where(r => r.Record is PTRRecord && r.Record.Name == ServiceDiscovery.ServiceName)
                .Select(r => (Type: ((PTRRecord)r.Record).DomainName + ".", From: r.From.ToString()))
                .Distinct()
                .ToLookup(r => r.Type, r => r.From);
        }

        /// <summary>
        /// Asks for the PTR records of <paramref name="name"/> and returns every record (answers and
        /// additional records) heard during the scan window, with the address it came from. Tries again
        /// while no PTR record of that name was heard.
        /// </summary>
        private static async Task<List<(ResourceRecord Record, IPAddress From)>> QueryAsync(DomainName name, TimeSpan scanTime, int retries, int retryDelayInMilliseconds, CancellationToken cancellationToken)
        {
            for (int attempt = 0; ; attempt++)
            {
                var records = new List<(ResourceRecord Record, IPAddress From)>();
                using (var mdns = new MulticastService { UseIpv6 = false })
                {
                    mdns.AnswerReceived += (sender, e) =>
                    {
                        lock (records)
                        {
                            records.AddRange(e.Message.Answers.Concat(e.Message.AdditionalRecords).Select(r => (r, e.RemoteEndPoint.Address)));
                        }
                    };
                    mdns.Start();
                    mdns.SendQuery(name, type: DnsType.PTR);
                    await Task.Delay(scanTime == TimeSpan.Zero ? DefaultScanTime : scanTime, cancellationToken);
                }
                lock (records)
                {
                    if (attempt >= retries || records.Any(r => r.Record is PTRRecord && r.Record.Name == name))
                    {
                        return records.ToList();
                    }
                }
                await Task.Delay(retryDelayInMilliseconds, cancellationToken);
            }
        }
    }
}
