/*
 * Runs SocketClientService against a LoopbackPeer or a closed port and checks what reaches the
 * wire and which callbacks fire. Every callback adds a tag to _events. NextEvent takes tags until
 * one matches and throws away the rest, so the order of unrelated events does not matter. As these
 * tests use it, the client sends Config.socketHi after connecting and expects Config.socketAck
 * back. With no ack, it reports an error tagged [Heartbeat].
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using WebRtc.NET.Utils;
using Xunit;

namespace LormeLix.Tests
{
    public class SocketClientServiceTests
    {
        /// <summary>
        /// Callbacks run on the client's threads while the test waits on its own thread, so a
        /// BlockingCollection passes the tags between them. xUnit creates a new class instance for
        /// each test, so the queue starts empty every time.
        /// </summary>
        private readonly BlockingCollection<string> _events = new BlockingCollection<string>();

        private SocketClientService CreateClient(string ip, ushort port)
        {
            var client = new SocketClientService(ip, port);
            client.OnConnect = (c, m) => _events.Add("connect");
            client.OnConnectFail = (c, m) => _events.Add("connectFail");
            client.OnSend = (c, m) => _events.Add("send:" + m);
            client.OnReceive = (c, m) => _events.Add("receive:" + m);
            client.OnServerDown = (c, m) => _events.Add("serverDown");
            client.OnError = (c, m) => _events.Add("error:" + m);
            return client;
        }

        private string NextEvent(Func<string, bool> match, int timeoutMs = 10000)
        {
            // Each take waits up to timeoutMs, so a run of tags that do not match can stretch the
            // total wait. Tags that do not match are removed and lost. Null means nothing arrived
            // in time.
            while (_events.TryTake(out string e, timeoutMs))
            {
                if (match(e))
                {
                    return e;
                }
            }
            return null;
        }

        [Fact]
        public async Task PairingCodeConnectsAndTheAckKeepsTheLink()
        {
            using var peer = new LoopbackPeer();
            // The code of 127.0.0.1, turned into an address as MainWindow does.
            long ipLong = Util.ShortCodeToLong("GXIQEPL");
            // The long is formatted in decimal, parsed as an address, and printed in dotted form.
            string ip = IPAddress.Parse(ipLong.ToString()).ToString();
            Assert.Equal("127.0.0.1", ip);

            var client = CreateClient(ip, peer.Port);
            // Start returns without waiting for the connection, so the peer accepts afterwards.
            client.Start();
            await peer.AcceptAsync();

            Assert.Equal(Config.socketHi, await peer.ReadLineAsync());
            await peer.WriteLineAsync(Config.socketAck);
            // The ack let the next heartbeat go out, so the link is kept.
            Assert.Equal(Config.socketHi, await peer.ReadLineAsync());
            await peer.WriteLineAsync(Config.socketAck);

            // A name of several-byte characters arrives whole although bytes are read one by one.
            await peer.WriteLineAsync("{\"type\":\"hostInfo\",\"matchCode\":1,\"ifpName\":\"會議室 1\"}");
            // The filter skips connect and send tags and waits for the received JSON line.
            Assert.Equal("receive:{\"type\":\"hostInfo\",\"matchCode\":1,\"ifpName\":\"會議室 1\"}", NextEvent(e => e.StartsWith("receive:{")));
            Assert.True(client.IsAvailable);
            // This sees only the tags still queued, since NextEvent has already removed the ones
            // it took.
            Assert.DoesNotContain(_events, e => e.StartsWith("error"));
            client.Stop();
        }

        [Fact]
        public void RefusedPortRaisesConnectFail()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            ushort port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
            // Stopping the listener frees the port, so the connection attempt finds nothing
            // listening and is refused.
            listener.Stop();

            CreateClient("127.0.0.1", port).Start();

            // Skipping "connect" means the first other tag must be the failure.
            Assert.Equal("connectFail", NextEvent(e => e != "connect"));
        }

        [Fact]
        public async Task PeerThatNeverAcksEndsInError()
        {
            using var peer = new LoopbackPeer();
            var client = CreateClient("127.0.0.1", peer.Port);
            client.Start();
            await peer.AcceptAsync();

            Assert.Equal(Config.socketHi, await peer.ReadLineAsync());
            // The peer never acks, and the test allows three heartbeat periods for the client to
            // give up.
            Assert.Equal("error:[Heartbeat]", NextEvent(e => e.StartsWith("error"), Config.heartbeatMs * 3));
        }

        [Fact]
        public async Task OrderlyCloseStopsReadingWithoutInventedLines()
        {
            using var peer = new LoopbackPeer();
            var client = CreateClient("127.0.0.1", peer.Port);
            client.Start();
            await peer.AcceptAsync();
            Assert.Equal(Config.socketHi, await peer.ReadLineAsync());
            await peer.WriteLineAsync("{}");
            Assert.Equal("receive:{}", NextEvent(e => e.StartsWith("receive:")));

            // Disposing closes the peer's socket in the orderly way, so the client reaches end of
            // stream.
            peer.Dispose();

            // No line follows the close; the missing ack then ends the link.
            Assert.Equal("error:[Heartbeat]", NextEvent(e => e.StartsWith("error") || e.StartsWith("receive:"), Config.heartbeatMs * 3));
        }

        [Fact]
        public async Task SendCutOffByAResetRaisesError()
        {
            using var peer = new LoopbackPeer();
            var client = CreateClient("127.0.0.1", peer.Port);
            client.Start();
            await peer.AcceptAsync();
            Assert.Equal(Config.socketHi, await peer.ReadLineAsync());

            // The peer reads no further, so a message this long is still being sent when it resets.
            client.Send(new string('x', 16 * 1024 * 1024), SocketClientService.InfoType.Command);
            // The half-second pause lets the large send start before the reset cuts it.
            await Task.Delay(500);
            peer.Reset();

            // The tag only has to start with [Send], and text may follow it.
            Assert.NotNull(NextEvent(e => e.StartsWith("error:[Send]")));
        }

        [Fact]
        public async Task EmptyMessageIsNotSent()
        {
            using var peer = new LoopbackPeer();
            var client = CreateClient("127.0.0.1", peer.Port);
            client.Start();
            await peer.AcceptAsync();
            Assert.Equal(Config.socketHi, await peer.ReadLineAsync());

            client.Send(string.Empty, SocketClientService.InfoType.Command);
            client.Send("{}", SocketClientService.InfoType.Command);

            // A sent empty message would arrive as an empty line before this one.
            Assert.Equal("{}", await peer.ReadLineAsync());
            // Stop ends the client's connection before the peer is disposed at the end of the
            // test.
            client.Stop();
        }
    }
}
