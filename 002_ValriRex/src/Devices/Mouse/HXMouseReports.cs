using System;
using System.Collections.Generic;
using System.Threading;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Mouse
{
    /// <summary>
    /// The feature-report framing shared by the HX profile mice (Core, FPS Pro, Raid, Surge), the
    /// same as the HX keyboards: byte 0 is report 7, byte 1 the HXMouseCommandType, byte 2 the
    /// profile (0 is the live AP profile), byte 3 the sub-command, byte 4 the page, byte 5 the
    /// page count, bytes 6..7 the total data length, and the data from byte 8 on. Every report is
    /// acknowledged on the notification endpoint (RequestAck, SetFeatureReport, WaitAck); a Get
    /// reads the answer back with GetFeatureReport.
    /// </summary>
    internal static class HXMouseReports
    {
        private const int HeaderLength = 8;

        private const byte ReportID = 0x07;

        /// <summary>Sub-commands of SetProfileData / GetProfileData.</summary>
        internal const byte ProfileData = 0x00;
        internal const byte PresetID = 0x01;
        internal const byte DeviceInfo = 0x02;

        /// <summary>Sub-commands of SetLED / RaidSetLED.</summary>
        internal const byte LEDColors = 0x00;
        internal const byte LEDFrames = 0x01;
        internal const byte LEDTrigger = 0x02;

        /// <summary>
        /// LED mode a synced profile is stored with; the Core reads the synced preset only then.
        /// </summary>
        internal const byte SyncedLEDMode = 4;

        private static void InitReport(byte[] buffer, byte type, byte profile, byte sub, int page, int pages, int length)
        {
            Utils.ZeroBuffer(buffer);
            buffer[0] = ReportID;
            buffer[1] = type;
            buffer[2] = profile;
            buffer[3] = sub;
            buffer[4] = (byte)page;
            buffer[5] = (byte)pages;
            Utils.ConvertShort2Bytes(length, buffer, 6);
        }

        private static int PageCount(int length, int pageSize)
        {
            return Math.Max(1, (length + pageSize - 1) / pageSize);
        }

        /// <summary>
        /// Writes data in as many pages as the device's report needs; delay (ms) follows each page.
        /// </summary>
        internal static void Write(SelviTecDevice device, HXMouseCommandType type, byte profile, byte sub, byte[] data, int delay)
        {
            byte[] buffer = device.CreateBuffer();
            int pageSize = buffer.Length - HeaderLength;
            int pages = PageCount(data.Length, pageSize);
            for (int page = 0; page < pages; page++)
            {
                InitReport(buffer, (byte)type, profile, sub, page, pages, data.Length);
                int count = Math.Min(pageSize, data.Length - page * pageSize);
                if (count > 0)
                {
                    Array.Copy(data, page * pageSize, buffer, HeaderLength, count);
                }

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }
            }
        }

        /// <summary>
        /// Requests length bytes page by page. Returns null when a page is not answered with the
        /// same command.
        /// </summary>
        internal static byte[] Read(SelviTecDevice device, HXMouseCommandType type, byte profile, byte sub, int length, int delay)
        {
            byte[] data = new byte[length];
            byte[] buffer = device.CreateBuffer();
            int pageSize = buffer.Length - HeaderLength;
            int pages = PageCount(length, pageSize);
            for (int page = 0; page < pages; page++)
            {
                InitReport(buffer, (byte)type, profile, sub, page, pages, length);

                device.RequestAck();
                device.SetFeatureReport(buffer);
                device.WaitAck();

                if (delay > 0)
                {
                    Thread.Sleep(delay);
                }

                byte[] reply = device.GetFeatureReport(ReportID);
                if (reply == null || reply.Length <= HeaderLength || reply[1] != (byte)type)
                {
                    return null;
                }

                int count = Math.Min(Math.Min(pageSize, reply.Length - HeaderLength), length - page * pageSize);
                Array.Copy(reply, HeaderLength, data, page * pageSize, count);
            }
            return data;
        }

        /// <summary>
        /// Writes a profile image, then each macro under its slot (SetMacro, sub-command = slot).
        /// </summary>
        internal static void WriteProfile(SelviTecDevice device, byte profile, byte[] image, Dictionary<byte, Macro> macros, int delay)
        {
            Write(device, HXMouseCommandType.SetProfileData, profile, ProfileData, image, delay);
            foreach (var macro in macros)
            {
                Write(device, HXMouseCommandType.SetMacro, profile, macro.Key, EncodeMacro(macro.Value), delay);
            }
        }

        /// <summary>
        /// Writes the onboard lighting of a profile: either the trigger fade (effect 1, speed,
        /// random flag, colours) or the frames (count, interval, bytes per frame, frame data), then
        /// the preset ID the profile was synced from.
        /// </summary>
        internal static void WriteLighting(SelviTecDevice device, HXMouseCommandType ledType, byte profile, byte[] frames, int frameCount,
            byte frameInterval, OnboardTriggerEffect trigger, byte triggerSpeed, ColorItem triggerColor, Guid id, int delay)
        {
            if (trigger != OnboardTriggerEffect.None && triggerColor != null)
            {
                var colors = new List<byte> { (byte)trigger, triggerSpeed, (byte)(triggerColor.IsRandom ? 1 : 0) };
                foreach (var stop in triggerColor.Colors)
                {
                    colors.Add(stop.Color.R);
                    colors.Add(stop.Color.G);
                    colors.Add(stop.Color.B);
                }
                Write(device, ledType, profile, LEDTrigger, colors.ToArray(), delay);
            }
            else
            {
                var data = new byte[3 + frames.Length];
                data[0] = (byte)frameCount;
                data[1] = frameInterval;
                data[2] = (byte)(frameCount > 0 ? frames.Length / frameCount : 0);
                Array.Copy(frames, 0, data, 3, frames.Length);
                Write(device, ledType, profile, LEDFrames, data, delay);
            }

            Write(device, HXMouseCommandType.SetProfileData, profile, PresetID, id.ToByteArray(), delay);
        }

        /// <summary>
        /// Encodes a macro as in the HX keyboards: the play count (big-endian), then one 3-byte step
        /// per event: delay high byte with bit 7 set for a press, delay low byte, key code. Mouse
        /// buttons use 0xB7 (left), 0xB8 (right), 0xB9 (middle), 0xBA/0xBB (back/forward) and the
        /// wheel 0xC0 (up) / 0xC1 (down).
        /// </summary>
        internal static byte[] EncodeMacro(Macro macro)
        {
            var data = new List<byte>();
            ushort playTimes = (ushort)(macro.PlayMode == MacroPlayMode.Once ? 1 : Math.Max(1, macro.PlayTimes));
            data.Add((byte)(playTimes >> 8));
            data.Add((byte)(playTimes & 0xFF));

            for (int i = 0; i < macro.Items.Count; i++)
            {
                var item = macro.Items[i];
                ushort delta = 0;
                if (i > 0)
                {
                    long time = macro.UseStandardTiming ? macro.StandardTiming : item.Time;
                    // Capped at 32767 so bit 15 stays free for the press flag.
                    delta = (ushort)Math.Max(0, Math.Min(time, 32767));
                }

                byte code = 0;
                bool pressed = false;
                if (item.Type == MacroType.Keyboard)
                {
                    // 256 and 260 are key downs (also with Alt held).
                    pressed = item.Action == 256 || item.Action == 260;
                    code = item.KeyData;
                }
                else
                {
                    switch (item.Action)
                    {
                        case 513: code = 0xB7; pressed = true; break;
                        case 514: code = 0xB7; break;
                        case 516: code = 0xB8; pressed = true; break;
                        case 517: code = 0xB8; break;
                        case 519: code = 0xB9; pressed = true; break;
                        case 520: code = 0xB9; break;
                        case 523:
                        case 524:
                            code = (item.Data & 0x20000u) != 0 ? (byte)0xBB : (byte)0xBA;
                            pressed = item.Action == 523;
                            break;
                        case 522:
                            code = (short)((item.Data >> 16) & 0xFFFF) > 0 ? (byte)0xC0 : (byte)0xC1;
                            pressed = true;
                            break;
                    }
                }

                if (pressed)
                {
                    delta |= 0x8000;
                }
                data.Add((byte)(delta >> 8));
                data.Add((byte)(delta & 0xFF));
                data.Add(code);
            }
            return data.ToArray();
        }
    }
}
