// Stand-in for FFMediaToolkit.Decoding.MediaFile of the FFMediaToolkit NuGet package (not served here):
// opens a media file with avformat and decodes its best video stream with FFmpeg.AutoGen.
using System;
using FFmpeg.AutoGen;

namespace FFMediaToolkit.Decoding
{
    public sealed unsafe class MediaFile : IDisposable
    {
        private AVFormatContext* _format;

        private MediaFile(AVFormatContext* format, VideoStream video)
        {
            _format = format;
            Video = video;
        }

        public VideoStream Video { get; }

        public static MediaFile Open(string path)
        {
            AVFormatContext* format = null;
            FFmpegError.Check(ffmpeg.avformat_open_input(&format, path, null, null));
            try
            {
                FFmpegError.Check(ffmpeg.avformat_find_stream_info(format, null));
                AVCodec* decoder = null;
                int index = FFmpegError.Check(
                    ffmpeg.av_find_best_stream(format, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &decoder, 0));
                return new MediaFile(format, new VideoStream(format, format->streams[index], decoder));
            }
            catch
            {
                ffmpeg.avformat_close_input(&format);
                throw;
            }
        }

        public void Dispose()
        {
            Video.Close();
            fixed (AVFormatContext** format = &_format)
            {
                ffmpeg.avformat_close_input(format);
            }
        }
    }
}
