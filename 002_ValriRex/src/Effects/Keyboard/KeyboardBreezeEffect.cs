/*
 * Defines the looped breeze keyboard effect, which only sets its type and leaves defaults, saving,
 * loading and cloning to the base classes and CloneInto.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardBreezeEffect : KeyboardEffect
  {
    public KeyboardBreezeEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.LoopedBreeze;
    }

    /// <summary>
    /// The type is set again because this path does not run the keys constructor, and CreateEffect
    /// has already read the type byte.
    /// </summary>
    public KeyboardBreezeEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.LoopedBreeze;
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
      return CloneInto(new KeyboardBreezeEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
