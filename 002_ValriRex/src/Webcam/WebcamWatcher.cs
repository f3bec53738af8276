using DirectShowLib;
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Webcam
{
    /// <summary>
    /// Follows the video capture devices: a supported webcam that appears is added to the center,
    /// one that goes is removed. Supported means the upper-cased link contains a key of
    /// WebcamHelper.SUPPORT_DEVICES. A webcam whose construction fails is logged and tried again
    /// only after it was unplugged.
    /// </summary>
    public static class WebcamWatcher
    {
        const int SCAN_INTERVAL = 3000;

        static System.Threading.Timer _timer;
        static readonly object _scanLocker = new object();
        static HashSet<string> _links = new HashSet<string>();

        /// <summary>
        /// Scans once now and then every few seconds. A second call does nothing.
        /// </summary>
        public static void Start()
        {
            lock (_scanLocker)
            {
                if (_timer == null)
                {
                    _timer = new System.Threading.Timer(o => Scan(), null, 0, SCAN_INTERVAL);
                }
            }
        }

        static void Scan()
        {
            if (!System.Threading.Monitor.TryEnter(_scanLocker))
            {
                return;
            }
            try
            {
                var links = new HashSet<string>();
                foreach (var device in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
                {
                    var upper = device.DevicePath.ToUpperInvariant();
                    var support = WebcamHelper.SUPPORT_DEVICES.FirstOrDefault(s => upper.Contains(s.Key));
                    if (support.Value == null)
                    {
                        continue;
                    }
                    links.Add(device.DevicePath);
                    if (_links.Contains(device.DevicePath))
                    {
                        continue;
                    }
                    try
                    {
                        SelviTecCenter.Center.AddWebcam(device.DevicePath, support.Value);
                    }
                    catch (Exception e)
                    {
                        Logger.WriteLine($"AddWebcam {device.DevicePath}: {e.InnerException?.Message ?? e.Message}");
                    }
                }
                foreach (var gone in _links.Except(links))
                {
                    SelviTecCenter.Center.RemoveWebcam(SelviTecCenter.Center.FindDevice(gone) as UVCDeviceBase);
                }
                _links = links;
            }
            catch (Exception e)
            {
                Logger.WriteLine("WebcamWatcher: " + e.Message);
            }
            finally
            {
                System.Threading.Monitor.Exit(_scanLocker);
            }
        }
    }
}
