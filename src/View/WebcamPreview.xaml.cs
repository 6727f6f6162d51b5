using System.Windows;

namespace LormeLix.View
{
    /// <summary>
    /// Shows a captured camera frame; true casts it as a picture, false keeps the live camera.
    /// </summary>
    public partial class WebcamPreview : Window
    {
        public WebcamPreview()
        {
            InitializeComponent();
        }

        private void ButtonCast_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ButtonRedo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
