/*
 * Describes the DRAM solid-colour effect, which adds no fields and no serialization of its own. It
 * only sets the solid type in both constructors and uses DramEffect's Serialize and Deserialize.
 * Clone copies the settings and lightings.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    public class DramSolidEffect : DramEffect
    {
        public DramSolidEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = DramEffectType.LoopedSolid;
        }

        public DramSolidEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = DramEffectType.LoopedSolid;

            // Runs after Type is set; the type byte itself was already read by
            // DramEffect.CreateEffect.
            this.Deserialize(reader, version);
        }

        public override EffectItemBase Clone()
        {
            // Null keys; the lighting lists are filled below from clones of this effect's items.
            DramSolidEffect neffect = new DramSolidEffect((IReadOnlyList<KeyMap>)null);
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
