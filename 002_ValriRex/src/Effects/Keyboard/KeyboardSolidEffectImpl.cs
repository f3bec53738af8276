/*
 * Shows the selected keys as a still image, with one frame per cycle, rebuilding Result only when
 * TimePosition is exactly 1. For the KeyboardAlloyMKW100 model every selected key is drawn: in the
 * effect's solid colour when selection is disabled, otherwise in its own colour. Other models draw
 * only lit keys, or all of them when selection is disabled, always in their own colours.
 */
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSolidEffectImpl : EffectImplBase
    {
        public Color Color { get; set; }

        public KeyboardSolidEffectImpl(KeyboardSolidEffect item) : base(item)
        {
            Color = Color.FromRGB(255, 0, 0);
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardSolidEffectImpl((KeyboardSolidEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        protected override void CalculateMaxFramesInCycle()
        {
            FramesPerCycle = 1;
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            // Any other time position leaves the previous Result in place.
            if (TimePosition != 1)
                return true;

            Result.Clear();

            var effect = (KeyboardSolidEffect) Item;
            var clr = Item.Color.GetSolidColor();

            foreach (var light in Item.SelectedLightings.SafeClone())
            {
                if (DeviceModel == SelviTecDeviceModel.KeyboardAlloyMKW100 )
                {
                    var li = light.Clone(true);
                    li.Color = !effect.AllowSelection ? clr : light.Color;
                    Result.Add(li);
                }
                else if (light.On || !effect.AllowSelection)
                {
                    var li = light.Clone(true);
                    li.Color = light.Color;
                    Result.Add(li);
                }
            }

            return true;
        }
    }
}
