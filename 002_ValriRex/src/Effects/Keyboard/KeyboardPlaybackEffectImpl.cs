/*
 * Loops through a recorded list of key frames, putting one frame into Result on each timed step
 * and wrapping back to the first after the last.
 */
using System;

using ValriRex.Common;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardPlaybackEffectImpl: EffectImplBase
    {
        private int _step;

        public KeyboardPlaybackEffectImpl(KeyboardPlaybackEffect item) : base(item)
        {
            item.Speed = item.FrameInterval;
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardPlaybackEffectImpl((KeyboardPlaybackEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect()) return false;
            var effect = Item as KeyboardPlaybackEffect;
            // Between timed steps the previous frame stays in Result.
            if (TimePosition >= 1.0)
            {

                Result.Clear();
                Result.AddRange(effect.Frames[_step]);

                _step++;

                // _step wraps to 0 after the last frame, so playback repeats indefinitely.
                if (_step >= effect.Frames.Count)
                {
                    _step = 0;
                }
            }
            return true;
        }
    }
}
