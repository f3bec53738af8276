// Stand-in for the DTS APO controller COM library (DTS_APO_ControllerLib, CLSID
// 7766EC50-C2D3-466F-BC7A-9C339C5908A2): each audio endpoint id gets one in-memory DTS endpoint
// with the operating modes Game1 and Game2, each holding the named integer controls of the DTS
// headphone APO. Values written are kept and read back; unknown control names are not found.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace DTS_APO_ControllerLib
{
    public enum DTSAPOEndpointConfig
    {
        kDTSAPO_EPCfg_None,
        kDTSAPO_EPCfg_DSP,
    }

    public enum DTSAPOControlType
    {
        kDTSAPO_Cont_Public,
    }

    public interface IDTSAPOSystem
    {
        void InitializeSystem(object reserved);
        IDTSEndpointEnumerator EnumerateDTSEndpoints();
    }

    /// <summary>The coclass interface, as COM interop declares it: `new DTSAPOSystem()` creates the class.</summary>
    [ComImport, Guid("7766EC50-C2D3-466F-BC7A-9C339C5908A2"), CoClass(typeof(DTSAPOSystemClass))]
    public interface DTSAPOSystem : IDTSAPOSystem
    {
    }

    public interface IDTSEndpointEnumerator
    {
        IDTSEndpointInfo GetEndpointFromDevice(string deviceId);
    }

    public interface IDTSOpModeEnumerator
    {
        /// <summary>The next operating mode, or null after the last one.</summary>
        DTSOperatingMode Next();
    }

    public interface IDTSEndpointInfo
    {
        string FriendlyName { get; }
        DTSOperatingMode OpMode { get; set; }
        IDTSOpModeEnumerator GetOpModeEnumerator();
        DTSAPOEndpointConfig GetConfig();
        void SetConfig(DTSAPOEndpointConfig config);
    }

    public interface IDTSEndpointInfo2
    {
    }

    public interface IDTSEndpointInfo3
    {
    }

    public interface IDTSAPOControl
    {
        int Value { get; set; }
    }

    public interface IDTSAPOControlEnumerator2
    {
        /// <summary>The control of that name, or null.</summary>
        IDTSAPOControl GetControlFromName(string name);
    }

    public class DTSOperatingMode
    {
        private readonly Dictionary<string, int> _defaults;
        private readonly Controls _controls;

        internal DTSOperatingMode(string name, Dictionary<string, int> defaults)
        {
            Name = name;
            _defaults = defaults;
            _controls = new Controls(new Dictionary<string, int>(defaults, StringComparer.OrdinalIgnoreCase));
            RestoreDefaults();
        }

        public string Name { get; }
        public int APOEnable { get; set; }
        public int SpatialEnable { get; set; }
        public int AutoContentModeEnable { get; set; }

        public object this[DTSAPOControlType type] => _controls;

        public void RestoreDefaults()
        {
            APOEnable = 1;
            SpatialEnable = 0;
            AutoContentModeEnable = 1;
            lock (_controls.Values)
            {
                foreach (var pair in _defaults)
                {
                    _controls.Values[pair.Key] = pair.Value;
                }
            }
        }

        private sealed class Controls : IDTSAPOControlEnumerator2
        {
            internal readonly Dictionary<string, int> Values;

            internal Controls(Dictionary<string, int> values)
            {
                Values = values;
            }

            public IDTSAPOControl GetControlFromName(string name)
            {
                lock (Values)
                {
                    return name != null && Values.ContainsKey(name) ? new Control(Values, name) : null;
                }
            }
        }

        private sealed class Control : IDTSAPOControl
        {
            private readonly Dictionary<string, int> _values;
            private readonly string _name;

            internal Control(Dictionary<string, int> values, string name)
            {
                _values = values;
                _name = name;
            }

            public int Value
            {
                get { lock (_values) { return _values[_name]; } }
                set { lock (_values) { _values[_name] = value; } }
            }
        }
    }

    /// <summary>The creatable class behind DTSAPOSystem.</summary>
    public class DTSAPOSystemClass : DTSAPOSystem, IDTSEndpointEnumerator
    {
        private static readonly Dictionary<string, Endpoint> _endpoints = new Dictionary<string, Endpoint>(StringComparer.OrdinalIgnoreCase);
        private bool _initialized;

        public void InitializeSystem(object reserved)
        {
            _initialized = true;
        }

        public IDTSEndpointEnumerator EnumerateDTSEndpoints()
        {
            if (!_initialized)
            {
                throw new InvalidOperationException("InitializeSystem was not called");
            }
            return this;
        }

        /// <summary>The DTS endpoint over the audio endpoint with that id; null for an empty id.</summary>
        public IDTSEndpointInfo GetEndpointFromDevice(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return null;
            }
            lock (_endpoints)
            {
                if (!_endpoints.TryGetValue(deviceId, out Endpoint endpoint))
                {
                    endpoint = new Endpoint("DTS Headphone:X v2 " + deviceId);
                    _endpoints[deviceId] = endpoint;
                }
                return endpoint;
            }
        }

        private sealed class Endpoint : IDTSEndpointInfo, IDTSEndpointInfo2, IDTSEndpointInfo3
        {
            private readonly List<DTSOperatingMode> _modes;
            private DTSAPOEndpointConfig _config = DTSAPOEndpointConfig.kDTSAPO_EPCfg_DSP;

            internal Endpoint(string friendlyName)
            {
                FriendlyName = friendlyName;
                var defaults = new Dictionary<string, int>
                {
                    { "Eagle-Stereo Mode", 0 },
                    { "SFX:Eagle-I3DA Room Index", 0 },
                    { "EFX:Eagle-GEQ Enable", 0 },
                    { "MFX:Eagle-GEQ Enable", 0 },
                    { "SFX:Eagle-GEQ Enable", 0 },
                };
                foreach (var fx in new[] { "EFX", "MFX", "SFX" })
                {
                    for (int i = 0; i < 10; i++)
                    {
                        defaults[$"{fx}:Eagle-GEQ Band{i} Gain"] = 0;
                    }
                }
                _modes = new List<DTSOperatingMode> { new DTSOperatingMode("Game1", defaults), new DTSOperatingMode("Game2", defaults) };
                OpMode = _modes[0];
            }

            public string FriendlyName { get; }

            public DTSOperatingMode OpMode { get; set; }

            public IDTSOpModeEnumerator GetOpModeEnumerator()
            {
                return new ModeEnumerator(_modes.ToList());
            }

            public DTSAPOEndpointConfig GetConfig()
            {
                return _config;
            }

            public void SetConfig(DTSAPOEndpointConfig config)
            {
                _config = config;
            }
        }

        private sealed class ModeEnumerator : IDTSOpModeEnumerator
        {
            private readonly List<DTSOperatingMode> _modes;
            private int _next;

            internal ModeEnumerator(List<DTSOperatingMode> modes)
            {
                _modes = modes;
            }

            public DTSOperatingMode Next()
            {
                return _next < _modes.Count ? _modes[_next++] : null;
            }
        }
    }
}
