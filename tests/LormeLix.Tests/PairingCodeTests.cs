/*
 * Checks Util.ShortCodeToLong, which turns a seven-letter pairing code into a number that
 * IPAddress.Parse accepts as an address.
 */
using System.Net;
using WebRtc.NET.Utils;
using Xunit;

namespace LormeLix.Tests
{
    public class PairingCodeTests
    {
        [Fact]
        public void CaseDoesNotMatter()
        {
            Assert.Equal(Util.ShortCodeToLong("GXIQEPL"), Util.ShortCodeToLong("gxIqePl"));
        }

        [Fact]
        public void SevenLettersReachEveryAddress()
        {
            // IPAddress.Parse reads a single decimal number as a whole address. This shows that
            // the codes cover the full range from lowest to highest.
            Assert.Equal("0.0.0.0", IPAddress.Parse(Util.ShortCodeToLong("AAAAAAA").ToString()).ToString());
            Assert.Equal("255.255.255.255", IPAddress.Parse(Util.ShortCodeToLong("NXMRLXV").ToString()).ToString());
        }
    }
}
