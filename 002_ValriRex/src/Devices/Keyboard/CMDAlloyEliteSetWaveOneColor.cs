/*
 * Command object whose only setup is assigning the SetWaveOneColor type.
 */
using System;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteSetWaveOneColor : CMDAlloyEliteBase
    {

        public CMDAlloyEliteSetWaveOneColor()
        {
            Type = AlloyEliteCommandType.SetWaveOneColor;
        }
    }
}
