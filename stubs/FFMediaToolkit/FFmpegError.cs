// Stand-in for the error checking of the FFMediaToolkit NuGet package (not served here):
// a negative FFmpeg result becomes an exception carrying FFmpeg's own error text.
using System;
using System.Runtime.InteropServices;
using FFmpeg.AutoGen;

namespace FFMediaToolkit
{
    internal static unsafe class FFmpegError
    {
        internal static int Check(int result)
        {
            if (result >= 0)
            {
                return result;
            }

            const int size = 1024;
            byte* buffer = stackalloc byte[size];
            ffmpeg.av_strerror(result, buffer, size);
            throw new InvalidOperationException($"FFmpeg error {result}: {Marshal.PtrToStringAnsi((IntPtr)buffer)}");
        }
    }
}
