/*
 * Drives a microphone made of two USB interfaces: a main HID device that carries audio controls
 * and reports, and a secondary device for its two top LEDs. Readiness requires both interfaces to
 * be open. Gain, polar pattern, sidetone, high-pass and lighting changes become queued device
 * commands through AddCommand, while incoming reports from OnDeviceInputReportReceived update
 * state and raise change events. The limiter, noise gate and AI noise reduction filters go through
 * a COM audio service instead: a queued APO command returns through OnCommandExecuted,
 * HandleAPOCommand waits for a capture endpoint and hands the work to the main form's thread, and
 * ExecuteAPOCommandOnMainThread calls the service. Noise gate and AI noise reduction share one
 * service mode, so turning one on clears the other.
 */
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Devices.Microphone.DuoCast;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace ValriRex.Devices.Microphone
{
    public class MicrophoneDuocast : SelviTecMicrophoneDevice<CMDMICDuoCastCommandBase, CMDMICDuoCastShowLighting>, DuoCastServiceCOMNotification
    {
        /// <summary>
        /// Keys into ExtraProperties for the four filter settings; ApplyExtraProperty dispatches on
        /// these same keys.
        /// </summary>
        private const int PTY_HIGHPASS = 100;
        private const int PTY_LIMITER = 101;
        private const int PTY_NOISEGATE = 102;
        /// <summary>
        /// PTY_NOISEGATE's value, 102, is also the first byte that OnDeviceInputReportReceived
        /// requires of an input report.
        /// </summary>
        private const int PTY_AINR = 103;

        /// <summary>
        /// Lookup table filled by SetupKeys: the list index is the gain level the app works with,
        /// and the byte at that index is what the device sends and receives.
        /// </summary>
        private List<byte> _gains = new List<byte>();
        /// <summary>
        /// _muteCount and _lastTime are shared between the input-report handler and the polling
        /// thread it starts, to tell a lone mute report apart from a pair.
        /// </summary>
        private int _muteCount;
        private DateTime _lastTime;

        /// <summary>
        /// Stored in ExtraProperties as a converted long through ExtraPropertyUtils, so reads and
        /// writes round-trip through that helper.
        /// </summary>
        public bool FilterHighPass
        {
            get { return ExtraPropertyUtils.Boolean(ExtraProperties[PTY_HIGHPASS]); }
            set { ExtraProperties[PTY_HIGHPASS] = ExtraPropertyUtils.ExtraPropertyValue(value); }
        }

        public bool FilterLimiter
        {
            get { return ExtraPropertyUtils.Boolean(ExtraProperties[PTY_LIMITER]); }
            set { ExtraProperties[PTY_LIMITER] = ExtraPropertyUtils.ExtraPropertyValue(value); }
        }

        public bool FilterNoiseGate
        {
            get { return ExtraPropertyUtils.Boolean(ExtraProperties[PTY_NOISEGATE]); }
            set { ExtraProperties[PTY_NOISEGATE] = ExtraPropertyUtils.ExtraPropertyValue(value); }
        }

        /// <summary>
        /// Unlike the boolean filters, the level is stored raw and cast to int on read; BindAPO and
        /// ExecuteAPOCommandOnMainThread treat 0 as off and 1 to 3 as levels.
        /// </summary>
        public int FilterAINR
        {
            get { return (int)ExtraProperties[PTY_AINR]; }
            set { ExtraProperties[PTY_AINR] = value; }
        }

        public MicrophoneDuocast()
        {
            Model = SelviTecDeviceModel.Microphone_Duocast;
            DFUNeedReboot = false;
            FramePerSecond = 25;
            // At 25 frames per second, 720 frames is 720 / 25 = 28.8 seconds of synced lighting.
            MaxSyncFrameCount = 720;
            Engine.DeviceModel = Model;
            // SetupKeys must run here so Keys and the gain table are filled before any command or
            // report uses them.
            SetupKeys();
            CanLink = true;
            // Writes default filter values into ExtraProperties; these setters only store values
            // and queue no command.
            FilterHighPass = false;
            FilterLimiter = false;
            FilterNoiseGate = false;
            FilterAINR = 0;
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
        }

        public override void ApplyPresetAndEffects(Preset preset)
        {
            base.ApplyPresetAndEffects(preset);
        }

        /// <summary>
        /// The secondary interface's ID is reported alongside the main one, but only when it has
        /// been set.
        /// </summary>
        public override void RetriveUpdateDeviceInfo(List<string> deviceInfo)
        {
            base.RetriveUpdateDeviceInfo(deviceInfo);
            if (!string.IsNullOrEmpty(SecondaryDeviceID))
            {
                deviceInfo.Add(SecondaryDeviceID);
            }
        }

        /// <summary>
        /// Matches on the parsed VID and PID: a candidate belongs to this device if its VID equals
        /// the main ID's VID and its PID is either the main PID or the fixed value tested below,
        /// and likewise against the secondary ID with its own fixed PID; an unset ID skips its
        /// check.
        /// </summary>
        public override bool IsDevice(string deviceId)
        {
            Utils.ParseVIDPID(deviceId, out ushort vid, out ushort pid);
            if (!string.IsNullOrEmpty(DeviceID))
            {
                Utils.ParseVIDPID(DeviceID, out ushort vid2, out ushort pid2);
                if (vid == vid2)
                {
                    if (pid == pid2)
                    {
                        return true;
                    }
                    if (pid == 2444)
                    {
                        return true;
                    }
                }
            }
            if (!string.IsNullOrEmpty(SecondaryDeviceID))
            {
                Utils.ParseVIDPID(SecondaryDeviceID, out ushort vid2, out ushort pid2);
                if (vid == vid2)
                {
                    if (pid == pid2)
                    {
                        return true;
                    }
                    if (pid == 2700)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both interfaces must be present; a missing lighting interface keeps the device not ready
        /// even when audio is open.
        /// </summary>
        protected override bool DeviceIsReady
        {
            get
            {
                return Device != null && SecondaryDevice != null;
            }
        }

        public override bool IsOpened
        {
            get
            {
                return base.IsOpened && SecondaryDevice != null;
            }
        }

        /// <summary>
        /// Refuses a second main open by throwing. From version 4109 on, the base open is undone
        /// and an exception thrown unless the path matches the one accepted HID interface path.
        /// Otherwise it queues the APO Initialize command and, once both interfaces are open, marks
        /// the device connected and sets it up.
        /// </summary>
        public override void OpenDevice(string deviceId)
        {
            if (Device != null)
            {
                Logger.WriteLine("Duocast: Incorrect device path " + deviceId);
                throw new Exception("Incorrect device path");
            }
            base.OpenDevice(deviceId);
            Logger.WriteLine($"Duocast: Open audio device {Version} - {deviceId}");
            // Version comes from the base open, so this check can only run after base.OpenDevice.
            if (Version >= 4109 && !Utils.IsCultureInvariantMatch(deviceId, new string[] { @"HID#VID_03F0&PID_0A8C&MI_03&COL02" }))
            {
                CloseMainDevice();
                throw new Exception("Incorrect device path");
            }
            AddCommand(new CMDMICDuoCastAPOCommand(OnCommandExecuted) { Type = DuoCastAPOCommandType.Initialize });
            Logger.WriteLine($"Duocast: is valid device {IsValidDevice}/{IsOpened}");
            if (Device != null)
            {
                OpenNotificationTunnel();
            }
            // If the lighting interface is not open yet, setup is left to OpenSecondaryDevice,
            // which runs it when the pair completes.
            if (IsOpened)
            {
                Connected = true;
                SetupDevice();
            }
        }

        /// <summary>
        /// Whichever of the two opens completes the pair runs SetupDevice; Connected is set only on
        /// the main-open path.
        /// </summary>
        public override void OpenSecondaryDevice(string deviceId)
        {
            base.OpenSecondaryDevice(deviceId);
            Logger.WriteLine($"Duocast: Open lights device {SecondaryDevice != null}");
            Logger.WriteLine($"Duocast: is valid device {IsValidDevice}/{IsOpened}");
            if (IsOpened)
            {
                SetupDevice();
            }
        }

        public override void SetupDevice()
        {
            base.SetupDevice();
            StartEffectEngine();
        }

        /// <summary>
        /// Only capture endpoints feed the peak meter, which is forwarded as a microphone meter
        /// update.
        /// </summary>
        public override void AddAudioDevice(MMDevice device)
        {
            base.AddAudioDevice(device);
            if (device.DataFlow == AudioDeviceDataFlow.Capture)
            {
                device.AudioMeterUpdated += MMDevice_AudioMeterUpdated;
            }
        }

        public override void RemoveAudioDevice(MMDevice device)
        {
            // Unsubscribes before the base removal so no meter event arrives for an endpoint
            // already dropped.
            if (device.DataFlow == AudioDeviceDataFlow.Capture)
            {
                device.AudioMeterUpdated -= MMDevice_AudioMeterUpdated;
            }
            base.RemoveAudioDevice(device);
        }

        private void MMDevice_AudioMeterUpdated(MMDevice device, float peakVolume)
        {
            OnAudioMeterUpdated(AudioDeviceType.Microphone, peakVolume);
        }

        public override void AddCommand(CMDMICDuoCastCommandBase cmd)
        {
            base.AddCommand(cmd);
        }

        public override void PreStop()
        {
            base.PreStop();
        }

        public override void Start()
        {
            base.Start();
        }

        public override void Stop(bool waitUntilStopped)
        {
            base.Stop(waitUntilStopped);
        }

        /// <summary>
        /// Queues six read commands for status, sidetone, gain, polar pattern, high-pass and
        /// lighting; their answers arrive later as input reports.
        /// </summary>
        protected override void InitDevice()
        {
            var cmd1 = new CMDMICDuoCastGetStatus();
            var cmd2 = new CMDMICDuoCastGetSidetone();
            var cmd3 = new CMDMICDuoCastGetMicGain();
            var cmd4 = new CMDMICDuoCastGetPolarPattern();
            var cmd5 = new CMDMICDuoCastGetHighPass();
            var cmd6 = new CMDMICDuoCastGetLightsInfo();
            AddCommand(cmd1);
            AddCommand(cmd2);
            AddCommand(cmd3);
            AddCommand(cmd4);
            AddCommand(cmd5);
            AddCommand(cmd6);
        }

        /// <summary>
        /// Parses reports whose first byte is 102 and whose second byte selects the setting, with
        /// the value in the third byte. Each branch either raises a change event or updates a
        /// property and notifies the center only when the value really changed.
        /// </summary>
        protected override void OnDeviceInputReportReceived(byte[] buffer)
        {
            if (buffer[0] == PTY_NOISEGATE)
            {
                // Gain reports carry the raw device byte; it is mapped back to a level by its
                // position in _gains, and bytes not in the table are ignored.
                if (buffer[1] == 0x08 || buffer[1] == 0x88)
                {
                    int g = _gains.IndexOf(buffer[2]);
                    if (g > -1)
                    {
                        OnMicrophoneGainChanged(g);
                    }
                }
                else if (buffer[1] == 0x06)
                {
                    // A mute-on report starts a window instead of acting at once. The first report
                    // starts a thread that polls every 50 ms: a second report before it ends is
                    // logged as a command response and raises nothing; otherwise, once more than
                    // 500 ms pass since the last report, a mute is raised. For example, a single
                    // report at time 0 raises mute after roughly 500 to 550 ms.
                    if (buffer[2] == 0x01)
                    {
                        _lastTime = DateTime.Now;
                        _muteCount++;
                        // Only the first report in a window starts a thread; later ones just bump
                        // the count and refresh _lastTime.
                        if (_muteCount == 1)
                        {
                            new Thread(() =>
                            {
                                while (true)
                                {
                                    if (_muteCount >= 2)
                                    {
                                        Logger.WriteLine($"OnAudioDeviceMuted: {buffer[2]}, response for command");
                                        _muteCount = 0;
                                        break;
                                    }
                                    else if (DateTime.Now - _lastTime > TimeSpan.FromMilliseconds(500))
                                    {
                                        // device muted
                                        Logger.WriteLine($"OnAudioDeviceMuted: {buffer[2]}, mute");
                                        OnAudioDeviceMuted(AudioDeviceType.Microphone, true, true);
                                        _muteCount = 0;
                                        break;
                                    }
                                    Thread.Sleep(50);
                                }
                            }).Start();
                        }
                    }
                    else if (buffer[2] == 0x00)
                    {
                        // device unmuted
                        Logger.WriteLine($"OnAudioDeviceMuted: {buffer[2]}, unmute");
                        OnAudioDeviceMuted(AudioDeviceType.Microphone, false, true);
                        _muteCount = 0;
                    }
                }
                else if (buffer[1] == 0x86)
                {
                    // This report code sets the mute state directly from the value, with 1 meaning
                    // muted.
                    OnAudioDeviceMuted(AudioDeviceType.Microphone, buffer[2] == 1, true);
                }
                else if (buffer[1] == 0x05 || buffer[1] == 0x85)
                {
                    // Value 1 maps to cardioid and 2 to omnidirectional; any other value falls
                    // back to cardioid.
                    var ptn = PolarPattern.Cardioid;
                    switch (buffer[2])
                    {
                        case 0x01:
                            ptn = PolarPattern.Cardioid;
                            break;
                        case 0x02:
                            ptn = PolarPattern.Omnidirectional;
                            break;
                    }
                    OnPolarPatternChanged(ptn);
                }
                else if (buffer[1] == 0x87 || buffer[1] == 0x07)
                {
                    // The raw report byte is stored as the high-pass property and compared against
                    // the stored value, so a repeat report does not notify the center again.
                    if (ExtraProperties[PTY_HIGHPASS] != buffer[2])
                    {
                        ExtraProperties[PTY_HIGHPASS] = buffer[2];
                        SelviTecCenter.Center.OnDeviceUpdated(this);
                    }
                }
                else if (buffer[1] == 0x89)
                {
                    // For this code a value of 1 means sidetone muted.
                    if (SidetoneMuted != (buffer[2] == 1))
                    {
                        SidetoneMuted = buffer[2] == 1;
                        SelviTecCenter.Center.OnDeviceUpdated(this);
                    }
                }
                else if (buffer[1] == 0x0A)
                {
                    // This code uses the opposite sense: a value of 0 means sidetone muted.
                    if (SidetoneMuted != (buffer[2] == 0))
                    {
                        SidetoneMuted = buffer[2] == 0;
                        SelviTecCenter.Center.OnDeviceUpdated(this);
                    }
                }
            }
        }

        /// <summary>
        /// Only APO commands are handled here; other command types that call back are ignored.
        /// </summary>
        private void OnCommandExecuted(HXCommandBase cmd, object info)
        {
            if (cmd is CMDMICDuoCastAPOCommand apo_cmd)
            {
                HandleAPOCommand(apo_cmd, info);
            }
        }

        /// <summary>
        /// Skips when the pattern is unchanged; otherwise the base records it before the device
        /// command is queued.
        /// </summary>
        public override void ChangePolarPattern(PolarPattern pattern)
        {
            if (pattern != PolarPattern)
            {
                base.ChangePolarPattern(pattern);
                var cmd = new CMDMICDuoCastSetPolarPattern();
                cmd.Pattern = pattern;
                AddCommand(cmd);
            }
        }

        /// <summary>
        /// Device work happens only when the base accepts the key and value; a rejected key returns
        /// false and queues nothing.
        /// </summary>
        public override bool ApplyExtraProperty(int key, long value)
        {
            if (base.ApplyExtraProperty(key, value))
            {
                switch (key)
                {
                    case PTY_HIGHPASS:
                        ChangeFilterHighPass(ExtraPropertyUtils.Boolean(value));
                        break;
                    case PTY_LIMITER:
                        ChangeFilterLimiter(ExtraPropertyUtils.Boolean(value));
                        break;
                    case PTY_NOISEGATE:
                        ChangeFilterNoiseGate(ExtraPropertyUtils.Boolean(value));
                        break;
                    case PTY_AINR:
                        ChangeFilterAINR((int)value);
                        break;
                }
                return true;
            }
            return false;
        }

        private void ChangeFilterHighPass(bool on)
        {
            var cmd = new CMDMICDuoCastSetHighPass();
            cmd.On = on;
            AddCommand(cmd);
        }

        private void ChangeFilterLimiter(bool on)
        {
            var cmd = new CMDMICDuoCastAPOCommand(OnCommandExecuted) { Type = DuoCastAPOCommandType.SetLimiter, ExtraInfo = on };
            AddCommand(cmd);
        }

        /// <summary>
        /// Turning the noise gate on first sets AI noise reduction to 0, because both run through
        /// the same service mode. The queued command reads the current properties when it executes,
        /// not the value passed here.
        /// </summary>
        private void ChangeFilterNoiseGate(bool on)
        {
            if (on)
            {
                FilterAINR = 0;
            }
            var cmd = new CMDMICDuoCastAPOCommand(OnCommandExecuted) { Type = DuoCastAPOCommandType.SetNoiseGate, ExtraInfo = on };
            AddCommand(cmd);
        }

        /// <summary>
        /// A level above 0 turns the noise gate off for the same shared-mode reason, and a level of
        /// 0 leaves the gate setting as it is.
        /// </summary>
        private void ChangeFilterAINR(int level)
        {
            if (level > 0)
            {
                FilterNoiseGate = false;
            }
            var cmd = new CMDMICDuoCastAPOCommand(OnCommandExecuted) { Type = DuoCastAPOCommandType.SetAINR, ExtraInfo = level };
            AddCommand(cmd);
        }

        /// <summary>
        /// The base records the new level even when it is out of range, but a device command goes
        /// out only for levels 0 to 28, the indices of _gains. For example, level 3 sends
        /// _gains[3], which is 0x2B.
        /// </summary>
        public override void ChangeMicrophoneGain(int gain)
        {
            if (gain != MicrophoneGain)
            {
                base.ChangeMicrophoneGain(gain);
                if (gain > -1 && gain < _gains.Count)
                {
                    var cmd = new CMDMICDuoCastSetMicGain();
                    cmd.Gain = _gains[gain];
                    AddCommand(cmd);
                }
            }
        }

        /// <summary>
        /// With no preset the base work still runs but nothing is sent; otherwise the local flag
        /// and the device both take the preset's sidetone setting.
        /// </summary>
        public override void ApplySidetoneSettings()
        {
            base.ApplySidetoneSettings();
            var preset = GetSafePreset();
            if (preset == null) return;

            SidetoneMuted = preset.Microphone.SidetoneMuted;
            var cmd = new CMDMICDuoCastSetSidetone();
            cmd.Muted = preset.Microphone.SidetoneMuted;
            AddCommand(cmd);
        }

        /// <summary>
        /// Defines the two top LEDs whose LEDMatrix.X values index the color arrays in SetLightings
        /// and FlushSyncFramesToDevice, then fills the gain table with 29 entries in ascending
        /// order.
        /// </summary>
        private void SetupKeys()
        {
            Keys.Add(new KeyMap(KeyCode.TopLed1, 0x1B1, 29, 24, 49, 0, 0, 0, 0));
            Keys.Add(new KeyMap(KeyCode.TopLed2, 0x19A, 223, 56, 30, 1, 1, 1, 0));
            _gains.Add(0x25); _gains.Add(0x27); _gains.Add(0x29); _gains.Add(0x2B);
            _gains.Add(0x2D); _gains.Add(0x2F); _gains.Add(0x31); _gains.Add(0x33);
            _gains.Add(0x35); _gains.Add(0x37); _gains.Add(0x39); _gains.Add(0x3B);
            _gains.Add(0x3D); _gains.Add(0x3F); _gains.Add(0x41); _gains.Add(0x43);
            _gains.Add(0x45); _gains.Add(0x47); _gains.Add(0x49); _gains.Add(0x4B);
            _gains.Add(0x4D); _gains.Add(0x4F); _gains.Add(0x51); _gains.Add(0x53);
            _gains.Add(0x55); _gains.Add(0x57); _gains.Add(0x59); _gains.Add(0x5B);
            _gains.Add(0x5D);
        }

        public override void SetAllLEDOff()
        {
            base.SetAllLEDOff();
        }

        /// <summary>
        /// Pending lighting commands are cleared first so queued frames cannot run after the
        /// brightness and direction command and overwrite it.
        /// </summary>
        public override void ApplyShowLights(bool muted)
        {
            base.ApplyShowLights(muted);
            ClearLightingCommands();
            var cmd = new CMDMICDuoCastSetLightsInfo();
            cmd.Brightness = (byte)Settings.Instance.MicrophoneBrightness;
            cmd.ReverseLights = ReverseLights;
            AddCommand(cmd);
        }

        /// <summary>
        /// Converts each frame into a two-slot color array. Each item finds its key by Column == X
        /// and Row == Y and is written at that key's LEDMatrix.X slot; items with no matching key
        /// are dropped. All frames then go out as one sync command inside a collection whose
        /// handler is OnPresetSynced.
        /// </summary>
        protected override void FlushSyncFramesToDevice(List<List<LightingItem>> frames, int presetId)
        {
            base.FlushSyncFramesToDevice(frames, presetId);

            var sdFrames = new Color[frames.Count][];
            for (int i = 0; i < frames.Count; i++)
            {
                sdFrames[i] = new Color[2];
                var items = frames[i];
                var keys = Keys;
                // Keys is locked while it is read so a concurrent change to the key list cannot
                // interleave with the lookup.
                lock (keys)
                {
                    for (int j = 0; j < items.Count; j++)
                    {
                        var item = items[j];
                        KeyMap key = keys.FirstOrDefault(o => o.Column == item.X && o.Row == item.Y);
                        if (key != null)
                        {
                            sdFrames[i][key.LEDMatrix.X] = item.Color;
                        }
                    }
                }
            }

            var cmds = new HXCommandCollection<CMDMICDuoCastCommandBase>();
            var sync_cmd = new CMDMICDuoCastSync(sdFrames);
            sync_cmd.Handler = OnUpdateSyncProgress;
            // The frame interval in milliseconds: 1000 / 25 = 40, which fits in the byte.
            sync_cmd.Interval = (byte)(1000 / FramePerSecond);
            cmds.AddCommand(sync_cmd);
            cmds.Handler = OnPresetSynced;
            AddCommand(cmds);
        }

        /// <summary>
        /// The base render updates the key colors, which SetLightings then pushes as a single
        /// show-lighting command.
        /// </summary>
        protected override void RenderFrameToDevice(List<LightingItem> items)
        {
            base.RenderFrameToDevice(items);
            SetLightings(Keys);
        }

        public override void ChangeBrightness(int brightness)
        {
            base.ChangeBrightness(brightness);
            // Like ApplyShowLights, this drops pending lighting commands before queuing the new
            // brightness, keeping the current reverse-lights setting.
            ClearLightingCommands();
            var cmd = new CMDMICDuoCastSetLightsInfo();
            cmd.Brightness = (byte)brightness;
            cmd.ReverseLights = ReverseLights;
            AddCommand(cmd);
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
            base.SetLightings(keys);
            var cmd = new CMDMICDuoCastShowLighting();
            lock (keys)
            {
                foreach (var item in keys)
                {
                    cmd.Colors[item.LEDMatrix.X] = item.Color;
                }
            }
            AddCommand(cmd);
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();
            var cmd = new CMDMICDuoCastResetLights();
            AddCommand(cmd);
        }

        /// <summary>
        /// Checks the seven driver INF files shipped under the install folder; BindAPO treats any
        /// non-empty result as drivers not installed.
        /// </summary>
        public override List<string> CheckDrivers()
        {
            var drivers = new List<DriverInfo>();
            var dir = Utils.InstalledLocation;
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\RtDUsbAD_hp.inf"));
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\ExtRtXUsb_Hp_RTK_Gen4_ExcludeHSA.inf"));
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\HDX_HpExt_APOT_03F00A8C.inf"));
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\HDX_HpExt_APOT_AD98_C.inf"));
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\RealtekService.inf"));
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\RealtekUAPO2.inf"));
            AddDriverInfo(drivers, Path.Combine(dir, @"Assets\Native\DuoCast\OVWrap2.inf"));
            return CheckDrivers(drivers);
        }

        #region APO & Service

        // bss
        public enum eBssMode
        {
            eBssOff = 0,
            eBssASRMode = 1,
            eBssFocusMode = 2,
            eBssConferenceMode = 3,
            eBssStereoNSMode = 4,
            eHPXLv1 = 101,
            eHPXLv2 = 102,
            eHPXLv3 = 103,
        }

        /// <summary>
        /// Created on the first successful bind and reused afterwards; it is released and set back
        /// to null when creation or the machine check fails.
        /// </summary>
        private DuoCastAudUService _audioService;
        /// <summary>
        /// Id of the first capture endpoint. While it or the service is null, every APO helper
        /// returns its default without calling the service.
        /// </summary>
        private string _endpontId;
        /// <summary>
        /// Set from the service's support query; when true, the limiter state is read back during
        /// binding.
        /// </summary>
        private bool _micFfpSupport;

        /// <summary>
        /// Command codes passed to ServiceCommandIntWithIndex.
        /// </summary>
        private const uint SRV_CMD_AUD_DEV_PFX = 0x10000000;
        private const uint SRV_CMD_APO_Prefix = 0x10000200;
        private const uint SRV_CMD_GetRtkMicGen4Support = 0x10000220;
        private const uint SRV_CMD_GetRtkMicGen4PersonalCallSupport = 0x10000221;
        private const uint SRV_CMD_GetRtkMicGen4Mode = 0x10000222;
        private const uint SRV_CMD_SetRtkMicGen4Mode = 0x10000223;
        private const uint SRV_CMD_GetRtkMicGen4CpuMode = 0x10000224;
        private const uint SRV_CMD_GetRtkMicGen4SpkNSSupport = 0x10000225;
        private const uint SRV_CMD_GetRtkMicGen4SpkNS = 0x10000226;
        private const uint SRV_CMD_SetRtkMicGen4SpkNS = 0x10000227;
        private const uint SRV_CMD_GetRtkMicGen4MicOmniNN = 0x10000228;
        private const uint SRV_CMD_SetRtkMicGen4MicOmniNN = 0x10000229;
        private const uint SRV_CMD_GetRtkMicGen4MicUniNN = 0x1000022a;
        private const uint SRV_CMD_SetRtkMicGen4MicUniNN = 0x1000022b;
        private const uint SRV_CMD_GetRtkMicGen4MicFfpSupport = 0x1000022c;
        private const uint SRV_CMD_GetRtkMicGen4MicFfp = 0x1000022d;
        private const uint SRV_CMD_SetRtkMicGen4MicFfp = 0x1000022e;
        private const uint SRV_CMD_DRV_PFX = 0x20000000;
        private const uint SRV_CMD_GetRtkMicGen4SupportForMachine = 0x20000008;

        /// <summary>
        /// Binds the audio service in steps: an empty ID or missing drivers returns false, and
        /// missing drivers also set the not-installed state. A first-time service creation also
        /// checks machine support. The capture endpoint is then chosen, and the current mode and
        /// limiter are read back into the filter properties. Any exception along the way gives
        /// false.
        /// </summary>
        protected bool BindAPO(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
            {
                return false;
            }

            // if driver is not installed, the APO cannot work well
            var needInstall = CheckDrivers();
            bool bNeedInstall = needInstall != null && needInstall.Count > 0;
            Logger.WriteLine($"NeedInstallDriver {bNeedInstall} on {Model}");
            if (bNeedInstall)
            {
                DriverInstallationState = DriverInstallationState.NotInstalled;
                Logger.WriteLine($"APO driver for {Model} is not installed!");
                return false;
            }

            try
            {
                if (_audioService == null)
                {
                    _audioService = new DuoCastAudUService();
                    // The machine-support query runs only when the service is first created; later
                    // calls reuse the existing object and skip it.
                    _audioService.AllowAccess(0x9C6BE2);

                    int iResult, iOutput;
                    iResult = _audioService.ServiceCommandIntWithIndex("", SRV_CMD_GetRtkMicGen4SupportForMachine, 0, 0, out iOutput);
                    Logger.WriteLine($"ServiceCommandIntWithIndex[SRV_CMD_GetRtkMicGen4SupportForMachine] HR: {iResult:X8} Output: {iOutput}");
                    if (iOutput == 0)
                    {
                        Logger.WriteLine("RtkMicGen4 is not supported for this machine!");
                        // Throwing here routes the unsupported case into the catch below, so the
                        // COM object is released just as it is on a creation failure.
                        throw new Exception();
                    }
                }
            }
            catch (Exception)
            {
                if (_audioService != null)
                {
                    Marshal.ReleaseComObject(_audioService);
                }
                _audioService = null;
                Logger.WriteLine("Failed to instantiate Realtek APO");
                return false;
            }

            if (_audioService != null)
            {
                lock (AudioDevices)
                {
                    // Taken under the AudioDevices lock; if no capture endpoint is known yet, the
                    // ID is null and the later mode calls return defaults.
                    _endpontId = AudioDevices.FirstOrDefault(o => o.DataFlow == AudioDeviceDataFlow.Capture)?.Id;
                }
                Logger.WriteLine("EndpointID: " + _endpontId);

                try
                {
                    var mode = APOGetMode();
                    // Mode eHPXLv2 turns on both the noise gate and AI noise reduction level 2,
                    // because each maps to that mode; any mode outside the three levels gives
                    // level 0.
                    FilterNoiseGate = mode == eBssMode.eHPXLv2;
                    switch (mode)
                    {
                        case eBssMode.eHPXLv1: FilterAINR = 1; break;
                        case eBssMode.eHPXLv2: FilterAINR = 2; break;
                        case eBssMode.eHPXLv3: FilterAINR = 3; break;
                        default: FilterAINR = 0; break;
                    }

                    int iResult, iOutput;
                    iResult = _audioService.ServiceCommandIntWithIndex(_endpontId, SRV_CMD_GetRtkMicGen4MicFfpSupport, 0, 0, out iOutput);
                    Logger.WriteLine($"ServiceCommandIntWithIndex[SRV_CMD_GetRtkMicGen4MicFfpSupport] HR: {iResult:X8} Output: {iOutput}");
                    _micFfpSupport = iOutput == 1;
                    if (_micFfpSupport)
                    {
                        FilterLimiter = APOGetDRCLimiter();
                    }

                    return true;
                }
                catch (Exception ex)
                {
                    Logger.WriteLine("Failed to initialize Realtek APO " + _endpontId);
                    Logger.WriteLine(ex);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Notifies the center whether or not binding worked, but sets DriverActivated only on
        /// success.
        /// </summary>
        protected void InitAPO()
        {
            if (!BindAPO(DeviceID))
            {
                SelviTecCenter.Center.OnDeviceUpdated(this);
                return;
            }

            DriverActivated = true;
            SelviTecCenter.Center.OnDeviceUpdated(this);
        }

        /// <summary>
        /// Runs on the UI thread through HandleAPOCommand. Noise gate and AI noise reduction
        /// commands ignore info and read the current properties. The mode is switched off only when
        /// neither filter is on, so turning one off does not cancel the other.
        /// </summary>
        private void ExecuteAPOCommandOnMainThread(CMDMICDuoCastAPOCommand cmd, object info)
        {
            switch (cmd.Type)
            {
                case DuoCastAPOCommandType.Initialize:
                    InitAPO();
                    break;
                case DuoCastAPOCommandType.SetLimiter:
                    APOSetDRCLimiter((bool)info);
                    break;
                case DuoCastAPOCommandType.SetNoiseGate:
                    if (FilterNoiseGate)
                    {
                        APOSetMode(eBssMode.eHPXLv2);
                    }
                    else if (FilterAINR == 0)
                    {
                        APOSetMode(eBssMode.eBssOff);
                    }
                    break;
                case DuoCastAPOCommandType.SetAINR:
                    if (FilterAINR > 0)
                    {
                        // Levels map onto consecutive enum values: level 2 gives 101 + 2 - 1 =
                        // 102, which is eHPXLv2.
                        APOSetMode(eBssMode.eHPXLv1 + FilterAINR - 1);
                    }
                    else if (!FilterNoiseGate)
                    {
                        APOSetMode(eBssMode.eBssOff);
                    }
                    break;
            }
        }

        /// <summary>
        /// Before Initialize, waits up to ten 500 ms checks, 5 seconds in all, for a capture
        /// endpoint to appear, then 1 more second if one did. If none appears it proceeds at once
        /// and BindAPO finds no endpoint. Every APO command is then run synchronously on the main
        /// form's thread, and nothing runs if no form is current.
        /// </summary>
        protected void HandleAPOCommand(CMDMICDuoCastAPOCommand cmd, object info)
        {
            if (cmd.Type == DuoCastAPOCommandType.Initialize)
            {
                var shouldDelay = false;
                for (int i = 0; i < 10; i++)
                {
                    lock (AudioDevices)
                    {
                        shouldDelay = AudioDevices.Count(o => o.DataFlow == AudioDeviceDataFlow.Capture) > 0;
                    }
                    if (shouldDelay) break;
                    Thread.Sleep(500);
                }
                if (shouldDelay) Thread.Sleep(1000);
            }

            var action = new Action(() =>
            {
                ExecuteAPOCommandOnMainThread(cmd, info);
            });
            MainForm.CurrentForm?.Invoke(action);
        }

        /// <summary>
        /// Both notification callbacks take no action, so service and device notifications have no
        /// effect here.
        /// </summary>
        public void OnAudioDeviceEvent([In][MarshalAs(UnmanagedType.LPWStr)] string szPath, [In] uint nCommand)
        {
        }

        public void OnServiceEvent([In] uint nCommand)
        {
        }

        /// <summary>
        /// Returns eBssOff without a call when unbound; otherwise the service output is cast
        /// straight to the enum, and the HRESULT is only logged.
        /// </summary>
        private eBssMode APOGetMode()
        {
            eBssMode mode = eBssMode.eBssOff;

            if (_audioService == null || _endpontId == null) return mode;

            int iResult, iOutput;
            iResult = _audioService.ServiceCommandIntWithIndex(_endpontId, SRV_CMD_GetRtkMicGen4Mode, 0, 0, out iOutput);
            Logger.WriteLine($"ServiceCommandIntWithIndex[SRV_CMD_GetRtkMicGen4Mode] HR: {iResult:X8} Output: {iOutput}");

            mode = (eBssMode)iOutput;
            return mode;
        }

        /// <summary>
        /// Reports success only when the service output is 1; the result is not checked by its
        /// callers.
        /// </summary>
        private bool APOSetMode(eBssMode mode)
        {
            if (_audioService == null || _endpontId == null) return false;

            var iInput = (int)mode;
            int iResult, iOutput;
            iResult = _audioService.ServiceCommandIntWithIndex(_endpontId, SRV_CMD_SetRtkMicGen4Mode, 0, iInput, out iOutput);
            Logger.WriteLine($"ServiceCommandIntWithIndex[SRV_CMD_SetRtkMicGen4Mode] HR: {iResult:X8} Output: {iOutput}");

            return iOutput == 1;
        }

        /// <summary>
        /// The limiter counts as on only when the service output is exactly 1.
        /// </summary>
        private bool APOGetDRCLimiter()
        {
            if (_audioService == null || _endpontId == null) return false;

            int iResult, iOutput;
            iResult = _audioService.ServiceCommandIntWithIndex(_endpontId, SRV_CMD_GetRtkMicGen4MicFfp, 0, 0, out iOutput);
            Logger.WriteLine($"ServiceCommandIntWithIndex[SRV_CMD_GetRtkMicGen4MicFfp] HR: {iResult:X8} Output: {iOutput}");

            return iOutput == 1;
        }

        /// <summary>
        /// Sends 1 for on and 0 for off, and reports success only when the output is 1.
        /// </summary>
        private bool APOSetDRCLimiter(bool enabled)
        {
            if (_audioService == null || _endpontId == null) return false;

            int iInput = enabled ? 1 : 0;
            int iResult, iOutput;
            iResult = _audioService.ServiceCommandIntWithIndex(_endpontId, SRV_CMD_SetRtkMicGen4MicFfp, 0, iInput, out iOutput);
            Logger.WriteLine($"ServiceCommandIntWithIndex[SRV_CMD_SetRtkMicGen4MicFfp] HR: {iResult:X8} Output: {iOutput}");

            return iOutput == 1;
        }

        #endregion
    }
}
