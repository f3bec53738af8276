/*
 * The constructor assigns the GetKeyMacro type; everything else comes from the base command.
 */
using System;
using ValriRex.Common;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteGetKeyMacro : CMDAlloyEliteBase
    {
        public CMDAlloyEliteGetKeyMacro()
        {
            Type = AlloyEliteCommandType.GetKeyMacro;
        }
    }
}
