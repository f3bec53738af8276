using ValriRex.Common;
using ValriRex.Common.Native;
using ValriRex.Effects;

namespace ValriRex.Devices
{
    /// <summary>
    /// T1 is the command type this device accepts; T2 is the subtype treated as lighting, and
    /// ClearLightingCommands removes only that subtype.
    /// </summary>
    public abstract class SelviTecKeyboardDevice<T1, T2> : SelviTecKeyboardDevice where T1 : HXCommandBase where T2 : T1
    {
        public virtual void AddCommand(T1 cmd)
        {
            // A new lighting frame replaces the ones still queued: the engine renders faster than
            // a keyboard takes frames, so they would otherwise pile up and show ever later.
            if (cmd is T2) ClearLightingCommands();
            AddCommandInternal(cmd);
        }

        public virtual void AddCommand(HXCommandCollection<T1> cmd)
        {
            AddCommandInternal(cmd);
        }

        public override void ClearLightingCommands()
        {
            // Locks the Commands list itself, so the removal is serialized with any other code
            // that locks the same list.
            lock (Commands)
            {
                Commands.RemoveAll(o => o is T2);
            }
        }
    }
}
