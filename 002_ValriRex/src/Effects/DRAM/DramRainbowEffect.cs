/*
 * Describes the DRAM rainbow effect, which stores nothing beyond the shared DRAM settings. Its
 * constructors narrow timing to a 100–2000 range, with Speed and DefaultInterval at 500.
 * Serialization passes straight through to DramEffect.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramRainbowEffect : DramEffect
    {
        public DramRainbowEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            // Overrides the base defaults of 500 minimum, 1000 speed and 1000 default interval.
            // The 2000 maximum matches the base.
            this.MinInterval = 100;
            this.Speed = 500;
            this.DefaultInterval = 500;
            this.MaxInterval = 2000;
            this.Type = DramEffectType.LoopedRainbow;
        }

        public DramRainbowEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = DramEffectType.LoopedRainbow;
            this.MinInterval = 100;
            this.Speed = 500;
            this.DefaultInterval = 500;
            this.MaxInterval = 2000;
            // Runs last, so stored values replace the defaults above.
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
            // Type and the defaults come from the constructor. Each listed setting is then copied
            // over them, and both lighting lists are cloned item by item.
            DramRainbowEffect neffect = new DramRainbowEffect((IReadOnlyList<KeyMap>)null);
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
