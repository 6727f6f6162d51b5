/*
 * Hosts media sharing in a window sized to a fraction of the primary screen, showing either an
 * image control or a video control bound to a MediaShareService created for that mode. In video
 * mode the capture button stops the video service and grabs the frame at the current playback time
 * with a muted MediaPlayer. It then starts a new image service with that frame. The back button
 * restarts a video service from the saved file path and time, and _recordPath and _recordTime
 * carry that position between the two handlers. Closing the window stops the current service and
 * unchecks the matching toggle on the main window.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using FFMediaToolkit.Graphics;

namespace LormeLix.View
{
    /// <summary>
    /// MediaShareWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MediaShareWindow : Window
    {
        /// <summary>
        /// Replaced on every switch between image and video, so Stop must be called on the old
        /// instance before the field is overwritten.
        /// </summary>
        public MediaShareService Service { get; set; }

        private SocketClientService _client;
        private ServiceMode _mode;

        private string _recordPath;
        private int _recordTime;

        /// <summary>
        /// The capture seeks 80 ms past the reported time, then waits 1000 ms before reading the
        /// frame.
        /// </summary>
        private const int TimestampDelay = 80;
        private const int WaitPositionDelay = 1000;

        public MediaShareWindow(SocketClientService client, ServiceMode mode)
        {
            InitializeComponent();
            _client = client;
            _mode = mode;

            // For example, a scale of 0.5 on a 1920 by 1080 screen gives a 960 by 540 window.
            Width = SystemParameters.PrimaryScreenWidth * Config.renderWindowScale;
            Height = SystemParameters.PrimaryScreenHeight * Config.renderWindowScale;

            // init MediaShareService.
            Service = new MediaShareService(client, mode);
            DataContext = Service;

            switch (mode)
            {
                case ServiceMode.Image:
                    ImageShareControl imageShareControl = new ImageShareControl
                    {
                        DataContext = Service
                    };
                    // A window opened directly in image mode has no video to return to, so the
                    // back button is hidden.
                    imageShareControl.ButtonBack.Visibility = Visibility.Collapsed;

                    BorderMediaShare.Child = imageShareControl;
                    break;

                case ServiceMode.Video:
                    VideoShareControl videoShareControl = new VideoShareControl()
                    {
                        DataContext = Service
                    };

                    videoShareControl.ButtonCapture.Click += ButtonCapture_Click;
                    BorderMediaShare.Child = videoShareControl;
                    break;
                default:
                    break;
            }
        }
        private async void ButtonCapture_Click(object sender, RoutedEventArgs e)
        {
            // Path and time are read before Stop, while the video service still holds them.
            _recordPath = Service.GetCurrentFilePath();
            _recordTime = Service.VideoCurrentTime;

            Service.Stop();

            // The capture view gets a back button but no folder button, so it can only return to
            // the same video.
            Service = new MediaShareService(_client, ServiceMode.Image);
            ImageShareControl imageShareControl = new ImageShareControl
            {
                DataContext = Service
            };
            imageShareControl.ButtonBack.Visibility = Visibility.Visible;
            imageShareControl.ButtonFolder.Visibility = Visibility.Hidden;

            imageShareControl.ButtonBack.Click += ButtonBack_Click;

            BorderMediaShare.Child = imageShareControl;
            Title = Properties.Resources.Window_Picture_Title;

            // The player is muted and never played; scrubbing makes a seek render the frame at the
            // new position while paused.
            MediaPlayer player = new MediaPlayer
            {
                Volume = 0,
                ScrubbingEnabled = true
            };
            player.Open(new Uri(_recordPath));

            // For example, a current time of 5000 ms seeks to 5080 ms.
            player.Position = TimeSpan.FromMilliseconds(_recordTime + TimestampDelay);
            await System.Threading.Tasks.Task.Delay(WaitPositionDelay);

            // If the file has not opened within the wait, HasVideo is false and no frame is
            // captured or sent, but the player is still closed.
            if (player.HasVideo)
            {
                // The bitmap uses the video's native pixel size at 96 DPI, so one drawing unit
                // maps to one pixel.
                var bitmap = new RenderTargetBitmap(player.NaturalVideoWidth, player.NaturalVideoHeight, 96, 96, PixelFormats.Pbgra32);
                var drawingVisual = new DrawingVisual();
                using (var cxt = drawingVisual.RenderOpen())
                {
                    cxt.DrawVideo(player, new Rect(0, 0, player.NaturalVideoWidth, player.NaturalVideoHeight));
                }

                bitmap.Render(drawingVisual);

                Service.Start(bitmap);

                // An image share is sent with time 0.
                Service.SendMediaShareJson(0);
            }
            player.Close();
        }

        private void ButtonBack_Click(object sender, RoutedEventArgs e)
        {
            Service.Stop();

            // The window's own DataContext is pointed at the new service so the Title binding
            // below reads its FileName.
            Service = new MediaShareService(_client, ServiceMode.Video);
            DataContext = Service;

            VideoShareControl videoShareControl = new VideoShareControl()
            {
                DataContext = Service
            };

            videoShareControl.ButtonCapture.Click += ButtonCapture_Click;
            BorderMediaShare.Child = videoShareControl;

            SetBinding(TitleProperty, "FileName");

            Service.Start(_recordPath);
            // The saved time is sent instead of 0.
            Service.SendMediaShareJson(_recordTime);
        }

        private unsafe Bitmap ToBitmap(ImageData bitmap)
        {
            fixed (byte* scan0 = &bitmap.Data.GetPinnableReference())
            {
                return new Bitmap(
                        bitmap.ImageSize.Width, bitmap.ImageSize.Height,
                        bitmap.Stride, System.Drawing.Imaging.PixelFormat.Format24bppRgb,
                        (IntPtr)scan0);
                // Notice that a cache copy  of the data is not created
                // and we are directly accessing the image buffer,
                // So this bitmap will be only valid till the buffer is valid.
            }
        }

        /// <summary>
        /// The border style is in place only while the base handler runs and is reset to None
        /// afterwards, so the window stays borderless in every state.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            this.WindowStyle = WindowStyle.SingleBorderWindow;

            base.OnStateChanged(e);

            this.WindowStyle = WindowStyle.None;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Unchecking the toggle, stopping the service and raising the main window all run only
            // when the main window is a MainWindow.
            if (Application.Current.MainWindow is MainWindow mainWindow)
            {
                switch (_mode)
                {
                    case ServiceMode.Image:
                        mainWindow.ButtonPicture.IsChecked = false;
                        break;

                    case ServiceMode.Video:
                        mainWindow.ButtonVideo.IsChecked = false;
                        break;

                    default:
                        break;
                }

                Service.Stop();
                mainWindow.ShowWindowOnTop();
            }
        }
    }
}
