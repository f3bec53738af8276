// Stand-in for a Windows audio endpoint (IMMDevice with IAudioEndpointVolume, IAudioMeterInformation
// and the sidetone volume/mute of the device topology): a simulated endpoint that keeps its volume,
// mute, sidetone and peak level in memory.
using System;

namespace AudioEndpoints
{
    public enum EndpointFlow
    {
        Render,
        Capture,
    }

    public class Endpoint
    {
        private float _volume = 1.0f;
        private bool _muted;
        private float _sidetoneVolume;
        private bool _sidetoneMuted = true;

        internal Endpoint(ushort vendorId, ushort productId, string friendlyName, EndpointFlow flow)
        {
            VendorId = vendorId;
            ProductId = productId;
            Flow = flow;
            FriendlyName = friendlyName;
            // Windows writes endpoint ids as {0.0.<flow>.00000000}.{guid}; the guid here carries
            // the USB ids so one device always gets the same endpoints.
            Id = $"{{0.0.{(int)flow}.00000000}}.{{{vendorId:x4}{productId:x4}-0000-0000-0000-00000000000{(int)flow}}}";
        }

        public string Id { get; }
        public string FriendlyName { get; }
        public EndpointFlow Flow { get; }
        public ushort VendorId { get; }
        public ushort ProductId { get; }

        /// <summary>Raised after volume, mute or sidetone changed; the argument is the endpoint.</summary>
        public event EventHandler Changed;

        /// <summary>Scalar volume 0..1, clamped like IAudioEndpointVolume.SetMasterVolumeLevelScalar.</summary>
        public float Volume
        {
            get { return _volume; }
            set { var v = Math.Max(0f, Math.Min(1f, value)); if (v != _volume) { _volume = v; Changed?.Invoke(this, EventArgs.Empty); } }
        }

        public bool Muted
        {
            get { return _muted; }
            set { if (value != _muted) { _muted = value; Changed?.Invoke(this, EventArgs.Empty); } }
        }

        public float SidetoneVolume
        {
            get { return _sidetoneVolume; }
            set { var v = Math.Max(0f, Math.Min(1f, value)); if (v != _sidetoneVolume) { _sidetoneVolume = v; Changed?.Invoke(this, EventArgs.Empty); } }
        }

        public bool SidetoneMuted
        {
            get { return _sidetoneMuted; }
            set { if (value != _sidetoneMuted) { _sidetoneMuted = value; Changed?.Invoke(this, EventArgs.Empty); } }
        }

        /// <summary>
        /// The level the endpoint carries (0..1), as IAudioMeterInformation.GetPeakValue reads it.
        /// A muted endpoint reads 0.
        /// </summary>
        public float PeakLevel { get; set; }

        public float GetPeakValue()
        {
            return _muted ? 0f : Math.Max(0f, Math.Min(1f, PeakLevel * _volume));
        }
    }
}
