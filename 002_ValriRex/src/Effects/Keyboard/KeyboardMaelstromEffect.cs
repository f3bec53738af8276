/*
 * Defines a triggered maelstrom effect that sets its Type and leaves storage and copying to the
 * base effect.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardMaelstromEffect : KeyboardEffect
    {
        public KeyboardMaelstromEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.TriggeredMaelstrom;
        }

        public KeyboardMaelstromEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.TriggeredMaelstrom;

            // Reads the stream after Type is set, using the reader passed to this constructor.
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
            // The cast resolves the null to the key-list overload instead of the BinaryReader one.
            return CloneInto(new KeyboardMaelstromEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
