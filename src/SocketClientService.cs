/*
 * Provides a TCP client that connects asynchronously and exchanges UTF-8 text lines ended by a
 * newline. It reports each outcome through delegate fields, which are invoked without null checks,
 * so the owner must assign them before Start. Start begins the connect; ConnectCallBack then
 * starts the receive chain and the heartbeat loop. ReceiveCallback reads one byte per call, builds
 * lines and sets receiveAck when the acknowledgment line arrives. Heartbeat sends a greeting each
 * period and stops, reporting an error, once a period passes without an acknowledgment. Closing,
 * set by Stop, silences that error and makes a late connect close the socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using WebRtc.NET.Utils;

namespace LormeLix
{
    public delegate void SocketClientServiceCallback(SocketClientService context, object message);

    public class SocketClientService
    {
        public readonly string hostIP;
        public readonly int hostPort;
        public Guid ID { get; }
        public bool Closing { get; set; } = false;
        /// <summary>
        /// True only while a socket exists, Stop has not been called and the socket reports itself
        /// connected; the WebRTC signaling checks it before sending.
        /// </summary>
        public bool IsAvailable { get { return clientSocket != null && !Closing && clientSocket.Connected; } }
        private Socket clientSocket;
        public SocketClientServiceCallback OnConnect;
        public SocketClientServiceCallback OnConnectFail;
        public SocketClientServiceCallback OnSend;
        public SocketClientServiceCallback OnReceive;
        public SocketClientServiceCallback OnServerDown;
        public SocketClientServiceCallback OnError;
        /// <summary>
        /// Starts true so the first heartbeat pass runs; ReceiveCallback sets it back to true each
        /// time the acknowledgment line arrives, and Heartbeat clears it at the start of each
        /// period.
        /// </summary>
        private bool receiveAck = true;
        /// <summary>
        /// Winsock error codes, compared against SocketException.ErrorCode to choose a friendlier
        /// callback and message.
        /// </summary>
        private readonly int errorCodeWSAECONNRESET = 10054; //Connection reset by peer.
        private readonly int errorCodeWSAECONNREFUSED = 10061; //Connection refused.

        public SocketClientService(string ip, ushort port)
        {
            hostIP = ip;
            hostPort = port;
            ID = Guid.NewGuid();
        }

        public void Start()
        {
            try
            {
                // IPAddress.Parse accepts only a literal address and throws FormatException for a
                // host name; InterNetwork limits the socket to IPv4.
                IPEndPoint remoteIpEndPoint = new IPEndPoint(IPAddress.Parse(hostIP), hostPort);

                clientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                clientSocket.BeginConnect(remoteIpEndPoint, new AsyncCallback(ConnectCallBack), clientSocket);           
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void Stop()
        {
            try
            {
                Log.srvlog.Info("Stop socket by user.");
                // Closing is set before the socket is shut down, so the heartbeat exit and a
                // still-pending connect callback treat the loss as intended.
                Closing = true;
                clientSocket.Shutdown(SocketShutdown.Both);
                clientSocket.Close();
            }
            catch (Exception e)
            {
                // Shutdown throws on a socket that never connected, and clientSocket is null if
                // Start never ran; either failure is reported through OnError with a tag.
                OnError(this, "[Stop]" + e.Message);
            }

        }

        private void ConnectCallBack(IAsyncResult iar)
        {
            Socket server = (Socket)iar.AsyncState;
            try
            {
                server.EndConnect(iar);
                // If Stop ran while the connect was pending, the new connection is closed at once
                // and neither OnConnect nor the loops start.
                if (Closing)
                {
                    clientSocket.Shutdown(SocketShutdown.Both);
                    clientSocket.Close();
                    return;
                }
                OnConnect(this, "Server Host Connected.");
                // Receiving is armed before the heartbeat sends, so the reply to the first
                // greeting can be read.
                Receive();
                Heartbeat();
            }
            catch (SocketException e)
            {
                // 10061 (connection refused) gets a fixed message; any other connect error passes
                // its own text to OnConnectFail.
                if (e.ErrorCode == errorCodeWSAECONNREFUSED)
                {
                    OnConnectFail(this, "Server down or port not open.");
                }
                else
                {
                    OnConnectFail(this, e.Message);
                }
            }
        }

        /// <summary>
        /// Each pass clears receiveAck, sends the greeting and waits for both the send task and
        /// Config.heartbeatMs, so a period lasts at least that long. If the acknowledgment line
        /// arrived during the wait, receiveAck is true again and the loop continues. If it did not,
        /// the loop ends. For example, with a 3000 ms period, a reply that comes in after 3500 ms
        /// is too late, and the loop stops.
        /// </summary>
        private async void Heartbeat()
        {
            while (receiveAck)
            {
                receiveAck = false;
                await Task.WhenAll(
                    Task.Run(() => { Send(Config.socketHi, InfoType.Command); }),
                    Task.Delay(Config.heartbeatMs)
                );
            }
            if (!Closing)
            {
                // A missed acknowledgment is reported with an empty detail, but only when the
                // client is not closing.
                OnError(this, "[Heartbeat]" + string.Empty);
            }
        }

        public void Send(string msg, InfoType type)
        {          
            // Sends before Start and empty messages are dropped without any callback.
            if (clientSocket == null || msg == string.Empty)
                return;
            // The CRLF is appended before encoding, so OnSend receives the text with its
            // terminator.
            msg += "\r\n";

            byte[] byteData = Encoding.UTF8.GetBytes(msg);
            try
            {
                // The send completes in this callback; errors from EndSend and from starting the
                // send both go to OnError with the same tag.
                clientSocket.BeginSend(byteData, 0, byteData.Length, SocketFlags.None, (IAsyncResult asyncResult) =>
                {
                    try
                    {
                        clientSocket.EndSend(asyncResult);
                        OnSend(this, msg);
                    }
                    catch (Exception e)
                    {
                        OnError(this, "[Send]" + e.Message);
                    }
                }, null);
            }
            catch (Exception e)
            {
                OnError(this, "[Send]" + e.Message);
            }
        }

        public void Receive()
        {
            try
            {
                if (clientSocket == null) return;
                // A fresh state starts each receive chain; its one-byte buffer means each callback
                // handles exactly one byte.
                StateObject state = new StateObject();
                clientSocket.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);                
            }
            catch (Exception e)
            {
                OnError(this, "[Receive]" + e.Message);
            }
        }

        /// <summary>
        /// Each byte is added to ByteList and the list is decoded. A lone leading byte of a
        /// multi-byte UTF-8 character decodes to U+FFFD and is kept until the rest arrives. For
        /// example, é is sent as two bytes: the first decodes to U+FFFD and waits, the second makes
        /// é, which is appended to Sb, and ByteList is cleared. A newline ends the line, and the
        /// line is compared with the acknowledgment text.
        /// </summary>
        private void ReceiveCallback(IAsyncResult iar)
        {
            try
            {
                if (clientSocket == null) return;

                StateObject state = (StateObject)iar.AsyncState;
                try
                {
                    // No byte read means the connection is closed: reading stops, and the heartbeat
                    // reports the loss unless the client is closing.
                    if (clientSocket.EndReceive(iar) == 0) return;
                    // The buffer holds exactly one byte, so First() is the byte just read.
                    state.ByteList.Add(state.Buffer.First());
                    string receivedStr = Encoding.UTF8.GetString(state.ByteList.ToArray(), 0, state.ByteList.Count);
                    switch (receivedStr)
                    {
                      case "\uFFFD":
                        break;
                      case "\n":
                        if (state.Sb.ToString() == Config.socketAck)
                        {
                          receiveAck = true;
                        }
                        OnReceive(this, state.Sb.ToString());
                        // A new state starts the next line; the old one, whose ByteList still
                        // holds the newline byte, is dropped.
                        state = new StateObject();
                        break;
                      default:
                        state.Sb.Append(receivedStr);
                        state.ByteList.Clear();
                        break;
                    }
                    // The receive is re-armed with the current state, so a partial line and
                    // pending UTF-8 bytes carry over to the next callback.
                    clientSocket.BeginReceive(state.Buffer, 0, StateObject.BufferSize, SocketFlags.None, new AsyncCallback(ReceiveCallback), state);
                }
                catch (ObjectDisposedException e)
                {
                    // Closing the socket in Stop ends a pending receive this way; the error is
                    // only logged and the chain ends.
                    Log.srvlog.Error("[SocketClient]ObjectDisposedException: " + e.Message);
                }
            }
            catch (SocketException e)
            {
                // 10054 (connection reset by peer) is reported as the server going down; other
                // socket errors go to OnError.
                if (e.ErrorCode == errorCodeWSAECONNRESET)
                {
                    OnServerDown(this, "Server down.");
                }
                else
                {
                    OnError(this, "[ReceiveCallback]" + e.Message);
                }
            }
        }

        public enum InfoType
        {
            ClientInfo,
            Command,
        }
    }
}
