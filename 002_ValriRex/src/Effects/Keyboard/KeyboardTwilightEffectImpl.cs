/*
 * Makes random keys fade in, glow and fade out in small batches. At each cycle end, one to three
 * unused selected keys join Result at step 0. Every cycle end also moves each lit key one step,
 * taking it through fade in, two cycles at full colour, fade out and then off. Keys stay in Result
 * once off so they are not picked again, until every eligible key has finished and Result is
 * cleared. CalibrateTimePosition supplies TimePosition from frame counts in sync mode or from
 * wall-clock time otherwise.
 */
using ValriRex.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardTwilightEffectImpl : EffectImplBase
    {

        /// <summary>
        /// False until the first batch of keys is picked; while it is false, time is held at 0.
        /// </summary>
        private bool inited = false;
        readonly Random r = new Random();

        /// <summary>
        /// Cycle ends seen since Reset. Used to stop adding keys near the end of a synced run.
        /// </summary>
        private int syncedCycleCount;

        public KeyboardTwilightEffectImpl(KeyboardTwilightEffect item) : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardTwilightEffectImpl((KeyboardTwilightEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();

            this.TimePosition = 0;
            this.Result.Clear();
            this.inited = false;
            this.syncedCycleCount = 0;

            // Eight cycles. Spawning is allowed through cycle 4 in sync mode, which leaves the
            // last keys the four cycles they need to fade in, hold twice and fade out.
            this.CycleCount = 8;
        }

        private bool CalibrateTimePosition()
        {
            if (SyncMode && FramesPerCycle > 0)
            {
                // With one frame per cycle every frame ends a cycle, so TimePosition is always 1.
                if (FramesPerCycle == 1)
                {
                    TimePosition = 1;
                    return true;
                }

                int cycle = (int)(FrameCount % ReferFramesPerCycle);
                // Example: FramesPerCycle and ReferFramesPerCycle both 5 give 0, 0.25, 0.5, 0.75
                // and 1 for frames 0 to 4, then repeat.
                TimePosition = (float)cycle / (FramesPerCycle - 1);

                FrameCount++;

                return true;
            }

            if (Item != null)
            {
                long speed = Item.Speed;
                long ticksPasted = (DateTime.Now.Ticks - Timing) / TimeSpan.TicksPerMillisecond;
                FramesPerSpeed = Item.Speed / MIN_INTERVAL;
                // Capped so TimePosition never exceeds 1; e.g. Speed 1000 and 400 ms elapsed gives
                // 0.4.
                if (ticksPasted > speed)
                {
                    ticksPasted = speed;
                }
                TimePosition = (float)ticksPasted / speed;
                if (TimePosition >= 1f)
                {
                    TimePosition = 1f;
                    // Reaching 1 restarts the clock, so the next frame begins a new cycle near 0.
                    Timing = System.DateTime.Now.Ticks;
                }

                if (!inited)
                {
                    // Before the first batch the clock restarts on every call, so the first cycle
                    // starts when keys are first shown.
                    TimePosition = 0;
                    Timing = System.DateTime.Now.Ticks;
                }
            }

            return true;
        }

        public override bool RunEffect()
        {
            
            CalibrateTimePosition();
            DateTime now = DateTime.Now;

            List<LightingItem> items = new List<LightingItem>();
            var Lightings = Item.SelectedLightings.SafeClone();
            foreach (var item in Lightings)
            {
                if (Item.AllowSelection && !item.On)
                    continue;

                // Keys already in Result, whether lit or finished, are left out, so no key is
                // picked twice before Result is cleared.
                if (Result.FirstOrDefault(o => o.X == item.X && o.Y == item.Y) == null)
                    items.Add(item);
            }

            if (!inited)
            {
                inited = true;

                // Picks 1 to 3 keys, or fewer if fewer are free. Each pick is removed from items,
                // so a batch holds no duplicates.
                int count = r.Next(1, 4);
                for (int i = 0; i < Math.Min(count, items.Count); i++)
                {
                    int x = r.Next(0, items.Count - 1);
                    LightingItem li = items[x].Clone(true);
                    li.Step = 0;
                    items.RemoveAt(x);

                    if (Item.Color.IsRandom)
                        li.FromColor = Color.RandomColor();
                    else
                        li.FromColor = Item.Color.GetSolidColor();

                    li.Timestamp = now;
                    // Starts fully transparent black. The step-0 fade sets the real colour from
                    // the next frame's TimePosition.
                    li.Color = Color.FromRGB(0, 0, 0).ColorWithAlpha(0);

                    Result.Add(li);
                }
            }

            foreach (LightingItem lighting in Result)
            {
                if (!lighting.On)
                    continue;

                if (lighting.Step == 0)
                {
                    // Step 0 fades in with alpha equal to TimePosition. At exactly 1 the colour is
                    // left as it was, and the step advances below.
                    if (TimePosition < 1)
                    {
                        lighting.Color = lighting.FromColor.ColorWithAlpha(TimePosition);
                    }
                } 
                else if (lighting.Step == 3)
                {
                    lighting.Color = lighting.FromColor.ColorWithAlpha(1 - TimePosition);
                }
                else if (lighting.Step >= 4)
                {
                    // Keys at step 4 and above are switched off. With On false, later frames skip
                    // them, but they remain in Result.
                    lighting.On = false;
                }
                else
                {
                    lighting.Color = lighting.FromColor;
                }

                // Each cycle end advances every lit key one step: 0 fade in, 1 and 2 full colour,
                // 3 fade out, 4 off.
                if (TimePosition == 1)
                {
                    lighting.Step++;
                }
            }

            if (TimePosition == 1)
            {
                syncedCycleCount++;
                inited = true;
                // Outside sync mode, new keys are added at every cycle end. In sync mode they are
                // added only while syncedCycleCount is at most CycleCount − 4, e.g. cycles 1 to 4
                // of 8.
                if (!SyncMode || (SyncMode && syncedCycleCount <= CycleCount - 4))
                {
                    int count = r.Next(1, 4);
                    for (int i = 0; i < Math.Min(count, items.Count); i++)
                    {
                        int x = r.Next(0, items.Count - 1);
                        LightingItem li = items[x].Clone(true);
                        li.Step = 0;
                        items.RemoveAt(x);

                        if (Item.Color.IsRandom)
                            li.FromColor = Color.RandomColor();
                        else
                            li.FromColor = Item.Color.GetSolidColor();

                        li.Color = Color.FromRGB(0, 0, 0).ColorWithAlpha(0);
                        li.Timestamp = now;

                        // Added after the step loop, so new keys start at step 0 on the next
                        // frame.
                        Result.Add(li);
                    }
                }
            }

            items.Clear();

            // allOff stays true only if every eligible key has a Result entry and all those
            // entries are off. Any key not yet used keeps it false.
            bool allOff = true;
            foreach (var item in Lightings)
            {
                if (Item.AllowSelection && !item.On)
                    continue;

                LightingItem li = Result.FirstOrDefault(o => o.X == item.X && o.Y == item.Y);
                if (li != null)
                {
                    if (li.On)
                    {
                        allOff = false;
                    }
                }
                else
                    allOff = false;
            }

            if (allOff)
                Result.Clear();

            return true;
        }
    }
}
