/*
 * Defines the triggered blaze keyboard effect. It tags itself with the TriggeredBlaze type, starts
 * with a solid theme color, and sets speed and interval defaults per keyboard model. Cloning
 * copies the shared settings field by field and clones every lighting, while saving and loading
 * defer entirely to the base classes.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardBlazeEffect : KeyboardTriggerEffectBase
  {
    public KeyboardBlazeEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.TriggeredBlaze;
      this.Color = new ColorItem(Common.Color.ThemeColor);
    }

    public override void SetupDefaultValues(SelviTecDeviceModel model)
    {
      base.SetupDefaultValues(model);
      // Generic values come first, and the switch below only overrides them for the listed models.
      // Any other model, Unknown included, keeps the range 1000–12000 with speed and default at
      // 2000.
      this.Speed = 2000;
      this.MaxInterval = 12000;
      this.MinInterval = 1000;
      this.DefaultInterval = 2000;
      switch (model)
      {
        // Elite narrows the range to 800–3000 and halves speed and default to 1000, which still
        // lies inside that range.
        case SelviTecDeviceModel.KeyboardAlloyElite:
          this.MaxInterval = 3000;
          this.Speed = 1000;
          this.DefaultInterval = 1000;
          this.MinInterval = 800;
          break;
        // FPS and Origins Core share one branch, which is the same as Elite except for a tighter
        // ceiling of 1500.
        case SelviTecDeviceModel.KeyboardAlloyFPS:
        case SelviTecDeviceModel.KeyboardAlloyOriginsCore:
          this.MaxInterval = 1500;
          this.Speed = 1000;
          this.DefaultInterval = 1000;
          this.MinInterval = 800;
          break;
      }
    }

    public override EffectItemBase Clone()
    {
      // The copy is built with no key map; its lightings come from cloning this instance's lists
      // below.
      KeyboardBlazeEffect keyboardBlazeEffect = new KeyboardBlazeEffect((IReadOnlyList<KeyMap>) null);
      keyboardBlazeEffect.AllowSelection = this.AllowSelection;
      keyboardBlazeEffect.Color = this.Color;
      keyboardBlazeEffect.Speed = this.Speed;
      keyboardBlazeEffect.MaxInterval = this.MaxInterval;
      keyboardBlazeEffect.MinInterval = this.MinInterval;
      keyboardBlazeEffect.DefaultInterval = this.DefaultInterval;
      keyboardBlazeEffect.Opacity = this.Opacity;
      foreach (LightingItem innerLighting in (IEnumerable<LightingItem>) this.InnerLightings)
        keyboardBlazeEffect.InnerLightings.Add(innerLighting.Clone());
      foreach (LightingItem innerSelectedLighting in (IEnumerable<LightingItem>) this.InnerSelectedLightings)
        keyboardBlazeEffect.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
      return (EffectItemBase) keyboardBlazeEffect;
    }

    /// <summary>
    /// KeyboardEffect.CreateEffect calls this after it has consumed the type byte, so the reader is
    /// already past that byte here.
    /// </summary>
    public KeyboardBlazeEffect(BinaryReader reader, int version) : base(reader, version)
    {
      this.Type = KeyboardEffectType.TriggeredBlaze;
      this.Deserialize(reader, version);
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
