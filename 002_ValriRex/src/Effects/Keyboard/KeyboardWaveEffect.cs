/*
 * Defines a looped wave effect with a numeric direction and a rainbow gradient whose stops and
 * timing depend on the device model. Setup first builds a ten-stop gradient, swaps in a five-stop
 * one for one model, spreads the stops evenly, and then adjusts the interval range per model. The
 * direction is a double stored after the base data and copied on clone.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardWaveEffect : KeyboardEffect
    {
        /// <summary>
        /// Stored as a double; setup resets it to 0.
        /// </summary>
        public double Direction { get; set; }

        public KeyboardWaveEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedWave;
            SetupDefaultValues();
        }

        public KeyboardWaveEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedWave;

            // Defaults come before Deserialize, so stored values replace them.
            SetupDefaultValues();
            Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            Direction = 0;
            MinInterval = 1000; DefaultInterval = 3000; MaxInterval = 9000;
            Speed = 3000;
            // A new ColorItem is created on every call, so any earlier color changes are
            // discarded.
            Color = new ColorItem()
            {
                Type = ColorType.Gradiential,
                Angle = 180
            };
            Color.ClearStops();
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 0), Position = 0 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 151, 0), Position = 1 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(206, 255, 0), Position = 2 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(50, 255, 0), Position = 3 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 103), Position = 4 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 255), Position = 5 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 104, 255), Position = 6 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(43, 0, 255), Position = 7 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(205, 0, 255), Position = 8 / 9F });
            Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 158), Position = 9 / 9F });

            if (model == SelviTecDeviceModel.KeyboardAlloyMKW100)
            {
                // For this model, the ten stops are dropped in favor of five.
                Color.ClearStops();
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 0), Position = 0 / 9F });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 255), Position = 2 / 9F });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 0, 255), Position = 5 / 9F });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 0), Position = 8 / 9F });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 255, 0), Position = 9 / 9F });
            }
            // The k/9 positions above are replaced by slice centers. Ten stops give 0.05, 0.15 and
            // so on up to 0.95; five stops give 0.1, 0.3, 0.5, 0.7 and 0.9.
            for (var i = 0; i < Color.Colors.Count; i++)
            {
                Color.Colors[i].Position = (float)(0.5 / Color.Colors.Count + i / (double)Color.Colors.Count);
            }
            switch (model)
            {
                case SelviTecDeviceModel.KeyboardAlloyOrigins60:
                case SelviTecDeviceModel.KeyboardAlloyOrigins65:
                    // Lowers the top of the range from 9000 to 6000; the other timing values keep
                    // the general defaults.
                    MaxInterval = 6000;
                    break;
                case SelviTecDeviceModel.KeyboardAlloyMKW100:
                    // For this model, the range is 4000 to 7000, with both speed and default at
                    // 5000.
                    Speed = 5000;
                    MinInterval = 4000;
                    DefaultInterval = 5000;
                    MaxInterval = 7000;
                    break;
            }
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            // Read as a Double right after the base data, in the same order Serialize writes it.
            Direction = reader.ReadDouble();
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write(Direction);
        }

        public override EffectItemBase Clone()
        {
            var r = CloneInto(new KeyboardWaveEffect((IReadOnlyList<KeyMap>)null));
            r.Direction = Direction;
            return r;
        }
    }
}
