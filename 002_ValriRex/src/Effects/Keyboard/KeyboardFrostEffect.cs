/*
 * Defines the triggered frost keyboard effect, which only sets its type and leaves defaults,
 * saving, loading and cloning to the base classes and CloneInto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardFrostEffect : KeyboardEffect
  {
    public KeyboardFrostEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.TriggeredFrost;
    }

    public KeyboardFrostEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.TriggeredFrost;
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

    /// <summary>
    /// The blank instance only supplies the type; CloneInto copies the settings and lightings onto
    /// it.
    /// </summary>
    public override EffectItemBase Clone()
    {
      return CloneInto(new KeyboardFrostEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
