// Stand-in for FFMediaToolkit.Decoding.VideoStream of the FFMediaToolkit NuGet package (not served here):
// decodes frames of one video stream and converts them with swscale to BGR24.
using System;
using System.Drawing;
using FFMediaToolkit.Graphics;
using FFmpeg.AutoGen;

namespace FFMediaToolkit.Decoding
{
    public sealed unsafe class VideoStream
    {
        private readonly AVFormatContext* _format;
        private readonly AVStream* _stream;
        private AVCodecContext* _codec;
        private AVPacket* _packet;
        private AVFrame* _frame;

        internal VideoStream(AVFormatContext* format, AVStream* stream, AVCodec* decoder)
        {
            _format = format;
            _stream = stream;
            _codec = ffmpeg.avcodec_alloc_context3(decoder);
            try
            {
                FFmpegError.Check(ffmpeg.avcodec_parameters_to_context(_codec, stream->codecpar));
                FFmpegError.Check(ffmpeg.avcodec_open2(_codec, decoder, null));
            }
            catch
            {
                Close();
                throw;
            }
            _packet = ffmpeg.av_packet_alloc();
            _frame = ffmpeg.av_frame_alloc();
        }

        /// <summary>
        /// Decodes frame number <paramref name="index"/>, counted from 0 at the start of the stream.
        /// </summary>
        public ImageData ReadFrame(int index)
        {
            // Every call restarts at the stream start and decodes index + 1 frames, so cost grows
            // with index; FFMediaToolkit seeks near the wanted frame.
            long start = _stream->start_time == ffmpeg.AV_NOPTS_VALUE ? 0 : _stream->start_time;
            FFmpegError.Check(ffmpeg.av_seek_frame(_format, _stream->index, start, ffmpeg.AVSEEK_FLAG_BACKWARD));
            ffmpeg.avcodec_flush_buffers(_codec);
            for (int i = 0; i <= index; i++)
            {
                DecodeNextFrame();
            }
            return ToBgr24(_frame);
        }

        internal void Close()
        {
            fixed (AVFrame** frame = &_frame)
            fixed (AVPacket** packet = &_packet)
            fixed (AVCodecContext** codec = &_codec)
            {
                ffmpeg.av_frame_free(frame);
                ffmpeg.av_packet_free(packet);
                ffmpeg.avcodec_free_context(codec);
            }
        }

        /// <summary>
        /// Fills _frame with the next decoded frame; at the end of the stream it throws FFmpeg's
        /// "End of file".
        /// </summary>
        private void DecodeNextFrame()
        {
            int eagain = ffmpeg.AVERROR(ffmpeg.EAGAIN);
            int result;
            while ((result = ffmpeg.avcodec_receive_frame(_codec, _frame)) == eagain)
            {
                result = ffmpeg.av_read_frame(_format, _packet);
                if (result == ffmpeg.AVERROR_EOF)
                {
                    // A null packet drains the decoder of the frames it still holds.
                    FFmpegError.Check(ffmpeg.avcodec_send_packet(_codec, null));
                    continue;
                }
                FFmpegError.Check(result);
                try
                {
                    if (_packet->stream_index == _stream->index)
                    {
                        FFmpegError.Check(ffmpeg.avcodec_send_packet(_codec, _packet));
                    }
                }
                finally
                {
                    ffmpeg.av_packet_unref(_packet);
                }
            }
            FFmpegError.Check(result);
        }

        private static ImageData ToBgr24(AVFrame* frame)
        {
            int width = frame->width;
            int height = frame->height;
            // Rows are padded to 4 bytes, as 24-bit GDI+ bitmaps require.
            int stride = (width * 3 + 3) & ~3;
            var data = new byte[stride * height];
            SwsContext* sws = ffmpeg.sws_getContext(
                width, height, (AVPixelFormat)frame->format,
                width, height, AVPixelFormat.AV_PIX_FMT_BGR24,
                ffmpeg.SWS_BILINEAR, null, null, null);
            if (sws == null)
            {
                throw new InvalidOperationException($"FFmpeg cannot convert pixel format {(AVPixelFormat)frame->format} to BGR24.");
            }
            try
            {
                fixed (byte* target = data)
                {
                    FFmpegError.Check(ffmpeg.sws_scale(
                        sws, frame->data.ToArray(), frame->linesize.ToArray(), 0, height,
                        new[] { target }, new[] { stride }));
                }
            }
            finally
            {
                ffmpeg.sws_freeContext(sws);
            }
            return new ImageData(data, new Size(width, height), stride);
        }
    }
}
