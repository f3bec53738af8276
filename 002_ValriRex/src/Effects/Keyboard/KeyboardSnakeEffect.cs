/*
 * Defines a reactive snake effect that only sets its Type and inherits stream handling and
 * copying.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSnakeEffect : KeyboardEffect
    {
        public KeyboardSnakeEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.ReactiveSnake;
        }

        public KeyboardSnakeEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.ReactiveSnake;

            // Reads the stream after Type is set, using this constructor's reader and version.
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
            // The cast resolves the null to the key-list constructor instead of the reader one.
            return CloneInto(new KeyboardSnakeEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
