/*
 * Command object tagged with the SetLEDColor type, with no further fields or setup.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteSetLEDColor : CMDAlloyEliteBase
    {
        public CMDAlloyEliteSetLEDColor()
        {
            Type = AlloyEliteCommandType.SetLEDColor;
        }
    }
}
