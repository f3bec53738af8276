/*
 * Turns a queued request into a call on one device found by id through
 * SelviTecCenter.Center.FindDevice. The request carries a SelviTecDeviceCommandType target and
 * positional arguments. RunAsync switches on the target, reads Args by index with casts, and calls
 * the matching device method, sometimes after narrowing the device to a keyboard, mouse, headset,
 * microphone, composite or UVC type. Only InitAPO and GetSnapshot return a serialized payload;
 * every other path ends in base.RunAsync. The generic subclasses supply one, two or three
 * arguments by chaining base.Args, so Args.ElementAt(n) is always Arg(n+1). DuplicateTo tells the
 * command machinery when two such commands count as the same request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Windows.Foundation.Collections;
using ValriRex.Common.Communication;
using ValriRex.Devices;
using ValriRex.Devices.UVC;
using static ValriRex.Devices.UVC.DirectShow.Win32API;
using ValriRex.Effects;
using ValriRex.Effects.DRAM;
using ValriRex.Effects.Headset;
using ValriRex.Effects.Keyboard;
using ValriRex.Effects.Microphone;
using ValriRex.Effects.Mouse;
using ValriRex.Effects.MousePad;
using ValriRex.Model;

namespace ValriRex.Common.Commands.Devices
{
    /// <summary>
    /// Base form with no arguments, used for targets that take none; targets whose names end in
    /// _Args need one of the generic subclasses or ElementAt throws.
    /// </summary>
    public class SelviTecDeviceCommand : Command
    {
        /// <summary>
        /// Selects the branch RunAsync runs and is half of the identity DuplicateTo compares.
        /// </summary>
        public SelviTecDeviceCommandType Target { get; set; }

        /// <summary>
        /// Looked up at run time rather than holding a device reference, so a device that has gone
        /// away makes the command do nothing.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Built lazily on each access, so every ElementAt call below walks the iterator again from
        /// the start; this base form yields an empty sequence.
        /// </summary>
        public virtual IEnumerable<object> Args
        {
            get { yield break; }
        }

        /// <summary>
        /// Two commands are duplicates only if both are SelviTecDeviceCommand with equal Target and
        /// DeviceId and the target is not in the excluded list; argument values are never compared.
        /// </summary>
        public override bool DuplicateTo(ICommand cmd)
        {
            if (!(cmd is SelviTecDeviceCommand c)) return false;
            // Ordinal string equality on DeviceId, so ids differing only in case are different
            // devices here.
            if (Target != c.Target || DeviceId != c.DeviceId) return false;
            // These targets are never duplicates, even of themselves: each preview effect,
            // sidetone or surround change, game-mode change and link or unlink must run. Other
            // targets, for example two ChangeBrightness_Args with values 10 and 80 on one device,
            // do count as duplicates because Args is ignored.
            if (Target == SelviTecDeviceCommandType.AddPreviewEffect_Args
                || Target == SelviTecDeviceCommandType.ApplySidetoneSettings
                || Target == SelviTecDeviceCommandType.ApplySurroundSettings
                || Target == SelviTecDeviceCommandType.ApplyGameMode
                || Target == SelviTecDeviceCommandType.LinkDevice_Args
                || Target == SelviTecDeviceCommandType.UnlinkDevice_Args)
                return false;
            return true;
        }

        private void ApplyPreset(SelviTecDevice device)
        {
            // The first argument must be a boxed Guid or the unboxing cast throws
            // InvalidCastException.
            var presetId = (Guid) Args.ElementAt(0);
            var preset = Preset.FindPresetByID(presetId);
            // An id with no matching preset is ignored silently rather than reported.
            if (preset == null) return;

            device.ApplyPreset(preset);
        }

        /// <summary>
        /// Same lookup as ApplyPreset, but the device applies the preset together with its effects.
        /// </summary>
        private void ApplyPresetAndEffects(SelviTecDevice device)
        {
            var presetId = (Guid) Args.ElementAt(0);
            var preset = Preset.FindPresetByID(presetId);
            if (preset == null) return;

            device.ApplyPresetAndEffects(preset);
        }

        /// <summary>
        /// Deserializes one effect from the byte array in the first argument, using the decoder
        /// that matches the device type.
        /// </summary>
        private void AddPreviewEffect(SelviTecDevice device)
        {
            EffectItemBase effect;
            EffectItemBase prefixEffect = null;
            var effectData = (byte[]) Args.ElementAt(0);
            using (var stream = new MemoryStream(effectData))
            using (var reader = new BinaryReader(stream))
            {
                // Device types outside the six listed, such as Unknown, throw "Corrupted effect"
                // before anything is previewed.
                switch (device.DeviceType)
                {
                    case SelviTecDeviceType.Keyboard:
                        effect = KeyboardEffect.CreateEffect(reader, 37);
                        // If GetSafePreset returns null, the null-conditional leaves prefixEffect
                        // null. If the preset has no effect with the decoded ID, FirstOrDefault
                        // also gives null. In both cases the decoded effect is previewed instead.
                        prefixEffect = device.GetSafePreset()?.Keyboard.Effects.FirstOrDefault(o => o.ID == effect.ID);
                        break;
                    case SelviTecDeviceType.Mouse:
                        effect = MouseEffect.CreateEffect(reader, 37);
                        prefixEffect = device.GetSafePreset()?.Mouse.Effects.FirstOrDefault(o => o.ID == effect.ID);
                        break;
                    case SelviTecDeviceType.Mousepad:
                        effect = MousePadEffect.CreateEffect(reader, 37);
                        prefixEffect = device.GetSafePreset()?.Mousepad.Effects.FirstOrDefault(o => o.ID == effect.ID);
                        break;
                    case SelviTecDeviceType.Headset:
                        effect = HeadsetEffect.CreateEffect(reader, 37);
                        prefixEffect = device.GetSafePreset()?.Headset.Effects.FirstOrDefault(o => o.ID == effect.ID);
                        break;
                    case SelviTecDeviceType.DRAM:
                        effect = DramEffect.CreateEffect(reader, 37);
                        prefixEffect = device.GetSafePreset()?.Dram.Effects.FirstOrDefault(o => o.ID == effect.ID);
                        break;
                    case SelviTecDeviceType.Microphone:
                        effect = MicrophoneEffect.CreateEffect(reader, 37);
                        prefixEffect = device.GetSafePreset()?.Microphone.Effects.FirstOrDefault(o => o.ID == effect.ID);
                        break;
                    default:
                        throw new Exception("Corrupted effect");
                }
            }

            // An effect already in the device's preset wins over the decoded copy. If bytes decode
            // to an effect with ID 5 and the preset holds an effect with ID 5, that stored
            // instance is previewed and the decoded one is dropped.
            device.AddPreviewEffect(prefixEffect ?? effect);
        }

        /// <summary>
        /// Returns without doing anything if the device is not a composite, is not an
        /// SelviTecCompositeDevice, or the sub-device id is not found.
        /// </summary>
        private void LinkDevice(SelviTecDevice device, string subdeviceId, CompositeDeviceDirection direction)
        {
            // A null device gives a null Model, which is not Composite, so this guard also covers
            // null.
            if (device?.Model != SelviTecDeviceModel.Composite) return;
            var compositeDevice = device as SelviTecCompositeDevice;
            // The sub-device is looked up by id in the same registry as the composite, so it must
            // already be known there.
            var subDevice = SelviTecCenter.Center.FindDevice(subdeviceId);
            if (compositeDevice == null || subDevice == null) return;
            compositeDevice.LinkDevice(subDevice, direction);
        }

        /// <summary>
        /// Mirrors LinkDevice's guards: anything that is not a composite, or an unknown sub-device
        /// id, is ignored without error.
        /// </summary>
        private void UnlinkDevice(SelviTecDevice device, string subdeviceId)
        {
            if (device?.Model != SelviTecDeviceModel.Composite) return;
            var compositeDevice = device as SelviTecCompositeDevice;
            var subDevice = SelviTecCenter.Center.FindDevice(subdeviceId);
            if (compositeDevice == null || subDevice == null) return;
            compositeDevice.UnlinkDevice(subDevice);
        }

        /// <summary>
        /// Runs the action named by Target. Any branch that breaks out falls through to
        /// base.RunAsync, so the caller gets whatever the base command returns. Argument casts
        /// throw if the caller built the command with the wrong argument types.
        /// </summary>
        protected override System.Threading.Tasks.Task<ValueSet> RunAsync()
        {
            var device = SelviTecCenter.Center.FindDevice(DeviceId);
            // An unknown or vanished device id makes the command a no-op and not an error.
            if (device == null) return base.RunAsync();

            switch (Target)
            {
                case SelviTecDeviceCommandType.ApplyBasicSettings:
                    {
                        // For keyboards the current preset's game-mode flag is copied onto the
                        // device first, so ApplyBasicSettings sees the preset's value instead of a
                        // stale one.
                        if (device is SelviTecKeyboardDevice keyboardDevice)
                            keyboardDevice.GameMode = device.GetSafePreset().Keyboard.GameMode;
                        device.ApplyBasicSettings();
                        break;
                    }

                case SelviTecDeviceCommandType.ApplyPreset_Args:
                    ApplyPreset(device);
                    break;

                case SelviTecDeviceCommandType.ApplyEffects:
                    device.ApplyEffects();
                    break;

                case SelviTecDeviceCommandType.ApplyPresetAndEffects_Args:
                    ApplyPresetAndEffects(device);
                    break;

                case SelviTecDeviceCommandType.ApplyLowBatteryThreshold_Args:
                    {
                        var threshold = (int) Args.ElementAt(0);
                        device.ApplyLowBatteryThreshold(threshold);
                        break;
                    }

                case SelviTecDeviceCommandType.ApplyGameMode:
                    {
                        // Same copy as in ApplyBasicSettings, done before ApplyGameMode so the
                        // device applies the preset's current flag.
                        if (device is SelviTecKeyboardDevice kbDevice)
                            kbDevice.GameMode = device.GetSafePreset().Keyboard.GameMode;
                        device.ApplyGameMode();
                        break;
                    }

                case SelviTecDeviceCommandType.ApplyPollingRate:
                    device.ApplyPollingRate();
                    break;

                case SelviTecDeviceCommandType.ApplyKeyAssignments:
                    device.ApplyKeyAssignments();
                    break;

                // Applies key assignments from a chosen preset instead of the device's own.
                case SelviTecDeviceCommandType.ApplyKeyAssignments_Args:
                    {
                        var presetId = (Guid) Args.ElementAt(0);
                        var preset = Preset.FindPresetByID(presetId);
                        // Remains null for device types without assignments in this switch, so
                        // nothing is applied for them.
                        IEnumerable<KeyAssignment> keyAssignments = null;
                        if (preset != null)
                        {
                            switch (device.DeviceType)
                            {
                                case SelviTecDeviceType.Keyboard:
                                    // When the preset asks for base assignments, the shared base
                                    // preset's keyboard table is used. A preset with
                                    // UseBaseKeyAssignments set therefore applies
                                    // BasePreset.Keyboard.Assignments, not its own.
                                    if (preset.Keyboard.UseBaseKeyAssignments)
                                        keyAssignments = Preset.BasePreset.Keyboard.Assignments;
                                    else
                                        keyAssignments = preset.Keyboard.Assignments;
                                    break;
                                case SelviTecDeviceType.Mouse:
                                    if (preset.Mouse.UseBaseKeyAssignments)
                                        keyAssignments = Preset.BasePreset.Mouse.Assignments;
                                    else
                                        keyAssignments = preset.Mouse.Assignments;
                                    break;
                                case SelviTecDeviceType.Headset:
                                    if (preset.Headset.UseBaseKeyAssignments)
                                        keyAssignments = Preset.BasePreset.Headset.Assignments;
                                    else
                                        keyAssignments = preset.Headset.Assignments;
                                    break;
                                case SelviTecDeviceType.Unknown:
                                case SelviTecDeviceType.Mousepad:
                                case SelviTecDeviceType.DRAM:
                                case SelviTecDeviceType.Microphone:
                                    break;
                            }

                            // Also skipped when the preset id is unknown, because this block only
                            // runs for a non-null preset.
                            if (keyAssignments != null)
                                device.ApplyKeyAssignments(keyAssignments);
                        }

                        break;
                    }

                case SelviTecDeviceCommandType.ApplySensorDPIs:
                    device.ApplySensorDPIs();
                    break;

                case SelviTecDeviceCommandType.ApplySurroundSettings:
                    (device as SelviTecHeadsetDevice)?.ApplySurroundSettings();
                    break;

                case SelviTecDeviceCommandType.ChangeBrightness_Args:
                    {
                        var brightness = (int) Args.ElementAt(0);
                        device.ChangeBrightness(brightness);
                        break;
                    }

                case SelviTecDeviceCommandType.SwitchToOnboardProfile_Args:
                    {
                        var sn = (int) Args.ElementAt(0);
                        device.SwitchToOnboardProfile(sn);
                        break;
                    }

                case SelviTecDeviceCommandType.SyncPreset_Args:
                    {
                        var index = (int) Args.ElementAt(0);
                        device.SyncPreset(index);
                        break;
                    }

                // The first argument is a serialized Color read through a BinaryReader. The bytes
                // are decoded even when the device is not a mouse, and the call is then skipped.
                case SelviTecDeviceCommandType.TriggerDPILevel_Args:
                    {
                        var dataBuffer = (byte[]) Args.ElementAt(0);
                        using (var stream = new MemoryStream(dataBuffer))
                        using (var reader = new BinaryReader(stream))
                        {
                            if (device is SelviTecMouseDevice mouseDevice)
                                mouseDevice.TriggerDPILevel(new Color(reader, 37));
                        }

                        break;
                    }

                case SelviTecDeviceCommandType.SetAllLEDOff:
                    device.SetAllLEDOff();
                    break;

                case SelviTecDeviceCommandType.ClearEngineEffects:
                    device.ClearEngineEffects();
                    break;

                case SelviTecDeviceCommandType.AddPreviewEffect_Args:
                    AddPreviewEffect(device);
                    break;

                case SelviTecDeviceCommandType.ResetToDefault:
                    device.ResetToDefault();
                    break;

                case SelviTecDeviceCommandType.FactoryReset:
                    device.FactoryReset();
                    break;

                case SelviTecDeviceCommandType.EnterPairMode:
                    device.EnterPairMode();
                    break;

                case SelviTecDeviceCommandType.CancelPairMode:
                    device.CancelPairMode();
                    break;

                case SelviTecDeviceCommandType.UpdateSyncIcons:
                    device.UpdateSyncIcons();
                    break;
                case SelviTecDeviceCommandType.ChangeAutoPowerOff_Args:
                    {
                        var delay = (int) Args.ElementAt(0);
                        device.ChangeAutoPowerOff(delay);
                        break;
                    }

                // Non-microphone devices are skipped; the argument must be a boxed bool.
                case SelviTecDeviceCommandType.ApplyShowLights_Args:
                    (device as SelviTecMicrophoneDevice)?.ApplyShowLights((bool) Args.ElementAt(0));
                    break;

                // Blocks the calling thread until the headset's APO setup finishes, then returns
                // its serialized result in place of the base result.
                case SelviTecDeviceCommandType.InitAPO:
                    {
                        var result = (device as SelviTecHeadsetDevice)?.InitAPOAsync();
                        result.Wait();
                        return System.Threading.Tasks.Task.FromResult(result.Result.Serialize());
                    }

                case SelviTecDeviceCommandType.Rename:
                    // The as-cast gives null for a non-string argument, so the device name becomes
                    // null instead of raising an error.
                    device.Name = Args.ElementAt(0) as string;
                    break;

                case SelviTecDeviceCommandType.ApplySidetoneSettings:
                    device.ApplySidetoneSettings();
                    break;

                // Unlike the as-casts above, these direct casts throw InvalidCastException for a
                // non-headset device, so callers must send these targets only to headsets.
                case SelviTecDeviceCommandType.ApplyGameEQ_Args:
                    ((SelviTecHeadsetDevice) device).ApplyGameEQ((KnownGames) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.ChangeEQStatus_Args:
                    ((SelviTecHeadsetDevice) device).ChangeEQStatus((bool) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.ChangeSpatialStatus_Args:
                    ((SelviTecHeadsetDevice) device).ChangeSpatialStatus((bool) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.ChangeVoicePrompt_Args:
                    ((SelviTecHeadsetDevice) device).ChangeVoicePrompt((bool) Args.ElementAt(0));
                    break;
                case SelviTecDeviceCommandType.GetSnapshot_Args:
                    {
                        // A null snapshot gives a null buffer, so the returned task carries null
                        // rather than a serialized value.
                        var buffer = device.GetSnapshot((int) Args.ElementAt(0))?.ToBuffer();
                        return System.Threading.Tasks.Task.FromResult(buffer?.Serialize());
                    }

                case SelviTecDeviceCommandType.LinkDevice_Args:
                    // Needs two arguments, a string sub-device id and a boxed
                    // CompositeDeviceDirection, so the command must be the two-argument subclass.
                    LinkDevice(device, (string) Args.ElementAt(0), (CompositeDeviceDirection) Args.ElementAt(1));
                    break;

                case SelviTecDeviceCommandType.UnlinkDevice_Args:
                    UnlinkDevice(device, (string) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.ChangePolarPattern_Args:
                    (device as SelviTecMicrophoneDevice)?.ChangePolarPattern((PolarPattern) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.ApplyExtraProperty_Args:
                    // Unboxing needs exact types: a boxed int passed as the second argument makes
                    // the (long) cast throw InvalidCastException.
                    device.ApplyExtraProperty((int) Args.ElementAt(0), (long) Args.ElementAt(1));
                    break;

                case SelviTecDeviceCommandType.ChangeMicrophoneGain_Args:
                    (device as SelviTecMicrophoneDevice)?.ChangeMicrophoneGain((int) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.TestMicrophone:
                    device.TestMicrophone();
                    break;

                case SelviTecDeviceCommandType.TestSpeaker:
                    device.TestSpeaker();
                    break;

                case SelviTecDeviceCommandType.StopAudioDevices:
                    device.StopAudioDevices();
                    break;

                case SelviTecDeviceCommandType.StartAudioMeter:
                    device.StartAudioMeter((bool) Args.ElementAt(0));
                    break;

                case SelviTecDeviceCommandType.StopAudioMeter:
                    device.StopAudioMeter();
                    break;

                case SelviTecDeviceCommandType.Repairing:
                    (device as IPairing)?.Pairing();
                    break;

                case SelviTecDeviceCommandType.ControlByNG2:
                    device.SetControlByNG2();
                    break;

                case SelviTecDeviceCommandType.CameraValSetting:
                    // UVC targets, unlike most others, fail loudly when the device is not a
                    // UVCDeviceBase.
                    if (!((device as UVCDeviceBase) is UVCDeviceBase camera)) throw new InvalidCastException("Cast failed: device as UVCDeviceBase.");
                    camera.SetValue((CameraControlProperty)Args.ElementAt(0), (int)Args.ElementAt(1));
                    break;
                case SelviTecDeviceCommandType.CameraAutoSetting:
                    if (!((device as UVCDeviceBase) is UVCDeviceBase devCamera)) throw new InvalidCastException("Cast failed: device as UVCDeviceBase.");
                    // The third argument picks the action. None writes the value in the second
                    // argument. Manual and Auto only set the auto flag to false or true, and their
                    // second argument is ignored. Any other flag value does nothing.
                    switch ((CameraControlFlags)Args.ElementAt(2))
                    {
                        case CameraControlFlags.None: devCamera.SetValue((CameraControlProperty)Args.ElementAt(0), (int)Args.ElementAt(1)); break;
                        case CameraControlFlags.Manual: devCamera.SetFlagBoolean((CameraControlProperty)Args.ElementAt(0), false); break;
                        case CameraControlFlags.Auto: devCamera.SetFlagBoolean((CameraControlProperty)Args.ElementAt(0), true); break;
                    }

                    break;
                case SelviTecDeviceCommandType.VideoValSetting:
                    {
                        if (!((device as UVCDeviceBase) is UVCDeviceBase video)) throw new InvalidCastException("Cast failed: device as UVCDeviceBase.");
                        video.SetValue((VideoProcAmpProperty)Args.ElementAt(0), (int)Args.ElementAt(1));
                        break;
                    }
                case SelviTecDeviceCommandType.VideoAutoSetting:
                    if (!((device as UVCDeviceBase) is UVCDeviceBase devVideo)) throw new InvalidCastException("Cast failed: device as UVCDeviceBase.");
                    // Same three-way choice as CameraAutoSetting, but for video
                    // processing-amplifier properties.
                    switch ((VideoProcAmpFlags)Args.ElementAt(2))
                    {
                        case VideoProcAmpFlags.None: devVideo.SetValue((VideoProcAmpProperty)Args.ElementAt(0), (int)Args.ElementAt(1)); break;
                        case VideoProcAmpFlags.Manual: devVideo.SetFlagBoolean((VideoProcAmpProperty)Args.ElementAt(0), false); break;
                        case VideoProcAmpFlags.Auto: devVideo.SetFlagBoolean((VideoProcAmpProperty)Args.ElementAt(0), true); break;
                    }

                    break;
                case SelviTecDeviceCommandType.CameraCommon:
                    if (!((device as UVCDeviceBase) is UVCDeviceBase devCommon)) throw new InvalidCastException("Cast failed: device as UVCDeviceBase.");
                    // Takes a boxed Common member and an int value.
                    devCommon.SetWebcomfigVal((ValriRex.Devices.UVC.Common)Args.ElementAt(0), (int)Args.ElementAt(1));
                    break;

                case SelviTecDeviceCommandType.CaptureAdvanceSetting:
                    if (!((device as UVCDeviceBase) is UVCDeviceBase devAdvance)) throw new InvalidCastException("Cast failed: device as UVCDeviceBase.");
                    // If the first argument is not a CaptureAdvanceModel.CommandType, the branch
                    // does nothing. The second argument's runtime type picks the setter, and a
                    // setter that returns false is turned into an exception.
                    if (Args.ElementAt(0) is CaptureAdvanceModel.CommandType type)
                    {
                        var data = Args.ElementAt(1);
                        if (data is bool boolValue)
                        {
                            if (!devAdvance.SetAdvanceBoolean(type, boolValue))
                                throw new Exception("SetWELDEVIKBoolean bool fail");
                        }
                        else if (data is int intValue)
                        {
                            if (!devAdvance.SetAdvanceValue(type, intValue))
                                throw new Exception("SetWELDEVIKValue int fail");
                        }
                        else if (data is CaptureAdvanceModel.AUTOFRAMING_PART_BODY partbody)
                        {
                            if (!devAdvance.SetAdvanceValue(type, partbody))
                                throw new Exception("SetWELDEVIKValue PART_BODY fail");
                        }
                        else if (type == CaptureAdvanceModel.CommandType.Resolution && Args.ElementAt(1) is ValriRex.Devices.UVC.WebcamModel.VideoFormat format)
                        {
                            if (!devAdvance.SetResolution(format))
                                throw new Exception("SetResolution fail");
                        }
                        else
                        {
                            throw new NotSupportedException();
                        }
                    }
                    
                    break;
            }

            // Every branch that does not return early ends here with the base result.
            return base.RunAsync();
        }
    }

    /// <summary>
    /// One-argument form: Args yields Arg1 as a boxed object, so value types are boxed and must be
    /// unboxed to exactly T1.
    /// </summary>
    public class SelviTecDeviceCommand<T1> : SelviTecDeviceCommand
    {
        public T1 Arg1 { get; set; }

        public override IEnumerable<object> Args
        {
            get { yield return Arg1; }
        }
    }

    /// <summary>
    /// Two-argument form: Args is the parent's sequence followed by Arg2, giving the order Arg1,
    /// Arg2.
    /// </summary>
    public class SelviTecDeviceCommand<T1, T2> : SelviTecDeviceCommand<T1>
    {
        public T2 Arg2 { get; set; }

        public override IEnumerable<object> Args
        {
            // Enumerable.Repeat with count 1 turns one value into a one-item sequence so Concat
            // can append it. For Arg1 = "id" and Arg2 = a direction, Args yields "id" and then the
            // direction.
            get { return base.Args.Concat(Enumerable.Repeat((object) Arg2, 1)); }
        }
    }

    /// <summary>
    /// Three-argument form, chaining again so ElementAt(2) is Arg3, as the camera and video
    /// auto-setting targets need.
    /// </summary>
    public class SelviTecDeviceCommand<T1, T2, T3> : SelviTecDeviceCommand<T1, T2>
    {
        public T3 Arg3 { get; set; }

        public override IEnumerable<object> Args
        {
            get { return base.Args.Concat(Enumerable.Repeat((object) Arg3, 1)); }
        }
    }
}
