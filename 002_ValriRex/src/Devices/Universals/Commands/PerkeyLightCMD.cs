/*
 * Turns a list of keys into 64-byte lighting reports. The first report is a start command that
 * gives the number of frames. Each following frame report carries up to 20 keys as R, G, B triples
 * starting at byte 4.
 */
using ValriRex.Common;
using ValriRex.Devices.Universals.Commoms;
using System;
using System.Collections.Generic;

namespace ValriRex.Devices.Universals.Commands
{
    public class PerkeyLightCMD : UniversalCMDBase
    {
        readonly IList<KeyMap> _keys;

        public PerkeyLightCMD(IList<KeyMap> keys)
        {
            _keys = keys;
        }

        public override List<byte[]> CreateBuffers()
        {
            var results = new List<byte[]>();
            // The keys are split into 20-key frames, rounding up: 45 keys give Ceiling(2.25) = 3
            // frames, and the last frame holds only 5 keys. The count is cast to a byte at index
            // 2.
            int maxLightIndex = (int)Math.Ceiling(_keys.Count / 20.0d);
            var startCMD = new byte[64];
            startCMD[0] = RequestReports.LightingDirect.ToByte();
            startCMD[1] = 1; //start command
            startCMD[2] = (byte)maxLightIndex;
            results.Add(startCMD);

            for (byte i = 0; i < maxLightIndex; i++)
            {
                var frameCMD = new byte[64];
                frameCMD[0] = RequestReports.LightingDirect.ToByte();
                frameCMD[1] = 2; //program frame command
                frameCMD[2] = i;

                int startKey = i * 20;

                for (int k = 0; k < 20; k++)
                {
                    // Stops filling the final, partial frame once the keys run out, so the unused
                    // RGB slots in that frame stay zero.
                    if (startKey >= _keys.Count) break;

                    int bufferIdx = k * 3;
                    // Key k of the frame takes bytes 4+3k through 6+3k, so the twentieth key
                    // (k=19) ends at byte 63, the last byte of the buffer.
                    frameCMD[bufferIdx + 4] = _keys[startKey].Color.R;
                    frameCMD[bufferIdx + 5] = _keys[startKey].Color.G;
                    frameCMD[bufferIdx + 6] = _keys[startKey].Color.B;
                    startKey++;
                }

                results.Add(frameCMD);
            }

            return results;
        }
    }
}
