// Stand-in for FFMediaToolkit.Graphics.ImageData of the FFMediaToolkit NuGet package (not served here):
// one decoded frame as 24-bit BGR rows of Stride bytes.
using System;
using System.Drawing;

namespace FFMediaToolkit.Graphics
{
    public readonly struct ImageData
    {
        private readonly byte[] _data;

        internal ImageData(byte[] data, Size imageSize, int stride)
        {
            _data = data;
            ImageSize = imageSize;
            Stride = stride;
        }

        public ReadOnlySpan<byte> Data => _data;

        public Size ImageSize { get; }

        public int Stride { get; }
    }
}
