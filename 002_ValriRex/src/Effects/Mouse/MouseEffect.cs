/*
 * Base for the mouse lighting effects. Each effect records its MouseEffectType and writes it as
 * the first byte when serialized. CreateEffect reads that byte to construct the matching subclass,
 * which then deserializes the rest. Default values follow the model of the connected mouse.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public abstract class MouseEffect : EffectItemBase
    {
        public MouseEffectType Type { get; set; }

        public MouseEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            // Mouse effects start with key selection turned off.
            AllowSelection = false;
        }

        public MouseEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
        }


        public override void Serialize(BinaryWriter writer)
        {
            // The type byte must come before the base data, because CreateEffect reads it before
            // any subclass constructor reads the stream.
            writer.Write((byte)Type);

            base.Serialize(writer);
        }

        protected override void SetupDefaultValues()
        {
            // With no mouse found the model is Unknown, so each subclass keeps its generic
            // defaults.
            var mouse = SelviTecCenter.Center.FindDevice<SelviTecMouseDevice>();
            var model = (mouse == null) ? SelviTecDeviceModel.Unknown : mouse.Model;

            this.SetupDefaultValues(model);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public static MouseEffect CreateEffect(BinaryReader reader, int version)
        {
            MouseEffectType type = (MouseEffectType)reader.ReadByte();
            switch (type)
            {
                case MouseEffectType.LoopedBreathing:
                    return new MouseBreathingEffect(reader, version);
                case MouseEffectType.LoopedCycle:
                    return new MouseColorCycleEffect(reader, version);
                case MouseEffectType.LoopedSolid:
                    return new MouseSolidEffect(reader, version);
                case MouseEffectType.LoopedWave:
                    return new MouseWaveEffect(reader, version);
                case MouseEffectType.LoopedPulse:
                    return new MousePulseEffect(reader, version);
                case MouseEffectType.TriggeredFade:
                    return new MouseTriggerFadeEffect(reader, version);
                // Any type byte without a case here throws NotSupportedException.
                default:
                    throw new NotSupportedException("MouseEffect");
            }
        }
    }
}
