using ValriRex.Common;
using ValriRex.Devices;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Effects.Mouse
{
    /// <summary>
    /// Common base for triggered mouse effects. It adds nothing to the stored form.
    /// </summary>
    public class MouseTriggerEffectBase : MouseEffect
    {
        public MouseTriggerEffectBase(IReadOnlyList<KeyMap> keys)
            : base(keys)
        {
        }

        public MouseTriggerEffectBase(BinaryReader reader, int version)
            : base(reader, version)
        {
        }
    }
}
