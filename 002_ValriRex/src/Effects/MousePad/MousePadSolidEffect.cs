using System;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    /// <summary>
    /// Solid mouse pad colour. The interval is fixed at 100, so speed cannot change. New effects
    /// start in the theme colour.
    /// </summary>
    public class MousePadSolidEffect : MousePadEffect
    {
        public MousePadSolidEffect(System.Collections.Generic.IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedSolid;
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;

            this.Color = new ColorItem(Common.Color.ThemeColor);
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
        /// The stream constructor does not set Color and leaves it to deserialization.
        /// </summary>
        public MousePadSolidEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MousePadEffectType.LoopedSolid;
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;

            this.Deserialize(reader, version);
        }
    }
}
