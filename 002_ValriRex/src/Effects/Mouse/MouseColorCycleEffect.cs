/*
 * Defines the looped colour-cycle effect for mice. A new effect starts with a five-stop gradient
 * spread evenly from position 0 to 1, and SetupDefaultValues chooses speed and interval limits per
 * mouse model. A saved effect is rebuilt through the reader constructor, and serialization adds
 * nothing beyond the base MouseEffect data.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    public class MouseColorCycleEffect : MouseEffect
    {
        /// <summary>
        /// Copies the settings and both lighting lists; the colour item is shared, as in the
        /// keyboard effects.
        /// </summary>
        public override EffectItemBase Clone()
        {
            // The gradient built by this constructor is discarded when Color is assigned below.
            var clone = new MouseColorCycleEffect((System.Collections.Generic.IReadOnlyList<KeyMap>)null);
            clone.AllowSelection = this.AllowSelection;
            clone.Color = this.Color;
            clone.Speed = this.Speed;
            clone.MaxInterval = this.MaxInterval;
            clone.MinInterval = this.MinInterval;
            clone.DefaultInterval = this.DefaultInterval;
            clone.Opacity = this.Opacity;
            foreach (LightingItem innerLighting in this.InnerLightings)
                clone.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                clone.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return clone;
        }

        public MouseColorCycleEffect(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
            this.Type = MouseEffectType.LoopedCycle;
            this.Color = new ColorItem();
            this.Color.Type = ColorType.Gradiential;
            // Clears any stops the new colour item starts with, so the gradient holds exactly
            // these five.
            this.Color.ClearStops();
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 0, 0),
                Position = 0,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(206, 255, 0),
                Position = 0.25f,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(0, 255, 103),
                Position = 0.5f,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(0, 104, 255),
                Position = 0.75f,
            });
            this.Color.Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(205, 0, 255),
                Position = 1.0f,
            });
        }

        public override void SetupDefaultValues(SelviTecDeviceModel model)
        {
            // Generic values follow the base call, and the independent model checks then override
            // them. A model that matches none keeps a 4000 ms speed in a 3000 to 6000 range.
            base.SetupDefaultValues(model);

            this.Speed = 4000;
            this.MinInterval = 3000;
            this.DefaultInterval = 4000;
            this.MaxInterval = 6000;

            this.AllowOpacity = false;

            if (model == SelviTecDeviceModel.MousePulsefireRaid || model == SelviTecDeviceModel.MousePulsefireFPSPro)
            {
                Speed = 4100;
                DefaultInterval = 4100;
                MinInterval = 3000;
                MaxInterval = 6200;
            }
            if (model == SelviTecDeviceModel.MousePulsefireCore)
            {
                // Only the upper limit changes for this model; speed and minimum keep the generic
                // values.
                MaxInterval = 10000;
            }
            if (model == SelviTecDeviceModel.MousePulsefireFPSProCD)
            {
                Speed = 4000;
                DefaultInterval = 4000;
                MinInterval = 3000;
                MaxInterval = 6000;
            }
            // For the Haste models the default speed equals the maximum, 6000.
            if (model == SelviTecDeviceModel.MousePulsefireHaste || model == SelviTecDeviceModel.MousePulsefireHasteWireless)
            {
                Speed = 6000;
                DefaultInterval = 6000;
                MinInterval = 4000;
                MaxInterval = 6000;
            }
            // MousePulsefireDart ends with Speed 12000 in a 4000 to 20000 range.
            if (model == SelviTecDeviceModel.MousePulsefireDart)
            {
                Speed = 12000;
                DefaultInterval = 12000;
                MinInterval = 4000;
                MaxInterval = 20000;
            }
        }

        public MouseColorCycleEffect(BinaryReader reader, int version)
            : base(reader, version)
        {
            this.Type = MouseEffectType.LoopedCycle;
            // The type is restored from the class because CreateEffect has already read the type
            // byte.
            this.Deserialize(reader, version);
        }

        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
        }

        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
        }
    }
}
