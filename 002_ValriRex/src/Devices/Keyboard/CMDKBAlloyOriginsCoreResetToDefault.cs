/*
 * Backs up and restores a keyboard's stored settings, one output report and its matching reply at
 * a time. With Restoring false, Execute reads profile data, LED info, the 768-byte key matrix,
 * every macro the matrix points to and game-mode data into fields. With Restoring true, it writes
 * LED info, key matrix, macros and game mode back, then sends report 0x95 with ProfileID. A backup
 * run must therefore come first on the same instance. Only the backup path calls Handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValriRex.Devices.Keyboard
{
    public class CMDKBAlloyOriginsCoreResetToDefault : CMDKBAlloyOriginsCoreBase
    {
        private byte[] profileData;
        /// <summary>
        /// Full reply to report 0x20; restore copies its bytes 5 to 27 (0x17 bytes) back unchanged.
        /// </summary>
        private byte[] ledInfo;
        /// <summary>
        /// Holds 96 entries of 8 bytes each; when byte 4 of an entry is 0x02, byte 7 holds that
        /// key's macro index.
        /// </summary>
        private byte[] keymatrix;
        /// <summary>
        /// Keys are macro indexes taken from key-matrix entries. A repeated index keeps the last
        /// macro read, and each backup run starts from an empty set.
        /// </summary>
        private Dictionary<byte, byte[]> macros;
        /// <summary>
        /// Reply to report 0x14; restore sends back bytes 5 to 9 only.
        /// </summary>
        private byte[] gameMode;

        /// <summary>
        /// False makes Execute read the device into the fields, true makes it write them back.
        /// </summary>
        public bool Restoring { get; set; }

        public CMDKBAlloyOriginsCoreResetToDefault()
        {
            Restoring = false;
            keymatrix = new byte[768];
            macros = new Dictionary<byte, byte[]>();
        }

        public override void Execute(SelviTecDevice device)
        {
            byte[] buf = device.CreateBuffer();
            byte reportID;

            // Needs a prior backup run on this instance, since ledInfo and gameMode are only
            // filled on that path.
            if (Restoring)
            {
                reportID = 0xA0;
                InitCommand(buf, reportID);
                buf[2] = 0x01;
                buf[4] = 0x17;
                Array.Copy(ledInfo, 0x05, buf, 0x05, 0x17);

                device.SetOutputReport(reportID, buf);
                device.GetInputReport(reportID);

                // Sends the key matrix in chunks numbered 1 to 13: twelve chunks of 60 bytes give
                // 720, and a final 48-byte chunk reaches exactly 768.
                for (int i = 0; i < 13; i++)
                {
                    reportID = 0xB0;
                    InitCommand(buf, reportID);
                    buf[2] = 1;
                    buf[3] = (byte)(i + 1);
                    buf[4] = 0x3C;
                    if (i == 12)
                    {
                        buf[4] = 0x30;
                        Array.Copy(keymatrix, i * 60, buf, 5, 48);
                    }
                    else
                        Array.Copy(keymatrix, i * 60, buf, 5, 60);
                    device.SetOutputReport(reportID, buf);
                    device.GetInputReport(reportID);
                }

                // Sends each macro in six chunks, with its index in buf[2] and bit 0x40 set. Byte
                // 4 gives the length, 60 five times and then 0x14 (20), so 320 bytes are read from
                // the stored macro.
                for (int c = 0; c < macros.Keys.Count; c++)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        reportID = 0xB1;
                        InitCommand(buf, reportID);
                        buf[2] |= macros.Keys.ElementAt(c);
                        buf[2] |= 0x40;
                        buf[3] = (byte)(i + 1);
                        buf[4] = 0x3C;
                        if (i == 5)
                            buf[4] = 0x14;
                        Array.Copy(macros[macros.Keys.ElementAt(c)], i * 60, buf, 5, buf[4]);
                        device.SetOutputReport(reportID, buf);
                        device.GetInputReport(reportID);
                    }
                }

                reportID = 0x94;
                InitCommand(buf, reportID, 0x01, 0x00);
                buf[4] = 0x05;
                buf[5] = gameMode[0x05];
                buf[6] = gameMode[0x06];
                buf[7] = gameMode[0x07];
                buf[8] = gameMode[0x08];
                buf[9] = gameMode[0x09];
                device.SetOutputReport(reportID, buf);
                device.GetInputReport(reportID);

                // This report is answered with a feature report rather than an input report.
                reportID = 0x95;
                InitCommand(buf, reportID);
                buf[5] = ProfileID;
                device.SetOutputReport(reportID, buf);
                device.GetFeatureReport(reportID);

                return;
            }

            reportID = 0x15;
            InitCommand(buf, reportID);
            device.SetOutputReport(reportID, buf);
            profileData = device.GetInputReport(reportID);

            reportID = 0x20;
            InitCommand(buf, reportID);
            buf[2] = 0x01;
            buf[4] = 0x00;
            device.SetOutputReport(reportID, buf);
            ledInfo = device.GetInputReport(reportID);

            // Mirrors the restore loop: 13 chunk reads at offsets i*60, with the last chunk
            // storing 48 bytes.
            for (int i = 0; i < 13; i++)
            {
                reportID = 0x30;
                InitCommand(buf, reportID);
                buf[2] = 0x01;
                buf[3] = (byte)(i + 1);
                buf[4] = 0x3C;
                device.SetOutputReport(reportID, buf);
                byte[] ret = device.GetInputReport(reportID);
                if (i == 12)
                {
                    buf[4] = 0x30;
                    Array.Copy(ret, 5, keymatrix, i * 60, 48);
                }
                else
                    Array.Copy(ret, 5, keymatrix, i * 60, 60);
            }

            // Clearing first means macros from an earlier backup do not survive. Entry 3, for
            // example, spans bytes 24 to 31, so bytes 28 and 31 are the ones checked and used.
            macros.Clear();
            for (int i = 0; i < keymatrix.Length / 8; i++)
            {
                if (keymatrix[i * 8 + 4] == 0x02)
                {
                    // 320 bytes are five 60-byte chunks plus a 20-byte last chunk, matching the
                    // six reads below.
                    byte[] macro = new byte[60 * 5 + 20];
                    for (int j = 0; j < 6; j++)
                    {
                        reportID = 0x31;
                        InitCommand(buf, reportID);
                        buf[2] = keymatrix[i * 8 + 7];
                        buf[2] |= 0x40;
                        buf[3] = (byte)(j + 1);
                        buf[4] = 0x3C;
                        if (j == 5)
                            buf[4] = 0x14;
                        device.SetOutputReport(reportID, buf);
                        Array.Copy(device.GetInputReport(reportID), 5, macro, j * 60, buf[4]);
                    }
                    macros[keymatrix[i * 8 + 7]] = macro;
                }
            }

            reportID = 0x14;
            InitCommand(buf, reportID);
            buf[2] = 0x01;
            device.SetOutputReport(reportID, buf);
            gameMode = device.GetInputReport(reportID);

            // Signals that the backup is cached, passing null as the second argument.
            if (Handler != null)
                Handler(this, null);
        }

    }
}
