// Stand-in for the audio toolbox's APO service (Libs.NGeniousAudio.IPCService), which carries the
// program's APO requests to the APO of an audio endpoint. One service per process, in memory: per
// endpoint id and DSP mode it keeps the value of each set request (EQ bands one per band) and
// answers a get request with what was set; what was never set is not answered.
using System;
using System.Collections.Generic;
using Libs.NGeniousAudio.Toolbox;

namespace Libs.NGeniousAudio.IPCService
{
    public sealed class APOService
    {
        public static APOService Current { get; } = new APOService();

        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        /// <summary>Sets the value of the request (named as the caller names it) on the endpoint's APO in the given mode.</summary>
        public void Set(string endpointId, DSP_MODE mode, string request, object value)
        {
            lock (_values)
            {
                _values[endpointId + "|" + mode + "|" + request] = value;
            }
        }

        /// <summary>False when the request was never set on that endpoint and mode.</summary>
        public bool TryGet(string endpointId, DSP_MODE mode, string request, out object value)
        {
            lock (_values)
            {
                return _values.TryGetValue(endpointId + "|" + mode + "|" + request, out value);
            }
        }

        public void SetEQBand(string endpointId, DSP_MODE mode, uint band, EQ_BAND_SETTING setting)
        {
            Set(endpointId, mode, "EQBand" + band, setting);
        }
    }
}
