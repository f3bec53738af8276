/*
 * Makes selected lightings appear a few at a time. Each picked lighting fades in over one cycle,
 * holds full color for two cycles, fades out over one, and then switches off.
 * CalibrateTimePosition sets TimePosition from frame counts in sync mode or from wall-clock time
 * against Item.Speed. Each time TimePosition reaches 1, one to three lightings not yet in Result
 * are added. When every eligible lighting has a switched-off entry, Result is cleared so the
 * pattern restarts.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Composite
{
    public class CompositeTwilightEffectImpl : EffectImplBase
    {
        bool inited = false;
        int syncedCycleCount = 0;

        public CompositeTwilightEffectImpl(CompositeTwilightEffect item) : base(item)
        {
        }

        public override void Reset()
        {
            base.Reset();
            // Together with inited = false, this makes the first frame start a fresh cycle with a
            // new initial batch.
            TimePosition = 0;
            Result.Clear();
            CycleCount = 8;
            inited = false;
            syncedCycleCount = 0;
        }

        private bool CalibrateTimePosition()
        {
            if (SyncMode && FramesPerCycle > 0)
            {
                // A single-frame cycle pins TimePosition at 1, so every frame counts as a cycle
                // end.
                if (FramesPerCycle == 1)
                {
                    TimePosition = 1;
                    return true;
                }
                int frame = (int)(FrameCount % ReferFramesPerCycle);
                // With FramesPerCycle and ReferFramesPerCycle both 5, frames 0 to 4 give 0, 0.25,
                // 0.5, 0.75 and 1, then the count repeats.
                TimePosition = (float)frame / (float)(FramesPerCycle - 1);
                FrameCount++;
                return true;
            }

            if (Item != null)
            {
                long speed = Item.Speed;
                // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. These are
                // compared directly with Speed.
                long elapsed = (DateTime.Now.Ticks - Timing) / 10000;
                FramesPerSpeed = Item.Speed / MIN_INTERVAL;
                if (elapsed > speed)
                {
                    elapsed = speed;
                }
                TimePosition = (float)elapsed / (float)speed;
                // Hitting 1 restarts the clock, so the next frame begins a new cycle near 0.
                if (TimePosition >= 1)
                {
                    TimePosition = 1;
                    Timing = DateTime.Now.Ticks;
                }
                // Before the first batch exists, the cycle is forced to begin now at 0.
                if (!inited)
                {
                    TimePosition = 0;
                    Timing = DateTime.Now.Ticks;
                }
            }
            return true;
        }

        public override bool RunEffect()
        {
            CalibrateTimePosition();
            var now = DateTime.Now;
            List<LightingItem> available = new List<LightingItem>();
            var lightings = Item.SelectedLightings.SafeClone();

            foreach (var item in lightings)
            {
                if (!Item.AllowSelection || item.On)
                {
                    // Only lightings with no entry in Result at the same X and Y are candidates. A
                    // lighting that has already lit and switched off is therefore not picked again
                    // until Result is cleared.
                    if (Result.FirstOrDefault(o => { return o.X == item.X && o.Y == item.Y; }) == null)
                    {
                        available.Add(item);
                    }
                }
            }

            if (!inited)
            {
                inited = true;
                var random = new Random();
                // Random.Next(1, 4) gives 1 to 3. Each pick is removed from available, so one
                // lighting is never added twice.
                int count = random.Next(1, 4);
                for (int i = 0; i < Math.Min(count, available.Count); i++)
                {
                    int index = random.Next(0, available.Count);
                    var item = available[index].Clone(true);
                    item.Step = 0;
                    available.RemoveAt(index);
                    if (Item.Color.IsRandom)
                    {
                        item.FromColor = Common.Color.RandomColor();
                    }
                    else
                    {
                        item.FromColor = Item.Color.GetSolidColor();
                    }
                    item.Timestamp = now;
                    // New entries start as transparent black and fade in during step 0.
                    item.Color = Common.Color.FromRGB(0, 0, 0).ColorWithAlpha(0);
                    Result.Add(item);
                }
            }

            foreach (var l in Result)
            {
                if (l.On)
                {
                    // Steps advance at each cycle end: step 0 fades in, steps 1 and 2 hold
                    // FromColor, step 3 fades out, and step 4 switches the lighting off on the
                    // next frame.
                    if (l.Step == 0)
                    {
                        if (TimePosition < 1)
                        {
                            l.Color = l.FromColor.ColorWithAlpha(TimePosition);
                        }
                    }
                    else if (l.Step == 3)
                    {
                        l.Color = l.FromColor.ColorWithAlpha(1 - TimePosition);
                    }
                    else if (l.Step >= 4)
                    {
                        l.On = false;
                    }
                    else
                    {
                        l.Color = l.FromColor;
                    }

                    if (TimePosition == 1)
                    {
                        l.Step++;
                    }
                }
            }

            if (TimePosition == 1)
            {
                syncedCycleCount++;
                inited = true;
                // In sync mode with CycleCount 8, new lightings are added only at the first four
                // cycle ends. The last batch still has four cycles to fade in, hold, fade out and
                // reach step 4.
                if (!SyncMode || syncedCycleCount <= CycleCount - 4)
                {
                    var random = new Random();
                    int count = random.Next(1, 4);
                    for (int i = 0; i < Math.Min(count, available.Count); i++)
                    {
                        int index = random.Next(0, available.Count);
                        var item = available[index].Clone(true);
                        item.Step = 0;
                        available.RemoveAt(index);
                        if (Item.Color.IsRandom)
                        {
                            item.FromColor = Common.Color.RandomColor();
                        }
                        else
                        {
                            item.FromColor = Item.Color.GetSolidColor();
                        }
                        item.Color = Common.Color.FromRGB(0, 0, 0).ColorWithAlpha(0);
                        item.Timestamp = now;
                        Result.Add(item);
                    }
                }
            }

            available.Clear();

            // Stays true only if every eligible lighting has an entry in Result and that entry is
            // off. Any lighting still lit or not yet used keeps the round going.
            bool allOff = true;
            foreach (var item in lightings)
            {
                if (!Item.AllowSelection || item.On)
                {
                    var n = Result.FirstOrDefault(o => { return o.X == item.X && o.Y == item.Y; });
                    if (n == null || n.On)
                    {
                        allOff = false;
                    }
                }
            }

            if (allOff)
            {
                Result.Clear();
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new CompositeTwilightEffectImpl((CompositeTwilightEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
