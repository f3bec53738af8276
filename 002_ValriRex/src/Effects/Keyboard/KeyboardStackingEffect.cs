/*
 * Defines a looped stacking effect with a five-color gradient at angle 180 and a direction. The
 * direction is stored after the base data and copied on clone.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardStackingEffect : KeyboardEffect
    {
        public EffectDirection Direction { get; set; }

        public KeyboardStackingEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedStacking;
            Color = new ColorItem() { Type = ColorType.Gradiential, Angle = 180 };
            Color.ClearStops();
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 0), Position = 0.00F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 255), Position = 0.20F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 0), Position = 0.40F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 255, 0), Position = 0.60F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 0, 255), Position = 0.80F });
            // Positions are rewritten to the centers of equal slices. With five stops, 0.5/5 + i/5
            // gives 0.1, 0.3, 0.5, 0.7 and 0.9, replacing the 0.0 to 0.8 values set above.
            for (var i = 0; i < Color.Colors.Count; i++)
            {
                Color.Colors[i].Position = (float)(0.5 / Color.Colors.Count + i / (double)Color.Colors.Count);
            }
            SetupDefaultValues();
        }

        public KeyboardStackingEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedStacking;


            // Defaults are applied before Deserialize, so any value read from the stream replaces
            // them.
            SetupDefaultValues();
            Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            // A speed of 1500 sits inside the 1000 to 2500 range, and the direction starts as
            // Right.
            Speed = 1500; DefaultInterval = 1500; MinInterval = 1000; MaxInterval = 2500; Direction = EffectDirection.Right;
        }

        /// <summary>
        /// This method is sealed, so subclasses cannot change the read order. The direction is read
        /// as an Int32 right after the base data, matching Serialize.
        /// </summary>
        public sealed override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            Direction = (EffectDirection)reader.ReadInt32();
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write((int)Direction);
        }

        public override EffectItemBase Clone()
        {
            var r = CloneInto(new KeyboardStackingEffect((IReadOnlyList<KeyMap>)null));
            r.Direction = Direction;
            return r;
        }
    }
}
