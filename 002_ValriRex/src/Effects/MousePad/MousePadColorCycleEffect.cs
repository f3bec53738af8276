/*
 * Settings item for the looped colour cycle mouse pad effect. Both constructors set the type and a
 * speed range of 500 to 4000 starting at 2250, and turn opacity off. Only the keys constructor
 * assigns the default gradient colour; the reader constructor leaves the colour to Deserialize.
 * Serialize and Deserialize add nothing to the base layout.
 */
using System;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    public class MousePadColorCycleEffect : MousePadEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            // Type is set by the constructor, so only the shared settings and the lighting lists
            // are copied.
            var clone = new MousePadColorCycleEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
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

        public MousePadColorCycleEffect(System.Collections.Generic.IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MousePadEffectType.LoopedCycle;
            this.Speed = 2250;
            this.MinInterval = 500;
            this.DefaultInterval = 2250;
            this.MaxInterval = 4000;

            this.AllowOpacity = false;

            // Only items built from keys get this gradient; loaded items take their colour from
            // the stream.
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

            // Runs after the defaults, so values read from the stream replace them.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }
    }
}
