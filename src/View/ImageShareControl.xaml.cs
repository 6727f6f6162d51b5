/*
 * Handles the image-sharing buttons by acting on the MediaShareService set as the DataContext. The
 * buttons step and send the image index, request a screenshot, open the control grid on the main
 * window, or restart sharing with a newly picked file. Each handler that uses the service relies
 * on the DataContext being a MediaShareService, because the as-cast yields null otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

using LormeLix.Properties;

using WebRtc.NET;
using WebRtc.NET.Utils;

namespace LormeLix.View
{
    /// <summary>
    /// ImageShareControl.xaml 的互動邏輯
    /// </summary>
    public partial class ImageShareControl : UserControl
    {
        public ImageShareControl()
        {
            this.InitializeComponent();
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            var service = this.DataContext as MediaShareService;
            // Index is changed locally first, then the new value is sent as an Image-mode index
            // message.
            service.Index--;
            service.SendMediaIndexJson(ServiceMode.Image);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            var service = this.DataContext as MediaShareService;
            service.Index++;
            service.SendMediaIndexJson(ServiceMode.Image);
        }

        private void ButtonCapture_Click(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Application.Current.MainWindow as MainWindow).DataContext as ServiceManager).CaptureEnabled = false;
            // CaptureEnabled on the main window's ServiceManager is turned off before the
            // screenshot request is sent.
            var service = this.DataContext as MediaShareService;
            service.SendScreenshotJson();
        }

        private void ButtonControl_Click(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).ShowGridControl();
        }

        private void ButtonFolder_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = Config.ImageFilter;

            if (dialog.ShowDialog() == true)
            {
                var service = this.DataContext as MediaShareService;
                // The current share is stopped before the chosen file starts; a canceled dialog
                // leaves sharing untouched.
                service.Stop();
                service.Start(dialog.FileName);
                service.SendMediaShareJson(0);
            }
        }
    }
}
