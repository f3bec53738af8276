/*
 * Holds FPS display settings, each nullable: the enable flag, font color and location.
 */
using System;

namespace ValriRex.Common.Monitors.Models
{
    public class FpsConfig
    {
        public Nullable<Boolean> IsEnable { get; set; }

        public Nullable<FontColors> Color { get; set; }

        public Nullable<FpsLocation> Locations { get; set; }
    }
}
