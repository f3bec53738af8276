/*
 * Scrolls the item's gradient along the pad's Y axis for two specific pad models. Each lighting's
 * Y divided by 14, minus TimePosition and wrapped into 0..1, picks a point on the gradient. Points
 * before the first stop or after the last blend toward a seam color made from the last and first
 * stops, so the wave loops without a hard edge. For other models, no lightings are added to Result
 * after it is cleared. A color index is read from the stops under a lock and advances once per
 * completed cycle.
 */
using System;
using System.Linq;

namespace ValriRex.Effects.MousePad
{
    using Common;
    using Devices;

    public class MousePadWaveEffectImpl : EffectImplBase
    {
        int _position;
        /// <summary>
        /// Index of the stop read each frame; it resets to 0 once it reaches the stop count,
        /// including after stops have been removed.
        /// </summary>
        int _colorIndex;

        public MousePadWaveEffectImpl(EffectItemBase item)
            : base(item)
        {
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect())
            {
                return false;
            }

            Result.Clear();

            var item = (MousePadWaveEffect) Item;
            var lightings = item.SelectedLightings.SafeClone();
            var color = Color.ThemeColor;
            ColorItem sideColors = null;
            var napeColor = Color.ThemeColor;

            if (DeviceModel == SelviTecDeviceModel.MousePad_FURYUltra || DeviceModel == SelviTecDeviceModel.MousePad_PulsefireMatRGB)
            {
                sideColors = item.Color.Clone();

                // Gap across the seam from the last stop to the first: stops at 0.2 and 0.8 give 1
                // - 0.8 + 0.2 = 0.4. Any nonzero gap is then replaced by 1 minus the first stop's
                // position, which is 0.8 here.
                var napeInterval = 1 - sideColors.Colors[sideColors.Colors.Count - 1].Position + sideColors.Colors[0].Position;

                if (napeInterval != 0)
                {
                    napeInterval = 1 - sideColors.Colors[0].Position / 1;
                }

                // Seam color blended from the last stop toward the first by that amount; it is
                // used at both ends of the loop.
                napeColor =
                    Color.GetGradientColor(
                        sideColors.Colors[sideColors.Colors.Count - 1].Color, 
                        sideColors.Colors[0].Color,
                        napeInterval);
            }

            lock (item.Color)
            {
                if (_colorIndex >= item.Color.Colors.Count)
                {
                    _colorIndex = 0;
                }

                color = item.Color.Colors[_colorIndex].Color;
            }

            double position = 0;
            double interval = 0;

            foreach (var child in lightings)
            {
                if (!child.On && item.AllowSelection)
                {
                    continue;
                }

                var result = child.Clone(true);

                if (DeviceModel == SelviTecDeviceModel.MousePad_FURYUltra || DeviceModel == SelviTecDeviceModel.MousePad_PulsefireMatRGB)
                {
                    // Example: Y 7 at TimePosition 0.75 gives 0.5 - 0.75 = -0.25, which wraps to
                    // 0.75. As TimePosition rises, a fixed gradient point moves toward higher Y.
                    position = result.Y / 14d - TimePosition;
                    if (position < 0)
                    {
                        position++;
                    }

                    for (var col = 0; col < sideColors.Colors.Count; col++)
                    {
                        // Before the first stop, the seam color blends into stop 0 by position
                        // divided by that stop's position.
                        if (col == 0 && position < sideColors.Colors[col].Position)
                        {
                            result.Color =
                                Color.GetGradientColor(
                                    napeColor,
                                    sideColors.Colors[col].Color,
                                    position / (sideColors.Colors[col].Position));
                            break;
                        }

                        // After the last stop, that stop blends into the seam color over the
                        // remaining span up to 1.
                        if (col == sideColors.Colors.Count - 1 && position > sideColors.Colors[col].Position)
                        {
                            result.Color =
                                Color.GetGradientColor(
                                    sideColors.Colors[col].Color, 
                                    napeColor,
                                    (position - sideColors.Colors[col].Position) / (1 - sideColors.Colors[col].Position));
                            break;
                        }

                        // Between two neighboring stops, the color is a linear blend by the
                        // fraction of the way from one stop to the next; the first match ends the
                        // search.
                        if (col < sideColors.Colors.Count - 1 &&
                            position >= sideColors.Colors[col].Position &&
                            position <= sideColors.Colors[col + 1].Position)
                        {
                            interval = (position - sideColors.Colors[col].Position) / 
                                (sideColors.Colors[col + 1].Position - sideColors.Colors[col].Position);

                            result.Color = Color.GetGradientColor(
                                sideColors.Colors[col].Color,
                                sideColors.Colors[col + 1].Color,
                                interval);
                            break;
                        }
                    }

                    Result.Add(result);
                }
            }

            if (TimePosition >= 1)
            {
                _colorIndex++;
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }
    }
}
