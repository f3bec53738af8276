/*
 * Defines a looped sun effect with model-aware timing defaults. Its copy is built by hand:
 * settings are transferred and each lighting item is cloned.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSunEffect : KeyboardEffect
    {

        public KeyboardSunEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.LoopedSun;
        }

        public KeyboardSunEffect(BinaryReader reader, int version) : base(reader, version)
        {
            Type = KeyboardEffectType.LoopedSun;

            Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            // Speed and default are both 1000, inside the 500 to 1375 range. They are set after
            // the base defaults, so they override them.
            Speed = 1000;

            MinInterval = 500;
            MaxInterval = 1375;
            DefaultInterval = 1000;
        }

        /// <summary>
        /// Uses object initialization plus per-item cloning instead of CloneInto. The stream format
        /// is inherited unchanged, because Serialize and Deserialize are not overridden here.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var r = new KeyboardSunEffect((IReadOnlyList<KeyMap>)null)
            {
                AllowSelection = AllowSelection,
                Color = Color,
                Speed = Speed,
                MaxInterval = MaxInterval,
                MinInterval = MinInterval,
                DefaultInterval = DefaultInterval,
                Opacity = Opacity,
            };
            // Each item is added as its Clone result, not as the original instance.
            foreach (var innerLighting in InnerLightings)
            {
                r.InnerLightings.Add(innerLighting.Clone());
            }
            foreach (var innerSelectedLighting in InnerSelectedLightings)
            {
                r.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            }

            return r;
        }
    }
}
