/*
 * One-shot fade trigger for mouse lightings. It picks its colour and snapshots lightings on the
 * first frame in the same way as MouseTriggerDPIEffectImpl, but has two renderings chosen by
 * DeviceModel. For the first model, a single lit point runs along the X == 0 lights by Y as time
 * advances, and the X == 1 lights fade over part of the cycle. Those snapshot items are changed in
 * place and added to Result themselves. For the listed models and universal devices, each snapshot
 * light is cloned with alpha rising and then falling across the cycle.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Mouse
{
    class MouseTriggerFadeEffectImpl : MouseTriggerImplBase
    {
        /// <summary>
        /// 0 before the first frame captures _items, 1 after.
        /// </summary>
        int _state;
        List<LightingItem> _items;
        public Color Color { get; set; }

        public MouseTriggerFadeEffectImpl(EffectItemBase item)
            : base(item)
        {
            _items = new System.Collections.Generic.List<LightingItem>();
            var e = (MouseTriggerFadeEffect)item;

            lock (e.Color)
            {
                // Wrap under the colour lock; the index belongs to the item, so each new instance
                // takes the next stop.
                if (e.ColorIndex >= e.Color.Colors.Count)
                {
                    e.ColorIndex = 0;
                }

                Color = e.Color.Colors[e.ColorIndex].Color;
                e.ColorIndex++;

                if (e.Color.IsRandom)
                {
                    Color = Color.RandomColor();
                }
            }
        }

        public override bool RunEffect()
        {
            if(!base.RunEffect()) return false;

            Result.Clear();

            var effect = (MouseEffect)this.Item;

            if (_state == 0)
            {
                _state = 1;

                foreach (var l in this.Item.SelectedLightings.SafeClone())
                {
                    if (l.On == true || !effect.AllowSelection)
                    {
                        _items.Add(l.Clone(false));

                        if (effect.Color.IsRandom)
                        {
                            _items[_items.Count - 1].Color = this.Color;
                        }
                    }
                }
            }

            if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireSurge)
            {
                // Map time onto a row from 0 to 32; the cast below truncates it, so t = 0.5 lights
                // row 16.
                double val = (this.TimePosition * 32);

                foreach (var item in _items)
                {
                    // Blank every item first, so only the row under val and the fading column keep
                    // colour this frame.
                    item.Color = Color.White(0).ColorWithAlpha(0);

                    // In column 0, only the item whose Y equals the truncated row is lit.
                    if (item.X == 0 && item.Y == (int)val)
                    {
                        item.Color = this.Color;
                        item.On = true;
                    }

                    if (item.X == 1)
                    {
                        // Column 1 is lit only while val is between 16 and 22, that is t from 0.5
                        // to about 0.69, with alpha (22 − val)/6; for example, val 19 gives 0.5.
                        if (val >= 16 && val <= 22)
                        {
                            double alpha = 22 - val;
                            alpha = alpha / 6;

                            item.Color = this.Color.ColorWithAlpha(alpha);
                            item.On = true;
                        }
                        else
                        {
                            item.On = false;
                        }
                    }

                    // The snapshot item itself is added rather than a clone, so its changed colour
                    // and On flag carry into the next frame.
                    Result.Add(item);
                }
            }

            if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireRaid
                || this.DeviceModel == SelviTecDeviceModel.MousePulsefireCore
                || this.DeviceModel == SelviTecDeviceModel.MousePulsefireHaste
                || this.DeviceModel == SelviTecDeviceModel.MousePulsefireHasteWireless
                || this.DeviceModel == SelviTecDeviceModel.MousePulsefireFPSPro
                || this.DeviceModel == SelviTecDeviceModel.MousePulsefireFPSProCD
                || this.DeviceModel == SelviTecDeviceModel.MousePulsefireDart
                || Utils.IsUniversalDevice(this.DeviceModel))
            {
                double timePos = this.TimePosition;

                if (timePos > 0.5)
                {
                    timePos = 1 - timePos;
                }

                // t = 0.25 or t = 0.75 gives alpha 0.5, and t = 0.5 gives 1.
                timePos = (timePos / 0.5);

                foreach (var item in _items)
                {
                    var clone = item.Clone(true);
                    clone.Color = item.Color.ColorWithAlpha(timePos);
                    Result.Add(clone);
                }
            }

            // Once the cycle completes, the trigger is marked done.
            if (this.TimePosition >= 1)
            {
                this.TriggerState = TriggerState.Triggered;
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            // The same item is passed, so this constructor advances ColorIndex again and the copy
            // gets the next colour.
            return new MouseTriggerFadeEffectImpl((MouseTriggerFadeEffect)this.Item) { DeviceModel = this.DeviceModel };
        }
    }
}
