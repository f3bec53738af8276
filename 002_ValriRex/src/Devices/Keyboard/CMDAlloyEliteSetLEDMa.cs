/*
 * Command object tagged with the SetLEDMa type, with no further fields or setup.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteSetLEDMa : CMDAlloyEliteBase
    {
        public CMDAlloyEliteSetLEDMa()
        {
            Type = AlloyEliteCommandType.SetLEDMa;
        }
    }
}
