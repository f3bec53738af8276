using ValriRex.Common;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.DRAM
{
    /// <summary>
    /// Constant colour with no fields of its own. It is serialized exactly as the base DramEffect.
    /// </summary>
    public class DramSolidEffect : DramEffect
    {
        public DramSolidEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = DramEffectType.LoopedSolid;
        }

        public DramSolidEffect(BinaryReader reader, int version) : base(reader, version)
        {
            this.Type = DramEffectType.LoopedSolid;

            this.Deserialize(reader, version);
        }
    }
}
