/*
 * Writes a preset and its lighting to the device as one sequence, calling Handler at the start and
 * the end. It runs the profile, key assignment and DPI commands for ProfileID in that order, then
 * sends the trigger-effect report and the frame-lighting header. When frame lighting stays
 * enabled, it streams the RGB frame bytes given to the constructor. It then writes the 16 bytes of
 * ID, sets the polling rate from Setting, runs CMDMSPulsefireFPSPro2Save with SaveType 0xFF,
 * applies profile 0 again and clears the device's queued lighting commands. Every report is sent
 * on the calling thread with fixed sleeps between them.
 */
using System;
using System.Threading;
using ValriRex.Common;
using ValriRex.Model;
using ValriRex.Model.Mouse;

namespace ValriRex.Devices.Mouse
{
    public class CMDMSPulsefireFPSPro2Sync : CMDMSPulsefireFPSPro2Base
    {
        public Guid ID { get; internal set; }
        /// <summary>
        /// Execute clamps this into 16 to 79 and writes the clamped value back.
        /// </summary>
        public byte FrameInterval { get; internal set; }

        public MousePreset Setting { get; set; }

        /// <summary>
        /// Starts true; Execute turns it off whenever TriggerEffect is not None, which also skips
        /// the frame upload.
        /// </summary>
        public bool EnabledFrameLighting { get; set; }

        public OnboardTriggerEffect TriggerEffect { get; internal set; }

        public byte TriggerSpeed { get; internal set; }

        /// <summary>
        /// Execute reads this array's length even when frame lighting is off, so it must not be
        /// null.
        /// </summary>
        private byte[] _rgb;

        public ColorItem TriggerColor { get; internal set; }

        public CMDMSPulsefireFPSPro2Sync(MousePreset setting, byte[] rgb)
        {
            Setting = setting;
            _rgb = rgb;

            EnabledFrameLighting = true;
            ResetLighting = true;
        }

        public override void Execute(SelviTecDevice device)
        {
            var b = new byte[65];
            // Handler is called with 0 here, with 1000 after all commands finish, and with 10000
            // one second later.
            Handler.Invoke(this, 0);

            var cmd1 = new CMDMSPulsefireFPSPro2ApplyProfile();
            cmd1.ProfileID = ProfileID;
            cmd1.Execute(device);

            var cmd2 = new CMDMSPulsefireFPSPro2ApplyKeyAssignment();
            cmd2.ProfileID = ProfileID;
            cmd2.Setting = Setting;
            cmd2.Execute(device);

            var cmd3 = new CMDMSPulsefireFPSPro2ApplyDPISettings();
            cmd3.Setting = Setting;
            cmd3.ProfileID = ProfileID;
            cmd3.Execute(device);

            Utils.ZeroBuffer(b);

            b[1] = 0xD2;
            b[2] = 0x20;
            b[4] = 0x08;

            // A trigger effect sets byte 3 to 0x30 plus 0x03 for a random colour, 0x01 for two
            // colours and 0x00 for one. A ColorType other than Solid or TwoSolid leaves the colour
            // bytes at zero.
            if (TriggerEffect != OnboardTriggerEffect.None)
            {
                EnabledFrameLighting = false;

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
                            b[3] |= 0x00;
                            b[5] = TriggerColor.GetSolidColor().R;
                            b[6] = TriggerColor.GetSolidColor().G;
                            b[7] = TriggerColor.GetSolidColor().B;
                            break;
                        case ColorType.TwoSolid:
                            b[3] |= 0x01;
                            // TwoSolid reads Colors[0] and Colors[1], so the list needs at least
                            // two entries.
                            b[5] = TriggerColor.Colors[0].Color.R;
                            b[6] = TriggerColor.Colors[0].Color.G;
                            b[7] = TriggerColor.Colors[0].Color.B;

                            b[8] = TriggerColor.Colors[1].Color.R;
                            b[9] = TriggerColor.Colors[1].Color.G;
                            b[10] = TriggerColor.Colors[1].Color.B;
                            break;
                    }
                }

                b[11] = 0x64;
                b[12] = TriggerSpeed;
            }
            else
            {
                // With no trigger effect, byte 3 is zero, bytes 5 to 7 are 0xFF and byte 12 stays
                // zero.
                b[3] = 0x00;
                b[5] = 0xFF;
                b[6] = 0xFF;
                b[7] = 0xFF;
                b[11] = 0x64;
            }

            device.SetOutputReport(b);
            Thread.Sleep(10);

            // count is _rgb.Length / 6 with any remainder dropped, and byte 6 keeps only its low 8
            // bits.
            var count = _rgb.Length / 6;

            Utils.ZeroBuffer(b);

            b[1] = 0xD9;
            b[4] = 0x03;
            if (EnabledFrameLighting)
            {
                b[5] = 0x55;
            }
            else
            {
                b[5] = 0xAA;
            }

            b[6] = (byte)count;

            if (FrameInterval > 79)
            {
                FrameInterval = 79;
            }

            if (FrameInterval < 16)
            {
                FrameInterval = 16;
            }

            // Byte 7 is FrameInterval minus 16, so it ranges from 0 to 63; an interval of 10 is
            // sent as 0 and 100 as 63.
            b[7] = (byte)(FrameInterval - 16);

            device.SetOutputReport(b);
            Thread.Sleep(10);

            if (EnabledFrameLighting)
            {
                Utils.ZeroBuffer(b);
                // The frame packets are bracketed by 0xDB reports, with 0x55 before them and 0xAA
                // after.
                b[1] = 0xDB;
                b[2] = 0x55;
                device.SetOutputReport(b);
                Thread.Sleep(10);

                // Each 0xDA packet carries up to 60 bytes, ten units of 6, so packets is count
                // divided by 10 and rounded up. For example, 126 bytes give a count of 21 and
                // three packets of 60, 60 and 6 bytes.
                var packets = count / 10;
                if (count % 10 > 0)
                {
                    packets++;
                }

                for (var i = 0; i < packets; i++)
                {
                    Utils.ZeroBuffer(b);
                    b[1] = 0xDA;
                    b[2] = (byte)count;
                    b[3] = (byte)i;
                    if (_rgb.Length - i * 60 > 60)
                    {
                        b[4] = 60;
                    }
                    else
                    {
                        b[4] = (byte)(_rgb.Length - i * 60);
                    }

                    Array.Copy(_rgb, i * 60, b, 5, b[4]);
                    device.SetOutputReport(b);
                    Thread.Sleep(10);
                }

                Utils.ZeroBuffer(b);

                b[1] = 0xDB;
                b[2] = 0xAA;

                device.Busy = true;
                device.SetOutputReport(b);
                Thread.Sleep(50);

                // Allows up to 40 polls of 50 ms, about 2 seconds, after the closing 0xDB report.
                var to = 40;

                // wait for the device to complete
                while (to > 0 && device.Busy)
                {
                    Thread.Sleep(50);
                    to--;
                }
            }

            // Three 0xD0 reports go out with byte 3 at 0, 1 and 2. Only the first carries data:
            // the 16 bytes of ID.ToByteArray, with 16 in byte 4.
            for (byte i = 0; i < 3; i++)
            {
                Utils.ZeroBuffer(b);

                b[1] = 0xD0;
                b[2] = 0x01;
                b[3] = i;

                if (i == 0)
                {
                    b[4] = 16;
                    Array.Copy(ID.ToByteArray(), 0, b, 5, 16);
                }

                device.SetOutputReport(b);
                Thread.Sleep(10);
            }

            var cmd4 = new CMDMSPulsefireFPSPro2SetPollingRate();
            cmd4.ProfileID = ProfileID;
            // Setting.PollingRate values 8, 4, 2 and 1 become 0, 1, 2 and 3; any other value
            // leaves cmd4.PollingRate as the command initialises it.
            if (Setting.PollingRate == 8)
            {
                cmd4.PollingRate = 0;
            }

            if (Setting.PollingRate == 4)
            {
                cmd4.PollingRate = 1;
            }

            if (Setting.PollingRate == 2)
            {
                cmd4.PollingRate = 2;
            }

            if (Setting.PollingRate == 1)
            {
                cmd4.PollingRate = 3;
            }

            cmd4.Execute(device);

            var cmdsave = new CMDMSPulsefireFPSPro2Save();
            cmdsave.SaveType = 0xFF;
            cmdsave.ProfileID = ProfileID;
            cmdsave.Execute(device);

            cmd1.ProfileID = 0x00; // save the memory profile
            cmd1.Execute(device);

            device.ClearLightingCommands();

            Handler.Invoke(this, 1000);

            Thread.Sleep(1000);

            Handler.Invoke(this, 10000);
        }
    }
}
