/*
 * Describes the DRAM colour-cycle effect, which stores nothing beyond the shared DRAM settings.
 * Its constructors raise the maximum interval to 3000 and set the cycle type. Serialization passes
 * straight through to DramEffect, so the stored layout is the base layout.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramColorCycleEffect : DramEffect
    {
        public DramColorCycleEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            // Raises the upper bound from the base 2000 to 3000. It is set after the base
            // constructor, so it takes effect.
            this.MaxInterval = 3000;
            this.Type = DramEffectType.LoopedCycle;
        }

        public DramColorCycleEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.MaxInterval = 3000;
            this.Type = DramEffectType.LoopedCycle;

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

        public override EffectItemBase Clone()
        {
            // Builds a new effect with null keys, copies each listed setting and fills both
            // lighting lists with clones of this effect's items.
            DramColorCycleEffect neffect = new DramColorCycleEffect((IReadOnlyList<KeyMap>)null);
            neffect.AllowSelection = this.AllowSelection;
            neffect.Color = this.Color;
            neffect.Speed = this.Speed;
            neffect.MaxInterval = this.MaxInterval;
            neffect.MinInterval = this.MinInterval;
            neffect.DefaultInterval = this.DefaultInterval;
            neffect.Opacity = this.Opacity;
            foreach (LightingItem item in InnerLightings)
            {
                neffect.InnerLightings.Add(item.Clone());
            }
            foreach (LightingItem item in InnerSelectedLightings)
            {
                neffect.InnerSelectedLightings.Add(item.Clone());
            }
            return neffect;
        }
    }
}
