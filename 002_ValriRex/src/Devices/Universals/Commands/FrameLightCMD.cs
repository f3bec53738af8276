/*
 * Sends per-LED colour frames to the device as a sequence of 64-byte LightingDirect reports. The
 * first report, sub-ID 0x03, announces the frame count and the total number of data packets. Each
 * frame is then split into packets of 20 RGB colours, sub-ID 0x04, numbered by one running index.
 * The list ends with the first buffer of a PresetLightCMD built from the same payload, so the
 * colour data always comes before that preset report.
 */
using System;
using System.Collections.Generic;
using ValriRex.Common;
using ValriRex.Devices.Universals.Commoms;
using ValriRex.Devices.Universals.Models;

namespace ValriRex.Devices.Universals.Commands
{
    public class FrameLightCMD : UniversalCMDBase
    {
        private readonly List<List<LightingItem>> _frames;
        private readonly PresetLightPayload _payload;

        public FrameLightCMD(List<List<LightingItem>> frames, PresetLightPayload payload)
        {
            _frames = frames;
            _payload = payload;
        }

        public override List<byte[]> CreateBuffers()
        {
            var buffers = new List<byte[]>();

            int frameSize = _frames.Count;
            // This is the number of packets per frame, sized from the first frame only, so 45
            // items give ceil(45 / 20) = 3. An empty frame list throws at _frames[0].
            int frameCount = (int)Math.Ceiling((double)_frames[0].Count / 20);
            // Total packets is packets per frame times frames, so 3 × 10 = 30. It is written low
            // byte first into bytes 3–4, while the frame count in byte 2 is cut to one byte.
            int packageNumber = frameCount * frameSize;
            var buffer = new byte[64];
            buffer[0] = RequestReports.LightingDirect.ToByte();
            buffer[1] = 0x03;
            buffer[2] = (byte)frameSize;
            buffer[3] = (byte)(packageNumber & 0xFF);
            buffer[4] = (byte)(packageNumber >> 8);
            buffers.Add(buffer);

            int i = 0;
            foreach (var frame in _frames)
            {
                for (var j = 0; j < frameCount; j++)
                {
                    buffer = new byte[64];
                    buffer[0] = RequestReports.LightingDirect.ToByte();
                    buffer[1] = 0x04;
                    // i is not reset between frames, so packet numbers run 0 … packageNumber − 1
                    // across the whole animation.
                    buffer[2] = (byte)(i & 0xFF);
                    buffer[3] = (byte)(i >> 8);
                    int index = j * 20;
                    for (var y = 0; y < 20; y++)
                    {
                        // A frame shorter than the first one stops early and leaves the remaining
                        // colour slots zero.
                        if (index >= frame.Count)
                        {
                            break;
                        }

                        // Twenty colours of 3 bytes each fill offsets 4–63 exactly.
                        int offset = y * 3;
                        buffer[offset + 4] = frame[index].Color.R;
                        buffer[offset + 5] = frame[index].Color.G;
                        buffer[offset + 6] = frame[index].Color.B;
                        index++;
                    }
                    i++;

                    buffers.Add(buffer);
                }
            }
            var applyBuffer = GetApplyPresetFrameLighting();
            buffers.Add(applyBuffer);
            return buffers;
        }

        private byte[] GetApplyPresetFrameLighting()
        {
            var lightingCommand = new PresetLightCMD(_payload);

            return lightingCommand.CreateBuffers()[0];
        }
    }
}
