/*
 * Drives the blink effect one frame at a time. Each RunEffect finds a time position inside a Speed
 * plus Delay period, lights the selected keys with row colors during the first Speed milliseconds,
 * and turns them off for the rest. The two row colors are held across frames and replaced when a
 * period completes, either with new random colors or with the current colors of rows 0 and 1 of
 * the selection. CalculateMaxFramesInCycle sizes the frame count to the same period, and Reset
 * uses that count when colors are random.
 */
using System;

namespace ValriRex.Effects.Microphone
{
    using Common;
    using Devices;

    public class MicrophoneBlinkEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Held color for lightings with Y == 0; _color2 is for Y == 1, and lightings in other rows
        /// keep their cloned color.
        /// </summary>
        Color _color1;
        Color _color2;

        public MicrophoneBlinkEffectImpl(EffectItemBase item)
            : base(item)
        {
            _color1 = item.Color.GetSolidColor();
            _color2 = item.Color.GetSolidColor();

            // Random mode replaces the solid color taken above with two independent random colors.
            if (item.Color.IsRandom)
            {
                _color1 = Color.RandomColor();
                _color2 = Color.RandomColor();
            }
        }

        public override EffectImplBase Clone()
        {
            throw new NotSupportedException();
        }

        public override void Reset()
        {
            base.Reset();

            if (Item.Color.IsRandom)
            {
                // Integer division on the count set by CalculateMaxFramesInCycle, which must be
                // nonzero here; for example, 60 frames per cycle gives 24.
                CycleCount = 1440/FramesPerCycle;
            }
        }

        public override bool RunEffect()
        {
            var item = (MicrophoneBlinkEffect)Item;

            if (item == null)
            {
                return false;
            }

            // Example: Speed 1000 and Delay 500 give a 1500 ms period and durationPosition 0.667,
            // so keys are lit for the first two thirds of it.
            var duration = item.Speed + item.Delay; // mSeconds
            var durationPosition = (float)item.Speed / duration;

            if (SyncMode)
            {
                base.RunEffect();
            }
            else
            {
                // Free-running timing: the whole milliseconds since Timing are clamped to the
                // period and become TimePosition in 0..1, and reaching 1 restarts the period by
                // resetting Timing.
                double timeout = (DateTime.Now.Ticks - Timing) / TimeSpan.TicksPerMillisecond; 

                FramesPerSpeed = Item.Speed / MIN_INTERVAL;

                if (timeout > duration)
                {
                    timeout = duration;
                }

                TimePosition = (float) timeout/duration;

                if (TimePosition >= 1)
                {
                    TimePosition = 1;
                    Timing = DateTime.Now.Ticks;
                }
            }

            var lightings = Item.SelectedLightings.SafeClone();

            Result.Clear();

            foreach (var l in lightings)
            {
                if (item.AllowSelection && !l.On)
                {
                    continue;
                }

                var result = l.Clone(true);

                // Lit phase: rows 0 and 1 take the held colors, and every other row keeps the
                // color cloned from the selection.
                if (TimePosition < durationPosition)
                {
                    if (result.Y == 0)
                    {
                        result.Color = _color1;
                    }

                    if (result.Y == 1)
                    {
                        result.Color = _color2;
                    }
                }
                else
                {
                    result.On = false; 
                }

                Result.Add(result);
            }

            // At the end of a period, colors are chosen for the next one. In non-random mode they
            // follow the selection's current row 0 and row 1 colors, with the last lighting in
            // each row winning.
            if (TimePosition >= 1)
            {
                if (item.Color.IsRandom)
                {
                    _color1 = Color.RandomColor();
                    _color2 = Color.RandomColor();
                }
                else
                {
                    foreach (var l in lightings)
                    {
                        if (l.Y == 0)
                        {
                            _color1 = l.Color;
                        }

                        if (l.Y == 1)
                        {
                            _color2 = l.Color;
                        }
                    } 
                }
            }

            return true;
        }

        protected override void CalculateMaxFramesInCycle()
        {
            var item = (MicrophoneBlinkEffect)Item;
            // Example: Speed 1000 plus Delay 500 is 1.5 s, which at 30 frames per second gives a
            // truncated FramesPerCycle of 45.
            var seconds = (item.Speed + item.Delay)/1000f;

            FramesPerCycle = (int)(FramesPerSecond*seconds);
        }
    }
}
