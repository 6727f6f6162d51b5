using System.Windows;

using LormeLix.Properties;

namespace LormeLix
{
    /// <summary>
    /// Tray icon that brings back the hidden main window and is the way to exit the application.
    /// </summary>
    public class NotifyIcon
    {
        // Static, so the icon is not collected once the caller drops this instance.
        private static System.Windows.Forms.NotifyIcon _notifyIcon;

        public void Init()
        {
            _notifyIcon = new System.Windows.Forms.NotifyIcon
            {
                Icon = System.Drawing.SystemIcons.Application,
                Text = Resources.Window_Main_Title,
                ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(),
            };
            _notifyIcon.ContextMenuStrip.Items.Add(Resources.Dialog_Leave, null, (s, e) => Application.Current.Shutdown());
            // Every way out of the application, not only this menu, takes the icon out of the tray.
            Application.Current.Exit += (s, e) => _notifyIcon.Dispose();
            _notifyIcon.MouseClick += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    Application.Current.MainWindow.Show();
                    (Application.Current.MainWindow as MainWindow).ShowWindowOnTop();
                }
            };
            _notifyIcon.Visible = true;
        }
    }
}
