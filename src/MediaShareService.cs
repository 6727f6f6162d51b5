/*
 * Shares local images or videos with a receiver. Start lists the files with the mode's extensions
 * in the chosen file's folder and makes one HTTP URL per file. It serves them through HttpService
 * and sets Index, which loads a preview into ImageSource and updates the file label and navigation
 * buttons. Each Send method builds its JSON with a new JsonFactory and sends it through the
 * SocketClientService as a command. SendMediaShareJson splits the URL list into chunks sent 100 ms
 * apart. Stop shuts down the HTTP service and tells the receiver to stop.
 */
using LormeLix.Utils.HttpServer;
using FFMediaToolkit.Decoding;
using FFMediaToolkit.Graphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using WebRtc.NET.Utils;

namespace LormeLix
{
    public class MediaShareService : Notifier
    {
        private SocketClientService _client;
        /// <summary>
        /// Full local paths. After Start(string) this list runs parallel to UrlList, so one index
        /// names the same file in both.
        /// </summary>
        private List<String> _fileList = new List<string>();
        private int _index = 0;
        private ImageSource _imageSource;
        private Visibility _imageVisibility;
        private int _videoCurrentTime;
        private int _videoDuration;
        private bool _isVideoPlaying;
        private string _fileName;
        private bool _isController = false;
        private Visibility _buttonPreviousVisibility = Visibility.Collapsed;
        private Visibility _buttonNextVisibility = Visibility.Collapsed;
        private bool _captureEnabled = true;
        /// <summary>
        /// Fixed at construction. It selects the extension list, the kind of preview and the
        /// mediaType in outgoing messages.
        /// </summary>
        private ServiceMode _mode = ServiceMode.None;

        public MediaShareService(SocketClientService client, ServiceMode mode)
        {
            _mode = mode;
            _client = client;

            // Image mode copies CaptureEnabled from the main window's ServiceManager. This
            // requires the main window to be a MainWindow whose DataContext is a ServiceManager;
            // otherwise the casts yield null and the access throws.
            if (mode == ServiceMode.Image)
            {
                MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
                CaptureEnabled = (mainWindow.DataContext as ServiceManager).CaptureEnabled;
            }
        }

        public void Start(string fileName)
        {
            Log.srvlog.Debug("MediaSahre Service Start.");
            //add file list for navigation
            _fileList.Clear();
            UrlList = new List<string>();
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(fileName)))
            {
                // The extension is lower-cased before the lookup, so ".JPG" matches a list entry
                // ".jpg"; list entries need the leading dot.
                List<string> types = _mode == ServiceMode.Image ? Config.ImageTypeList : Config.VideoTypeList;
                string ext = Path.GetExtension(file).ToLower();
                if (types.Contains(ext))
                {
                    _fileList.Add(file);
                    UrlList.Add(string.Format("http://{0}:{1}", Util.GetLocalIPAddress(), Config.HttpServerPort) + "/media/" + Uri.EscapeDataString(file.Split('\\').Last()));
                }
            }

            // This must follow the loop, because the Index setter reads both lists and
            // UrlList.Count. fileName must match a listed path exactly, since IndexOf returns -1
            // otherwise.
            Index = _fileList.IndexOf(fileName);

            if (_mode == ServiceMode.Image)
            {
                PreviewUrl = UrlList[Index];
                HttpService.Start(Path.GetDirectoryName(fileName), null);
            }
            else
            {
                // In Video mode, setting Index has already decoded frame 0 into ImageSource. That
                // frame is encoded as JPEG and served under a random preview URL.
                PreviewUrl = string.Format("http://{0}:{1}", Util.GetLocalIPAddress(), Config.HttpServerPort) + string.Format("/{0}/{1}", "preview", Guid.NewGuid());
                var image = new JpegBitmapEncoder { Frames = { BitmapFrame.Create((BitmapSource)ImageSource) } };
                var stream = new MemoryStream();
                image.Save(stream);
                HttpService.Start(Path.GetDirectoryName(fileName), stream);
            }
        }

        /// <summary>
        /// Shares a single in-memory picture under one random preview URL. _fileList and Index are
        /// left unchanged, so FileName and the buttons keep their previous values.
        /// </summary>
        public void Start(BitmapSource source)
        {
            ImageSource = source;
            UrlList = new List<string>();
            UrlList.Add(string.Format("http://{0}:{1}", Util.GetLocalIPAddress(), Config.HttpServerPort) + string.Format("/{0}/{1}", "preview", Guid.NewGuid()));
            var image = new JpegBitmapEncoder { Frames = { BitmapFrame.Create(source) } };
            var stream = new MemoryStream();
            image.Save(stream);
            HttpService.Start(string.Empty, stream);
        }

        public void Stop()
        {
            HttpService.Stop();
            string jsonString = new JsonFactory().GetStopMediaJson();
            _client.Send(jsonString, SocketClientService.InfoType.Command);
        }

        /// <summary>
        /// Example: with 25 URLs and a partition size of 10, totalPartition is (24 / 10) + 1 = 3.
        /// The chunks then hold 10, 10 and 5 URLs with currentPartition 1, 2 and 3. The partition
        /// size must be positive.
        /// </summary>
        public async void SendMediaShareJson(int startTimeMs = 0)
        {
            if (UrlList.Count > 0)
            {
                int partition = Config.MediaSharePartition;
                int totalPartition = ((UrlList.Count - 1) / partition) + 1;
                for (int i = 0; i < totalPartition; i++)
                {
                    List<string> urlList = UrlList.Skip(i * partition).Take(partition).ToList();
                    string jsonString = new JsonFactory().GetMediaShareJson(_mode, urlList, Index, i + 1, totalPartition, startTimeMs);
                    _client.Send(jsonString, SocketClientService.InfoType.Command);

                    // Being async void, the method returns to its caller at the first delay, and
                    // the caller cannot await it or catch its exceptions.
                    await Task.Delay(100);
                }
            }
        }

        public void SendMediaIndexJson(ServiceMode mode)
        {
            string jsonString = new JsonFactory().GetMediaIndexJson(mode, Index);
            _client.Send(jsonString, SocketClientService.InfoType.Command);
        }

        public void SendPauseMediaJson()
        {
            string jsonString = new JsonFactory().GetPauseMediaJson();
            _client.Send(jsonString, SocketClientService.InfoType.Command);
        }

        public void SendResumeMediaJson()
        {
            string jsonString = new JsonFactory().GetResumeMediaJson();
            _client.Send(jsonString, SocketClientService.InfoType.Command);
        }

        public void SendSeekMediaJson()
        {
            // Sends the current VideoCurrentTime, so that property must be set before calling.
            string jsonString = new JsonFactory().GetSeekMediaJson(VideoCurrentTime);
            _client.Send(jsonString, SocketClientService.InfoType.Command);
        }

        public void SendScreenshotJson()
        {
            string jsonString = new JsonFactory().GetScreenShotJson();
            _client.Send(jsonString, SocketClientService.InfoType.Command);
        }

        public string GetCurrentFilePath()
        {
            return _fileList[Index];
        }

        public string PreviewUrl { get; set; }

        public List<string> UrlList { get; set; }

        public int Index
        {
            get
            {
                return _index;
            }
            set
            {
                _index = value;
                string file = _fileList[value];
                // For Index 2 of five files this gives "name.jpg (3/5)". Previous is hidden on the
                // first item and Next on the last.
                FileName = $"{file.Split('\\').Last()} ({Index + 1}/{UrlList.Count})";
                ButtonPreviousVisibility = Index == 0 ? Visibility.Collapsed : Visibility.Visible;
                ButtonNextVisibility = Index == _fileList.Count - 1 ? Visibility.Collapsed : Visibility.Visible;
                switch (_mode)
                {
                    case ServiceMode.Image:
                        ImageSource = Util.ImageSourceFromUri(new Uri(file));
                        break;

                    case ServiceMode.Video:
                        // Opens the video only to read frame 0 for the preview; the using block
                        // closes the file afterwards.
                        using (var mediaFile = MediaFile.Open(file))
                        {
                            ImageSource = ToBitmap(mediaFile.Video.ReadFrame(0));
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Converts the frame bytes to a 96-DPI Bgr24 BitmapSource. The array is pinned only while
        /// BitmapSource.Create runs, and its stride and length come from the frame data.
        /// </summary>
        private unsafe BitmapSource ToBitmap(ImageData bitmapData)
        {
            fixed (byte* ptr = &bitmapData.Data.ToArray()[0])
            {
                return BitmapSource.Create(
                    bitmapData.ImageSize.Width,
                    bitmapData.ImageSize.Height,
                    96.0,
                    96.0,
                    System.Windows.Media.PixelFormats.Bgr24,
                    null,
                    (IntPtr)ptr,
                    bitmapData.Data.Length,
                    bitmapData.Stride);
            }
        }

        /// <summary>
        /// This and the following properties store their values through the base class's SetField,
        /// which the rest of the UI reads.
        /// </summary>
        public ImageSource ImageSource
        {
            get
            {
                return _imageSource;
            }
            set
            {
                SetField(ref _imageSource, value);
            }
        }

        public Visibility ImageVisibility
        {
            get
            {
                return _imageVisibility;
            }
            set
            {
                SetField(ref _imageVisibility, value);
            }
        }

        public Visibility ButtonPreviousVisibility
        {
            get
            {
                return _buttonPreviousVisibility;
            }
            set
            {
                SetField(ref _buttonPreviousVisibility, value);
            }
        }

        public Visibility ButtonNextVisibility
        {
            get
            {
                return _buttonNextVisibility;
            }
            set
            {
                SetField(ref _buttonNextVisibility, value);
            }
        }

        public int VideoCurrentTime
        {
            get
            {
                return _videoCurrentTime;
            }
            set
            {
                SetField(ref _videoCurrentTime, value);
            }
        }

        public int VideoDuration
        {
            get
            {
                return _videoDuration;
            }
            set
            {
                SetField(ref _videoDuration, value);
            }
        }

        public bool IsVideoPlaying
        {
            get
            {
                return _isVideoPlaying;
            }
            set
            {
                SetField(ref _isVideoPlaying, value);
            }
        }

        public string FileName
        {
            get
            {
                return _fileName;
            }
            set
            {
                SetField(ref _fileName, value);
            }
        }

        public bool IsController
        {
            get
            {
                return _isController;
            }
            set
            {
                SetField(ref _isController, value);
            }
        }

        public bool CaptureEnabled
        {
            get
            {
                return _captureEnabled;
            }
            set
            {
                SetField(ref _captureEnabled, value);
            }
        }
    }
}
