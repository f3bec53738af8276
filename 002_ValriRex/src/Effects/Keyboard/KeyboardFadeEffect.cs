/*
 * Defines the triggered fade keyboard effect. It starts from keys with a solid theme color, uses
 * speed 2000 within 1000–5000 with a wider range on the Elite model, and turns opacity off. Its
 * clone copies the shared settings and clones each lighting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardFadeEffect : KeyboardTriggerEffectBase
  {
    public KeyboardFadeEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.TriggeredFade;
      // For effects built from keys, a solid theme color replaces the base color.
      this.Color = new ColorItem(ValriRex.Common.Color.ThemeColor);
    }

    public KeyboardFadeEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.TriggeredFade;
      this.Deserialize(reader, version);
    }

    public override void SetupDefaultValues(SelviTecDeviceModel model)
    {
      base.SetupDefaultValues(model);
      this.DefaultInterval = 2000;
      this.Speed = 2000;
      this.MaxInterval = 5000;
      this.MinInterval = 1000;
      this.AllowOpacity = false;
      // Only Elite continues past here; every other model keeps the generic limits.
      if (model != SelviTecDeviceModel.KeyboardAlloyElite)
        return;
      // Elite widens the range to 500–4500, which still contains the speed and default of 2000.
      this.MaxInterval = 4500;
      this.MinInterval = 500;
    }

    public override EffectItemBase Clone()
    {
      // These are the same steps as CloneInto, written out on this type.
      KeyboardFadeEffect keyboardFadeEffect = new KeyboardFadeEffect((IReadOnlyList<KeyMap>) null);
      keyboardFadeEffect.AllowSelection = this.AllowSelection;
      keyboardFadeEffect.Color = this.Color;
      keyboardFadeEffect.Speed = this.Speed;
      keyboardFadeEffect.MaxInterval = this.MaxInterval;
      keyboardFadeEffect.MinInterval = this.MinInterval;
      keyboardFadeEffect.DefaultInterval = this.DefaultInterval;
      keyboardFadeEffect.Opacity = this.Opacity;
      foreach (LightingItem innerLighting in (IEnumerable<LightingItem>) this.InnerLightings)
        keyboardFadeEffect.InnerLightings.Add(innerLighting.Clone());
      foreach (LightingItem innerSelectedLighting in (IEnumerable<LightingItem>) this.InnerSelectedLightings)
        keyboardFadeEffect.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
      return (EffectItemBase) keyboardFadeEffect;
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
