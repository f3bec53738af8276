using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    /// <summary>
    /// Triggered DPI effect with a 1000 to 5000 range, default 2000.
    /// </summary>
    class MouseTriggerDPIEffect : MouseTriggerEffectBase
    {
        public int ColorIndex { get; set; }

        public MouseTriggerDPIEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.TriggeredDPI;

            this.DefaultInterval = 2000;
            this.Speed = 2000;
            this.MaxInterval = 5000;
            this.MinInterval = 1000;
            this.AllowOpacity = false;

            ColorIndex = 0;
        }

        /// <summary>
        /// Defaults are set before Deserialize, so values read from the stream take precedence.
        /// </summary>
        public MouseTriggerDPIEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.TriggeredDPI;

            this.DefaultInterval = 2000;
            this.Speed = 2000;
            this.MaxInterval = 5000;
            this.MinInterval = 1000;
            this.AllowOpacity = false;

            ColorIndex = 0;

            this.Deserialize(reader, version);
        }
    }
}
