/*
 * Holds a monitor color mode setting: the selected mode, which is nullable so it can be left
 * unset, the custom R, G and B values, and the list of supported modes.
 */
using System;
using System.Collections.Generic;

namespace ValriRex.Common.Monitors.Models
{
    public class ColorModeConfig
    {

        public Nullable<ModeConfigs> Mode { get; set; }

        public CustomColorMode CustomRgbValue { get; set; }

        public List<ModeConfigs> SupportModes { get; set; }
    }

    public class CustomColorMode
    {
        public OsdValue R { get; set; }
        public OsdValue G { get; set; }
        public OsdValue B { get; set; }
    }
}
