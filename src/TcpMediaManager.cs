using System;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FFmpeg.AutoGen;
using WebRtc.NET;
using WebRtc.NET.Utils;

namespace LormeLix
{
    /// <summary>
    /// The media path chosen by Config.TcpEnabled. Connect sends the screen (Mirror) or the camera
    /// (Camera) to the display as MPEG-4 in MPEG-TS; Listen takes the display's stream and hands
    /// out YUV420P frames through YUVCallback. Each instance runs one worker, which owns every
    /// FFmpeg object and frees them when it ends.
    /// </summary>
    public unsafe class TcpMediaManager
    {
        public delegate void YUVCallbackHandler(IntPtr y, IntPtr u, IntPtr v, int strideY, int strideU, int strideV);
        public event YUVCallbackHandler YUVCallback;

        private readonly ServiceMode _mode;
        private volatile bool _closing;
        // Held in a field so that the native pointer made from it stays valid for the worker's life.
        private readonly AVIOInterruptCB_callback _interrupt;
        private AVFormatContext* _input;
        private AVCodecContext* _decoder;
        private int _streamIndex;
        private SwsContext* _sws;
        private AVFrame* _frame;
        private AVFrame* _scaled;
        private AVPacket* _packet;
        private AVFormatContext* _output;
        private AVCodecContext* _encoder;

        public TcpMediaManager(ServiceMode mode)
        {
            _mode = mode;
            // A blocking open, read or write returns AVERROR_EXIT once this answers 1.
            _interrupt = opaque => _closing ? 1 : 0;
        }

        public void Connect(string hostIP)
        {
            Run(() =>
            {
                int width = Util.ScreenResolutionWidth;
                int height = Util.ScreenResolutionHeight;
                ffmpeg.avdevice_register_all();
                if (_mode == ServiceMode.Camera)
                {
                    string camera = ManagedConductor.GetVideoDevices()[Config.CameraDefaultIndex];
                    OpenInput("video=" + camera, "dshow", 0, width, height);
                }
                else
                {
                    OpenInput("desktop", "gdigrab", Config.captureFps, width, height);
                }
                OpenOutput($"tcp://{hostIP}:{Config.TcpStreamPort}", width, height);
                AVStream* stream = _output->streams[0];
                long pts = 0;
                Pump(() =>
                {
                    _scaled->pts = pts++;
                    Check(ffmpeg.avcodec_send_frame(_encoder, _scaled), "avcodec_send_frame");
                    // The packet read from the input was unreferenced before decoding, so it is
                    // free to carry the encoded packets; writing them unreferences it again.
                    while (ffmpeg.avcodec_receive_packet(_encoder, _packet) == 0)
                    {
                        ffmpeg.av_packet_rescale_ts(_packet, _encoder->time_base, stream->time_base);
                        _packet->stream_index = stream->index;
                        Check(ffmpeg.av_interleaved_write_frame(_output, _packet), "av_interleaved_write_frame");
                    }
                });
            });
        }

        public void Listen()
        {
            Run(() =>
            {
                OpenInput($"tcp://0.0.0.0:{Config.TcpReceivePort}?listen=1", null, 0, Config.TcpReceiveWidth, Config.TcpReceiveHeight);
                Pump(() => YUVCallback?.Invoke((IntPtr)_scaled->data[0], (IntPtr)_scaled->data[1], (IntPtr)_scaled->data[2],
                    _scaled->linesize[0], _scaled->linesize[1], _scaled->linesize[2]));
            });
        }

        public void Close()
        {
            _closing = true;
        }

        private void Run(Action work)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // Once closing, the interrupted call's error is expected and not logged.
                    if (!_closing)
                    {
                        Log.srvlog.Error($"[TcpMediaManager] {_mode}: {e.Message}");
                    }
                }
                finally
                {
                    Free();
                }
            }, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// Opens the input with the decoder of its video stream, and the frames that Pump decodes
        /// into and scales to YUV420P at width x height.
        /// </summary>
        private void OpenInput(string url, string format, int framerate, int width, int height)
        {
            AVFormatContext* input = ffmpeg.avformat_alloc_context();
            input->interrupt_callback.callback = _interrupt;
            AVDictionary* options = null;
            if (framerate > 0)
            {
                ffmpeg.av_dict_set_int(&options, "framerate", framerate, 0);
            }
            AVInputFormat* inputFormat = format == null ? null : ffmpeg.av_find_input_format(format);
            // On failure avformat_open_input frees the context and leaves input null.
            int ret = ffmpeg.avformat_open_input(&input, url, inputFormat, &options);
            ffmpeg.av_dict_free(&options);
            _input = input;
            Check(ret, "avformat_open_input " + url);
            Check(ffmpeg.avformat_find_stream_info(_input, null), "avformat_find_stream_info");

            AVCodec* codec = null;
            _streamIndex = Check(ffmpeg.av_find_best_stream(_input, AVMediaType.AVMEDIA_TYPE_VIDEO, -1, -1, &codec, 0), "av_find_best_stream");
            _decoder = ffmpeg.avcodec_alloc_context3(codec);
            Check(ffmpeg.avcodec_parameters_to_context(_decoder, _input->streams[_streamIndex]->codecpar), "avcodec_parameters_to_context");
            Check(ffmpeg.avcodec_open2(_decoder, codec, null), "avcodec_open2 decoder");

            _frame = ffmpeg.av_frame_alloc();
            _packet = ffmpeg.av_packet_alloc();
            _scaled = ffmpeg.av_frame_alloc();
            _scaled->width = width;
            _scaled->height = height;
            _scaled->format = (int)AVPixelFormat.AV_PIX_FMT_YUV420P;
            Check(ffmpeg.av_frame_get_buffer(_scaled, 0), "av_frame_get_buffer");
        }

        private void OpenOutput(string url, int width, int height)
        {
            AVFormatContext* output;
            Check(ffmpeg.avformat_alloc_output_context2(&output, null, "mpegts", url), "avformat_alloc_output_context2");
            _output = output;
            _output->interrupt_callback.callback = _interrupt;

            AVCodec* codec = ffmpeg.avcodec_find_encoder(AVCodecID.AV_CODEC_ID_MPEG4);
            AVStream* stream = ffmpeg.avformat_new_stream(_output, null);
            _encoder = ffmpeg.avcodec_alloc_context3(codec);
            _encoder->width = width;
            _encoder->height = height;
            _encoder->pix_fmt = AVPixelFormat.AV_PIX_FMT_YUV420P;
            _encoder->time_base = new AVRational { num = 1, den = Config.captureFps };
            _encoder->framerate = new AVRational { num = Config.captureFps, den = 1 };
            _encoder->gop_size = Config.captureFps;
            _encoder->bit_rate = Config.CastBitrateMode0 * 1000L;
            Check(ffmpeg.avcodec_open2(_encoder, codec, null), "avcodec_open2 encoder");
            Check(ffmpeg.avcodec_parameters_from_context(stream->codecpar, _encoder), "avcodec_parameters_from_context");
            stream->time_base = _encoder->time_base;

            Check(ffmpeg.avio_open2(&_output->pb, url, ffmpeg.AVIO_FLAG_WRITE, &_output->interrupt_callback, null), "avio_open2 " + url);
            Check(ffmpeg.avformat_write_header(_output, null), "avformat_write_header");
        }

        /// <summary>
        /// Reads and decodes the input's video until Close or the end of the stream, scaling each
        /// frame into _scaled before handing it to onScaled.
        /// </summary>
        private void Pump(Action onScaled)
        {
            while (!_closing)
            {
                int ret = ffmpeg.av_read_frame(_input, _packet);
                if (ret == ffmpeg.AVERROR_EOF)
                {
                    break;
                }
                Check(ret, "av_read_frame");
                if (_packet->stream_index == _streamIndex)
                {
                    // A damaged packet is only dropped: the stream goes on with the next one.
                    ffmpeg.avcodec_send_packet(_decoder, _packet);
                }
                ffmpeg.av_packet_unref(_packet);
                while (ffmpeg.avcodec_receive_frame(_decoder, _frame) == 0)
                {
                    _sws = ffmpeg.sws_getCachedContext(_sws, _frame->width, _frame->height, (AVPixelFormat)_frame->format,
                        _scaled->width, _scaled->height, AVPixelFormat.AV_PIX_FMT_YUV420P, ffmpeg.SWS_BILINEAR, null, null, null);
                    // The encoder may still hold the last picture, so a shared buffer is replaced.
                    Check(ffmpeg.av_frame_make_writable(_scaled), "av_frame_make_writable");
                    Check(ffmpeg.sws_scale_frame(_sws, _scaled, _frame), "sws_scale_frame");
                    onScaled();
                }
            }
        }

        private void Free()
        {
            if (_output != null)
            {
                ffmpeg.avio_closep(&_output->pb);
                ffmpeg.avformat_free_context(_output);
            }
            AVCodecContext* encoder = _encoder, decoder = _decoder;
            ffmpeg.avcodec_free_context(&encoder);
            ffmpeg.avcodec_free_context(&decoder);
            AVFormatContext* input = _input;
            ffmpeg.avformat_close_input(&input);
            AVFrame* frame = _frame, scaled = _scaled;
            ffmpeg.av_frame_free(&frame);
            ffmpeg.av_frame_free(&scaled);
            AVPacket* packet = _packet;
            ffmpeg.av_packet_free(&packet);
            ffmpeg.sws_freeContext(_sws);
        }

        private static int Check(int ret, string what)
        {
            if (ret < 0)
            {
                byte* text = stackalloc byte[256];
                ffmpeg.av_strerror(ret, text, 256);
                throw new InvalidOperationException($"{what}: {Marshal.PtrToStringAnsi((IntPtr)text)}");
            }
            return ret;
        }
    }
}
