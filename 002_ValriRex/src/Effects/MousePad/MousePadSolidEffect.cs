/*
 * Settings item for the looped solid mouse pad effect. Both constructors fix every interval value
 * at 100, so the speed has only one setting. The keys constructor also starts with a ColorItem
 * holding the theme colour, while the reader constructor calls Deserialize and takes its colour
 * from the stream. Serialize and Deserialize keep the base layout.
 */
using System;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    public class MousePadSolidEffect : MousePadEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            // Built with a null key list; the settings and copies of the lightings are filled in
            // below, and Type comes from the constructor.
            var clone = new MousePadSolidEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public MousePadSolidEffect(System.Collections.Generic.IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedSolid;
            // Minimum, default and maximum are all 100, so speed cannot vary.
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;

            // A new ColorItem made from the theme colour.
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

        public MousePadSolidEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MousePadEffectType.LoopedSolid;
            this.MinInterval = 100;
            this.Speed = 100;
            this.DefaultInterval = 100;
            this.MaxInterval = 100;

            // Runs after the defaults, so values read from the stream replace them.
            this.Deserialize(reader, version);
        }
    }
}
