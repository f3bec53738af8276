/*
 * Builds one 64-byte KeyAssignment report with sub-ID 0x05 that clears key assignments for the
 * chosen profiles. A flag byte says whether to also erase the MCU copy.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    internal class ResetKeyAssignmentCMD : UniversalCMDBase
    {
        private readonly IList<int> _applyProfiles;
        private readonly bool _eraseMcu;

        public ResetKeyAssignmentCMD(IList<int> applyProfiles, bool eraseMcu)
        {
            _applyProfiles = applyProfiles;
            _eraseMcu = eraseMcu;
        }

        public override List<byte[]> CreateBuffers()
        {
            int applyProfilesBit = UniversalCommon.ConvertToHigtLowByte(_applyProfiles);

            // 0x05
            var buffer = new byte[64];
            buffer[0x00] = RequestReports.KeyAssignment.ToByte();
            buffer[0x01] = 0x05;
            buffer[0x02] = (byte)(applyProfilesBit & 0xFF);
            buffer[0x03] = (byte)(applyProfilesBit >> 8);
            // KeyAssignmentCMD always passes false here before writing its new map.
            buffer[0x04] = _eraseMcu ? (byte)0x01 : (byte)0x00;

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
