/*
 * Base for triggered mouse effects. It adds no settings, and unlike the looped effects its
 * constructors leave Type unset, so Clone copies Type explicitly.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public class MouseTriggerEffectBase : MouseEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MouseTriggerEffectBase((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            // The constructor assigns no type, so without this line the copy would keep the enum's
            // default value.
            clone.Type = this.Type;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public MouseTriggerEffectBase(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        public MouseTriggerEffectBase(BinaryReader reader, int version)
            : base(reader, version)
        {
        }
    }
}
