/*
 * Typed command queueing for mice, with T2 as the lighting subtype of T1. ClearLightingCommands
 * removes queued T2 commands while holding the Commands lock.
 */
using ValriRex.Common;
using ValriRex.Common.Native;
using ValriRex.Effects;

namespace ValriRex.Devices
{
    public abstract class SelviTecMouseDevice<T1, T2> : SelviTecMouseDevice where T1 : HXCommandBase where T2 : T1
    {
        public virtual void AddCommand(T1 cmd)
        {
            // While _stopping is set, single T2 commands are dropped; other commands and whole
            // collections still queue.
            if (!_stopping || !(cmd is T2))
            {
                AddCommandInternal(cmd);
            }
        }

        public virtual void AddCommand(HXCommandCollection<T1> cmd)
        {
            AddCommandInternal(cmd);
        }

        public override void ClearLightingCommands()
        {
            lock (Commands)
            {
                Commands.RemoveAll(o => o is T2);
            }
        }
    }
}
