/*
 * Runs one peer-to-peer media session through the managed WebRTC conductor, with the socket client
 * carrying the signaling. Start wires the conductor's events so that ICE candidates, offers and
 * answers go out as JSON commands over the socket, and rendered frames go to the render delegates.
 * It then starts a long-running task that configures the connection for RtcMode, initializes it
 * and pumps the conductor's message loop until cancelled. Start blocks until initialization is
 * done, then answers a host offer or creates its own. Stop sends a goodbye, cancels the loop and
 * waits, up to a timeout, for the disposed signal.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using LitJson;
using WebRtc.NET;
using WebRtc.NET.Utils;

namespace LormeLix
{
    public class WebRTCService
    {
        public delegate void WebRTCServiceCallback(WebRTCService context, JsonData msgJson);
        public ManagedConductor.OnCallbackRender OnRenderRemote;
        public ManagedConductor.OnCallbackARGBRender OnRenderARGBRemote;
        /// <summary>
        /// Apart from the two render delegates, which are null-checked, these callbacks are invoked
        /// directly, so any that the chosen mode and offer path reach must be assigned before
        /// Start.
        /// </summary>
        public WebRTCServiceCallback OnHostInfo;
        public WebRTCServiceCallback OnStartReceiveHost;
        public WebRTCServiceCallback OnStartClientMirror;
        public WebRTCServiceCallback OnStartCamera;
        public WebRTCServiceCallback OnCreateOfferFinish;
        public ServiceMode RtcMode { get; set; } = ServiceMode.None;
        public string VideoDevice { get; set; } = "";
        private SocketClientService _client;
        private WebRtcSession _session;
        /// <summary>
        /// Set by the conductor's OnDisposed after SSL cleanup; Stop waits on it and then resets it
        /// for the next session.
        /// </summary>
        private ManualResetEvent _webrtcDisposed = new ManualResetEvent(false);

        public WebRtcSession GetSession()
        {
            return _session;
        }

        /// <summary>
        /// A non-empty sdpHost is treated as the remote offer to respond to; an empty one makes
        /// this side create the offer. unsafe is needed because the render events pass native
        /// pointers.
        /// </summary>
        public unsafe void Start(SocketClientService context, string sdpHost, int hostWidth, int hostHeight)
        {
            _client = context;
            // The worker sets this event once it has tried to initialize the peer connection, so
            // Start can wait for that result.
            using (var goEvent = new ManualResetEvent(false))
            {
                try
                {
                    _session = new WebRtcSession();
                    // Paired with CleanupSSL in the OnDisposed handler below.
                    ManagedConductor.InitializeSSL();

                    _session.WebRtc.OnIceCandidate += (sdp_mid, sdp_mline_index, candidate) =>
                    {
                        Log.srvlog.Info("[webRTC]OnIceCandidate:");
                        // Conductor events can fire after the socket is gone, so signaling is sent
                        // only while the client is available.
                        if (context.IsAvailable)
                        {
                            var jsonMsg = new JsonFactory().GetCandidateJson(sdp_mid, sdp_mline_index, candidate);
                            context.Send(jsonMsg, SocketClientService.InfoType.Command);
                        }
                    };

                    _session.WebRtc.OnSuccessOffer += (sdp) =>
                    {
                        Log.srvlog.Info($"[webRTC]OnSuccessOffer: {sdp}");
                        if (context.IsAvailable)
                        {
                            var jsonMsg = new JsonFactory().GetOfferJson(sdp);
                            context.Send(jsonMsg, SocketClientService.InfoType.Command);
                        }
                        // Fires even when the socket was unavailable and the offer was not sent.
                        OnCreateOfferFinish(this, null);
                    };
                    _session.WebRtc.OnSuccessAnswer += (sdp) =>
                    {
                        Log.srvlog.Info($"[webRTC]OnSuccessAnswer: {sdp}");
                        if (context.IsAvailable)
                        {
                            var jsonMsg = new JsonFactory().GetAnswerJson(sdp);
                            context.Send(jsonMsg, SocketClientService.InfoType.Command);
                        }
                    };
                    _session.WebRtc.OnFailure += (error) =>
                    {
                        Log.srvlog.Error($"[webRTC]OnFailure: {error}");
                        // The message loop ends here, and disposes the peer connection, since
                        // clearing IsConnect makes Stop skip the cancel and the wait for disposal.
                        _session.IsConnect = false;
                        _session.Cancel.Cancel();
                    };
                    _session.WebRtc.OnError += () =>
                    {
                        Log.srvlog.Error("[webRTC]OnError");
                        _session.IsConnect = false;
                        _session.Cancel.Cancel();
                    };
                    _session.WebRtc.OnDataMessage += (dmsg) => 
                    {
                        Log.srvlog.Info($"[webRTC]OnDataMessage: {dmsg}");
                    };
                    _session.WebRtc.OnDataBinaryMessage += (dmsg) =>
                    {
                        Log.srvlog.Info($"[webRTC]OnDataBinaryMessage: {dmsg.Length}");
                    };
                    _session.WebRtc.OnRenderRemote += (byte* y, byte* u, byte* v, uint strideY, uint strideU, uint strideV, uint w, uint h) => 
                    {
                      // Passes each frame's plane pointers, strides and size straight to the
                      // owner; the null-conditional call makes rendering optional.
                      OnRenderRemote?.Invoke(
                        y,
                        u,
                        v,
                        strideY,
                        strideU,
                        strideV,
                        w,
                        h
                      );
                    };
                    _session.WebRtc.OnRenderARGBRemote += (byte* rgb_buffer, uint w, uint h) =>
                    {
                      OnRenderARGBRemote?.Invoke(
                          rgb_buffer,
                          w,
                          h
                      );
                    };
                    _session.WebRtc.OnLog += (log) =>
                    {
                        // A null log line is logged as an empty string.
                        Log.rtclog.Info(log ?? "");
                    };

                    _session.WebRtc.OnDisposed += () =>
                    {
                      Log.rtclog.Info("native webrtc disposed.");
                      ManagedConductor.CleanupSSL();
                      _webrtcDisposed.Set();
                    };

                    bool connected = false;
                    var task = Task.Factory.StartNew(() =>
                    {
                        // The STUN servers are added before InitializePeerConnection, so the new
                        // connection is created with them.
                        if (Config.enableSTUNServer)
                        {
                          _session.WebRtc.AddServerConfig("stun:stun.l.google.com:19302", string.Empty, string.Empty);
                          _session.WebRtc.AddServerConfig("stun:stun.anyfirewall.com:3478", string.Empty, string.Empty);
                          _session.WebRtc.AddServerConfig("stun:stun.stunprotocol.org:3478", string.Empty, string.Empty);
                         }
                         // Camera opens the device named by VideoDevice, and its result is only
                         // logged. Mirror and Display only notify the owner, and None does
                         // neither.
                         switch (RtcMode)
                        {
                            case ServiceMode.Camera:
                                bool ret = _session.WebRtc.OpenVideoCaptureDevice(VideoDevice);
                                Log.srvlog.Info($"[webRTC]OpenVideoCaptureDevice: {ret}, {VideoDevice}");
                                OnStartCamera(this, null);
                                break;
                            case ServiceMode.Mirror:
                                OnStartClientMirror(this, null);
                                break;
                            case ServiceMode.Display:
                                OnStartReceiveHost(this, null);
                                break;
                        }
                        _session.WebRtc.SetAudio(Config.enableAudio);
                        _session.WebRtc.SetYUVDecode(Config.yuvDecode);
                        connected = _session.WebRtc.InitializePeerConnection();
                        // connected is written before the event is set, so Start reads the real
                        // result once WaitOne returns.
                        goEvent.Set();
                        if (connected)
                        {
                            // IsConnect is true only while the message loop runs; Stop relies on
                            // it to decide whether to cancel and wait.
                            _session.IsConnect = true;
                            Log.srvlog.Info("[webRTC]InitializePeerConnection suceessfully, entering message loop..........");
                            // Each pass checks for cancellation, then processes pending messages
                            // with the configured delay; the loop also ends when
                            // ProcessRTCMessages returns false.
                            do
                            {
                              if (_session.Cancel.Token.IsCancellationRequested)
                              {
                                break;
                              }
                            }
                            while (_session.WebRtc.ProcessRTCMessages(Config.webRTCdelay));
                            // The conductor is disposed on this worker thread once the loop ends,
                            // whether it ended by cancellation or by the conductor.
                            _session.WebRtc.Dispose();
                            _session.IsConnect = false;
                        }
                        else
                        {
                            Log.srvlog.Error($"[webRTC]InitializePeerConnection failed: {connected}");
                            _session.WebRtc.Dispose();
                        }
                    }, _session.Cancel.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default);

                    // WaitOne has no timeout, so the caller blocks until the worker reports. The
                    // offer step runs only if the peer connection initialized.
                    if (goEvent.WaitOne() && connected)
                    {
                        // The SDP produced by either branch comes back through the success events
                        // wired above, which send it over the socket.
                        if (sdpHost != "")
                        {
                            Log.srvlog.Info("[webRTC]Continue OnOfferRequest");
                            _session.WebRtc.OnOfferRequest(sdpHost);
                        }
                        else
                        {
                            Log.srvlog.Info("[webRTC]Continue CreateOffer");
                            _session.WebRtc.CreateOffer();
                        }
                    }
                }
                finally
                {
                    goEvent?.Dispose();
                }
            }
        }

        public void Stop()
        {
            try
            {
                // The goodbye is sent whatever the session state; if Start never ran, _client is
                // null, and the exception is caught and logged.
                var data = new JsonFactory().GetByeJson();
                _client.Send(data, SocketClientService.InfoType.Command);
                if (_session != null && _session.IsConnect)
                {
                    _session.Cancel.Cancel();
                    // The wait is bounded by Config.waitTimeOut, and the event is reset only after
                    // it was signaled.
                    if (_webrtcDisposed.WaitOne(Config.waitTimeOut))
                    {
                        _webrtcDisposed.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                Log.srvlog.Error($"Exception: {e.Message}");
            }
        }

    }
}
