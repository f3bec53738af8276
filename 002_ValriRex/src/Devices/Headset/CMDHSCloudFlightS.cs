/*
 * Defines one command object per headset request. Each Execute gets a zeroed buffer from
 * device.CreateBuffer(), sets fixed header bytes, a selector and a payload, sends the buffer with
 * SetOutputReport and then sleeps for a fixed delay. Some commands then read the reply with
 * GetInputReport and copy fields into public properties. Callers set the input properties, or pass
 * constructor arguments, before Execute and read the result properties afterwards. Most requests
 * put 0x68,0x4A,0x8E in bytes 7–9. The angle, gain and EQ requests use 0x30,0x2B,0xAE there and
 * carry 4‑byte values from offset 10.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ValriRex.Common;
using ValriRex.Model.Headset;

namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Adds nothing to HXCommandBase beyond a protected constructor, so only the concrete commands
    /// below can be created.
    /// </summary>
    public abstract class CMDHSCloudFlightSBase : HXCommandBase
    {
        protected CMDHSCloudFlightSBase()
        {
        }
    }

    /// <summary>
    /// Does not override Execute, so running it does whatever HXCommandBase defines.
    /// </summary>
    public class CMDHSCloudFlightSShowLighting : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSShowLighting()
        {

        }
    }

    public class CMDHSCloudFlightSGetDeviceInfo : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSGetDeviceInfo()
        {
        }
        /// <summary>
        /// Assigned only when the first reply echoes 0xBB and 0x01 in bytes 2 and 3. Otherwise it
        /// keeps its previous value, which is 0 on a new instance.
        /// </summary>
        public byte DongleState { get; set; }

        /// <summary>
        /// Does two request/reply rounds on one buffer. The first uses sub‑code 0x01 in byte 15 and
        /// the second uses 0x11, the same request CMDHSCloudFlightSGetFW sends. Only the first
        /// reply is parsed. If the first read returns null, the method returns before the second
        /// round is sent.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x01;
            device.SetOutputReport(report);
            // The read happens only after this fixed 50 ms wait, so the parsed bytes are whatever
            // input report is available at that point.
            Thread.Sleep(50);
            var input = device.GetInputReport(0);
            if (input == null) return;
            if (input[2] == 0xBB && input[3] == 0x01)
            {
                DongleState = input[4];
            }

            // Clearing the whole buffer before rebuilding the request means only the bytes set
            // below are non-zero in the second request.
            Utils.ZeroBuffer(report);
            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x11;
            device.SetOutputReport(report);
            Thread.Sleep(50);
            input = device.GetInputReport(0);

        }

    }

    public class CMDHSCloudFlightSGetDeviceState : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSGetDeviceState()
        {
        }
        public bool DSPStatus { get; set; }
        public float GameMixer { get; set; }
        public float ChatMixer { get; set; }
        public bool SurroundSound { get; set; }
        public bool Sidetone { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x00;
            report[4] = 0xFF;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            device.SetOutputReport(report);
            Thread.Sleep(50);
            var input = device.GetInputReport(0);
            if (input == null) return;

            // Both mixers are read as Q8.8 fixed point, meaning a 16-bit raw value divided by 256.
            // For example, a raw value of 384 gives 1.5 and 128 gives 0.5. The game value comes
            // from offset 16 and the chat value from offset 20.
            GameMixer = Utils.Bytes2Q8_8Float(input, 16);
            ChatMixer = Utils.Bytes2Q8_8Float(input, 20);
            // Each flag tests one bit. Mask 2 is bit 1 of byte 12 and mask 16 is bit 4 of byte 14.
            // For example, byte 12 = 0x03 gives SurroundSound true and 0x01 gives false.
            SurroundSound = (input[12] & 2) == 2;
            Sidetone = (input[14] & 16) == 16;
        }
    }

    public class CMDHSCloudFlightSGetButtons : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSGetButtons()
        {
        }

        public int Button1 { get; set; }
        public int Button2 { get; set; }
        public int Button3 { get; set; }
        public int Button4 { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x00;
            // Uses the same 0x9D selector as CMDHSCloudFlightSSetButtons. Here byte 2 is 0x00 and
            // byte 5 is 0x01, where that command writes 0x02 and 0x00.
            report[4] = 0x9D;
            report[5] = 0x01;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            device.SetOutputReport(report);
            Thread.Sleep(50);
            // The report read here is not stored, so Button1–Button4 keep their current values.
            device.GetInputReport(0);
        }
    }

    public class CMDHSCloudFlightSGetBatteryInfo : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSGetBatteryInfo()
        {
        }

        public byte Battery { get; set; }

        /// <summary>
        /// Sends sub-code 0x02 and waits 50 ms. This method reads no input report.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x02;
            device.SetOutputReport(report);
            Thread.Sleep(50);
        }
    }

    public class CMDHSCloudFlightSGetChargeStatus : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSGetChargeStatus()
        {
        }

        public ChargingStatus Status { get; set; }

        /// <summary>
        /// Sends sub-code 0x03 and waits 50 ms. Status is not assigned here.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x03;
            device.SetOutputReport(report);
            Thread.Sleep(50);
        }
    }

    public class CMDHSCloudFlightSGetFW : CMDHSCloudFlightSBase
    {
        public int Version { get; set; }
        public int DongleVersion { get; set; }

        /// <summary>
        /// Sends exactly the same request as the second round of CMDHSCloudFlightSGetDeviceInfo.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x11;
            device.SetOutputReport(report);
            Thread.Sleep(50);
            var input = device.GetInputReport(0);
            if (input == null) return;
            // Only a reply with 0xBB and sub-code 0x11 is parsed. Each version is two bytes packed
            // as first*100+second, so bytes 2 and 5 give 205. DongleVersion uses bytes 4 and 5,
            // and Version uses bytes 6 and 7.
            if (input[2] == 0xBB && input[3] == 0x11)
            {
                DongleVersion = input[4];
                DongleVersion *= 100;
                DongleVersion += input[5];
                Version += input[6];
                Version *= 100;
                Version += input[7];
            }
        }
    }

    public class CMDHSCloudFlightSSetDSPMode : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSSetDSPMode()
        {
            Mode = 0x01;
        }

        public byte Mode { get; set; }
        public bool Enabled { get; set; }

        /// <summary>
        /// Sends the same report three times, changing only byte 10 to 0x01, 0x02 and then 0x08.
        /// Byte 14 holds Enabled as 1 or 0 in all three. Each write is followed by a 50 ms wait and
        /// an input read whose result is discarded.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x0D;
            report[4] = 0x9B;
            report[5] = 0x01;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x01;
            report[14] = (byte) (Enabled ? 1 : 0);
            device.SetOutputReport(report);
            Thread.Sleep(50);
            device.GetInputReport();
            report[10] = 0x02;
            device.SetOutputReport(report);
            Thread.Sleep(50);
            device.GetInputReport();
            report[10] = 0x08;
            device.SetOutputReport(report);
            Thread.Sleep(50);
            device.GetInputReport();
        }
    }

    public class CMDHSCloudFlightSSetButtonMode : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSSetButtonMode()
        {
            RawMode = false;
        }

        public bool RawMode { get; set; }

        public byte DongleState { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[5] = 0x00;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x12;
            // Byte 16 is the only byte that depends on RawMode: 0x01 when it is true, 0x00
            // otherwise.
            if (RawMode)
            {
                report[16] = 0x01;
            }
            else
            {
                report[16] = 0x00;
            }
            device.SetOutputReport(report);
            Thread.Sleep(50);
            device.GetInputReport(0);
        }
    }

    public class CMDHSCloudFlightSSetButtons : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSSetButtons()
        {
        }

        public byte Button1 { get; set; }
        public byte Button2 { get; set; }
        public byte Button3 { get; set; }
        public byte Button4 { get; set; }

        /// <summary>
        /// Writes four reports on one buffer, one per button. Each write changes only byte 10 (slot
        /// 0–3) and byte 14 (that button's value). There is a 100 ms pause after each write and no
        /// read, so Execute sleeps at least 400 ms in total.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9D;
            report[5] = 0x00;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x00;
            report[14] = Button1;
            device.SetOutputReport(report);
            Thread.Sleep(100);
            report[10] = 0x01;
            report[14] = Button2;
            device.SetOutputReport(report);
            Thread.Sleep(100);
            report[10] = 0x02;
            report[14] = Button3;
            device.SetOutputReport(report);
            Thread.Sleep(100);
            report[10] = 0x03;
            report[14] = Button4;
            device.SetOutputReport(report);
            Thread.Sleep(100);
        }
    }

    public class CMDHSCloudFlightSSet7_1Angle : CMDHSCloudFlightSBase
    {
        /// <summary>
        /// A null angle is accepted here; Execute then returns without sending anything.
        /// </summary>
        public CMDHSCloudFlightSSet7_1Angle(SpeakerAngle angle)
        {
            Angle = angle;
        }

        public SpeakerAngle Angle { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            if (Angle == null) return;

            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x0D;
            report[4] = 0x41;
            // Byte 4 = 0x41 with byte 6 = 0x02 separates this request from the TuneEQ reports,
            // which share 0x41 but set byte 6 to 0x0A or 0x0B.
            report[6] = 0x02;
            report[7] = 0x30;
            report[8] = 0x2B;
            report[9] = 0xAE;

            // Eight speaker values are packed at a 4-byte stride from offset 10, so the last,
            // BiasSpeaker, starts at offset 38.
            Utils.ConvertInt2Bytes(Angle.RightSpeaker, report, 10);
            Utils.ConvertInt2Bytes(Angle.LeftSpeaker, report, 14);
            Utils.ConvertInt2Bytes(Angle.SurroundRightSpeaker, report, 18);
            Utils.ConvertInt2Bytes(Angle.SurroundLeftSpeaker, report, 22);
            Utils.ConvertInt2Bytes(Angle.RearRightSpeaker, report, 26);
            Utils.ConvertInt2Bytes(Angle.RearLeftSpeaker, report, 30);
            Utils.ConvertInt2Bytes(Angle.CenterSpeaker, report, 34);
            Utils.ConvertInt2Bytes(Angle.BiasSpeaker, report, 38);

            device.SetOutputReport(report);
            Thread.Sleep(50);
        }
    }

    public class CMDHSCloudFlightSSet7_1Gains : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSSet7_1Gains(VirtualSurroundProfile profile)
        {
            Profile = profile;
        }

        public VirtualSurroundProfile Profile { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            if (Profile == null) return;

            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x0D;
            // Differs from the angle request only in byte 4 (0x42 here) and in how the payload is
            // encoded.
            report[4] = 0x42;
            report[6] = 0x02;
            report[7] = 0x30;
            report[8] = 0x2B;
            report[9] = 0xAE;

            // Q8.23 scales each float by 2^23 into a 32-bit value, so 1.0 becomes 8388608 and 0.5
            // becomes 4194304. The nine values run from offset 10 to Zoom at 42, each 4 bytes
            // apart.
            Utils.ConvertQ8_23Float2Bytes(Profile.RightSpeaker, report, 10);
            Utils.ConvertQ8_23Float2Bytes(Profile.LeftSpeaker, report, 14);
            Utils.ConvertQ8_23Float2Bytes(Profile.SurroundRightSpeaker, report, 18);
            Utils.ConvertQ8_23Float2Bytes(Profile.SurroundLeftSpeaker, report, 22);
            Utils.ConvertQ8_23Float2Bytes(Profile.RearRightSpeaker, report, 26);
            Utils.ConvertQ8_23Float2Bytes(Profile.RearLeftSpeaker, report, 30);
            Utils.ConvertQ8_23Float2Bytes(Profile.CenterSpeaker, report, 34);
            Utils.ConvertQ8_23Float2Bytes(Profile.BiasSpeaker, report, 38);
            Utils.ConvertQ8_23Float2Bytes(Profile.Zoom, report, 42);

            device.SetOutputReport(report);
            Thread.Sleep(50);
        }
    }

    public class CMDHSCloudFlightSTuneEQ : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSTuneEQ()
        {
            // The list is created here and cannot be replaced, so callers add their bands to EQs
            // before calling Execute.
            EQs = new List<EQSetting>();
        }

        public List<EQSetting> EQs { get; private set; }

        public override void Execute(SelviTecDevice device)
        {
            // With no bands queued, nothing is sent and no delay is taken.
            if (EQs.Count == 0) return;

            var report = device.CreateBuffer();

            for (var i = 0; i < EQs.Count; i++)
            {
                var setting = EQs[i];

                // Each band is sent twice, with byte 6 set to 0x0A and then 0x0B. N bands
                // therefore produce 2N reports and at least N×100 ms of sleep; ten bands take
                // about one second.
                for (var j = 0; j < 2; j++)
                {
                    Utils.ZeroBuffer(report);

                    report[0] = 0x06;
                    report[2] = 0x0D;
                    report[4] = 0x41;
                    report[6] = (byte) (0x0A + j);
                    report[7] = 0x30;
                    report[8] = 0x2B;
                    report[9] = 0xAE;

                    // Band id, filter type and frequency are written as ints at offsets 10, 14 and
                    // 18. The Q factor and gain are written in Q8.23 at offsets 22 and 26.
                    Utils.ConvertInt2Bytes(setting.BandID, report, 10);
                    Utils.ConvertInt2Bytes(setting.FilterType, report, 14);
                    Utils.ConvertInt2Bytes(setting.Frequency, report, 18);
                    Utils.ConvertQ8_23Float2Bytes(setting.QFactor, report, 22);
                    Utils.ConvertQ8_23Float2Bytes(setting.Gain, report, 26);

                    device.SetOutputReport(report);
                    Thread.Sleep(50);
                }
            }
        }
    }

    public class CMDHSCloudFlightSEnableSound : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSEnableSound()
        {
        }

        public bool Enabled { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x13;
            // Sub-code 0x13 with Enabled written as 1 or 0 in byte 16.
            report[16] = (byte) (Enabled ? 1 : 0);
            device.SetOutputReport(report);
            Thread.Sleep(50);
        }
    }

    public class CMDHSCloudFlightSSetSidetone : CMDHSCloudFlightSBase
    {
        public bool On { get; set; }

        public CMDHSCloudFlightSSetSidetone()
        {
        }

        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            // Sub-code 0x19 with On written as 1 or 0 in byte 16. This is followed by a longer 100
            // ms wait than most commands.
            report[15] = 0x19;
            report[16] = (byte) (On ? 1 : 0);
            device.SetOutputReport(report);
            Thread.Sleep(100);
        }
    }

    public class CMDHSCloudFlightSChangeSidetoneVolume : CMDHSCloudFlightSBase
    {
        public CMDHSCloudFlightSChangeSidetoneVolume()
        {
        }

        public int Volume { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            var report = device.CreateBuffer();

            report[0] = 0x06;
            report[2] = 0x02;
            report[4] = 0x9A;
            report[7] = 0x68;
            report[8] = 0x4A;
            report[9] = 0x8E;
            report[10] = 0x0A;
            report[14] = 0xBB;
            report[15] = 0x0C;
            // The explicit cast keeps only the low 8 bits in the default unchecked context, so 300
            // is sent as 44 and -1 as 255.
            report[16] = (byte) Volume;
            device.SetOutputReport(report);
            Thread.Sleep(50);
        }
    }
}
