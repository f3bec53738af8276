using System;
using System.Collections.Generic;
using System.Threading;
using ValriRex.Common;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Writes the onboard lighting: the effect report (0xD2, trigger fade or frame lighting), the
    /// frame header (0xD9), the frames (0xDB 0x55, 0xDA packets, 0xDB 0xAA) and then saves (0xDE).
    /// The sync is complete when the mouse echoes 0xDE, which the device marks in SyncCompleted.
    /// Handler reports progress from 0 to 10000. The reports go out through the plain
    /// SetOutputReport, as in the FPS Pro 2 sync, because the mouse's keyed SetOutputReport drops
    /// everything while Synchronizing.
    /// </summary>
    public class CMDMSPulsefireHasteWirelessSync : CMDMSPulsefireHasteWirelessBase
    {
        public List<List<LightingItem>> Frames { get; set; }

        public byte FrameInterval { get; set; }

        public OnboardTriggerEffect TriggerEffect { get; set; }

        public byte TriggerSpeed { get; set; }

        public ColorItem TriggerColor { get; set; }

        public int Brightness { get; set; }

        public bool SyncCompleted { get; set; }

        public CMDMSPulsefireHasteWirelessSync()
        {
            TriggerEffect = OnboardTriggerEffect.None;
            Brightness = 100;
            Skip = false;
            ResetLighting = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Six bytes per frame, the first item's colour written twice (both colour slots).
            var rgb = new byte[Frames.Count * 6];
            for (int f = 0; f < Frames.Count; f++)
            {
                if (Frames[f].Count == 0)
                    continue;
                var color = Frames[f][0].Color;
                rgb[f * 6 + 0] = color.R;
                rgb[f * 6 + 1] = color.G;
                rgb[f * 6 + 2] = color.B;
                rgb[f * 6 + 3] = color.R;
                rgb[f * 6 + 4] = color.G;
                rgb[f * 6 + 5] = color.B;
            }

            // Ten frames (60 bytes) go in each 0xDA packet.
            var count = Frames.Count;
            var packets = count / 10;
            if (count % 10 > 0)
                packets++;
            bool frameLighting = TriggerEffect == OnboardTriggerEffect.None;
            // Steps: effect, header, then (frames only) start, packets, end; then the save.
            int total = 3 + (frameLighting ? packets + 2 : 0);
            int step = 0;
            Handler?.Invoke(this, 0);

            var b = new byte[65];
            b[1] = 0xD2;
            b[2] = 0x20;
            b[4] = 0x08;
            if (!frameLighting)
            {
                // Trigger fade: 0x30 with the colour type in the low bits.
                b[3] = 0x30;
                if (TriggerColor.IsRandom)
                {
                    b[3] |= 0x03;
                }
                else
                {
                    switch (TriggerColor.Type)
                    {
                        case ColorType.Solid:
                            b[5] = TriggerColor.GetSolidColor().R;
                            b[6] = TriggerColor.GetSolidColor().G;
                            b[7] = TriggerColor.GetSolidColor().B;
                            break;
                        case ColorType.TwoSolid:
                            b[3] |= 0x01;
                            b[5] = TriggerColor.Colors[0].Color.R;
                            b[6] = TriggerColor.Colors[0].Color.G;
                            b[7] = TriggerColor.Colors[0].Color.B;
                            b[8] = TriggerColor.Colors[1].Color.R;
                            b[9] = TriggerColor.Colors[1].Color.G;
                            b[10] = TriggerColor.Colors[1].Color.B;
                            break;
                        case ColorType.Gradiential:
                            // A gradient fade sets the same low bits as a random colour.
                            b[3] |= 0x03;
                            b[5] = TriggerColor.Colors[0].Color.R;
                            b[6] = TriggerColor.Colors[0].Color.G;
                            b[7] = TriggerColor.Colors[0].Color.B;
                            b[8] = TriggerColor.Colors[1].Color.R;
                            b[9] = TriggerColor.Colors[1].Color.G;
                            b[10] = TriggerColor.Colors[1].Color.B;
                            break;
                    }
                }
                b[12] = TriggerSpeed;
            }
            else
            {
                b[5] = 0xFF;
                b[6] = 0xFF;
                b[7] = 0xFF;
            }
            b[11] = (byte)Brightness;
            device.SetOutputReport(b);
            Thread.Sleep(10);
            Handler?.Invoke(this, (int)(++step * 1000f / total));

            // Frame header: 0x55 enables frame lighting, 0xAA leaves the trigger effect running.
            Utils.ZeroBuffer(b);
            b[1] = 0xD9;
            b[4] = 0x03;
            b[5] = frameLighting ? (byte)0x55 : (byte)0xAA;
            b[6] = (byte)count;
            // Sent as given: FlushSyncFramesToDevice already took 15 ms off the frame time.
            b[7] = FrameInterval;
            device.SetOutputReport(b);
            Thread.Sleep(10);
            Handler?.Invoke(this, (int)(++step * 1000f / total));

            if (frameLighting)
            {
                Utils.ZeroBuffer(b);
                b[1] = 0xDB;
                b[2] = 0x55;
                device.SetOutputReport(b);
                Thread.Sleep(10);
                Handler?.Invoke(this, (int)(++step * 1000f / total));

                for (var i = 0; i < packets; i++)
                {
                    Utils.ZeroBuffer(b);
                    b[1] = 0xDA;
                    b[2] = (byte)count;
                    b[3] = (byte)i;
                    b[4] = (byte)Math.Min(60, rgb.Length - i * 60);
                    Array.Copy(rgb, i * 60, b, 5, b[4]);
                    device.SetOutputReport(b);
                    Thread.Sleep(10);
                    Handler?.Invoke(this, (int)(++step * 1000f / total));
                }

                Utils.ZeroBuffer(b);
                b[1] = 0xDB;
                b[2] = 0xAA;
                device.SetOutputReport(b);
                Thread.Sleep(10);
                Handler?.Invoke(this, (int)(++step * 1000f / total));
            }

            // Save; the input handler sets SyncCompleted when the 0xDE echo arrives.
            SyncCompleted = false;
            Utils.ZeroBuffer(b);
            b[1] = 0xDE;
            b[2] = 0xFF;
            device.SetOutputReport(b);

            var to = 100;
            while (to > 0 && !SyncCompleted)
            {
                Thread.Sleep(50);
                to--;
            }

            if (!SyncCompleted)
            {
                Logger.WriteLine("Pulsefire Haste Wireless: sync was not confirmed by the mouse.");
            }

            device.ClearLightingCommands();
            Handler?.Invoke(this, 10000);
        }
    }
}
