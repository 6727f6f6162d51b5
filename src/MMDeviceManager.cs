using NAudio.CoreAudioApi;
using System;

namespace LormeLix
{
    /// <summary>
    /// Raises the default microphone to full volume for a call and puts the previous level back afterwards.
    /// </summary>
    public class MMDeviceManager : IDisposable
    {
        private MMDeviceEnumerator _enumerator = new MMDeviceEnumerator();
        private MMDevice _device;
        private float _keptVolumeLevel;

        public void SetDefaultDeviceVolumeLevel()
        {
            _device = _enumerator.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Console);
            _keptVolumeLevel = _device.AudioEndpointVolume.MasterVolumeLevelScalar;
            _device.AudioEndpointVolume.MasterVolumeLevelScalar = 1.0f;
            Log.srvlog.Info("Microphone " + _device.FriendlyName + " volume " + _keptVolumeLevel + " -> 1.0");
        }

        public void ResetDefaultDeviceVolumeLevel()
        {
            if (_device == null)
            {
                return;
            }
            _device.AudioEndpointVolume.MasterVolumeLevelScalar = _keptVolumeLevel;
        }

        public void Dispose()
        {
            _device?.Dispose();
            _device = null;
            _enumerator.Dispose();
        }
    }
}
