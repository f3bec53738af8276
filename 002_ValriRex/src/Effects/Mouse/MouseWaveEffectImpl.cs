/*
 * Renders the looped wave on mouse lightings, with two renderings chosen by DeviceModel. For the
 * first model, the item's gradient stops form a ring on [0, 1]. Each light's phase is its Y/32
 * plus time, and X == 1 lights use a fixed 0.5 offset instead. The gaps before the first stop and
 * after the last are filled using nextColor, a blend between the last and first stops. For the
 * other listed model, each light fades in a stop colour chosen by _colorIndex, which advances each
 * cycle and wraps.
 */
using System;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Mouse
{
    public class MouseWaveEffectImpl : EffectImplBase
    {
        public override EffectImplBase Clone()
        {
            return new MouseWaveEffectImpl((MouseWaveEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        private int _position;
        private int _colorIndex;

        public MouseWaveEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect()) return false;

            Result.Clear();

            var effect = (MouseWaveEffect)this.Item;
            var color = Color.ThemeColor;
            ColorItem gradColor = null;
            var nextColor = Color.ThemeColor;

            if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireSurge)
            {
                gradColor = effect.Color.Clone();
                // Width of the wrap gap, computed as 1 − last position + first position; with the
                // default stops this is 1 − 0.95 + 0.05 = 0.1.
                double dist = 1 - gradColor.Colors[gradColor.Colors.Count - 1].Position + gradColor.Colors[0].Position;

                // When the gap is non-zero, dist becomes 1 − first position, which is 0.95 with
                // the default stops; that value is the blend factor from the last stop to the
                // first that gives nextColor.
                if (dist != 0) dist = 1d - gradColor.Colors[0].Position / 1d;

                nextColor = Color.GetGradientColor(gradColor.Colors[gradColor.Colors.Count - 1].Color, gradColor.Colors[0].Color, dist);
            }

            lock (effect.Color)
            {
                // Wrap under the lock, so a shortened list is not indexed past its end.
                if (_colorIndex >= effect.Color.Colors.Count)
                {
                    _colorIndex = 0;
                }
                
                color = effect.Color.Colors[_colorIndex].Color;
            }

            var val = 0d;
            var gradPos = 0d;

            foreach (var l in this.Item.SelectedLightings.SafeClone())
            {
                if (l.On == true || !effect.AllowSelection)
                {
                    var clone = l.Clone(true);

                    if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireSurge)
                    {
                        // Phase by row: Y = 8 at t = 0.9 gives 1.15, which wraps to 0.15.
                        val = (clone.Y / 32d) + this.TimePosition;

                        if (clone.X == 1)
                        {
                            // All X == 1 lights share one phase, half a loop ahead of time.
                            val = 0.5 + this.TimePosition;
                        }

                        if (val > 1d)
                        {
                            val--;
                        }

                        for (int i = 0; i < gradColor.Colors.Count; i++)
                        {
                            // Before the first stop, blend from nextColor to the first stop; with
                            // the default stops, val 0.025 gives a factor of 0.5.
                            if (i == 0 && val < gradColor.Colors[i].Position)
                            {
                                clone.Color = Color.GetGradientColor(nextColor, gradColor.Colors[i].Color, val / gradColor.Colors[i].Position);
                                break;
                            }

                            // After the last stop, blend toward nextColor over the rest of the
                            // span; val 0.975 with the last stop at 0.95 gives 0.5.
                            if (i == gradColor.Colors.Count - 1 && val > gradColor.Colors[i].Position)
                            {
                                clone.Color = Color.GetGradientColor(gradColor.Colors[i].Color, nextColor, (val - gradColor.Colors[i].Position) / (1 - gradColor.Colors[i].Position));
                                break;
                            }

                            // Between stops i and i + 1, use a linear factor over their span;
                            // break keeps the first matching segment.
                            if (i < gradColor.Colors.Count - 1 && val >= gradColor.Colors[i].Position && val <= gradColor.Colors[i + 1].Position)
                            {
                                gradPos = (val - gradColor.Colors[i].Position) / (gradColor.Colors[i + 1].Position - gradColor.Colors[i].Position);
                                clone.Color = Color.GetGradientColor(gradColor.Colors[i].Color, gradColor.Colors[i + 1].Color, gradPos);
                                break;
                            }
                        }

                        Result.Add(clone);
                    }

                    if (this.DeviceModel == SelviTecDeviceModel.MousePulsefireRaid)
                    {
                        // The Y == 0 light dims from 1 to 0.3 over the cycle, while other lights
                        // stay dark until t = 0.3 and then fade from 1 to 0.
                        if (clone.Y == 0)
                        {
                            val = this.TimePosition * 0.7;
                        }
                        else
                        {
                            val = (this.TimePosition - 0.3) / 0.7;
                        }

                        if (val >= 0) val = 1 - val;
                        if (val < 0) val = 0;

                        clone.Color = color.ColorWithAlpha(val);
                        Result.Add(clone);
                    }
                }
            }

            // The next cycle uses the next stop colour.
            if (this.TimePosition >= 1)
            {
                _colorIndex++;
            }

            return true;
        }
    }
}
