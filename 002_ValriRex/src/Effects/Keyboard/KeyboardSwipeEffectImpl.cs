/*
 * Sweeps a band of colour across the selected keyboard keys in the effect's direction. Two colours
 * are kept between frames: keys the sweep has reached take color2, and the rest take color1. At
 * the end of each cycle the colours move on, and color1 becomes the colour that was just sweeping.
 * Random mode draws a new colour for the sweep, while fixed mode swaps the first two colour stops.
 */
using ValriRex.Common;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardSwipeEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Toggles between 0 and 1 at each cycle end in fixed-colour mode, choosing which stop is
        /// in front.
        /// </summary>
        int state = 0;
        Color color1;
        Color color2;

        public KeyboardSwipeEffectImpl(EffectItemBase item) : base(item)
        {
            // The fixed branch reads stops 0 and 1, so a non-random colour needs at least two
            // stops.
            if (item.Color.IsRandom)
            {
                this.color1 = Color.RandomColor();
                this.color2 = Color.RandomColor();
            }
            else
            {
                this.color1 = item.Color.Colors[0].Color;
                this.color2 = item.Color.Colors[1].Color;
            }
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardSwipeEffectImpl(this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
        public override void Reset()
        {
            base.Reset();

            // Set after base.Reset so the base does not overwrite it.
            CycleCount = 2;
        }

        public override bool RunEffect()
        {
            base.RunEffect();

            this.Result.Clear();

            List<LightingItem> Lightings = Item.Lightings.SafeClone();
            // With no lightings there is no grid size to sweep over, so the frame returns false
            // with an empty Result.
            if (Lightings.Count == 0)
            {
                return false;
            }

            var effect = (KeyboardSwipeEffect)this.Item;

            int max = 0;
            int position = 0;
            bool on = false;

            // maxX and maxY come from all lightings, not only the selected ones, so the sweep
            // always spans the whole grid.
            int maxX = Lightings.Max(o => o.X);
            int maxY = Lightings.Max(o => o.Y);

            foreach (LightingItem l in Item.SelectedLightings.SafeClone())
            {

                if (l.On || !effect.AllowSelection)
                {
                    LightingItem li = l.Clone(true);

                    switch (effect.Direction)
                    {
                        case EffectDirection.Up:
                            max = maxY + 1;
                            // position falls from max to 0. At TimePosition 0 every row takes
                            // color2, and at 1 none does.
                            position = max - (int)(this.TimePosition * max);
                            on = li.Y < position;
                            break;
                        case EffectDirection.Down:
                            max = maxY + 1;
                            // Example: maxY 5 gives max 6. At TimePosition 0.5 position is 3, so
                            // rows 0–2 take color2; at 1 every row does.
                            position = (int)(this.TimePosition * max);
                            on = li.Y < position;
                            break;
                        case EffectDirection.Left:
                            max = maxX + 1;
                            position = max - (int)(this.TimePosition * max);
                            on = li.X < position;
                            break;
                        case EffectDirection.Right:
                            max = maxX + 1;
                            position = (int)(this.TimePosition * max);
                            on = li.X < position;
                            break;
                    }

                    if (on)
                    {
                        li.Color = color2;
                    }
                    else
                    {
                        li.Color = color1;
                    }
                    Result.Add(li);
                }
            }

            if (TimePosition >= 1)
            {
                // In random mode outside sync mode, the colour that was sweeping in becomes color1
                // and a new random colour is drawn for color2. In sync mode the fixed stops are
                // used instead, even when the colour is random.
                if (effect.Color.IsRandom && !SyncMode)
                {
                    this.color1 = this.color2;
                    this.color2 = Color.RandomColor();
                }
                else
                {
                    this.state++;
                    if (state > 1)
                    {
                        state = 0;
                    }

                    // State 0 puts stop 0 behind and stop 1 in front, and state 1 swaps them. So
                    // the two stops alternate every cycle, and the colour that just swept in
                    // becomes the next background.
                    if (state == 0)
                    {
                        this.color1 = effect.Color.Colors[0].Color;
                        this.color2 = effect.Color.Colors[1].Color;
                    }
                    else
                    {
                        this.color1 = effect.Color.Colors[1].Color;
                        this.color2 = effect.Color.Colors[0].Color;
                    }
                }
            }

            return true;
        }
    }
}
