/*
 * Animates a flame that climbs from a pressed key and fades behind it. The first frame checks the
 * trigger key, fixes one solid colour and lights that key. After that a tick fires every Speed/50
 * ms: it advances _lastLevel to pick the next keys from a fixed pattern of offsets, while _state
 * counts down from the trigger row. On boards with a top bar, once _state reaches 1 the flame
 * turns into a spread along row 1 in both directions. Each lit key fades on its own clock, and the
 * trigger ends when TimePosition reaches 1.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Effects;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardBlazeEffectImpl : KeyboardTriggerEffectImplBase
    {
        /// <summary>
        /// Row counter. It is -1 until setup, then set to TriggerY and lowered once per tick except
        /// on tick 3; once it is below 0, ticks add no more keys.
        /// </summary>
        private int _state = -1;
        private int _lastLevel;
        /// <summary>
        /// How far the top-bar spread has moved from column TriggerX - 1. It is reset to 0 when the
        /// climb reaches row 1 and then raised by one per tick.
        /// </summary>
        private int _topbarCounter;
        private bool _inited;
        DateTime _newStateTs;
        private int _stateInterval;

        /// <summary>
        /// Every key lit so far, each a clone carrying the time it was lit. Keys are never removed,
        /// only switched off once they have faded.
        /// </summary>
        private List<LightingItem> _items;

        /// <summary>
        /// Per-instance copy of the effect's colour, cut down on the first frame to one solid stop
        /// that holds the flame colour.
        /// </summary>
        public ColorItem Color { get; set; }

        public KeyboardBlazeEffectImpl(KeyboardBlazeEffect item) : base(item)
        {
            _items = new List<LightingItem>();
            Color = new ColorItem(item.Color);
            
        }

        public override bool RunEffect()
        {
            if (!base.RunEffect()) return false;
            
            Result.Clear();

            var hasTopBar = DeviceModel == SelviTecDeviceModel.KeyboardAlloyElite 
                || DeviceModel == SelviTecDeviceModel.KeyboardAlloyElite_II;

            var effect = ((KeyboardBlazeEffect)Item);

            if (!_inited)
            {
                _inited = true;

                if (TriggerX < 0 || TriggerY < 0)
                {
                    TriggerState = TriggerState.Triggered;
                    return false;
                }

                // trigger is Y

                _state = TriggerY;
                _lastLevel = 0;

                LightingItem lcItem = null;

                lock (effect.SelectedLightings)
                {
                    lcItem = effect.SelectedLightings.FirstOrDefault(o => o.X == TriggerX && o.Y == TriggerY);
                }

                
                // The trigger key must be among the selected lightings, and switched on when
                // AllowSelection is set; otherwise the effect ends without drawing.
                if (lcItem == null || (effect.AllowSelection && lcItem.On == false))
                {
                    TriggerState = TriggerState.Triggered;
                    return false;
                }


                if(Color.Type != ColorType.Solid)
                {
                    Color.Type = ColorType.Solid;
                }

                if(Color.Colors.Count != 1)
                {
                    Color.ClearStops();
                    Color.Add(new ColorStop() { Color = lcItem.Color });
                }

                // Item.Color is the effect's own colour, not the copy. When it is random, each
                // trigger gets a fresh random flame colour; otherwise the flame takes the pressed
                // key's colour.
                if (Item.Color.IsRandom)
                {
                    Color.Colors[0].Color = Common.Color.RandomColor();
                }
                else
                {
                    Color.Colors[0].Color = lcItem.Color;
                }

                var item = lcItem.Clone(true);
                item.Timestamp = DateTime.Now;
                _items.Add(item);

                // This is integer division: Speed 1000 gives a tick every 20 ms, and any Speed
                // below 50 gives 0, so a tick fires on every frame.
                _stateInterval = Item.Speed / 50;
                _newStateTs = DateTime.Now;

            }

            if(DateTime.Now.Subtract(_newStateTs).TotalMilliseconds >= _stateInterval)
            {
                _lastLevel++;
                _newStateTs = DateTime.Now;

                // Candidates come from Item.Lightings rather than SelectedLightings, so flame keys
                // need not be selected.
                var selectedLightings = Item.Lightings.SafeClone();

                IEnumerable<LightingItem> newItems = null;

                // Once the climb has reached row 1 on a top-bar board, each tick lights the two
                // row-1 keys _topbarCounter columns either side of TriggerX - 1. For example,
                // counter 2 with TriggerX 6 lights X 3 and X 7.
                if (_state == 1 & hasTopBar)
                {
                    _topbarCounter++;

                    newItems = selectedLightings.Where(
                                o => (o.X == TriggerX - 1 - _topbarCounter &&
                                        o.Y == 1) ||
                                    (o.X == TriggerX - 1 + _topbarCounter &&
                                        o.Y == 1));
                }
                else if (_state >= 0)
                {

                    // Each case is one step of a fixed flame shape, given as X offsets from
                    // TriggerX at smaller Y than the trigger. Cases 1 to 6 skip row 1 on top-bar
                    // boards, case 7 does not, and ticks past 7 add nothing.
                    switch (_lastLevel)
                    {
                        case 1:
                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX - 1 &&
                                            o.Y == (TriggerY - 1) ||
                                        o.X == TriggerX - 2 &&
                                            o.Y == (TriggerY - 2))
                                        && (!hasTopBar || o.Y != 1));

                            break;
                        case 2:

                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX &&
                                            o.Y == (TriggerY - 1) ||
                                        o.X == (TriggerX + 1) &&
                                            o.Y == (TriggerY - 1) ||
                                        o.X == (TriggerX + 1) &&
                                            o.Y == (TriggerY - 2) ||
                                        o.X == (TriggerX + 2) &&
                                            o.Y == (TriggerY - 3))
                                        && (!hasTopBar || o.Y != 1));

                            break;
                        case 3:
                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX &&
                                            o.Y == (TriggerY - 2) ||
                                        o.X == (TriggerX + 1) &&
                                            o.Y == (TriggerY - 3) ||
                                        o.X == (TriggerX + 1) &&
                                            o.Y == (TriggerY - 4))
                                        && (!hasTopBar || o.Y != 1));

                            break;

                        case 4:
                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX &&
                                            o.Y == (TriggerY - 3) ||
                                        o.X == (TriggerX - 1) &&
                                            o.Y == (TriggerY - 3) ||
                                        o.X == (TriggerX - 2) &&
                                            o.Y == (TriggerY - 4))
                                        && (!hasTopBar || o.Y != 1));
                            break;

                        case 5:
                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX &&
                                            o.Y == (TriggerY - 4))
                                        && (!hasTopBar || o.Y != 1));

                            break;

                        case 6:
                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX - 1 &&
                                            o.Y == (TriggerY - 5))
                                        && (!hasTopBar || o.Y != 1));

                            break;

                        case 7:
                            newItems = selectedLightings.Where(
                                    o => (o.X == TriggerX - 1 &&
                                            o.Y == (TriggerY - 6)));
                            break;

                    }

                    // The net result is that _state stays the same on tick 3 and drops by one on
                    // every other tick. With TriggerY 5 it reads 4, 3, 3, 2, 1 after ticks 1 to 5.
                    if (_lastLevel == 3)
                        _state++;
                    _state--;


                    // When the count reaches 1 on a top-bar board, this tick's pattern keys are
                    // replaced by the single row-1 key at TriggerX - 1, and the spread grows from
                    // there on the following ticks.
                    if (hasTopBar && _state == 1)
                    {
                        newItems = selectedLightings.Where(
                                o => (o.X == TriggerX - 1 &&
                                        o.Y == 1));
                        _topbarCounter = 0;
                    }
                }

                if (newItems != null)
                {
                    foreach (var item in newItems)
                    {
                        var litem = item.Clone(true);
                        litem.Timestamp = DateTime.Now;

                        _items.Add(litem);
                    }
                }
            }

            foreach (var item in _items)
            {
                // Fraction of the fade used up, so a key fades over Speed / 2 ms. With Speed 1000,
                // a key lit 250 ms ago gets 250 / 1000 * 2 = 0.5 and is drawn at alpha 0.5.
                var percentage = DateTime.Now.Subtract(item.Timestamp).TotalMilliseconds / (Item.Speed) * 2;

                if (percentage > 1f)
                {
                    item.On = false;
                    continue;
                }


                item.On = true;
                item.Color = Color.GetSolidColor().ColorWithAlpha(1 - percentage);
            }

            if (TimePosition >= 1)
            {
                TriggerState = TriggerState.Triggered;
            }


            Result.AddRange(_items);
            return true;
        }
        /// <summary>
        /// Builds a new instance from a copy of the effect item and carries over only DeviceModel,
        /// so the clone starts with no lit keys and no setup done.
        /// </summary>
        public override EffectImplBase Clone()
        {
            return new KeyboardBlazeEffectImpl((KeyboardBlazeEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };

        }
    }
}
