// Stands in for the enumerations of the SharpDX.Direct3D9 package (the package is not served
// here), with the Direct3D 9 values; only the members the client uses.
using System;

namespace SharpDX.Direct3D9
{
    public enum Format : int
    {
        A8R8G8B8 = 21,
    }

    public enum Pool : int
    {
        Default = 0,
    }

    [Flags]
    public enum CreateFlags : int
    {
        FpuPreserve = 0x2,
        Multithreaded = 0x4,
        HardwareVertexProcessing = 0x40,
    }

    public enum DeviceType : int
    {
        Hardware = 1,
    }

    public enum SwapEffect : int
    {
        Discard = 1,
    }

    public enum MultisampleType : int
    {
        None = 0,
    }

    [Flags]
    public enum LockFlags : int
    {
        None = 0,
    }

    public enum TextureFilter : int
    {
        Linear = 2,
    }
}
