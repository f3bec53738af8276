/*
 * Drives one headset model over HID: it opens the device, sends preset settings as commands, and
 * keeps surround, sidetone, microphone mute and game/chat balance in step with the status the
 * headset reports. Status arrives two ways: as the reply to a status request, decoded by
 * OnDeviceStatusUpdated, and as unsolicited input reports with first byte 0x0A, decoded by
 * Device_InputReportReceived. Both read the same fields, at offsets ten bytes apart. Surround
 * changes flow from ApplySurroundSettings or ApplyPreset into ApplyGameEQ, which picks one fixed
 * twelve-band table plus a gain profile and an angle set, and adds tune, gain and angle commands.
 * The preset is read through GetSafePreset or under lock(this), and _lastGame stops ApplyGameEQ
 * from resending a table for the game it last handled.
 */
using ValriRex.Common;
using ValriRex.Common.RPCFunctions;
using ValriRex.Model;
using ValriRex.Model.Headset;
using System;
using System.Collections.Generic;
using Windows.Foundation;

using SelviTecCenter = ValriRex.Devices.SelviTecCenter;

namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudAlphaS : SelviTecHeadsetDevice<CMDHSCloudAlphaSBase, CMDHSCloudAlphaSShowLighting>
    {
        /// <summary>
        /// Starts at FakeGame, so the first ApplyGameEQ call with any other value, including
        /// Unknown or DSP_OFF, counts as a change and is not skipped.
        /// </summary>
        private KnownGames _lastGame = KnownGames.FakeGame;

        public HeadsetCloudAlphaS()
        {
            // Initialize the target model variable. Used to open the right device.
            Model = SelviTecDeviceModel.Headset_CloudAlphaS;
        }

        /// <summary>
        /// The value returned by GetInputReport is discarded here. The status request then runs at
        /// once through Execute rather than being added with AddCommand as elsewhere, and
        /// OnDeviceStatusUpdated decodes its reply.
        /// </summary>
        protected override void InitDevice()
        {
            GetInputReport();

            // We request status as part of init.
            var cmd = new CMDHSCloudAlphaSGetDeviceStatus
            {
                Handler = OnDeviceStatusUpdated,
            };

            cmd.Execute(this);
        }

        /// <summary>
        /// Connected is cleared first and set again only at the end of the full setup path. Closing
        /// for the matched id, a failed open, upgrade mode or newer built-in firmware all leave it
        /// false.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            Connected = false;
            base.OpenDevice(deviceId);
            // This notification call runs with null right after the base open, before the id,
            // version and firmware checks decide whether the device is set up.
            SendDiscordCertificateDeviceNotificationAsync(null);

            // For some reason device needs to be closed and opened again.
            //  We could use Opened event but only in case of unplugged and reconnect...
            //  But if we start NGenuity without the plugged, NGenuity wont see anything to open
            //  so this is a hack until we get to understand that...
            if (Utils.IsCultureInvariantMatch(deviceId, new string[] { "HID#VID_0951&PID_16ED&MI_05&Col01" }) &&
                IsOpened && Version > 4103)
            {
                // Returns right after closing, so for this id and version none of the setup below
                // runs and Connected stays false.
                CloseDevice();
                return;
            }

            // Setup needs all three conditions. Otherwise the device may stay open but is not
            // marked connected, gets no input report handler and receives no settings.
            if (IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                UpdateID();
                Connected = true;
                // The handler is attached only on this path, after Connected is set, so
                // unsolicited status reports are decoded only for a fully set-up device.
                Device.InputReportReceived += Device_InputReportReceived;
                SetupDevice();

                //Apply preset settings
                var preset = GetSafePreset();
                // Without a preset only the basic settings path runs, and that path still asks the
                // headset for a fresh status.
                if (preset != null)
                {
                    ApplyPresetAndEffects(preset);
                }
                else
                {
                    ApplyBasicSettings();
                }
            }
        }

        public override void ApplyGamechatSettings()
        {
            base.ApplyGamechatSettings();
        }

        public override void ApplyMicrophoneSettings()
        {
            base.ApplyMicrophoneSettings();
        }

        /// <summary>
        /// Volume is applied before the base basic settings. A status request is then added after
        /// both, and OnDeviceStatusUpdated decodes its reply.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            // Overridden to get device status based on incoming data
            ApplyVolumeSettings();
            base.ApplyBasicSettings();
            var cmd = new CMDHSCloudAlphaSGetDeviceStatus
            {
                Handler = OnDeviceStatusUpdated
            };
            AddCommand(cmd);
        }

        /// <summary>
        /// Sidetone is sent as an on flag, the inverse of the preset's muted flag: SidetoneMuted
        /// true gives On false. With no preset, nothing is sent.
        /// </summary>
        public override void ApplySidetoneSettings()
        {
            var preset = GetSafePreset();
            if (preset == null)
            {
                return;
            }
            var command = new CMDHSCloudAlphaSSetSidetone
            {
                On = !preset.Headset.SidetoneMuted
            };
            AddCommand(command);
        }

        /// <summary>
        /// Decodes the status reply. Bit 0x02 of byte 12 means surround on, bit 0x01 of byte 14 set
        /// means sidetone not muted, and bit 0x02 of byte 14 means microphone muted. The three
        /// flags are assigned directly; only the balance goes through a change callback. info must
        /// be a byte array, or the cast throws InvalidCastException.
        /// </summary>
        public void OnDeviceStatusUpdated(HXCommandBase cmd, object info)
        {
            GetSafePreset();
            var response = (byte[])info;

            var dsp = response[12];
            var sidetone = response[14];

            SurroundSound = ((dsp & 0x02) == 0x02);
            SidetoneMuted = ((sidetone & 0x01) == 0x00);
            MicrophoneMuted = ((sidetone & 0x02) == 0x02);

            var chatDb = Utils.Bytes2Q8_8Float(response, 16);
            var gameDb = Utils.Bytes2Q8_8Float(response, 20);
            chatDb = Db2Level(chatDb);
            gameDb = Db2Level(gameDb);

            // Balance is chat level minus game level, both on Db2Level's 0 to -8 scale, so it lies
            // in -8..8. Example: chat -12 dB gives -4, game -2 dB gives -1, and the balance is -4
            // - (-1) = -3.
            chatDb -= gameDb;
            var balance = (int)chatDb;

            // The callback fires only when the computed balance differs from the current
            // GameChatBalance.
            if (balance != GameChatBalance)
            {
                OnGameChatBalanceChanged(balance);
            }
        }

        public override void ApplySurroundSettings()
        {
            Preset preset = null;
            // The preset reference is copied under lock(this), the same lock ApplyGameEQ uses. The
            // rest of the method works on that copy without holding the lock.
            lock (this)
            {
                preset = Preset;
            }
            if (preset == null)
            {
                return;
            }
            // Mode is the DSPMode enum value cast to a byte. Enabled is false only for None.
            var command = new CMDHSCloudAlphaSSetDSPMode
            {
                Mode = (byte)preset.Headset.DSPMode,
                Enabled = preset.Headset.DSPMode != HeadsetDSPMode.None
            };
            // The EQ, gain and angle commands from ApplyGameEQ are added before the DSP mode
            // command. With DSP off this passes DSP_OFF. Because the preset's mode is then None,
            // ApplyGameEQ only records DSP_OFF as the last game and sends nothing, so the next
            // call with a real game counts as a change.
            ApplyGameEQ(command.Enabled ? KnownGameUtil.Game : KnownGames.DSP_OFF);
            AddCommand(command);

            // Game monitoring runs only while surround is on and the preset asks for auto
            // optimisation. Any other combination stops it.
            if (command.Enabled && preset.Headset.EQAutoOptimize)
            {
                AudioFunctions.StartHeadsetGameMonitoring();
            }
            else
            {
                AudioFunctions.StopHeadsetGameMonitoring();
            }
        }

        /// <summary>
        /// 0x3E is 62 bytes; a new array is returned on each call.
        /// </summary>
        public override byte[] CreateBuffer()
        {
            // CAS has more space for commands
            return new byte[0x3E];
        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();

            // A preset with surround on and auto optimisation off forces the shared
            // KnownGameUtil.Game to Unknown. Unknown matches no per-game branch in ApplyGameEQ, so
            // the default table is sent, unless Unknown was already the last game, in which case
            // ApplyGameEQ returns early.
            if (preset.Headset.DSPMode != HeadsetDSPMode.None && !preset.Headset.EQAutoOptimize)
            {
                KnownGameUtil.Game = KnownGames.Unknown;
                ApplyGameEQ(KnownGameUtil.Game);
            }
        }

        /// <summary>
        /// Maps a dB value to a whole-step level from 0 down to -8 using strict less-than bands.
        /// Boundaries round toward the louder level: -40 gives -7, -40.1 gives -8, -1.5 gives -1
        /// and -1 gives 0. Anything at or above -1 dB, positive values included, gives 0.
        /// </summary>
        private float Db2Level(float db)
        {
            if (db < -40f)
                return -8f;
            if (db < -30f)
                return -7f;
            if (db < -20f)
                return -6f;
            if (db < -14f)
                return -5f;
            if (db < -10f)
                return -4f;
            if (db < -6f)
                return -3f;
            if (db < -3f)
                return -2f;
            if (db < -1f)
                return -1f;

            return 0f;
        }

        /// <summary>
        /// Only reports whose first byte is 0x0A are decoded. They use the same bit layout as the
        /// status reply, but at offsets 2, 4, 6 and 10 instead of 12, 14, 16 and 20.
        /// </summary>
        private void Device_InputReportReceived(HidDevice sender, byte[] inputBuffer)
        {
            if (inputBuffer[0] != 0x0A)
            {
                // Not device status
                return;
            }

            var dspMode = (inputBuffer[2] & 0x02) == 0x02;
            // A DSP change is raised only when the decoded flag differs from SurroundSound. The
            // two mute events below are raised on every status report, whether or not anything
            // changed.
            if (SurroundSound != dspMode)
            {
                OnDSPModeChanged(dspMode);
            }

            var sidetoneMuted = (inputBuffer[4] & 0x01) == 0x00;
            OnAudioDeviceMuted(AudioDeviceType.Sidetone, sidetoneMuted, true);

            var microphoneMuted = (inputBuffer[4] & 0x02) == 0x02;
            OnAudioDeviceMuted(AudioDeviceType.Microphone, microphoneMuted, true);

            // We get float values here
            var chatDb = Utils.Bytes2Q8_8Float(inputBuffer, 6);
            var gameDb = Utils.Bytes2Q8_8Float(inputBuffer, 10);

            // Convert to game chat balance
            chatDb = Db2Level(chatDb);
            gameDb = Db2Level(gameDb);

            // Same arithmetic as in OnDeviceStatusUpdated: chat level minus game level, range
            // -8..8, with the callback raised only on a change.
            chatDb -= gameDb;
            var balance = (int)chatDb;

            if (balance != GameChatBalance)
            {
                OnGameChatBalanceChanged(balance);
            }
        }

        /// <summary>
        /// Reads input report 0x06 on demand. Returns null when there is no device or the read
        /// throws; the exception is swallowed, so callers must handle null.
        /// </summary>
        public override byte[] GetInputReport()
        {
            if (Device != null)
            {
                try
                {
                    return Device.GetInputReport(0x06);
                }
                catch (Exception)
                {
                    // May be unplugged (or blocked by another process), use null and exit
                }
            }
            return null;
        }

        /// <summary>
        /// Each table method adds twelve bands to the caller's list, BandID 0 to 11 in order, and
        /// sets both out values. ApplyGameEQ passes the numbers unchanged to the tune, gain and
        /// angle commands. Every band in this table uses FilterType 0.
        /// </summary>
        private void ApplyApexLegendsEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 1, Gain = 6 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 150, QFactor = 3, Gain = 7 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 500, QFactor = 2, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 3, Gain = -2 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 2, Gain = -7 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-14, -14, -10, -10, -14, -14, -14, -14, 0.2m);
            angle = new SpeakerAngle(330, 030, 270, 090, 240, 120, 0, 0);
        }

        private void ApplyModernWarfareEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 1, Gain = 1 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 150, QFactor = 1, Gain = 2 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 300, QFactor = 2, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 4 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 1, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 4, Gain = -2 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 3, Gain = -5 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-14, -14, -13, -13, -14, -14, -13, -14, 0.2m);
            angle = new SpeakerAngle(330, 030, 270, 090, 220, 140, 0, 0);
        }

        /// <summary>
        /// Unlike every other table, this angle set has a non-zero seventh value (120).
        /// </summary>
        private void ApplyCSGOEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 1, Gain = 4 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 150, QFactor = 1, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 500, QFactor = 1.5m, Gain = -5 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 3, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 4, Gain = -5 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-14, -14, -14, -14, -11, -11, -8, -14, 0.37m);
            angle = new SpeakerAngle(330, 030, 280, 080, 220, 240, 120, 0);
        }

        private void ApplyForniteEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 1, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 150, QFactor = 1, Gain = 7 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 300, QFactor = 3, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 4, Gain = 2 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 5, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 2, Gain = -9 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-15, -15, -15, -15, -15, -15, -14, -15, 0.0m);
            angle = new SpeakerAngle(330, 030, 280, 080, 230, 130, 0, 0);
        }

        /// <summary>
        /// Band IDs run 0 to 11 in order, but frequencies do not: band 2 is at 100, below band 1 at
        /// 300. Band position and frequency are independent in these tables.
        /// </summary>
        private void ApplyOverwatchEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 70, QFactor = 0.2m, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 300, QFactor = 2, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 100, QFactor = 1, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 4, Gain = 6 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 3, Gain = -2 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 2, Gain = -9 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-14, -14, -11, -11, -14, -14, -14, -14, 0.0m);
            angle = new SpeakerAngle(315, 045, 290, 070, 210, 150, 0, 0);
        }

        /// <summary>
        /// Frequencies are not ascending here either: band 1 is at 1000 and band 2 at 150. Bands 7
        /// to 11 all have gain 0.
        /// </summary>
        private void ApplyPUBGEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 0.2m, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 1000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 150, QFactor = 1, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 2000, QFactor = 4, Gain = -3 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 2, Gain = -4 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 3, Gain = -4 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 2, Gain = -9 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-16, -16, -16, -16, -15, -15, -14, -14, 0.05m);
            angle = new SpeakerAngle(315, 035, 290, 070, 240, 120, 0, 0);
        }

        /// <summary>
        /// Band 6 carries -7.5, the only non-integer gain in any of these tables.
        /// </summary>
        private void ApplyRainbowSixSiegeEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 0.7m, Gain = 7 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 300, QFactor = 2, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 150, QFactor = 0.7m, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 3, Gain = -2 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 4, Gain = -7.5f });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-14, -14, -12, -12, -14, -14, -13, -14, 0.3m);
            angle = new SpeakerAngle(330, 030, 270, 090, 220, 140, 0, 0);
        }

        /// <summary>
        /// Used for DSP_OFF. Every band keeps its frequency but has Q factor and gain 0, and all
        /// gain profile and angle values are 0.
        /// </summary>
        private void ApplyNoneEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 0, Frequency = 50, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 300, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 150, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 0, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 0, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(0, 0, 0, 0, 0, 0, 0, 0, 0);
            angle = new SpeakerAngle(0, 0, 0, 0, 0, 0, 0, 0);
        }

        /// <summary>
        /// Fallback whenever no per-game branch in ApplyGameEQ matches, Unknown included. Its band
        /// 0 is the only band in any table with FilterType 1.
        /// </summary>
        private void ApplyDefaultEQ(List<EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new EQSetting() { BandID = 0, FilterType = 1, Frequency = 50, QFactor = 1, Gain = 4 });
            settings.Add(new EQSetting() { BandID = 1, FilterType = 0, Frequency = 150, QFactor = 1, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 2, FilterType = 0, Frequency = 300, QFactor = 2, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 3, FilterType = 0, Frequency = 1500, QFactor = 1, Gain = 4 });
            settings.Add(new EQSetting() { BandID = 4, FilterType = 0, Frequency = 4000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 5, FilterType = 0, Frequency = 6000, QFactor = 3, Gain = -2 });
            settings.Add(new EQSetting() { BandID = 6, FilterType = 0, Frequency = 9000, QFactor = 4, Gain = -5 });
            settings.Add(new EQSetting() { BandID = 7, FilterType = 0, Frequency = 12000, QFactor = 5, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 8, FilterType = 0, Frequency = 14000, QFactor = 2.4m, Gain = 0 });
            settings.Add(new EQSetting() { BandID = 9, FilterType = 0, Frequency = 15000, QFactor = 4, Gain = 3 });
            settings.Add(new EQSetting() { BandID = 10, FilterType = 0, Frequency = 18000, QFactor = 4, Gain = 5 });
            settings.Add(new EQSetting() { BandID = 11, FilterType = 0, Frequency = 20000, QFactor = 1.2m, Gain = 0 });

            vsProfile = new VirtualSurroundProfile(-14, -14, -15, -15, -15, -15, -14, -14, 0.35m);
            angle = new SpeakerAngle(330, 030, 270, 090, 220, 140, 0, 0);
        }

        public override void ApplyGameEQ(KnownGames game)
        {
            // The base call runs on every invocation, even when this override returns early below.
            base.ApplyGameEQ(game);

            // Save current preset settings
            Preset preset = null;
            lock (this)
            {
                preset = Preset;
            }

            // No change
            if (game == _lastGame)
            {
                return;
            }

            // Remember last
            _lastGame = game;

            // Don't apply if preset is missing or surround is off (none)
            if (preset == null || preset.Headset.DSPMode == HeadsetDSPMode.None)
            {
                return;
            }

            // Get name
            string gameName = KnownGameUtil.GetEQName(game);
            // Real games get the EQ name wrapped by the OptimizedForGame resource string used as a
            // format template. DSP_OFF shows the plain name.
            if (game != KnownGames.DSP_OFF)
            {
                gameName = string.Format(Utils.GetResourceString("OptimizedForGame"), gameName);
            }

            // Notify
            if (Settings.Instance.ShowNotifications &&
                Settings.Instance.NotifySurroundSoundStatus)
            {
                NotificationCenter.PopMessage("SelviTec Cloud Alpha S", gameName);
            }

            // Output parameters
            var settings = new List<EQSetting>();
            SpeakerAngle angle = null;
            VirtualSurroundProfile vsProfile = null;

            // Game optimized
            if (game == KnownGames.ApexLegends)
            {
                ApplyApexLegendsEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.ModernWarfare)
            {
                ApplyModernWarfareEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.CSGO)
            {
                ApplyCSGOEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.Fornite)
            {
                ApplyForniteEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.Overwatch)
            {
                ApplyOverwatchEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.PUBG)
            {
                ApplyPUBGEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.RainbowSixSiege)
            {
                ApplyRainbowSixSiegeEQ(settings, out angle, out vsProfile);
            }

            if (game == KnownGames.DSP_OFF)
            {
                ApplyNoneEQ(settings, out angle, out vsProfile);
            }

            // Set default
            if (settings.Count == 0)
            {
                ApplyDefaultEQ(settings, out angle, out vsProfile);
            }

            // Apply stuff
            if (settings.Count > 0)
            {
                ApplyEQSettings(settings);
            }

            // Every table sets both out values, so the gains command and then the angle command
            // always follow the EQ tune command.
            if (vsProfile != null)
            {
                var setGainCommand = new CMDHSCloudAlphaSSet7_1Gains(vsProfile);
                AddCommand(setGainCommand);
            }
            if (angle != null)
            {
                var setAngleCommand = new CMDHSCloudAlphaSSet7_1Angle(angle);
                AddCommand(setAngleCommand);
            }
        }

        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            // The base runs first. The entries are then copied into the new tune command's own EQs
            // list, so later changes to the caller's list do not alter it. The EQSetting objects
            // themselves are shared.
            base.ApplyEQSettings(settings);

            var command = new CMDHSCloudAlphaSTuneEQ();
            command.EQs.AddRange(settings);

            AddCommand(command);
        }

        /// <summary>
        /// Runs the base stop first and does nothing more in upgrade mode. Otherwise, when the
        /// preset has surround on, it turns surround off in the preset and adds a DSP disable
        /// command with Delay 100.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if (UpgradeMode)
            {
                return;
            }

            var preset = GetSafePreset();
            if (preset != null && preset.Headset.DSPMode != HeadsetDSPMode.None)
            {
                // This changes the object GetSafePreset returned and flags it Updated. It is not a
                // command to the device; the command below does that.
                preset.Headset.DSPMode = HeadsetDSPMode.None;
                preset.Updated = true;

                var command = new CMDHSCloudAlphaSSetDSPMode
                {
                    Enabled = false,
                    Delay = 100
                };
                AddCommand(command);
            }
        }
    }
}
