/*
 * Captures the first output of the first graphics adapter through DXGI desktop duplication, draws
 * the current mouse cursor onto each frame through GDI, and hands back a pinned byte copy of the
 * pixels. Init builds the device chain, two textures and the duplication object, in that order.
 * ScreenCapture then takes each frame along one path: acquired surface, GDI-compatible texture
 * (where the cursor is drawn), staging texture (mapped for CPU read), the managed frame array.
 * Reset and Dispose tear down everything Init created. A timed-out or failed capture returns
 * (IntPtr.Zero, 0).
 */
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using SharpDX;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WebRtc.NET.Utils;

namespace LormeLix
{
	public class Direct3D11Service
    {
        /// <summary>
        /// Win32 entry points used only by ScreenCapture to find the cursor, read its hotspot and
        /// draw it onto the captured surface's device context.
        /// </summary>
        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool DrawIconEx(IntPtr hdc, int xLeft, int yTop, IntPtr hIcon, int cxWidth, int cyHeight, int istepIfAniCur, int hbrFlickerFreeDraw, int diFlags);
        [DllImport("user32.dll")]
        private static extern bool GetCursorInfo(ref CURSORINFO pci);
        [DllImport("user32.dll")]
        private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);
        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteObject(IntPtr hDc);

        #region  GDI DrawIcon
        /// <summary>
        /// Passed to DrawIconEx; the value combines the image and mask flags, so the cursor is
        /// drawn with its transparency mask applied.
        /// </summary>
        const Int32 DI_NORMAL = 0x3;

        /// <summary>
        /// Field order and types must match the Win32 ICONINFO layout, because the struct is filled
        /// by GetIconInfo through marshalling.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct ICONINFO
        {
            public bool fIcon;
            public int xHotspot;
            public int yHotspot;
            public IntPtr hbmMask;
            public IntPtr hbmColor;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct POINT
        {
            public int x;
            public int y;
        }

        /// <summary>
        /// Mirrors Win32 CURSORINFO; cbSize must hold the struct's size before GetCursorInfo is
        /// called.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CURSORINFO
        {
            public Int32 cbSize;
            public Int32 flags;
            public IntPtr hCursor;
            public POINT ptScreenPos;
        }
        #endregion

        /// <summary>
        /// All of these are created by Init and released by Dispose, and ScreenCapture reuses them
        /// across calls.
        /// </summary>
        private SharpDX.DXGI.Factory1 factory;
        private SharpDX.DXGI.Adapter1 adapter;
        private SharpDX.Direct3D11.Device device;
        private SharpDX.DXGI.Output output;
        private SharpDX.DXGI.Output1 output1;
        private OutputDuplication duplicatedOutput;
        private SharpDX.Direct3D11.Texture2D screenTexture;
        private SharpDX.Direct3D11.Texture2D gdiTexture;
        /// <summary>
        /// The last captured frame, copied out of the staging texture so that it stays readable
        /// after the texture is unmapped. Pinned, so its address can be handed out.
        /// </summary>
        private byte[] frame = new byte[0];
        /// <summary>
        /// Both come from the output's desktop bounds and size both textures, the debug bitmap and
        /// the frame buffer's row count.
        /// </summary>
        private int width = 0;
        private int height = 0;

        public Direct3D11Service()
        {
            Init();
        }

        /// <summary>
        /// Reads Right and Bottom as width and height, so an output whose bounds run from (0,0) to
        /// (1920,1080) gives (1920, 1080).
        /// </summary>
        public (int, int) GetSize()
        {
            return (output.Description.DesktopBounds.Right, output.Description.DesktopBounds.Bottom);
        }

        /// <summary>
        /// Called by the constructor and by Reset. The device is created on the same adapter whose
        /// output is duplicated, and Output1 is queried because only it offers DuplicateOutput.
        /// </summary>
        public void Init()
        {
            factory = new SharpDX.DXGI.Factory1();
            adapter = factory.GetAdapter1(0);
            device = new SharpDX.Direct3D11.Device(adapter);
            output = adapter.GetOutput(0);
            output1 = output.QueryInterface<Output1>();
            width = output.Description.DesktopBounds.Right;
            height = output.Description.DesktopBounds.Bottom;
            Log.srvlog.Info($"Direct3D11Service Constructor: width({width}) height({height})");
            // A staging texture with CPU read access is the only kind that MapSubresource can
            // read. B8G8R8A8 means 4 bytes per pixel.
            var textureDesc = new SharpDX.Direct3D11.Texture2DDescription()
            {
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read,
                BindFlags = SharpDX.Direct3D11.BindFlags.None,
                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                Width = width,
                Height = height,
                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.None,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = SharpDX.Direct3D11.ResourceUsage.Staging
            };
            screenTexture = new SharpDX.Direct3D11.Texture2D(device, textureDesc);

            // GdiCompatible needs the B8G8R8A8 format and the RenderTarget bind flag; it is what
            // lets ScreenCapture obtain a GDI device context on this texture.
            textureDesc = new SharpDX.Direct3D11.Texture2DDescription()
            {
                CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                BindFlags = SharpDX.Direct3D11.BindFlags.RenderTarget,
                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                Width = width,
                Height = height,
                OptionFlags = SharpDX.Direct3D11.ResourceOptionFlags.GdiCompatible,
                MipLevels = 1,
                ArraySize = 1,
                SampleDescription = { Count = 1, Quality = 0 },
                Usage = SharpDX.Direct3D11.ResourceUsage.Default
            };
            gdiTexture = new SharpDX.Direct3D11.Texture2D(device, textureDesc);

            duplicatedOutput = output1.DuplicateOutput(device);
        }

        /// <summary>
        /// The returned pointer addresses the pinned frame array, and the int is the row pitch in
        /// bytes. The pointer stays usable until the next call overwrites or replaces the array.
        /// </summary>
        public (IntPtr, int) ScreenCapture()
        {
            try
            {
                // A wait longer than the configured timeout throws SharpDXException with
                // WaitTimeout, which the catch below turns into (IntPtr.Zero, 0).
                duplicatedOutput.AcquireNextFrame(Config.Direct3D11CaptureTimeout, out var frameInfo, out SharpDX.DXGI.Resource screenResource);

                // CopyResource needs matching size and format, which holds because gdiTexture was
                // sized from the same output's bounds.
                using (var tempTexture = screenResource.QueryInterface<SharpDX.Direct3D11.Texture2D>())
                    device.ImmediateContext.CopyResource(tempTexture, gdiTexture);

                using (var surface = gdiTexture.QueryInterface<Surface1>())
                {
                    // Passing false keeps the copied desktop image, so the cursor is drawn over it
                    // rather than on a cleared surface.
                    IntPtr hdc = surface.GetDC(false);

                    CURSORINFO cursor = new CURSORINFO();
                    cursor.cbSize = Marshal.SizeOf(typeof(CURSORINFO));
                    if (GetCursorInfo(ref cursor) == true)
                    {
                        ICONINFO iconInfo = new ICONINFO();
                        if (GetIconInfo(cursor.hCursor, out iconInfo) == true)
                            DrawIconEx(hdc, cursor.ptScreenPos.x - iconInfo.xHotspot, cursor.ptScreenPos.y - iconInfo.yHotspot, cursor.hCursor, 0, 0, 0, IntPtr.Zero.ToInt32(), DI_NORMAL);
                        // GetIconInfo creates these mask and colour bitmaps for the caller, so
                        // they are deleted after each frame.
                        DeleteObject(iconInfo.hbmColor);
                        DeleteObject(iconInfo.hbmMask);
                    }
                    // The DC has to be released before Direct3D uses the texture again, so the
                    // copy into the staging texture comes after ReleaseDC.
                    surface.ReleaseDC();
                    device.ImmediateContext.CopyResource(gdiTexture, screenTexture);
                }

                // Rows in the mapped data are RowPitch bytes apart, and RowPitch can be larger
                // than width * 4.
                var dataBox = device.ImmediateContext.MapSubresource(screenTexture, 0, SharpDX.Direct3D11.MapMode.Read, SharpDX.Direct3D11.MapFlags.None);

                // Writes the frame as a bitmap into a Capture folder under the current directory,
                // creating the folder if needed.
                if (Config.debugMode)
                {
                    System.Drawing.Bitmap bmpScreenshot = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                    System.Drawing.Rectangle area = new System.Drawing.Rectangle(0, 0, width, height);

                    System.Drawing.Imaging.BitmapData data = bmpScreenshot.LockBits(area, System.Drawing.Imaging.ImageLockMode.WriteOnly, bmpScreenshot.PixelFormat);

                    IntPtr srcPtr = dataBox.DataPointer;
                    IntPtr dstPtr = data.Scan0;

                    // Copied row by row because the source RowPitch and the bitmap Stride can
                    // differ; each row moves only width * 4 bytes.
                    for (int i = 0; i < height; i++)
                    {
                        Utilities.CopyMemory(dstPtr, srcPtr, width * 4);
                        srcPtr = (IntPtr)((long)srcPtr + dataBox.RowPitch);
                        dstPtr = (IntPtr)((long)dstPtr + data.Stride);
                    }
                    bmpScreenshot.UnlockBits(data);

                    var currentDirectory = Directory.GetCurrentDirectory() + "\\Capture";
                    if (!Directory.Exists(currentDirectory))
                    {
                        Directory.CreateDirectory(currentDirectory);
                    }
                    string filePath = currentDirectory + "\\" + DateTime.Now.ToString("yyyyMMdHHmmssfff") + ".bmp";
                    bmpScreenshot.Save(filePath);
                    bmpScreenshot.Dispose();
                }

                // Reallocated only when the size changes, for example 1080 rows at a 7680-byte
                // pitch needs 8,294,400 bytes. Pinning keeps the address returned below fixed.
                if (frame.Length != dataBox.RowPitch * height)
                {
                    frame = GC.AllocateArray<byte>(dataBox.RowPitch * height, pinned: true);
                }
                // The whole mapped block is copied, row padding included, so the consumer must
                // step between rows by the returned pitch, not by width * 4.
                Marshal.Copy(dataBox.DataPointer, frame, 0, frame.Length);

                // The frame must be released before the next AcquireNextFrame, and the staging
                // texture is unmapped first because its data has already been copied.
                device.ImmediateContext.UnmapSubresource(screenTexture, 0);
                screenResource.Dispose();
                duplicatedOutput.ReleaseFrame();

                return (Marshal.UnsafeAddrOfPinnedArrayElement(frame, 0), dataBox.RowPitch);
            }
            catch (SharpDX.SharpDXException ex)
            {
                // Timeouts are expected when the screen does not change and are not logged; any
                // other DirectX error is logged. Both return a zero pointer.
                if (ex.ResultCode.Code != SharpDX.DXGI.ResultCode.WaitTimeout.Result.Code)
                {
                    Log.srvlog.Error(ex.Message);
                }

                return (IntPtr.Zero, 0);
            }
        }

        /// <summary>
        /// Rebuilds the whole chain, so sizes and textures follow the output's current desktop
        /// bounds.
        /// </summary>
        public void Reset()
        {
            Dispose();
            Init();
        }

        /// <summary>
        /// Releases every object Init created; ScreenCapture cannot be used again until Init runs.
        /// </summary>
        public void Dispose()
        {
            factory.Dispose();
            adapter.Dispose();
            device.Dispose();
            output.Dispose();
            output1.Dispose();
            duplicatedOutput.Dispose();
            screenTexture.Dispose();
            gdiTexture.Dispose();
        }
    }
}
