/*
 * Defines the triggered heatmap keyboard effect, which only sets its type and leaves defaults,
 * saving, loading and cloning to the base classes and CloneInto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardHeatmapEffect : KeyboardEffect
  {
    public KeyboardHeatmapEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.TriggeredHeatmap;
    }

    /// <summary>
    /// CreateEffect uses this read path after consuming the type byte, so Deserialize starts at the
    /// base record.
    /// </summary>
    public KeyboardHeatmapEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.TriggeredHeatmap;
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
      return CloneInto(new KeyboardHeatmapEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
