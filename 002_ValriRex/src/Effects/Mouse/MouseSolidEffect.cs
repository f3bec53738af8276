using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    /// <summary>
    /// Solid colour. Every interval is 100, so speed has no adjustable range.
    /// </summary>
    public class MouseSolidEffect : MouseEffect
    {
        public MouseSolidEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.LoopedSolid;
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;
            this.Color = new ColorItem(Color.ThemeColor);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        /// <summary>
        /// These values are set before Deserialize, so any values read from the stream replace
        /// them.
        /// </summary>
        public MouseSolidEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.LoopedSolid;
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;
            this.Deserialize(reader, version);
        }
    }
}
