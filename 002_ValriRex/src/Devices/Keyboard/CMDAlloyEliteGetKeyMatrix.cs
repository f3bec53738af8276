/*
 * Describes a GetKeyMatrix request for one profile: the constructor records the command type and
 * copies the caller's profile ID into ProfileID.
 */
using System;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteGetKeyMatrix : CMDAlloyEliteBase
    {
        public CMDAlloyEliteGetKeyMatrix(byte profileId)
        {
            Type = AlloyEliteCommandType.GetKeyMatrix;
            ProfileID = profileId;
        }

        public override void Execute(SelviTecDevice device)
        {

        }
    }
}
