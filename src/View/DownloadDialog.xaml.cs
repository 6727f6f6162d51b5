/*
 * Downloads the update installer named by WebService.InstaShare_Info, cancels the download if
 * progress stalls, and launches the installer only when Windows reports a trusted Authenticode
 * signature. StartDownload runs from the constructor: progress events refresh a timestamp and the
 * progress bar, a DispatcherTimer compares that timestamp against the timeout, and a finished
 * download is checked through IsSignatureTrusted and WinVerifyTrust. The application shuts down on
 * every outcome, after starting the installer on success or after logging the error otherwise.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Net;
using System.Runtime.InteropServices;
using System.Web;

using LormeLix.Properties;

using WebRtc.NET;
using WebRtc.NET.Utils;

namespace LormeLix.View
{
    /// <summary>
    /// DownloadDialog.xaml 的互動邏輯
    /// </summary>
    public partial class DownloadDialog : Window
    {
        [DllImport("wintrust.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

        /// <summary>
        /// Policy GUID for the generic Authenticode verification action passed to WinVerifyTrust.
        /// </summary>
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const int WTD_UI_NONE = 2;
        private const int WTD_CHOICE_FILE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }

        /// <summary>
        /// Time of the last progress event; the stall check in StartDownload measures idle time
        /// from this value, so the count starts at construction.
        /// </summary>
        private DateTime _timestamp = DateTime.Now;
        public DownloadDialog()
        {
            this.InitializeComponent();
            this.StartDownload();
        }
        public async void StartDownload()
        {
            (bool flag, string url, string version) info = WebService.InstaShare_Info;
            using (var webClient = new WebClient())
            {
                // Download file and check timeout
                webClient.DownloadProgressChanged += (o, e) =>
                {
                    _timestamp = DateTime.Now;
                    this.ProgressBarDownload.Value = e.ProgressPercentage;
                };

                var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(Config.DownloadTimeout) };
                timer.Tick += (o, e) =>
                {
                    // Cancels only when no progress arrived for longer than one interval; with a
                    // 5000 ms timeout, a tick 6000 ms after the last progress event cancels, but a
                    // tick 4000 ms after it does not.
                    if ((DateTime.Now - _timestamp).TotalMilliseconds > timer.Interval.TotalMilliseconds)
                    {
                        webClient.CancelAsync();
                        timer.Stop();
                    }
                };
                timer.Start();

                // The URL from the service info is percent-decoded before the request is made.
                var url = HttpUtility.UrlDecode(info.url).ToString();
                Log.srvlog.Debug("UrlDecode: " + url);

                // Maps the task outcome to one string: null on success, a fixed marker when the
                // stall timer canceled the download, or the exception text on failure.
                string error = await webClient.DownloadFileTaskAsync(url, Config.DownloadFile)
                .ContinueWith(task => { return (task.IsCanceled) ? "DownloadIsCanceled" : task.Exception?.ToString(); });
                // The signature is checked only after a successful download, so a null error below
                // means both steps passed.
                if (error == null && !IsSignatureTrusted(Config.DownloadFile))
                {
                    error = "The installer has no trusted signature.";
                }

                if (error == null)
                {
                    Process.Start(new ProcessStartInfo(Config.DownloadFile) { UseShellExecute = true });
                    Application.Current.Shutdown();
                }
                else
                {
                    Log.srvlog.Debug("OTA Download Fail: " + error);
                    Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// True only when the file carries an Authenticode signature that matches its content and
        /// chains to a root that Windows trusts.
        /// </summary>
        private static bool IsSignatureTrusted(string path)
        {
            // cbStruct must hold the marshaled size, because WinVerifyTrust uses it to validate
            // the structure.
            var fileInfo = new WinTrustFileInfo { cbStruct = Marshal.SizeOf<WinTrustFileInfo>(), pcwszFilePath = path };
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            Marshal.StructureToPtr(fileInfo, pFile, false);
            try
            {
                var data = new WinTrustData
                {
                    cbStruct = Marshal.SizeOf<WinTrustData>(),
                    dwUIChoice = WTD_UI_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile,
                };
                // WTD_UI_NONE keeps WinVerifyTrust from showing any dialog; any non-zero return,
                // including one for an unsigned or altered file, counts as untrusted.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the marshaled path string inside the block before
                // FreeHGlobal releases the block itself.
                Marshal.DestroyStructure<WinTrustFileInfo>(pFile);
                Marshal.FreeHGlobal(pFile);
            }
        }
    }
}
