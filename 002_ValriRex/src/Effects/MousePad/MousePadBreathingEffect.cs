using System;
using System.IO;
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    /// <summary>
    /// Mouse pad breathing. Opacity is off, and speed ranges from 500 to 4000 with a default of
    /// 2250.
    /// </summary>
    public class MousePadBreathingEffect : MousePadEffect
    {
        public MousePadBreathingEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedBreathing;
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;
        }

        public MousePadBreathingEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MousePadEffectType.LoopedBreathing;
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;

            this.Deserialize(reader, version);
        }

        /// <summary>
        /// Reports twice whatever the base returns; for example, 2250 becomes 4500.
        /// </summary>
        public override int Duration
        {
            get
            {
                return base.Duration * 2;
            }
        }

        /// <summary>
        /// Adds no fields, so the stream layout is the same as MousePadEffect's.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
    }
}
