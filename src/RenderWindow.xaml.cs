/*
 * Shows the remote host's screen and turns mouse input on the image into JSON commands sent over
 * the socket client. Positions are scaled to the host resolution given by SetHostInfo. Annotation
 * and touch input each act only when their Enabled and Checked flags are both set. The Checked
 * setters keep at most one of the two checked. Local ink strokes are cleared two seconds after a
 * release. Closing the window stops the video buffer and the active media service, then brings the
 * main window back to the front.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Net.NetworkInformation;

using WebRtc.NET.Utils;
using System.Windows.Threading;
using Windows.Media.Protection.PlayReady;
using System.Runtime.CompilerServices;
using System.Windows.Controls.Primitives;

namespace LormeLix
{
    /// <summary>
    /// RenderWindow.xaml 的互動邏輯
    /// </summary>
    public partial class RenderWindow : WindowNotifier
    {
        /// <summary>
        /// Null until SetHostInfo runs; every send uses ?., so input before then is dropped.
        /// </summary>
        SocketClientService socketClient;
        public VideoBuffer buffer;

        //Host's resolution
        private float hostWidth;
        /// <summary>
        /// Before SetHostInfo both are 0, which makes GetX and GetY return 0 and skips nothing
        /// else.
        /// </summary>
        private float hostHeight;

        /// <summary>
        /// Time of the last touch move sent; SendMouseMove uses it to limit touch move messages to
        /// one per Config.MoveTimestamp milliseconds.
        /// </summary>
        private DateTime _timestamp = DateTime.Now;
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Set on down and cleared on up. While it is set, the timer tick keeps strokes, and a
        /// pressed move with no recorded down sends a down first.
        /// </summary>
        private bool _isMouseDownInImage;

        private bool _isAnnotationEnabled;
        private bool _isAnnotationChecked;
        private bool _isTouchEnabled;
        private bool _isTouchChecked;
        private bool _isController;

        /// <summary>
        /// The timer ticks every two seconds. A tick while the button is still held clears nothing
        /// and leaves the timer running, so strokes go on the first tick after release.
        /// </summary>
        public RenderWindow()
        {
            this.InitializeComponent();
            this.DataContext = this;

            ButtonBlue.IsChecked = true;
            InkCanvasRender.DefaultDrawingAttributes.Color = Config.CanvasBlue;

            _timer.Interval = TimeSpan.FromSeconds(2);
            _timer.Tick += (s, e) => { 
                if(!_isMouseDownInImage)
                {
                    InkCanvasRender.Strokes.Clear();
                    _timer.Stop();
                }
            };
        }

        /// <summary>
        /// Must be called before input is scaled or sent; width and height are the host's pixel
        /// resolution.
        /// </summary>
        public void SetHostInfo(SocketClientService socketContext, int width, int height)
        {
            socketClient = socketContext;
            hostWidth = width;
            hostHeight = height;
        }

        /// <summary>
        /// Keeps the current aspect ratio and sets the longer side to a fraction of the primary
        /// screen. Example: 1600x900 (ratio 1.78), a screen width of 1920 and a scale of 0.8 give
        /// 1536x864. A ratio of exactly 1 takes the height branch.
        /// </summary>
        public void CalculateProperSize()
        {
            float ratio = (float)this.Width / (float)this.Height;
            
            if(ratio > 1)
            {
                this.Width = System.Windows.SystemParameters.PrimaryScreenWidth * Config.renderWindowScale;
                this.Height = this.Width / ratio;
            }
            else
            {
                this.Height = System.Windows.SystemParameters.PrimaryScreenHeight * Config.renderWindowScale;
                this.Width = this.Height * ratio;
            }
        }

        /// <summary>
        /// Creates the VideoBuffer that receives this window.
        /// </summary>
        public void StartBufferTimer()
        {
            this.buffer = new VideoBuffer(this);
        }

        /// <summary>
        /// The style is SingleBorderWindow only while the base handler runs and is None again
        /// afterwards.
        /// </summary>
        protected override void OnStateChanged(EventArgs e)
        {
            WindowStyle = WindowStyle.SingleBorderWindow;

            base.OnStateChanged(e);

            WindowStyle = WindowStyle.None;
        }

        #region For Touch Control

        /// <summary>
        /// For Touch Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnMouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            SendMouseDown(e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            SendMouseMove(e);
        }

        private void OnMouseLeftButtonUp(object sender, MouseEventArgs e)
        {
            SendMouseUp(e);
        }

        /// <summary>
        /// A button still held when leaving the image sends an up, so the host gets the end of a
        /// stroke begun inside the image. It also starts the stroke-clearing timer.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                SendMouseUp(e);
            }
        }

        /// <summary>
        /// In touch mode only, a right-button release sends the back key to the host.
        /// </summary>
        private void OnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (IsTouchEnabled && IsTouchChecked)
            {
                string keyJson = (new JsonFactory()).GetKeyPressJson(JsonConfig.KeyCodeBackKey);
                socketClient?.Send(keyJson, SocketClientService.InfoType.Command);
            }
        }

        /// <summary>
        /// Annotation is tested first. The Checked setters prevent both modes from being checked
        /// together, so at most one message is sent.
        /// </summary>
        private void SendMouseDown(MouseEventArgs e)
        {
            _isMouseDownInImage = true;

            if (IsAnnotationEnabled && IsAnnotationChecked)
            {
                string touchJson = (new JsonFactory()).GetTouchJson(GetX(e), GetY(e), "down", "annotation");
                socketClient?.Send(touchJson, SocketClientService.InfoType.Command);
            }
            else if (IsTouchEnabled && IsTouchChecked)
            {
                string touchJson = (new JsonFactory()).GetTouchJson(GetX(e), GetY(e), "down", "touch");
                socketClient?.Send(touchJson, SocketClientService.InfoType.Command);
            }
        }

        /// <summary>
        /// Annotation moves are sent on every event. Touch moves are throttled: with MoveTimestamp
        /// at 30, events 10 ms apart pass only when the gap exceeds 30, so one event in four is
        /// sent.
        /// </summary>
        private void SendMouseMove(MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (!_isMouseDownInImage)
                {
                    SendMouseDown(e);
                }

                if (IsAnnotationEnabled && IsAnnotationChecked)
                {
                    string touchJson = (new JsonFactory()).GetTouchJson(GetX(e), GetY(e), "move", "annotation");
                    socketClient?.Send(touchJson, SocketClientService.InfoType.Command);
                }
                else if (IsTouchEnabled && IsTouchChecked)
                {
                    DateTime current = DateTime.Now;
                    double delta = current.Subtract(_timestamp).TotalMilliseconds;
                    if (delta > Config.MoveTimestamp)
                    {
                        _timestamp = current;

                        string touchJson = (new JsonFactory()).GetTouchJson(GetX(e), GetY(e), "move", "touch");
                        socketClient?.Send(touchJson, SocketClientService.InfoType.Command);
                    }
                }
            }
        }

        /// <summary>
        /// Sends an up in whichever mode is active; it is also reached from OnMouseLeave.
        /// </summary>
        private void SendMouseUp(MouseEventArgs e)
        {
            _isMouseDownInImage = false;
            // Restarted, so the two seconds count from this release.
            _timer.Stop();
            _timer.Start(); // Clear annotated strokes later

            if (IsAnnotationEnabled && IsAnnotationChecked)
            {
                string touchJson = (new JsonFactory()).GetTouchJson(GetX(e), GetY(e), "up", "annotation");
                socketClient?.Send(touchJson, SocketClientService.InfoType.Command);
            }
            else if (IsTouchEnabled && IsTouchChecked)
            {
                string touchJson = (new JsonFactory()).GetTouchJson(GetX(e), GetY(e), "up", "touch");
                socketClient?.Send(touchJson, SocketClientService.InfoType.Command);
            }
        }

        /// <summary>
        /// Maps image coordinates to host pixels, truncating: host width 1920 shown 960 wide gives
        /// scale 2, so x = 100.7 becomes 201. GetY does the same vertically.
        /// </summary>
        private int GetX(MouseEventArgs e)
        {
            var position = e.GetPosition(RemoteImage);
            float scale = hostWidth / (float)RemoteImage.ActualWidth;
            return (int)(position.X * scale);
        }

        private int GetY(MouseEventArgs e)
        {
            var position = e.GetPosition(RemoteImage);
            float scale = hostHeight / (float)RemoteImage.ActualHeight;
            return (int)(position.Y * scale);
        }
        #endregion

        /// <summary>
        /// For Annotation
        /// </summary>
        private void SendAnnotationColorJson()
        {
            // Uses the first checked colour button and also sets the local ink colour. If none is
            // checked, colour 0 is sent and the ink colour is left unchanged.
            int color = 0;
            if (ButtonYellow.IsChecked == true)
            {
                color = Config.ColorYellow;
                InkCanvasRender.DefaultDrawingAttributes.Color = Config.CanvasYellow;
            }
            else if (ButtonBlue.IsChecked == true)
            {
                color = Config.ColorBlue;
                InkCanvasRender.DefaultDrawingAttributes.Color = Config.CanvasBlue;
            }
            else if (ButtonRed.IsChecked == true)
            {
                color = Config.ColorRed;
                InkCanvasRender.DefaultDrawingAttributes.Color = Config.CanvasRed;
            }
            else if (ButtonGreen.IsChecked == true)
            {
                color = Config.ColorGreen;
                InkCanvasRender.DefaultDrawingAttributes.Color = Config.CanvasGreen;
            }

            string annotationColorJson = (new JsonFactory()).GetAnnotationColorJson(color);
            socketClient?.Send(annotationColorJson, SocketClientService.InfoType.Command);
        }
        private void ButtonColor_Click(object sender, RoutedEventArgs e)
        {
            SendAnnotationColorJson();
        }

        /// <summary>
        /// Clear and undo are sent to the host only; local ink strokes are not touched here.
        /// </summary>
        private void ButtonClear_Click(object sender, RoutedEventArgs e)
        {
            string clearJson = (new JsonFactory()).GetClearAnnotationJson();
            socketClient?.Send(clearJson, SocketClientService.InfoType.Command);
        }

        private void ButtonUndo_Click(object sender, RoutedEventArgs e)
        {
            string undoJson = (new JsonFactory()).GetUndoAnnotationJson();
            socketClient?.Send(undoJson, SocketClientService.InfoType.Command);
        }

        /// <summary>
        /// Turns off CaptureEnabled on the main window's ServiceManager before asking the host for
        /// a screenshot.
        /// </summary>
        private void ButtonCapture_Click(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Application.Current.MainWindow as MainWindow).DataContext as ServiceManager).CaptureEnabled = false;
            string captureJson = (new JsonFactory()).GetScreenShotJson();
            socketClient?.Send(captureJson, SocketClientService.InfoType.Command);
        }
        private void ButtonControl_Click(object sender, RoutedEventArgs e)
        {
            (System.Windows.Application.Current.MainWindow as MainWindow).ShowGridControl();
        }
        /// <summary>
        /// Does nothing when the main window is not a MainWindow. Otherwise it stops the TCP media
        /// manager or the WebRTC service, following Config.TcpEnabled.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            var window = System.Windows.Application.Current.MainWindow as MainWindow;
            if (window == null) return;

            window.ButtonReceive.IsChecked = false;
            buffer?.Stop();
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

        /// <summary>
        /// Strokes are cleared because they no longer line up after a resize. The pen is scaled so
        /// it matches the host's line: a host width of 10 on a 1920-pixel host shown 960 wide
        /// becomes 5. This is skipped until the image has a size.
        /// </summary>
        private void InkCanvasRender_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            InkCanvasRender.Strokes.Clear();

            if(RemoteImage.ActualWidth != 0 && RemoteImage.ActualHeight != 0)
            {
                InkCanvasRender.DefaultDrawingAttributes.Width = Config.HostAnnotationWidth * RemoteImage.ActualWidth / hostWidth;
                InkCanvasRender.DefaultDrawingAttributes.Height = Config.HostAnnotationHeight * RemoteImage.ActualHeight / hostHeight;
            }
        }

        /// <summary>
        /// Disabling also unchecks, so a disabled mode cannot stay active.
        /// </summary>
        public bool IsAnnotationEnabled
        {
            get => _isAnnotationEnabled;
            set
            {
                SetField(ref _isAnnotationEnabled, value);

                if (!value)
                {
                    IsAnnotationChecked = false;
                }
            }
        }

        /// <summary>
        /// Checking unchecks touch and sends the current colour so the host draws with it. The
        /// chain ends because each setter calls the other only to assign false.
        /// </summary>
        public bool IsAnnotationChecked
        {
            get => _isAnnotationChecked;
            set
            {
                SetField(ref _isAnnotationChecked, value);

                if (value)
                {
                    IsTouchChecked = false;
                    SendAnnotationColorJson();
                }
            }
        }

        public bool IsTouchEnabled
        {
            get => _isTouchEnabled;
            set
            {
                SetField(ref _isTouchEnabled, value);

                if (!value)
                {
                    IsTouchChecked = false;
                }
            }
        }

        /// <summary>
        /// Checking touch unchecks annotation; unchecking has no side effect.
        /// </summary>
        public bool IsTouchChecked
        {
            get => _isTouchChecked;
            set
            {
                SetField(ref _isTouchChecked, value);

                if (value)
                {
                    IsAnnotationChecked = false;
                }
            }
        }

        public bool IsController
        {
            get => _isController;
            set
            {
                SetField(ref _isController, value);
            }
        }
    }
}
