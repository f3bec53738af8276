using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Composite
{
    public class CompositeTwilightEffect : CompositeEffect
    {
        public CompositeTwilightEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            this.Type = CompositeEffectType.LoopedTwilight;
            // Expects the base constructor to have created Color; random colors are on by default.
            this.Color.IsRandom = true;
        }

        public CompositeTwilightEffect(BinaryReader reader, int version) : base(reader, version)
        {
            // Type is fixed before Deserialize reads the rest.
            this.Type = CompositeEffectType.LoopedTwilight;

            this.Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            this.Speed = 1000;
            // Interval bounds are 300 to 1000, with the default equal to the maximum.
            this.MinInterval = 300;
            this.MaxInterval = 1000;
            this.DefaultInterval = 1000;
        }

      
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }
    }
}
