/*
 * Settings for the looped VU meter microphone effect. It adds a Direction, which defaults to Right
 * along with a solid theme color, and stores it as one byte after the base fields.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneVUMeterEffect : MicrophoneEffect
    {
        #region Properties

        /// <summary>
        /// Saved as a byte cast, so only the low byte of the enum value is written to the stream.
        /// </summary>
        public EffectDirection Direction
        {
            get;
            set;
        }
        #endregion

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Type = MicrophoneEffectType.LoopedVUMeter;
            Direction = EffectDirection.Right;
            Color = new ColorItem(Common.Color.ThemeColor);
        }

        #region ctor

        public MicrophoneVUMeterEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        #endregion

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            writer.Write((byte)Direction);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            // Unlike Delay in the blink effect, this byte is read for every version, so every
            // stream for this type must contain it.
            Direction = (EffectDirection)reader.ReadByte();
        }

        #region ctor

        public MicrophoneVUMeterEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Deserialize(reader, version);
        }

        #endregion

        public override EffectItemBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
