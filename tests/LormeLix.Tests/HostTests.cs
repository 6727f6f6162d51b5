using System.Collections.ObjectModel;
using Xunit;

namespace LormeLix.Tests
{
    public class HostTests
    {
        [Fact]
        public void RemovalWithAFreshHostRemovesTheListedOne()
        {
            // ServiceManager removes a vanished display with a Host built anew from the event.
            var hosts = new ObservableCollection<Host> { new Host { Name = "Room 1", IPv4 = "10.0.0.2", Port = 52000 } };

            Assert.True(hosts.Remove(new Host { IPv4 = "10.0.0.2" }));
            Assert.Empty(hosts);
        }
    }
}
