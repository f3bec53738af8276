/*
 * Defines a looped solid-color effect with a fixed interval; the paint effect is built on it.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSolidEffect : KeyboardEffect
    {
        public KeyboardSolidEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedSolid;
            // The minimum, maximum, default and speed are all 100, so the speed range collapses to
            // a single value.
            MinInterval = 100;
            Speed = 100;
            DefaultInterval = 100;
            MaxInterval = 100;
            Color = new ColorItem(Common.Color.ThemeColor);
        }

        /// <summary>
        /// Unlike the key-list constructor, this one sets no color or interval defaults; those come
        /// from the base and from Deserialize.
        /// </summary>
        public KeyboardSolidEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedSolid;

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
            return CloneInto(new KeyboardSolidEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
