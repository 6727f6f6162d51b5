using System;
using System.Windows;
using System.Diagnostics;
using System.Windows.Threading;
using System.Net;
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
                    if ((DateTime.Now - _timestamp).TotalMilliseconds > timer.Interval.TotalMilliseconds)
                    {
                        webClient.CancelAsync();
                        timer.Stop();
                    }
                };
                timer.Start();

                var url = HttpUtility.UrlDecode(info.url).ToString();
                Log.srvlog.Debug("UrlDecode: " + url);

                string error = await webClient.DownloadFileTaskAsync(url, Config.DownloadFile)
                .ContinueWith(task => { return (task.IsCanceled) ? "DownloadIsCanceled" : task.Exception?.ToString(); });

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
    }
}
