/*
 * Defines a looped swipe effect with a direction setting, a doubled duration and a description
 * that names the direction.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSwipeEffect : KeyboardEffect
    {
        /// <summary>
        /// Doubles the base duration; for example, 2000 becomes 4000.
        /// </summary>
        public override int Duration => base.Duration * 2;
        public EffectDirection Direction { get; set; }

        public KeyboardSwipeEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedSwipe;
        }

        public KeyboardSwipeEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedSwipe;

            Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            Speed = 2000;
            MinInterval = 500;
            DefaultInterval = 2000;
            MaxInterval = 3000;
            Direction = EffectDirection.Right;
            // Copies the default dual color into the existing Color object instead of replacing
            // it.
            Color.CopyFrom(ColorItem.DefaultDualColor);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            // Streams with version 5 or lower hold no direction byte, so Direction keeps its
            // previous value in that case.
            if (version > 5)
            {
                Direction = (EffectDirection)reader.ReadByte();
            }
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            // The direction is written as a single byte, so only enum values from 0 to 255 survive
            // a round trip.
            writer.Write((byte)(int)Direction);
        }

        public override string Description
        {
            get
            {
                // Appends the direction's enum name to the base description.
                var r = $"{base.Description} Direction: {Direction}";
                return r;
            }
        }

        public override EffectItemBase Clone()
        {
            var r = CloneInto(new KeyboardSwipeEffect((IReadOnlyList<KeyMap>)null));
            r.Direction = Direction;
            return r;
        }
    }
}
