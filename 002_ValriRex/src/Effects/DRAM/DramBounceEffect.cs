using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    /// <summary>
    /// A single lit column that moves back and forth. It allows a shorter minimum interval of 100
    /// and has no fields of its own beyond the base data.
    /// </summary>
    public class DramBounceEffect : DramEffect
    {
        public DramBounceEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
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
    }
}
