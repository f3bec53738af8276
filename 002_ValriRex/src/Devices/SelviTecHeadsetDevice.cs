/*
 * Wraps a headset in the generic device model, adding its capabilities, live audio state and
 * battery levels on top of the SelviTecDevice base. Start and Stop pair registration with HXAudio
 * with an audio-device-changed subscription. Device callbacks flow through OnDSPModeChanged and
 * OnGameChatBalanceChanged, which update state, raise events, write into the current preset and
 * may show a notification. Key presses are matched against the preset's headset assignments and
 * routed to Windows shortcut actions. Serialize and Deserialize append the headset fields after
 * the base data in a fixed order.
 */
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Commands.Audio;
using ValriRex.Common.Devices;
using ValriRex.Common.RPCFunctions;
using ValriRex.Effects;
using ValriRex.Effects.Headset;
using ValriRex.Model;
using ValriRex.Model.Headset;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace ValriRex.Devices
{
    public abstract class SelviTecHeadsetDevice : SelviTecDevice
    {

        /// <summary>
        /// Written as the last int of this class's serialized block. Deserialize reads it back so
        /// the reader ends up past the headset data.
        /// </summary>
        private const int SERIALIZER_TAILER = 0x7E2842E2;
        /// <summary>
        /// Created by the first Start after construction or after a Stop, and released again in
        /// Stop.
        /// </summary>
        private AudioDeviceChangedCommand _audioDeviceChangedCommand;

        //Implementation
        #region Device Properties

        public SelviTecRemoteDeviceModel RemoteDeviceModel
        {
            get;
            protected set;
        }

        public int RemoteVersion
        {
            get;
            protected set;
        }

        public bool CapVolume
        {
            get;
            protected set;
        }

        public bool CapMicrophone
        {
            get;
            set;
        }

        public bool CapSidetone
        {
            get;
            set;
        }

        public bool CapSurroundSound
        {
            get;
            set;
        }

        public bool CapGameChat
        {
            get;
            set;
        }

        public bool SurroundSound
        {
            get;
            set;
        }

        public bool VoicePrompt
        {
            get;
            set;
        }

        public bool EQEnabled
        {
            get;
            set;
        }

        public bool SpatialEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual so subclasses can attach device I/O to the value. OnGameChatBalanceChanged
        /// assigns it directly, and NotifyGameBalance treats -8..8 as the full Game-to-Chat range.
        /// </summary>
        public virtual int GameChatBalance
        {
            get;
            set;
        }

        public byte LeftBattery
        {
            get;
            set;
        }

        public byte RightBattery
        {
            get;
            set;
        }

        public byte CaseBattery
        {
            get;
            set;
        }

        #endregion

        #region Device Events

        public event TypedEventHandler<Object, bool> DSPModeChanged;

        public event TypedEventHandler<Object, int> GameChatBalanceChanged;

        public string APODeviceId
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// The base version always completes with false. Headsets that set up the audio processing
        /// object override it.
        /// </summary>
        public virtual async Task<bool> InitAPOAsync()
        {
            return await Task.FromResult(false);
        }

        /// <summary>
        /// The null check keeps repeated Start calls from creating a second subscribed command.
        /// After a Stop the field is null again, so the next Start subscribes afresh.
        /// </summary>
        public override void Start()
        {
            base.Start();
            HXAudio.Instance.RegisterSelviTecDevice(this);

            if (_audioDeviceChangedCommand == null)
            {
                _audioDeviceChangedCommand = new AudioDeviceChangedCommand();
                _audioDeviceChangedCommand.DeviceId = DeviceID;
                _audioDeviceChangedCommand.Subscribe();
            }
        }

        /// <summary>
        /// Unregisters from HXAudio before the base stops the device. Then it unsubscribes and
        /// clears the command so a later Start can create a new one.
        /// </summary>
        public override void Stop(bool waitUntilStopped)
        {
            HXAudio.Instance.UnregisterSelviTecDevice(this);
            base.Stop(waitUntilStopped);

            if (_audioDeviceChangedCommand != null)
            {
                _audioDeviceChangedCommand.Unsubscribe();
                _audioDeviceChangedCommand = null;
            }
        }

        /// <summary>
        /// Does nothing without a preset or when the preset's EQAutoOptimize is off. With surround
        /// on, it starts game monitoring. With surround off, it stops monitoring and falls back to
        /// the EQ for KnownGames.Unknown.
        /// </summary>
        protected virtual void EnableEQAutoOptimize()
        {
            var preset = this.GetSafePreset();
            if (preset == null)
            {
                return;
            }

            if (preset.Headset.EQAutoOptimize)
            {
                if (this.SurroundSound)
                {
                    AudioFunctions.StartHeadsetGameMonitoring();
                }
                else
                {
                    AudioFunctions.StopHeadsetGameMonitoring();
                    this.ApplyGameEQ(KnownGames.Unknown);
                }
            }
        }

        /// <summary>
        /// SurroundSound must be assigned before EnableEQAutoOptimize runs, because that method
        /// branches on it. Event handlers also see the new value.
        /// </summary>
        protected void OnDSPModeChanged(bool on)
        {
            this.SurroundSound = on;
            if (this.DSPModeChanged != null)
            {
                this.DSPModeChanged(this, on);
            }

            this.EnableEQAutoOptimize();
        }

        /// <summary>
        /// Builds a text slider with 17 positions covering -100..100 percent in steps of about
        /// 12.5. A balance of b maps to (int)(b / 8 * 100), truncated toward zero. For example, b =
        /// 3 gives 37.5, which truncates to 37 and marks index 11. b = 0 gives "Game
        /// --------|-------- Chat". A value that matches no entry, such as 9, yields a bar of
        /// dashes only.
        /// </summary>
        private void NotifyGameBalance(int balance)
        {
            string title = SelviTecDeviceUtils.GetDeviceTitle(this);
            title = ValriRex.Model.Settings.Instance.GetDeviceName(this.DeviceID, title);

            int percentage = (int)((balance / 8.0f) * 100);
            string message = "Game ";
            // These entries are the truncated results of -8..8 eighths. Changing them would break
            // the exact-match lookup below.
            List<int> spectrum = new List<int> { -100, -87, -75, -62, -50, -37, -25, -12, 0, 12, 25, 37, 50, 62, 75, 87, 100 };
            for (var i = 0; i < spectrum.Count; i++)
            {
                if (percentage == spectrum[i])
                {
                    message = message + "|";
                }
                else
                {
                    message = message + "-";
                }
            }

            message = message + " Chat";

            NotificationCenter.PopMessage("com.ngenuity.gamechatbalance", title, message, true);
        }

        /// <summary>
        /// Order matters: the property and subscribers are updated first, then the preset is marked
        /// Updated so the change is kept. The notification shows only when both ShowNotifications
        /// and NotifyGameChatBalance are on.
        /// </summary>
        public void OnGameChatBalanceChanged(int balance)
        {
            this.GameChatBalance = balance;
            if (this.GameChatBalanceChanged != null)
            {
                this.GameChatBalanceChanged(this, balance);
            }

            var preset = this.GetSafePreset();
            if (preset != null)
            {
                preset.Headset.GameChatBalance = balance;
                preset.Updated = true;
            }

            var settings = ValriRex.Model.Settings.Instance;
            if (settings.ShowNotifications)
            {
                if (settings.NotifyGameChatBalance)
                {
                    this.NotifyGameBalance(balance);
                }
            }
        }

        /// <summary>
        /// CapVolume is not set here and keeps its default false unless a subclass or Deserialize
        /// changes it.
        /// </summary>
        public SelviTecHeadsetDevice()
        {
            DeviceType = SelviTecDeviceType.Headset;
            CapGameChat = true;
            CapMicrophone = true;
            CapSidetone = true;
            CapSurroundSound = true;
            CapGameChat = true;
        }

        /// <summary>
        /// The cast requires item to be a HeadsetEffect and throws for anything else. Whatever the
        /// type, no engine effect is returned, so headsets contribute nothing to the effect engine
        /// here.
        /// </summary>
        public override EffectImplBase CreateEffect(EffectItemBase item)
        {
            var type = ((HeadsetEffect)(Object)item).Type;
            return null;
        }

        public override void UpdateName()
        {
            base.UpdateName();
            string title = Utils.GetResourceString("Headset");
            this.Name = SelviTecCenter.Center.GetNewDeviceName(title);
        }

        /// <summary>
        /// The base version only fetches the preset; subclasses override it to push volume to the
        /// hardware.
        /// </summary>
        public virtual void ApplyVolumeSettings()
        {
            GetSafePreset();
        }

        public virtual void ApplyMicrophoneSettings()
        {
            GetSafePreset();
        }

        public virtual void ApplySurroundSettings()
        {

        }

        public virtual void ApplyGamechatSettings()
        {

        }

        public virtual void ApplyEQSettings(List<EQSetting> settings)
        {
        }

        public virtual void ApplyGameEQ(KnownGames game)
        {

        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
        }

        /// <summary>
        /// The base implementations of the Change methods only record the new state. Overrides are
        /// expected to send it to the device as well.
        /// </summary>
        public virtual void ChangeEQStatus(bool enabled)
        {
            this.EQEnabled = enabled;
        }

        public virtual void ChangeSpatialStatus(bool enabled)
        {
            this.SpatialEnabled = enabled;
        }

        public virtual void ChangeVoicePrompt(bool enabled)
        {
            this.VoicePrompt = enabled;
        }

        public virtual void ChangeMicrophoneMuteStatus(bool muted)
        {
            this.MicrophoneMuted = muted;
        }

        /// <summary>
        /// Only state 1 is handled. The preset is read under lock(this), then the assignments list
        /// is locked while it is walked. UseBaseKeyAssignments swaps in the base preset before the
        /// list is taken, so the locked list and the iterated list are the same.
        /// </summary>
        public override void OnKeyReceived(KeyCode key, int state)
        {
            base.OnKeyReceived(key, state);

            if (state == 1)
            {
                Preset preset = null;
                lock (this)
                {
                    preset = this.Preset;
                }

                if (preset != null)
                {
                    if (preset.Headset.UseBaseKeyAssignments)
                    {
                        preset = Preset.BasePreset;
                    }

                    var assignments = preset.Headset.Assignments;
                    lock (assignments)
                    {
                        foreach (KeyAssignment assignment in preset.Headset.Assignments)
                        {
                            // An Open assignment is handled here and then falls into the
                            // Multimedia check. It fails that check, so it is never dispatched
                            // twice.
                            if (assignment.AssignmentType == AssignmentType.Open && assignment.Key == key)
                            {
                                AppFunctions.OpenKeyAssignment(assignment);
                            }

                            if (assignment.AssignmentType != AssignmentType.Multimedia || assignment.Key != key)
                            {
                                continue;
                            }

                            switch (assignment.Multimedia)
                            {
                                // These launcher-style multimedia types are not acted on for
                                // headsets; continue moves on to the next assignment.
                                case MultimediaType.Mail:
                                case MultimediaType.Calculator:
                                case MultimediaType.MyComputer:
                                case MultimediaType.WebBrowser:
                                case MultimediaType.WWWSearch:
                                case MultimediaType.WWWHome:
                                case MultimediaType.WWWBack:
                                case MultimediaType.WWWForward:
                                case MultimediaType.WWWStop:
                                case MultimediaType.WWWRefresh:
                                case MultimediaType.WWWFavorites: continue;
                                case MultimediaType.VolumeUp: WindowsShortcutFunctions.VolumeUp(); break;
                                case MultimediaType.VolumeDown: WindowsShortcutFunctions.VolumeDown(); break;
                                case MultimediaType.MuteVolume: WindowsShortcutFunctions.Mute(); break;
                                case MultimediaType.MicVolumeUp: WindowsShortcutFunctions.MicVolumeUp(); break;
                                case MultimediaType.MicVolumeDown: WindowsShortcutFunctions.MicVolumeDown(); break;
                                case MultimediaType.MuteMic: WindowsShortcutFunctions.MuteMicrophone(); break;
                                case MultimediaType.MuteAll: WindowsShortcutFunctions.MuteAll(); break;
                                case MultimediaType.PlayPause: WindowsShortcutFunctions.PlayPause(); break;
                                case MultimediaType.NextTrack: WindowsShortcutFunctions.NextTrack(); break;
                                case MultimediaType.PreviousTrack: WindowsShortcutFunctions.PreviousTrack(); break;
                                case MultimediaType.Stop: WindowsShortcutFunctions.StopPlayer(); break;
                                default: continue;
                            }
                        }
                    }
                }
            }
        }

        public override void SetLightings(IList<KeyMap> keys)
        {

        }

        public override void SetAllLEDOff()
        {

        }

        /// <summary>
        /// Writes the following after the base data: two ints, nine bools, one int, three bytes and
        /// the tailer. At one byte per bool that comes to 28 bytes. Deserialize must read them in
        /// exactly this order and with exactly these types.
        /// </summary>
        public override void Serialize(BinaryWriter bw)
        {
            base.Serialize(bw);
            bw.Write((int)this.RemoteDeviceModel);
            bw.Write(this.RemoteVersion);
            bw.Write(this.CapVolume);
            bw.Write(this.CapMicrophone);
            bw.Write(this.CapSidetone);
            bw.Write(this.CapSurroundSound);
            bw.Write(this.CapGameChat);
            bw.Write(this.SurroundSound);
            bw.Write(this.VoicePrompt);
            bw.Write(this.EQEnabled);
            bw.Write(this.SpatialEnabled);
            bw.Write(this.GameChatBalance);
            bw.Write(this.LeftBattery);
            bw.Write(this.RightBattery);
            bw.Write(this.CaseBattery);

            bw.Write(SERIALIZER_TAILER);
        }

        public override void Deserialize(BinaryReader br, int version)
        {
            base.Deserialize(br, version);
            this.RemoteDeviceModel = (SelviTecRemoteDeviceModel)br.ReadInt32();
            this.RemoteVersion = br.ReadInt32();
            this.CapVolume = br.ReadBoolean();
            this.CapMicrophone = br.ReadBoolean();
            this.CapSidetone = br.ReadBoolean();
            this.CapSurroundSound = br.ReadBoolean();
            this.CapGameChat = br.ReadBoolean();
            this.SurroundSound = br.ReadBoolean();
            this.VoicePrompt = br.ReadBoolean();
            this.EQEnabled = br.ReadBoolean();
            this.SpatialEnabled = br.ReadBoolean();
            this.GameChatBalance = br.ReadInt32();
            this.LeftBattery = br.ReadByte();
            this.RightBattery = br.ReadByte();
            this.CaseBattery = br.ReadByte();
            // Consumes the tailer written by Serialize so the next reader starts at the right
            // position.
            int tailer = br.ReadInt32();
        }

        /// <summary>
        /// After the base reset, unmutes every render and capture endpoint linked to the device.
        /// AudioDevices is locked during the loop.
        /// </summary>
        public override void ResetToDefault()
        {
            base.ResetToDefault();
            lock (this.AudioDevices)
            {
                foreach (var audioDevice in this.AudioDevices)
                {
                    if (audioDevice.DataFlow == AudioDeviceDataFlow.Render)
                    {
                        audioDevice.Muted = false;
                    }
                    if (audioDevice.DataFlow == AudioDeviceDataFlow.Capture)
                    {
                        audioDevice.Muted = false;
                    }
                }
            }
        }
    }
}
