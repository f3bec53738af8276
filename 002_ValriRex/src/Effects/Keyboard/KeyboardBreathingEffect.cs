/*
 * Defines the looped breathing keyboard effect, which turns opacity off and applies
 * model-dependent speed and interval defaults, both when created from keys and when read from a
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardBreathingEffect : KeyboardEffect
  {
    public KeyboardBreathingEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.LoopedBreathing;
      this.SetupDefaultValues();
    }

    public KeyboardBreathingEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.LoopedBreathing;
      // Defaults are applied first and Deserialize runs last, so anything it reads is not
      // overwritten by the defaults.
      this.SetupDefaultValues();
      this.Deserialize(reader, version);
    }

    public override void SetupDefaultValues(SelviTecDeviceModel model)
    {
      base.SetupDefaultValues(model);
      this.AllowOpacity = false;
      this.Speed = 2250;
      this.MinInterval = 500;
      this.DefaultInterval = 2250;
      this.MaxInterval = 4000;
      switch (model)
      {
        // Elite keeps the generic speed but lets the interval stretch to 12000; MKW100 raises
        // speed to 10000 within a range of 8000–15000.
        case SelviTecDeviceModel.KeyboardAlloyElite:
          this.MaxInterval = 12000;
          break;
        case SelviTecDeviceModel.KeyboardAlloyMKW100:
          this.Speed = 10000;
          this.MinInterval = 8000;
          this.MaxInterval = 15000;
          break;
      }
    }

    public override void Deserialize(BinaryReader reader, int version)
    {
      base.Deserialize(reader, version);
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
    }

    public override EffectItemBase Clone()
    {
      return CloneInto(new KeyboardBreathingEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
