/*
 * Sets the command type to GetAPData and adds nothing else to the base command.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteGetAPData : CMDAlloyEliteBase
    {
        public CMDAlloyEliteGetAPData()
        {
            Type = AlloyEliteCommandType.GetAPData;
        }
    }
}
