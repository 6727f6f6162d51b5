/*
 * Drives the main window of a device-discovery and screen-sharing client, switching between
 * stacked grids (search, pairing code, service, control request, control main, control advance) by
 * toggling their Visibility. The window hands every network action to one ServiceManager, which is
 * also the DataContext that the XAML bindings read. Discovery starts in the constructor and is
 * stopped before each connection attempt. A connection can start from a discovered host row or
 * from a typed short code turned into an IPv4 address. The public grid-switching methods let other
 * code move the window between the service and control views.
 */
using LormeLix.Properties;
using LormeLix.View;
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using WebRtc.NET.Utils;

namespace LormeLix
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Created once in the constructor and never replaced; every handler routes its work
        /// through this instance, so the bindings and the handlers share the same connection state.
        /// </summary>
        ServiceManager _manager;
        /// <summary>
        /// Long-press timer for the pairing-code button; a fresh timer is built on each press and
        /// any earlier one is stopped, so at most one press is pending at a time.
        /// </summary>
        DispatcherTimer _miraTimer;

        public MainWindow()
        {
            InitializeComponent();
            // The manager must exist before it becomes the DataContext and before discovery
            // starts, because both later lines use it.
            _manager = new ServiceManager();
            this.DataContext = _manager;
            _manager.StartBonjour();
        }

        #region UI event
        /// <summary>
        /// Returns to the host list, for example after a confirmed disconnect; the service grid is
        /// hidden so the two never show together.
        /// </summary>
        public void SetGridSearchVisible()
        {
            GridSearch.Visibility = Visibility.Visible;
            GridService.Visibility = Visibility.Collapsed;
        }

        public void SetGridServiceVisible()
        {
            // Acts only on the first switch into the service grid, so repeated calls neither
            // re-sync the combo box nor re-pick the camera.
            if (GridService.Visibility == Visibility.Collapsed)
            {
                // The combo box is synced while GridService is still collapsed, so
                // ComboBoxDevices_SelectionChanged sees a hidden grid and does not trigger a
                // Reconnect for this change.
                ComboBoxDevices.SelectedValue = HostListGrid.SelectedValue;

                GridSearch.Visibility = Visibility.Collapsed;
                GridPairingCode.Visibility = Visibility.Collapsed;
                GridService.Visibility = Visibility.Visible;
                SetCameraEnable();
            }
        }

        public void SetGridControlVisible()
        {
            if(GridControlRequest.Visibility == Visibility.Visible)
            {
                GridControlRequest.Visibility = Visibility.Collapsed;
                GridControlMain.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Opens the control view that fits the current role: controllers get the main grid, others
        /// get the request grid. If the service grid is not showing, the grids stay as they are and
        /// only the window is raised.
        /// </summary>
        public void ShowGridControl()
        {
            if (GridService.Visibility == Visibility.Visible)
            {
                GridService.Visibility = Visibility.Collapsed;

                if (_manager.IsController)
                {
                    GridControlMain.Visibility = Visibility.Visible;
                }
                else
                {
                    GridControlRequest.Visibility = Visibility.Visible;
                }
            }

            ShowWindowOnTop();
        }

        /// <summary>
        /// Leaves either control-main or control-advance for the service grid; when neither is
        /// showing (for example the request grid), nothing changes.
        /// </summary>
        public void SetGridControlCollapsed()
        {
            if(GridControlMain.Visibility == Visibility.Visible || GridControlAdvance.Visibility == Visibility.Visible)
            {
                GridControlMain.Visibility = Visibility.Collapsed;
                GridControlAdvance.Visibility = Visibility.Collapsed;
                GridService.Visibility = Visibility.Visible;
            }
        }

        public void ShowWindowOnTop()
        {
            this.WindowState = WindowState.Normal;
            this.Activate();
            // Setting Topmost on and then off pulls the window in front of other windows without
            // leaving it pinned on top.
            this.Topmost = true; // important
            this.Topmost = false; // important
            this.Focus();         // important
        }

        private void ButtonSearchDevice_Click(object sender, RoutedEventArgs e)
        {
            // Discovery is stopped before connecting, and the screen resolution is computed first
            // so the connection can use it.
            _manager.StopBonjour();
            Util.CalculateScreenResolution();

            // Each button sits in a host list row, so its DataContext is the Host that row shows.
            Host device = (Host)((Button)sender).DataContext;

            Log.srvlog.Info("Host IP: " + device.IPv4);
            _manager.StartConnect(device.IPv4, device.Port);
        }

        private void ButtonRefresh_Click(object sender, RoutedEventArgs e)
        {
            _manager.RefreshBonjour();
        }

        private void ButtonPairingCode_Click(object sender, RoutedEventArgs e)
        {
            GridSearch.Visibility = Visibility.Collapsed;
            GridPairingCode.Visibility = Visibility.Visible;
        }

        private void ButtonPairingCode_PreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Pressing again restarts the countdown instead of adding a second timer.
            _miraTimer?.Stop();
            _miraTimer = new DispatcherTimer();
            _miraTimer.Interval = TimeSpan.FromMilliseconds(Config.miracastPressTimeout);
            _miraTimer.Tick += (s, args) =>
            {
                // MouseEventArgs.LeftButton reads the current button state when the tick fires, so
                // the dialog opens only if the button is still held after miracastPressTimeout
                // milliseconds; a short click falls through to the normal Click handler.
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    MiracastDialog dialog = new MiracastDialog();

                    dialog.ShowDialog();
                }

                _miraTimer.Stop();
            };
            _miraTimer.Start();
        }

        private void TextBoxShortCode_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Input that is not all letters is rejected. The box therefore only ever holds
            // letters.
            e.Handled = !System.Text.RegularExpressions.Regex.IsMatch(e.Text, "^[a-zA-Z]+$");
        }

        private void TextBoxPairingCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Connect is enabled only when the code is exactly MaxLength characters; one character
            // fewer or deleting one disables it again.
            ButtonPairingCodeConnect.IsEnabled = TextBoxPairingCode.Text.Length == TextBoxPairingCode.MaxLength;
        }

        private void ButtonPairingCodeConnect_Click(object sender, RoutedEventArgs e)
        {
            _manager.StopBonjour();
            Util.CalculateScreenResolution();

            // The letter code decodes to a number, and IPAddress.Parse reads that numeric string
            // as a single IPv4 value; ToString then gives the dotted form used for the connection
            // on the fixed host port.
            long ipLong = Util.ShortCodeToLong(TextBoxPairingCode.Text);
            IPAddress origIp = IPAddress.Parse(ipLong.ToString());

            _manager.StartConnect(origIp.ToString(), Config.hostPort);
        }

        private void ButtonPairingCodeCancel_Click(object sender, RoutedEventArgs e)
        {
            GridPairingCode.Visibility = Visibility.Collapsed;
            GridSearch.Visibility = Visibility.Visible;
        }

        private void ButtonControl_Click(object sender, RoutedEventArgs e)
        {
            GridService.Visibility = Visibility.Collapsed;

            // Same role split as ShowGridControl, but without checking which grid is showing and
            // without raising the window.
            if (_manager.IsController)
            {
                GridControlMain.Visibility = Visibility.Visible;
            }
            else
            {
                GridControlRequest.Visibility = Visibility.Visible;
            }
        }

        private void ButtonPicture_Click(object sender, RoutedEventArgs e)
        {
            _manager.StartService(ServiceMode.Image, false);
        }

        private void ButtonVideo_Click(object sender, RoutedEventArgs e)
        {
            _manager.StartService(ServiceMode.Video, false);
        }

        private void ButtonMirror_Click(object sender, RoutedEventArgs e)
        {
            // The mirror button is a toggle: checking it starts mirroring (after recomputing the
            // screen size), unchecking it stops the running service.
            if (ButtonMirror.IsChecked == true)
            {
                Util.CalculateScreenResolution();
                _manager.StartService(ServiceMode.Mirror, false);
            }
            else
            {
                _manager.StopService();
            }
        }

        private void ButtonCamera_Click(object sender, RoutedEventArgs e)
        {
            _manager.StartService(ServiceMode.Camera, false);
        }

        private void ButtonReceive_Click(object sender, RoutedEventArgs e)
        {
            _manager.StartService(ServiceMode.Display, false);
        }

        private void ButtonService_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled while the toggle is checked stops a second click from
            // unchecking it, so an active service button stays on.
            if ((sender as System.Windows.Controls.Primitives.ToggleButton).IsChecked == true)
            {
                e.Handled = true;
            }
        }

        private void ButtonDisconnect_Click(object sender, RoutedEventArgs e)
        {
            Dialog disconnectDialog = new Dialog(Properties.Resources.Dialog_Disconnect_Title, Properties.Resources.Dialog_Disconnect_Description, Properties.Resources.Dialog_OK, Properties.Resources.Dialog_Cancel, false);
            DialogManager.Register(disconnectDialog, DialogManager.Type.Others);
            disconnectDialog.ShowDialog();
            // DialogResult is true only on OK; cancelling or closing the dialog keeps the
            // connection.
            if (disconnectDialog.DialogResult == true)
            {
                _manager.Disconnect();
                SetGridSearchVisible();
            }
        }

        private void SetCameraEnable()
        {
            var devices = _manager.GetVideoDevices();
            // At least CameraDefaultIndex + 1 devices are needed; with an index of 1, for example,
            // a single camera leaves the button disabled.
            if (devices == null || devices.Count < (Config.CameraDefaultIndex + 1))
            {
                ButtonCamera.IsEnabled = false;
            }
            else
            {
                ButtonCamera.IsEnabled = true;
                _manager.SetVideoDevice(devices[Config.CameraDefaultIndex]);
            }
        }

        
        /// <summary>
        /// Called when control is granted, moving from the request grid straight to the main
        /// control grid.
        /// </summary>
        public void ControlRequestToMain()
        {
            GridControlRequest.Visibility = Visibility.Collapsed;
            GridControlMain.Visibility = Visibility.Visible;
        }

        private void ButtonRequestBack_Click(object sender, RoutedEventArgs e)
        {
            GridControlRequest.Visibility = Visibility.Collapsed;
            GridService.Visibility = Visibility.Visible;
        }

        private void ButtonRequest_Click(object sender, RoutedEventArgs e)
        {
            _manager.SendControlRequest();
        }

        /// <summary>
        /// The reverse of ControlRequestToMain, used when this side stops being the controller.
        /// </summary>
        public void ControlMainToRequest()
        {
            GridControlMain.Visibility = Visibility.Collapsed;
            GridControlRequest.Visibility = Visibility.Visible;
        }

        private void ButtonControlMainBack_Click(object sender, RoutedEventArgs e)
        {
            GridControlMain.Visibility = Visibility.Collapsed;
            GridService.Visibility = Visibility.Visible;
        }

        private void ButtonControlMode_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A radio button that is already checked ignores the press, so choosing the same mode
            // again sends no refresh.
            if ((sender as RadioButton).IsChecked == true)
            {
                e.Handled = true;
            }
        }

        private void ButtonControlMode_Click(object sender, RoutedEventArgs e)
        {
            // Any unchecked full-screen state is sent as split, and the current mirror-confirm and
            // connect-window flags go out with it in one host refresh.
            string modeString = ButtonFullScreen.IsChecked.Value ? "fullscreen" : "split";
            _manager.SendHostRefresh(ButtonMirrorConfirm.IsChecked.Value, ButtonConnectWindow.IsChecked.Value, modeString);
        }

        private void ButtonMirrorVisible_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ControlDeviceInfo info = ((sender as System.Windows.Controls.Primitives.ToggleButton).DataContext) as ControlDeviceInfo;
            Status status = info.Status;
            // While a device is Accept or Consider, its visibility toggle cannot be changed by the
            // mouse.
            if (status == Status.Accept || status == Status.Consider)
            {
                e.Handled = true;
            }
        }

        private void ButtonClientRefresh_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton btn = ((System.Windows.Controls.Primitives.ToggleButton)sender);
            _manager.SendClientRefresh((ControlDeviceInfo)(btn.DataContext));
        }

        private void ButtonHostTransfer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The host transfer runs in the preview handler so a cancelled dialog can still block
            // the toggle, as done in the else branch.
            Dialog dialog = new Dialog(Properties.Resources.Dialog_Abandon_Title, Properties.Resources.Dialog_Abandon_Description, Properties.Resources.Dialog_OK, Properties.Resources.Dialog_Cancel, false);
            DialogManager.Register(dialog, DialogManager.Type.Others);
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                GridControlRequest.Visibility = Visibility.Visible;
                GridControlMain.Visibility = Visibility.Collapsed;
                // The local role is dropped before HostTransfer runs, and the request grid
                // replaces the main grid because this side no longer controls.
                _manager.IsController = false;
                _manager.HostTransfer(((sender as System.Windows.Controls.Primitives.ToggleButton).DataContext) as ControlDeviceInfo);
            }
            else
            {
                e.Handled = true;
            }
        }

        private void ButtonAdvance_Click(object sender, RoutedEventArgs e)
        {
            GridControlMain.Visibility = Visibility.Collapsed;
            GridControlAdvance.Visibility = Visibility.Visible;
        }

        private void ButtonClearAnnotation_Click(object sender, RoutedEventArgs e)
        {
            Dialog dialog = new Dialog(Properties.Resources.Dialog_ClearAnnotation_Title, Properties.Resources.Dialog_ClearAnnotation_Description, Properties.Resources.Dialog_OK, Properties.Resources.Dialog_Cancel, false);
            DialogManager.Register(dialog, DialogManager.Type.Others);
            dialog.ShowDialog();
            if (dialog.DialogResult == true)
            {
                // The clear command is sent only after the user confirms, as a JSON payload built
                // by JsonFactory.
                JsonFactory jsonFactory = new JsonFactory();
                _manager.SendCommand(jsonFactory.GetClearAllAnnotationJson());
            }
        }

        private void ComboBoxDevices_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // The count and visibility checks keep list refills and the sync done in
            // SetGridServiceVisible from reconnecting; only a user choice made while the service
            // grid shows leads to Reconnect.
            if (ComboBoxDevices.Items.Count > 0 && GridService.Visibility == Visibility.Visible)
            {
                var device = ComboBoxDevices.SelectedItem as Host;
                _manager.Reconnect(device.IPv4, device.Port);
            }
        }

        private void ButtonControlAdvanceBack_Click(object sender, RoutedEventArgs e)
        {
            GridControlAdvance.Visibility = Visibility.Collapsed;
            GridControlMain.Visibility = Visibility.Visible;
        }

        private void ButtonMirrorConfirm_Click(object sender, RoutedEventArgs e)
        {
            // Same host refresh as ButtonControlMode_Click, so changing any of the three settings
            // sends the full current set.
            string modeString = ButtonFullScreen.IsChecked.Value ? "fullscreen" : "split";
            _manager.SendHostRefresh(ButtonMirrorConfirm.IsChecked.Value, ButtonConnectWindow.IsChecked.Value, modeString);
        }

        private void ButtonConnectWindow_Click(object sender, RoutedEventArgs e)
        {
            string modeString = ButtonFullScreen.IsChecked.Value ? "fullscreen" : "split";
            _manager.SendHostRefresh(ButtonMirrorConfirm.IsChecked.Value, ButtonConnectWindow.IsChecked.Value, modeString);
        }

        private void ButtonAbandon_Click(object sender, RoutedEventArgs e)
        {
            GridService.Visibility = Visibility.Visible;
            GridControlAdvance.Visibility = Visibility.Collapsed;
            // Gives up control locally, then tells the peer; the view returns to the service grid.
            _manager.IsController = false;
            _manager.SendControlAbandon();
        }

        private void Mainwindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is cancelled and the window only hidden, so this handler never ends the
            // window or the manager it holds.
            Hide();
            e.Cancel = true;
        }
        #endregion
    }
}
