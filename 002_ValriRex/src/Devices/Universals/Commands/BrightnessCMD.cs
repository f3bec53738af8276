/*
 * Builds one 64-byte report that sets lighting brightness for a set of profiles. Byte 0 is the
 * report ID, and the profile list is packed into two bytes.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;

namespace ValriRex.Devices.Universals.Commands
{
    public class BrightnessCMD : UniversalCMDBase
    {
        private readonly IList<int> _applyProfiles;
        private readonly int _brightessPercentage;
        private const int MAX_BRIGHTNESS = 0xff;

        public BrightnessCMD(IList<int> applyProfiles, int brightessPercentage)
        {
            _applyProfiles = applyProfiles;
            _brightessPercentage = brightessPercentage;
        }

        public override List<byte[]> CreateBuffers()
        {
            int applyProfilesBits = UniversalCommon.ConvertToHigtLowByte(_applyProfiles);

            var buffer = new byte[64];
            buffer[0x00] = RequestReports.LightingBrightness.ToByte();
            buffer[0x01] = 0x01;
            // The int from ConvertToHigtLowByte is written low byte first into bytes 2–3, so
            // anything above 16 bits is dropped.
            buffer[0x02] = (byte) (applyProfilesBits & 0xFF);
            buffer[0x03] = (byte) (applyProfilesBits >> 8);
            // The percentage is scaled to 0–255 with integer division, so 50 gives 255 × 50 / 100
            // = 127. The cast keeps only the low byte of the result.
            buffer[0x04] = (byte) (MAX_BRIGHTNESS * _brightessPercentage / 100);

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
