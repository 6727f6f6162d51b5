/*
 * Runs a connectivity test toward a host IP typed by the user, marking each step "O", "X" or "-"
 * in its own text block. After a local IPv4 address is found, it starts a TCP listener on it,
 * sends a TCP message to the host, then sends an mDNS query for the test service name. Each
 * connection the listener accepts is read as a port number, and UdpTest then sends a datagram to
 * the host on that port and waits for a fixed reply. The listener and multicast service are
 * created on the first test, reused on later clicks and shut down when the window closes.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using WebRtc.NET.Utils;
using Makaretu.Dns;

namespace LormeLix.View
{
    /// <summary>
    /// MiracastDialog.xaml 的互動邏輯
    /// </summary>
    public partial class MiracastDialog : Window
    {
        /// <summary>
        /// Set by Ipv4Test and used as the listener's bind address, so Ipv4Test must succeed before
        /// TcpReceive runs.
        /// </summary>
        private IPAddress _ip;
        private TcpListener _listener;
        private MulticastService _mdns;

        /// <summary>
        /// Keeps the accept loop running; Window_Closed clears it.
        /// </summary>
        private bool _isReceive;

        public MiracastDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks "O" and returns true when GetPhysicalIPAddress finds an address; its exception for
        /// no adapter is logged and marked "X".
        /// </summary>
        private bool Ipv4Test()
        {
            try
            {
                _ip = GetPhysicalIPAddress();
                TB_Ipv4.Text = "O";

                return true;
            }
            catch (Exception exp)
            {
                Log.srvlog.Error(exp.Message);
                TB_Ipv4.Text = "X";
                return false;
            }
        }

        private async Task TcpSend()
        {
            try
            {
                using (TcpClient client = new TcpClient())
                {
                    // A refused or unreachable host throws here, and the catch marks the step "X".
                    await client.ConnectAsync(TextBoxIP.Text, Config.miracastHostTcpPort);

                    if (client.Connected)
                    {
                        TB_TcpSend.Text = "O";
                    }
                    else
                    {
                        TB_TcpSend.Text = "X";
                    }

                    // BinaryWriter.Write(string) sends a length prefix before the UTF-8 bytes.
                    BinaryWriter stream = new BinaryWriter(client.GetStream(), Encoding.UTF8);
                    stream.Write("0AMiracastTest");
                }
            }
            catch (Exception exp)
            {
                Log.srvlog.Error(exp.Message);
                TB_TcpSend.Text = "X";
                return;
            }
        }

        /// <summary>
        /// Called without await so the accept loop runs alongside TcpSend and later tests.
        /// </summary>
        private async void TcpReceive()
        {
            try
            {
                // The listener is created only on the first test; later clicks skip this block and
                // the existing loop keeps accepting.
                if (_listener == null)
                {
                    _listener = new TcpListener(_ip, Config.miracastClientTcpPort);
                    _listener.Start();

                    _isReceive = true;

                    while (_isReceive)
                    {
                        // After Window_Closed stops the listener, this await throws, and the catch
                        // logs it and ends the loop.
                        TcpClient tcpClient = await _listener.AcceptTcpClientAsync();
                        if (tcpClient.Connected)
                        {
                            TB_TcpReceive.Text = "O";

                            NetworkStream stream = tcpClient.GetStream();
                            Byte[] bytes = new Byte[tcpClient.ReceiveBufferSize];
                            await stream.ReadAsync(bytes, 0, bytes.Length);
                            // Only the text before the first newline is kept as the port; for
                            // example "5000\n" gives port 5000.
                            string[] args = Encoding.UTF8.GetString(bytes).Split('\n');
                            string message = args.First();
                            Log.srvlog.Debug("TCP Test Socket Receive: " + message);
                            int port = -1;
                            // A reply that is not a number leaves port at -1, which UdpTest
                            // reports as a failure.
                            if (!int.TryParse(message, out port))
                            {
                                port = -1;
                            }

                            UdpTest(port);
                        }
                        tcpClient.Close();
                    }
                }
            }
            catch(Exception exp)
            {
                Log.srvlog.Error(exp.Message);
                TB_TcpReceive.Text = "X";
            }
        }
        
        private IPAddress GetPhysicalIPAddress()
        {
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                var gateway = ni.GetIPProperties().GatewayAddresses.FirstOrDefault();
                if (gateway != null && !gateway.Address.ToString().Equals("0.0.0.0")) {
                    if (ni.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || ni.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                    {
                        foreach (UnicastIPAddressInformation unicastAddress in ni.GetIPProperties().UnicastAddresses)
                        {
                            if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                            {
                                return unicastAddress.Address;
                            }
                        }
                    }
                }
            }
            throw new Exception("No network adapters with an IPv4 address in the system!");
        }

        /// <summary>
        /// On the first call a multicast service is created and started, and the query is sent each
        /// time a network interface is discovered. Later calls send the query straight away.
        /// </summary>
        private void MdnsBroadcast()
        { 
            var query = new Message();
            query.Questions.Add(new Question
            {
                Name = Config.miracastTestService,
                Type = DnsType.ANY,
                Class = DnsClass.IN
            });
            
            if (_mdns == null)
            {
                _mdns = new MulticastService();
                _mdns.UseIpv6 = false;
                _mdns.NetworkInterfaceDiscovered += (object o, NetworkInterfaceEventArgs e) =>
                {
                    _mdns.SendQuery(query);
                };

                _mdns.AnswerReceived += (object o, MessageEventArgs e) =>
                {
                    Console.WriteLine($"[{nameof(MulticastService.AnswerReceived)}] {e.Message}");
                    // Any answer naming the test service marks mDNS "O", and the update is
                    // marshalled to the UI thread through the dispatcher.
                    if (e.Message.Answers.Where(ans => ans.Name == Config.miracastTestService).Count() > 0)
                    {
                        Application.Current.Dispatcher.Invoke(delegate {
                            TB_Mdns.Text = "O";
                        });
                    }
                };
                _mdns.Start();
            }
            else
            {
                _mdns.SendQuery(query);
            }
        }

        /// <summary>
        /// Port -1 is the marker TcpReceive uses for an unreadable port.
        /// </summary>
        private async void UdpTest(int port)
        {
            if (port == -1)
            {
                Log.srvlog.Error("Parse UDP port fail.");
                TB_Udp.Text = "X";
                return;
            }
            using (UdpClient client = new UdpClient())
            {
                try
                {
                    client.Connect(TextBoxIP.Text, port);
                    Byte[] sendBytes = Encoding.UTF8.GetBytes("123");
                    client.Send(sendBytes, sendBytes.Length);

                    // If the host does not reply in time, the UDP step is marked "X".
                    UdpReceiveResult result = await client.ReceiveAsync(new CancellationTokenSource(Config.miracastUdpTimeout).Token);

                    // Only the exact reply "456" passes; any other payload, or the timeout
                    // cancelling the receive and landing in the catch, marks "X".
                    if (Encoding.UTF8.GetString(result.Buffer) == "456")
                    {
                        TB_Udp.Text = "O";
                    }
                    else
                    {
                        TB_Udp.Text = "X";
                    }
                    client.Close();
                }
                catch (Exception exp)
                {
                    Log.srvlog.Error(exp.Message);
                    TB_Udp.Text = "X";
                    return;
                }
            }
        }
        
        /// <summary>
        /// All marks reset to "-" first, so a step that is never reached stays "-" rather than
        /// keeping an old result.
        /// </summary>
        private async void ButtonTest_Click(object sender, RoutedEventArgs e)
        {
            TB_Ipv4.Text = "-";
            TB_TcpSend.Text = "-";
            TB_TcpReceive.Text = "-";
            TB_Mdns.Text = "-";
            TB_Udp.Text = "-";

            // TCP receive, TCP send and mDNS run only when a local IPv4 address was found; the UDP
            // step is started from TcpReceive.
            if (Ipv4Test())
            {
                TcpReceive();
                await TcpSend();
                MdnsBroadcast();
            }
        }

        private void TextBoxIP_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ButtonTest.IsEnabled = IPAddress.TryParse(TextBoxIP.Text, out _) && TextBoxIP.Text.Split('.').Count() == 4;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Clearing the flag, stopping the listener and disposing the multicast service end the
            // background work started by a test.
            _isReceive = false;
            _listener?.Stop();
            _mdns?.Dispose();
        }
    }
}
