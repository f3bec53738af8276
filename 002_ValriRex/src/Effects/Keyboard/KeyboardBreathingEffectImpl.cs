/*
 * Pulses the brightness of the selected keys once per cycle, rising from dark to full and back
 * along a sine curve. Reset picks the starting colour and the cycle count. Each frame, _color
 * either follows the effect's solid colour or, in random mode, keeps one random colour for the
 * whole cycle.
 */
using System;
using System.Collections.Concurrent;
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Effects;
using ValriRex.Effects.Keyboard;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardBreathingEffectImpl : EffectImplBase
    {
        private int _colorIndex;
        /// <summary>
        /// The colour used in random mode and on the KeyboardAlloyMKW100. Reset replaces the
        /// constructor's random pick with the effect's solid colour.
        /// </summary>
        private Common.Color _color;

        public KeyboardBreathingEffectImpl(KeyboardBreathingEffect item) : base(item)
        {
            if (Item.Color.IsRandom)
            {
                _color = Common.Color.RandomColor();
            }
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardBreathingEffectImpl((KeyboardBreathingEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();
            _colorIndex = 0;
            _color = Item.Color.GetSolidColor();

            if (this.Item.Color.Type == ColorType.Solid)
            {
                CycleCount = 1;
            }
            else
            {
                CycleCount = 2;
            }
        }

        public override bool RunEffect()
        {
            base.RunEffect();


            Result.Clear();
            


            KeyboardBreathingEffect effect = (KeyboardBreathingEffect)Item;

            // Outside random mode, _color follows the effect's current solid colour, so a change
            // in the settings shows on the next frame.
            if(!effect.Color.IsRandom)
            {
                var color = Item.Color.GetSolidColor();
                if (!color.Equals(_color))
                {
                    _color = color;
                }
            }

            var position = this.TimePosition;

            // Brightness is sin(position * PI), 0 at the ends and 1 at mid-cycle. For example,
            // TimePosition 0.25 and 0.75 both give about 0.71.
            if (position > 0.5)
            {
                position = 1 - position;
            }

            var sinVal = Math.Sin(position * Math.PI);


            foreach (var item in Item.SelectedLightings.SafeClone())
            {

                // On the KeyboardAlloyMKW100, every selected key is drawn in _color, even keys
                // that are switched off. Other models skip off keys under AllowSelection and keep
                // each key's own colour unless the colour is random.
                if (DeviceModel == SelviTecDeviceModel.KeyboardAlloyMKW100)
                {
                    var litem = item.Clone(true);

                    litem.Color = _color.ColorWithAlpha(sinVal);
                    Result.Add(litem);
                }
                else
                {
                    if (effect.AllowSelection && item.On == false) continue;

                    var litem = item.Clone(true);

                    if (Item.Color.IsRandom || DeviceModel == SelviTecDeviceModel.KeyboardAlloyMKW100)
                        litem.Color = _color.ColorWithAlpha(sinVal);
                    else
                    {
                        litem.Color = item.Color.ColorWithAlpha(sinVal);
                    }

                    

                    Result.Add(litem);
                }
            }

            // At the end of a cycle, random mode draws a new colour for the next one.
            if (this.TimePosition >= 1)
            {
                _colorIndex++;
                if (Item.Color.IsRandom)
                {
                    _color = Common.Color.RandomColor();
                }
            }

            return true;
        }
    }
}
