using AudioEndpoints;
using ValriRex.Common.Devices;
using System;
using System.Threading;
using Windows.Foundation;

namespace ValriRex.Audio
{
    /// <summary>
    /// One audio endpoint of a device (render or capture): volume, mute, the sidetone (monitoring)
    /// level of the same device, a peak meter that reports while it is started, and the sound
    /// played on it or recorded from it.
    /// </summary>
    public class MMDevice
    {
        private const int MeterInterval = 50;

        private readonly Endpoint _endpoint;
        private Timer _meterTimer;
        private int _meterUsers;

        internal MMDevice(Endpoint endpoint)
        {
            _endpoint = endpoint;
        }

        public string Id => _endpoint.Id;

        public string Name => _endpoint.FriendlyName;

        public AudioDeviceDataFlow DataFlow => _endpoint.Flow == EndpointFlow.Render ? AudioDeviceDataFlow.Render : AudioDeviceDataFlow.Capture;

        public float Volume
        {
            get { return _endpoint.Volume; }
            set { _endpoint.Volume = value; }
        }

        public bool Muted
        {
            get { return _endpoint.Muted; }
            set { _endpoint.Muted = value; }
        }

        public float SidetoneVolume
        {
            get { return _endpoint.SidetoneVolume; }
            set { _endpoint.SidetoneVolume = value; }
        }

        public bool SidetoneMuted
        {
            get { return _endpoint.SidetoneMuted; }
            set { _endpoint.SidetoneMuted = value; }
        }

        internal Endpoint Endpoint => _endpoint;

        /// <summary>Play and Record take and give mono samples (-1..1) at this rate.</summary>
        public int SampleRate => Endpoint.SampleRate;

        /// <summary>Plays the samples on a render endpoint; returns once they have played.</summary>
        public void Play(float[] samples)
        {
            _endpoint.Play(samples);
        }

        /// <summary>Records `count` samples from a capture endpoint; returns once they are recorded.</summary>
        public float[] Record(int count)
        {
            return _endpoint.Record(count);
        }

        /// <summary>
        /// Raised every 50 ms with the endpoint's peak level (0..1) while the meter runs.
        /// </summary>
        public event TypedEventHandler<MMDevice, float> AudioMeterUpdated;

        /// <summary>
        /// Each caller that starts the meter must stop it; force starts a fresh count.
        /// </summary>
        public void StartAudioMeter(bool force)
        {
            lock (this)
            {
                _meterUsers = force ? 1 : _meterUsers + 1;
                if (_meterTimer == null)
                {
                    _meterTimer = new Timer(MeterTicked, null, 0, MeterInterval);
                }
            }
        }

        /// <summary>
        /// The meter stops when its last user stops it, or at once with force.
        /// </summary>
        public void StopAudioMeter(bool force)
        {
            lock (this)
            {
                _meterUsers = force ? 0 : Math.Max(0, _meterUsers - 1);
                if (_meterUsers == 0 && _meterTimer != null)
                {
                    _meterTimer.Dispose();
                    _meterTimer = null;
                }
            }
        }

        private void MeterTicked(object state)
        {
            AudioMeterUpdated?.Invoke(this, _endpoint.GetPeakValue());
        }
    }
}
