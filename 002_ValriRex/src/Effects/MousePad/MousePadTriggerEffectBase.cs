/*
 * Mouse pad effect subclass that adds no settings of its own. Both constructors forward to
 * MousePadEffect, and Clone copies the shared settings, the Type and both lighting lists.
 */
using System.IO;
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    class MousePadTriggerEffectBase : MousePadEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MousePadTriggerEffectBase((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            // Unlike the looped pad effects, this class copies Type, because neither of its
            // constructors sets one.
            clone.Type = this.Type;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public MousePadTriggerEffectBase(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        public MousePadTriggerEffectBase(BinaryReader reader, int version)
            : base(reader, version)
        {
        }
    }
}
