/*
 * Splits the keyboard's keys into five column bands and slides each band, one after another,
 * across the keyboard into its place. A placed band stays lit while the next one moves, and
 * afterwards the bands move back out in reverse order. SetupStackingItems builds the bands from
 * the device key map on the first run. GetSectionColor gives each band a colour that rotates after
 * every full out-and-back cycle. RunEffect draws the moving band plus the placed ones, advancing
 * _currentIndex and restarting the timer when a move completes; Direction Right mirrors the band
 * order so that the first band is the rightmost.
 */
using System;
using System.Linq;

using ValriRex.Common;
using ValriRex.Devices;
using System.Collections.Generic;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardStackedEffectImpl : EffectImplBase
    {
        private int _colorCycleCount;
        /// <summary>
        /// Five lists of keys, one per column band, filled once by SetupStackingItems.
        /// </summary>
        private List<List<LightingItem>> _stackingItems = new List<List<LightingItem>>();
        private int _stackCount = 5;
        private bool _inited = false;
        /// <summary>
        /// Index of the band now moving; bands with a lower index are drawn still in place.
        /// </summary>
        private int _currentIndex = 0;
        private Color[] _defaultColors;
        /// <summary>
        /// False while bands move in and true while they move back out; it flips at either end of
        /// the band list.
        /// </summary>
        private bool _reverse = false;
        private int _maxSteps;
        private bool stopped;

        public KeyboardStackedEffectImpl(KeyboardStackingEffect item) : base(item)
        {
            _defaultColors = new[]
            {
                Color.FromRGB(255, 0, 0), Color.FromRGB(255, 0, 255), Color.FromRGB(0, 255, 0),
                Color.FromRGB(255, 255, 0), Color.FromRGB(0, 0, 255)
            };

            _stackingItems.Add(new List<LightingItem>());
            _stackingItems.Add(new List<LightingItem>());
            _stackingItems.Add(new List<LightingItem>());
            _stackingItems.Add(new List<LightingItem>());
            _stackingItems.Add(new List<LightingItem>());
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardStackedEffectImpl((KeyboardStackingEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();
        }

        /// <summary>
        /// Adds to a band the lighting at the column and row the device maps for the key code; keys
        /// without a mapping or lighting are skipped.
        /// </summary>
        private void AddKey(SelviTecDevice device, List<LightingItem> lightings, KeyCode key, int groupIndex)
        {
            var map = device.Keys.FirstOrDefault(o => o.Key == key);
            if (map == null) return;
            var li = lightings.FirstOrDefault(o => o.X == map.Column && o.Y == map.Row);
            if (li == null) return;
            _stackingItems[groupIndex].Add(li);
        }

        private void SetupStackingItems(List<LightingItem> lightings)
        {
            var device = SelviTecCenter.Center.Devices.FirstOrDefault(o => o.Model == this.DeviceModel);
            if (device == null) return;
            var maxColumn = device.Keys.Max(o => o.Column );
            var width = maxColumn / _stackCount;

            device.Keys.ForEach(o =>
            {
                // The band index is column / width, with columns past the fifth band clamped into
                // the last; example: max column 22 gives width 4, so column 21 gives 5 and lands
                // in band 4.
                int index = Math.Min(o.Column / width, _stackCount - 1);
                AddKey(device, lightings, o.Key, index);
            });

            // Sums each band's distance from its start column to the last column plus one, then
            // doubles it; with max column 22 and width 4 that is (23+19+15+11+7) * 2 = 150.
            _maxSteps = 0;
            for (int i = 0; i < _stackCount; i++)
            {
                _maxSteps += (maxColumn - i * width + 1);
            }
            _maxSteps *= 2;

        }

        /// <summary>
        /// Draws one placed band in its colour. The colour comes from the unmirrored index, and
        /// Direction Right maps that index onto the mirrored band.
        /// </summary>
        private void FillStillSections(int index)
        {
            var color = GetSectionColor(index);
            if(((KeyboardStackingEffect) Item)?.Direction == EffectDirection.Right)
                index = _stackingItems.Count - 1 - index;

            if (index < _stackingItems.Count)
                _stackingItems[index].ForEach(o =>
                {
                    var light =  o.Clone(true);
                    light.Color = color;
                    Result.Add(light);
                });
        }

        private void FillStillSections()
        {
            for (var i = 0; i < _currentIndex; i++)
                FillStillSections(i);
        }

        /// <summary>
        /// Rotates the palette by the number of finished cycles with (index + _colorCycleCount) %
        /// 5, e.g. index 1 after 3 cycles uses colour 4. Configured colour stops win over the
        /// built-in palette wherever enough stops exist.
        /// </summary>
        private Color GetSectionColor(int index)
        {
            int newIndex = 0;
            newIndex = (index + _colorCycleCount) % _stackCount;
            if (newIndex < 0)
                newIndex += _stackCount;

            Color newColor = _defaultColors[newIndex];
            if (newIndex < Item.Color.Colors.Count())
            {
                newColor = Item.Color.Colors[newIndex].Color;
            }

            return newColor;
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect()) return false;
            if (stopped) return true;

            int dir = 1;
            var lightings = Item.Lightings.SafeClone();
            var maxColumn = lightings.Max(o => o.X) + 1;
            // How far the moving band has travelled, in columns, as TimePosition grows from 0;
            // maxColumn here is the largest X plus one.
            var offset = (int) (maxColumn * TimePosition);
            var nextGroup = false;
            KeyboardStackingEffect effect = (KeyboardStackingEffect) Item;

            // First run only: restart the timer and build the bands from the device key map.
            if (!_inited)
            {
                TimePosition = 0;
                Timing = System.DateTime.Now.Ticks;
                _inited = true;
                SetupStackingItems(lightings);
                _currentIndex = 0;
            }

            Result.Clear();

            if (_reverse)
                dir = -1;

            var items = _stackingItems[effect.Direction == EffectDirection.Right ? _stackingItems.Count - 1 -  _currentIndex : _currentIndex] ;
            var cellCount = lightings.Max(o => o.X) / 5;
            var minGroupX = _currentIndex * cellCount;   //这批key
            var maxGroupX = (_currentIndex + 1) * cellCount - 1;
            if (_currentIndex == _stackingItems.Count - 1)
            {
                maxGroupX = lightings.Max(o => o.X);
            }
            // The band's extent is taken from the keys it actually holds.
            maxGroupX = items.Max(o => o.X );
            minGroupX = items.Min(o => o.X);
            var newColor = GetSectionColor(_currentIndex);
            lightings.ForEach(o =>
            {
                int x1 = -1;
                int x2 = -1;
                // x1 is the moving band's left edge for this frame and x2 keeps the band's width.
                // For Direction Right going forward, the right edge sits at offset - 1 and sweeps
                // in from the left; in reverse the band leaves its place toward the left.
                // Otherwise, going forward, the left edge enters at maxColumn - offset; in reverse
                // it leaves toward the right. Example: maxColumn 20, offset 5 and band 4..7 give
                // 15..18.
                if (effect.Direction == EffectDirection.Right)
                {
                    if (_reverse)
                    {
                        x1 = minGroupX - offset;
                    }
                    else
                    {
                        x1 = offset - 1 - maxGroupX + minGroupX;
                    }
                }
                else
                {
                    if (_reverse)
                    {
                        x1 = minGroupX + offset;
                    }
                    else
                    {
                        x1 = maxColumn - offset;

                    }
                }

                x2 = x1 + (maxGroupX - minGroupX);

                // Every key inside the window is drawn, not only the band's own keys, because the
                // test runs over all lightings.
                if (o.X >= x1 && o.X <= x2)
                {
                    var light = o.Clone(true);
                    light.Color = newColor;
                    Result.Add(light);
                }
            });

            FillStillSections();

            // For Right the move completes when offset passes the band's maximum X or reaches the
            // end; otherwise it completes when maxColumn - offset reaches the band's minimum X.
            // The same tests end the reverse moves.
            if (effect.Direction == EffectDirection.Right)
            {
                nextGroup = (offset == maxColumn || offset > maxGroupX);
            } 
            else
            {
                nextGroup = (maxColumn - offset <= minGroupX);
            }

            if (nextGroup)
            {
                // Past either end the direction flips and the index steps back onto the last valid
                // band. A full out-and-back cycle ends when the reverse pass runs past band 0,
                // which shifts the colours.
                _currentIndex = _currentIndex + dir;
                if (_currentIndex < 0 || _currentIndex >= _stackingItems.Count)
                {
                    _reverse = !_reverse;
                    _currentIndex = _currentIndex - dir;
                    if (!_reverse)
                    {
                        _colorCycleCount++;
                    }
                }
                // Each move starts again from offset 0.
                Timing = System.DateTime.Now.Ticks;
                TimePosition = 0;
            }

            return true;
        }
			}
}
