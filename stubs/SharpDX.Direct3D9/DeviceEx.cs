// Stands in for DeviceEx (IDirect3DDevice9Ex) of the SharpDX.Direct3D9 package (the package is
// not served here). No device can be created here.
using System;

namespace SharpDX.Direct3D9
{
    public class DeviceEx : Device
    {
        public DeviceEx(Direct3DEx direct3D, int adapter, DeviceType deviceType, IntPtr controlHandle, CreateFlags createFlags, PresentParameters presentParameters)
            : base(IntPtr.Zero)
        {
            throw new NotSupportedException("Direct3D 9 is not available on this machine.");
        }
    }
}
