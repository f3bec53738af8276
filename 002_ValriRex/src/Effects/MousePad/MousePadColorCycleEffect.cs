using System;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    /// <summary>
    /// Mouse pad colour cycle. Opacity is off, speed ranges from 500 to 4000 with a default of
    /// 2250, and the colour starts as the default gradient.
    /// </summary>
    public class MousePadColorCycleEffect : MousePadEffect
    {
        public MousePadColorCycleEffect(System.Collections.Generic.IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedCycle;
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;

            // Only new effects get this default. The stream constructor takes its colour from base
            // construction and Deserialize.
            this.Color = ColorItem.DefaultGradientColor;
        }

        public MousePadColorCycleEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MousePadEffectType.LoopedCycle;
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;

            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        /// <summary>
        /// Adds no fields, so the stream layout is the same as MousePadEffect's.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }
    }
}
