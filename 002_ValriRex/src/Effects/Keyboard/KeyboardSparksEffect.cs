/*
 * Defines a triggered sparks effect that sets its Type and defers all stream handling and copying
 * to the base effect.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSparksEffect : KeyboardEffect
    {

        public KeyboardSparksEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.TriggeredSparks;
        }

        public KeyboardSparksEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.TriggeredSparks;

            // Type is in place before Deserialize reads the stream.
            Deserialize(reader, version);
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
            // The cast steers the null to the key-list constructor and avoids an ambiguous call.
            return CloneInto(new KeyboardSparksEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
