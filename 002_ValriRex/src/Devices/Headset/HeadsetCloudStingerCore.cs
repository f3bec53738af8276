/*
 * Handles a wired headset that has no HID command channel. Opening only records the ID, vendor and
 * product IDs and a connected state; all audio work goes straight to the APO through
 * AudioFunctions. ApplyBasicSettings, which ApplyPreset also calls, applies the shared settings
 * and surround, then sends a fixed default profile that includes a ten-band EQ. PreStop turns the
 * DSP off before the base stop.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.RPCFunctions;
using ValriRex.Devices.Headset.Generic.Command;
using ValriRex.Model;
using ValriRex.Model.Headset;
using Sentry.Protocol;

namespace ValriRex.Devices.Headset
{
    public class HeadsetCloudStingerCore : SelviTecHeadsetDevice
    {
        public HeadsetCloudStingerCore()
        {
            Model = SelviTecDeviceModel.Headset_StingerCoreWired;
        }
        public override void OpenDevice(string deviceId)
        {
            DeviceID = deviceId;
            // No handle is opened here; the device counts as connected as soon as it is given an
            // ID.
            Connected = true;
            _ = SendDiscordCertificateDeviceNotificationAsync();
            // The vendor and product IDs are parsed out of the device ID string.
            Utils.ParseVIDPID(deviceId, out ushort vendorId, out ushort productId);
            VendorID = vendorId;
            ProductID = productId;
            UpdateID();
            // The returned task is not awaited.
            InitAPOAsync();
        }
        public override async Task<bool> InitAPOAsync()
        {
            // Initializes at most once. An existing APODeviceId is kept, and an empty result is
            // reported as false.
            if (string.IsNullOrEmpty(APODeviceId))
                APODeviceId = HXAudio.Instance.APOInitAsync(this);
            return !string.IsNullOrEmpty(APODeviceId);
        }

        /// <summary>
        /// Always reports open, because this class opens nothing.
        /// </summary>
        public override bool IsOpened { get { return true; } }
        /// <summary>
        /// Sends a fixed profile: processing mode 4, virtual surround on, reverb off, reverb volume
        /// and size, EQ on, per-channel angles and gains for eight channels, then ten EQ bands. The
        /// body has no await, so it runs to completion synchronously.
        /// </summary>
        private async void SetDefaultSettingsAsync()
        {
            AudioFunctions.APOSetProcessingMode(4, APODeviceId, 1);
            AudioFunctions.APOEnableVirtualSurround(true, APODeviceId, 1);
            AudioFunctions.APOEnableEnvReverb(false, APODeviceId, 1);
            AudioFunctions.APOSetEnvReverbVolume(-12, APODeviceId, 1);
            AudioFunctions.APOSetEnvReverbSize(0.01f, APODeviceId, 1);
            AudioFunctions.APOEnableEQ(true, APODeviceId, 1);
            AudioFunctions.APOSetSpeakerAngle(new int[] { 330, 30, 0, -1, 210, 150, 270, 90 }, APODeviceId, 1);
            AudioFunctions.APOSetSpeakerGain(new float[] { -12, -12, -12, 0, -12, -12, -12, -12 }, APODeviceId, 1);
            List<EQSetting> eqSettings = new List<EQSetting>();
            // The decimal constructor divides by 10 to the power of the last argument, so these Q
            // values come out as 0.5, 1.0, 2.0, 3.5, and 1.414 for band 8.
            eqSettings.Add(new EQSetting { BandID = 0, FilterType = 0, Frequency = 50, QFactor = new decimal(5, 0, 0, false, 1), Gain = 3.5f });
            eqSettings.Add(new EQSetting { BandID = 1, FilterType = 0, Frequency = 150, QFactor = new decimal(10, 0, 0, false, 1), Gain = 4.5f });
            eqSettings.Add(new EQSetting { BandID = 2, FilterType = 0, Frequency = 300, QFactor = new decimal(10, 0, 0, false, 1), Gain = 4.5f });
            eqSettings.Add(new EQSetting { BandID = 3, FilterType = 0, Frequency = 500, QFactor = new decimal(20, 0, 0, false, 1), Gain = 2f });
            eqSettings.Add(new EQSetting { BandID = 4, FilterType = 0, Frequency = 850, QFactor = new decimal(10, 0, 0, false, 1), Gain = 2f });
            eqSettings.Add(new EQSetting { BandID = 5, FilterType = 0, Frequency = 1000, QFactor = new decimal(5, 0, 0, false, 1), Gain = 2.5f });
            eqSettings.Add(new EQSetting { BandID = 6, FilterType = 0, Frequency = 4000, QFactor = new decimal(5, 0, 0, false, 1), Gain = 1f });
            eqSettings.Add(new EQSetting { BandID = 7, FilterType = 0, Frequency = 6000, QFactor = new decimal(35, 0, 0, false, 1), Gain = 2f });
            eqSettings.Add(new EQSetting { BandID = 8, FilterType = 0, Frequency = 7000, QFactor = new decimal(1414, 0, 0, false, 3), Gain = 2f });
            eqSettings.Add(new EQSetting { BandID = 9, FilterType = 2, Frequency = 12000, QFactor = new decimal(5, 0, 0, false, 1), Gain = 2f });
            ApplyEQSettings(eqSettings);
        }
        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
            ApplyVolumeSettings();
            ApplyMicrophoneSettings();
            ApplySidetoneSettings();
            ApplySurroundSettings();
            ApplyGamechatSettings();
            ApplyKeyAssignments();
            // Runs last, so its EQ-on call follows the one in ApplySurroundSettings, and EQ ends
            // up enabled even when surround just set it off.
            SetDefaultSettingsAsync();
        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
            ApplyBasicSettings();
        }
        public override void ApplyGameEQ(KnownGames game)
        {
            base.ApplyGameEQ(game);
        }
        ///////////////////////////////////apply the nes surround setting
        public override void ApplySurroundSettings()
        {
            base.ApplySurroundSettings();
            Preset pr = null;
            lock (this)
            {
                pr = Preset;
            }
            if (pr == null)
                return;
            // Any nonzero DSPMode counts as surround. OnDSPModeChanged fires only on a change, but
            // the four APO calls below run every time.
            bool sc = pr.Headset.DSPMode == 0 ? false : true;
            if (sc != SurroundSound)
            {
                SurroundSound = sc;
                OnDSPModeChanged(sc);
            }

            AudioFunctions.APOSetDSP(sc, APODeviceId, 1);
            AudioFunctions.APOEnableVirtualSurround(true, APODeviceId, 1);
            AudioFunctions.APOEnableEnvReverb(false, APODeviceId, 1);
            AudioFunctions.APOEnableEQ(sc, APODeviceId, 1);
        }

        public override void ApplyEQSettings(List<EQSetting> settings)
        {
            AudioFunctions.APOSetEQBand(settings, APODeviceId, 1);
        }

        public override void PreStop()
        {
            // The DSP is switched off before the base stop runs.
            DisableDSPAsync();
            base.PreStop();
        }

        private async void DisableDSPAsync()
        {
            AudioFunctions.APOSetDSP(false, APODeviceId, 1);
        }
    }
}
