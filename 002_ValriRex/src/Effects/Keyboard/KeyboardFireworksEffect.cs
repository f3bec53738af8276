/*
 * Defines the triggered fireworks keyboard effect. When built from keys it sets its type and makes
 * its existing color a solid theme color; everything else is left to the base classes and
 * CloneInto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardFireworksEffect : KeyboardEffect
  {
    public KeyboardFireworksEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.TriggeredFireworks;
      // The current ColorItem is changed in place rather than replaced with a new one.
      this.Color.SetSolidColor(ValriRex.Common.Color.ThemeColor);
    }

    public KeyboardFireworksEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.TriggeredFireworks;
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

    public override EffectItemBase Clone()
    {
      return CloneInto(new KeyboardFireworksEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
