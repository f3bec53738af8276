/*
 * Drives the DRAM blink each frame. Every lighting of the effect gets either the effect's solid
 * colour scaled by the DRAM brightness setting or a dark colour, depending on a two-value phase.
 * The phase flips when the wall-clock time since the last flip passes Delay in the lit phase or
 * Speed in the dark phase.
 */
using ValriRex.Common;
using ValriRex.Model;
using System;

namespace ValriRex.Effects.DRAM
{
    public class DramBlinkEffectImpl : EffectImplBase
    {
        /// <summary>
        /// 0 for the lit phase, 1 for the dark phase.
        /// </summary>
        int state = 0;
        /// <summary>
        /// DateTime ticks at the last phase change; 0 means no frame has run yet.
        /// </summary>
        long ticks = 0;

        public DramBlinkEffectImpl(EffectItemBase item) : base(item)
        {
        }

        public override bool RunEffect()
        {
            DramBlinkEffect effect = (DramBlinkEffect)this.Item;
            Color color = effect.Color.GetSolidColor();

            // Brightness percent capped at 100%, e.g. 80 gives alpha 0.8 and 150 gives 1.
            double a = Settings.Instance.DramBrightness / 100d;
            if (a > 1)
                a = 1;

            // Holds raw DateTime ticks (100 ns units) despite its name. The elapsed time is
            // converted to milliseconds only in the comparison below.
            long milliseconds = DateTime.Now.Ticks;
            if (ticks == 0)
            {
                ticks = milliseconds;
            }

            Result.Clear();
            foreach (LightingItem li in effect.Lightings.SafeClone())
            {
                LightingItem nli = li.Clone(true);
                if (state % 2 == 0)
                {
                    nli.Color = color.ColorWithAlpha(a);
                }
                else
                {
                    nli.Color = Color.White(0);
                }
                Result.Add(nli);
            }

            // Example with the defaults: lit until more than 2000 ms have passed, then dark for
            // more than 1000 ms, then lit again.
            long intervalMilliseconds = state == 0 ? effect.Delay : effect.Speed;

            if ((milliseconds - ticks) / TimeSpan.TicksPerMillisecond > intervalMilliseconds)
            {
                ticks = DateTime.Now.Ticks;
                state++;
                if (state > 1)
                {
                    state = 0;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramBlinkEffectImpl((DramBlinkEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
