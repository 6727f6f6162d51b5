using System;
using System.Windows;

namespace LormeLix
{
    /// <summary>
    /// Transparent overlay over the mirrored screen: annotations drawn here are mirrored with it,
    /// and closing it stops the mirror.
    /// </summary>
    public partial class ClientCanvas : Window
    {
        private SocketClientService _client;

        public ClientCanvas(SocketClientService client)
        {
            InitializeComponent();
            _client = client;
        }

        /// <summary>
        /// Drops the local strokes when the display clears its annotations.
        /// </summary>
        public void Clear()
        {
            InkCanvasClient.Strokes.Clear();
        }

        private void ButtonCapture_Click(object sender, RoutedEventArgs e)
        {
            ((Application.Current.MainWindow as MainWindow).DataContext as ServiceManager).CaptureEnabled = false;
            string captureJson = (new JsonFactory()).GetScreenShotJson();
            _client?.Send(captureJson, SocketClientService.InfoType.Command);
        }

        private void ButtonLeave_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            var window = Application.Current.MainWindow as MainWindow;
            if (window == null) return;

            window.ButtonMirror.IsChecked = false;
            if (Config.TcpEnabled)
            {
                (window.DataContext as ServiceManager).StopTcpMediaManager();
            }
            else
            {
                (window.DataContext as ServiceManager).StopWebRTCService();
            }
            window.ShowWindowOnTop();
        }
    }
}
