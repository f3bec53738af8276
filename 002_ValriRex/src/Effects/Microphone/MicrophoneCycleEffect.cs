/*
 * Settings for the looped color cycle microphone effect. It adds no fields, so serialization is
 * only the base layout; its defaults set a 3000 ms speed inside a 500–5000 ms range and the
 * default gradient color.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ValriRex.Devices;

namespace ValriRex.Effects.Microphone
{
    using Common;
    
    public class MicrophoneCycleEffect : MicrophoneEffect
    {
        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Type = MicrophoneEffectType.LoopedCycle;
            Speed = 3000;
            MinInterval = 500;
            DefaultInterval = 3000;
            MaxInterval = 5000;
            Color = ColorItem.DefaultGradientColor;
        }

        #region ctor

        public MicrophoneCycleEffect(IReadOnlyList<KeyMap> keys)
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

        public MicrophoneCycleEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            // When the object is built through MicrophoneEffect.CreateEffect, the leading type
            // byte has already been read there before this constructor runs.
            this.Deserialize(reader, version);
        }

        #endregion

        public override EffectItemBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
