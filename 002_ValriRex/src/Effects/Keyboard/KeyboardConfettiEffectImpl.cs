/*
 * Gives every chosen key its own random colour and blends each key from one random colour to the
 * next over every cycle. The first frame after Reset builds Result with a random start and end
 * colour per key, and each frame blends them by TimePosition. At a cycle's end the list is rebuilt
 * from the current selection: kept keys carry on from their last colour and newly selected keys
 * start fresh. In sync mode the run stops changing after four cycles, and the last cycle returns
 * each key to its first-cycle start colour.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardConfettiEffectImpl : EffectImplBase
    {
        /// <summary>
        /// When 0, the colour list is built on the next frame. In sync mode it also counts cycles,
        /// from 1 up to CycleCount.
        /// </summary>
        private int state;
        /// <summary>
        /// Snapshot of the first sync-mode cycle's start colours. It is filled only while empty and
        /// Reset does not clear it, so later runs return to the same colours.
        /// </summary>
        private List<LightingItem> _firstCycleItems = new List<LightingItem>();
        public KeyboardConfettiEffectImpl(KeyboardConfettiEffect item) : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardConfettiEffectImpl((KeyboardConfettiEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();
            state = 0;
            CycleCount = 4;
        }

        private bool RunSyncModeEffect()
        {
            var selectedLightings = Item.SelectedLightings.SafeClone();

            // Result is built from the selection only here; on later frames it persists and is
            // only recoloured or rebuilt at cycle ends.
            if (state == 0)
            {
                state = 1;
                Result.Clear();

                lock (selectedLightings)
                {
                    foreach (var child in selectedLightings)
                    {
                        // A key takes part unless AllowSelection is set and the key is switched
                        // off.
                        if (!Item.AllowSelection || child.On)
                        {
                            var item = child.Clone(true);

                            item.FromColor = Common.Color.RandomColor();
                            item.ToColor = Common.Color.RandomColor();
                            item.Color = item.FromColor;

                            Result.Add(item);
                        }
                    }
                }


                if (_firstCycleItems.Count == 0)
                {
                    foreach (var item in Result)
                    {
                        _firstCycleItems.Add(item.Clone());
                    }
                }
            }

            foreach (var item in Result)
            {
                // Blends each key from FromColor at TimePosition 0 to ToColor at TimePosition 1.
                item.Color = Common.Color.GetGradientColor(item.FromColor, item.ToColor, TimePosition);
            }

            // Cycle ends are handled only while state is below 4. States 1 to 3 choose new
            // targets, with state 3 aiming back at the first colours; after that, colours stay at
            // their last blend.
            if (this.TimePosition >= 1 && state < CycleCount)
            {
                var lastResult = new List<LightingItem>();
                lastResult.AddRange(Result);

                Result.Clear();

                lock (selectedLightings)
                {
                    foreach (var child in selectedLightings)
                    {
                        if (!Item.AllowSelection || child.On)
                        {
                            // Keys are matched to last cycle's items by LightingItem.Equals. Keys
                            // no longer selected drop out because only the current selection is
                            // walked.
                            var item = lastResult.FirstOrDefault(o => o.Equals(child));

                            if (item == null) //new point
                            {
                                var litem = child.Clone(true);

                                litem.FromColor = Common.Color.RandomColor();
                                litem.ToColor = Common.Color.RandomColor();
                                litem.Color = litem.FromColor;

                                Result.Add(litem);
                            }
                            else
                            {
                                // A kept key starts where it ended, so there is no jump between
                                // cycles.
                                item.FromColor = item.ToColor;
                                item.ToColor = Common.Color.RandomColor();
                                item.Color = item.FromColor;

                                // The last transition heads back to each key's first-cycle start
                                // colour, if it has one, so a repeat of the run joins up seamlessly.
                                if (state == 3)
                                {
                                    var fromFirst = _firstCycleItems.FirstOrDefault(o => o.Equals(child));

                                    if (fromFirst != null)
                                    {
                                        item.ToColor = fromFirst.FromColor;
                                    }
                                }

                                Result.Add(item);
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


            var selectedLightings = Item.SelectedLightings.SafeClone();

            if (state == 0)
            {
                Result.Clear();
                state = 1;

                lock (selectedLightings)
                {
                    foreach (var child in selectedLightings)
                    {
                        if (!Item.AllowSelection || child.On)
                        {
                            var item = child.Clone(true);

                            item.FromColor = Common.Color.RandomColor();
                            item.ToColor = Common.Color.RandomColor();
                            item.Color = item.FromColor;

                            Result.Add(item);
                        }
                    }
                }

            }

            foreach (var item in Result)
            {
                item.Color = Common.Color.GetGradientColor(item.FromColor, item.ToColor, TimePosition);
            }

            // Unlike sync mode, this path rebuilds at every cycle end with no limit and never
            // returns to the first-cycle colours.
            if (this.TimePosition >= 1)
            {
                var lastResult = new List<LightingItem>();
                lastResult.AddRange(Result);

                Result.Clear();

                lock (selectedLightings)
                {
                    foreach (var child in selectedLightings)
                    {
                        if (!Item.AllowSelection || child.On)
                        {
                            var item = lastResult.FirstOrDefault(o => o.Equals(child));

                            if (item == null) //new point
                            {
                                var litem = child.Clone(true);

                                litem.FromColor = Common.Color.RandomColor();
                                litem.ToColor = Common.Color.RandomColor();
                                litem.Color = litem.FromColor;

                                Result.Add(litem);
                            }
                            else
                            {
                                item.FromColor = item.ToColor;
                                item.ToColor = Common.Color.RandomColor();
                                item.Color = item.FromColor;

                                Result.Add(item);
                            }
                        }
                    }
                }
            }

            return true;
        }
    }
}
