/*
 * Defines the looped confetti keyboard effect, which uses a color flagged random and the same
 * speed and interval defaults on every keyboard model.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardConfettiEffect : KeyboardEffect
  {
    public KeyboardConfettiEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.LoopedConfetti;
    }

    public KeyboardConfettiEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.LoopedConfetti;
      this.Deserialize(reader, version);
    }

    public override void SetupDefaultValues(SelviTecDeviceModel model)
    {
      base.SetupDefaultValues(model);
      // A fresh ColorItem flagged random replaces whatever color the base defaults set.
      this.Color = new ColorItem();
      this.Color.IsRandom = true;
      // Speed and default are 1000 within a range of 500–3000, and no model branch changes them.
      this.DefaultInterval = 1000;
      this.Speed = 1000;
      this.MaxInterval = 3000;
      this.MinInterval = 500;
    }

    public override void Deserialize(BinaryReader reader, int version)
    {
      base.Deserialize(reader, version);
    }

    public override EffectItemBase Clone()
    {
      return CloneInto(new KeyboardConfettiEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
