using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;

namespace LormeLix
{
    /// <summary>
    /// Settings of the client. The host port, heartbeat words and mDNS service names are shared
    /// with the display (stubs/Display). The canvas colours are properties, so that classes which
    /// only read the other members load where WPF does not.
    /// </summary>
    public static class Config
    {
        public enum CaptureMode
        {
            GDI,
            Direct3D,
        }

        //display protocol
        public const ushort hostPort = 52000;
        public const string socketHi = "hi";
        public const string socketAck = "ack";
        public const int heartbeatMs = 3000;
        public const string lormelixService = "_lormelix._tcp";
        public const string lormelixServiceLocal = "_lormelix._tcp.local.";
        public const int zeroConfRefreshMilliseconds = 5000;

        //network test
        public const ushort miracastHostTcpPort = 52002;
        public const ushort miracastClientTcpPort = 52003;
        public const string miracastTestService = "lormelix-test.local";
        public const int miracastPressTimeout = 2000;
        public const int miracastUdpTimeout = 3000;

        //media share
        public const ushort HttpServerPort = 52001;
        public const int MediaSharePartition = 10;
        public const string ImageFilter = "Image files|*.jpg;*.jpeg;*.png;*.bmp;*.gif";
        public const string VideoFilter = "Video files|*.mp4;*.mkv;*.mov;*.avi;*.wmv";
        public static readonly List<string> ImageTypeList = new List<string> { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
        public static readonly List<string> VideoTypeList = new List<string> { ".mp4", ".mkv", ".mov", ".avi", ".wmv" };

        //screen and camera cast
        public static CaptureMode captureMode = CaptureMode.Direct3D;
        public const int captureFps = 20;
        public const int Direct3D11CaptureTimeout = 100;
        public const int CameraDefaultIndex = 0;
        public const int CameraWidth = 1280;
        public const int CameraHeight = 720;
        public const int CastBitrateMode0 = 4000;
        public const int CastBitrateMode1 = 2000;
        public const int CastResolutionMode1 = 720;
        public static bool enableSTUNServer = false;
        public static bool enableAudio = true;
        public static bool yuvDecode = false;
        public const int webRTCdelay = 10;
        public const int waitTimeOut = 3000;
        public static bool debugMode = false;

        //audio pushed to the call: 10 ms frames of 16-bit mono
        public const int SampleRate = 48000;
        public const int Channels = 1;
        public const int BitsPerSample = 16;
        public const int SampleSize = BitsPerSample / 8 * Channels;
        public const int FrameSamples = SampleRate / 100;

        //TCP media path
        public static bool TcpEnabled = false;
        public const ushort TcpStreamPort = 52004;
        public const ushort TcpReceivePort = 52005;
        public const int TcpReceiveWidth = 1280;
        public const int TcpReceiveHeight = 720;

        //receive window, touch and annotation
        public const double renderWindowScale = 0.5;
        public const int MoveTimestamp = 30;
        public const int AnnotationWidth = 5;
        public const double HostAnnotationWidth = 5;
        public const double HostAnnotationHeight = 5;
        public const int ColorYellow = unchecked((int)0xFFFFD800);
        public const int ColorBlue = unchecked((int)0xFF0078D7);
        public const int ColorGreen = unchecked((int)0xFF10B010);
        public const int ColorRed = unchecked((int)0xFFE81123);
        public static Color CanvasYellow => ToColor(ColorYellow);
        public static Color CanvasBlue => ToColor(ColorBlue);
        public static Color CanvasGreen => ToColor(ColorGreen);
        public static Color CanvasRed => ToColor(ColorRed);

        //screenshot
        public const int ScreenshotCallbackId = 1;
        public const string ScreenshotFormat = ".png";
        public static readonly string ScreenshotDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "LormeLix");

        //update check
        public static string WebUrl = "http://localhost:52080/api/ota";
        public const string PackageName = "com.lormelix.client";
        public const int OTAVersion = 1010004;
        public const int DownloadTimeout = 10000;
        public static readonly string DownloadFile = Path.Combine(Path.GetTempPath(), "LormeLixSetup.exe");

        private static Color ToColor(int argb)
        {
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }
}
