/*
 * Drives a microphone's lights from the capture level of its audio device. The constructor finds
 * the capture endpoint, starts its level meter and subscribes to its updates, and the event
 * handler stores the latest peak. Each RunEffect frame turns that peak into alpha values for two
 * rows of lights. Stop stops the meter and unsubscribes. A cycle is one frame, so the lights
 * always follow the last peak received.
 */
using System.Linq;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices;

namespace ValriRex.Effects.Microphone
{
  public class MicrophoneVUMeterEffectImpl : EffectImplBase
  {
    private SelviTecMicrophoneDevice _microphone;
    private MMDevice _mmdevice;
    private float _peakVolume;
    private Common.Color _color;
    public MicrophoneVUMeterEffectImpl(EffectItemBase item, SelviTecMicrophoneDevice microphone) : base(item)
    {
      this._microphone = microphone;
      // The first audio device with a Capture data flow is used. If none is found the effect still
      // runs, and RunEffect looks again each frame.
      this._mmdevice = microphone.AudioDevices.FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Capture);
      this._mmdevice?.StartAudioMeter(false);
      if (this._mmdevice != null) {
        this._mmdevice.AudioMeterUpdated += this.Microphone_AudioMeterUpdated;
      }
    }

    private void Microphone_AudioMeterUpdated(MMDevice device, float peakVolume)
    {
      // Only the newest value is kept, so each frame reads whatever arrived last.
      this._peakVolume = peakVolume;
    }

    public override EffectImplBase Clone()
    {
      // Through this constructor the clone gets its own item copy and starts its own meter and
      // event subscription.
      return new MicrophoneVUMeterEffectImpl(this.Item.Clone(), this._microphone)
      {
        DeviceModel = this.DeviceModel
      };
    }

    public override void Stop()
    {
      this._mmdevice?.StopAudioMeter(false);
      if (this._mmdevice != null) {
        this._mmdevice.AudioMeterUpdated -= this.Microphone_AudioMeterUpdated;
      }
    }

    protected override void CalculateMaxFramesInCycle()
    {
      this.FramesPerCycle = 1;
    }

    public override void Reset()
    {
      base.Reset();
      this.CycleCount = 1;
      if (this.Item.Color.IsRandom)
        this._color = Common.Color.RandomColor();
      else
        this._color = this.Item.Color.GetSolidColor();
    }

    public override bool RunEffect()
    {
      if (!base.RunEffect())
        return false;
      this.Result.Clear();
      if (this._mmdevice == null)
      {
        // The capture lookup is retried each frame until a device turns up, then started and
        // subscribed just as in the constructor.
        this._mmdevice = this._microphone?.AudioDevices.FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Capture);
        this._mmdevice?.StartAudioMeter(false);
        if (this._mmdevice != null) {
          this._mmdevice.AudioMeterUpdated += this.Microphone_AudioMeterUpdated;
        }
      }
      MicrophoneVUMeterEffect effect = (MicrophoneVUMeterEffect) this.Item;

      float peakLevel = 0.01f;

      float max = this._peakVolume;
      // The two rows get alphas of peak+0.309 and peak. A peak of 0.5 gives 0.809 and 0.5; a peak
      // of 0.8 gives 1.109, which is capped to 1 below.
      float lmax = max + 0.309f;
      float lmin = max;

      if (lmax > 1)
      {
        lmax = 1f;
      }

      foreach (LightingItem lighting in this.Item.SelectedLightings.SafeClone())
      {
        LightingItem result = lighting.Clone(true);

        // A peak of 0.01 or less blanks every light with White(0). A peak of exactly 0.01 blanks
        // the lights but skips the color branch after the loop, which needs a peak strictly below
        // 0.01.
        if (max > peakLevel) {

          // Right puts the brighter alpha on row 0 and any other direction puts it on row 1;
          // lights on other rows keep their cloned color.
          if (effect.Direction == EffectDirection.Right) {


            if (result.Y == 0)
            {
              result.Color = lighting.Color.ColorWithAlpha(lmax);
            }
            if (result.Y == 1)
            {
              result.Color = lighting.Color.ColorWithAlpha(lmin);
            }
          }
          else {


            if (result.Y == 0) {
              result.Color = lighting.Color.ColorWithAlpha(lmin);
            }
            if (result.Y == 1) {
              result.Color = lighting.Color.ColorWithAlpha(lmax);
            }
          }

        }
        else
        {
          result.Color = Common.Color.White(0);
        }
        this.Result.Add(result);
      }

      if (max < peakLevel) {
        if (this.Item.Color.IsRandom)
          this._color = Common.Color.RandomColor();
        else
          this._color = effect.Color.GetSolidColor();
      }

      return true;
    }
  }
}
