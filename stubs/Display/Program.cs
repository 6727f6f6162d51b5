// A plain stand-in for the display the LormeLix client connects to. It advertises itself over
// mDNS, speaks the client's line protocol on the host port (approving every request; it has no
// screen, so nothing is shown and screenshots come back without a url) and answers the client's
// network test over TCP, UDP and mDNS. At start it prints the pairing code of each of its IPv4
// addresses, as a display shows it on screen. Every line it receives is printed to the console.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Display
{
    public static class Program
    {
        // These match src/Config.cs.
        private const ushort hostPort = 52000;
        private const string socketHi = "hi";
        private const string socketAck = "ack";
        private const string lormelixService = "_lormelix._tcp";
        private const ushort miracastHostTcpPort = 52002;
        private const ushort miracastClientTcpPort = 52003;
        private const string miracastTestService = "lormelix-test.local";
        private const int ScreenshotCallbackId = 1;

        private const string DisplayName = "LormeLix Display";
        private const int ScreenWidth = 1920;
        private const int ScreenHeight = 1080;
        /// <summary>
        /// Sent to the client in the network test; the client then sends "123" to it over UDP.
        /// </summary>
        private const ushort UdpTestPort = 52006;

        private static readonly HttpClient _http = new HttpClient();

        public static async Task Main()
        {
            foreach (IPAddress address in IPv4Addresses())
            {
                Console.WriteLine($"Pairing code of {address}: {PairingCode(address)}");
            }
            StartMdns();
            await Task.WhenAll(ServeHost(), ServeNetworkTest(), ServeUdpTest());
        }

        private static IPAddress[] IPv4Addresses()
        {
            return MulticastService.GetIPAddresses().Where(a => a.AddressFamily == AddressFamily.InterNetwork).ToArray();
        }

        /// <summary>
        /// The seven letters that the client's Util.ShortCodeToLong turns back into the address:
        /// its 32-bit value in base 26, A = 0, most significant letter first.
        /// </summary>
        private static string PairingCode(IPAddress address)
        {
            long value = 0;
            foreach (byte b in address.GetAddressBytes())
            {
                value = value * 256 + b;
            }
            char[] code = new char[7];
            for (int i = code.Length - 1; i >= 0; i--)
            {
                code[i] = (char)('A' + value % 26);
                value /= 26;
            }
            return new string(code);
        }

        /// <summary>
        /// Advertises the host port under the client's service name at the IPv4 addresses only (the
        /// client reads the first advertised address as IPv4) and answers A queries for the network
        /// test's name with them.
        /// </summary>
        private static void StartMdns()
        {
            MulticastService mdns = new MulticastService();
            ServiceDiscovery discovery = new ServiceDiscovery(mdns);
            discovery.Advertise(new ServiceProfile(DisplayName, lormelixService, hostPort, IPv4Addresses()));
            mdns.QueryReceived += (sender, e) =>
            {
                if (!e.Message.Questions.Any(q => q.Name == miracastTestService))
                {
                    return;
                }
                Message answer = e.Message.CreateResponse();
                foreach (IPAddress address in IPv4Addresses())
                {
                    answer.Answers.Add(new ARecord { Name = miracastTestService, Address = address });
                }
                mdns.SendAnswer(answer, e);
                Console.WriteLine($"[{e.RemoteEndPoint.Address}] mDNS query for {miracastTestService} answered");
            };
            mdns.Start();
            Console.WriteLine($"mDNS: advertising \"{DisplayName}\" {lormelixService} port {hostPort}");
        }

        private static async Task ServeHost()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, hostPort);
            listener.Start();
            Console.WriteLine($"Listening on port {hostPort}");
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => HandleClient(client));
            }
        }

        private static async Task HandleClient(TcpClient client)
        {
            string peer = ((IPEndPoint)client.Client.RemoteEndPoint).Address.ToString();
            Console.WriteLine($"[{peer}] connected");
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, new UTF8Encoding(false));
                    string clientName = "";
                    // No password is asked, which makes the client send its clientInfo.
                    Send(stream, new { type = "connectPassword", cmd = "authentication", action = false });
                    string line;
                    while ((line = await reader.ReadLineAsync()) != null)
                    {
                        if (line == socketHi)
                        {
                            SendLine(stream, socketAck);
                            continue;
                        }
                        Console.WriteLine($"[{peer}] {line}");
                        JsonObject json;
                        try
                        {
                            json = JsonNode.Parse(line) as JsonObject;
                        }
                        catch (JsonException)
                        {
                            continue;
                        }
                        switch (json?["type"]?.ToString())
                        {
                            case "clientInfo":
                                clientName = json["name"]?.ToString() ?? "";
                                Send(stream, new { type = "hostInfo", matchCode = 1, ifpName = DisplayName, screenWidth = ScreenWidth, screenHeight = ScreenHeight, clientIP = peer });
                                break;
                            case "castRequest" when json["cmd"]?.ToString() == "request":
                                Send(stream, new { type = "castRequest", cmd = "response", action = "approve" });
                                break;
                            case "hostController" when json["cmd"]?.ToString() == "transfer" && json["action"]?.ToString() == "request":
                                string name = json["name"]?.ToString() ?? clientName;
                                // Status 2, neither Accept (0) nor Consider (1): MainWindow keeps the
                                // Visible toggle of a device in those two states, so only another
                                // status lets the moderator's Visible toggle be tried.
                                var device = new { name, ip = peer, status = 2, annotation = true, touch = true, visible = true };
                                Send(stream, new { type = "hostController", cmd = "transfer", action = "approve", mode = "fullscreen", mirrorConfirm = false, connectionWindow = false, total = 1, data = new { list = new[] { device } } });
                                break;
                            case "playMedia" when (json["data"]?["list"] is JsonArray list):
                                _ = FetchMedia(peer, list);
                                break;
                            case "screenshot":
                                int callbackId = json["callbackId"] is JsonNode id ? int.Parse(id.ToString()) : ScreenshotCallbackId;
                                Send(stream, new { type = "callback", callbackId });
                                break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"[{peer}] {e.Message}");
            }
            Console.WriteLine($"[{peer}] disconnected");
        }

        /// <summary>
        /// Downloads each url of a playMedia page from the client's media server, off the read
        /// loop so heartbeats keep being answered.
        /// </summary>
        private static async Task FetchMedia(string peer, JsonArray list)
        {
            foreach (JsonNode item in list)
            {
                string url = item?["url"]?.ToString();
                try
                {
                    byte[] body = await _http.GetByteArrayAsync(url);
                    Console.WriteLine($"[{peer}] {url}: {body.Length} bytes");
                }
                catch (Exception e)
                {
                    Console.WriteLine($"[{peer}] {url}: {e.Message}");
                }
            }
        }

        private static void Send(Stream stream, object message)
        {
            SendLine(stream, JsonSerializer.Serialize(message));
        }

        /// <summary>
        /// Ends the line with "\n" alone: the client keeps a "\r" as part of the line.
        /// </summary>
        private static void SendLine(Stream stream, string line)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(line + "\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        private static async Task ServeNetworkTest()
        {
            TcpListener listener = new TcpListener(IPAddress.Any, miracastHostTcpPort);
            listener.Start();
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => AnswerNetworkTest(client));
            }
        }

        /// <summary>
        /// Reads the client's length-prefixed test string, then connects back to the client and
        /// tells it the UDP port to test.
        /// </summary>
        private static async Task AnswerNetworkTest(TcpClient client)
        {
            IPAddress peer = ((IPEndPoint)client.Client.RemoteEndPoint).Address;
            try
            {
                using (client)
                using (TcpClient back = new TcpClient())
                {
                    string text = new BinaryReader(client.GetStream(), Encoding.UTF8).ReadString();
                    Console.WriteLine($"[{peer}] network test: {text}");
                    await back.ConnectAsync(peer, miracastClientTcpPort);
                    SendLine(back.GetStream(), UdpTestPort.ToString());
                }
            }
            catch (Exception e)
            {
                Console.WriteLine($"[{peer}] network test: {e.Message}");
            }
        }

        private static async Task ServeUdpTest()
        {
            using (UdpClient udp = new UdpClient(UdpTestPort))
            {
                while (true)
                {
                    UdpReceiveResult result = await udp.ReceiveAsync();
                    string text = Encoding.UTF8.GetString(result.Buffer);
                    Console.WriteLine($"[{result.RemoteEndPoint.Address}] UDP test: {text}");
                    if (text == "123")
                    {
                        byte[] reply = Encoding.UTF8.GetBytes("456");
                        await udp.SendAsync(reply, reply.Length, result.RemoteEndPoint);
                    }
                }
            }
        }
    }
}
