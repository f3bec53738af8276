/*
 * Drives a wireless mouse over HID. Each command builds a 65-byte report whose byte 1 doubles as
 * the report ID, sends it with SetOutputReport, and usually reads an input report with the same
 * ID. ProfilePulsefireHasteWireless maps one fixed byte layout to fields, and GetProfileData fills
 * it from a response starting at byte 5. The base class's helper Execute retries a send and read
 * pair until a response arrives. ApplyDPISettings needs Setting and DPIRegValues filled before
 * each run, and it clears Setting when it finishes.
 */
using System;
using ValriRex.Common;
using ValriRex.Model.Mouse;
using System.Threading;
using ValriRex.Devices.Mouse;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// Covers 0x31 bytes from the given offset: 0x00 wheel, 0x01 logo, 0x02 count, 0x03–0x04
    /// clutch, 0x05–0x0E five 2-byte DPIs, 0x0F–0x1D five RGB triples, 0x1E–0x2F six 3-byte button
    /// entries, 0x30 polling rate. LoadBuffer and ToBuffer use exactly the same positions.
    /// </summary>
    public class ProfilePulsefireHasteWireless 
    {
        public byte WheelEffect
        {
            get;
            set;
        }

        public byte LogoEffect
        {
            get;
            set;
        }

        public byte DPICount
        {
            get;
            set;
        }

        public byte[] DPIClutch
        {
            get;
            set;
        }

        public ushort[] DPIs
        {
            get;
            set;
        }

        public Common.Color[] DPIColors
        {
            get;
            set;
        }

        public byte[][] Buttons 
        {
            get;
            set;
        }

        public byte PollingRate
        {
            get;
            set;
        }

        /// <summary>
        /// These array sizes set the loop counts in LoadBuffer and ToBuffer, so changing them moves
        /// every later field in the byte layout.
        /// </summary>
        public ProfilePulsefireHasteWireless() 
        {
            DPIClutch = new byte[2];
            DPIs = new ushort[5];
            DPIColors = new Common.Color[5];

            Buttons = new byte[6][];
            for (int i = 0; i < Buttons.Length; i++)
                Buttons[i] = new byte[3];
        }

        /// <summary>
        /// A null buffer returns early and keeps the old values, which is how a failed read in
        /// GetProfileData leaves Profile unchanged. A non-null buffer needs at least offset + 0x31
        /// bytes or an index exception is thrown.
        /// </summary>
        public void LoadBuffer(byte[] buffer, int offset)
        {
            if (buffer == null)
                return;

            WheelEffect = buffer[offset + 0x00];
            LogoEffect = buffer[offset + 0x01];
            DPICount = buffer[offset + 0x02];
            // DPIClutch gets a new array on every load, while DPIs and the Buttons rows are
            // overwritten in place, so a held reference to a Buttons row sees new data but an old
            // DPIClutch reference does not.
            DPIClutch = new byte[2];
            Array.Copy(buffer, offset + 0x3, DPIClutch, 0, 2);

            // Entry i starts at offset + 0x05 + 2i, so with offset 5 DPI 2 comes from bytes 14 and
            // 15. The byte order is whatever Utils.BytesToUShort uses.
            for (int i = 0; i < DPIs.Length; i++)
                DPIs[i] = Utils.BytesToUShort(buffer, offset + 0x05 + i * 2);

            // Entry i starts at offset + 0x0F + 3i in R, G, B order, so DPI colour 4 uses offset +
            // 0x1B to 0x1D.
            for (int i = 0; i < DPIColors.Length; i++)
                DPIColors[i] = Common.Color.FromRGB(buffer[offset + 0x0F + i * 3], buffer[offset + 0x0F + i * 3 + 1], buffer[offset + 0x0F + i * 3 + 2]);

            for (int i = 0; i < Buttons.Length; i++)
                Array.Copy(buffer, offset + 0x1E + i * 3, Buttons[i], 0, 3);

            PollingRate = buffer[offset + 0x30];
        }

        /// <summary>
        /// Writes the mirror of LoadBuffer. DPIClutch needs at least 2 bytes and every Buttons row
        /// at least 3, or Array.Copy throws.
        /// </summary>
        public void ToBuffer(byte[] buffer, int offset)
        {
            buffer[offset + 0x00] = WheelEffect;
            buffer[offset + 0x01] = LogoEffect;
            buffer[offset + 0x02] = DPICount;
            Array.Copy(DPIClutch, 0, buffer, offset + 0x3, 2);

            for (int i = 0; i < DPIs.Length; i++)
                Utils.ConvertShort2Bytes(DPIs[i], buffer, offset + 0x05 + i * 2);

            for (int i = 0; i < DPIColors.Length; i++)
            {
                buffer[offset + 0x0F + i * 3] = DPIColors[i].R;
                buffer[offset + 0x0F + i * 3 + 1] = DPIColors[i].G;
                buffer[offset + 0x0F + i * 3 + 2] = DPIColors[i].B;
            }

            for (int i = 0; i < Buttons.Length; i++)
                Array.Copy(Buttons[i], 0, buffer, offset + 0x1E + i * 3, 3);

            buffer[offset + 0x30] = PollingRate;
        }
    }

    /// <summary>
    /// Commands that change lighting set Skip to false in their constructors. The other commands
    /// keep true from here.
    /// </summary>
    public class CMDMSPulsefireHasteWirelessBase : HXMouseCommand 
    {
        public CMDMSPulsefireHasteWirelessBase()
        {
            Skip = true;
            ProfileID = 0;
        }

        protected void ZeroBuffer(byte[] buffer)
        {
            Utils.ZeroBuffer(buffer);
        }

        /// <summary>
        /// Clears the whole buffer first so no bytes from an earlier request remain, then places
        /// the command at byte 1, which is also the report ID, with profile and sub-command after
        /// it.
        /// </summary>
        protected void InitCommand(byte[] buffer, byte cmd, byte profile, byte subCommand)
        {
            ZeroBuffer(buffer);

            buffer[1] = cmd;
            buffer[2] = profile;
            buffer[3] = subCommand;
        }

        /// <summary>
        /// Sends the report and waits 10 ms before each read. It returns the first non-null input
        /// report, or null after ten failed rounds, at least about 100 ms of sleeping.
        /// </summary>
        protected byte[] Execute(SelviTecDevice device, byte[] buffer, bool debug = false)
        {
            for (int i = 0; i < 10; i++)
            {
                device.SetOutputReport((int)buffer[1], buffer);
                System.Threading.Thread.Sleep(10);

                byte[] resp = device.GetInputReport((int)buffer[1]);
                if (resp != null)
                {
                    return resp;
                }
            }

            return null;
        }
    }

    public class CMDMSPulsefireHasteWirelessCheckDeviceStatus : CMDMSPulsefireHasteWirelessBase
    {
        public bool Connected { get; set; }

        public CMDMSPulsefireHasteWirelessCheckDeviceStatus() 
        {
        }

        public override void Execute(SelviTecDevice device)
        {
            // Any device whose ProductID does not match this interface string is reported as
            // connected without a query. Only the matching interface gets the 0x46 status request.
            if (!SelviTecDeviceUtils.IsDevice(device.ProductID, new string[] { "HID#VID_03F0&PID_028E&MI_02" }))
            {
                Connected = true;
                return;
            }

            byte[] request = new byte[65];
            request[0x00] = 0x00;
            request[0x01] = 0x46;

            byte[] resp = Execute(device, request, true);
            if (resp == null)
            {
                Connected = false;
                Logger.WriteLine("Pulsefire Haste Wireless: Could not obtain connection status.");
                return;
            }

            // Both status bytes must equal 0x01. Any other pair, such as 0x01 then 0x00, gives
            // false.
            Connected = (resp[4] == 0x01 && resp[5] == 0x01);
        }
    }

    public class CMDMSPulsefireHasteWirelessGetProfileData : CMDMSPulsefireHasteWirelessBase
    {
        public int Firmware
        {
            get;
            set;
        }

        public byte ProductColor { get; set; }

        public ProfilePulsefireHasteWireless Profile { get; private set; }

        public CMDMSPulsefireHasteWirelessGetProfileData()
        {
            Profile = new ProfilePulsefireHasteWireless();
        }

        /// <summary>
        /// Sends three 0x50 requests with sub-codes 0x03, 0x00 and 0x04, 10 ms apart. A failed
        /// first request leaves Profile as it was, because LoadBuffer ignores null.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];

            request[0x00] = 0x00;
            request[0x01] = 0x50;
            request[0x02] = 0x03;
            byte[] resp = Execute(device, request, true);

            Profile.LoadBuffer(resp, 0x05);

            Thread.Sleep(10);

            // The request is zeroed between queries so only bytes 1 and 2 carry meaning in each
            // one.
            Utils.ZeroBuffer(request);

            request[0x00] = 0x00;
            request[0x01] = 0x50;
            request[0x02] = 0x00;
            resp = Execute(device, request, true);
            if (resp != null)
            {
                // Each byte is weighted as a decimal digit. Bytes 3, 2, 1, 0 give 3 + 20 + 100 + 0
                // = 123.
                Firmware = resp[0x09];
                Firmware += resp[0x0a] * 10;
                Firmware += resp[0x0b] * 100;
                Firmware += resp[0x0c] * 1000;
            }


            Thread.Sleep(10);

            Utils.ZeroBuffer(request);

            request[0x00] = 0x00;
            request[0x01] = 0x50;
            request[0x02] = 0x04;
            resp = Execute(device, request, true);

             if (resp != null)
            {
                ProductColor = resp[0x05];
            }
        }
    }

    public class CMDMSPulsefireHasteWirelessGetBatteryInfo : CMDMSPulsefireHasteWirelessBase
    {
        public bool SafeMode { get; set; }

        public CMDMSPulsefireHasteWirelessGetBatteryInfo()
        {
            SafeMode = false;
        }

        public int Capacity { get; set; }

        public ChargingStatus ChargingStatus { get; set; }

        public int LowBatteryThreshold { get; set; }

        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];

            request[0x00] = 0x00;
            request[0x01] = 0x51;

            byte[] resp = null;
            // SafeMode uses the retrying helper. Otherwise there is a single send and read, which
            // can return null at once.
            if (SafeMode) { 
                resp = Execute(device, request, true);
            }
            else
            {
                device.SetOutputReport(request[0x01], request);
                resp = device.GetInputReport(request[0x01]);
            }

            // On a null response every value and the Handler call are skipped, so earlier readings
            // stay as they were.
            if (resp == null) {
                return;
            }

            Capacity = resp[0x05];
            // Status bytes other than 0, 1 or 2 leave ChargingStatus at its previous value.
            switch (resp[0x06])
            {
                case 0: ChargingStatus = ChargingStatus.NoCharging;
                    break;
                case 1: ChargingStatus = ChargingStatus.WireCharging;
                    break;
                case 2: ChargingStatus = ChargingStatus.FullCharged;
                    break;
            }
            LowBatteryThreshold = resp[0x07];

            // Handler is called only after a successful parse, and it receives the capacity byte.
            if (Handler != null)
                Handler(this, Capacity);
        }
    }

    public class CMDMSPulsefireHasteWirelessSetProfileData : CMDMSPulsefireHasteWirelessBase
    {
        public CMDMSPulsefireHasteWirelessSetProfileData()
        {
        }
    }

   

    public class CMDMSPulsefireHasteWirelessBuiltinEffect : CMDMSPulsefireHasteWirelessBase
    {
        public Color Color1 { get; set; }

        public Color Color2 { get; set; }

        public byte Brightness { get; set; }

        public byte EffectType { get; set; }

        public byte Speed { get; set; }

        public CMDMSPulsefireHasteWirelessBuiltinEffect()
        {
            Brightness = 0x4;
            Skip = false;
        }

        /// <summary>
        /// Byte 0x04 holds 8, which matches the eight bytes from 0x05 to 0x0C: two RGB triples,
        /// brightness and speed. The input report is read and discarded.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];
            request[0x01] = 0xD2;
            request[0x02] = 0x20;
            request[0x03] = EffectType;
            request[0x04] = 8;

            request[0x05] = Color1.R;
            request[0x06] = Color1.G;
            request[0x07] = Color1.B;
            request[0x08] = Color2.R;
            request[0x09] = Color2.G;
            request[0x0A] = Color2.B;
            request[0x0B] = Brightness;
            request[0x0C] = Speed;

            device.SetOutputReport(request[0x01], request);
            device.GetInputReport(request[0x01]);
        }
    }

    public class CMDMSPulsefireHasteWirelessShowLighting : CMDMSPulsefireHasteWirelessBase
    {
        public static bool tested = false;

        public Color WheelColor { get; set; }

        public byte Brightness { get; set; }

        public CMDMSPulsefireHasteWirelessShowLighting()
        {
            // SetAllLEDOff sends this command without a colour: the LEDs go black.
            WheelColor = Color.FromRGB(0, 0, 0);
            Brightness = 0x4;
            Skip = false;
        }

        /// <summary>
        /// Sub-codes 0 and 0 with the same colour in both triples give one steady colour. Byte 0x0C
        /// stays zero because there is no speed here.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];
            request[0x01] = 0xD2;
            request[0x02] = 0;
            request[0x03] = 0;
            request[0x04] = 8;

            request[0x05] = WheelColor.R;
            request[0x06] = WheelColor.G;
            request[0x07] = WheelColor.B;
            request[0x08] = WheelColor.R;
            request[0x09] = WheelColor.G;
            request[0x0A] = WheelColor.B;
            request[0x0B] = Brightness;

            device.SetOutputReport(request[0x01], request);
            device.GetInputReport(request[0x01]);
        }
    }

    public class CMDMSPulsefireHasteWirelessRestoreSettings : CMDMSPulsefireHasteWirelessBase
    {
        public Color WheelColor { get; set; }

        public byte Brightness { get; set; }

        public CMDMSPulsefireHasteWirelessRestoreSettings()
        {
            Brightness = 0x4;
            Skip = false;
        }

        /// <summary>
        /// Sends effect 0x12 with byte 0x04 set to 6. The colour bytes stay zero and only byte 0x0B
        /// is set, to 100.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte[] request = new byte[65];
            request[0x01] = 0xD2;
            request[0x02] = 0x20;
            request[0x03] = 0x12;
            request[0x04] = 0x06;

            request[0x0B] = 100;

            device.SetOutputReport(request[0x01], request);
            device.GetInputReport(request[0x01]);
        }
    }

    public class CMDMSPulsefireHasteWirelessSetMacro : CMDMSPulsefireHasteWirelessBase
    {
        public CMDMSPulsefireHasteWirelessSetMacro()
        {
        }
    }

    public class CMDMSPulsefireHasteWirelessGetDPISettings : CMDMSPulsefireHasteWirelessBase
    {
        public override void Execute(SelviTecDevice device)
        {
            // The inherited one-argument Execute runs before this 0x53 query. The reply is read
            // but not stored.
            base.Execute(device);

            byte[] request = new byte[65];
            request[0x01] = 0x53;
            request[0x02] = 0;  // sub-function
            request[0x03] = 0;

            device.SetOutputReport(request[0x01], request);
            device.GetInputReport(request[0x01]);
        }
    }
    public class CMDMSPulsefireHasteWirelessApplyDPISettings : CMDMSPulsefireHasteWirelessBase
    {
        public MousePreset Setting { get; set; }

        public byte[] DPIRegValues { get; private set; }
        public CMDMSPulsefireHasteWirelessApplyDPISettings()
        {
            DPIRegValues = new byte[5];
        }

        /// <summary>
        /// Sends a series of 0xD3 reports without reading replies: the enable mask, then a value
        /// and a colour for each DPI, then lift-off distance, then the active stage, and finally
        /// 0xDE 0x03. Setting must not be null. More than five DPIs overrun DPIRegValues.
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = new byte[65];
            Utils.ZeroBuffer(buffer);
            buffer[0x01] = 0xD3;

            buffer[0x02] = 0x01;    // command
            buffer[0x03] = 0x00;    // sub command

            buffer[0x04] = 0x01;    // length: 1 byte

            // Bit 0 to bit 4 indicates DPI 1~5.
            for (int i = 0; i < Setting.DPIs.Count; i++)
                buffer[0x05] |= (byte)(1 << i);
            Logger.WriteLine("Set enable/disble " + Convert.ToString(buffer[0x05], 2).PadLeft(8, '0'));
            device.SetOutputReport(buffer[0x01], buffer);

            for (int i = 0; i < Setting.DPIs.Count; i++)
            {
                DPI dpi = Setting.DPIs[i];

                Logger.WriteLine(String.Format("Set DPI reg value: {0:x2} and color: {1:x4}, {2:x4}, {3:x4}", DPIRegValues[i], dpi.Color.R, dpi.Color.G, dpi.Color.B));
                Utils.ZeroBuffer(buffer);
                buffer[0x01] = 0xD3;

                buffer[0x02] = 0x02;    // command
                // The sub-command byte selects which DPI slot, from 0 to 4, gets the register
                // value from DPIRegValues, which the caller must fill.
                buffer[0x03] = (byte)i;    // sub command

                buffer[0x04] = 0x02;    // length: 2 bytes
                buffer[0x05] = DPIRegValues[i];

                device.SetOutputReport(buffer[0x01], buffer);

                Utils.ZeroBuffer(buffer);
                buffer[0x01] = 0xD3;

                buffer[0x02] = 0x03;    // command
                buffer[0x03] = (byte)i;    // sub command

                buffer[0x04] = 0x03;    // length: 3 bytes
                buffer[0x05] = dpi.Color.R;
                buffer[0x06] = dpi.Color.G;
                buffer[0x07] = dpi.Color.B;

                device.SetOutputReport(buffer[0x01], buffer);
            }

            Utils.ZeroBuffer(buffer);
            buffer[0x01] = 0xD3;

            buffer[0x02] = 0x05;    // command
            buffer[0x03] = 0x00;    // sub command

            buffer[0x04] = 0x01;    // length: 1 byte

            byte liftOffDistance = Setting.LiftOffDistance;
            // Only 2 is kept. Any other value, such as 0 or 3, is sent as 1, and it is written to
            // both bytes 0x05 and 0x06.
            if (liftOffDistance != 2)
                liftOffDistance = 1;

            buffer[0x05] = liftOffDistance;
            buffer[0x06] = liftOffDistance;
            device.SetOutputReport(buffer[0x01], buffer);

            Utils.ZeroBuffer(buffer);
            buffer[0x01] = 0xD3;

            buffer[0x02] = 0x00;    // command
            buffer[0x03] = 0x00;    // sub command

            buffer[0x04] = 0x01;    // length: 1 byte
            // The cast keeps only the low byte, so a stage of 256 would be sent as 0.
            buffer[0x05] = (byte)Setting.DPIStage;

            Logger.WriteLine(String.Format("DPI stage/index: {0}", buffer[0x05]));
            device.SetOutputReport(buffer[0x01], buffer);

            Utils.ZeroBuffer(buffer);
            buffer[0x01] = 0xDE;
            buffer[0x02] = 0x03;
            device.SetOutputReport(buffer[0x01], buffer);

            // Waits one second after the closing 0xDE report before returning. The following null
            // assignment means the next run needs a new Setting.
            Thread.Sleep(1000);

            Setting = null;
        }
    }

    public class CMDMSPulsefireHasteWirelessSetPollingRate : CMDMSPulsefireHasteWirelessBase
    {
        public byte PollingRate { get; set; }

        public CMDMSPulsefireHasteWirelessSetPollingRate()
        {
            // The default of 3 is a raw device code sent unchanged in byte 0x05, not a rate in
            // hertz.
            PollingRate =  3;
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buffer = new byte[65];
            Utils.ZeroBuffer(buffer);

            buffer[0x01] = 0xD0;
            buffer[0x02] = 0;       // command
            buffer[0x03] = 0;       // sub command

            buffer[0x04] = 1;       // 1 byte for Polling Rate
            buffer[0x05] = PollingRate;

            // The reply is read but not stored, so this command cannot report whether the device
            // accepted the rate.
            device.SetOutputReport(buffer[0x01], buffer);
            device.GetInputReport(buffer[0x01]);
        }
    }
}
