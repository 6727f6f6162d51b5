// Stands in for Device (IDirect3DDevice9) of the SharpDX.Direct3D9 package (the package is not
// served here). No device can be created here, so its members are never reached.
using System;

namespace SharpDX.Direct3D9
{
    public class Device : ComObject
    {
        public Device(IntPtr nativePtr)
            : base(nativePtr)
        {
        }

        public void StretchRectangle(Surface sourceSurfaceRef, Surface destSurfaceRef, TextureFilter filter)
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }
    }
}
