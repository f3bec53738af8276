/*
 * Headset device whose lighting calls do nothing and whose input reads take report 6 from the
 * underlying device.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;

namespace ValriRex.Devices.Headset
{
    public class HeadsetResolverUltra : SelviTecHeadsetDevice
    {
        public HeadsetResolverUltra()
        {
        }

        public override void SetAllLEDOff()
        {
            return;
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            return;
        }

        public override byte[] GetInputReport()
        {
            // Returns null when no device is open or when the read throws, so callers have to
            // handle a null result.
            if (this.Device != null)
            {
                try
                {
                    return this.Device.GetInputReport(6);
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
