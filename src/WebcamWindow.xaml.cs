/*
 * Window used while the camera is shared, with two views. GridWebcam stands for the main window's
 * camera session, and BorderCapture shows a captured still shared through MediaShareService in
 * image mode. StartCapture switches to the still view, and its back button stops the image share
 * and restarts the camera service through the main window's ServiceManager. Closing the window
 * stops whichever view is visible, unchecks the main window's camera button and brings the main
 * window forward.
 */
using LormeLix.View;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace LormeLix
{
    /// <summary>
    /// Interaction logic for WebcamWindow.xaml
    /// </summary>
    public partial class WebcamWindow : WindowNotifier
    {
        private SocketClientService _client;
        private bool _micEnable;
        public MediaShareService Service { get; set; }
        
        public WebcamWindow(SocketClientService client)
        {
            InitializeComponent();
            // Bindings resolve against this window's own properties, such as Service and
            // MicEnable.
            DataContext = this;
            _client = client;
        }
        public void StartCapture(BitmapSource source)
        {
            // Each capture creates a new image-share service and replaces Service.
            Service = new MediaShareService(_client, ServiceMode.Image);
            var mediaControl = new ImageShareControl { DataContext = Service };
            mediaControl.ButtonBack.Visibility = Visibility.Visible;
            mediaControl.ButtonFolder.Visibility = Visibility.Hidden;
            mediaControl.ButtonBack.Click +=(object o, RoutedEventArgs e) =>
            {
                Service.Stop();
                ((Application.Current.MainWindow as MainWindow).DataContext as ServiceManager).StartService(ServiceMode.Camera, directCast: true);
                BorderCapture.Visibility = Visibility.Hidden;
                GridWebcam.Visibility = Visibility.Visible;
            };
            BorderCapture.Child = mediaControl;
            Title = Properties.Resources.Window_Picture_Title;
            Service.Start(source);

            Service.SendMediaShareJson(0);
            // The views swap only after the share has started and been announced.
            GridWebcam.Visibility = Visibility.Hidden;
            BorderCapture.Visibility = Visibility.Visible;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // The border style is restored only for the base state-change handling and removed
            // again afterward, so the window stays borderless.
            WindowStyle = WindowStyle.SingleBorderWindow;
            base.OnStateChanged(e);
            WindowStyle = WindowStyle.None;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            MainWindow mainWindow = Application.Current.MainWindow as MainWindow;
            if (mainWindow != null)
            {
                mainWindow.ButtonCamera.IsChecked = false;
                // The visible view decides what to stop: the camera view stops the TCP media
                // manager or the WebRTC service, according to Config.TcpEnabled, and the still
                // view stops the image service.
                if (GridWebcam.Visibility == Visibility.Visible)
                {
                    if (Config.TcpEnabled)
                    {
                        (mainWindow.DataContext as ServiceManager).StopTcpMediaManager();
                    }
                    else
                    {
                        (mainWindow.DataContext as ServiceManager).StopWebRTCService();
                    }
                }
                else if (BorderCapture.Visibility == Visibility.Visible)
                {
                    Service.Stop();
                }

                mainWindow.ShowWindowOnTop();
            }
        }

        private void ButtonMic_Click(object sender, RoutedEventArgs e)
        {
            // MicEnable flips first, so its change notification goes out before the ServiceManager
            // applies the audio setting.
            MicEnable = !MicEnable;
            ((Application.Current.MainWindow as MainWindow).DataContext as ServiceManager).SetAudioEnable();
        }

        public bool MicEnable
        {
            get { return _micEnable; }
            set { SetField(ref _micEnable, value, nameof(MicEnable)); }
        }
    }
}
