/*
 * Animates a warm gradient on each selected keyboard key. Each key position gets a random gradient
 * the first time it is seen, and this choice is remembered in a dictionary so it stays the same
 * across frames. Every frame, the key's colour is read from its gradient at the current
 * TimePosition, blending between neighbouring stops and from the last stop back to the first.
 * RunEffect clears the output, lets the base class run, then fills Result from the selected
 * lightings.
 */
using ValriRex.Common;
using System.Collections.Generic;

namespace ValriRex.Effects.Keyboard
{
    internal class KeyboardSunEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Four orange-to-red gradients, each a list of stops with positions from 0 up to below 1.
        /// </summary>
        private ColorItem[] _themeColors;
        private Color[] _reactiveColor;
        /// <summary>
        /// Maps a key's X*100+Y to the index of its gradient, so a key keeps one gradient for the
        /// life of this instance.
        /// </summary>
        private Dictionary<int, int> _states;

        private int _triggerState;

        public KeyboardSunEffectImpl(EffectItemBase item) : base(item)
        {
            this._reactiveColor = new Color[2];
            this._states = new Dictionary<int, int>();

            this._themeColors = new ColorItem[4];

            this._themeColors[0] = new ColorItem { Type = ColorType.Gradiential };
            this._themeColors[1] = new ColorItem { Type = ColorType.Gradiential };
            this._themeColors[2] = new ColorItem { Type = ColorType.Gradiential };
            this._themeColors[3] = new ColorItem { Type = ColorType.Gradiential };

            this._reactiveColor[0] = Color.FromRGB(0xFF, 0x00, 0x00);
            this._reactiveColor[1] = Color.FromRGB(0xFF, 0xFF, 0xFF);


            foreach (var item2 in _themeColors)
            {
                item2.ClearStops();
            }

            this._themeColors[0].Add(new ColorStop { Color = Color.FromRGB(255, 178,   0), Position = 0.0f });
            this._themeColors[0].Add(new ColorStop { Color = Color.FromRGB(255,  97,   0), Position = 0.5f });

            this._themeColors[1].Add(new ColorStop { Color = Color.FromRGB(255, 178,   0), Position = 0.00f });
            this._themeColors[1].Add(new ColorStop { Color = Color.FromRGB(255,  97,   0), Position = 0.25f });
            this._themeColors[1].Add(new ColorStop { Color = Color.FromRGB(255,  20,   0), Position = 0.50f });
            this._themeColors[1].Add(new ColorStop { Color = Color.FromRGB(255, 183,   0), Position = 0.75f });

            this._themeColors[2].Add(new ColorStop { Color = Color.FromRGB(255, 130,   0), Position = 0.0f });
            this._themeColors[2].Add(new ColorStop { Color = Color.FromRGB(255, 153,   0), Position = 0.2f });
            this._themeColors[2].Add(new ColorStop { Color = Color.FromRGB(255, 161,   0), Position = 0.4f });
            this._themeColors[2].Add(new ColorStop { Color = Color.FromRGB(255, 168,   0), Position = 0.6f });
            this._themeColors[2].Add(new ColorStop { Color = Color.FromRGB(255,  97,   0), Position = 0.8f });

            this._themeColors[3].Add(new ColorStop { Color = Color.FromRGB(25, 10,   0), Position = 0.0f });
            this._themeColors[3].Add(new ColorStop { Color = Color.FromRGB(25, 16,   0), Position = 0.25f });
            this._themeColors[3].Add(new ColorStop { Color = Color.FromRGB(25,  9,   0), Position = 0.5f });
            this._themeColors[3].Add(new ColorStop { Color = Color.FromRGB(25,  10,   0), Position = 0.75f });
        }
        public override EffectImplBase Clone()
        {
            // Clones the settings item as well. The new instance starts with an empty _states, so
            // its keys draw fresh gradients.
            return new KeyboardSunEffectImpl((KeyboardSunEffect)Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }
        public override void Reset()
        {
            base.Reset();

            // Set after base.Reset so the base value does not replace it.
            this.CycleCount = 4;
        }

        private void RunNormalState()
        {
            // A new Random on each call. Its values only matter for keys not yet in _states.
            System.Random r = new System.Random();
            ColorItem colorItem = null;
            
            foreach (LightingItem l in Item.SelectedLightings.SafeClone())
            {
                if (!Item.AllowSelection || l.On) {
                    // Key is X*100+Y, e.g. X=3, Y=2 gives 302; keys stay distinct while Y stays
                    // below 100.
                    int state = l.X * 100 + l.Y;
                    int colorState = 0;
                    if (_states.ContainsKey(state)) {
                      colorState = _states[state];
                    } else {
                       // Draws 0, 1 or 2 and stores it, so later frames reuse the same gradient
                       // for this key.
                       colorState = r.Next(0, 3);
                       _states.Add(state, colorState);
                    }
                    colorItem = _themeColors[colorState];
                    for (int i = 0; i < colorItem.Colors.Count; i++)
                    {
                        ColorStop cs = colorItem.Colors[i];
                        ColorStop cs1;
                        float p1;

                        // Each stop spans up to the next stop. The last stop spans to 1.0 and
                        // blends back to stop 0, so the gradient wraps around.
                        if (i + 1 < colorItem.Colors.Count)
                        {
                            cs1 = colorItem.Colors[i + 1];
                            p1 = cs1.Position;
                        }
                        else
                        {
                            cs1 = colorItem.Colors[0];
                            p1 = 1.0f;
                        }

                        // Example with the first gradient and TimePosition 0.75: stop 0 spans
                        // 0–0.5 and misses. Stop 1 spans 0.5–1.0, giving a fraction of
                        // (0.75−0.5)/0.5 = 0.5 between (255,97,0) and (255,178,0).
                        if (TimePosition >= cs.Position && TimePosition <= p1)
                        {
                            // p1 is reused here as the fraction through the segment, running from
                            // 0 at the segment start to 1 at its end.
                            p1 = (TimePosition - cs.Position) / (p1 - cs.Position);

                            LightingItem li = l.Clone(true);

                            li.Color = Color.GetGradientColor(cs.Color, cs1.Color, p1);
                            Result.Add(li);
                        }
                    }
                }
            }
           
        }

        private void RunTriggerState()
        {
        }

        public override bool RunEffect()
        {
            Result.Clear();

            // Result is cleared before base.RunEffect and refilled after it, so each frame emits
            // only this frame's keys.
            base.RunEffect();
            RunNormalState();

            return true;
        }
    }
}
