/*
 * Settings for the looped solid microphone effect, with no extra fields. Defaults set the type and
 * a solid theme color, and serialization writes only the base layout after the type byte written
 * by MicrophoneEffect.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Microphone
{
    using Devices;

    public class MicrophoneSolidEffect : MicrophoneEffect
    {
        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);

            Type = MicrophoneEffectType.LoopedSolid;
            Color = new Common.ColorItem(Common.Color.ThemeColor);
        }

        #region ctor

        public MicrophoneSolidEffect(IReadOnlyList<Common.KeyMap> keys)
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

        public MicrophoneSolidEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            // Reads the subclass data after the base constructor; for this type, Deserialize only
            // forwards to the base.
            this.Deserialize(reader, version);
        }

        #endregion

        public override EffectItemBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
