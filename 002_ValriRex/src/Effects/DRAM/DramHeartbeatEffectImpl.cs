/*
 * Renders a heartbeat on DRAM lighting using its own clock rather than TimePosition: two flashes
 * of the solid colour with a dark step between them, then a dark pause. A four-step state machine
 * advances on elapsed wall-clock time. The flash steps are measured against Speed and the pause
 * against Delay.
 */
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Model;
using System;
using System.Collections.Generic;

namespace ValriRex.Effects.DRAM
{
    class DramHeartbeatEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Steps 0 and 2 are lit, steps 1 and 3 are dark, and step 3 is the pause.
        /// </summary>
        int state;
        /// <summary>
        /// Tick count when the current step began; zero until the first frame.
        /// </summary>
        long ticks;

        public DramHeartbeatEffectImpl(EffectItemBase item) : base(item)
        {

        }

        /// <summary>
        /// base.RunEffect is not called, so timing depends only on ticks.
        /// </summary>
        public override bool RunEffect()
        {
            DramHeartbeatEffect effect = (DramHeartbeatEffect)Item;

            Color color = effect.Color.GetSolidColor();

            double bright = (double)Settings.Instance.DramBrightness / 100d;

            if(bright > 1)
            {
                bright = 1;
            }

            long now = DateTime.Now.Ticks;

            if (ticks == 0)
            {
                ticks = now;
            }

            Result.Clear();

            List<LightingItem> copies = Item.Lightings.SafeClone();

            foreach(LightingItem item in copies)
            {
                LightingItem clone = item.Clone(true);

                if (state % 2 == 0)
                {
                    clone.Color = color.ColorWithAlpha(bright);
                }
                else
                {
                    clone.Color = Color.White(0);
                }

                Result.Add(clone);
            }

            if (state < 3)
            {
                // DateTime ticks are 100 ns, so dividing by 10000 gives milliseconds. With Speed
                // 150, each of steps 0, 1 and 2 lasts just over 150 ms.
                if((now - ticks) / 10000 > effect.Speed)
                {
                    // The next step is timed from a fresh clock read.
                    ticks = DateTime.Now.Ticks;
                    state++;
                }
            }
            else
            {
                // The pause lasts just over Delay milliseconds, then the cycle starts again at
                // step 0.
                if((now - ticks) / 10000 > effect.Delay)
                {
                    ticks = DateTime.Now.Ticks;
                    state = 0;
                }
            }

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new DramHeartbeatEffectImpl((DramHeartbeatEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
    }
}
