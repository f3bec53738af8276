/*
 * Typed command queueing for microphones. Both AddCommand overloads queue through
 * AddCommandInternal unchanged, and ClearLightingCommands removes only queued lighting-subtype T2
 * commands under the Commands lock.
 */
using ValriRex.Common;
using ValriRex.Common.Native;
using ValriRex.Effects;

namespace ValriRex.Devices
{
    public class SelviTecMicrophoneDevice<T1,T2>: SelviTecMicrophoneDevice where T1 : HXCommandBase where T2 : T1
    {
        public virtual void AddCommand(T1 cmd)
        {
            AddCommandInternal(cmd);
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
