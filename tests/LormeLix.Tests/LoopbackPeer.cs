/*
 * Listens on a loopback port that the OS picks, accepts one connection and exchanges newline-ended
 * UTF-8 lines on it. Build it, give Port to the client, then await AcceptAsync before any read or
 * write, because the reader and writer exist only after that.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace LormeLix.Tests
{
    /// <summary>
    /// The display's end of the line protocol on a free loopback port.
    /// </summary>
    public sealed class LoopbackPeer : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private TcpClient _client;
        private StreamReader _reader;
        private StreamWriter _writer;

        public LoopbackPeer()
        {
            // Listening starts here, so Port is valid and a client can connect and wait in the
            // queue before AcceptAsync runs.
            _listener.Start();
        }

        /// <summary>
        /// The listener binds to port 0, so the real port can only be read from LocalEndpoint after
        /// Start.
        /// </summary>
        public ushort Port => (ushort)((IPEndPoint)_listener.LocalEndpoint).Port;

        public async Task AcceptAsync()
        {
            // The five-second limit makes a client that never connects fail the test instead of
            // hanging it.
            _client = await _listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            _reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
            // UTF8Encoding(false) writes no byte-order mark in front of the first line. AutoFlush
            // puts each line on the wire at once, and NewLine ends each line with a single LF on
            // any platform.
            _writer = new StreamWriter(_client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
        }

        public Task<string> ReadLineAsync()
        {
            // This returns null once the client has closed its end.
            return _reader.ReadLineAsync().WaitAsync(TimeSpan.FromSeconds(10));
        }

        public Task WriteLineAsync(string line)
        {
            return _writer.WriteLineAsync(line);
        }

        /// <summary>
        /// Drops the connection with a reset instead of an orderly close.
        /// </summary>
        public void Reset()
        {
            // Lingering on with a zero timeout makes Close send a reset and drop any data not yet
            // sent.
            _client.LingerState = new LingerOption(true, 0);
            _client.Close();
        }

        public void Dispose()
        {
            // _client stays null if AcceptAsync never ran.
            _client?.Dispose();
            _listener.Stop();
        }
    }
}
