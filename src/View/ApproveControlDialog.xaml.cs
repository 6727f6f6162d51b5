/*
 * Asks whether a named sender may control the projector; IsApprove holds true or false after a
 * button press, or null if the window closed another way, and IsClose becomes true once closing
 * starts.
 */
using System.Windows;
using System.ComponentModel;

using LormeLix.Properties;

using WebRtc.NET;
using WebRtc.NET.Utils;

namespace LormeLix.View
{
    /// <summary>
    /// ApproveControlDialog.xaml 的互動邏輯
    /// </summary>
    public partial class ApproveControlDialog : Window
    {
        public bool? IsApprove { get; private set; }

        public bool IsClose { get; private set; }

        public ApproveControlDialog(string name)
        {
            this.InitializeComponent();

            TextBlockName.Text = name;
        }

        private void LeftButton_Click(object sender, RoutedEventArgs e)
        {
            // Assigned before Close so the answer is set when Window_Closing fires.
            IsApprove = true;
            this.Close();
        }

        private void RightButton_Click(object sender, RoutedEventArgs e)
        {
            IsApprove = false;
            this.Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            this.IsClose = true;
        }
    }
}
