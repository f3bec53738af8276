/*
 * Holds the settings of a headset lighting effect on top of EffectItemBase, with a Type property
 * of its own. CreateEffect rebuilds one from a stream with no type dispatch. Clone copies the
 * settings and lightings. SetupDefaultValues picks defaults from the model of the connected
 * headset device.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Headset
{
    public class HeadsetEffect : EffectItemBase
    {
        public HeadsetEffectType Type { get; set; }


        public HeadsetEffect(IReadOnlyList<KeyMap> keys) : base(keys)
        {
        }

        public HeadsetEffect(BinaryReader reader, int version) : base(reader, version)
        {
        }

        /// <summary>
        /// Reads back what Serialize wrote: a headset effect writes no type of its own.
        /// </summary>
        public static HeadsetEffect CreateEffect(BinaryReader reader, int version)
        {
            return new HeadsetEffect(reader, version);
        }

        /// <summary>
        /// Copies the settings and both lighting lists, as KeyboardFadeEffect does.
        /// </summary>
        public override EffectItemBase Clone()
        {
            HeadsetEffect headsetEffect = new HeadsetEffect((IReadOnlyList<KeyMap>)null);
            // Type is copied explicitly here, since neither constructor of this class sets it.
            headsetEffect.Type = this.Type;
            headsetEffect.AllowSelection = this.AllowSelection;
            headsetEffect.Color = this.Color;
            headsetEffect.Speed = this.Speed;
            headsetEffect.MaxInterval = this.MaxInterval;
            headsetEffect.MinInterval = this.MinInterval;
            headsetEffect.DefaultInterval = this.DefaultInterval;
            headsetEffect.Opacity = this.Opacity;
            foreach (LightingItem innerLighting in this.InnerLightings)
                headsetEffect.InnerLightings.Add(innerLighting.Clone());
            foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
                headsetEffect.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
            return headsetEffect;
        }

        protected override void SetupDefaultValues()
        {
            // When FindDevice finds no headset device, the Unknown model is used so the defaults
            // are still set up.
            var mouse = SelviTecCenter.Center.FindDevice<SelviTecHeadsetDevice>();
            var model = mouse == null ? SelviTecDeviceModel.Unknown : mouse.Model;
            SetupDefaultValues(model);
        }
    }
}
