/*
 * Animates a microphone's lights from the effect's color stops, with a separate routine per
 * microphone model chosen in RunEffect. The QuadcastS routine fades two rows between consecutive
 * stops and moves one stop forward per cycle, tracked in _colorIndex, which persists across
 * frames. The Duocast routine maps each light's X position and the cycle's TimePosition onto a
 * looping gradient built from a snapshot of the stops. Both read the stops under a lock on the
 * ColorItem and add clones of the lights to Result.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Microphone
{
  public class MicrophoneWaveEffectImpl : EffectImplBase
  {
    /// <summary>
    /// This is the stop the QuadcastS rows start from. It advances once per completed cycle and
    /// wraps to 0.
    /// </summary>
    private int _colorIndex;
    public MicrophoneWaveEffectImpl(EffectItemBase item) : base(item)
    {
    }

    public override EffectImplBase Clone()
    {
      return new MicrophoneWaveEffectImpl(this.Item.Clone())
      {
        DeviceModel = this.DeviceModel
      };
    }

    public override void Reset()
    {
      base.Reset();
      // The default is four cycles, but a gradient gives one cycle per stop and TwoSolid gives
      // three.
      this.CycleCount = 4;
      ColorItem color = this.Item.Color;
      switch (color.Type)
      {
        case ColorType.Gradiential:
          this.CycleCount = color.Colors.Count;
          break;
        case ColorType.TwoSolid:
          this.CycleCount = 3;
          break;
      }
    }

    private void RunQuadcastSEffect()
    {
      MicrophoneWaveEffect item = (MicrophoneWaveEffect) this.Item;
      Color color1;
      Color color2;
      Color color3;
      lock (item.Color)
      {
        // This clamps the index if stops were removed since the last cycle; with the index at 5
        // and three stops left, it drops to 2.
        if (this._colorIndex >= item.Color.Colors.Count)
          this._colorIndex = item.Color.Colors.Count - 1;
        // Three stops in a row are taken from the index, wrapping past the end. With three stops
        // and index 2 that is stops 2, 0 and 1; with one stop all three are stop 0. At least one
        // stop must exist.
        color1 = item.Color.Colors[this._colorIndex].Color;
        if (this._colorIndex + 1 < item.Color.Colors.Count)
        {
          color2 = item.Color.Colors[this._colorIndex + 1].Color;
          if (this._colorIndex + 2 < item.Color.Colors.Count)
          {
            color3 = item.Color.Colors[this._colorIndex + 2].Color;
          }
          else
          {
            color3 = item.Color.Colors[0].Color;
          }
        }
        else
        {
          color2 = item.Color.Colors[0].Color;
          if (item.Color.Colors.Count > 1)
          {
            color3 = item.Color.Colors[1].Color;
          }
          else
          {
            color3 = item.Color.Colors[0].Color;
          }
        }
      }
      foreach (LightingItem lighting1 in this.Item.SelectedLightings.SafeClone())
      {
        // A light is drawn when it is on or when selection is not in use; other lights are left
        // out of Result.
        if (lighting1.On || !item.AllowSelection)
        {
          LightingItem lighting2 = lighting1.Clone(true);
          if (lighting2.Y == 0)
          {
            // Row 0 fades from the first stop to the second over the cycle and row 1 from the
            // second to the third, so row 1 runs one stop ahead of row 0.
            lighting2.Color = Common.Color.GetGradientColor(color1, color2, this.TimePosition);
          }
          if (lighting2.Y == 1)
          {
            lighting2.Color = Common.Color.GetGradientColor(color2, color3, this.TimePosition);
          }
          this.Result.Add(lighting2);
        }
      }
      // The index advances only once TimePosition reaches 1, so the next cycle starts where this
      // one ended.
      if (this.TimePosition < 1.0)
        return;
      ++this._colorIndex;
      if (this._colorIndex < item.Color.Colors.Count)
        return;
      this._colorIndex = 0;
    }

    private void RunDuoCastEffect()
    {
      MicrophoneWaveEffect item = (MicrophoneWaveEffect) this.Item;
      List<ColorStop> colorStopList = new List<ColorStop>();
      List<LightingItem> lightingItemList = item.Lightings.SafeClone();
      // With no lightings nothing is drawn and the stops are never read.
      if (lightingItemList.Count == 0)
        return;
      lock (item.Color)
      {
        // Stops are cloned under the lock, so the loop below works on a fixed list even if the
        // color is edited meanwhile.
        foreach (ColorStop color in item.Color.Colors)
          colorStopList.Add(color.Clone());
      }
      // This is the length of the repeating pattern in X units; each light's phase is measured
      // within it.
      int num1 = 16;
      double num2 = 0.0;
      double num3 = 0.0;
      double f = 1f - colorStopList[colorStopList.Count - 1].Position + (double) colorStopList[0].Position;
      if (f != 0.0)
        f = 1.0 - colorStopList[0].Position / 1.0;
      double gradientValue = (double) (1.0 / (colorStopList.Count - 1));
      // This blend between the last stop and the first closes the loop, so the gradient wraps from
      // its end back to its start.
      Color gradientColor1 = Common.Color.GetGradientColor(colorStopList[colorStopList.Count - 1].Color, colorStopList[0].Color, f);
      IReadOnlyList<LightingItem> lightingItemList1;
      if (item.AllowSelection)
      {
        IReadOnlyList<LightingItem> local = item.SelectedLightings.SafeClone();
        lightingItemList1 = local;
      }
      else
        lightingItemList1 = lightingItemList;
      IReadOnlyList<LightingItem> lightingItemList2 = lightingItemList1;
      foreach (LightingItem lightingItem1 in lightingItemList2)
      {
        if (!item.AllowSelection || lightingItem1.On)
        {
          LightingItem lightingItem2 = lightingItem1.Clone(true);
          // The offset falls by half a unit for each step up in X, so X=0 gives 0.5 and X=1 gives
          // 0. Adding 16 × TimePosition and wrapping once past 16 gives num4, and num5 is num4/16;
          // for X=0 at TimePosition 0.5 these are 8.5 and 0.53125.
          num2 = (double) (1 - lightingItem2.X) * 0.5;
          num3 = 0.0;
          double num4 = num2 + (double) num1 * (double) this.TimePosition;
          if (num4 > (double) num1)
            num4 -= (double) num1;
          double num5 = num4 / (double) num1;
          gradientValue = 1.0 / (colorStopList.Count - 1);
          for (int index = 0; index < colorStopList.Count; ++index)
          {
            // Before the first stop, the light blends from the wrap color into the first stop.
            // Past the last stop, it blends from the last stop back toward the wrap color.
            // Otherwise it blends between the two stops on either side of num5.
            if (index == 0 && num5 < (double) colorStopList[index].Position)
            {
              lightingItem2.Color = Common.Color.GetGradientColor(gradientColor1, colorStopList[index].Color, num5 / (double) colorStopList[index].Position);
              break;
            }
            if (index == colorStopList.Count - 1 && num5 > (double) colorStopList[index].Position)
            {
              Common.Color gradientColor2 = colorStopList[index].Color;
              Color gradientColor3 = gradientColor1;
              float position = colorStopList[index].Position;
              double gradientValue1 = (num5 - (double) position) / (1.0 - position);
              lightingItem2.Color = Common.Color.GetGradientColor(gradientColor2, gradientColor3, gradientValue1);
              break;
            }
            // A num5 equal to a stop position lands in this branch, and a light that matches no
            // branch keeps its cloned color.
            if (index < colorStopList.Count - 1 && num5 >= (double) colorStopList[index].Position && num5 <= (double) colorStopList[index + 1].Position)
            {
              num3 = (num5 - (double) colorStopList[index].Position) / ((double) colorStopList[index + 1].Position - (double) colorStopList[index].Position);
              lightingItem2.Color = Common.Color.GetGradientColor(colorStopList[index].Color, colorStopList[index + 1].Color, num3);
              break;
            }
          }
          this.Result.Add(lightingItem2);
        }
      }
    }

    public override bool RunEffect()
    {
      if (!base.RunEffect())
        return false;
      this.Result.Clear();
      // Only QuadcastS and Duocast draw anything; for other models Result stays empty, but the
      // frame still reports true.
      switch (this.DeviceModel)
      {
        case SelviTecDeviceModel.Microphone_QuadcastS:
          this.RunQuadcastSEffect();
          break;
        case SelviTecDeviceModel.Microphone_Duocast:
          this.RunDuoCastEffect();
          break;
      }
      return true;
    }
  }
}
