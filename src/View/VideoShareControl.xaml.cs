using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace LormeLix.View
{
    /// <summary>
    /// Playback controls for a MediaShareService in video mode; the display plays the video and
    /// reports its state back through the service.
    /// </summary>
    public partial class VideoShareControl : UserControl
    {
        public VideoShareControl()
        {
            InitializeComponent();
        }

        private void ButtonPrevious_Click(object sender, RoutedEventArgs e)
        {
            var service = this.DataContext as MediaShareService;
            service.Index--;
            service.SendMediaIndexJson(ServiceMode.Video);
        }

        private void ButtonNext_Click(object sender, RoutedEventArgs e)
        {
            var service = this.DataContext as MediaShareService;
            service.Index++;
            service.SendMediaIndexJson(ServiceMode.Video);
        }

        /// <summary>
        /// The click has already toggled the button, so checked means the user asked to resume.
        /// </summary>
        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            var service = this.DataContext as MediaShareService;
            if (ButtonPlay.IsChecked == true)
            {
                service.SendResumeMediaJson();
            }
            else
            {
                service.SendPauseMediaJson();
            }
        }

        /// <summary>
        /// Seeks once the thumb or track is released; the binding has already written the new
        /// position to VideoCurrentTime.
        /// </summary>
        private void SliderPosition_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            (this.DataContext as MediaShareService).SendSeekMediaJson();
        }
    }
}
