// Stands in for Surface (IDirect3DSurface9) of the SharpDX.Direct3D9 package (the package is not
// served here). Surfaces need a device, which cannot be created here.
using System;

namespace SharpDX.Direct3D9
{
    public class Surface : ComObject
    {
        public Surface(IntPtr nativePtr)
            : base(nativePtr)
        {
        }

        public static Surface CreateRenderTarget(Device device, int width, int height, Format format, MultisampleType multisampleType, int multisampleQuality, bool lockable)
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }

        public static Surface CreateOffscreenPlain(Device device, int width, int height, Format format, Pool pool)
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }

        public DataRectangle LockRectangle(LockFlags flags)
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }

        public void UnlockRectangle()
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }
    }
}
