// Stand-in for the Windows audio endpoint enumerator (IMMDeviceEnumerator): every USB audio device
// the program asks about gets one render and one capture endpoint, created once and kept, so volume
// and mute survive a re-registration like real endpoints do.
using System.Collections.Generic;
using System.Linq;

namespace AudioEndpoints
{
    public static class EndpointHost
    {
        private static readonly List<Endpoint> _endpoints = new List<Endpoint>();

        /// <summary>
        /// The endpoints of the audio function of the USB device vid:pid (render first, then capture).
        /// </summary>
        public static Endpoint[] GetDeviceEndpoints(ushort vendorId, ushort productId, string friendlyName)
        {
            lock (_endpoints)
            {
                foreach (EndpointFlow flow in new[] { EndpointFlow.Render, EndpointFlow.Capture })
                {
                    if (!_endpoints.Any(o => o.VendorId == vendorId && o.ProductId == productId && o.Flow == flow))
                    {
                        var ep = new Endpoint(vendorId, productId, friendlyName, flow);
                        _endpoints.Add(ep);
                    }
                }
                return _endpoints.Where(o => o.VendorId == vendorId && o.ProductId == productId).OrderBy(o => o.Flow).ToArray();
            }
        }
    }
}
