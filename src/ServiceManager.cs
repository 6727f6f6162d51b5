/*
 * Runs this client's side of a session with a remote display host. It finds hosts over mDNS, opens
 * a socket command channel to one, and turns each JSON message on that channel into dialogs,
 * control-group updates or media actions. By ServiceMode it streams this machine's screen or
 * camera up over WebRTC or TCP, draws the host's video through Direct3D 9, or shares image and
 * video files. Socket, WebRTC and watcher callbacks arrive off the UI thread, so most window work
 * goes through the WPF dispatcher. _mode, _client, _webRTCService and the open windows are shared
 * by these paths, and StartConnect must create the client before any send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using LormeLix.View;
using LitJson;
using Microsoft.Win32;
using NAudio;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Windows.Devices.Enumeration;
using WebRtc.NET;
using WebRtc.NET.Utils;
using Zeroconf;
using static LormeLix.SocketClientService;
using BitmapSizeOptions = System.Windows.Media.Imaging.BitmapSizeOptions;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Drawing.Image;
using Int32Rect = System.Windows.Int32Rect;
using MessageBox = System.Windows.MessageBox;
using Panel = System.Windows.Controls.Panel;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;
using TextBox = System.Windows.Controls.TextBox;

namespace LormeLix
{
    /// <summary>
    /// Derives from Notifier, and the bindable properties below store their values through its
    /// SetField.
    /// </summary>
    public class ServiceManager : Notifier
    {
        /// <summary>
        /// Releases the GDI bitmap handle that Bitmap.GetHbitmap returns in CopyScreen. That handle
        /// is unmanaged and is not reclaimed by the garbage collector, so it must be freed
        /// explicitly.
        /// </summary>
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        private static extern IntPtr DeleteObject(IntPtr hDc);

        /// <summary>
        /// Socket command channel to the host. StartSocketClient replaces it on every connect, and
        /// every Send in this class goes through it, so it is null until StartConnect has run.
        /// </summary>
        private SocketClientService _client;
        /// <summary>
        /// Replaced with a new instance on each "ready" or "offer" message. The event handlers
        /// compare their context with this field and ignore callbacks from an older instance.
        /// </summary>
        private WebRTCService _webRTCService;
        /// <summary>
        /// Direct3D 9 renderer shared by the Display and Camera paths. It is re-initialised with
        /// the frame size before each use, and its Status decides whether frames are drawn directly
        /// or copied into the render window's buffer.
        /// </summary>
        private Direct3D9Service _d3d9Service = new Direct3D9Service();
        /// <summary>
        /// Created only when a mirror starts in Direct3D capture mode. StopWebRTCService disposes
        /// it and sets it to null, so the next mirror builds a fresh one.
        /// </summary>
        private Direct3D11Service _d3d11Service;

        /// <summary>
        /// Media transport used instead of WebRTC when Config.TcpEnabled is set.
        /// </summary>
        private TcpMediaManager _tcpMediaManager;
        /// <summary>
        /// Loopback capture of this machine's audio output, pushed into the WebRTC session during
        /// Mirror. SetAudioEnable starts and stops it.
        /// </summary>
        private WasapiLoopbackCapture _audioCapture;
        /// <summary>
        /// Microphone input pushed into the WebRTC session in Camera mode. It is created unstarted,
        /// and SetAudioEnable starts or stops recording.
        /// </summary>
        private WaveIn _micWave;

        /// <summary>
        /// Device watcher used for discovery on Windows 10; other systems use the Zeroconf polling
        /// loop instead.
        /// </summary>
        private DeviceWatcher _deviceWatcher;
        /// <summary>
        /// Sets the default device volume level when the camera microphone is set up and resets it
        /// when the camera stream stops.
        /// </summary>
        private MMDeviceManager _mmDeviceManager;

        /// <summary>
        /// Each window belongs to one mode and is closed by StopService when that mode ends. The
        /// webcam window sets this field back to null itself when it closes.
        /// </summary>
        private WebcamWindow _webcamWindow;
        private MediaShareWindow _mediaShareWindow;
        private ClientCanvas _clientCanvas;

        /// <summary>
        /// Set by StartService and read by the start call, the WebRTC setup, SetVideoCapturer,
        /// StopWebRTCService and StopService. It stays set after StopService, which only closes
        /// windows.
        /// </summary>
        private ServiceMode _mode = ServiceMode.None;

        /// <summary>
        /// Handle the "hostTouch" and "keyboard" messages respectively.
        /// </summary>
        private HostTouchJsonParser _touchParser = new HostTouchJsonParser();
        private HostKeyJsonParser _keyParser = new HostKeyJsonParser();

        /// <summary>
        /// Cancels discovery. StartBonjour replaces it, StopBonjour cancels it, and the watcher's
        /// Stopped handler restarts the watcher only while it is not cancelled.
        /// </summary>
        private CancellationTokenSource _tokenSource = new CancellationTokenSource();
        /// <summary>
        /// Passed to every DrawFrame call so pending draws end when a Display or Camera stream
        /// stops. A new one is created for each WebRTC start and each TCP Display start.
        /// </summary>
        private CancellationTokenSource _renderTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Set when the StartCapture loop exits, so StopWebRTCService can wait up to
        /// Config.waitTimeOut before disposing capture resources.
        /// </summary>
        private ManualResetEvent _captureEnd = new ManualResetEvent(false);
        /// <summary>
        /// Reset while a Direct3D frame is being captured and set again afterwards.
        /// SetVideoCapturer waits on it so the Direct3D 11 service is never reset in the middle of
        /// a capture.
        /// </summary>
        private ManualResetEvent _d3dCapture = new ManualResetEvent(false);

        /// <summary>
        /// Created up front so the touch and annotation flags can be read before any stream exists.
        /// Each Display start replaces it with a new window and carries those two flags over.
        /// </summary>
        private RenderWindow _renderWindow = new RenderWindow();

        /// <summary>
        /// Members of the control group. It is rebuilt from "approve" and "refreshAll" messages and
        /// edited by "refreshConnection". Each change is made inside a dispatcher callback.
        /// </summary>
        public ObservableCollection<ControlDeviceInfo> ControlDeviceList { get; set; } = new ObservableCollection<ControlDeviceInfo>();
        /// <summary>
        /// Discovered and connected hosts. Every path that adds to it first checks the IPv4
        /// address, so each address appears at most once.
        /// </summary>
        public ObservableCollection<Host> HostList { get; set; } = new ObservableCollection<Host>();

        /// <summary>
        /// Device name handed to each new WebRTCService; an empty string is passed through
        /// unchanged.
        /// </summary>
        private string _videoDevice = "";
        /// <summary>
        /// Capture size, -1 until a camera start or a GDI capture sets it. OnRenderARGBRemote also
        /// updates it when a camera frame arrives at a different size.
        /// </summary>
        private int _captureWidth = -1;
        private int _captureHeight = -1;
        /// <summary>
        /// Host screen size parsed from a matching "hostInfo" reply. It sizes the render window and
        /// the Direct3D 9 device, and it is passed to WebRTCService.Start.
        /// </summary>
        private int _hostWidth = -1;
        private int _hostHeight = -1;

        /// <summary>
        /// Loop condition for StartCapture. StopWebRTCService clears it to end the mirror loop
        /// after the current frame.
        /// </summary>
        private bool _isCapturing = false;
        /// <summary>
        /// Set by the webcam window's capture button and consumed by the next ARGB camera frame, so
        /// one click yields one snapshot.
        /// </summary>
        private bool _cameraSnapshotRequested = false;
        /// <summary>
        /// Guards against posting a second Direct3D 9 re-initialisation when a camera frame arrives
        /// at a new size.
        /// </summary>
        private bool _d3d9ReInit = false;
        /// <summary>
        /// When true, CaptureFrame returns without pushing a frame. SetVideoCapturer sets it for
        /// cast mode 2 and while it resets the capture device.
        /// </summary>
        private bool _captureSkip = false;

        /// <summary>
        /// True after this client asks for control, so the later "approve" does not show the toast
        /// meant for control that was handed over without a request.
        /// </summary>
        private bool _castRequest = false;
        /// <summary>
        /// Host-side audio switch from "audio" messages; SetAudioEnable applies it to the current
        /// mode.
        /// </summary>
        private bool _hostAudioEnable = false;

        /// <summary>
        /// Cast quality mode from "cast" messages. SetVideoCapturer handles the values 0, 1 and 2
        /// and ignores any other.
        /// </summary>
        private int _castMode = 0;

        /// <summary>
        /// Mirrored into every open window's capture button or service by the CaptureEnabled
        /// setter.
        /// </summary>
        private bool _captureEnabled = true;
        private bool _isController = false;
        private string _controlMode = "";
        private bool _mirrorConfirm = false;
        private bool _connectionWindow = false;
        private int _deviceCount = 0;
        private bool _isControlMenuOpen = false;

        /// <summary>
        /// Migrates stored user settings once. Clearing and saving UpgradeRequired keeps the
        /// migration from running again. The constructor then shows the tray icon, follows display
        /// changes and checks the version.
        /// </summary>
        public ServiceManager()
        {
            if (LormeLix.Properties.Settings.Default.UpgradeRequired)
            {
                LormeLix.Properties.Settings.Default.Upgrade();
                LormeLix.Properties.Settings.Default.UpgradeRequired = false;
                LormeLix.Properties.Settings.Default.Save();
            }
            new NotifyIcon().Init();
            // A display setting change, such as a new resolution, reconfigures the video capturer
            // through ResizeMirror.
            SystemEvents.DisplaySettingsChanged += new EventHandler(ResizeMirror);
            WebService.CheckVersion();
            return;
        }

        /// <summary>
        /// Creates the socket client, then blocks in the modal waiting dialog. The dialog ends when
        /// the "hostInfo" handler closes it or when the user cancels, which disconnects.
        /// </summary>
        public void StartConnect(string ip, UInt16 port)
        {
            this.StartSocketClient(ip, port);
            this.ShowWaitConnectDialog();
            return;
        }

        /// <summary>
        /// Closes the previous mode's window first, then records the new mode so later callbacks
        /// and the cast approval read it. Display and directCast start at once. Other modes only
        /// send a cast request, and the "castRequest/response/approve" message later runs the same
        /// start step for the stored mode.
        /// </summary>
        public void StartService(ServiceMode mode, bool directCast = false)
        {
            this.StopService();

            this._mode = mode;
            // Display never needs approval; it starts at once, the same as a direct cast.
            if (mode == ServiceMode.Display || directCast)
            {
                switch (mode)
                {
                    case ServiceMode.Mirror:
                    case ServiceMode.Camera:
                    case ServiceMode.Display:
                        // Sends the start-call command; for WebRTC the session itself is only
                        // created when a "ready" or "offer" reply arrives.
                        SendStartCall();
                        break;
                    case ServiceMode.Image:
                    case ServiceMode.Video:
                        // Image and Video first ask the user for a file; if the dialog is
                        // cancelled, InitMediaShare returns false and nothing is sent.
                        if (InitMediaShare())
                        {
                            _mediaShareWindow.Service.SendMediaShareJson(0);
                        }
                        break;
                }
            }
            else
            {
                String str = "";
                // The request carries a category ("screen", "camera", "image" or "video"). Media
                // requests also carry the share window's preview URL, so that window must be
                // opened before the request is built.
                switch (mode)
                {
                    case ServiceMode.Mirror:
                        str = new JsonFactory().GetCastRequestJson("screen", "");
                        break;
                    case ServiceMode.Camera:
                        str = new JsonFactory().GetCastRequestJson("camera", "");
                        break;
                    case ServiceMode.Image:
                        if (InitMediaShare())
                        {
                            str = new JsonFactory().GetCastRequestJson("image", _mediaShareWindow.Service.PreviewUrl);
                        }
                        break;
                    case ServiceMode.Video:
                        if (InitMediaShare())
                        {
                            str = new JsonFactory().GetCastRequestJson("video", _mediaShareWindow.Service.PreviewUrl);
                        }
                        break;
                }
                _client.Send(str, InfoType.Command);
            }               
            return;
        }

        /// <summary>
        /// Closes only the window belonging to the current mode; the null-conditional calls cover a
        /// mode whose window was never opened. It does not reset _mode or stop the media streams.
        /// </summary>
        public void StopService()
        {
            switch (this._mode)
            {
                case ServiceMode.Image:
                case ServiceMode.Video:
                    _mediaShareWindow?.Close();
                    break;
                case ServiceMode.Mirror:
                    _clientCanvas?.Close();
                    break;
                case ServiceMode.Display:
                    _renderWindow?.Close();
                    break;
                case ServiceMode.Camera:
                    _webcamWindow?.Close();
                    break;
            }
            return;
        }

        public void SendCommand(string json)
        {
            _client.Send(json, InfoType.Command);
        }

        /// <summary>
        /// Lists capture devices through ManagedConductor. The name chosen through SetVideoDevice
        /// is used by the next WebRTC start.
        /// </summary>
        public List<string> GetVideoDevices()
        {
            return ManagedConductor.GetVideoDevices();
        }

        public void SetVideoDevice(String videoDevice)
        {
            this._videoDevice = videoDevice;
            return;
        }

        /// <summary>
        /// Stops the socket, then returns the UI to the search page and restarts discovery. It must
        /// run on the UI thread because it changes MainWindow.
        /// </summary>
        public void Disconnect()
        {
            _client.Stop();
            UIChangeByClosingSocket();
        }

        /// <summary>
        /// Order matters here. The old socket is stopped and the mode window closed before
        /// controller state is cleared, and only then is a new client created. StartConnect then
        /// blocks in the waiting dialog.
        /// </summary>
        public void Reconnect(string ip, ushort port)
        {
            _client.Stop();
            StopService();
            IsController = false;
            StartConnect(ip, port);
        }

        public string Version
        {
            get
            {
                return "v1.0.10.4";
            }
        }

        /// <summary>
        /// Pushes the flag to every open window so their capture buttons or services follow it.
        /// LoadScreenshot sets it back to true once a screenshot attempt finishes.
        /// </summary>
        public bool CaptureEnabled
        {
            get { return _captureEnabled; }
            set
            {
                _captureEnabled = value;
                if (_renderWindow != null) {
                    _renderWindow.ButtonCapture.IsEnabled = value;
                }
                if (_clientCanvas != null) {
                    _clientCanvas.ButtonCapture.IsEnabled = value;
                }
                if (_mediaShareWindow != null) {
                    _mediaShareWindow.Service.CaptureEnabled = value;
                }
                if (_webcamWindow != null) {
                    _webcamWindow.Service.CaptureEnabled = value;
                }
            }
        }

        /// <summary>
        /// Stores the value through SetField, then passes it to the render window and the media
        /// share window. Those two are the only windows here that take a controller flag.
        /// </summary>
        public bool IsController
        {
            get { return this._isController; }
            set
            {
                SetField(ref this._isController, value);
                if (_renderWindow != null)
                {
                    _renderWindow.IsController = value;
                }
                if (_mediaShareWindow != null)
                {
                    _mediaShareWindow.Service.IsController = value;
                }
            }
        }

        /// <summary>
        /// Control mode string from the host, set by the "approve" and "hostRefresh" messages.
        /// </summary>
        public string ControlMode
        {
            get { return this._controlMode; }
            set
            {
                SetField(ref this._controlMode, value);
            }
        }

        /// <summary>
        /// Host-side switch taken from "approve" and "hostRefresh" messages; this class only stores
        /// it for binding.
        /// </summary>
        public bool MirrorConfirm
        {
            get { return this._mirrorConfirm; }
            set
            {
                SetField(ref this._mirrorConfirm, value);
            }
        }

        public bool ConnectionWindow
        {
            get { return this._connectionWindow; }
            set
            {
                SetField(ref this._connectionWindow, value);
            }
        }

        /// <summary>
        /// Set from the host's "total" on approval, then recounted from ControlDeviceList after
        /// each "clientRefresh" message.
        /// </summary>
        public int DeviceCount
        {
            get { return this._deviceCount; }
            set
            {
                SetField(ref this._deviceCount, value);
            }
        }

        public bool IsControlMenuOpen
        {
            get { return this._isControlMenuOpen; }
            set
            {
                SetField(ref this._isControlMenuOpen, value);
            }
        }

        /// <summary>
        /// Clears the host list and creates a new cancellation source before starting discovery. On
        /// Windows 10 it starts the device watcher. On other systems it awaits the Zeroconf polling
        /// loop, which runs until StopBonjour cancels the token.
        /// </summary>
        public async void StartBonjour()
        {
            HostList.Clear();
            _tokenSource = new CancellationTokenSource();
            if (Environment.OSVersion.Version.Major == 10)
            {
                StartDeviceWatcher();
            }
            else
            {
                await StartZeroconfService();
            }
        }

        /// <summary>
        /// The token is cancelled before the watcher is stopped, so the Stopped handler sees the
        /// cancellation and does not restart the watcher.
        /// </summary>
        public void StopBonjour()
        {
            _tokenSource.Cancel();
            if (Environment.OSVersion.Version.Major == 10)
            {
                _deviceWatcher.Stop();
            }
        }

        /// <summary>
        /// The token is not cancelled here, so stopping the watcher makes its Stopped handler start
        /// it again, and the watcher reports the hosts afresh through Added. Without the watcher,
        /// the next Zeroconf poll refills the cleared list.
        /// </summary>
        public void RefreshBonjour()
        {
            HostList.Clear();
            if (Environment.OSVersion.Version.Major == 10)
            {
                _deviceWatcher.Stop();
            }
        }

        /// <summary>
        /// In Mirror, loopback capture is started only when stopped and stopped only when
        /// capturing, so repeated messages with the same value are harmless; the WebRTC audio track
        /// follows the host flag. In Camera, audio needs both the host flag and the webcam window's
        /// microphone switch. Other modes do nothing.
        /// </summary>
        public void SetAudioEnable()
        {
            Log.srvlog.Debug(String.Format("Host Audio Enable: {0}", _hostAudioEnable));
            switch (this._mode)
            {
                case ServiceMode.Mirror:
                    if (_hostAudioEnable && _audioCapture?.CaptureState == CaptureState.Stopped)
                    {
                        Log.srvlog.Debug("audioCapture StartRecord");
                        _audioCapture?.StartRecording();
                    }
                    else if (!_hostAudioEnable && _audioCapture?.CaptureState == CaptureState.Capturing)
                    {
                        Log.srvlog.Debug("audioCapture StopRecord");
                        _audioCapture?.StopRecording();
                    }
                    _webRTCService?.GetSession().WebRtc.SetAudioTrackEnabled(_hostAudioEnable);
                    break;
                case ServiceMode.Camera:
                    Log.srvlog.Debug(String.Format("Client Camera Audio Enable: {0}", _webcamWindow?.MicEnable));
                    // Comparing with true makes a missing webcam window count as a disabled
                    // microphone instead of throwing.
                    bool enable = _hostAudioEnable && _webcamWindow?.MicEnable == true;
                    if (enable) {
                        Log.srvlog.Debug("micWave StartRecord");
                        _micWave?.StartRecording();
                    }
                    else {
                        Log.srvlog.Debug("micWave StopRecord");
                        _micWave?.StopRecording();
                    }
                    _webRTCService?.GetSession().WebRtc.SetAudioTrackEnabled(enable);
                    break;
            }
        }

        /// <summary>
        /// Builds an AQS query for DNS-SD service endpoints in the "local" domain with the
        /// configured service name, and asks for host name, IP address and port. Watcher events
        /// come from a background thread, so every handler marshals onto the dispatcher before
        /// touching the bound HostList.
        /// </summary>
        private void StartDeviceWatcher()
        {
            Log.srvlog.Info("Start mDNS in Win10");

            string AqsAllZeroconfServices = "{4526e8c1-8aac-4153-9b16-55e86ada0e54}";
            string query = "System.Devices.AepService.ProtocolId:=" + AqsAllZeroconfServices
                         + " AND System.Devices.Dnssd.Domain:=\"local\""
                         + " AND System.Devices.Dnssd.ServiceName:=\"" + Config.lormelixService + "\"";
            string[] requestedProperties = { "System.Devices.Dnssd.HostName", "System.Devices.IpAddress", "System.Devices.Dnssd.PortNumber" };
            _deviceWatcher = DeviceInformation.CreateWatcher(query, requestedProperties, DeviceInformationKind.AssociationEndpointService);

            // Adds a host only when no listed host has the same IPv4 address, because the same
            // device can be reported more than once.
            _deviceWatcher.Added += (DeviceWatcher sender, DeviceInformation args) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Host host = CreateHostInfo(args);
                    if (HostList.ToList().Where(x => x.IPv4 == host.IPv4).Count() == 0)
                    {
                        Log.srvlog.Debug("[Add] " + host.Name + " " + host.IPv4);
                        HostList.Add(CreateHostInfo(args));
                    }
                }));
            };

            // Renames every listed host whose IPv4 address equals the one in the update; the other
            // fields of the listed host are kept.
            _deviceWatcher.Updated += (DeviceWatcher sender, DeviceInformationUpdate args) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Host host = CreateHostInfo(args);
                    foreach (Host item in HostList)
                    {
                        if (item.IPv4 == host.IPv4)
                        {
                            Log.srvlog.Debug("[Update] " + host.Name + " " + host.IPv4);
                            item.Name = host.Name;
                        }
                    }
                }));
            };

            // Removes the Host built from the update; ObservableCollection.Remove finds it through
            // the Host type's own equality.
            _deviceWatcher.Removed += (DeviceWatcher sender, DeviceInformationUpdate args) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    HostList.Remove(CreateHostInfo(args));
                }));
            };

            // Fires after any stop, including the one in RefreshBonjour. Restarting unless
            // discovery was cancelled keeps the watcher running across refreshes.
            _deviceWatcher.Stopped += (DeviceWatcher sender, Object args) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!_tokenSource.IsCancellationRequested)
                    {
                        _deviceWatcher.Start();
                    }
                }));
            };

            _deviceWatcher.Start();
        }

        private Host CreateHostInfo(DeviceInformation args)
        {
            Host hostInfo = new Host();
            foreach (var prop in args.Properties)
            {
                if (prop.Key.Equals("System.ItemNameDisplay"))
                {
                    hostInfo.Name = String.Format("{0}", prop.Value);
                }
                else if (prop.Key.Equals("System.Devices.IpAddress"))
                {
                    String[] ips = prop.Value as string[];
                    if (ips != null)
                    {
                        if (ips.Length > 0)
                        {
                            hostInfo.IPv4 = ips[0];
                        }
                        if (ips.Length > 1)
                        {
                            hostInfo.IPv6 = ips[1];
                        }
                    }
                    else
                    {
                        hostInfo.IPv4 = prop.Value.ToString();
                    }
                }
                else if (prop.Key.Equals("System.Devices.Dnssd.PortNumber"))
                {
                    hostInfo.Port = (UInt16)prop.Value;
                }
                else
                {
                    Console.WriteLine(String.Format("  - {0}: {1}", prop.Key, prop.Value));
                }
            }
            return hostInfo;
        }

        /// <summary>
        /// Same mapping for an update. An update carries only the properties that changed, so
        /// fields it lacks stay at their defaults.
        /// </summary>
        private Host CreateHostInfo(DeviceInformationUpdate args)
        {
            Host hostInfo = new Host();
            foreach (var prop in args.Properties)
            {
                if (prop.Key.Equals("System.ItemNameDisplay"))
                {
                    hostInfo.Name = String.Format("{0}", prop.Value);
                }
                else if (prop.Key.Equals("System.Devices.IpAddress"))
                {
                    String[] ips = prop.Value as string[];
                    if (ips != null) {
                        if (ips.Length > 0)
                        {
                            hostInfo.IPv4 = ips[0];
                        }
                        if (ips.Length > 1)
                        {
                            hostInfo.IPv6 = ips[1];
                        }
                    }
                    else
                    {
                        hostInfo.IPv4 = prop.Value.ToString();
                    }
                }
                else if (prop.Key.Equals("System.Devices.Dnssd.PortNumber"))
                {
                    hostInfo.Port = (UInt16)prop.Value;
                }
                else
                {
                    Console.WriteLine(String.Format("  - {0}: {1}", prop.Key, prop.Value));
                }
            }
            return hostInfo;
        }

        /// <summary>
        /// Polls until the token is cancelled. Each pass browses domains, logging and ignoring any
        /// error. It then resolves the service with two retries 2000 ms apart, adds hosts with new
        /// IPv4 addresses, and waits Config.zeroConfRefreshMilliseconds. Cancellation in
        /// ResolveAsync or in the delay raises OperationCanceledException, which ends the loop.
        /// </summary>
        private async Task StartZeroconfService()
        {
            Log.srvlog.Info("StartZeroconfService");
            while (!_tokenSource.Token.IsCancellationRequested)
            {
                try
                {
                    try
                    {
                        await ZeroconfResolver.BrowseDomainsAsync(
                            TimeSpan.Zero,
                            retries: 2,
                            retryDelayInMilliseconds: 2000,
                            cancellationToken: _tokenSource.Token);
                    }
                    catch (System.Exception ex)
                    {
                        Log.srvlog.Error("Browse Domains Async threw exception: " + ex.Message);
                    }
                    var responses = await ZeroconfResolver.ResolveAsync(
                        Config.lormelixServiceLocal,
                        TimeSpan.Zero,
                        retries: 2,
                        retryDelayInMilliseconds: 2000,
                        cancellationToken: _tokenSource.Token);

                    // Responses without the configured service are skipped. The IPv4 check means
                    // that repeated passes over the same responses add each host at most once.
                    foreach (var r in responses)
                    {
                        foreach (var each in responses)
                        {
                            Log.srvlog.Info("[resp] " + each.ToString());
                            if (each.Services.ContainsKey(Config.lormelixServiceLocal))
                            {
                                Host host = CreateHostInfo(each);
                                if (HostList.Any(h => h.IPv4 == host.IPv4) == false)
                                {
                                    Log.srvlog.Info("ZeroConf Service : " + host.Name + " Added.");
                                    HostList.Add(host);
                                }
                            }
                        }
                    }

                    await Task.Delay(TimeSpan.FromMilliseconds(Config.zeroConfRefreshMilliseconds), _tokenSource.Token);

                }
                catch (OperationCanceledException)
                {
                    Log.srvlog.Info("ZeroConf is cancelled");
                    break;
                }
            }
        }

        /// <summary>
        /// Takes the port from the first service whose Name equals Config.lormelixServiceLocal;
        /// First throws if there is none.
        /// </summary>
        private Host CreateHostInfo(IZeroconfHost args)
        {
            return new Host()
            {
                Name = args.DisplayName,
                IPv4 = args.IPAddress,
                Port = (UInt16)(args.Services.Values.Where(item => item.Name == Config.lormelixServiceLocal).First().Port),
            };
        }

        /// <summary>
        /// Wires every event before Start so that no early callback is lost. The three failure
        /// events share one pattern: the first one sets context.Closing, and only that one resets
        /// the UI and shows a dialog, so a failure reported several ways produces one dialog. If
        /// Start throws, the error is logged and the caller still shows the waiting dialog.
        /// </summary>
        private void StartSocketClient(string ip, UInt16 port)
        {
            _client = new SocketClientService(ip, port);

            _client.OnConnect += (SocketClientService context, Object args) =>
            {
                Log.srvlog.Info(String.Format("[SocketClient]OnConnect: {0}, args: {1}", context.ID, args));
            };

            _client.OnConnectFail += (SocketClientService context, Object args) =>
            {
                Log.srvlog.Info(String.Format("[SocketClient]OnConnectError: {0}, args: {1}", context.ID, args));
                if (!context.Closing)
                {
                    context.Closing = true;
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            UIChangeByClosingSocket();
                            DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_ConnectFail_Title, LormeLix.Properties.Resources.Dialog_ConnectFail_Title_Description, "OK"), DialogManager.Type.Others);
                            DialogManager.Dialog.ShowDialog();
                        })
                    );
                }
            };

            _client.OnSend += (SocketClientService context, Object args) =>
            {
                // Sent strings end in CRLF, so the heartbeat is matched with the terminator
                // appended. This keeps it out of the log.
                if ((String)args != Config.socketHi + "\r\n")
                {
                    Log.srvlog.Info(String.Format("[SocketClient]Onsend: {0}, args: {1}", context.ID, args));
                }
            };

            // Acknowledgements are left out of the log, but every message, acknowledgements
            // included, is passed to OnClientReceive on the socket's thread.
            _client.OnReceive += (SocketClientService context, Object args) =>
            {
                if (((String)args) != Config.socketAck)
                {
                    Log.srvlog.Info(String.Format("[SocketClient]OnReceive: {0}, args: {1}", context.ID, args));
                }
                OnClientReceive(context, (String)args);
            };

            _client.OnServerDown += (SocketClientService context, Object args) =>
            {
                Log.srvlog.Info(String.Format("[SocketClient]OnServerDown: {0}, args: {1}", context.ID, args));
                if (!context.Closing)
                {
                    context.Closing = true;
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            UIChangeByClosingSocket();
                            DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_ConnectError_Title, LormeLix.Properties.Resources.Dialog_ConnectError_Description, "OK"), DialogManager.Type.Others);
                            DialogManager.Dialog.ShowDialog();
                        })
                    );
                }
            };

            _client.OnError += (SocketClientService context, Object args) =>
            {
                Log.srvlog.Error(String.Format("[SocketClient]OnError: {0}, args: {1}", context.ID, args));
                if (!context.Closing)
                {
                    context.Closing = true;
                    Application.Current.Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            UIChangeByClosingSocket();
                            DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_ConnectError_Title, LormeLix.Properties.Resources.Dialog_ConnectError_Description, "OK"), DialogManager.Type.Others);
                            DialogManager.Dialog.ShowDialog();
                        })
                    );
                }
            };

            try
            {
                _client.Start();
            }
            catch (Exception e)
            {
                Log.srvlog.Error(String.Format("Exception: {0}", e.Message));
                return;
            }
            return;
        }

        /// <summary>
        /// Clears controller state and closes the mode window. If neither the search page nor the
        /// pairing page is showing, it collapses every child of GridMainWindow and shows search;
        /// each child is cast to Grid. It ends by restarting discovery, and it must run on the UI
        /// thread.
        /// </summary>
        private void UIChangeByClosingSocket()
        {
            IsController = false;
            StopService();
            MainWindow window = Application.Current.MainWindow as MainWindow;
            if (window.GridSearch.Visibility == Visibility.Collapsed && window.GridPairingCode.Visibility == Visibility.Collapsed)
            {
                foreach (var child in window.GridMainWindow.Children)
                {
                    (child as Grid).Visibility = Visibility.Collapsed;
                }
                window.GridSearch.Visibility = Visibility.Visible;
            }
            StartBonjour();
        }

        /// <summary>
        /// Sends the client-info JSON with the ClientInfo type instead of Command. This is the step
        /// taken after authentication succeeds or is not required.
        /// </summary>
        private void SetClientInfo(SocketClientService context)
        {
            string str = new JsonFactory().GetClientInfoJson();
            context.Send(str, InfoType.ClientInfo);
        }

        /// <summary>
        /// With TCP, Mirror and Camera announce an upward stream with this screen's resolution and
        /// Display a downward one, and the TCP transport starts at once. Without TCP only "up" or
        /// "down" is sent, and the WebRTC session is created later from the host's reply.
        /// </summary>
        private void SendStartCall()
        {
            if (Config.TcpEnabled)
            {
                String str = "";
                switch (_mode)
                {
                    case ServiceMode.Mirror: case ServiceMode.Camera:
                        str = new JsonFactory().GetStartCallUpTcpJson(Util.ScreenResolutionWidth, Util.ScreenResolutionHeight);
                        _client.Send(str, InfoType.Command);
                        break;
                    case ServiceMode.Display:
                        String downTcpStr = new JsonFactory().GetStartCallDownTcpJson();
                        _client.Send(downTcpStr, InfoType.Command);
                        break;
                }
                StartTcpMediaManager();
            }
            else
            {
                String str = "";
                switch (_mode)
                {
                    case ServiceMode.Mirror:
                    case ServiceMode.Camera:
                        str = new JsonFactory().GetStartCallJson("up");
                        break;
                    case ServiceMode.Display:
                        str = new JsonFactory().GetStartCallJson("down");
                        break;
                }
                _client.Send(str, InfoType.Command);
            }
            return;
        }

        /// <summary>
        /// Runs on the socket thread. Messages without "type" are dropped before parsing, and
        /// messages that fail to parse are logged and dropped. Branches that touch windows go
        /// through the dispatcher: Invoke waits for the work, BeginInvoke does not. A few branches
        /// set fields or bound properties directly on this thread.
        /// </summary>
        private void OnClientReceive(SocketClientService context, String msg)
        {
            if (!msg.Contains("type"))
            {
                return;
            }
            JsonData msgJson = new JsonData();
            try
            {
                msgJson = JsonMapper.ToObject(msg);
            }
            catch (System.Exception ex)
            {
                Log.srvlog.Error(ex.Message);
                Log.srvlog.Error("[OnClientReceive] JsonMapper ToObject Error: " + msg);
                return;
            }
            switch (msgJson["type"].ToString())
            {
                // When the host asks for a password ("action" true), the password dialog opens;
                // otherwise client info is sent at once. A "success" response closes the dialog
                // and sends client info. A "failed" response shows the error text and marks each
                // box red and empties it; every child of StackPanelPassword is cast to TextBox.
                case "connectPassword":
                    switch (msgJson["cmd"].ToString())
                    {
                        case "authentication":
                            if ((bool)msgJson["action"])
                            {
                                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    DialogManager.Register(new PasswordDialog(), DialogManager.Type.Others);
                                    DialogManager.Dialog.ShowDialog();
                                }));
                            }
                            else
                            {
                                SetClientInfo(_client);
                            }
                            break;
                        case "response":
                            switch (msgJson["result"].ToString())
                            {
                                case "success":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        DialogManager.Dialog.Close();
                                    }));
                                    SetClientInfo(_client);
                                    break;
                                case "failed":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        PasswordDialog dialog = (PasswordDialog)DialogManager.Dialog;
                                        dialog.TextBlockWrong.Visibility = Visibility.Visible;
                                        foreach (TextBox tbx in dialog.StackPanelPassword.Children)
                                        {
                                            tbx.Tag = PasswordDialog.TagRed;
                                            tbx.Text = string.Empty;
                                        }
                                    }));
                                    break;
                            }
                            break;
                    }
                    break;
                // Handled only while the connection is available. matchCode 1 means the versions
                // match. Values above 1 disconnect with a message asking for a client update and
                // run the version check. Values below 1 disconnect with a message asking for a
                // host update. Without matchCode, an "ifpName" only renames the host, and a
                // message with neither field disconnects.
                case "hostInfo":
                    if (context.IsAvailable)
                    {
                        if (msgJson.ContainsKey("matchCode"))
                        {
                            int matchCode = (int)msgJson["matchCode"];
                            if (matchCode == 1)
                            {
                                foreach (Host item in HostList)
                                {
                                    if (item.IPv4 == _client.hostIP)
                                    {
                                        item.Name = msgJson["ifpName"].ToString();
                                    }
                                }
                                // int.Parse on ToString accepts the size whether the JSON holds a
                                // number or a string. For example, "1920" x "1080" later sizes the
                                // render window and the Direct3D 9 device.
                                _hostWidth = int.Parse(msgJson["screenWidth"].ToString());
                                _hostHeight = int.Parse(msgJson["screenHeight"].ToString());
                                // The address the host sees for this client. Later it picks out
                                // this client's own row in the control list and decides
                                // HostTransfer.
                                Util.IPByHost = msgJson["clientIP"].ToString();
                                Log.srvlog.Info(String.Format("hostWidth: {0}, hostHeight: {1}", _hostWidth, _hostHeight));
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    MainWindow window = Application.Current.MainWindow as MainWindow;
                                    // A host reached by a typed address may be missing from
                                    // discovery, so it is added here with the host's name and the
                                    // socket's address and port.
                                    if (HostList.Where(x => x.IPv4 == _client.hostIP).Count() == 0)
                                    {
                                        Host item = new Host()
                                        {
                                            Name = msgJson["ifpName"].ToString(),
                                            IPv4 = _client.hostIP,
                                            Port = (ushort)_client.hostPort
                                        };
                                        HostList.Add(item);
                                    }
                                    if (window.GridPairingCode.Visibility == Visibility.Visible)
                                    {
                                        window.HostListGrid.SelectedItem = HostList.Where(x => x.IPv4 == _client.hostIP).First();
                                    }
                                    // Closing the waiting dialog lets the blocked ShowDialog in
                                    // StartConnect return before the service page is shown.
                                    DialogManager.Dialog.Close();
                                    window.SetGridServiceVisible();
                                }));
                            }
                            else if (matchCode > 1)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    Disconnect();
                                    DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Match_Title, LormeLix.Properties.Resources.Dialog_Match_ClientUpdate, "OK"), DialogManager.Type.Others);
                                    DialogManager.Dialog.ShowDialog();
                                    WebService.CheckVersion();
                                }));
                            }
                            else
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() =>
                                {
                                    Disconnect();
                                    DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Match_Title, LormeLix.Properties.Resources.Dialog_Match_HostUpdate, "OK"), DialogManager.Type.Others);
                                    DialogManager.Dialog.ShowDialog();
                                }));
                            }
                        }
                        else if (msgJson.ContainsKey("ifpName"))
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                foreach (Host item in HostList)
                                {
                                    if (item.IPv4 == _client.hostIP)
                                    {
                                        item.Name = msgJson["ifpName"].ToString();
                                    }
                                }
                            }));
                        }
                        else
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                Disconnect();
                            }));
                        }
                    }
                    break;
                case "ready":
                    // "ready" starts WebRTC with an empty SDP, while "offer" passes the host's SDP
                    // to the new session. "answer" and "candidate" go to the session that one of
                    // these created.
                    StartWebRTCService("");
                    break;
                case "offer":
                    StartWebRTCService(msgJson["sdp"].ToString());
                    break;
                case "answer":
                    _webRTCService.GetSession().WebRtc.OnOfferReply("answer", msgJson["sdp"].ToString());
                    break;
                case "candidate":
                    // An ICE candidate: "label" is the media line index, "id" the media id and
                    // "candidate" the candidate line.
                    int label = (int)msgJson["label"];
                    string sdpMid = msgJson["id"].ToString();
                    string sdp = msgJson["candidate"].ToString();
                    _webRTCService.GetSession().WebRtc.AddIceCandidate(sdpMid, label, sdp);
                    break;
                case "hostTouch":
                    _touchParser.Parse(msgJson);
                    break;
                case "keyboard":
                    _keyParser.Parse(msgJson);
                    break;
                case "callback":
                    // Screenshot replies are handled on the UI thread because LoadScreenshot may
                    // open a dialog and changes the capture buttons.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        LoadScreenshot(msgJson);
                    }));
                    break;
                case "playMedia":
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => {
                        _mediaShareWindow.Service.Index = int.Parse(msgJson["index"].ToString());
                    }));
                    break;
                case "mediaPlaybackTime":
                    // Playback time and status set properties of the media window's service
                    // directly on the socket thread. "play" also supplies the duration, while
                    // "pause" and "complete" only clear the playing flag.
                    _mediaShareWindow.Service.VideoCurrentTime = int.Parse(msgJson["timeMs"].ToString());
                    break;
                case "mediaPlaybackStatus":
                    _mediaShareWindow.Service.VideoCurrentTime = int.Parse(msgJson["timeMs"].ToString());
                    switch (msgJson["status"].ToString())
                    {
                        case "play":
                            _mediaShareWindow.Service.IsVideoPlaying = true;
                            _mediaShareWindow.Service.VideoDuration = int.Parse(msgJson["duration"].ToString());
                            break;
                        case "pause":
                        case "complete":
                            _mediaShareWindow.Service.IsVideoPlaying = false;
                            break;
                    }
                    break;
                case "mediaPlaybackError":
                    // Stops playback on the host, tells the user, and returns to the home page,
                    // which closes the media window.
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        String str = new JsonFactory().GetStopMediaJson();
                        _client.Send(str, InfoType.Command);
                        DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_MediaError_Title, LormeLix.Properties.Resources.Dialog_MediaError_Description, "OK"), DialogManager.Type.Others);
                        DialogManager.Dialog.ShowDialog();
                        ResetHomePage();
                    }));
                    break;
                case "clearAnnotation":
                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        _clientCanvas?.Clear();
                    }));
                    break;
                //Control
                case "hostController":
                    // "transfer" covers the control-transfer handshake, while "hostRefresh" and
                    // "clientRefresh" carry host settings and group changes.
                    switch (msgJson["cmd"].ToString())
                    {
                        case "transfer":
                            switch (msgJson["action"].ToString())
                            {
                                case "request":
                                    // Another client asks for control. Approving first releases
                                    // this client's own control and then answers; an explicit
                                    // refusal sends a deny. If IsApprove is null, nothing is sent.
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        ApproveControlDialog dialog = new ApproveControlDialog(msgJson["name"].ToString());
                                        DialogManager.Register(dialog, DialogManager.Type.Others);
                                        dialog.ShowDialog();
                                        if (dialog.IsApprove == true)
                                        {
                                            ControlRelease();
                                            String approveStr = new JsonFactory().GetControlApproveJson();
                                            _client.Send(approveStr, InfoType.Command);
                                        }
                                        else if (dialog.IsApprove == false)
                                        {
                                            String denyStr = new JsonFactory().GetControlDenyJson();
                                            _client.Send(denyStr, InfoType.Command);
                                        }
                                    }));
                                    break;
                                case "feedback":
                                    // The host is waiting on the current controller. If the user
                                    // ends the wait dialog with a true result, the request is
                                    // withdrawn and _castRequest is cleared.
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        String name = msgJson["controllerName"].ToString();
                                        WaitDialog dialog = new WaitDialog(WaitDialog.Type.Control, name);
                                        DialogManager.Register(dialog, DialogManager.Type.Wait);
                                        dialog.ShowDialog();
                                        if (dialog.DialogResult == true)
                                        {
                                            _castRequest = false;
                                            String cancelStr = new JsonFactory().GetControlCancelJson();
                                            _client.Send(cancelStr, InfoType.Command);
                                        }
                                    }));
                                    break;
                                case "approve":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        // Without a pending request, control was handed over, so a
                                        // toast explains it; with a request, the flag is just
                                        // cleared.
                                        if (_castRequest == false)
                                        {
                                            Toast toast = new Toast(LormeLix.Properties.Resources.Toast_Host_Become);
                                            toast.Show();
                                        }
                                        else
                                        {
                                            _castRequest = false;
                                        }
                                        IsController = true;
                                        MainWindow window = Application.Current.MainWindow as MainWindow;
                                        if (window.GridControlRequest.Visibility == Visibility.Visible)
                                        {
                                            DialogManager.Dialog.Close();
                                            window.GridControlRequest.Visibility = Visibility.Collapsed;
                                            window.GridControlMain.Visibility = Visibility.Visible;
                                        }
                                        // Loads the host settings and rebuilds the device list.
                                        // Each row whose IP equals Util.IPByHost is marked as this
                                        // client. When the list is not empty it must contain this
                                        // client's row, whose touch and annotation permissions are
                                        // copied into the render window.
                                        ControlMode = msgJson["mode"].ToString();
                                        MirrorConfirm = (bool)msgJson["mirrorConfirm"];
                                        ConnectionWindow = (bool)msgJson["connectionWindow"];
                                        DeviceCount = (int)msgJson["total"];
                                        JsonData list = msgJson["data"]["list"];
                                        ControlDeviceList.Clear();
                                        for (int i = 0; i < list.Count; i++)
                                        {
                                            ControlDeviceList.Add(new ControlDeviceInfo()
                                            {
                                                Name = list[i]["name"].ToString(),
                                                IP = list[i]["ip"].ToString(),
                                                Status = (Status)(int)list[i]["status"],
                                                Annotation = (bool)list[i]["annotation"],
                                                Touch = (bool)list[i]["touch"],
                                                Visible = (bool)list[i]["visible"],
                                                IsHost = list[i]["ip"].ToString() == Util.IPByHost,
                                            });
                                        }
                                        if (ControlDeviceList.Count > 0)
                                        {
                                            ControlDeviceInfo info = ControlDeviceList.Where(x => x.IP == Util.IPByHost).First();
                                            _renderWindow.IsTouchEnabled = info.Touch;
                                            _renderWindow.IsAnnotationEnabled = info.Annotation;
                                        }
                                        SetIsFirstOrLastMemberInGroup();
                                    }));
                                    break;
                                case "deny":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        // The current dialog's Tag holds its DialogManager.Type. A
                                        // pending wait dialog is replaced by the refusal message;
                                        // any other dialog is just closed.
                                        if ((DialogManager.Type)DialogManager.Dialog.Tag == DialogManager.Type.Wait)
                                        {
                                            _castRequest = false;
                                            DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Wait_Control_Title, LormeLix.Properties.Resources.Dialog_Deny_Control_Description, "OK"), DialogManager.Type.Others);
                                            DialogManager.Dialog.ShowDialog();
                                        }
                                        else
                                        {
                                            DialogManager.Dialog.Close();
                                        }
                                    }));
                                    break;
                                case "cancel":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        DialogManager.Dialog.Close();
                                    }));
                                    break;
                                case "abandon":
                                    // The host took control back: after the toast and closing the
                                    // open dialog, local controller state and the control grid are
                                    // cleared.
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        Toast toast = new Toast(LormeLix.Properties.Resources.Toast_Host_Disable);
                                        toast.Show();
                                        DialogManager.Dialog.Close();
                                        ControlRelease();
                                    }));
                                    break;
                                case "forbid":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Forbid_Control_Title, LormeLix.Properties.Resources.Dialog_Forbid_Control_Description, "OK"), DialogManager.Type.Others);
                                        DialogManager.Dialog.ShowDialog();
                                    }));
                                    break;
                            }
                            break;
                        case "hostRefresh":
                            // Unlike the other control branches, these bound properties are set
                            // directly on the socket thread.
                            ControlMode = msgJson["mode"].ToString();
                            MirrorConfirm = (bool)msgJson["mirrorConfirm"];
                            ConnectionWindow = (bool)msgJson["connectionWindow"];
                            break;
                        case "clientRefresh":
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                switch (msgJson["action"].ToString())
                                {
                                    case "refreshConnection":
                                        // A connecting client goes to the top of the list with no
                                        // annotation or touch rights and visible. A disconnecting
                                        // one removes the first row matching both IP and name;
                                        // rows that don't match are left alone.
                                        if ((bool)msgJson["connection"])
                                        {
                                            ControlDeviceList.Insert(0, new ControlDeviceInfo()
                                            {
                                                Name = msgJson["name"].ToString(),
                                                IP = msgJson["ip"].ToString(),
                                                Status = (Status)(int)msgJson["status"],
                                                Annotation = false,
                                                Touch = false,
                                                Visible = true,
                                            });
                                        }
                                        else
                                        {
                                            IEnumerable<ControlDeviceInfo> devices = ControlDeviceList.Where(x => x.IP == msgJson["ip"].ToString() && x.Name == msgJson["name"].ToString());
                                            if (devices.Count() > 0)
                                            {
                                                ControlDeviceList.Remove(devices.First());
                                            }
                                        }
                                        break;
                                    case "refreshAll":
                                        JsonData list = msgJson["list"];
                                        ControlDeviceList.Clear();
                                        for (int i = 0; i < list.Count; i++)
                                        {
                                            ControlDeviceList.Add(new ControlDeviceInfo()
                                            {
                                                Name = list[i]["name"].ToString(),
                                                IP = list[i]["ip"].ToString(),
                                                Status = (Status)(int)list[i]["status"],
                                                Annotation = (bool)list[i]["annotation"],
                                                Touch = (bool)list[i]["touch"],
                                                Visible = (bool)list[i]["visible"],
                                                IsHost = list[i]["ip"].ToString() == Util.IPByHost,
                                            });
                                        }
                                        break;
                                    case "refreshClient":
                                        // A toast appears only when a permission goes from enabled
                                        // to disabled; the new values are applied afterwards in
                                        // every case.
                                        if (((bool)msgJson["annotation"]) != true && _renderWindow.IsAnnotationEnabled == true)
                                        {
                                            Toast toastAnnotation = new Toast(LormeLix.Properties.Resources.Toast_Annotation_Forbid);
                                            toastAnnotation.Show();
                                        }
                                        if (((bool)msgJson["touch"]) != true && _renderWindow.IsTouchEnabled == true)
                                        {
                                            Toast toastTouch = new Toast(LormeLix.Properties.Resources.Toast_Touch_Forbid);
                                            toastTouch.Show();
                                        }
                                        _renderWindow.IsAnnotationEnabled = (bool)msgJson["annotation"];
                                        _renderWindow.IsTouchEnabled = (bool)msgJson["touch"];
                                        break;
                                }
                                // Every clientRefresh action ends by recounting members and
                                // recomputing group boundaries for the sorted grid.
                                DeviceCount = ControlDeviceList.Count();
                                SetIsFirstOrLastMemberInGroup();
                            }));
                            break;
                    }
                    break;
                //Cast
                case "castRequest":
                    switch (msgJson["cmd"].ToString())
                    {
                        case "request":
                            // Another client asks to cast a category and URL. Approve or deny is
                            // answered as for control requests, and no answer is sent when
                            // IsApprove is null.
                            Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                ApproveCastDialog dialog = new ApproveCastDialog(msgJson["name"].ToString(), msgJson["category"].ToString(), msgJson["url"].ToString());
                                DialogManager.Register(dialog, DialogManager.Type.Others);
                                dialog.ShowDialog();
                                if (dialog.IsApprove == true)
                                {
                                    string str = new JsonFactory().GetCastResponseApproveJson();
                                    _client.Send(str, InfoType.Command);
                                }
                                else if (dialog.IsApprove == false)
                                {
                                    string str = new JsonFactory().GetCastResponseDenyJson();
                                    _client.Send(str, InfoType.Command);
                                }
                            }));
                            break;
                        case "response":
                            switch (msgJson["action"].ToString())
                            {
                                case "feedback":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                     {
                                         String name = msgJson["controllerName"].ToString();
                                         WaitDialog dialog = new WaitDialog(WaitDialog.Type.Cast, name);
                                         DialogManager.Register(dialog, DialogManager.Type.Wait);
                                         dialog.ShowDialog();
                                         if (dialog.DialogResult == true)
                                         {
                                             ResetHomePage();
                                             String castCancelStr = new JsonFactory().GetCastResponseCancelJson();
                                             _client.Send(castCancelStr, InfoType.Command);
                                         }
                                     }));
                                    break;
                                case "approve":
                                    // The host approved this client's cast. The wait dialog closes
                                    // and the mode saved by StartService starts exactly as a
                                    // direct cast would.
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        DialogManager.Dialog.Close();
                                        switch (_mode)
                                        {
                                            case ServiceMode.Mirror:
                                            case ServiceMode.Camera:
                                            case ServiceMode.Display:
                                                SendStartCall();
                                                break;
                                            case ServiceMode.Image:
                                            case ServiceMode.Video:
                                                _mediaShareWindow.Service.SendMediaShareJson(0);
                                                break;

                                        }
                                    }));
                                    break;
                                case "deny":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Wait_Cast_Title, LormeLix.Properties.Resources.Dialog_Deny_Cast_Description, "OK"), DialogManager.Type.Others);
                                        DialogManager.Dialog.ShowDialog();
                                        ResetHomePage();
                                    }));
                                    break;
                                case "cancel": case "close":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        DialogManager.Dialog.Close();
                                    }));
                                    break;
                                case "forbid":
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        // A forbidden video also stops media playback on the host.
                                        // Every forbid returns to the home page, including unknown
                                        // categories, which show no dialog.
                                        switch (msgJson["category"].ToString())
                                        {
                                            case "video":
                                                String stopMediaStr = new JsonFactory().GetStopMediaJson();
                                                _client.Send(stopMediaStr, InfoType.Command);
                                                DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Forbid_Cast_Title, LormeLix.Properties.Resources.Dialog_Forbid_Cast_Video_Description, "OK"), DialogManager.Type.Others);
                                                DialogManager.Dialog.ShowDialog();
                                                break;
                                            case "all":
                                                DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Forbid_Cast_Title, LormeLix.Properties.Resources.Dialog_Forbid_Cast_All_Description, "OK"), DialogManager.Type.Others);
                                                DialogManager.Dialog.ShowDialog();
                                                break;
                                        }
                                        ResetHomePage();
                                    }));
                                    break;
                            }
                            break;
                    }
                    break;
                case "cast":
                    // Stores the cast quality mode and reconfigures the capturer at once; this
                    // does nothing unless a WebRTC session is connected.
                    _castMode = (int)msgJson["mode"];
                    SetVideoCapturer();
                    break;
                case "audio":
                    // Actions other than "enable" and "disable" leave the flag as it was but still
                    // reapply it.
                    switch (msgJson["action"].ToString())
                    {
                        case "enable":
                            _hostAudioEnable = true;
                            break;
                        case "disable":
                            _hostAudioEnable = false;
                            break;
                    }
                    SetAudioEnable();
                    break;
            }
        }

        /// <summary>
        /// Blocks until the dialog closes. Only a true DialogResult, from the cancel button,
        /// disconnects; a close from the "hostInfo" handler leaves the connection open.
        /// </summary>
        private void ShowWaitConnectDialog()
        {
            LormeLix.View.Dialog dialog = new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Connect_Title, LormeLix.Properties.Resources.Dialog_Connect_Description, LormeLix.Properties.Resources.Dialog_Cancel);
            DialogManager.Register(dialog, DialogManager.Type.Others);
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                this.Disconnect();
            }
            return;
        }

        /// <summary>
        /// Builds a fresh WebRTC service for the current mode and device, with a new render token.
        /// Handlers for receiving the host's screen, mirroring, camera and offer completion are
        /// attached before Start. Start is given the socket client, the host's SDP or an empty
        /// string, and the host size from "hostInfo".
        /// </summary>
        private unsafe void StartWebRTCService(string sdpHost)
        {
            _renderTokenSource = new CancellationTokenSource();
            _webRTCService = new WebRTCService();
            _webRTCService.RtcMode = _mode;
            _webRTCService.VideoDevice = _videoDevice;
            _webRTCService.OnStartReceiveHost += (WebRTCService context, JsonData msgJson) =>
            {
                Log.srvlog.Info("OnStartReceiveHost ");
                // Ignores callbacks from a service that a later "ready" or "offer" has already
                // replaced.
                if (_webRTCService != context)
                {
                    Log.srvlog.Error("Error: webRTCService context not match.");
                    return;
                }
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    bool touchEnabled = _renderWindow.IsTouchEnabled;
                    bool annotationEnabled = _renderWindow.IsAnnotationEnabled;
                    // A new render window replaces the old one, keeping its touch and annotation
                    // flags. If Direct3D 9 supports neither YV12 nor ARGB, the buffer timer is
                    // started for the copied-frame path.
                    _renderWindow = new RenderWindow();
                    _d3d9Service.InitDevice(_hostWidth, _hostHeight);
                    _d3d9Service.SetOffscreenFormat(true);
                    if (_d3d9Service.Status != Direct3D9Service.Direct3DStatus.Available_YV12 &&
                        _d3d9Service.Status != Direct3D9Service.Direct3DStatus.Available_ARGB)
                    {
                        _renderWindow.StartBufferTimer();
                    }
                    _renderWindow.Width = _hostWidth;
                    _renderWindow.Height = _hostHeight;
                    _renderWindow.IsController = IsController;
                    _renderWindow.SetHostInfo(_client, _hostWidth, _hostHeight);
                    _renderWindow.CalculateProperSize();
                    _renderWindow.IsTouchEnabled = touchEnabled;
                    _renderWindow.IsAnnotationEnabled = annotationEnabled;
                    _renderWindow.ButtonCapture.IsEnabled = CaptureEnabled;
                    _renderWindow.Show();
                    _renderWindow.Activate();
                }));
            };
            _webRTCService.OnRenderRemote += OnRenderRemote;
            _webRTCService.OnRenderARGBRemote += OnRenderARGBRemote;
            _webRTCService.OnStartClientMirror += (WebRTCService context, JsonData msgJson) =>
            {
                if (_webRTCService != context)
                {
                    Log.srvlog.Error("Error: webRTCService context not match.");
                    return;
                }
                // The Direct3D 11 capture service is created only in Direct3D capture mode and
                // reused if it already exists.
                if (Config.captureMode == Config.CaptureMode.Direct3D && _d3d11Service == null)
                {
                    _d3d11Service = new Direct3D11Service();
                }
                // Set before the loop starts so that SetVideoCapturer does not wait for a capture
                // that has not happened yet. StartCapture returns at its first await, so the
                // canvas opens while capture runs.
                _d3dCapture.Set();
                StartCapture();
                Application.Current.Dispatcher.Invoke(new Action(() => {
                    _clientCanvas = new LormeLix.ClientCanvas(_client);
                    _clientCanvas.ButtonCapture.IsEnabled = CaptureEnabled;
                    _clientCanvas.Show();
                }));
                if (Config.enableAudio)
                {
                    try
                    {
                        _audioCapture = new WasapiLoopbackCapture();
                        _audioCapture.DataAvailable += (s, a) =>
                        {
                            // Loopback audio is converted to 16-bit mono at Config.SampleRate,
                            // then pushed in frames of Config.FrameSamples samples, advancing
                            // FrameSamples times SampleSize bytes each time. If loopback capture
                            // fails to start, the mirror continues without audio.
                            byte[] data = Convert16BitsMono(a.Buffer, a.BytesRecorded, _audioCapture.WaveFormat);
                            fixed (byte* ptr = data)
                            {
                                int offset = 0;
                                while (offset < data.Length)
                                {
                                    _webRTCService.GetSession().WebRtc.PushAudio(ptr + offset, Config.BitsPerSample, Config.SampleRate, (ulong)Config.Channels, (ulong)Config.FrameSamples);
                                    offset += Config.FrameSamples * Config.SampleSize;
                                }
                            }
                        };
                        _audioCapture.StartRecording();
                    }
                    catch
                    {
                        Log.srvlog.Info("WasapiLoopbackCapture is not available.");
                    }
                }
            };
            _webRTCService.OnStartCamera += (WebRTCService context, JsonData msgJson) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // The camera starts at the configured size. Only an ARGB-capable Direct3D 9
                    // device opens the webcam window, and only when none is already open;
                    // otherwise a DirectX error dialog is shown.
                    _captureWidth = Config.CameraWidth;
                    _captureHeight = Config.CameraHeight;
                    _d3d9ReInit = false;
                    _d3d9Service.InitDevice(_captureWidth, _captureHeight);
                    _d3d9Service.SetOffscreenFormat(true);
                    if (_d3d9Service.Status == Direct3D9Service.Direct3DStatus.Available_ARGB)
                    {
                        if (_webcamWindow == null)
                        {
                            _webcamWindow = new WebcamWindow(_client);
                            _webcamWindow.ButtonCapture.Click += (o, e) =>
                            {
                                _cameraSnapshotRequested = true;
                            };
                            _webcamWindow.Closed += (o, e) =>
                            {
                                _webcamWindow = null;
                            };
                            _webcamWindow.Show();
                            _webcamWindow.Activate();
                        }
                    }
                    else
                    {
                        DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Error_Title, LormeLix.Properties.Resources.Dialog_Error_DirectX_Description, "OK"), DialogManager.Type.Others);
                        DialogManager.Dialog.ShowDialog();
                    }
                    if (Config.enableAudio)
                    {
                        try
                        {
                            // The microphone records at the configured rate and channels but is
                            // not started here; SetAudioEnable starts it. Only whole frames are
                            // pushed: with 480 samples of 2 bytes and 2000 bytes recorded, frames
                            // at offsets 0 and 960 are sent and the last 80 bytes are dropped.
                            _micWave = new WaveIn();
                            _micWave.WaveFormat = new WaveFormat(Config.SampleRate, Config.Channels);
                            _micWave.DataAvailable += (s, a) =>
                            {
                                fixed (byte* ptr = a.Buffer)
                                {
                                    int offset = 0;
                                    while (offset + Config.FrameSamples * Config.SampleSize <= a.BytesRecorded)
                                    {
                                        _webRTCService.GetSession().WebRtc.PushAudio(ptr + offset, Config.BitsPerSample, Config.SampleRate, (ulong)Config.Channels, (ulong)Config.FrameSamples);
                                        offset += Config.FrameSamples * Config.SampleSize;
                                    }
                                }
                            };
                            _mmDeviceManager = new MMDeviceManager();
                            _mmDeviceManager.SetDefaultDeviceVolumeLevel();
                        }
                        catch (Exception e)
                        {
                            Log.srvlog.Info(e.Message);
                        }
                    }
                }));
            };
            _webRTCService.OnCreateOfferFinish += (WebRTCService context, JsonData msgJson) =>
            {
                // Once the offer is created, the capturer is sized for the current mode and cast
                // mode.
                SetVideoCapturer();
            };
            _webRTCService.Start(_client, sdpHost, _hostWidth, _hostHeight);
            return;
        }

        /// <summary>
        /// Does nothing without a connected session. Mirror clears the loop flag and waits up to
        /// Config.waitTimeOut for the loop to end. Only then does it reset the event for the next
        /// start and dispose capture. Camera and Display cancel pending draws, and Camera also
        /// releases the microphone and restores the volume. It changes MainWindow, so it runs on
        /// the UI thread.
        /// </summary>
        public void StopWebRTCService()
        {
            if (_webRTCService == null || !_webRTCService.GetSession().IsConnect)
            {
                return;
            }
            switch (_mode)
            {
                case ServiceMode.Mirror:
                    _isCapturing = false;
                    if (_captureEnd.WaitOne(Config.waitTimeOut))
                    {
                        _captureEnd.Reset();
                        _audioCapture?.Dispose();
                        _d3d11Service?.Dispose();
                        _d3d11Service = null;
                    }
                    break;
                case ServiceMode.Camera:
                    _renderTokenSource.Cancel();
                    _micWave?.Dispose();
                    _mmDeviceManager.ResetDefaultDeviceVolumeLevel();
                    _mmDeviceManager.Dispose();
                    break;
                case ServiceMode.Display:
                    _renderTokenSource.Cancel();
                    break;
            }
            _webRTCService.Stop();

            // After the session stops, Mirror disposes again, covering a loop that did not finish
            // in time; the Direct3D 11 service is then null. The mirror button is then unchecked.
            if (this._mode == ServiceMode.Mirror)
            {
                _audioCapture?.Dispose();
                _d3d11Service?.Dispose();
                _d3d11Service = null;
                (Application.Current.MainWindow as MainWindow).ButtonMirror.IsChecked = false;
            }
            return;
        }

        /// <summary>
        /// Filters the file dialog by mode. When a file is picked, it opens the share window, gives
        /// it the controller flag, shows it and starts sharing. On cancel it unchecks both media
        /// buttons and returns false, so callers send nothing.
        /// </summary>
        private bool InitMediaShare()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            switch (_mode)
            {
                case ServiceMode.Image:
                    openFileDialog.Filter = Config.ImageFilter;
                    break;
                case ServiceMode.Video:
                    openFileDialog.Filter = Config.VideoFilter;
                    break;
            }

            bool? result = openFileDialog.ShowDialog();
            if (result == true)
            {
                Log.srvlog.Debug("Select file in dialog");
                _mediaShareWindow = new MediaShareWindow(_client, _mode);
                _mediaShareWindow.Service.IsController = IsController;
                _mediaShareWindow.Show();
                _mediaShareWindow.Activate();
                _mediaShareWindow.Service.Start(openFileDialog.FileName);
                return true;
            }
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.ButtonPicture.IsChecked = false;
            window.ButtonVideo.IsChecked = false;
            return false;
        }

        private void LoadScreenshot(JsonData json)
        {
            // Only a reply with the screenshot callback id and a "url" downloads a file; any other
            // callback shows the failure dialog on top. Either way the capture buttons are enabled
            // again.
            if (int.Parse(json["callbackId"].ToString()) == Config.ScreenshotCallbackId && json.ContainsKey("url"))
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadFileCompleted += (object sender, AsyncCompletedEventArgs args) =>
                    {
                        CaptureEnabled = true;
                        if (args.Error == null)
                        {
                            new LormeLix.View.Toast(LormeLix.Properties.Resources.Dialog_Screenshot_Success_Description + LormeLix.Properties.Resources.Dialog_Screenshot_Path).Show();
                        }
                        else
                        {
                            new LormeLix.View.Toast(LormeLix.Properties.Resources.Dialog_Screenshot_Fail_Description).Show();
                        }
                    };
                    Uri url = new Uri(json["url"].ToString());
                    Log.srvlog.Info(String.Format("Download Image: {0}", url));
                    if (!Directory.Exists(Config.ScreenshotDirectory))
                    {
                        Directory.CreateDirectory(Config.ScreenshotDirectory);
                    }
                    // The file name is a local timestamp down to milliseconds, so consecutive
                    // screenshots get distinct names; the directory is created first if missing.
                    client.DownloadFileAsync(url, Config.ScreenshotDirectory + "\\" + DateTime.Now.ToString("yyyy_MMdd_HHmmss_fff") + Config.ScreenshotFormat);
                }
            }
            else
            {
                CaptureEnabled = true;
                DialogManager.Register(new LormeLix.View.Dialog(LormeLix.Properties.Resources.Dialog_Screenshot_Fail, LormeLix.Properties.Resources.Dialog_Screenshot_Fail_Description, "OK"), DialogManager.Type.Others);
                DialogManager.Dialog.Topmost = true;
                DialogManager.Dialog.ShowDialog();
            }
        }

        /// <summary>
        /// Receives ARGB frames from WebRTC for Display and Camera; other modes ignore them. The
        /// native buffer belongs to the session, so it is released at the end while the session is
        /// still connected, and nothing may use the pointer afterwards.
        /// </summary>
        private unsafe void OnRenderARGBRemote(byte* argb, uint w, uint h)
        {
            if (_webRTCService.RtcMode == ServiceMode.Display || _webRTCService.RtcMode == ServiceMode.Camera)
            {
                switch (_webRTCService.RtcMode)
                {
                    case ServiceMode.Display:
                        // Direct3D 9 draws into the render window when it supports ARGB; otherwise
                        // the frame is copied into the window's buffer.
                        if (_d3d9Service.Status == Direct3D9Service.Direct3DStatus.Available_ARGB)
                        {
                            _d3d9Service.DrawFrame((int)w, (int)h, (IntPtr)argb, _renderWindow, _renderWindow.d3dImage, _renderTokenSource.Token);
                        }
                        else
                        {
                            UpdateRenderView(argb, w, h);
                        }
                        break;
                    case ServiceMode.Camera:
                        if (_d3d9Service.Status == Direct3D9Service.Direct3DStatus.Available_ARGB)
                        {
                            // A frame at a new size posts a device re-initialisation to the UI
                            // thread, adopts the new size and is not drawn. For example, a 640x480
                            // frame while the size is 1280x720 switches the size to 640x480, and
                            // the following 640x480 frames are drawn.
                            if (w != _captureWidth || h != _captureHeight)
                            {
                                if (!_d3d9ReInit)
                                {
                                    _d3d9ReInit = true;
                                    Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                    {
                                        _d3d9Service.InitDevice((int)w, (int)h);
                                    }));
                                    _captureWidth = (int)w;
                                    _captureHeight = (int)h;
                                    _d3d9ReInit = false;
                                }
                            }
                            else
                            {
                                _d3d9Service.DrawFrame((int)w, (int)h, (IntPtr)argb, _webcamWindow, _webcamWindow.d3dImage, _renderTokenSource.Token);
                            }
                            if (_cameraSnapshotRequested)
                            {
                                // The source rows are packed at w times 4 bytes, while the
                                // bitmap's Stride can be larger. The copy therefore goes row by
                                // row, moving each pointer by its own row length.
                                Bitmap bitmap = new Bitmap((int)w, (int)h, PixelFormat.Format32bppArgb);
                                Rectangle rect = new Rectangle(0, 0, (int)w, (int)h);
                                BitmapData bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
                                IntPtr ptrFrom = (IntPtr)argb;
                                IntPtr ptrTo = bmpData.Scan0;
                                for (int i = 0; i < h; i++)
                                {
                                    SharpDX.Utilities.CopyMemory(ptrTo, ptrFrom, (int)w * 4);
                                    ptrFrom = IntPtr.Add(ptrFrom, (int)w * 4);
                                    ptrTo = IntPtr.Add(ptrTo, bmpData.Stride);
                                }
                                bitmap.UnlockBits(bmpData);
                                // The preview opens on the UI thread. Accepting it stops the
                                // WebRTC stream and hands the still image to the webcam window.
                                // The request flag is cleared at once, so one click gives one
                                // snapshot.
                                Application.Current.Dispatcher.BeginInvoke((Action)(() =>
                                {
                                    var imageSource = Util.BitmapToImageSource(bitmap);
                                    WebcamPreview dialog = new WebcamPreview();
                                    dialog.ImagePreview.Source = imageSource;
                                    DialogManager.Register(dialog, DialogManager.Type.Others);
                                    dialog.ShowDialog();
                                    if (dialog.DialogResult == true)
                                    {
                                        StopWebRTCService();
                                        _webcamWindow.StartCapture(imageSource);
                                    }
                                }));
                                _cameraSnapshotRequested = false;
                            }
                        }
                        break;
                }
                WebRtcSession session = _webRTCService.GetSession();
                if (session != null && session.IsConnect)
                {
                    session.WebRtc.DeleteRGBBuffer(argb);
                }
            }
        }

        /// <summary>
        /// YUV frames go straight to Direct3D 9 with their three plane strides, drawn into the
        /// render window for Display or the webcam window for Camera. The render token ends pending
        /// draws when the stream stops.
        /// </summary>
        private unsafe void OnRenderRemote(byte* y, byte* u, byte* v, uint strideY, uint strideU, uint strideV, uint w, uint h)
        {
            switch (_webRTCService.RtcMode)
            {
                case ServiceMode.Display:
                    _d3d9Service.DrawFrame((int)w, (int)h, (IntPtr)y, (IntPtr)u, (IntPtr)v, (int)strideY, (int)strideU, (int)strideV, _renderWindow, _renderWindow.d3dImage, _renderTokenSource.Token);
                    break;
                case ServiceMode.Camera:
                    _d3d9Service.DrawFrame((int)w, (int)h, (IntPtr)y, (IntPtr)u, (IntPtr)v, (int)strideY, (int)strideU, (int)strideV, _webcamWindow, _webcamWindow.d3dImage, _renderTokenSource.Token);
                    break;
            }
        }

        /// <summary>
        /// Path used when Direct3D 9 cannot draw ARGB: the frame is copied and queued on the render
        /// window's dispatcher into its frame buffer.
        /// </summary>
        private unsafe void UpdateRenderView(byte* argb, uint w, uint h)
        {
            // Copied here, since the caller deletes the frame's buffer when this returns.
            var bitmapSource = Util.FromNativePointer((IntPtr)argb, (int)w, (int)h, 4);
            _renderWindow.Dispatcher.BeginInvoke((Action)(() =>
            {
                // In debug mode each frame is also saved as test.png in the working directory,
                // overwriting the previous one.
                if (Config.debugMode)
                {
                    using (var stream = new FileStream(Environment.CurrentDirectory + @"\test.png", FileMode.Create))
                    {
                        var encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
                        encoder.Save(stream);
                    }
                }
                _renderWindow.buffer.AddFrame(bitmapSource);
            }));
        }

        /// <summary>
        /// Each pass runs CaptureFrame on the thread pool and also waits one frame interval, so
        /// frames come at most Config.captureFps per second. At 30 fps the interval is 1000/30 = 33
        /// ms in integer division. A slower capture stretches the pass. When the flag is cleared,
        /// the loop sets _captureEnd.
        /// </summary>
        private async void StartCapture()
        {
            _isCapturing = true;
            while (_isCapturing)
            {
                await Task.WhenAll(Task.Run(() => CaptureFrame()), Task.Delay(1000 / Config.captureFps));
            }
            _captureEnd.Set();
        }

        /// <summary>
        /// Re-sizes the stream after a display setting change, so the Direct3D 11 capture picks up
        /// the new screen size.
        /// </summary>
        private void ResizeMirror(object sender, EventArgs e)
        {
            SetVideoCapturer();
        }

        /// <summary>
        /// Needs a connected session. Mirror reconfigures only while the capture loop runs and no
        /// Direct3D capture is in flight within the timeout; frame pushing is paused during the
        /// device reset. Camera uses the configured camera size. Display leaves both sizes at 0.
        /// </summary>
        private void SetVideoCapturer()
        {
            if (_webRTCService == null || !_webRTCService.GetSession().IsConnect)
            {
                return;
            }
            int captureWidth = 0, captureHeight = 0;
            switch (_mode)
            {
                case ServiceMode.Mirror:
                    if (_isCapturing && _d3dCapture.WaitOne(Config.waitTimeOut))
                    {
                        _captureSkip = true;
                        _d3d11Service.Reset();
                        captureWidth = _d3d11Service.GetSize().Item1;
                        captureHeight = _d3d11Service.GetSize().Item2;
                    }
                    break;
                case ServiceMode.Camera:
                    captureWidth = Config.CameraWidth;
                    captureHeight = Config.CameraHeight;
                    break;
            }
            switch (_castMode)
            {
                case 0:
                    // Mode 0 sends at the capture size with the mode 0 bitrate.
                    _webRTCService?.GetSession().WebRtc.SetVideoCapturer(captureWidth, captureHeight, Config.captureFps, Config.CastBitrateMode0);
                    break;
                case 1:
                    // No capture size is known in display mode or when the capture did not answer in time.
                    if (captureHeight > 0)
                    {
                        // Mode 1 fixes the height and keeps the aspect ratio. Capturing 1920x1080
                        // with a height of 720 gives 720*1920/1080 = 1280 wide. Multiplying before
                        // dividing keeps integer division from truncating the ratio.
                        _webRTCService?.GetSession().WebRtc.SetVideoCapturer(Config.CastResolutionMode1 * captureWidth / captureHeight, Config.CastResolutionMode1, Config.captureFps, Config.CastBitrateMode1);
                    }
                    break;
                case 2:
                    // Mode 2 pauses mirror frames by leaving _captureSkip set, while the other
                    // modes resume them.
                    _captureSkip = true;
                    break;
            }
            if (_mode == ServiceMode.Mirror && _castMode != 2)
            {
                _captureSkip = false;
            }
            return;
        }

        /// <summary>
        /// Copies the top-left capture-sized area of the screen, scales it to the primary screen
        /// size in WPF units, and returns its pixels. For a 2560x1440 capture on a screen reporting
        /// 1280x720, the scale is 0.5. A 32-bit format gives (32+7)/8 = 4 bytes per pixel and a
        /// 1280*4 stride, so 1280*720*4 bytes.
        /// </summary>
        private byte[] CopyScreen()
        {
            int screenWidth = (int)(SystemParameters.PrimaryScreenWidth);
            int screenHeight = (int)(SystemParameters.PrimaryScreenHeight);
            double scaleX = screenWidth / (double)_captureWidth;
            double scaleY = screenHeight / (double)_captureHeight;
            Log.srvlog.Info(String.Format("CopyScreen: scaleX: {0}, scaleY: {1}", scaleX, scaleY));
            byte[] data = new byte[0];
            using (var bitmap = new Bitmap(_captureWidth, _captureHeight, PixelFormat.Format32bppRgb))
            {
                using (var gfxScreenshot = Graphics.FromImage(bitmap))
                {
                    gfxScreenshot.CopyFromScreen(new Point(0, 0), new Point(0, 0), new System.Drawing.Size(_captureWidth, _captureHeight));
                    var hBitmap = bitmap.GetHbitmap();
                    try
                    {
                        WriteableBitmap wb = new WriteableBitmap(
                            new TransformedBitmap(
                            Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()),
                                new ScaleTransform(scaleX, scaleY)));
                        int bytesPerPixel = (wb.Format.BitsPerPixel + 7) / 8;
                        int stride = screenWidth * bytesPerPixel;
                        data = new byte[screenHeight * stride];
                        wb.CopyPixels(data, stride, 0);
                    }
                    finally
                    {
                        // Always frees the GDI handle, even when the conversion throws.
                        DeleteObject(hBitmap);
                    }
                }
            }
            return data;
        }

        /// <summary>
        /// One mirror frame per call. It returns at once unless a mirror session with an active
        /// peer connection exists and pushing is not paused. Exceptions are logged so the capture
        /// loop continues. The finally block frees the pinned GDI buffer; a default GCHandle
        /// reports not allocated.
        /// </summary>
        private unsafe void CaptureFrame()
        {
            IntPtr ptr = IntPtr.Zero;
            GCHandle handle = new GCHandle();
            int width = 0;
            int height = 0;
            int stride = 0;
            try
            {
                if (_webRTCService == null ||
                    _webRTCService.RtcMode != ServiceMode.Mirror ||
                    _captureSkip)
                {
                    return;
                }
                WebRtcSession session = _webRTCService.GetSession();
                if (session != null && session.IsConnect && session.WebRtc.PeerConnectionActive())
                {
                    bool push = false;
                    switch (Config.captureMode)
                    {
                        case Config.CaptureMode.GDI:
                            _captureWidth = Util.ScreenResolutionWidth;
                            _captureHeight = Util.ScreenResolutionHeight;
                            handle = GCHandle.Alloc(CopyScreen(), GCHandleType.Pinned);
                            ptr = handle.AddrOfPinnedObject();
                            break;
                        case Config.CaptureMode.Direct3D:
                            // Resetting the event makes SetVideoCapturer wait until this capture
                            // has finished. A zero stride means no new frame, so only PushFrame is
                            // called. The event is set again even when no frame was produced.
                            _d3dCapture.Reset();
                            var result = _d3d11Service.ScreenCapture();
                            if (result.Item2 != 0)
                            {
                                push = true;
                                ptr = result.Item1;
                                stride = result.Item2;
                                width = _d3d11Service.GetSize().Item1;
                                height = _d3d11Service.GetSize().Item2;
                            }
                            _d3dCapture.Set();
                            break;
                    }

                    if (push)
                    {
                        session.WebRtc.SetYuvBuffer((byte*)ptr, width, height, stride);
                    }
                    session.WebRtc.PushFrame();
                }
            }
            catch (Exception e)
            {
                Log.srvlog.Error("Excption: " + e.Message);
            }
            finally
            {
                if (handle.IsAllocated)
                {
                    handle.Free();
                }
            }
        }

        /// <summary>
        /// Sorts the grid by Status and marks where each run of equal Status starts and ends. The
        /// first and last rows are marked outright. The loop then walks one index from the end and
        /// one from the start. For statuses A, A, B, only the B row becomes a first and only the
        /// second A becomes a last. A single row is marked as both.
        /// </summary>
        private void SetIsFirstOrLastMemberInGroup()
        {
            DataGrid dataGrid = (Application.Current.MainWindow as MainWindow).DataGridDeviceList;
            dataGrid.Items.SortDescriptions.Add(new SortDescription("Status", ListSortDirection.Ascending));
            if (dataGrid.Items.Count > 0)
            {
                var infos = dataGrid.Items.Cast<ControlDeviceInfo>().ToArray();
                infos.First().IsFirstMemberInGroup = true;
                infos.Last().IsLastMemberInGroup = true;
                for (int i = infos.Count() - 1, j = 0; i > 0 && j < infos.Count() - 1; i--, j++)
                {
                    infos[i].IsFirstMemberInGroup = infos[i].Status != infos[i - 1].Status;
                    infos[j].IsLastMemberInGroup = infos[j].Status != infos[j + 1].Status;
                }
            }
        }

        /// <summary>
        /// Unchecks the mirror and camera buttons and closes any media share window, returning to
        /// the idle home page.
        /// </summary>
        private void ResetHomePage()
        {
            MainWindow window = Application.Current.MainWindow as MainWindow;
            window.ButtonMirror.IsChecked = false;
            window.ButtonCamera.IsChecked = false;
            _mediaShareWindow?.Close();
        }

        /// <summary>
        /// Mirror and Camera open their window and connect out to the host's address for an upward
        /// stream. Display rebuilds the render window at the fixed TCP size, keeping its touch and
        /// annotation flags, and sets up Direct3D 9 with the same size. It then listens for the
        /// host and draws each YUV frame under a new render token.
        /// </summary>
        private void StartTcpMediaManager()
        {
            switch (_mode)
            {
                case ServiceMode.Mirror:
                    _clientCanvas = new ClientCanvas(_client);
                    _clientCanvas.ButtonCapture.IsEnabled = CaptureEnabled;
                    _clientCanvas.Show();
                    _tcpMediaManager = new TcpMediaManager(ServiceMode.Mirror);
                    _tcpMediaManager.Connect(_client.hostIP);
                    break;
                case ServiceMode.Camera:
                    _webcamWindow = new WebcamWindow(_client);
                    _webcamWindow.ButtonCapture.Click += (o, e) =>
                    {
                        _cameraSnapshotRequested = true;
                    };
                    _webcamWindow.Closed += (o, e) =>
                    {
                        _webcamWindow = null;
                    };
                    _webcamWindow.Show();
                    _webcamWindow.Activate();
                    _tcpMediaManager = new TcpMediaManager(ServiceMode.Camera);
                    _tcpMediaManager.Connect(_client.hostIP);
                    break;
                case ServiceMode.Display:
                    _renderTokenSource = new CancellationTokenSource();
                    bool touchEnabled = _renderWindow.IsTouchEnabled;
                    bool annotationEnabled = _renderWindow.IsAnnotationEnabled;
                    _renderWindow = new RenderWindow();
                    _renderWindow.Width = Config.TcpReceiveWidth;
                    _renderWindow.Height = Config.TcpReceiveHeight;
                    _renderWindow.SetHostInfo(_client, Config.TcpReceiveWidth, Config.TcpReceiveHeight);
                    _renderWindow.CalculateProperSize();
                    _renderWindow.IsTouchEnabled = touchEnabled;
                    _renderWindow.IsAnnotationEnabled = annotationEnabled;
                    _renderWindow.ButtonCapture.IsEnabled = CaptureEnabled;
                    _renderWindow.Show();
                    _renderWindow.Activate();
                    _d3d9Service.InitDevice(Config.TcpReceiveWidth, Config.TcpReceiveHeight);
                    _d3d9Service.SetOffscreenFormat(false);
                    _tcpMediaManager = new TcpMediaManager(ServiceMode.Display);
                    _tcpMediaManager.YUVCallback += (IntPtr y, IntPtr u, IntPtr v, int strideY, int strideU, int strideV) =>
                    {
                        _d3d9Service.DrawFrame(Config.TcpReceiveWidth, Config.TcpReceiveHeight, y, u, v, strideY, strideU, strideV, _renderWindow, _renderWindow.d3dImage, _renderTokenSource.Token);
                    };
                    _tcpMediaManager.Listen();
                    break;
            }
        }

        /// <summary>
        /// The transport is closed before the stop command is sent. Display also cancels the render
        /// token so queued draws end.
        /// </summary>
        public void StopTcpMediaManager()
        {
            _tcpMediaManager.Close();
            switch (_mode)
            {
                case ServiceMode.Mirror:
                case ServiceMode.Camera:
                    string upStr = new JsonFactory().GetStopCallTcpJson("up");
                    _client.Send(upStr, InfoType.Command);
                    break;
                case ServiceMode.Display:
                    _renderTokenSource.Cancel();
                    string downStr = new JsonFactory().GetStopCallTcpJson("down");
                    _client.Send(downStr, InfoType.Command);
                    break;
            }
        }

        /// <summary>
        /// Wraps the recorded bytes as a wave stream in the given format. It converts them to float
        /// samples, resamples to Config.SampleRate, returns to 16 bits and mixes both channels at
        /// half volume into mono. 480 stereo float frames (3840 bytes) at the same rate become 480
        /// mono samples, 960 bytes. The stereo step needs two-channel input, and zero length
        /// returns an empty array.
        /// </summary>
        public byte[] Convert16BitsMono(byte[] input, int length, WaveFormat format)
        {
            if (length == 0)
            {
                return new byte[0];
            }
            using (MemoryStream ms = new System.IO.MemoryStream(input, 0, length)) 
            {
                using (RawSourceWaveStream stream = new RawSourceWaveStream(ms, format))
                {
                    StereoToMonoProvider16 provider = new StereoToMonoProvider16(new SampleToWaveProvider16(new WdlResamplingSampleProvider(new WaveToSampleProvider(stream), Config.SampleRate)));
                    provider.RightVolume = 0.5f;
                    provider.LeftVolume = 0.5f;
                    byte[] data = new byte[length];
                    using (MemoryStream convert_ms = new MemoryStream()) 
                    {
                        int read;
                        // Reads until the chain is drained, since a single Read may return only
                        // part of the converted audio.
                        while ((read = provider.Read(data, 0, length)) > 0)
                        {
                            convert_ms.Write(data, 0, read);
                        }
                        return convert_ms.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Marks the request as this client's own so the later "approve" skips the handover toast.
        /// </summary>
        public void SendControlRequest()
        {
            _castRequest = true;
            String str = new JsonFactory().GetControlRequestJson();
            _client.Send(str, InfoType.Command);
        }

        public void SendControlAbandon()
        {
            String str = new JsonFactory().GetControlAbandonJson();
            _client.Send(str, InfoType.Command);
        }

        public void SendControlTransfer(String name, String ip)
        {
            String str = new JsonFactory().GetControlTransferJson(name, ip);
            _client.Send(str, InfoType.Command);
        }

        /// <summary>
        /// Sends one member's status and permission flags so the host can apply them to that
        /// client.
        /// </summary>
        public void SendClientRefresh(ControlDeviceInfo info)
        {
            String str = new JsonFactory().GetClientRefreshJson(info.Name, info.IP, (int)info.Status, info.Annotation, info.Touch, info.Visible);
            _client.Send(str, InfoType.Command);
        }

        public void SendHostRefresh(bool mirrorConfirm, bool connectionWindow, String mode)
        {
            String str = new JsonFactory().GetHostRefreshJson(mirrorConfirm, connectionWindow, mode);
            _client.Send(str, InfoType.Command);
        }

        /// <summary>
        /// Choosing this client's own row gives control back to the host instead of transferring it
        /// to itself.
        /// </summary>
        public void HostTransfer(ControlDeviceInfo info)
        {
            if (info.IP == Util.IPByHost) {
                SendControlAbandon();
            }
            else
            {
                SendControlTransfer(info.Name, info.IP);
            }
        }

        /// <summary>
        /// Clears controller state and collapses the control grid. It runs before approving another
        /// client's request and when the host takes control back.
        /// </summary>
        private void ControlRelease()
        {
            IsController = false;
            (Application.Current.MainWindow as MainWindow).SetGridControlCollapsed();
        }
    }
}
