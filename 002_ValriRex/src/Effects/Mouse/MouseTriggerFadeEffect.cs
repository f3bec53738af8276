/*
 * Defines the fade effect triggered on a mouse, which carries a ColorIndex besides the common
 * settings. SetupDefaultValues applies a generic 1000 to 2500 ms range, then the per-model checks
 * override it. Saved effects are rebuilt through the reader constructor after
 * MouseEffect.CreateEffect has read the type byte.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public class MouseTriggerFadeEffect : MouseTriggerEffectBase
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            var clone = new MouseTriggerFadeEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            clone.ColorIndex = this.ColorIndex;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        /// <summary>
        /// Reset to 0 by SetupDefaultValues and copied by Clone.
        /// </summary>
        public int ColorIndex { get; set; }

        public MouseTriggerFadeEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.TriggeredFade;
        }

        public MouseTriggerFadeEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.TriggeredFade;
            this.Deserialize(reader, version);
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            base.SetupDefaultValues(model);
            this.DefaultInterval = 1500;
            this.Speed = 1500;
            this.MaxInterval = 2500;
            this.MinInterval = 1000;
            // This check changes only the maximum, so MousePulsefireSurge keeps speed 1500 in a
            // 1000 to 8000 range.
            if (model == SelviTecDeviceModel.MousePulsefireSurge)
            {
                MaxInterval = 8000;
            }
            this.AllowOpacity = false;
            ColorIndex = 0;
            // Each later model block sets all four values and replaces the generic ones; for
            // example, MousePulsefireRaid ends with speed 1000 in a 200 to 1500 range.
            if (model == SelviTecDeviceModel.MousePulsefireRaid)
            {
                Speed = 1000;
                DefaultInterval = 1000;
                MinInterval = 200;
                MaxInterval = 1500;
            }
            if (model == SelviTecDeviceModel.MousePulsefireFPSPro)
            {
                Speed = 1500;
                DefaultInterval = 1500;
                MinInterval = 700;
                MaxInterval = 2500;
            }
            if (model == SelviTecDeviceModel.MousePulsefireFPSProCD)
            {
                Speed = 2000;
                DefaultInterval = 2000;
                MinInterval = 1100;
                MaxInterval = 3500;
            }
            // Both Haste models share this range.
            if (model == SelviTecDeviceModel.MousePulsefireHaste || model == SelviTecDeviceModel.MousePulsefireHasteWireless)
            {
                Speed = 2000;
                DefaultInterval = 2000;
                MinInterval = 550;
                MaxInterval = 5500;
            }
            if (model == SelviTecDeviceModel.MousePulsefireDart)
            {
                Speed = 2000;
                DefaultInterval = 2000;
                MinInterval = 1000;
                MaxInterval = 4000;
            }
        }
    }
}
