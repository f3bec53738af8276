/*
 * Command object tagged with the GetLEDMa type, with no further fields or setup.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteGetLEDMa : CMDAlloyEliteBase
    {
        public CMDAlloyEliteGetLEDMa()
        {
            Type = AlloyEliteCommandType.GetLEDMa;
        }
    }
}
