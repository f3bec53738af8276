/*
 * Scrolls the effect's colour gradient across the keyboard as a wave. Each frame it snapshots the
 * colour stops and rotates every key's position by the colour's Angle around a centre point. It
 * then shifts that position along the wave by TimePosition and folds it into the 0..1 range. The
 * colour is read from the stops at that point, blending past the last stop back into the first.
 */
using ValriRex.Common;
using ValriRex.Devices;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Effects.Keyboard
{
    public class KeyboardWaveEffectImpl: EffectImplBase
    {
        public KeyboardWaveEffectImpl(KeyboardWaveEffect item) : base(item)
        {
        }

        public override EffectImplBase Clone()
        {
            return new KeyboardWaveEffectImpl((KeyboardWaveEffect)this.Item.Clone())
            {
                DeviceModel = DeviceModel
            };
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override bool RunEffect()
        {
            // When the base class reports no frame, nothing is produced and the previous Result is
            // kept.
            if (!base.RunEffect())
            {
                return false;
            }

            Result.Clear();

            KeyboardWaveEffect waveEffect = (KeyboardWaveEffect)(this.Item);

            List<ColorStop> CL = new List<ColorStop>();

            List<LightingItem> Lightings = waveEffect.Lightings.SafeClone();

            // Stops are copied under a lock on the Color object, so this frame works from one
            // snapshot even when other code holding the same lock changes them.
            lock (waveEffect.Color)
            {
                foreach (var cs in waveEffect.Color.Colors)
                {
                    CL.Add(cs.Clone());
                }
            }

            // An empty layout returns false after the copy; Result has already been cleared.
            if (Lightings.Count == 0)
            {
                return false;
            }

            // Wave length in columns: the key width plus one stop gap. E.g. a max X of 20 and 3
            // stops give 21 + 21/2 = 31.
            int ndzero = Lightings.Max(o => o.X) + 1;
            ndzero += ndzero / (CL.Count - 1);
            double ang = waveEffect.Color.Angle / 180 * Math.PI;
            // ronum is the horizontal rotation centre, half of ndzero after integer division. ntmp
            // is the vertical one: 4 rows for the two listed keyboard models and 3 otherwise.
            double ronum = ndzero / 2;
            double ntmp = 3;


            if (this.DeviceModel == SelviTecDeviceModel.KeyboardAlloyElite || this.DeviceModel == SelviTecDeviceModel.KeyboardAlloyElite_II)
            {
                ntmp = 4;
            }

            double temp1 = 0.0;
            double temp2 = 0.0;
            // Cfirst is a blend between the last and first stops, used at both ends of the
            // gradient. E.g. stops at 0.2 and 0.8 give p = 0.4 here, then p = 1 − 0.2 = 0.8.
            double p = 1.0f - CL[CL.Count - 1].Position + CL[0].Position;


            if (p != 0)
            {
                p = 1.0f - CL[0].Position / 1.0f;
            }

            Color Cfirst = Color.GetGradientColor(CL[CL.Count - 1].Color, CL[0].Color, p);

            IReadOnlyList<LightingItem> selectedList = null;

            // With selection on, only selected lightings that are On are drawn; otherwise every
            // lighting is drawn.
            if (waveEffect.AllowSelection)
                selectedList = waveEffect.SelectedLightings.SafeClone();
            else
                selectedList = Lightings;

            foreach (var item in selectedList)
            {
                if (!waveEffect.AllowSelection || item.On)
                {
                    LightingItem li = item.Clone(true);
                    temp1 = li.X - ronum;
                    temp2 = li.Y - ntmp;
                    // Rotates the key around (ronum, ntmp) by ang radians.
                    temp1 = temp1 * Math.Cos(ang) - temp2 * Math.Sin(ang) + ronum;
                    temp2 = temp1 * Math.Sin(ang) + temp2 * Math.Cos(ang) + ntmp;
                    // Shifts the position by TimePosition of a wave length. Values past ndzero are
                    // folded back once, then divided to give a position along the gradient.
                    temp1 = temp1 + ndzero * (double)TimePosition;
                    if (temp1 > ndzero)
                    {
                        temp1 = temp1 - ndzero;
                    }
                    temp1 = temp1 / ndzero;
                    for (int i = 0; i < CL.Count; i++)
                    {
                        // Example with stops at 0, 0.5 and 1 and a position of 0.75: the middle
                        // case at i = 1 gives (0.75 − 0.5)/0.5 = 0.5 between stops 1 and 2.
                        if (i == 0 && temp1 < CL[i].Position)
                        {
                            li.Color = Color.GetGradientColor(Cfirst, CL[i].Color, temp1 / CL[i].Position); // fade from the last to the first color
                            break;
                        }
                        else if (i == CL.Count - 1 && temp1 > (CL[i].Position))
                        {
                            li.Color = Color.GetGradientColor(CL[i].Color, Cfirst, (temp1 - CL[i].Position) / (1.0f - CL[i].Position)); // fade between last color and first
                            break;
                        }
                        else if (((i < CL.Count - 1)) && temp1 >= CL[i].Position && temp1 <= CL[i + 1].Position)
                        {
                            temp2 = (temp1 - CL[i].Position) / (CL[i + 1].Position - CL[i].Position);
                            li.Color = Color.GetGradientColor(CL[i].Color, CL[i + 1].Color, temp2); // fade between current colors
                            break;
                        }

                    }
                    Result.Add(li);
                }
            }

            return true;
        }
    }
}
