/*
 * Describes one drawn element of a macro: its kind, position and size, the macro steps it stands
 * for, and a straight-line movement from an origin to a target. IsClosed walks the steps to decide
 * whether the presses are balanced by releases, and as a side effect rebuilds Text from the keys
 * involved. Reset fixes the current position as the origin, and Move then places the item Step out
 * of TotalSteps of the way to the target.
 */
using ValriRex.Common;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ValriRex.Macros
{
    public class MacroRenderItem
    {
        public MacroRenderType Type { get; set; }
        public MacroActionType Action { get; set; }
        public KeyCode Key { get; set; }
        public MacroMouseType Mouse { get; set; }
        public string Text { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public bool Selected { get; set; }
        public List<MacroItem> Macros { get; private set; }

        /// <summary>
        /// OX and OY hold the movement's origin, TX and TY its target. Step counts progress out of
        /// TotalSteps.
        /// </summary>
        public double OX { get; set; }
        public double OY { get; set; }
        public double TX { get; set; }
        public double TY { get; set; }
        public int TotalSteps { get; set; }
        public int Step { get; set; }
        /// <summary>
        /// Makes the current position the origin and zeroes both step counts, so Move leaves the
        /// item in place until TotalSteps is set again.
        /// </summary>
        public void Reset()
        {
            this.OX = this.X;
            this.OY = this.Y;
            this.TotalSteps = 0;
            this.Step = 0;
        }

        public MacroRenderItem()
        {
            this.Macros = new List<MacroItem>();
        }

        /// <summary>
        /// Returns false when there are no steps. Otherwise it sums a signed value per step, where
        /// a press adds and its release subtracts, and reports closed when the sum is zero or less.
        /// Only steps whose type matches the item's Type count, so a keyboard item ignores mouse
        /// steps and the reverse.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                if(this.Macros.Count == 0)
                {
                    return false;
                }
                int bits = 0;
                                
                var builder = new StringBuilder();
                var align = new List<KeyCode>();
                foreach (var item in this.Macros)
                {
                    if(this.Type == MacroRenderType.Keyboard && item.Type == MacroType.Keyboard)
                    {
                        if(item.Action == (int) KeyboardAction.KeyDown ||
                            item.Action == (int) KeyboardAction.SysKeyDown)
                        {
                            // A key press, KeyDown or SysKeyDown, adds the key code times 10000,
                            // and a release subtracts it. KeyDown then KeyUp of one key sums to 0,
                            // which is closed. A key left pressed keeps the sum positive, which is
                            // open.
                            bits += ((int) item.Key * 10000);
                        }
                        if (item.Action == (int)KeyboardAction.KeyUp ||
                            item.Action == (int)KeyboardAction.SysKeyUp)
                        {
                            bits -= ((int)item.Key * 10000);
                        }

                        // Text lists each distinct key once by its bind name, in first-seen order,
                        // joined with "+".
                        if(!align.Contains(item.Key))
                        {
                            align.Add(item.Key);
                            if(builder.Length > 0)
                            {
                                builder.Append("+");
                            }
                            builder.AppendFormat(KeyUtils.GetBindName(item.Key));
                        }
                    }


                    if(this.Type == MacroRenderType.Mouse && item.Type == MacroType.Mouse)
                    {                       
                        // Each mouse button press adds its own weight: 1 for left, 2 for right, 4
                        // for middle, then 8 through 1024 for XDown to X8Down. Each release
                        // subtracts the matching weight. For example, LeftDown, RightDown, LeftUp
                        // gives 1 + 2 − 1 = 2, so the item is not closed.
                        if(item.Action == (int) MouseAction.LeftDown)
                        {
                            ++bits;
                        }
                        if(item.Action == (int) MouseAction.LeftUp)
                        {
                            --bits;
                        }

                        if (item.Action == (int)MouseAction.RightDown)
                        {
                            bits += 2;
                        }
                        if (item.Action == (int)MouseAction.RightUp)
                        {
                            bits -= 2;
                        }

                        if (item.Action == (int)MouseAction.MiddleDown)
                        {
                            bits += 4;
                        }
                        if (item.Action == (int)MouseAction.MiddleUp)
                        {
                            bits -= 4;
                        }

                        if (item.Action == (int)MouseAction.XDown)
                        {
                            bits += 8;
                        }
                        if (item.Action == (int)MouseAction.XUp)
                        {
                            bits -= 8;
                        }

                        if (item.Action == (int)MouseAction.X2Down)
                        {
                            bits += 16;
                        }
                        if (item.Action == (int)MouseAction.X2Up)
                        {
                            bits -= 16;
                        }

                        if (item.Action == (int)MouseAction.X3Down)
                        {
                            bits += 32;
                        }
                        if (item.Action == (int)MouseAction.X3Up)
                        {
                            bits -= 32;
                        }

                        if (item.Action == (int)MouseAction.X4Down)
                        {
                            bits += 64;
                        }
                        if (item.Action == (int)MouseAction.X4Up)
                        {
                            bits -= 64;
                        }

                        if (item.Action == (int)MouseAction.X5Down)
                        {
                            bits += 128;
                        }
                        if (item.Action == (int)MouseAction.X5Up)
                        {
                            bits -= 128;
                        }

                        if (item.Action == (int)MouseAction.X6Down)
                        {
                            bits += 256;
                        }
                        if (item.Action == (int)MouseAction.X6Up)
                        {
                            bits -= 256;
                        }

                        if (item.Action == (int)MouseAction.X7Down)
                        {
                            bits += 512;
                        }
                        if (item.Action == (int)MouseAction.X7Up)
                        {
                            bits -= 512;
                        }

                        if (item.Action == (int)MouseAction.X8Down)
                        {
                            bits += 1024;
                        }
                        if (item.Action == (int)MouseAction.X8Up)
                        {
                            bits -= 1024;
                        }

                        // MouseWheel adds 0x0800 or 0x1000 when the step's Data has bit 0x00010000
                        // or 0x00020000 set. WheelScrollToLeft subtracts the same amounts for the
                        // same bits.
                        if (item.Action == (int)MouseAction.MouseWheel)
                        {
                            if ((item.Data & 0x00010000) == 0x00010000)
                            {
                                bits += 0x0800;
                            }

                            if ((item.Data & 0x00020000) == 0x00020000)
                            {
                                bits += 0x1000;
                            }
                        }

                        if (item.Action == (int)MouseAction.WheelScrollToLeft)
                        {
                            if ((item.Data & 0x00010000) == 0x00010000)
                            {
                                bits -= 0x0800;
                            }

                            if ((item.Data & 0x00020000) == 0x00020000)
                            {
                                bits -= 0x1000;
                            }
                        }
                    }
                }
                // Text is overwritten on every read of a non-empty item, whatever the result.
                this.Text = builder.ToString();
                // A negative sum, from releases without presses, also counts as closed.
                return bits <= 0;
            }
        }

        /// <summary>
        /// Interpolates linearly: X = OX + (TX − OX) × Step / TotalSteps, held at the target once
        /// Step passes TotalSteps. With OX 0 and TX 100, Step 3 of 4 gives 75 and Step 6 of 4 gives
        /// 100. It does nothing when TotalSteps is 0 or less.
        /// </summary>
        public void Move()
        {
            if(this.TotalSteps <= 0)
            {
                return;
            }

            double portion = (double)this.Step / (double)this.TotalSteps;
            if(portion > 1.0)
            {
                portion = 1.0;
            }
            double dx = (this.TX - this.OX) * portion;
            double dy = (this.TY - this.OY) * portion;

            this.X = this.OX + dx;
            this.Y = this.OY + dy;
        }
        
    }
}
