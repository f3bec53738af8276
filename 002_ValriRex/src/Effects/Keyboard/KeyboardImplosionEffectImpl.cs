/*
 * Plays a one-shot implosion when a key is triggered. A ring of light starts at the larger
 * horizontal distance from the trigger key to a keyboard edge and shrinks toward the key; each key
 * flashes as the ring crosses it and then fades. The first run (_state 0) checks the trigger key,
 * fixes one solid colour and copies every lighting into _items with a full fade counter. Every run
 * then fades lit keys, lights the ring and shrinks its radius on a timer. TriggerState becomes
 * Triggered once no key is left lit, or at once when the trigger key is missing or off.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardImplosionEffectImpl : KeyboardTriggerEffectImplBase
    {
        /// <summary>
        /// _state 0 means setup is still due; _radius is the current ring distance; _count counts
        /// frames toward the next shrink.
        /// </summary>
        private int _state;
        private int _radius;
        private int _count;

        private List<LightingItem> _items;

        public KeyboardImplosionEffectImpl(KeyboardImplosionEffect item) : base(item)
        {
            _items = new List<LightingItem>();
            Color = new ColorItem(item.Color);
        }

        public ColorItem Color { get; set; }

        public override bool RunEffect()
        {
            if (!base.RunEffect())
                return false;

            Result.Clear();

            var effect = (KeyboardImplosionEffect) Item;
            int step = effect.DefaultInterval / MIN_INTERVAL;
            // Number of frames a key takes to fade out, built from the configured interval and
            // FramesPerSpeed, with integer division for step and for 500 / MIN_INTERVAL.
            int stepFrame = (int) (FramesPerSpeed / (float) step * (500 / MIN_INTERVAL));

            if (_state == 0)
            {
                var lightings = Item.Lightings.SafeClone();

                if (TriggerX < 0 || TriggerY < 0)
                {
                    // SKip this effect and move on to the next.
                    TriggerState = TriggerState.Triggered;
                    return false;
                }

                _state = 1;

                // Get the highlight key for the pulse
                LightingItem selectedLight = null;
                lock (Item.SelectedLightings)
                {
                    selectedLight = Item.SelectedLightings.FirstOrDefault(o => o.X == TriggerX && o.Y == TriggerY);
                }

                // A missing trigger key, or an off one when selection is allowed, ends the effect
                // without drawing.
                if (selectedLight == null || (effect.AllowSelection && !selectedLight.On))
                {
                    TriggerState = TriggerState.Triggered;
                    return false;
                }

                // Set the color of the highlight key
                if (Color.Type != ColorType.Solid)
                {
                    // The effect draws one solid colour, so the ColorItem is forced to Solid with
                    // a single stop.
                    Color.Type = ColorType.Solid;
                }

                if (Color.Colors.Count != 1)
                {
                    Color.ClearStops();
                    Color.Add(new ColorStop() {Color = selectedLight.Color});
                }

                if (Item.Color.IsRandom)
                    Color.Colors[0].Color = Common.Color.RandomColor();
                else
                    Color.Colors[0].Color = selectedLight.Color;

                // Step is set on the snapshot before cloning so that each copy starts with a full
                // fade count.
                foreach (var lighting in lightings)
                {
                    lighting.Step = stepFrame;
                    _items.Add(lighting.Clone(false));
                }

                var maxX = lightings.Max(o => o.X);
                // The starting radius is the larger horizontal distance to column 0 or to the last
                // column; example: trigger X 3 and max X 20 give 17.
                _radius = Math.Max(TriggerX, maxX - TriggerX);
            }

            // Fade pass: brightness follows Step / stepFrame, so a key goes from full to clear
            // over stepFrame frames and turns off once Step drops below zero.
            foreach (var lighting in _items)
            {
                if (lighting.On)
                {
                    if (lighting.Step < 0)
                    {
                        lighting.On = false;
                        continue;
                    }

                    lighting.Color = Color.Colors[0].Color.ColorWithAlpha((double) lighting.Step / stepFrame);
                    lighting.Step--;
                }
            }

            // Ring pass: keys whose truncated straight-line distance from the trigger equals the
            // radius light at full colour. This runs after the fade, so they stay bright while the
            // radius holds.
            foreach (var lighting in _items)
            {
                double deltaX = lighting.X - TriggerX;
                double deltaY = lighting.Y - TriggerY;

                var distance = (int) Math.Sqrt(deltaX * deltaX + deltaY * deltaY);
                if (distance == _radius)
                {
                    lighting.Color = Color.Colors[0].Color;
                    lighting.On = true;
                }
            }

            _count++;

            // The ring moves one unit inward every stepFrame * 0.1 frames, e.g. every 5 frames
            // when stepFrame is 50.
            if (_count >= stepFrame * 0.1)
            {
                _radius--;
                _count = 0;
            }

            // Once the radius is below every distance, no key relights, so the effect ends when
            // the last key finishes fading.
            bool finish = true;
            foreach (var item in _items)
            {
                if (item.On)
                {
                    finish = false;
                    break;
                }
            }

            Result.AddRange(_items);

            if (finish)
                TriggerState = TriggerState.Triggered;

            return true;
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardImplosionEffectImpl((KeyboardImplosionEffect) Item.Clone()) {DeviceModel = DeviceModel};
        }
    }
}
