/*
 * Animates keys dropping one at a time from row 0 down to a target row, where they pile up into a
 * widening stack around column 7, like sand in an hourglass. Reset snapshots the layout, takes the
 * largest Y as the bottom layer and asks StartFromNewLayer for the first target row and side. On
 * each timed step RunEffect moves the falling dot down one row and picks a free key left or right
 * of centre. When the dot reaches the target row, the key joins _items, StartFromNewLayer picks
 * the next row, direction and colour, and the dot restarts at row 0. When no row can take more
 * keys, needReset makes the next step start over.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ValriRex.Common;
using Color = ValriRex.Common.Color;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardHourglassEffectImpl : EffectImplBase
    {
        /// <summary>
        /// Keys that have landed and stay lit; every frame's Result ends with all of them.
        /// </summary>
        private List<LightingItem> _items;
        /// <summary>
        /// Snapshot of the selected keys, refreshed on each step or by Reset; falling keys are only
        /// picked from it.
        /// </summary>
        private List<LightingItem> _selectedLightings;

        private int level;          //当前需要填充到哪一层的index
        private int maxLevel;       //最大级别   Y轴
        private int startLevel;     //新的开始级别

        /// <summary>
        /// Set by StartFromNewLayer when no row is left to fill; the next step then runs Reset and
        /// clears the pile.
        /// </summary>
        private bool needReset;

        /// <summary>
        /// -1 picks the free key nearest to column 7 on its left (X at most 7); +1 picks the first
        /// free key right of column 7.
        /// </summary>
        private int direction = -1;
        /// <summary>
        /// Only Y is read: it grows by one row per step and goes back to 0 after a key lands.
        /// </summary>
        private Point dot;

        /// <summary>
        /// Column the pile grows out from, and the apex of the triangular window from
        /// GetBoundaryOfLayer.
        /// </summary>
        private const int CENTER_X = 7;
        private const int MAX_RIGHT = 13;

        private Color _color;

        public KeyboardHourglassEffectImpl(KeyboardHourglassEffect item) : base(item)
        {
            // _items must exist before Reset, which clears it.
            _items = new List<LightingItem>();

            Reset();
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardHourglassEffectImpl((KeyboardHourglassEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        /// <summary>
        /// Starts over: empties the pile, puts the dot on row 0 heading left and picks the first
        /// target row. With no lightings, level and maxLevel keep their old values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            needReset = false;

            _items.Clear();

            dot.X = CENTER_X;
            dot.Y = 0;
            direction = -1;

            var allLightings = Item.Lightings.SafeClone();
            _selectedLightings = Item.SelectedLightings.SafeClone();
            if (allLightings.Count > 0)
            {
                // Rows grow downward, so the largest Y is the bottom layer where the pile starts.
                level = allLightings.Max(o => o.Y);
                maxLevel = level;

                // With an empty pile the first scan stops at the bottom row, so the fallback picks
                // the lowest row that is not full, heading left.
                startLevel = StartFromNewLayer();

                level = startLevel;
            }
        }

        /// <summary>
        /// Measures the stacked span on a row, widened over columns that have no key. left and
        /// right become the columns just inside the nearest existing keys beyond the stacked min
        /// and max X, and the count is right - left + 1. Example: stacked X 6 and 7 with row keys
        /// at 3, 6, 7 and 9 gives left 4, right 8 and count 5. With nothing stacked it returns 0
        /// and left = right = 0.
        /// </summary>
        private int GetLayerStackCount(int layer, out int left, out int right)
        {
            left = 0;
            right = 0;
            int count = 0;
            var xs = _items.Where(o => o.Y == layer).Select(o => o.X);
            count = xs.Count();
            if (count == 0) return count;

            int minX = xs.Min();
            int maxX = _items.Where(o => o.Y == layer).Select(o => o.X).Max();
            var leftXs = Item.Lightings.Where(o => o.Y == layer && o.X < minX).Select(o => o.X).ToList();
            var rightXs = Item.Lightings.Where(o => o.Y == layer && o.X > maxX).Select(o => o.X).ToList();
            // With no key beyond the pile on a side, that side ends at the pile's own edge.
            int leftEdge = leftXs.Count() == 0 ? minX - 1 : leftXs.Max();
            int rightEdge = rightXs.Count() == 0 ? maxX + 1 : rightXs.Min();
            left = leftEdge + 1;
            right = rightEdge - 1;

            return rightEdge - leftEdge - 1;
        }

        /// <summary>
        /// A row counts as full when it has no selected keys, or as many stacked keys as selected
        /// ones. Otherwise it is full when every usable selected key inside the window from
        /// GetBoundaryOfLayer is stacked. Keys outside the window never block it, nor do off keys
        /// when selection is allowed.
        /// </summary>
        private bool LayerIsFull(int layer)
        {
            int left, right;
            GetBoundaryOfLayer(layer, out left, out right);

            var selectedItems = _selectedLightings.Where(o => o.Y == layer);
            var items = _items.Where(o => o.Y == layer);

            int selectedCount = selectedItems.Count();
            int layerCount = items.Count();
            if (selectedCount == 0 || selectedCount == layerCount)
                return true;

            foreach (var item in selectedItems)
            {
                if (Item.AllowSelection && !item.On) continue;
                if (item.X >= left && item.X <= right)
                {
                    var li = items.FirstOrDefault(o => o.X == item.X && o.Y == item.Y);
                    if (li == null)
                        return false;
                }

            }

            return true;
        }

        /// <summary>
        /// Balanced means the stacked span reaches about equally far on both sides of column 7,
        /// with the two distances differing by at most one. Example: span 5..9 gives 2 and 2 and is
        /// balanced; span 4..8 gives 3 and 1 and is not. An empty row is never balanced.
        /// </summary>
        private bool LayerIsBalanced(int layer)
        {
            int left, right;
            int count = GetLayerStackCount(layer, out left, out right);
            if (count == 0) return false;

            left = Math.Abs(7 - left);
            right = Math.Abs(7 - right);
            return Math.Abs(left - right) <= 1;
        }

        /// <summary>
        /// Scans rows above the given one (smaller Y) up to row 0 for the first that is not full.
        /// It stores that row in newLevel with its span and returns its stack count, or -1 when
        /// every row above is full.
        /// </summary>
        private int GetTopAvailableLevelStack(int layer, ref int newLevel, ref int minIndex, ref int maxIndex)
        {
            for (int i = layer - 1; i >= 0; i--)
            {
                if (!LayerIsFull(i))
                {
                    newLevel = i;
                    return GetLayerStackCount(i, out minIndex, out maxIndex);
                }
            }
            return -1;
        }

        /// <summary>
        /// Same search downward, from the next row through maxLevel.
        /// </summary>
        private int GetBottomAvailableLevelStack(int layer, ref int newLevel, ref int minIndex, ref int maxIndex)
        {
            for (int i = layer + 1; i <= maxLevel; i++)
            {
                if (!LayerIsFull(i))
                {
                    newLevel = i;
                    return GetLayerStackCount(i, out minIndex, out maxIndex);
                }
            }
            return -1;
        }

        /// <summary>
        /// Triangular window that widens from column 7 alone at row 0 to columns 0..13 at maxLevel,
        /// with each side truncated. Example: maxLevel 5 and layer 2 give 7 - (int)2.8 = 5 and 7 +
        /// (int)2.4 = 9.
        /// </summary>
        private void GetBoundaryOfLayer(int layer, out int left, out int right)
        {
            double le = (double)CENTER_X / (double)maxLevel * layer;
            double ri = 6.0 / (double)maxLevel * layer;
            left = CENTER_X - (int)le;
            right = CENTER_X + (int)ri;
        }

        /// <summary>
        /// Returns the index in lights (sorted by X) of the key that should fall on the given side,
        /// skipping stacked keys and, when selection is allowed, off keys. Leftward it keeps the
        /// unstacked key closest to column 7 among X at most 7; rightward it takes the first
        /// unstacked key with X above 7. Returns -1 when that side has none.
        /// </summary>
        private int PreSelectStackItem(List<LightingItem> lights, int direction)
        {
            int index = -1;
            int distance = 999;
            for (int i = 0; i < lights.Count; i++)
            {
                var l = lights[i];
                if (Item.AllowSelection && !l.On) continue;
                if (direction < 0 && l.X > CENTER_X) break;
                if (direction > 0 && l.X <= CENTER_X) continue;
                if (_items.FirstOrDefault(o => o.X == l.X && o.Y == l.Y) != null)
                    continue;
                if (direction < 0)
                {
                    if (CENTER_X - l.X < distance)
                    {
                        distance = CENTER_X - l.X;
                        index = i;
                    }
                }
                else if (direction > 0)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }
        /// <summary>
        /// 0,0 is the empty marker from GetLayerStackCount, so it maps to width 0.
        /// </summary>
        private int CalculateItemCount(int left, int right)
        {
            if (left == 0 && right == 0) return 0;
            return right - left + 1;
        }

        /// <summary>
        /// Chooses the next target row and the side the next key comes from, scanning from the
        /// bottom row up. A balanced row is passed over when it is full, is the bottom row, or
        /// already reaches its window or lies within one column of row i+1 on both sides. An empty
        /// row is chosen heading left only when row i+1 is wider than one column; otherwise the
        /// scan stops. A lopsided row grows on its shorter side unless that side has reached the
        /// window. The method also sets the colour for this row's keys.
        /// </summary>
        private int StartFromNewLayer()
        {
            int left, right, itemCount;
            int layerLeft, layerRight;
            int aboveLeft, aboveRight;
            int[][] bounds = new int[maxLevel + 1][];
            int newlevel = -1;

            // Spans are cached once per call because _items does not change during the scan.
            for (int i = 0; i <= maxLevel; i++)
            {
                bounds[i] = new int[2];
                GetLayerStackCount(i, out bounds[i][0], out bounds[i][1]);
            }

            for (int i = maxLevel; i > 0; i--)
            {
                GetBoundaryOfLayer(i, out layerLeft, out layerRight);
                left = bounds[i][0];
                right = bounds[i][1];
                //先判断这层有没有平衡
                if (LayerIsBalanced(i))
                {
                    if (LayerIsFull(i) || i >= maxLevel) continue;
                    aboveLeft = bounds[i + 1][0];
                    aboveRight = bounds[i + 1][1];
                    // Row i+1 sits lower on the keyboard, so a balanced row that reaches its
                    // window or lies within one column of that row on each side needs no key.
                    if ((left <= layerLeft || left - aboveLeft <= 1) && (right >= layerRight || aboveRight - right <= 1))
                        continue;
                }
                //从未使用的方块上开始
                itemCount = CalculateItemCount(left, right);
                // An empty bottom row, or one above a row at most one column wide, ends the scan
                // and leaves the choice to the fallback below.
                if (itemCount == 0)
                {
                    if (i >= maxLevel || CalculateItemCount(bounds[i + 1][0], bounds[i + 1][1]) <= 1)
                        break;
                    direction = -1;
                    newlevel = i;
                    break;
                }
                //如果这层不是被完全填满
                if (CENTER_X - left > right - CENTER_X)
                {
                    if (right >= layerRight) continue;
                    direction = 1;
                    newlevel = i;
                    break;
                }
                else
                {
                    if (left > layerLeft)
                    {
                        direction = -1;
                        newlevel = i;
                        break;
                    }
                }
            }

            // Fallback: take the lowest row that is not full. Head left when it is empty or its
            // right end is at the window, right when its left end is at the window, and otherwise
            // toward the shorter side.
            if (newlevel < 0)
            {
                for (int i = maxLevel; i >= 0; i--)
                {
                    if (!LayerIsFull(i))
                    {
                        left = 0;
                        right = 0;
                        layerLeft = 0;
                        layerRight = 0;
                        GetBoundaryOfLayer(i, out layerLeft, out layerRight);
                        if (GetLayerStackCount(i, out left, out right) == 0)
                            direction = -1;
                        else if (right >= layerRight)
                            direction = -1;
                        else if (left <= layerLeft)
                            direction = 1;
                        else if (Math.Abs(7 - left) > Math.Abs(7 - right))
                            direction = 1;
                        else
                            direction = -1;
                        newlevel = i;
                        break;
                    }
                }
            }

            // No row can take a key, so the next step of RunEffect calls Reset.
            if (newlevel < 0)
                needReset = true;


            level = newlevel;
            // The colour is fixed per target row: random for each new row, the first of two solid
            // colours for the bottom row and the second above it, otherwise the single solid
            // colour.
            if (Item.Color.IsRandom)
                _color = Color.RandomColor();
            else if (Item.Color.Type == ColorType.TwoSolid)
            {
                if (level == maxLevel)
                    _color = Item.Color.Colors[0].Color;
                else
                    _color = Item.Color.Colors[1].Color;
            }
            else
                _color = Item.Color.GetSolidColor();

            return level;
        }
        public override bool RunEffect()
        {
            base.RunEffect();
            // Work happens only when a timed step is due; between steps Result keeps the last
            // frame.
            if (TimePosition >= 1.0)
            {
                if (needReset)
                {
                    Reset();
                }
                else
                {
                    // The selection is refreshed every step so that changes show up in the falling
                    // keys.
                    _selectedLightings = Item.SelectedLightings.SafeClone();
                }

                try
                {
                    Result.Clear();
                    var lights = _selectedLightings.Where(l => l.Y == dot.Y).OrderBy(l => l.X).ToList();
                    // If the dot's row has no usable key on the current side, nothing falls there,
                    // but the dot still moves down.
                    var index = PreSelectStackItem(lights, direction);
                    if (index > -1)
                    {
                        var light = lights[index].Clone(true);
                        light.Color = _color;
                        // Reaching the target row lands the key: it joins the pile and the next
                        // target is chosen. dot.Y = -1 becomes 0 after the increment below, so the
                        // next key starts at the top row.
                        if (dot.Y == level)
                        {
                            _items.Add(light);

                            StartFromNewLayer();
                            dot.Y = -1;
                        }
                        else
                        {
                            // Above the target row the key is drawn for this frame only, which
                            // gives the falling look.
                            Result.Add(light);
                        }
                    }
                    dot.Y++;

                    // The pile is drawn on every step after the falling key.
                    Result.AddRange(_items);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }

            return true;
        }
    }
}
