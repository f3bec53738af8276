/*
 * Abstract base for triggered effects that adds nothing of its own and forwards both constructors
 * to the keyboard effect.
 */
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;

namespace ValriRex.Effects.Keyboard
{
    public abstract class KeyboardTriggerEffectBase : KeyboardEffect
    {
        public KeyboardTriggerEffectBase(IReadOnlyList<KeyMap> keys) : base(keys)
        {
        }

        public KeyboardTriggerEffectBase(BinaryReader reader, int version) : base(reader, version)
        {
        }
    }
}
