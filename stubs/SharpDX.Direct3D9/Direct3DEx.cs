// Stands in for Direct3DEx of the SharpDX.Direct3D9 package (the package is not served here).
// This machine has no Direct3D 9, so creating the object fails with D3DERR_NOTAVAILABLE. The
// descriptor is given in full because a bare result code is looked up through a Windows-only call.
using System;

namespace SharpDX.Direct3D9
{
    public class Direct3DEx : ComObject
    {
        private static readonly ResultDescriptor NotAvailable = new ResultDescriptor(
            new Result(unchecked((int)0x8876086A)), "SharpDX.Direct3D9", "D3DERR_NOTAVAILABLE", "NotAvailable",
            "No Direct3D 9 device exists on this machine.");

        public Direct3DEx()
            : base(IntPtr.Zero)
        {
            throw new SharpDXException(NotAvailable);
        }
    }
}
