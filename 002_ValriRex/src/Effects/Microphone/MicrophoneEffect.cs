/*
 * Base settings shared by all microphone effects, plus the type enum and a factory that rebuilds
 * effects from a binary stream. Serialize writes the type as one byte before the base fields, and
 * CreateEffect reads that byte back to choose the subclass whose stream constructor reads the
 * rest. Defaults depend on the device model: the microphone device found at that moment, or an
 * unknown model when none is found.
 */
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    /// <summary>
    /// These values are stored as single bytes in saved streams, so the existing numbers must stay
    /// as they are.
    /// </summary>
    public enum MicrophoneEffectType
    {
        NoneEffect = 0,
        Test = 1,
        LoopedSolid = 2,
        LoopedBlink = 3,
        LoopedCycle = 4,
        LoopedVUMeter = 5,
        LoopedLightning = 6,
        LoopedWave = 7,
        StaticSolid = 8,
        FadeOutVU = 9,
    }

    public class MicrophoneEffect : EffectItemBase
    {
        public MicrophoneEffectType Type
        {
            get;
            set;
        }


        #region ctor

        public MicrophoneEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            // New microphone effects start with per-key selection off; the impls only skip
            // lightings that are off when it is on.
            AllowSelection = false;
        }

        public MicrophoneEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
        }

        #endregion

        protected override void SetupDefaultValues()
        {
            var device = SelviTecCenter.Center.FindDevice<SelviTecMicrophoneDevice>();
            var model = device == null ? SelviTecDeviceModel.Unknown : device.Model;

            SetupDefaultValues(model);
        }

        public override void Serialize(BinaryWriter writer)
        {
            // The type byte must come first, because CreateEffect reads it before any base data.
            writer.Write((byte)Type);
           
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public static MicrophoneEffect CreateEffect(BinaryReader reader, int version)
        {
            var type = (MicrophoneEffectType)reader.ReadByte();

            // Only six types map to a subclass here; NoneEffect, Test, StaticSolid and FadeOutVU
            // in a stream throw NotSupportedException.
            switch (type)
            {
                case MicrophoneEffectType.LoopedSolid:
                    return new MicrophoneSolidEffect(reader, version);
                case MicrophoneEffectType.LoopedBlink:
                    return new MicrophoneBlinkEffect(reader, version);
                case MicrophoneEffectType.LoopedCycle:
                    return new MicrophoneCycleEffect(reader, version);
                case MicrophoneEffectType.LoopedLightning:
                    return new MicrophoneLightningEffect(reader, version);
                case MicrophoneEffectType.LoopedWave:
                    return new MicrophoneWaveEffect(reader, version);
                case MicrophoneEffectType.LoopedVUMeter:
                    return new MicrophoneVUMeterEffect(reader, version);

                default:
                    throw new System.NotSupportedException("MicrophoneEffect");
            }
        }

        public override EffectItemBase Clone()
        {
            throw new System.NotSupportedException();
        }
    }
}
