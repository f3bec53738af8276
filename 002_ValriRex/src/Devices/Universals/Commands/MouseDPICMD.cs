/*
 * Builds one 64-byte MouseDPI settings report (sub-ID 0x01) for the chosen profiles. It carries
 * the polling rate, an enable mask for the DPI levels, the active level, and one 5-byte record per
 * level. Each record holds the resolution step and an RGB colour.
 */
using System.Collections.Generic;
using System.Linq;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals.Commands
{
    public class MouseDpiCMD : UniversalCMDBase
    {
        /// <summary>
        /// Resolution is sent in 50-unit steps, and level records start at byte 7, 5 bytes apart.
        /// </summary>
        private const int DPI_RESOLUTION_INTERVAL = 50;
        private const int DPI_LEVEL_START_INDEX = 7;
        private const int DPI_LEVEL_BYTE_RANGE = 5;

        private readonly MouseDpiPayload _payload;

        public MouseDpiCMD(MouseDpiPayload payload)
        {
            _payload = payload;
        }

        public override List<byte[]> CreateBuffers()
        {
            int applyProfilesBits = UniversalCommon.ConvertToHigtLowByte(_payload.ApplyProfiles);

            var buffer = new byte[64];
            buffer[0x00] = RequestReports.MouseDPI.ToByte();
            buffer[0x01] = 0x01;
            buffer[0x02] = (byte)(applyProfilesBits & 0xFF);
            buffer[0x03] = (byte)(applyProfilesBits >> 8);
            buffer[0x04] = (byte)_payload.PollingRateConfig;
            // Every configured level is marked enabled by its 1-based position, so 3 configs give
            // [1, 2, 3]. That list is converted and cut to one byte.
            var enableDpiIndexes = _payload.AllDpiConfigs.Select((x, idx) => idx + 1).ToList();
            buffer[0x05] = (byte)UniversalCommon.ConvertToHigtLowByte(enableDpiIndexes);
            buffer[0x06] = _payload.CurrentApplyIndex;

            for (int i = 0; i < _payload.AllDpiConfigs.Count; i++)
            {
                var config = _payload.AllDpiConfigs[i];
                // Level i starts at 7 + 5i, so 11 levels fill bytes 7–61. A 12th level would index
                // past the 64-byte buffer and throw.
                int offset = DPI_LEVEL_START_INDEX + (i * DPI_LEVEL_BYTE_RANGE);
                // The step is Resolution / 50 − 1, so 800 becomes 15 and 1600 becomes 31. Values
                // that are not multiples of 50 round down, so 825 also becomes 15.
                int resolutionLevel = (config.Resolution / DPI_RESOLUTION_INTERVAL) - 1;

                buffer[offset] = (byte)(resolutionLevel & 0xFF);
                buffer[offset + 1] = (byte)(resolutionLevel >> 8);
                buffer[offset + 2] = config.Color.R;
                buffer[offset + 3] = config.Color.G;
                buffer[offset + 4] = config.Color.B;
            }

            return new List<byte[]> { buffer };
        }
    }
}
