/*
 * Animates each selected lighting by fading it from one random color to another over a cycle, then
 * chaining a new random fade that starts where the last one ended. RunEffect runs once per frame.
 * On the first frame it fills Result with clones of the selected lightings. Every frame it blends
 * each clone by TimePosition. When TimePosition reaches 1 it rebuilds Result, keeping existing
 * clones. In sync mode a separate path stops re-picking after three chained fades and steers the
 * last fade back to the first cycle's starting colors, so the loop can repeat without a jump.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Composite
{
    public class CompositeConfettiEffectImpl : EffectImplBase
    {
        public CompositeConfettiEffectImpl(CompositeConfettiEffect item) : base(item)
        {
        }

        public override void Reset()
        {
            base.Reset();
            // Setting state to 0 makes the next frame rebuild Result from scratch. CycleCount 4
            // caps the sync path at three re-picks after the first fade.
            state = 0;
            CycleCount = 4;
        }

        /// <summary>
        /// 0 means not started. In sync mode it counts the fades begun so far, stopping at
        /// CycleCount.
        /// </summary>
        int state = 0;
        /// <summary>
        /// Filled only while empty and never cleared by Reset, so every later sync run loops back
        /// to the colors picked on the first run.
        /// </summary>
        List<LightingItem> _firstCycleItems = new List<LightingItem>();

        private bool RunSyncModeEffect()
        {
            var lightings = Item.SelectedLightings;

            if (state == 0)
            {
                state = 1;
                Result.Clear();
                // Walks the live selection while holding its lock, rather than a SafeClone copy as
                // the non-sync path does.
                lock (lightings)
                {
                    foreach (LightingItem l in lightings)
                    {
                        if (!Item.AllowSelection || l.On)
                        {
                            var item = l.Clone(true);
                            item.FromColor = Common.Color.RandomColor();
                            item.ToColor = Common.Color.RandomColor();
                            item.Color = item.FromColor;

                            Result.Add(item);
                        }
                    }
                }
                if (_firstCycleItems.Count == 0)
                {
                    foreach (var l in Result)
                    {
                        _firstCycleItems.Add(l.Clone());
                    }
                }
            }

            foreach (var l in Result)
            {
                // TimePosition runs from 0 to 1, so at 0.5 each lighting sits halfway between its
                // FromColor and ToColor.
                l.Color = Common.Color.GetGradientColor(l.FromColor, l.ToColor, TimePosition);
            }

            // With CycleCount 4, re-picks happen at state 1, 2 and 3. After state reaches 4,
            // colors stay at their last ToColor.
            if (TimePosition >= 1 && state < CycleCount)
            {
                List<LightingItem> l = new List<LightingItem>();
                l.AddRange(Result);
                Result.Clear();
                lock (lightings)
                {
                    foreach (LightingItem l1 in lightings)
                    {
                        if (!Item.AllowSelection || l1.On)
                        {
                            // Existing clones are matched by Equals and reused. Newly selected
                            // lightings get fresh random colors, and lightings no longer selected
                            // drop out because only current ones are re-added.
                            var n = l.FirstOrDefault(o => { return o.Equals(l1); });
                            if (n == null)
                            {
                                var item = l1.Clone(true);
                                item.FromColor = Common.Color.RandomColor();
                                item.ToColor = Common.Color.RandomColor();
                                item.Color = item.FromColor;

                                Result.Add(item);

                            }
                            else
                            {
                                // The new fade starts at the previous end color, so there is no
                                // visible jump between cycles.
                                n.FromColor = n.ToColor;
                                n.ToColor = Common.Color.RandomColor();
                                n.Color = n.FromColor;
                                // At state 3 the fourth fade is built. Its ToColor is set to this
                                // lighting's FromColor from the first cycle, closing the loop.
                                if (state == 3)
                                {
                                    var n1 = _firstCycleItems.FirstOrDefault(o => { return o.Equals(l1); });
                                    if (n1 != null)
                                    {
                                        n.ToColor = n1.FromColor;
                                    }
                                }
                                Result.Add(n);
                            }

                        }
                    }
                }
                state++;

            }

            return true;

        }
        public override bool RunEffect()
        {
            base.RunEffect();
            if (SyncMode)
            {
                return RunSyncModeEffect();
            }
            // Works on a copy of the selection, so changes to the live collection during the frame
            // do not affect this pass.
            var lightings = Item.SelectedLightings.SafeClone();

            if (state == 0)
            {
                Result.Clear();
                state = 1;
                foreach (LightingItem l in lightings)
                {
                    if (!Item.AllowSelection || l.On)
                    {
                        var item = l.Clone(true);
                        item.FromColor = Common.Color.RandomColor();
                        item.ToColor = Common.Color.RandomColor();
                        item.Color = item.FromColor;

                        Result.Add(item);
                    }
                }


            }

            foreach (var l in Result)
            {
                l.Color = Common.Color.GetGradientColor(l.FromColor, l.ToColor, TimePosition);
            }

            // Unlike sync mode, colors are re-picked at every cycle end with no limit and no
            // loop-back to the first colors.
            if (TimePosition >= 1)
            {
                List<LightingItem> l = new List<LightingItem>();
                l.AddRange(Result);
                Result.Clear();


                lock (lightings)
                {
                    foreach (LightingItem child in lightings)
                    {
                        if (!Item.AllowSelection || child.On)
                        {
                            var n = l.FirstOrDefault(o => { return o.Equals(child); });
                            if (n == null)
                            {
                                var item = child.Clone(true);
                                item.FromColor = Common.Color.RandomColor();
                                item.ToColor = Common.Color.RandomColor();
                                item.Color = item.FromColor;

                                Result.Add(item);

                            }
                            else
                            {
                                n.FromColor = n.ToColor;
                                n.ToColor = Common.Color.RandomColor();
                                n.Color = n.FromColor;

                                Result.Add(n);

                            }
                        }

                    }
                }

            }
            return true;

        }

        /// <summary>
        /// Clones the item as well, so the copy animates independently but keeps the same device
        /// model.
        /// </summary>
        public override EffectImplBase Clone()
        {
            return new CompositeConfettiEffectImpl((CompositeConfettiEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
