/*
 * Settings for the looped lightning microphone effect. It adds no fields and serializes only the
 * base layout; its defaults set a 2000 ms speed inside a 1000–6000 ms range and a solid theme
 * color, which the impl uses as the flash color.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneLightningEffect : MicrophoneEffect
    {
        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Type = MicrophoneEffectType.LoopedLightning;
            MinInterval = 1000;
            Speed = 2000;
            DefaultInterval = 2000;
            MaxInterval = 6000;
            Color = new ColorItem(Common.Color.ThemeColor);
        }

        #region ctor

        public MicrophoneLightningEffect(IReadOnlyList<KeyMap> keys)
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

        public MicrophoneLightningEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            // Runs Deserialize after the base constructor, the same pattern the other microphone
            // effect subclasses use.
            this.Deserialize(reader, version);
        }

        #endregion

        public override EffectItemBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
