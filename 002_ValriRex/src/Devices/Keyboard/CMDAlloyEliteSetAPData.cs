/*
 * Command object tagged with the SetAPData type, with no further fields or setup.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteSetAPData : CMDAlloyEliteBase
    {
        public CMDAlloyEliteSetAPData()
        {
            Type = AlloyEliteCommandType.SetAPData;
        }
    }
}
