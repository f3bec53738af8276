/*
 * Settings for the looped wave microphone effect, adding a Direction that defaults to Down and
 * building the default gradient stops. For one microphone model it swaps in a slower speed range
 * and a seven-stop rainbow gradient. For every model the stops are then spread evenly, so each
 * sits in the middle of an equal slice of 0..1.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneWaveEffect : MicrophoneEffect
    {
        #region Properties

        public EffectDirection Direction
        {
            get;
            set;
        }
        #endregion

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Type = MicrophoneEffectType.LoopedWave;
            Direction = EffectDirection.Down;
            MinInterval = 500;
            DefaultInterval = 1000;
            MaxInterval = 4000;
            Speed = 1000;
            // Copies the default gradient into the existing Color object instead of replacing the
            // object.
            Color.CopyFrom(ColorItem.DefaultGradientColor);

            // The model comes from the microphone device found in
            // MicrophoneEffect.SetupDefaultValues, so these defaults depend on the hardware found.
            if (model == SelviTecDeviceModel.Microphone_Duocast)
            {
                //
                // Wave->Rainbow
                //

                MinInterval = 6000;
                MaxInterval = 28000;
                DefaultInterval = 12000;
                Speed = 12000;

                // The rainbow replaces all copied stops; the positions given to these new stops
                // are set by the loop below.
                Color.ClearStops();

                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(205, 0, 255) });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(43, 0, 255) });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(0, 255, 255) });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(50, 255, 0) });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(206, 255, 0) });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 151, 0) });
                Color.Add(new ColorStop() { Color = Common.Color.FromRGB(255, 0, 0) });

            }

            // Centers each stop in its slice: with 7 stops the slice is about 0.143, so positions
            // run 0.071, 0.214 and so on up to 0.929.
            var interval = 1 / (float)Color.Colors.Count;
            for(var i = 0; i < Color.Colors.Count; i++)
            {
                Color.Colors[i].Position = interval / 2 + i * interval;    
            }
        }

        #region ctor

        public MicrophoneWaveEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        #endregion

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        #region ctor

        public MicrophoneWaveEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Deserialize(reader, version);
        }

        #endregion

        public override EffectItemBase Clone()
        {
            throw new NotSupportedException();
        }

        public override string Description => $"{base.Description} Direction: {Direction}";

    }
}
