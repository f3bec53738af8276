/*
 * Drives one wireless headset model: it turns the active preset into queued device commands, and
 * turns the headset's input reports back into state changes and events. Opening the device marks
 * it disconnected, and AddCommand drops every command until a report with bytes BB 01 and a 1 at
 * byte 4 marks it connected; ConnectDevice then queues a full resync on a background task.
 * Surround settings and game detection meet in ApplyGameEQ, which picks one hard-coded set of EQ
 * bands, surround gains and speaker angles per KnownGames value and queues them. A one-minute
 * timer started in Start polls battery and charge state, and PreStop queues commands that switch
 * DSP and raw button mode off, unless the device is in upgrade mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using ValriRex.Common;
using ValriRex.Model;

namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Binds the generic headset device to this model's command base type and lighting command
    /// type, so AddCommand below accepts only CMDHSCloudFlightSBase commands.
    /// </summary>
    public class HeadsetCloudFlightS : SelviTecHeadsetDevice<CMDHSCloudFlightSBase, CMDHSCloudFlightSShowLighting>
    {
        //new Fields
        #region Fields
        private bool? lastDSPStatus;
        /// <summary>
        /// Game whose profile ApplyGameEQ last took; it starts at FakeGame so the first real
        /// request passes the repeat check.
        /// </summary>
        private KnownGames _lastGame = KnownGames.FakeGame;
        #endregion

        //new Methods
        #region Methods
        public HeadsetCloudFlightS()
        {
            // Fixes the model, a low-battery threshold of 15 and key-assignment capability before
            // the base class opens anything; battery values later come in through GotBatteryInfo.
            this.Model = SelviTecDeviceModel.Headset_CloudFlightS;
            LowBatteryThreshold = 15;
            this.CapKeyAssignments = true;
        }

        /// <summary>
        /// Reads the headset's state once at init and turns it into sidetone, surround and
        /// game/chat balance, using the same conversion that 0x0A input reports use.
        /// </summary>
        protected override void InitDevice()
        {
            base.InitDevice();
            this.GetInputReport();
            // The device info and device state commands run directly through Execute rather than
            // through AddCommand, so the Connected check in the override below does not apply to
            // them.
            var noot = new CMDHSCloudFlightSGetDeviceInfo();
            noot.Execute(this);

           

			// Its Sidetone, SurroundSound and mixer fields are read right after Execute returns.
			var noot2 = new CMDHSCloudFlightSGetDeviceState();

			noot2.Execute(this);

			// The device reports sidetone as on, while the model stores it as muted, hence the
			// inversion.
			SidetoneMuted = !noot2.Sidetone;
			SurroundSound = noot2.SurroundSound;

			// Both mixer values go through Db2Level before subtracting; for example, game 0 dB
			// gives 0 and chat -12 dB gives -4, so the balance is 0 - (-4) = 4.
			float game = Db2Level(noot2.GameMixer);
			float chat = Db2Level(noot2.ChatMixer);
			int balance = (int)(game - chat);

			// The event is raised only when the balance differs from the stored value, matching
			// the check in OnDeviceInputReportReceived.
			if(balance != GameChatBalance)
				OnGameChatBalanceChanged(balance);
        }

        /// <summary>
        /// Starts every opened headset as disconnected and sleeping; Connected becomes true only
        /// when a BB 01 input report announces it, and until then commands passed to AddCommand are
        /// discarded.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            base.OpenDevice(deviceId);
            SendDiscordCertificateDeviceNotificationAsync();
            this.Connected = false;
            this.Sleeping = true;
            // Setup runs only for an opened device that is not in upgrade mode and for which the
            // center reports no newer built-in firmware; otherwise the device stays opened but is
            // not set up here.
            if(IsOpened && !UpgradeMode && !SelviTecCenter.Center.HasNewerBuiltinFirmware(this))
            {
                UpdateID();
                this.OpenNotificationTunnel();
                this.SetupDevice();
                var title = SelviTecDeviceUtils.GetDeviceTitle(this);
                title = ValriRex.Model.Settings.Instance.GetDeviceName(this.DeviceID, title);
            }
        }

        public override void ApplyGamechatSettings()
        {
            base.ApplyGamechatSettings();
        }

        /// <summary>
        /// Queues the sidetone state from a preset snapshot; nothing is sent without a preset.
        /// </summary>
        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();

            // GetSafePreset supplies the preset; without one the method ends after the base call.
            var pre = GetSafePreset();

            if (pre == null)
                return;

            // The command's On flag is the inverse of the preset's SidetoneMuted flag.
            var cmd = new CMDHSCloudFlightSSetSidetone();
            cmd.On = !pre.Headset.SidetoneMuted;
            this.AddCommand(cmd);
        }

        public override void ApplyMicrophoneSettings()
        {
            base.ApplyMicrophoneSettings();
        }

        /// <summary>
        /// Queues the DSP on/off state and the matching game EQ, but only when the enabled state
        /// differs from the last one queued.
        /// </summary>
        public override void ApplySurroundSettings()
        {
            Preset pre = null;
            // Preset is copied under lock(this), the same lock ApplyGameEQ uses, and only the copy
            // is used for the rest of the method.
            lock(this)
            {
                pre = Preset;
            }

            // Without a preset no DSP command is sent, and lastDSPStatus keeps its value.
            if(pre == null)
                return;

            var cmd = new CMDHSCloudFlightSSetDSPMode();
            // Mode carries the DSPMode enum's numeric value cast to a byte; Enabled is true for
            // any mode other than None.
            cmd.Mode = ((byte)pre.Headset.DSPMode);
            cmd.Enabled = pre.Headset.DSPMode != ValriRex.Model.Headset.HeadsetDSPMode.None;
            // if last status had been the same, ignore sending.
            if (this.lastDSPStatus != null && this.lastDSPStatus == cmd.Enabled)
                return;
            // The state is recorded before queuing, so a second call with the same enabled state
            // returns at the check above, even if DSPMode changed from one non-None mode to
            // another.
            this.lastDSPStatus = cmd.Enabled;
            // The EQ commands are queued before the DSP command itself; with DSP enabled the
            // currently detected game is used, otherwise DSP_OFF.
            this.ApplyGameEQ(cmd.Enabled ? KnownGameUtil.Game : KnownGames.DSP_OFF);
            this.AddCommand(cmd);

			// Game monitoring runs only while DSP is enabled and auto-optimize is set; every other
			// combination stops it, so turning DSP off also stops monitoring.
			if( cmd.Enabled && pre.Headset.EQAutoOptimize )
				Common.RPCFunctions.AudioFunctions.StartHeadsetGameMonitoring();
			else
				Common.RPCFunctions.AudioFunctions.StopHeadsetGameMonitoring();
		}

        /// <summary>
        /// Builds the headset's four-button map from the preset's key assignments and queues it
        /// after the raw-mode command.
        /// </summary>
        public override void ApplyKeyAssignments()
        {
            base.ApplyKeyAssignments();
            var pre = GetSafePreset();

            if(pre == null)
                return;

            var rawmode = new CMDHSCloudFlightSSetButtonMode();
            // Raw button mode is on only when the preset has at least one assignment; with none,
            // RawMode is false and the map below keeps its defaults.
            rawmode.RawMode = pre.Headset.Assignments.Count > 0;
            this.AddCommand(rawmode);

            var bm = new CMDHSCloudFlightSSetButtons();
            // The defaults 1 to 4 equal the action codes that the switch below gives the four
            // built-in functions.
            bm.Button1 = 1;
            bm.Button2 = 2;
            bm.Button3 = 3;
            bm.Button4 = 4;

            byte action = 0;
            foreach(KeyAssignment ka in pre.Headset.Assignments)
            {
                action = 0;
                // Each assignment's Multimedia value picks an action code: sidetone toggle 1, game
                // mixer 2, chat mixer 3, mic mute 4, and 0 for anything else.
                switch(ka.Multimedia)
                {
                    case MultimediaType.BuiltinSidetoneToggle:
                        action = 1;
                        break;

                    case MultimediaType.BuiltinGameMixer:
                        action = 2;
                        break;
                    case MultimediaType.BuiltinChatMixer:
                        action = 3;
                        break;
                    case MultimediaType.BuiltinMicMuteToggle:
                        action = 4;
                        break;
                    default:
                        action = 0;
                        break;
                }

                // Each valid assignment overwrites the button whose key it names, so for two
                // assignments on the same key the later one in the list wins; for example,
                // MouseButtonRight with BuiltinMicMuteToggle sets Button2 to 4. MouseButtonForward
                // has no slot in this map.
                if(Common.Utils.IsValidKeyAssignment(ka, pre.Headset.Macros) && ka.Key == KeyCode.MouseButtonLeft)
                    bm.Button1 = action;
                if(Common.Utils.IsValidKeyAssignment(ka, pre.Headset.Macros) && ka.Key == KeyCode.MouseButtonRight)
                    bm.Button2 = action;
                if(Common.Utils.IsValidKeyAssignment(ka, pre.Headset.Macros) && ka.Key == KeyCode.MouseButtonMiddle)
                    bm.Button3 = action;

                if(Common.Utils.IsValidKeyAssignment(ka, pre.Headset.Macros) && ka.Key == KeyCode.MouseButtonBack)
                    bm.Button4 = action;
            }
            // The map is queued even when every button keeps its default.
            this.AddCommand(bm);
        }
        #region Apex
        /// <summary>
        /// Appends twelve bands, IDs 0 to 11, to the caller's list without clearing it, and sets
        /// both out values; band 0 alone uses FilterType 1. The other per-game methods below follow
        /// the same shape with their own numbers.
        /// </summary>
        private void ApplyApexLegendsEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 1M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 1M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            { 
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 0.5M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            { 
                BandID = 4,
                FilterType = 0,
                Frequency = 1500,
                QFactor = 2M,
                Gain = -1,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 2M,
                Gain = -4,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 3M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 3M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 20000,
                QFactor = 5M,
                Gain = -2,
            });

            // Eight per-channel gains, in the order given by the channel comments, then one global
            // value.
            vsProfile = new VirtualSurroundProfile(
                -13,  //FL
                -13,  //FR
                -13,  //C
                -13,  //SL
                -13,  //SR
                -13,  //BL
                -13,  //BR
                -13,   //LFE
                0.2M); //global

            // Eight angle values, passed unchanged to the angle command in ApplyGameEQ.
            angle = new SpeakerAngle(315, 45, 270, 90, 215, 145, 0, 0);
        }
        #endregion
        #region Warzone
        /// <summary>
        /// ApplyGameEQ calls this for its matching KnownGames value; the bands are added in ID
        /// order 0 to 11, and ApplyEQSettings passes that order on unchanged.
        /// </summary>
        private void ApplyModernWarfareEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 1M,
                Gain = 5.2f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 1M,
                Gain = 5.2f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 0.5M,
                Gain = 1.5f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 2M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 2M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 3M,
                Gain = -1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 5M,
                Gain = -3,
            }); 
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 5M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 5M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 20000,
                QFactor = 3M,
                Gain = 2,
            });

            vsProfile = new VirtualSurroundProfile(
                -13,  //FL
                -13,  //FR
                -13,  //C
                -13,  //SL
                -13,  //SR
                -13,  //BL
                -12,  //BR
                -12,   //LFE
                0.1M); //global

            angle = new SpeakerAngle(330, 30, 270, 90, 220, 140, 0, 0);
        }
        #endregion
        #region CSGO
        /// <summary>
        /// Unlike most profiles, these twelve bands stop at a frequency of 17000, with band 11 at Q
        /// 0.707; band 8's QFactor is the integer 5, converted to decimal.
        /// </summary>
        private void ApplyCSGOEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 2.2f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 100,
                QFactor = 1M,
                Gain = 2.3f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 1M,
                Gain = 2.3f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 1M,
                Gain = -2.5f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 1M,
                Gain = -3f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 2M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 3M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 7000,
                QFactor = 6M,
                Gain = -5
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 5,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 3M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 3M,
                Gain = -6,
            });
            settings.Add(new Model.Headset.EQSetting() 
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 0.707M,
                Gain = -5,
            });

            // BR and LFE take -13 here, while the other six channels take -14.
            vsProfile = new VirtualSurroundProfile(
                -14,  //FL
                -14,  //FR
                -14,  //C
                -14,  //SL
                -14,  //SR
                -14,  //BL
                -13,  //BR
                -13,   //LFE
                0.1M); //global

            angle = new SpeakerAngle(325, 35, 260, 100, 230, 130, 0, 0);
        }
        #endregion
        /// <summary>
        /// Same twelve-band shape; the surround gains are not uniform, with C, SR and BL at -15 and
        /// the rest at -14, and the global value is 0.4.
        /// </summary>
        private void ApplyForniteEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 100,
                QFactor = 1M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 200,
                QFactor = 1M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 1M,
                Gain = 1.5f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 2.0M,
                Gain = -1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 3500,
                QFactor = 0.5M,
                Gain = -4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 1M,
                Gain = -4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 3M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 5M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 5M,
                Gain = -1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 20000,
                QFactor = 5M,
                Gain = -5,
            });

			vsProfile = new VirtualSurroundProfile(
				-14, //FL
				-14, // FR
				-15, // C
				-14, // SL
				-15, // SR
				-15, // BL
				-14, // BR
				-14, // LFE
				0.4M); // global

			angle = new SpeakerAngle(330, 30, 270, 90, 220, 140, 0, 0);
        }

        #region Overwatch EQ
        /// <summary>
        /// Same shape; bands 0 to 9 all have positive gain, and the one cut sits at band 10.
        /// </summary>
        private void ApplyOverwatchEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 1M,
                Gain = 5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 1M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 1M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 2M,
                Gain = 1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 1M,
                Gain = 2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 3M,
                Gain = 1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 1M,
                Gain = 2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 3M,
                Gain = 1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 1M,
                Gain = 2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 3M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 20000,
                QFactor = 0.707M,
                Gain = 0,
            });

            vsProfile = new VirtualSurroundProfile(
            -14,  //FL
            -14,  //FR
            -14,  //C
            -14,  //SL
            -14,  //SR
            -14,  //BL
            -14,  //BR
            -14,   //LFE
            0.25M); //global

            angle = new SpeakerAngle(315, 45, 260, 100, 210, 150, 0, 0);
        }
        #endregion

        #region Game: PUBG
        /// <summary>
        /// Same shape; in the surround profile only the LFE gain differs, at -14 against -15 for
        /// the other channels.
        /// </summary>
        private void ApplyPUBGEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 1M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 1M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 0.5M,
                Gain = 0.5f,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 2M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 2M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 3M,
                Gain = -4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 3M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 3M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 3M,
                Gain = -1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 20000,
                QFactor = 0.707M,
                Gain = 0,
            });

            vsProfile = new VirtualSurroundProfile(
                -15,  //FL
                -15,  //FR
                -15,  //C
                -15,  //SL
                -15,  //SR
                -15,  //BL
                -15,  //BR
                -14,   //LFE
                0.25M); //global

            angle = new SpeakerAngle(325, 35, 260, 100, 210, 150, 0, 0);
        }
        #endregion
        #region R6
        /// <summary>
        /// Same shape, but every band has a negative gain, bands 0 and 1 take integer Q values
        /// converted to decimal, and the surround call carries no channel labels, though it takes
        /// the same nine arguments.
        /// </summary>
        private void ApplyRainbowSixSiegeEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 1,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 3,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 0.5M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 1M,
                Gain = -1,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 1M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 3M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 1M,
                Gain = -4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 7000,
                QFactor = 3M,
                Gain = -4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 6M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 3M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 2M,
                Gain = -2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 0.707M,
                Gain = -2,
            });

            vsProfile = new VirtualSurroundProfile(
                -12,
                -12,
                -12,
                -12,
                -12,
                -12,
                -12,
                -12,
                0.1M);

            angle = new SpeakerAngle(330, 30, 270, 90, 215, 145, 0, 0);
        }
        #endregion
        /// <summary>
        /// Used for DSP_OFF: eleven flat bands, IDs 0 to 10, with zero gain and zero Q, plus
        /// all-zero surround values and angles, so ApplyGameEQ still queues all three commands.
        /// </summary>
        private void ApplyNoneEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 0,
                Frequency = 60,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 2000,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 7000,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 0.0M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 0.0M,
                Gain = 0,
            });

            vsProfile = new VirtualSurroundProfile(
                0.0M,  //FL
                0.0M,  //FR
                0.0M,  //C
                0.0M,  //SL
                0.0M,  //SR
                0.0M,  //BL
                0.0M,  //BR
                0.0M,   //LFE
                0.0M); //global

            angle = new SpeakerAngle(0, 0, 0, 0, 0, 0, 0, 0);
        }
        #region Default
        /// <summary>
        /// Fallback that ApplyGameEQ uses whenever no per-game method has added bands, including
        /// for KnownGames.Unknown as set by ApplyPreset.
        /// </summary>
        private void ApplyDefaultEQ(List<Model.Headset.EQSetting> settings, out SpeakerAngle angle, out VirtualSurroundProfile vsProfile)
        {
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 0,
                FilterType = 1,
                Frequency = 60,
                QFactor = 0.6M,
                Gain = 3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 1,
                FilterType = 0,
                Frequency = 150,
                QFactor = 1M,
                Gain = 5
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 2,
                FilterType = 0,
                Frequency = 300,
                QFactor = 1M,
                Gain = 2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 3,
                FilterType = 0,
                Frequency = 850,
                QFactor = 0.5M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 4,
                FilterType = 0,
                Frequency = 1500,
                QFactor = 2M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 5,
                FilterType = 0,
                Frequency = 4000,
                QFactor = 2M,
                Gain = 4,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 6,
                FilterType = 0,
                Frequency = 6000,
                QFactor = 3M,
                Gain = -3,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 7,
                FilterType = 0,
                Frequency = 9000,
                QFactor = 3M,
                Gain = -5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 8,
                FilterType = 0,
                Frequency = 12000,
                QFactor = 3M,
                Gain = 2,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 9,
                FilterType = 0,
                Frequency = 14000,
                QFactor = 3M,
                Gain = 0,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 10,
                FilterType = 0,
                Frequency = 17000,
                QFactor = 3M,
                Gain = 5,
            });
            settings.Add(new Model.Headset.EQSetting()
            {
                BandID = 11,
                FilterType = 0,
                Frequency = 20000,
                QFactor = 0.7M,
                Gain = 0,
            });

            vsProfile = new VirtualSurroundProfile(
                -14,  //FL
                -14,  //FR
                -15,  //C
                -15,  //SL
                -15,  //SR
                -15,  //BL
                -14,  //BR
                -14,   //LFE
                0.35M); //global

            angle = new SpeakerAngle(330, 30, 270, 90, 220, 140, 0, 0);
        }
        #endregion
        /// <summary>
        /// Chooses one EQ profile for the game and queues EQ, surround gain and angle commands; it
        /// skips a game equal to the last one and does nothing while the preset is missing or its
        /// DSP mode is None.
        /// </summary>
        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
            Preset cPreset = null;
            // Same snapshot pattern as ApplySurroundSettings: Preset is read under lock(this) and
            // the local copy is used afterwards.
            lock(this)
            {
                cPreset = Preset;
            }
            // The repeat check runs before the preset check, and _lastGame is stored even when the
            // method then returns for lack of a preset or DSP.
            if (game == _lastGame)
                return;
            _lastGame = game;
			// A None DSP mode stops here, so with DSP off in the preset no EQ, gain or angle
			// command is queued and no popup is shown.
			if (cPreset == null || cPreset.Headset.DSPMode == ValriRex.Model.Headset.HeadsetDSPMode.None)
				return;
            // With DSP active, the EQ name is wrapped in the localized OptimizedForGame format
            // string; for DSP_OFF the plain name is shown.
            var dspModeActive = game != KnownGames.DSP_OFF;

            var gameName = KnownGameUtil.GetEQName(game);
            if (dspModeActive)
                gameName = string.Format(Utils.GetResourceString("OptimizedForGame"), gameName);
            // A popup appears only when both notification settings are on, titled through
            // Settings.GetDeviceName from the device ID and the generated title.
            if(ValriRex.Model.Settings.Instance.ShowNotifications && ValriRex.Model.Settings.Instance.NotifySurroundSoundStatus)
            {
                var title = SelviTecDeviceUtils.GetDeviceTitle(this);
                title = ValriRex.Model.Settings.Instance.GetDeviceName(this.DeviceID, title);
                NotificationCenter.PopMessage(title, gameName);
            }

            // The per-game methods append to this list and assign both locals through their out
            // parameters.
            var eqSettings = new List<Model.Headset.EQSetting>();
            SpeakerAngle angle = null;
            VirtualSurroundProfile vsProfile = null;

            // The checks are independent ifs, but the game matches at most one of them; a value
            // that none of them names leaves the list empty for the default below.
            if(game == KnownGames.ApexLegends)
                ApplyApexLegendsEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.ModernWarfare)
                ApplyModernWarfareEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.CSGO)
                ApplyCSGOEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.Fornite)
                ApplyForniteEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.Overwatch)
                ApplyOverwatchEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.PUBG)
                ApplyPUBGEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.RainbowSixSiege)
                ApplyRainbowSixSiegeEQ(eqSettings, out angle, out vsProfile);
            if(game == KnownGames.DSP_OFF)
               ApplyNoneEQ(eqSettings, out angle, out vsProfile);
            // Default state if no item has EQ applied to the lists above
            if (eqSettings.Count == 0)
                ApplyDefaultEQ(eqSettings, out angle, out vsProfile);
            
            // Every earlier path adds bands, so the list is not empty here; the gain and angle
            // commands follow the EQ command in the queue.
            if(eqSettings.Count != 0)
                this.ApplyEQSettings(eqSettings);

            // Every per-game method sets both out values, so these commands are queued along with
            // the EQ.
            if(vsProfile != null)
            {
                var cmd7 = new CMDHSCloudFlightSSet7_1Gains(vsProfile);
                this.AddCommand(cmd7);
            }
            if(angle != null)
            {
                var cmdAngle = new CMDHSCloudFlightSSet7_1Angle(angle);
                this.AddCommand(cmdAngle);
            }            
        }

        /// <summary>
        /// Wraps the whole list into one TuneEQ command, keeping list order, after the base class
        /// has seen it.
        /// </summary>
        public override void ApplyEQSettings(List<Model.Headset.EQSetting> settings)
        {
            base.ApplyEQSettings(settings);
            var cmd = new CMDHSCloudFlightSTuneEQ();
            cmd.EQs.AddRange(settings);
            this.AddCommand(cmd);
        }

        /// <summary>
        /// Queues volume, microphone, game/chat and key settings in that order; sidetone and
        /// surround are not part of this set.
        /// </summary>
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
            ApplyVolumeSettings();
            ApplyMicrophoneSettings();
            ApplyGamechatSettings();
            ApplyKeyAssignments();
        }

        /// <summary>
        /// After the base applies the preset, the basic settings are queued again.
        /// </summary>
        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
            // With DSP on and auto-optimize off, the detected game is reset to Unknown, so
            // ApplyGameEQ falls back to the default profile unless Unknown was already the last
            // game it took.
            if(preset.Headset.DSPMode != ValriRex.Model.Headset.HeadsetDSPMode.None && !preset.Headset.EQAutoOptimize)
            {
                KnownGameUtil.Game = KnownGames.Unknown;
                ApplyGameEQ(KnownGameUtil.Game);
            }
        }

        /// <summary>
        /// Commands are dropped, not held, while Connected is false; ConnectDevice queues the full
        /// state again once the headset reports itself connected.
        /// </summary>
        public override void AddCommand(CMDHSCloudFlightSBase cmd)
        {
            if(this.Connected)
                base.AddCommand(cmd);
        }

        /// <summary>
        /// Stores the level from a BB 02 report and runs the battery notification check only when
        /// the value has changed.
        /// </summary>
        private void GotBatteryInfo(Devices.HXCommandBase cmd, object info)
        {
            // The boxed info must be a byte; for example, 0x14 gives Battery 20.
            var raw = (byte)info;
            if(raw != this.Battery)
            {
                this.Battery = raw;
                CheckBatteryNotification();
            }
            this.Battery = raw;
        }

        /// <summary>
        /// Every buffer made for this device holds 62 bytes.
        /// </summary>
        public override byte[] CreateBuffer()
        {
            return new byte[62];
        }

        /// <summary>
        /// One-minute poll timer, created in Start and disposed in Stop.
        /// </summary>
        private System.Threading.Timer _timer = null;
        /// <summary>
        /// Set while ConnectDevice runs, so a second connect report arriving meanwhile returns at
        /// once.
        /// </summary>
        private bool initializing = false;

        /// <summary>
        /// Runs on a background task after a connect report and sends the headset's whole state
        /// again: battery and charge queries, raw button mode, the button map, basic settings, then
        /// the preset and effects.
        /// </summary>
        private void ConnectDevice()
        {
            try
            {
                if(initializing)
                    return;
                initializing = true;

                // Connected must be true before any AddCommand call here, since the override drops
                // commands otherwise; Sleeping is cleared along with it.
                this.Connected = true;
                this.Sleeping = false;
                // These are the same two queries that the timer sends each minute.
                var batgetter = new CMDHSCloudFlightSGetBatteryInfo();
                this.AddCommand(batgetter);

                var chrstat = new CMDHSCloudFlightSGetChargeStatus();
                this.AddCommand(chrstat);

                // Raw button mode is forced on here whatever the preset holds;
                // ApplyKeyAssignments, reached through ApplyBasicSettings below, then sets it from
                // the preset's assignment count.
                var rawmode = new CMDHSCloudFlightSSetButtonMode();
                rawmode.RawMode = true;
                this.AddCommand(rawmode);

                var bm = new CMDHSCloudFlightSSetButtons();
                bm.Button1 = 1;
                bm.Button2 = 1;
                bm.Button3 = 3;
                bm.Button4 = 4;
                this.AddCommand(bm);

                // The map queued here puts buttons 1 to 4 on action codes 1 to 4, the same
                // defaults ApplyKeyAssignments starts from.
                bm = new CMDHSCloudFlightSSetButtons();
                bm.Button1 = 1;
                bm.Button2 = 2;
                bm.Button3 = 3;
                bm.Button4 = 4;
                this.AddCommand(bm);

                this.ApplyBasicSettings();
                // Listeners are told the device is awake before the preset and its effects are
                // applied.
                OnSleepingStatusChanged(Sleeping);
                // ApplyPresetAndEffects runs only when a preset is available.
                var pre = GetSafePreset();
                if(pre != null)
                    ApplyPresetAndEffects(pre);
            }
            catch(Exception ex) { }
            // Cleared after the try block, so a failure inside it still lets the next connect
            // report run this method again.
            initializing = false;
        }

        /// <summary>
        /// Maps a decibel value to a level from 0 down to -8, by the first threshold it falls
        /// below: -40, -30, -20, -14, -10, -6, -3, -1. For example, -5 dB is not below -6 but is
        /// below -3, giving -2; -45 gives -8; anything at or above -1 gives 0.
        /// </summary>
        private float Db2Level(float db)
        {
            if(db < -40)
                return -8;
            if(db < -30)
                return -7;
            if(db < -20)
                return -6;
            if(db < -14)
                return -5;
            if(db < -10)
                return -4;
            if(db < -6)
                return -3;
            if(db < -3)
                return -2;
            if(db < -1)
                return -1;
            return 0;
        }

        /// <summary>
        /// Decodes each input report by its byte pattern; the blocks are independent ifs, so one
        /// report can trigger more than one of them. The trace line reads bytes 1 to 8, so every
        /// report passed in must hold at least nine bytes.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            base.OnDeviceInputReportReceived(buffer);
            Trace.WriteLine(string.Format("Cloud Flight S: Device_InputReportReceived: {0:X2} {1:X2} {2:X2} {3:X2} {4:X2} {5:X2} {6:X2} {7:X2}",
                            buffer[1],
                            buffer[2],
                            buffer[3],
                            buffer[4],
                            buffer[5],
                            buffer[6],
                            buffer[7],
                            buffer[8]));

            // A report starting with 0x0A carries full status: bit 0x02 of byte 2 is DSP on/off,
            // bit 0x10 of byte 4 is sidetone on, and the game and chat mixer values are read at
            // offsets 6 and 10.
            if(buffer[0] == 0x0A)
            {
                var pre = this.GetSafePreset();
                bool on = (buffer[2] & 0x02) == 0x02;
                if(pre != null)
                {
                    // The preset is changed to match the headset and flagged Updated; the non-None
                    // mode written here is the only value set for DSP on, whatever mode the preset
                    // held before.
                    if(on)
                        pre.Headset.DSPMode = ValriRex.Model.Headset.HeadsetDSPMode.Synaptics71;
                    else
                        pre.Headset.DSPMode = ValriRex.Model.Headset.HeadsetDSPMode.None;
                    pre.Updated = true;
                }
                OnDSPModeChanged(on);
                // Sidetone counts as muted when bit 0x10 is clear; the event fires only when this
                // differs from the stored SidetoneMuted.
                bool sidetoneMuted = (buffer[4] & 0x10) != 0x10;
                if(sidetoneMuted != this.SidetoneMuted)
                {
                    base.OnAudioDeviceMuted(AudioDeviceType.Sidetone, sidetoneMuted);
                }
                // The balance is computed as in InitDevice: both values pass through Db2Level, and
                // chat is subtracted from game.
                var game = Utils.Bytes2Q8_8Float(buffer, 6);
                var chat = Utils.Bytes2Q8_8Float(buffer, 10);

                game = Db2Level(game);
                chat = Db2Level(chat);
                game = game - chat;

                // The cast truncates toward zero; Db2Level already returns whole numbers, so the
                // difference is whole too.
                var balance = (int)game;
                if(balance != GameChatBalance)
                    OnGameChatBalanceChanged(balance);
            }

            // BB 01 reports connection: a 1 in byte 4 means connected, and anything else means
            // sleeping. Each connected report starts ConnectDevice on a task, where the
            // initializing flag absorbs overlapping runs.
            if(buffer[2] == 0xBB && buffer[3] == 0x01)
            {
                this.Connected = buffer[4] == 0x01;
                this.Sleeping = this.Connected == false;
                if(this.Connected)
                    Task.Factory.StartNew(() => ConnectDevice());
            }

            if(buffer[2] == 0xBB)
            {
                // BB 08 and BB 09 both report sidetone, with a 1 in byte 4 meaning not muted;
                // unlike the 0x0A path, this raises the event without comparing to the stored
                // state.
                if(buffer[3] == 0x08 || buffer[3] == 0x09)
                {
                    bool sidetoneMuted = buffer[4] != 0x01;
                    OnAudioDeviceMuted(AudioDeviceType.Sidetone, sidetoneMuted);
                }
            }
            // BB-02 battery level report
            // 0B 00 BB 02 00 00 00 14 0A 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00 00
            if(buffer[0] == 0x0B && buffer[2] == 0xBB && buffer[3] == 0x02)
            {
                // The battery level is byte 7, as in the sample above, where 0x14 gives 20.
                GotBatteryInfo(default, buffer[7]);
            }
            if(buffer[2] == 0xBB && buffer[3] == 0x03)
            {
                // Byte 4 values 0 to 3 map to the four charging states; any other value leaves
                // NoCharging.
                var stat = ChargingStatus.NoCharging;
                if(buffer[4] == 0x00)
                    stat = ChargingStatus.NoCharging;
                if(buffer[4] == 0x01)
                    stat = ChargingStatus.WireCharging;
                if(buffer[4] == 0x02)
                    stat = ChargingStatus.FullCharged;
                if(buffer[4] == 0x03)
                    stat = ChargingStatus.ChargeError;

                // The property is set on every BB 03 report, even when the state is unchanged.
                this.ChargingStatus = stat;
            }
            if(buffer[2] == 0xBB && buffer[3] == 0x04)
            {
                // Bytes 4 to 8 flag the left, right, middle, back and forward buttons; the checks
                // run in that order, so with several flags set the last one wins, and with none
                // KeyCode.Void is still reported.
                var kcode = KeyCode.Void;
                if(buffer[4] == 0x01)
                    kcode = KeyCode.MouseButtonLeft;
                if(buffer[5] == 0x01)
                    kcode = KeyCode.MouseButtonRight;
                if(buffer[6] == 0x01)
                    kcode = KeyCode.MouseButtonMiddle;
                if(buffer[7] == 0x01)
                    kcode = KeyCode.MouseButtonBack;
                if(buffer[8] == 0x01)
                    kcode = KeyCode.MouseButtonForward;

                // Reported with a value of 1 for every BB 04 report.
                OnKeyReceived(kcode, 1);
            }
            // BB 1D reports microphone state, with a 1 in byte 4 meaning not muted.
            if(buffer[2] == 0xBB && buffer[3] == 0x1D)
            {
                bool micMuted = buffer[4] != 0x01;
                base.OnAudioDeviceMuted(AudioDeviceType.Microphone, micMuted);
            }
        }

        /// <summary>
        /// Reads input report ID 7; returns null when there is no device or when the read throws.
        /// </summary>
        public override byte[] GetInputReport()
        {
            if(this.Device != null)
            {
                try
                {
                    return this.Device.GetInputReport(7);
                }
                catch(Exception ex)
                {
                }
            }
            return null;
        }
        #endregion

        public override void Start()
        {
            base.Start();

            // The timer fires at once, with a due time of zero, and then every minute until Stop
            // disposes it.
            _timer = new System.Threading.Timer(TimerTicked, null, new TimeSpan(0), new TimeSpan(0, 1, 0));
        }

        /// <summary>
        /// Polls battery and charge status only while the headset is connected, matching the
        /// AddCommand rule.
        /// </summary>
        private void TimerTicked(object state)
        {
            if(this.Connected)
            {
                var batgetter = new CMDHSCloudFlightSGetBatteryInfo();
                this.AddCommand(batgetter);

                var chrstat = new CMDHSCloudFlightSGetChargeStatus();
                this.AddCommand(chrstat);
            }
        }

        /// <summary>
        /// Before stopping, queues commands under the Commands lock that turn DSP off and raw
        /// button mode off, each with a Delay of 100; upgrade mode skips all of this.
        /// </summary>
        public override void PreStop()
        {
            base.PreStop();
            if(!this.UpgradeMode)
            {
                lock(this.Commands)
                {
                    var pre = GetSafePreset();
                    // DSP is switched off on the headset, and in the preset (marked Updated), only
                    // when the preset had a DSP mode; raw mode is turned off in every case, and,
                    // like every command here, these are queued only while Connected.
                    if(pre != null && pre.Headset.DSPMode != ValriRex.Model.Headset.HeadsetDSPMode.None)
                    {
                        pre.Headset.DSPMode = ValriRex.Model.Headset.HeadsetDSPMode.None;
                        pre.Updated = true;
                        var cmdDSP = new CMDHSCloudFlightSSetDSPMode();
                        cmdDSP.Enabled = false;
                        cmdDSP.Delay = 100;
                        this.AddCommand(cmdDSP);
                    }
                    var rawmode = new CMDHSCloudFlightSSetButtonMode();
                    rawmode.RawMode = false;
                    rawmode.Delay = 100;
                    this.AddCommand(rawmode);
                }
            }
        }

        /// <summary>
        /// The timer is disposed after the base stop, and the field is cleared so that a later
        /// Start creates a fresh one.
        /// </summary>
        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
            if(_timer != null)
            {
                _timer.Dispose();
                _timer = null;
            }
        }
    }
}
