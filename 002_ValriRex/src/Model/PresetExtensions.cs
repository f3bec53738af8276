/*
 * Brings a stored preset up to date for a connected device and pushes each change to it.
 * OverridePreset finds which kind of device is attached and runs a one-time default setup on the
 * matching section of the preset, guarded by that section's NoNeedWorkaround flag. For headsets it
 * also adds default equalizers that are missing. Each change marks the preset as updated and calls
 * Update, which packs the preset's basic buffer and one section's payload into a PresetCommand and
 * passes it to CommandTransporter.
 */
using ValriRex.Common.Commands.Presets;
using ValriRex.Common.Communication;
using ValriRex.Devices;
using ValriRex.Effects;
using ValriRex.Effects.Keyboard;
using ValriRex.Effects.Microphone;
using ValriRex.Effects.Mouse;
using ValriRex.Effects.Headset;
using ValriRex.Effects.MousePad;
using ValriRex.Model.Headset;
using System;
using System.Collections.Generic;
using ValriRex.Common;

namespace ValriRex.Model
{
    public static class PresetExtensions
    {
        /// <summary>
        /// Builds an Update command for one preset. The basic buffer is always attached, and the
        /// payload holds only the section that matches the device type, so only that section is
        /// serialized.
        /// </summary>
        public static void Update(Preset preset, SelviTecDeviceType type)
        {
            var cmd = new PresetCommand
            {
                CommandType = PresetCommandType.Update,
                PresetId = preset.ID
            };
            cmd.Basic = preset.ToBasicBuffer();

            switch (type)
            {
                case SelviTecDeviceType.Keyboard:
                    cmd.PayloadType = PresetPayloadType.Keyboard;
                    cmd.Payload = preset.Keyboard.ToBuffer();
                    break;
                case SelviTecDeviceType.Mouse:
                    cmd.PayloadType = PresetPayloadType.Mouse;
                    cmd.Payload = preset.Mouse.ToBuffer();
                    break;
                case SelviTecDeviceType.Mousepad:
                    cmd.PayloadType = PresetPayloadType.Mousepad;
                    cmd.Payload = preset.Mousepad.ToBuffer();
                    break;
                case SelviTecDeviceType.Headset:
                    cmd.PayloadType = PresetPayloadType.Headset;
                    cmd.Payload = preset.Headset.ToBuffer();
                    break;
                case SelviTecDeviceType.DRAM:
                    cmd.PayloadType = PresetPayloadType.Memory;
                    cmd.Payload = preset.Dram.ToBuffer();
                    break;
                case SelviTecDeviceType.Microphone:
                    cmd.PayloadType = PresetPayloadType.Microphone;
                    cmd.Payload = preset.Microphone.ToBuffer();
                    break;
                case SelviTecDeviceType.Composite:
                    cmd.PayloadType = PresetPayloadType.Composite;
                    cmd.Payload = preset.Composite.ToBuffer();
                    break;
                // Any other device type sends the whole preset, serialized as a FullPreset
                // payload.
                default:
                    cmd.PayloadType = PresetPayloadType.FullPreset;
                    cmd.Payload = preset.ToBuffer();
                    break;
            }
            // When called from OverridePreset, this runs while the preset is locked, so other code
            // that locks the same preset cannot change it while its buffers are built.
            CommandTransporter.SendCommand(cmd);
        }
        /// <summary>
        /// Applies the one-time setup for the device's category. It returns true only when the
        /// preset was changed and an Update was sent, and false when nothing needed changing,
        /// including for a device of none of the listed kinds.
        /// </summary>
        public static bool OverridePreset(this Preset preset, SelviTecDevice device)
        {
            bool changed = false;

            //workarround for the blank preset
            lock (preset)
            {
                // The kinds are tested in this order, and only the first match is handled.
                if (device is SelviTecMouseDevice)
                {
                    // NoNeedWorkaround is false while this section has not had the model's
                    // defaults applied. The block sets it true, so the setup runs at most once per
                    // preset section.
                    if (!preset.Mouse.NoNeedWorkaround)
                    {
                        //old preset, every thing should be updated to new
                        preset.Mouse.InitDPIs(device.Model);
                        preset.Mouse.InitPollingRate(device.Model);
                        preset.Mouse.InitLiftOffDistance(device.Model);
                        foreach (MouseEffect item in preset.Mouse.Effects)
                        {
                            // Each effect takes the values of the connected model. A preset later
                            // used with another model keeps the defaults of whichever model
                            // triggered this block first.
                            item.SetupDefaultValues(device.Model);
                        }
                        // The flag is set inside the lock, so a second call for the same preset
                        // finds it true and skips this block.
                        preset.Mouse.NoNeedWorkaround = true;
                        preset.Updated = true;
                        changed = true;
                        Update(preset, SelviTecDeviceType.Mouse);
                    }
                }
                else if (device is SelviTecKeyboardDevice)
                {
                    if (!preset.Keyboard.NoNeedWorkaround)
                    {
                        foreach (KeyboardEffect item in preset.Keyboard.Effects)
                        {
                            item.SetupDefaultValues(device.Model);
                        }
                        preset.Keyboard.NoNeedWorkaround = true;
                        preset.Updated = true;
                        changed = true;
                        Update(preset, SelviTecDeviceType.Keyboard);
                    }
                }
                else if (device is SelviTecMousePadDevice)
                {
                    if (!preset.Mousepad.NoNeedWorkaround)
                    {
                        foreach (MousePadEffect item in preset.Mousepad.Effects)
                        {
                            item.SetupDefaultValues(device.Model);
                        }
                        preset.Mousepad.NoNeedWorkaround = true;
                        preset.Updated = true;
                        changed = true;
                        Update(preset, SelviTecDeviceType.Mousepad);
                    }
                }
                else if (device is SelviTecHeadsetDevice)
                {
                    if (!preset.Headset.NoNeedWorkaround)
                    {
                        foreach (HeadsetEffect item in preset.Headset.Effects)
                        {
                            item.SetupDefaultValues(device.Model);
                        }
                        // During their one-time setup, headsets also have their audio settings
                        // reset, in addition to the effect defaults.
                        preset.Headset.ResetAudio();
                        preset.Headset.NoNeedWorkaround = true;
                        preset.Updated = true;
                        changed = true;
                        Update(preset, SelviTecDeviceType.Headset);
                    }
                    else
                    {
                        // After the one-time setup is done, later calls still check equalizers, so
                        // a headset model connected for the first time still gets its defaults
                        // added to a preset that is already set up.
                        bool updateHeadPreset = false;
                        // This relies on enum order. Models from Headset_CloudIIWireless onward get
                        // their own defaults even when shared equalizers (BelongTo Unknown) exist.
                        // Earlier models get defaults only when there are neither shared nor
                        // model-specific ones.
                        if (device.Model >= SelviTecDeviceModel.Headset_CloudIIWireless)
                        {
                            // Only entries tagged with this exact model count here. For example, a
                            // preset holding only shared equalizers still gets this model's
                            // defaults added.
                            if (!preset.Headset.Equalizers.Exists(eq => eq.BelongTo == device.Model))
                            {
                                List<EqualizerPreset> eqps = HeadsetPreset.GetDefaultEqualizersByDeviceModel(device.Model);
                                // An empty list means the model has no defaults, so nothing is
                                // added or sent.
                                if (eqps.Count > 0)
                                {
                                    preset.Headset.Equalizers.AddRange(eqps);
                                    updateHeadPreset = true;
                                }
                            }
                        }
                        else
                        {
                            // For example, an earlier model gets nothing added if any shared
                            // equalizer exists, even when none is tagged with this model.
                            if (!preset.Headset.Equalizers.Exists(eq => eq.BelongTo == SelviTecDeviceModel.Unknown) && !preset.Headset.Equalizers.Exists(eq => eq.BelongTo == device.Model))
                            {
                                List<EqualizerPreset> eqps = HeadsetPreset.GetDefaultEqualizersByDeviceModel(device.Model);
                                if (eqps.Count > 0)
                                {
                                    preset.Headset.Equalizers.AddRange(eqps);
                                    updateHeadPreset = true;
                                }
                            }
                        }
                        // Update is sent at most once after either branch, and only if equalizers
                        // were actually added.
                        if (updateHeadPreset)
                        {
                            preset.Updated = true;
                            changed = true;
                            Update(preset, SelviTecDeviceType.Headset);
                        }
                    }
                }
                else if (device is SelviTecMicrophoneDevice)
                {
                    if (!preset.Microphone.NoNeedWorkaround)
                    {
                        foreach (MicrophoneEffect item in preset.Microphone.Effects)
                        {
                            item.SetupDefaultValues(device.Model);
                        }
                        preset.Microphone.NoNeedWorkaround = true;
                        preset.Updated = true;
                        changed = true;
                        Update(preset, SelviTecDeviceType.Microphone);
                    }
                }
            }
            return changed;
        }
    }
}
