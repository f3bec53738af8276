/*
 * Defines the triggered explosion keyboard effect, with opacity off, model-dependent interval
 * limits, and a clone built by copying the shared settings and cloning each lighting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardExplosionEffect : KeyboardTriggerEffectBase
  {
    public KeyboardExplosionEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.TriggeredExplosion;
    }

    /// <summary>
    /// CreateEffect calls this once the type byte is read, and Deserialize then continues with the
    /// base record.
    /// </summary>
    public KeyboardExplosionEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.TriggeredExplosion;
      this.Deserialize(reader, version);
    }

    public override void SetupDefaultValues(SelviTecDeviceModel model)
    {
      base.SetupDefaultValues(model);
      this.AllowOpacity = false;
      // The generic values are speed and default 1000 within a range of 600–10000.
      this.Speed = 1000;
      this.MaxInterval = 10000;
      this.MinInterval = 600;
      this.DefaultInterval = 1000;
      switch (model)
      {
        // Elite, FPS and Origins Core share one branch, which narrows the range to 500–3000 while
        // keeping speed at 1000.
        case SelviTecDeviceModel.KeyboardAlloyElite:
        case SelviTecDeviceModel.KeyboardAlloyFPS:
        case SelviTecDeviceModel.KeyboardAlloyOriginsCore:
          this.MaxInterval = 3000;
          this.MinInterval = 500;
          break;
      }
    }

    public override EffectItemBase Clone()
    {
      // The copy starts from the keys constructor with no key map, then takes this effect's
      // settings and cloned lightings.
      KeyboardExplosionEffect keyboardExplosionEffect = new KeyboardExplosionEffect((IReadOnlyList<KeyMap>) null);
      keyboardExplosionEffect.AllowSelection = this.AllowSelection;
      keyboardExplosionEffect.Color = this.Color;
      keyboardExplosionEffect.Speed = this.Speed;
      keyboardExplosionEffect.MaxInterval = this.MaxInterval;
      keyboardExplosionEffect.MinInterval = this.MinInterval;
      keyboardExplosionEffect.DefaultInterval = this.DefaultInterval;
      keyboardExplosionEffect.Opacity = this.Opacity;
      foreach (LightingItem innerLighting in (IEnumerable<LightingItem>) this.InnerLightings)
        keyboardExplosionEffect.InnerLightings.Add(innerLighting.Clone());
      foreach (LightingItem innerSelectedLighting in (IEnumerable<LightingItem>) this.InnerSelectedLightings)
        keyboardExplosionEffect.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
      return (EffectItemBase) keyboardExplosionEffect;
    }

    public override void Deserialize(BinaryReader reader, int version)
    {
      base.Deserialize(reader, version);
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
    }
  }
}
