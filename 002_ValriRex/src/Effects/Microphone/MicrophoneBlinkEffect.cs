/*
 * Settings for the looped blink microphone effect. It adds a Delay to the shared microphone
 * settings, sets blink defaults, and writes Delay after the base fields when serializing. The
 * stream constructor runs Deserialize again, so Delay is read only for format versions above 10.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneBlinkEffect : MicrophoneEffect
    {
        /// <summary>
        /// Milliseconds the lights stay off after each Speed-long on phase; the impl adds it to
        /// Speed to get the full blink period.
        /// </summary>
        public int Delay
        {
            get;
            set;
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Type = MicrophoneEffectType.LoopedBlink;
            MinInterval = 500;
            Speed = 1000;
            Delay = 500;
            MaxInterval = 4000;
            Color = new ColorItem(Common.Color.ThemeColor) { IsRandom = true };
        }

        #region ctor

        public MicrophoneBlinkEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        #endregion

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write(Delay);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            // Streams at version 10 or lower carry no Delay field, so Delay keeps whatever value
            // it already had.
            if (version > 10)
            {
                Delay = reader.ReadInt32();
            }
        }

        #region ctor

        public MicrophoneBlinkEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Deserialize(reader, version);
        }

        #endregion

        public override EffectItemBase Clone()
        {
            throw new NotSupportedException();
        }

        public override string Description => $"{base.Description} Delay: {Delay}";

    }
}
