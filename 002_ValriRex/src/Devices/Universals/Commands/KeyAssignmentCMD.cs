/*
 * Writes a full key map for the chosen profiles. First comes a ResetKeyAssignmentCMD report with
 * MCU erase off, then a header report (sub-ID 0x01). After that come numbered data packets (sub-ID
 * 0x02) that each carry up to 15 key definitions of 4 bytes. The order matters: the reset precedes
 * the header, and the packets follow in index order.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals.Commands
{
    internal class KeyAssignmentCMD : UniversalCMDBase
    {
        private readonly KeyAssignPayload _payload;

        public KeyAssignmentCMD(KeyAssignPayload payload)
        {
            _payload = payload;
        }

        public override List<byte[]> CreateBuffers()
        {
            var buffers = new List<byte[]>();

            // reset eeid & mcu
            var subCmd = new ResetKeyAssignmentCMD(_payload.ApplyProfiles, false);
            // The reset buffer goes first in the returned list, so the device sees it before any
            // new assignments.
            buffers.AddRange(subCmd.CreateBuffers());

            int profiles = UniversalCommon.ConvertToHigtLowByte(_payload.ApplyProfiles);
            // When the count is an exact multiple of 15 this still adds one, so 30 keys give 3
            // packages and the last one carries no keys.
            int packageNumber = (_payload.AllKeysDefinition.Count / 15) + 1; // ((230 / 15) + 1) = 16

            var buffer = new byte[64];
            buffer[0x00] = RequestReports.KeyAssignment.ToByte();
            buffer[0x01] = 0x01;
            buffer[0x02] = (byte)(profiles & 0xFF);
            buffer[0x03] = (byte)(profiles >> 8);
            buffer[0x04] = (byte)packageNumber;
            buffer[0x05] = (byte)_payload.SwitchLayer;
            // The key count and the layer are each cut to one byte, so more than 255 keys would
            // wrap.
            buffer[0x06] = (byte)_payload.AllKeysDefinition.Count;

            buffers.Add(buffer);
            for (byte i = 0; i < packageNumber; i++)
            {
                buffer = new byte[64];
                buffer[0x00] = RequestReports.KeyAssignment.ToByte();
                buffer[0x01] = 0x02;
                buffer[0x02] = i;

                int index = 4;
                // Package i carries keys i × 15 through i × 15 + 14, so package 2 holds keys 30–44
                // at offsets 4–63.
                int start = i * 15;
                int end = start + 15;
                for (int j = start; j < end; j++)
                {
                    if (_payload.AllKeysDefinition.Count <= j)
                    {
                        break;
                    }

                    // Only the first four bytes of each key's GetBuffers result are sent.
                    byte[] keyBytes = _payload.AllKeysDefinition[j].GetBuffers();
                    buffer[index] = keyBytes[0];
                    buffer[index + 1] = keyBytes[1];
                    buffer[index + 2] = keyBytes[2];
                    buffer[index + 3] = keyBytes[3];

                    index += 4;
                }
                buffers.Add(buffer);
            }

            return buffers;
        }
    }
}
