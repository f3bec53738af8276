using System.IO;
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Effects.MousePad
{
    /// <summary>
    /// Base for pad trigger effects. It adds nothing to MousePadEffect and has no case in
    /// CreateEffect.
    /// </summary>
    class MousePadTriggerEffectBase : MousePadEffect
    {
        public MousePadTriggerEffectBase(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        public MousePadTriggerEffectBase(BinaryReader reader, int version)
            : base(reader, version)
        {
        }
    }
}
