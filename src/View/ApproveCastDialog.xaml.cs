/*
 * Shows a prompt asking whether a named sender may cast to the projector, exposing the requested
 * media kind as the bindable Mode and showing an optional preview picture. The caller reads the
 * outcome after the window closes: IsApprove is true or false when a button was pressed and stays
 * null if the window closed another way, while IsClose becomes true once closing starts.
 */
using System.Windows;
using System.Windows.Media.Imaging;
using System.ComponentModel;

using LormeLix.Properties;

namespace LormeLix.View
{
    /// <summary>
    /// ApproveCastDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ApproveCastDialog : WindowNotifier
    {
        ServiceMode _mode;
        public ServiceMode Mode
        {
            get
            {
                return this._mode;
            }

            set
            {
                this.SetField(ref this._mode, value);
            }
        }

        public bool? IsApprove { get; private set; }
        
        public bool IsClose { get; private set; }

        public ApproveCastDialog(string name, string category, string url = "")
        {
            this.InitializeComponent();

            this.DataContext = this;

            TextBlockName.Text = name;

            // Category strings other than the four listed leave Mode at its default value.
            switch (category)
            {
                case "image":
                    this.Mode = ServiceMode.Image;
                    break;
                case "video":
                    this.Mode = ServiceMode.Video;
                    break;
                case "screen":
                    this.Mode = ServiceMode.Mirror;
                    break;
                case "camera":
                    this.Mode = ServiceMode.Camera;
                    break;
            }

            // With a non-empty url the preview loads in the background and is shown only when
            // DownloadCompleted fires; an empty url leaves the preview blank.
            if (url != "")
            {
                var image = new BitmapImage();
                image.DownloadCompleted += (o, e) =>
                {
                    this.ImagePreview.Source = image;
                };
                image.BeginInit();
                image.UriSource = new System.Uri(url);
                image.EndInit();
            }
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so the result is already in place when Window_Closing runs.
            IsApprove = true;
            Close();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            IsApprove = false;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            IsClose = true;
        }
    }
}
