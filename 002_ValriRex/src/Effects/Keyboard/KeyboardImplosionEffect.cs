/*
 * Defines a triggered implosion effect on top of the trigger base class. Its defaults come from a
 * model-aware setup step, and its copy is built property by property instead of through CloneInto.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardImplosionEffect : KeyboardTriggerEffectBase
    {
        public KeyboardImplosionEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
            Type = KeyboardEffectType.TriggeredImplosion;
        }

        public KeyboardImplosionEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            Type = KeyboardEffectType.TriggeredImplosion;

            Deserialize(reader, version);
        }

        public override void SetupDefaultValues(Devices.SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            Color = new ColorItem(Common.Color.ThemeColor);
            AllowOpacity = false;
            // Sets a short interval range of 5 to 50, with 20 as both default and speed, and turns
            // opacity off. These run after the base defaults, so they take precedence.
            MaxInterval = 50;
            MinInterval = 5;
            DefaultInterval = 20;
            Speed = 20;
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override EffectItemBase Clone()
        {
            // Type is not copied here because the key-list constructor already sets it.
            var r = new KeyboardImplosionEffect((IReadOnlyList<KeyMap>)null)
            {
                AllowSelection = AllowSelection,
                Color = Color,
                Speed = Speed,
                MaxInterval = MaxInterval,
                MinInterval = MinInterval,
                DefaultInterval = DefaultInterval,
                Opacity = Opacity,
            };
            // Each lighting item is cloned one at a time into the new instance's lists, so the
            // copy holds the Clone results rather than the original items.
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
