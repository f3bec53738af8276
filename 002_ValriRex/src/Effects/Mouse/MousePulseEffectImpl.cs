/*
 * Drives a pulse animation on mouse lightings, with two renderings chosen by DeviceModel. For the
 * first model, a cloned gradient scrolls across the lights by their Y offset. For the listed
 * models, each light fades in a colour taken from the item's stops by _colorIndex. _colorIndex
 * advances when a cycle ends and wraps to zero once it reaches the stop count, so successive
 * pulses step through the stops. Lights on any other model add nothing to Result.
 */
using System;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Mouse
{
    class MousePulseEffectImpl : EffectImplBase
    {
        public override EffectImplBase Clone()
        {
            return new MousePulseEffectImpl((MousePulseEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        int _position;
        int _colorIndex;

        public MousePulseEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override void Reset()
        {
            base.Reset();

            // Four cycles is the default, used by solid colours; gradients use their stop count
            // and two-colour items use two.
            this.CycleCount = 4;

            switch (this.Item.Color.Type)
            {
                case ColorType.Solid:
                    break;

                case ColorType.Gradiential:
                    this.CycleCount = this.Item.Color.Colors.Count;
                    break;

                case ColorType.TwoSolid:
                    this.CycleCount = 2;
                    break;
            }
        }

        public override bool RunEffect()
        {
            // If the base reports false, the frame ends here and Result is left untouched.
            if(!base.RunEffect()) return false;

            Result.Clear();

            var effect = (MousePulseEffect)this.Item;
            var color = Color.ThemeColor;
            ColorItem gradColor = null;

            if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireSurge)
            {
                gradColor = effect.Color.Clone();
            }

            lock (effect.Color)
            {
                // Wrap the index inside the lock, so a list shortened since the last frame is not
                // indexed past its end.
                if (_colorIndex >= effect.Color.Colors.Count)
                {
                    _colorIndex = 0;
                }

                color = effect.Color.Colors[_colorIndex].Color;
            }

            var val = 0d;
            var valStep = 0d;

            foreach (var l in this.Item.SelectedLightings.SafeClone())
            {
                if (l.On == true || !effect.AllowSelection)
                {
                    var clone = l.Clone(true);

                    if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireSurge)
                    {
                        // Phase is Y/32 plus time, wrapped once: Y = 16 at time 0.75 gives 1.25,
                        // which becomes 0.25.
                        val = (clone.Y / 32d) + this.TimePosition;
                        // Stops are spread evenly over [0, 1] regardless of their stored
                        // positions, and the last segment blends back to the first stop.
                        valStep = 1d / gradColor.Colors.Count;

                        if (val > 1d) val--;

                        for (int i = 0; i < gradColor.Colors.Count; i++)
                        {
                            if (val >= i * valStep && val <= (i + 1) * valStep)
                            {
                                if (i < gradColor.Colors.Count - 1)
                                    clone.Color = Color.GetGradientColor(gradColor.Colors[i].Color, gradColor.Colors[i + 1].Color, (val - (i * valStep)) / valStep);
                                else
                                    clone.Color = Color.GetGradientColor(gradColor.Colors[i].Color, gradColor.Colors[0].Color, (val - (i * valStep)) / valStep);
                            }
                        }

                        Result.Add(clone);
                    }

                    if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireRaid
                        || this.DeviceModel == SelviTecDeviceModel.MousePulsefireFPSPro
                        || this.DeviceModel == SelviTecDeviceModel.MousePulsefireFPSProCD
                        || this.DeviceModel == SelviTecDeviceModel.MousePulsefireCore
                        || this.DeviceModel == SelviTecDeviceModel.MousePulsefireHaste
                        || this.DeviceModel == SelviTecDeviceModel.MousePulsefireHasteWireless
                        || this.DeviceModel == SelviTecDeviceModel.MousePulsefireDart)
                    {
                        // The Y == 0 light uses 0.7·t, so after the inversion below it dims from 1
                        // at t = 0 to 0.3 at t = 1. Other lights use (t − 0.3)/0.7, which stays
                        // negative and gives 0 until t = 0.3, then fades from 1 to 0.
                        if (clone.Y == 0)
                        {
                            val = this.TimePosition * 0.7;
                        }
                        else
                        {
                            val = (this.TimePosition - 0.3) / 0.7;
                        }

                        // Invert the non-negative phase and clamp negatives to 0. For example, a
                        // light with Y ≠ 0 at t = 0.65 gives (0.65 − 0.3)/0.7 = 0.5, so alpha is
                        // 0.5.
                        if (val >= 0) val = 1 - val;
                        if (val < 0) val = 0;

                        clone.Color = color.ColorWithAlpha(val);
                        Result.Add(clone);
                    }
                }
            }

            // The next pulse uses the next stop.
            if (this.TimePosition >= 1)
            {
                _colorIndex++;
            }

            return true;
        }
    }
}
