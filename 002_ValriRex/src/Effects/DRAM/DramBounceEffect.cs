/*
 * Describes the DRAM bounce effect, which has no fields of its own beyond the shared DRAM
 * settings. Its constructors set the bounce type and a lower minimum interval. Serialize and
 * Deserialize only pass through to DramEffect, so the stored layout is the base layout.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramBounceEffect : DramEffect
    {
        public DramBounceEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            // Lowers the minimum interval from the base 500 to 100. It is set after the base
            // constructor runs, so the base default does not win.
            this.MinInterval = 100;
            this.Type = DramEffectType.LoopedBounce;
        }

        public DramBounceEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.MinInterval = 100;
            this.Type = DramEffectType.LoopedBounce;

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
            // The constructor restores Type; the remaining settings are copied here, with each
            // lighting item cloned.
            DramBounceEffect neffect = new DramBounceEffect((IReadOnlyList<KeyMap>)null);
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
