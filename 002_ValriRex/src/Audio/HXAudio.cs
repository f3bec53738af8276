using AudioEndpoints;
using Libs.NGeniousAudio.IPCService;
using Libs.NGeniousAudio.Toolbox;
using ValriRex.Common;
using ValriRex.Common.Commands;
using ValriRex.Common.Devices;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ValriRex.Audio
{
    /// <summary>
    /// The program's audio layer: it matches each registered device with its audio endpoints
    /// (render and capture, found by the device's USB ids), forwards endpoint mute changes to the
    /// device, serves the shortcut keys (mute, microphone volume) and hands the NGenious APO
    /// commands to the audio toolbox's APO service, per endpoint and DSP mode.
    /// </summary>
    public sealed class HXAudio
    {
        private const float VolumeStep = 0.02f;

        private static readonly Lazy<HXAudio> _instance = new Lazy<HXAudio>(() => new HXAudio());

        private readonly List<SelviTecDevice> _devices = new List<SelviTecDevice>();
        private readonly Dictionary<string, MMDevice> _endpoints = new Dictionary<string, MMDevice>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _apoEndpoints = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, (bool Muted, float Volume, bool SidetoneMuted, float SidetoneVolume)> _endpointState = new Dictionary<string, (bool, float, bool, float)>();

        public static HXAudio Instance => _instance.Value;

        private HXAudio()
        {
        }

        /// <summary>
        /// Hands the device its endpoints (AddAudioDevice) with their volume, and follows their
        /// mute and volume.
        /// A device registered twice keeps one set of endpoints.
        /// </summary>
        public void RegisterSelviTecDevice(SelviTecDevice device)
        {
            if (device == null)
            {
                return;
            }
            lock (_devices)
            {
                if (_devices.Contains(device))
                {
                    return;
                }
                _devices.Add(device);
            }

            foreach (var mm in GetEndpoints(device))
            {
                bool known;
                lock (device.AudioDevices)
                {
                    known = device.AudioDevices.Contains(mm);
                }
                if (!known)
                {
                    device.AddAudioDevice(mm);
                }
                device.OnAudioDeviceVolumeUpdated(mm.DataFlow == AudioDeviceDataFlow.Render ? AudioDeviceType.Sound : AudioDeviceType.Microphone, mm.Volume);
            }
            Logger.WriteLine($"HXAudio: registered {device.Model} {device.VendorID:X4}:{device.ProductID:X4}");
        }

        public void UnregisterSelviTecDevice(SelviTecDevice device)
        {
            if (device == null)
            {
                return;
            }
            lock (_devices)
            {
                if (!_devices.Remove(device))
                {
                    return;
                }
            }

            List<MMDevice> audioDevices;
            lock (device.AudioDevices)
            {
                audioDevices = device.AudioDevices.ToList();
            }
            foreach (var mm in audioDevices)
            {
                mm.StopAudioMeter(true);
                device.RemoveAudioDevice(mm);
            }
        }

        /// <summary>
        /// Prepares the APO of the device's render endpoint and returns that endpoint id, which
        /// the APO commands then name; empty when the device has no render endpoint.
        /// </summary>
        public string APOInitAsync(SelviTecDevice device)
        {
            var render = GetEndpoints(device).FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Render);
            if (render == null)
            {
                Logger.WriteLine($"HXAudio: no render endpoint for {device?.Model}");
                return string.Empty;
            }
            lock (_apoEndpoints)
            {
                _apoEndpoints.Add(render.Id);
            }
            return render.Id;
        }

        /// <summary>
        /// Hands a set request to the APO service. SetEQBand carries (band, EQ_BAND_SETTING) and is
        /// set per band; LoadPropFile carries the file path; every other request sets its single value.
        /// </summary>
        public void APOSetCommand(APOCommandType type, string deviceId, DSP_MODE mode, params object[] args)
        {
            if (type == APOCommandType.LoadPropFile)
            {
                ApplyPropFile(deviceId, mode, args?.FirstOrDefault() as string);
                return;
            }
            object value = args == null || args.Length == 0 ? null : args.Length == 1 ? args[0] : args;
            if (type == APOCommandType.SetEQBand && args != null && args.Length == 2 && args[1] is EQ_BAND_SETTING band)
            {
                APOService.Current.SetEQBand(deviceId, mode, Convert.ToUInt32(args[0]), band);
            }
            else
            {
                APOService.Current.Set(deviceId, mode, type.ToString(), value);
            }
            Logger.WriteLine($"HXAudio: APO {type} {deviceId} {mode} = {string.Join(", ", (args ?? new object[0]).Select(Describe))}");
        }

        /// <summary>
        /// Asks the APO service for the value of the matching set request; default(T) when it was
        /// never set.
        /// </summary>
        public T APOGetCommand<T>(APOCommandType type, string deviceId, DSP_MODE mode)
        {
            if (APOService.Current.TryGet(deviceId, mode, SetTypeOf(type).ToString(), out object value) && value is T)
            {
                return (T)value;
            }
            return default(T);
        }

        /// <summary>
        /// Applies a property file to every endpoint that has an APO. Each line is
        /// "SetCommandName=value[,value...]" (numbers or true/false); '#' starts a comment.
        /// </summary>
        public void ApplyPropFile(string path)
        {
            List<string> ids;
            lock (_apoEndpoints)
            {
                ids = _apoEndpoints.ToList();
            }
            foreach (var id in ids)
            {
                ApplyPropFile(id, DSP_MODE.DSP_MODE_MOVIE, path);
            }
        }

        /// <summary>
        /// Toggles the mute of the microphones (capture endpoints) of the program's devices.
        /// </summary>
        public void MuteMicrophone()
        {
            var captures = RegisteredEndpoints().Where(o => o.DataFlow == AudioDeviceDataFlow.Capture).ToList();
            bool mute = captures.Any(o => !o.Muted);
            captures.ForEach(o => SetMuted(o, mute));
        }

        /// <summary>
        /// Toggles the mute of every endpoint, sound and microphone together.
        /// </summary>
        public void MuteAll()
        {
            var all = RegisteredEndpoints();
            bool mute = all.Any(o => !o.Muted);
            all.ForEach(o => SetMuted(o, mute));
        }

        public void MicrophoneVolumeUp()
        {
            RegisteredEndpoints().Where(o => o.DataFlow == AudioDeviceDataFlow.Capture).ToList().ForEach(o => o.Volume += VolumeStep);
        }

        public void MicrophoneVolumeDown()
        {
            RegisteredEndpoints().Where(o => o.DataFlow == AudioDeviceDataFlow.Capture).ToList().ForEach(o => o.Volume -= VolumeStep);
        }

        /// <summary>
        /// Stops every meter and lets go of all devices; called when the program exits.
        /// </summary>
        public void Close()
        {
            List<SelviTecDevice> devices;
            lock (_devices)
            {
                devices = _devices.ToList();
            }
            devices.ForEach(UnregisterSelviTecDevice);
            lock (_endpoints)
            {
                foreach (var mm in _endpoints.Values)
                {
                    mm.Endpoint.Changed -= Endpoint_Changed;
                    mm.StopAudioMeter(true);
                }
                _endpoints.Clear();
            }
        }

        private List<MMDevice> GetEndpoints(SelviTecDevice device)
        {
            var result = new List<MMDevice>();
            if (device == null || device.VendorID == 0)
            {
                return result;
            }
            foreach (var ep in EndpointHost.GetDeviceEndpoints(device.VendorID, device.ProductID, device.Model.GetDisplayName()))
            {
                lock (_endpoints)
                {
                    if (!_endpoints.TryGetValue(ep.Id, out MMDevice mm))
                    {
                        mm = new MMDevice(ep);
                        _endpoints[ep.Id] = mm;
                        _endpointState[ep.Id] = (ep.Muted, ep.Volume, ep.SidetoneMuted, ep.SidetoneVolume);
                        ep.Changed += Endpoint_Changed;
                    }
                    result.Add(mm);
                }
            }
            return result;
        }

        private List<MMDevice> RegisteredEndpoints()
        {
            var result = new List<MMDevice>();
            lock (_devices)
            {
                foreach (var device in _devices)
                {
                    lock (device.AudioDevices)
                    {
                        result.AddRange(device.AudioDevices);
                    }
                }
            }
            return result.Distinct().ToList();
        }

        private static void SetMuted(MMDevice device, bool muted)
        {
            device.Muted = muted;
        }

        /// <summary>
        /// A mute or volume change of an endpoint (from the program or from outside) is told to
        /// the device that owns it, as sound or microphone; the render endpoint's sidetone as
        /// sidetone.
        /// </summary>
        private void Endpoint_Changed(object sender, EventArgs e)
        {
            var ep = (Endpoint)sender;
            (bool Muted, float Volume, bool SidetoneMuted, float SidetoneVolume) was;
            lock (_endpoints)
            {
                was = _endpointState[ep.Id];
                _endpointState[ep.Id] = (ep.Muted, ep.Volume, ep.SidetoneMuted, ep.SidetoneVolume);
            }
            List<SelviTecDevice> owners;
            lock (_devices)
            {
                owners = _devices.Where(d => { lock (d.AudioDevices) { return d.AudioDevices.Any(o => o.Id == ep.Id); } }).ToList();
            }
            var type = ep.Flow == EndpointFlow.Render ? AudioDeviceType.Sound : AudioDeviceType.Microphone;
            foreach (var d in owners)
            {
                if (was.Muted != ep.Muted) d.OnAudioDeviceMuted(type, ep.Muted, false);
                if (was.Volume != ep.Volume) d.OnAudioDeviceVolumeUpdated(type, ep.Volume);
                if (was.SidetoneMuted != ep.SidetoneMuted) d.OnAudioDeviceMuted(AudioDeviceType.Sidetone, ep.SidetoneMuted, false);
                if (was.SidetoneVolume != ep.SidetoneVolume) d.OnAudioDeviceVolumeUpdated(AudioDeviceType.Sidetone, ep.SidetoneVolume);
            }
        }

        private void ApplyPropFile(string deviceId, DSP_MODE mode, string path)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                Logger.WriteLine($"HXAudio: property file not found: {path}");
                return;
            }
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Split('#')[0].Trim();
                var pos = line.IndexOf('=');
                if (pos <= 0 || !Enum.TryParse(line.Substring(0, pos).Trim(), true, out APOCommandType type) || type == APOCommandType.LoadPropFile)
                {
                    continue;
                }
                var values = line.Substring(pos + 1).Split(',').Select(o => ParseValue(o.Trim())).ToArray();
                APOSetCommand(type, deviceId, mode, values);
            }
        }

        private static object ParseValue(string text)
        {
            if (bool.TryParse(text, out bool b)) return b;
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i)) return i;
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f)) return f;
            return text;
        }

        private static APOCommandType SetTypeOf(APOCommandType type)
        {
            switch (type)
            {
                case APOCommandType.GetProcessingMode: return APOCommandType.SetProcessingMode;
                case APOCommandType.GetSpeakerGain: return APOCommandType.SetSpeakerGain;
                case APOCommandType.IsEnableDSP: return APOCommandType.EnableDSP;
                case APOCommandType.IsEnableVirtualSurround: return APOCommandType.EnableVirtualSurround;
                case APOCommandType.IsEnableEQ: return APOCommandType.EnableEQ;
                case APOCommandType.IsEnableEnvReverb: return APOCommandType.EnableEnvReverb;
                case APOCommandType.GetEnvReverbSize: return APOCommandType.SetEnvReverbSize;
                case APOCommandType.GetEnvReverbVolume: return APOCommandType.SetEnvReverbVolume;
                case APOCommandType.GetPlkInputGain: return APOCommandType.SetPlkInputGain;
                case APOCommandType.GetSpeakerAngle: return APOCommandType.SetSpeakerAngle;
                default: return type;
            }
        }

        private static string Describe(object value)
        {
            if (value is EQ_BAND_SETTING eq)
            {
                return $"{eq.eFilterType} {eq.uCentFreq}Hz {eq.fGain}dB Q{eq.fQ}";
            }
            if (value is System.Collections.IEnumerable list && !(value is string))
            {
                return "[" + string.Join(" ", list.Cast<object>()) + "]";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
