/*
 * Defines a looped royal effect whose new instances start with a two-color solid scheme made of
 * two fixed RGB stops at positions 0 and 1.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardRoyalEffect : KeyboardEffect
    {
        public KeyboardRoyalEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedRoyal;
            Color = new ColorItem() { Type = ColorType.TwoSolid };
            Color.Add(new ColorStop() { Position = 0, Color = ValriRex.Common.Color.FromRGB(199, 0, 255) });
            Color.Add(new ColorStop() { Position = 1, Color = ValriRex.Common.Color.FromRGB(255, 215, 0) });
        }

        /// <summary>
        /// Only the key-list constructor builds that color; this constructor relies on Deserialize.
        /// Serialization is inherited unchanged because no override exists here.
        /// </summary>
        public KeyboardRoyalEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedRoyal;

            Deserialize(reader, version);
        }

        public override EffectItemBase Clone()
        {
            return CloneInto(new KeyboardRoyalEffect((IReadOnlyList<KeyMap>)null));
        }
    }
}
