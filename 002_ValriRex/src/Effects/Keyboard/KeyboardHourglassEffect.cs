/*
 * Defines a looped hourglass keyboard effect that fixes its own color and timing defaults, and
 * otherwise serializes and clones just as its base effect does.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardHourglassEffect : KeyboardEffect
    {
        public KeyboardHourglassEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedHourglass;
            Color = new ColorItem(Common.Color.ThemeColor);
            // The interval bounds are 100 to 2000, with 500 as both the default and the starting
            // speed. The reader constructor repeats these values so that Deserialize starts from
            // the same state.
            MinInterval = 100;
            MaxInterval = 2000;
            Speed = 500;
            DefaultInterval = 500;
        }

        public KeyboardHourglassEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedHourglass;
            Color = new ColorItem(Common.Color.ThemeColor);
            MinInterval = 100;
            MaxInterval = 2000;
            Speed = 500;
            DefaultInterval = 500;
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
            // The cast selects the key-list constructor, because a bare null would match both the
            // key-list and the BinaryReader constructors.
            return CloneInto(new KeyboardHourglassEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
