/*
 * Defines a looped twilight effect that turns on random coloring for new instances and uses its
 * own timing defaults.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardTwilightEffect : KeyboardEffect
    {

        public KeyboardTwilightEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedTwilight;
            // Only the key-list constructor turns on random coloring; a loaded instance gets its
            // color state from Deserialize.
            Color.IsRandom = true;
        }

        public KeyboardTwilightEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedTwilight;

            Deserialize(reader, version);
        }

        public override void SetupDefaultValues(Devices.SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            Speed = 1000;

            // The range is 300 to 1000, with both default and speed at the top of it, 1000.
            MinInterval = 300;
            MaxInterval = 1000;
            DefaultInterval = 1000;
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override EffectItemBase Clone()
        {
            // The cast selects the key-list constructor, because a bare null would be ambiguous.
            return CloneInto(new KeyboardTwilightEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
