/*
 * Shows a message near the bottom centre of the primary screen and closes itself after
 * ToastCloseTime seconds. Placement waits for Loaded, when the window's actual size is known.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace LormeLix.View
{
    /// <summary>
    /// Toast.xaml 的互動邏輯
    /// </summary>
    public partial class Toast : Window
    {
        private const int ToastCloseTime = 3;

        private const int SM_CXSCREEN = 0; 
        private const int SM_CYSCREEN = 1;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int nIndex);

        public Toast(string message)
        {
            InitializeComponent();

            TextBlock.Text = message;
        }

        private void WindowToast_Loaded(object sender, RoutedEventArgs e)
        {
            var window = Application.Current.MainWindow;

            // GetSystemMetrics returns device pixels, and dividing by the DPI scale converts them
            // to WPF units. For example, 1920 by 1080 at 150% gives 1280 by 720, so a 300-wide,
            // 50-high toast gets Left 490 and Top 520.
            Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;

            this.Left = (GetScreenResolution().Width / m.M11 - this.ActualWidth) / 2;
            this.Top = GetScreenResolution().Height / m.M22 - this.ActualHeight * 4;

            // The timer stops itself on its first tick so the close runs once.
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(ToastCloseTime);
            timer.Tick += (s, a) =>
            {
                timer.Stop();
                this.Close();
            };

            timer.Start();
        }

        private System.Drawing.Size GetScreenResolution()
        {
            return new System.Drawing.Size(GetSystemMetrics(SM_CXSCREEN), GetSystemMetrics(SM_CYSCREEN));
        }
    }
}
