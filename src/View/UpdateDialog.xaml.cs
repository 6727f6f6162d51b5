/*
 * Shows a version string and returns DialogResult true when Update is clicked and false when Leave
 * is clicked.
 */
using System.Windows;

namespace LormeLix.View
{
    /// <summary>
    /// UpdateDialog.xaml 的互動邏輯
    /// </summary>
    public partial class UpdateDialog : Window
    {
        public UpdateDialog(string version)
        {
            InitializeComponent();
            
            TextBlockVersion.Text = version;
        }

        private void ButtonUpdate_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void ButtonLeave_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
