using SharpDX;
using SharpDX.Direct3D9;
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;

namespace LormeLix
{
    /// <summary>
    /// Shows decoded frames in a D3DImage: each frame goes into an offscreen surface (ARGB or YV12),
    /// is stretched into an ARGB render target on the GPU, and the render target is the D3DImage's
    /// back buffer.
    /// </summary>
    public class Direct3D9Service
    {
        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        public enum Direct3DStatus
        {
            NotAvailable,
            Available_YV12,
            Available_ARGB
        }

        // MAKEFOURCC('Y', 'V', '1', '2'); Direct3D 9 takes FourCC codes as formats.
        private static readonly Format FormatYV12 = (Format)0x32315659;

        // Frames arrive on decoder threads while the device is rebuilt on the UI thread.
        private readonly object _sync = new object();
        private Direct3DEx _direct3D;
        private DeviceEx _device;
        private Surface _renderTarget;
        private Surface _offscreen;
        private bool _argb = true;
        // The offscreen surface's size: InitDevice's size until a frame of another size arrives.
        private int _width;
        private int _height;

        public Direct3DStatus Status { get; private set; }

        public void InitDevice(int width, int height)
        {
            lock (_sync)
            {
                Release();
                try
                {
                    _direct3D ??= new Direct3DEx();
                    IntPtr hwnd = GetDesktopWindow();
                    var presentParams = new PresentParameters
                    {
                        Windowed = true,
                        SwapEffect = SwapEffect.Discard,
                        DeviceWindowHandle = hwnd
                    };
                    _device = new DeviceEx(_direct3D, 0, DeviceType.Hardware, hwnd,
                        CreateFlags.HardwareVertexProcessing | CreateFlags.Multithreaded | CreateFlags.FpuPreserve, presentParams);
                    _renderTarget = Surface.CreateRenderTarget(_device, width, height, Format.A8R8G8B8, MultisampleType.None, 0, true);
                    _width = width;
                    _height = height;
                    Log.srvlog.Info($"Direct3D9Service InitDevice: width({width}) height({height})");
                }
                catch (Exception ex)
                {
                    Log.srvlog.Error($"Direct3D9Service InitDevice: {ex.Message}");
                    Release();
                    return;
                }
                // A device rebuilt for a new frame size keeps the offscreen format chosen before.
                CreateOffscreen(_argb);
            }
        }

        public void SetOffscreenFormat(bool argb)
        {
            lock (_sync)
            {
                if (_offscreen != null && argb == _argb)
                    return;
                CreateOffscreen(argb);
            }
        }

        public void DrawFrame(int w, int h, IntPtr argb, Window window, D3DImage d3dImage, CancellationToken token)
        {
            Draw(Direct3DStatus.Available_ARGB, w, h, rect =>
                CopyPlane(argb, w * 4, rect.DataPointer, rect.Pitch, w * 4, h), window, d3dImage, token);
        }

        public void DrawFrame(int w, int h, IntPtr y, IntPtr u, IntPtr v, int strideY, int strideU, int strideV, Window window, D3DImage d3dImage, CancellationToken token)
        {
            Draw(Direct3DStatus.Available_YV12, w, h, rect =>
            {
                // YV12 is the full Y plane, then V, then U, both chroma planes at half the pitch.
                int chromaPitch = rect.Pitch / 2;
                IntPtr vPlane = rect.DataPointer + rect.Pitch * h;
                IntPtr uPlane = vPlane + chromaPitch * (h / 2);
                CopyPlane(y, strideY, rect.DataPointer, rect.Pitch, w, h);
                CopyPlane(v, strideV, vPlane, chromaPitch, w / 2, h / 2);
                CopyPlane(u, strideU, uPlane, chromaPitch, w / 2, h / 2);
            }, window, d3dImage, token);
        }

        private void Draw(Direct3DStatus format, int w, int h, Action<DataRectangle> copy, Window window, D3DImage d3dImage, CancellationToken token)
        {
            Surface target;
            lock (_sync)
            {
                if (Status != format)
                    return;
                if (w != _width || h != _height)
                {
                    // A frame of another size gets an offscreen surface of its size; StretchRectangle
                    // scales it into the render target, which keeps the size InitDevice was given.
                    _width = w;
                    _height = h;
                    CreateOffscreen(_argb);
                    if (Status != format)
                        return;
                }
                try
                {
                    copy(_offscreen.LockRectangle(LockFlags.None));
                    _offscreen.UnlockRectangle();
                    _device.StretchRectangle(_offscreen, _renderTarget, TextureFilter.Linear);
                }
                catch (SharpDXException ex)
                {
                    Log.srvlog.Error($"Direct3D9Service DrawFrame: {ex.Message}");
                    return;
                }
                target = _renderTarget;
            }

            window.Dispatcher.BeginInvoke((Action)(() =>
            {
                if (token.IsCancellationRequested)
                    return;
                d3dImage.Lock();
                d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, target.NativePointer);
                d3dImage.AddDirtyRect(new Int32Rect(0, 0, d3dImage.PixelWidth, d3dImage.PixelHeight));
                d3dImage.Unlock();
            }));
        }

        private void CreateOffscreen(bool argb)
        {
            _offscreen?.Dispose();
            _offscreen = null;
            _argb = argb;
            Status = Direct3DStatus.NotAvailable;
            if (_device == null)
                return;
            try
            {
                _offscreen = Surface.CreateOffscreenPlain(_device, _width, _height, argb ? Format.A8R8G8B8 : FormatYV12, Pool.Default);
                Status = argb ? Direct3DStatus.Available_ARGB : Direct3DStatus.Available_YV12;
            }
            catch (Exception ex)
            {
                Log.srvlog.Error($"Direct3D9Service SetOffscreenFormat: {ex.Message}");
            }
        }

        private static void CopyPlane(IntPtr src, int srcStride, IntPtr dst, int dstPitch, int rowBytes, int rows)
        {
            for (int i = 0; i < rows; i++)
            {
                Utilities.CopyMemory(dst, src, rowBytes);
                src += srcStride;
                dst += dstPitch;
            }
        }

        private void Release()
        {
            Status = Direct3DStatus.NotAvailable;
            _offscreen?.Dispose();
            _renderTarget?.Dispose();
            _device?.Dispose();
            _offscreen = null;
            _renderTarget = null;
            _device = null;
        }
    }
}
