/*
 * Builds 65-byte HID output reports for a mouse and sends them with device.SetOutputReport. The
 * profile class packs and unpacks a fixed 49-byte block, offsets 0 to 48, starting at any offset
 * in a larger buffer. Each command class derives from one base, and its inputs are set as
 * properties before Execute fills and sends the report, sometimes followed by a short sleep. The
 * base sets Skip to true and ProfileID to 0, and the lighting commands set Skip back to false.
 */
using ValriRex.Common;
using ValriRex.Model.Mouse;
using System;
using System.Threading;

namespace ValriRex.Devices.Mouse
{
	/// <summary>
	/// Block layout: byte 0 wheel effect, byte 1 logo effect, byte 2 DPI count, bytes 3-4 clutch,
	/// bytes 5-14 five two-byte DPIs, bytes 15-29 five RGB triplets, bytes 30-47 six three-byte
	/// buttons, byte 48 polling rate, so the buffer needs at least offset+49 bytes.
	/// </summary>
	public class ProfilePulsefireFPSPro2
	{
		public byte WheelEffect { get; set; }
		public byte LogoEffect { get; set; }
		public byte    DPICount { get; set; }
		public byte[]  DPIClutch { get; set; }
		public ushort[] DPIs { get; set; }
		public Common.Color[] DPIColors { get; set; }
		public byte[][] Buttons { get; set; }
		public byte PollingRate { get; set; }

		public ProfilePulsefireFPSPro2()
		{
			this.DPIClutch = new byte[2];
			this.DPIs = new ushort[5];
			this.DPIColors = new Common.Color[5];
			this.Buttons = new byte[6][];
			for (int i = 0; i < this.Buttons.Length; i++)
				this.Buttons[i] = new byte[3];
		}

		public void LoadBuffer(byte[] buffer, int offset)
		{
			this.WheelEffect = buffer[offset];
			this.LogoEffect = buffer[offset+1];
			this.DPICount = buffer[offset + 2];
			// DPIClutch gets a fresh array here, while DPIs, DPIColors and Buttons are overwritten
			// in place in the arrays sized by the constructor.
			this.DPIClutch = new byte[2];
			Array.Copy(buffer, offset + 3, this.DPIClutch, 0, 2);
			// DPI i sits at offset 5+2i, so i=4 reads bytes 13-14, just before the colours at 15.
			for (int i = 0; i < this.DPIs.Length; i++)
				this.DPIs[i] = Utils.BytesToUShort(buffer, offset + 5 + i*2);
			// Colour i starts at 15+3i, so i=4 covers bytes 27-29.
			for (int i = 0; i < this.DPIColors.Length; i++)
				this.DPIColors[i] = Color.FromRGB(buffer[offset + 15 + i * 3], buffer[offset + 15 + i * 3+1], buffer[offset + 15 + i * 3+2]);
			// Button i starts at 30+3i, so i=5 covers bytes 45-47, just before the polling rate at
			// 48.
			for (int i=0;i<this.Buttons.Length;i++)
				Array.Copy(buffer, offset + 30 + i * 3, this.Buttons[i], 0, 3);

			this.PollingRate = buffer[offset + 48];
		}

		/// <summary>
		/// Writes the same layout LoadBuffer reads, so a load followed by a write gives back the
		/// same 49 bytes; DPIClutch needs at least 2 bytes and each Buttons entry at least 3.
		/// </summary>
		public void ToBuffer(byte[] buffer, int offset)
		{
			buffer[offset] = this.WheelEffect;
			buffer[offset + 1] = this.LogoEffect;
			buffer[offset + 2] = this.DPICount;
			Array.Copy(this.DPIClutch, 0, buffer, offset + 3, 2);
			for (int i = 0; i < this.DPIs.Length; i++)
				Utils.ConvertShort2Bytes(this.DPIs[i], buffer, offset + 5 + i * 2);
			for (int i = 0; i < this.DPIColors.Length; i++)
			{
				buffer[offset + 15 + i * 3] = this.DPIColors[i].R;
				buffer[offset + 15 + i * 3+1] = this.DPIColors[i].G;
				buffer[offset + 15 + i * 3+2] = this.DPIColors[i].B;
			}
			for (int i = 0; i < this.Buttons.Length; i++)
				Array.Copy(this.Buttons[i], 0, buffer, offset + 30 + i * 3, 3);
			buffer[offset + 48] = this.PollingRate;
		}
	}

	public class CMDMSPulsefireFPSPro2Base: HXMouseCommand
	{
		public CMDMSPulsefireFPSPro2Base()
		{
			this.Skip = true;
			this.ProfileID = 0;
		}

		protected void ZeroBuffer(byte[] buffer)
		{
			Utils.ZeroBuffer(buffer);
			// InitCommand calls this first, so byte 0 is 0x7 and the command, profile and
			// sub-command land in bytes 1-3 of an otherwise zeroed buffer.
			buffer[0] = 0x7;
		}

		protected void InitCommand(byte[] buffer, byte cmd, byte profile, byte subCommand)
		{
			this.ZeroBuffer(buffer);
			buffer[1] = cmd;
			buffer[2] = profile;
			buffer[3] = subCommand;
		}
	}

	public class CMDMSPulsefireFPSPro2GetProfileData : CMDMSPulsefireFPSPro2Base
	{
		public CMDMSPulsefireFPSPro2GetProfileData()
		{
			this.Profile = new ProfilePulsefireFPSPro2();
		}

		public int Firmware { get; set; }
		public ProfilePulsefireFPSPro2 Profile { get; private set; }
		public override void Execute(SelviTecDevice device)
		{
            // Only sends the fixed 0x50/0x03 request with byte 0 set to 0; Profile and Firmware
            // keep their current values.
            var buffer = new byte[65];
            buffer[0] = 0x00;
            buffer[1] = 0x50;
            buffer[2] = 0x03;

            device.SetOutputReport(buffer);
		}
	}

	public class CMDMSPulsefireFPSPro2ApplyProfile : CMDMSPulsefireFPSPro2Base
	{
		public override void Execute(SelviTecDevice device)
		{
            // The buffer comes from the device rather than a new array, and the target profile is
            // taken from ProfileID at byte 5.
            var buffer = device.CreateBuffer();

            buffer[1] = 0xD0;
            buffer[2] = 0x04;
            buffer[3] = 0x00;
            buffer[4] = 0x01;
            buffer[5] = ProfileID;

            device.SetOutputReport(buffer);
			Thread.Sleep(10);
		}
	}

	public class CMDMSPulsefireFPSPro2BuiltinEffect : CMDMSPulsefireFPSPro2Base
	{
		public Common.Color WheelColor { get; set; }
		public Common.Color LogoColor { get; set; }
		public byte     Brightness { get; set; }
		public byte EffectType { get; set; } = 0x20;
		public byte SubEffectType { get; set; } = 2;
		public byte Speed { get; set; } = 0x20;

		public CMDMSPulsefireFPSPro2BuiltinEffect()
		{
			this.Brightness = 4;
			this.LogoColor = Color.ThemeColor;
			this.WheelColor = Color.ThemeColor;
			this.Skip = false;
		}

		public override void Execute(SelviTecDevice device)
		{
            var buffer = new byte[65];

            buffer[1] = 0xD2;
            buffer[2] = 0x20;
            // Effect and sub-effect are OR-ed into one byte, so the defaults 0x20 and 2 give 0x22.
            buffer[3] = (byte)(this.EffectType | this.SubEffectType);
            buffer[4] = 0x08;
            // Logo colour goes in bytes 5-7 and wheel colour in bytes 8-10.
            buffer[5] = this.LogoColor.R;
            buffer[6] = this.LogoColor.G;
            buffer[7] = this.LogoColor.B;
            buffer[8] = this.WheelColor.R;
            buffer[9] = this.WheelColor.G;
            buffer[10] = this.WheelColor.B;
            buffer[11] = this.Brightness;
            buffer[12] = this.Speed;

            device.SetOutputReport(buffer);
			Thread.Sleep(50);
		}
	}


	public class CMDMSPulsefireFPSPro2ShowLighting : CMDMSPulsefireFPSPro2Base
	{
		public Common.Color WheelColor { get; set; }
		public Common.Color LogoColor { get; set; }
		public byte Brightness { get; set; }

		public CMDMSPulsefireFPSPro2ShowLighting()
		{
			// SetAllLEDOff sends this command without colours: the LEDs go black.
			this.WheelColor = Color.FromRGB(0, 0, 0);
			this.LogoColor = Color.FromRGB(0, 0, 0);
			this.Brightness = 4;
			this.Skip = false;
		}

		public override void Execute(SelviTecDevice device)
		{
            var buffer = new byte[65];

            // The order here is the reverse of BuiltinEffect: wheel colour in bytes 5-7, logo
            // colour in bytes 8-10.
            buffer[1] = 0xD8;
            buffer[4] = 0x06;
            buffer[5] = this.WheelColor.R;
            buffer[6] = this.WheelColor.G;
            buffer[7] = this.WheelColor.B;
            buffer[8] = this.LogoColor.R;
            buffer[9] = this.LogoColor.G;
            buffer[10] = this.LogoColor.B;
            buffer[11] = this.Brightness;

            device.SetOutputReport(buffer);
        }
	}

    public class CMDMSPulsefireFPSPro2RestoreSettings : CMDMSPulsefireFPSPro2Base
    {
        public Color WheelColor { get; set; }
        public Color LogoColor { get; set; }
        public byte Brightness { get; set; }

        public CMDMSPulsefireFPSPro2RestoreSettings()
        {
            Brightness = 4;
            Skip = false;
        }

        public override void Execute(SelviTecDevice device)
        {
            var buffer = new byte[65];

            buffer[1] = 0xD2;
            buffer[2] = 0x20;
            buffer[3] = 0x12;
            buffer[4] = 0x06;
            // set wheel and logo to the same color!
            buffer[5] = LogoColor.R;
            buffer[6] = LogoColor.G;
            buffer[7] = LogoColor.B;
            buffer[8] = LogoColor.R;
            buffer[9] = LogoColor.G;
            buffer[10] = LogoColor.B;
            // The brightness byte is fixed at 100 here instead of taken from a property.
            buffer[11] = 100;

            device.SetOutputReport(buffer);
            Thread.Sleep(50);
        }
    }

    public class CMDMSPulsefireFPSPro2ApplyDPISettings : CMDMSPulsefireFPSPro2Base
	{
		public MousePreset Setting { get; set; }

		public CMDMSPulsefireFPSPro2ApplyDPISettings()
		{
		}

		public override void Execute(SelviTecDevice device)
		{
            var buffer = new byte[65];

            // Setting must be non-null. Each stage sends two reports, sub-command 0x02 for the
            // value and 0x03 for the colour. The value is Dpi/50, so 1600 is stored as 32.
            for (int i=0;i<this.Setting.DPIs.Count;i++)
			{
				DPI d = this.Setting.DPIs[i];
				// The buffer is reused, so it is cleared before each report to keep bytes from the
				// previous one out.
				Utils.ZeroBuffer(buffer);
				buffer[1] = 0xD3;
				buffer[2] = 0x02;
				buffer[3] = (byte)(i);
				buffer[4] = 0x02;
				Utils.ConvertShort2Bytes((ushort)(d.Dpi/50), buffer, 5);
                device.SetOutputReport(buffer);
				Thread.Sleep(10);

				Utils.ZeroBuffer(buffer);
				buffer[1] = 0xD3;
				buffer[2] = 0x03;
				buffer[3] = (byte)(i);
				buffer[4] = 0x03;
				buffer[5] = d.Color.R;
				buffer[6] = d.Color.G;
				buffer[7] = d.Color.B;
				device.SetOutputReport(buffer);
				Thread.Sleep(10);
			}

			Utils.ZeroBuffer(buffer);
			buffer[1] = 0xD3;
			buffer[2] = 0x01;
			buffer[3] = 0;
			buffer[4] = 1;
			// Sets one bit per stage: 3 stages give 0x07 and 5 give 0x1F. From a ninth stage on,
			// the shifted bit no longer fits in the byte and is lost.
			for (int i = 0; i < this.Setting.DPIs.Count; i++)
				buffer[5] |= (byte)(1 << i); 

			device.SetOutputReport(buffer);
			Thread.Sleep(10);

			Utils.ZeroBuffer(buffer);
			buffer[1] = 0xD3;
			buffer[2] = 0x00;
			buffer[3] = 0;
			buffer[4] = 1;
			// Sends the selected stage index last, after all stage values, colours and the mask.
			buffer[5] = (byte)this.Setting.DPIStage;
			device.SetOutputReport(buffer);
			Thread.Sleep(10);

			// Clearing Setting means a second Execute without assigning a new preset throws
			// NullReferenceException at the loop.
			this.Setting = null;
		}
	}

    public class CMDMSPulsefireFPSPro2SetPollingRate: CMDMSPulsefireFPSPro2Base 
	{
		public byte PollingRate { get; set; }

		public CMDMSPulsefireFPSPro2SetPollingRate()
		{
			// The polling rate byte defaults to 3 and is sent as-is in byte 5, followed by a 100
			// ms pause.
			this.PollingRate = 3;
		}

		public override void Execute(SelviTecDevice device)
		{
            var buffer = new byte[65];

            Utils.ZeroBuffer(buffer);
			buffer[1] = 0xD0;
			buffer[2] = 0x0;
			buffer[3] = 0;
			buffer[4] = 0x1;
			buffer[5] = this.PollingRate;
            device.SetOutputReport(buffer);
			Thread.Sleep(100);
		}
	}
}
