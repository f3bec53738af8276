/*
 * Per-device commands, from presets, effects, polling rate and key assignments to audio tests,
 * pairing, renaming and camera or video settings. Only None has an explicit value, so
 * ApplyPreset_Args is 2 and CameraCommon is 51. Adding, removing or reordering a member renumbers
 * every member after it.
 */
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using ValriRex.Model;
using Newtonsoft.Json;

namespace ValriRex.Common.Commands.Devices
{
    #region SelviTecDeviceCommandType
    public enum SelviTecDeviceCommandType
    {
        None = 0,
        /// <summary>
        /// Its trailing note marks it deprecated, yet it still holds value 1; deleting it would
        /// renumber every later member.
        /// </summary>
        ApplyBasicSettings, //deprecated
        ApplyPreset_Args,
        ApplyEffects,
        ApplyPresetAndEffects_Args,
        ApplyLowBatteryThreshold_Args,
        ApplyGameMode,
        ApplyPollingRate,
        ApplyKeyAssignments, //deprecated
        ApplyKeyAssignments_Args,
        ApplySensorDPIs,
        ApplySurroundSettings,
        ApplySidetoneSettings,
        ChangeBrightness_Args,
        SwitchToOnboardProfile_Args,
        SyncPreset_Args,
        TriggerDPILevel_Args,
        SetAllLEDOff,
        ClearEngineEffects,
        AddPreviewEffect_Args,
        ResetToDefault,
        FactoryReset,
        EnterPairMode,
        CancelPairMode,
        UpdateSyncIcons,
        ChangeAutoPowerOff_Args,
        InitAPO,
        ApplyShowLights_Args,
        Rename,
        ApplyGameEQ_Args,
        ChangeEQStatus_Args,
        ChangeSpatialStatus_Args,
        ChangeVoicePrompt_Args,
        GetSnapshot_Args,
        LinkDevice_Args,
        UnlinkDevice_Args,
        ChangePolarPattern_Args,
        ApplyExtraProperty_Args,
        ChangeMicrophoneGain_Args,
        TestMicrophone,
        TestSpeaker,
        StopAudioDevices,
        StartAudioMeter,
        StopAudioMeter,
        Repairing,
        ControlByNG2,

        // Video-related Commands
        CameraValSetting,
        /// <summary>
        /// The video block continues the same count: CameraValSetting is 46 and this member is 47.
        /// </summary>
        CameraAutoSetting,
        VideoValSetting,
        VideoAutoSetting,
        CaptureAdvanceSetting,
        CameraCommon,

    }
    #endregion
}
