/*
 * Command object tagged with the GetLEDColor type, which is set once in the constructor.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteGetLEDColor : CMDAlloyEliteBase
    {
        public CMDAlloyEliteGetLEDColor()
        {
            Type = AlloyEliteCommandType.GetLEDColor;
        }

        public override void Execute(SelviTecDevice device)
        {
        }
    }
}
