// Stands in for PresentParameters (D3DPRESENT_PARAMETERS) of the SharpDX.Direct3D9 package (the
// package is not served here); only the fields the client sets.
using System;
using SharpDX.Mathematics.Interop;

namespace SharpDX.Direct3D9
{
    public struct PresentParameters
    {
        public SwapEffect SwapEffect;
        public IntPtr DeviceWindowHandle;
        public RawBool Windowed;
    }
}
