/*
 * Animates a warm glow. Each selected lighting is assigned one of the built-in gradient themes,
 * and its color follows that gradient as TimePosition moves from 0 to 1. The theme index is stored
 * per lighting position, so a lighting keeps the same gradient across frames and cycles. RunEffect
 * clears Result every frame and refills it through RunNormalState. Reset sets four cycles.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System.Collections.Generic;
using System.Linq;


namespace ValriRex.Effects.Composite
{
    class CompositeSunEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Four gradients whose stops start at position 0 and rise. The last stop of each wraps
        /// back to the first stop at position 1.
        /// </summary>
        private ColorItem[] _themeColors;
        private Color[] _reactiveColor;
        /// <summary>
        /// Maps a position key (X * 100 + Y) to a theme index. It lives for the life of this
        /// instance and is not cleared by Reset.
        /// </summary>
        Dictionary<int, int> _states;
        int _triggerState;

        public CompositeSunEffectImpl(EffectItemBase item) : base(item)
        {

            _reactiveColor = new Common.Color[2];
            _states = new Dictionary<int, int>();
            _themeColors = new ColorItem[4];
            _themeColors[0] = new ColorItem()
            {
                Type = ColorType.Gradiential

            }
            ;

            _themeColors[1] = new ColorItem()
            {
                Type = ColorType.Gradiential

            };

            _themeColors[2] = new ColorItem()
            {
                Type = ColorType.Gradiential

            };

            _themeColors[3] = new ColorItem()
            {
                Type = ColorType.Gradiential

            };

            _reactiveColor[0] = Common.Color.FromRGB(255, 0, 0);
            _reactiveColor[1] = Common.Color.FromRGB(255, 255, 255);

            // Removes whatever stops a new ColorItem may start with, so each theme holds exactly
            // the stops added below.
            foreach (ColorItem i in _themeColors)
            {
                i.ClearStops();
            }

            _themeColors[0].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 178, 0),
                Position = 0
            });

            _themeColors[0].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 97, 0),
                Position = 0.5f
            });

            _themeColors[1].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 178, 0),
                Position = 0
            });

            _themeColors[1].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 97, 0),
                Position = 0.25f
            });

            _themeColors[1].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 20, 0),
                Position = 0.5f
            });

            _themeColors[1].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 183, 0),
                Position = 0.75f
            });

            _themeColors[2].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 130, 0),
                Position = 0
            });

            _themeColors[2].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 153, 0),
                Position = 0.2f
            });

            _themeColors[2].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 161, 0),
                Position = 0.4f
            });

            _themeColors[2].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 168, 0),
                Position = 0.6f
            });

            _themeColors[2].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(255, 97, 0),
                Position = 0.8f
            });

            _themeColors[3].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(25, 10, 0),
                Position = 0
            });

            _themeColors[3].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(25, 16, 0),
                Position = 0.25f
            });

            _themeColors[3].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(25, 9, 0),
                Position = 0.5f
            });

            _themeColors[3].Add(new ColorStop()
            {
                Color = Common.Color.FromRGB(25, 10, 0),
                Position = 0.75f
            });


        }


        public override EffectImplBase Clone()
        {
            return new CompositeSunEffectImpl((CompositeSunEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();
            CycleCount = 4;
        }


        private void RunNormalState()
        {
            var random = new System.Random();

            foreach (var child in Item.SelectedLightings.SafeClone())
            {
                if (child.On || !Item.AllowSelection)
                {
                    // The key is unique only while Y stays between 0 and 99. For example, (1, 5)
                    // and (0, 105) both give 105.
                    int key = child.X * 100 + child.Y;
                    int colorIndex;
                    if (_states.ContainsKey(key))
                    {
                        colorIndex = _states[key];
                    }
                    else
                    {
                        // Picks an index from 0 to 2 once per position. Later frames reuse the
                        // stored choice.
                        colorIndex = random.Next(0, 3);
                        _states.Add(key, colorIndex);
                    }
                    var colorItem = _themeColors[colorIndex];
                    for (int i = 0; i < colorItem.Colors.Count; i++)
                    {
                        var position = colorItem.Colors[i];
                        ColorStop next;
                        float limit ;
                        // Each segment runs from stop i to the next stop. The last segment runs
                        // from the final stop back to stop 0 and ends at 1.
                        if (i + 1 < colorItem.Colors.Count)
                        {
                            next = colorItem.Colors[i + 1]; 
                            limit = next.Position;
                        }
                        else
                        {
                            next = colorItem.Colors[0];
                            limit = 1;
                        }

                        if (TimePosition >= position.Position && TimePosition <= limit)
                        {
                            // For theme 0 at TimePosition 0.75, the second segment applies: (0.75
                            // − 0.5) / (1 − 0.5) = 0.5, halfway from the 0.5 stop back to the
                            // first stop.
                            limit = (TimePosition - position.Position) / (limit - position.Position);
                            var item = child.Clone(true);
                            item.Color = Color.GetGradientColor(position.Color, next.Color, limit);
                            Result.Add(item);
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
            // Result is cleared before anything else, so every frame's output is built entirely by
            // RunNormalState.
            Result.Clear();
            base.RunEffect();

            RunNormalState();


            return true;
        }
    }
}
