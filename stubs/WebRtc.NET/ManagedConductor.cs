// Stand-in for the native WebRTC engine of WebRtc.NET, which cannot be had on this machine.
// It holds only the members LormeLix calls. No media engine runs behind it: the peer connection
// "initializes", its message loop waits until Dispose, and no offer, answer, candidate or frame
// is ever produced.
using System;
using System.Collections.Generic;
using System.Threading;

namespace WebRtc.NET
{
    public class ManagedConductor : IDisposable
    {
        public unsafe delegate void OnCallbackRender(byte* y, byte* u, byte* v, uint strideY, uint strideU, uint strideV, uint w, uint h);
        public unsafe delegate void OnCallbackARGBRender(byte* argb, uint w, uint h);

#pragma warning disable CS0067 // raised by the native engine, which this stand-in does not have
        public event Action<string, int, string> OnIceCandidate;
        public event Action<string> OnSuccessOffer;
        public event Action<string> OnSuccessAnswer;
        public event Action<string> OnFailure;
        public event Action<string> OnDataMessage;
        public event Action<string> OnLog;
        public event Action OnError;
        public event Action<byte[]> OnDataBinaryMessage;
        public event OnCallbackRender OnRenderRemote;
        public event OnCallbackARGBRender OnRenderARGBRemote;
#pragma warning restore CS0067
        public event Action OnDisposed;

        private volatile bool _disposed;

        public static void InitializeSSL()
        {
        }

        public static void CleanupSSL()
        {
        }

        public static List<string> GetVideoDevices()
        {
            return new List<string>();
        }

        public void AddServerConfig(string uri, string username, string password)
        {
        }

        public bool OpenVideoCaptureDevice(string name)
        {
            return false;
        }

        public void SetAudio(bool enable)
        {
        }

        public void SetYUVDecode(bool enable)
        {
        }

        public bool InitializePeerConnection()
        {
            return true;
        }

        /// <summary>
        /// Waits the given delay, then tells the caller's loop to go on until Dispose.
        /// </summary>
        public bool ProcessRTCMessages(int delay)
        {
            Thread.Sleep(delay);
            return !_disposed;
        }

        public void OnOfferRequest(string sdp)
        {
        }

        public void CreateOffer()
        {
        }

        public void OnOfferReply(string type, string sdp)
        {
        }

        public void AddIceCandidate(string sdpMid, int sdpMlineIndex, string candidate)
        {
        }

        public void SetAudioTrackEnabled(bool enable)
        {
        }

        public unsafe void PushAudio(void* data, int bitsPerSample, int sampleRate, ulong channels, ulong frames)
        {
        }

        public unsafe void DeleteRGBBuffer(byte* buffer)
        {
        }

        public void SetVideoCapturer(int width, int height, int fps, int bitrate)
        {
        }

        public bool PeerConnectionActive()
        {
            return false;
        }

        public unsafe void SetYuvBuffer(byte* data, int width, int height, int stride)
        {
        }

        public void PushFrame()
        {
        }

        public void Dispose()
        {
            _disposed = true;
            OnDisposed?.Invoke();
        }
    }
}
