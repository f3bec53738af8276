/*
 * Holds crosshair settings. The enable flag, color and both axis positions are nullable, and
 * Configures maps each CrosshairConfigure value to an on/off flag.
 */
using System;
using System.Collections.Generic;

namespace ValriRex.Common.Monitors.Models
{
    public class CrosshairConfig
    {
        public Nullable<Boolean> IsEnable { get; set; }

        public Dictionary<CrosshairConfigure, Boolean> Configures { get; set; }

        public Nullable<FontColors> Color { get; set; }

        public Nullable<UInt32> XAxis { get; set; }

        public Nullable<UInt32> YAxis { get; set; }
    }
}
