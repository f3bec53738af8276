// Stand-in for a Windows audio endpoint (IMMDevice with IAudioEndpointVolume, IAudioMeterInformation,
// the sidetone volume/mute of the device topology, and the audio client that plays and records on
// it): a simulated endpoint that keeps its volume, mute and sidetone in memory and carries the level
// a user gives it in the file named by VALRIREX_AUDIO_LEVELS.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace AudioEndpoints
{
    public enum EndpointFlow
    {
        Render,
        Capture,
    }

    public class Endpoint
    {
        /// <summary>Mono float samples (-1..1) at this rate are what Play and Record take and give.</summary>
        public const int SampleRate = 48000;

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
        /// The level the endpoint carries (0..1): its line "VID:PID render|capture LEVEL" (hex ids)
        /// in the file named by VALRIREX_AUDIO_LEVELS ('#' starts a comment), read at each call;
        /// 0 without one.
        /// </summary>
        public float PeakLevel
        {
            get
            {
                var path = Environment.GetEnvironmentVariable("VALRIREX_AUDIO_LEVELS");
                try
                {
                    foreach (var line in string.IsNullOrEmpty(path) ? new string[0] : File.ReadAllLines(path))
                    {
                        var f = line.Split('#')[0].Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                        if (f.Length == 3 && f[0].Equals($"{VendorId:x4}:{ProductId:x4}", StringComparison.OrdinalIgnoreCase) && f[1].Equals(Flow.ToString(), StringComparison.OrdinalIgnoreCase)
                            && float.TryParse(f[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float level))
                        {
                            return level;
                        }
                    }
                }
                catch (IOException)
                {
                }
                return 0f;
            }
        }

        /// <summary>Plays the samples, taking as long as they last; one line on standard error per buffer.</summary>
        public void Play(float[] samples)
        {
            Log("played", samples);
            Thread.Sleep(samples.Length * 1000 / SampleRate);
        }

        /// <summary>Records `count` samples, taking as long as they last: a 1 kHz tone at GetPeakValue().</summary>
        public float[] Record(int count)
        {
            Thread.Sleep(count * 1000 / SampleRate);
            var level = GetPeakValue();
            var samples = Enumerable.Range(0, count).Select(n => level * (float)Math.Sin(2 * Math.PI * 1000 * n / SampleRate)).ToArray();
            Log("recorded", samples);
            return samples;
        }

        private void Log(string what, float[] samples)
        {
            var peak = samples.Select(o => Math.Abs(o)).DefaultIfEmpty().Max();
            Console.Error.WriteLine($"audio: {Flow.ToString().ToLowerInvariant()} {VendorId:x4}:{ProductId:x4} {what} {samples.Length} samples, peak {peak.ToString("0.00", CultureInfo.InvariantCulture)}");
        }

        /// <summary>The peak meter: PeakLevel at the endpoint's volume, 0 while muted.</summary>
        public float GetPeakValue()
        {
            return _muted ? 0f : Math.Max(0f, Math.Min(1f, PeakLevel * _volume));
        }
    }
}
