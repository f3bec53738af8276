/*
 * Builds one 64-byte LightingPreset report (sub-ID 0x02) describing up to two lighting layers for
 * the chosen profiles. Layer 1 sits in bytes 0x04–0x11 and layer 2 from byte 0x12. Each layer is
 * written as mode, a 16-bit interval sent low byte first, direction, colour type and then RGB
 * triples. FrameLightCMD reuses this report as the last packet of its sequence.
 */
using System.Collections.Generic;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals.Commands
{
    public class PresetLightCMD : UniversalCMDBase
    {
        private readonly PresetLightPayload _payload;

        public PresetLightCMD(PresetLightPayload payload)
        {
            _payload = payload;
        }

        public override List<byte[]> CreateBuffers()
        {
            int applyProfilesBits = UniversalCommon.ConvertToHigtLowByte(_payload.ApplyProfiles);

            var buffer = new byte[64];
            buffer[0x00] = RequestReports.LightingPreset.ToByte();
            buffer[0x01] = 0x02;
            buffer[0x02] = (byte)(applyProfilesBits & 0xFF);
            buffer[0x03] = (byte)(applyProfilesBits >> 8);

            // Layer1 is read without a null check, so it must be set. Only its colour list may be
            // null, and then the colour bytes stay zero.
            buffer[0x04] = (byte)_payload.Layer1.Mode;
            buffer[0x05] = (byte)(_payload.Layer1.FrameInertvalSpeed & 0xFF);
            buffer[0x06] = (byte)(_payload.Layer1.FrameInertvalSpeed >> 8);
            buffer[0x07] = (byte)_payload.Layer1.Direction;
            buffer[0x08] = (byte)_payload.Layer1.LevelColorType;
            if (_payload.Layer1.LevelColors != null)
            {
                // Layer 1 colours start at 0x09 and take 3 bytes each, so three colours end at
                // 0x11. A fourth would overwrite layer 2's mode byte at 0x12.
                int index1 = 0x09;
                foreach (var temp in _payload.Layer1.LevelColors)
                {
                    buffer[index1] = temp.R;
                    buffer[index1 + 1] = temp.G;
                    buffer[index1 + 2] = temp.B;
                    index1 += 3;
                }
            }

            // Layer2 is optional, and when it is null bytes 0x12 onward stay zero.
            if (_payload.Layer2 != null)
            {
                buffer[0x12] = (byte)_payload.Layer2.Mode;
                buffer[0x13] = (byte)(_payload.Layer2.FrameInterval & 0xFF);
                buffer[0x14] = (byte)(_payload.Layer2.FrameInterval >> 8);
                buffer[0x15] = (byte)_payload.Layer2.Direction;
                buffer[0x16] = (byte)_payload.Layer2.ColorLevelType;
                if (_payload.Layer2.ColorLevels != null)
                {
                    // Layer 2 colours start at 0x17 (23), so at most 13 triples fit before byte
                    // 62. More would index past the buffer and throw.
                    int index2 = 0x17;
                    foreach (var temp in _payload.Layer2.ColorLevels)
                    {
                        buffer[index2] = temp.R;
                        buffer[index2 + 1] = temp.G;
                        buffer[index2 + 2] = temp.B;
                        index2 += 3;
                    }
                }
            }

            return new List<byte[]>
            {
                buffer
            };
        }
    }
}
