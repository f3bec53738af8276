using ValriRex.Common.Communication;
using ValriRex.Model.Composite;
using ValriRex.Model;
using ValriRex.Model.Keyboard;
using ValriRex.Model.Headset;
using ValriRex.Model.Microphone;
using ValriRex.Model.Mouse;
using ValriRex.Model.MousePad;
using ValriRex.Model.Dram;
using System;
using System.Threading.Tasks;
using Windows.Foundation.Collections;
using System.Security;

namespace ValriRex.Common.Commands.Presets
{            
    /// <summary>
    /// Adds, removes, updates or selects presets from a serialized Payload. Errors are logged and
    /// it never replies.
    /// </summary>
    public class PresetCommand : Command
    {
        public PresetCommandType CommandType { get; set; }
        public PresetPayloadType PayloadType { get; set; } = PresetPayloadType.FullPreset;

        public Guid PresetId { get; set; }

        public byte[] Payload { get; set; }
        public byte[] Basic { get; set; }

        /// <summary>
        /// Every new instance starts with None, so the FullPreset initializer never takes effect.
        /// An update that leaves PayloadType unset copies only Basic, if it is given.
        /// </summary>
        public PresetCommand() 
        {
            PayloadType = PresetPayloadType.None;
        }
        /// <summary>
        /// Two updates to the same preset with the same partial payload type count as duplicates.
        /// FullPreset updates never do.
        /// </summary>
        public override bool DuplicateTo(ICommand cmd)
        {
            var Command = cmd as PresetCommand;

            if (Command == null)
            {
                return false;
            }

            if (CommandType == PresetCommandType.Update &&
                Command.CommandType == PresetCommandType.Update &&
                PresetId == Command.PresetId &&
                PayloadType != PresetPayloadType.FullPreset &&
                PayloadType == Command.PayloadType)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Edits the existing preset in place, so references to it stay valid. An unknown PresetId
        /// does nothing.
        /// </summary>
        private void Update()
        {
            try
            {
                var preset = Preset.FindPresetByID(PresetId);
                if (preset == null)
                {
                    return;
                }
                
                Preset newPreset = null;

                // Updates to the same preset object through this method run one at a time.
                lock (preset)
                {
                    try
                    {
                        // Each part is parsed into a fresh object first, then deep-copied into the
                        // matching part of the existing preset.
                        switch (PayloadType)
                        {
                            case PresetPayloadType.Keyboard:
                                var keyboardPreset = new KeyboardPreset();
                                keyboardPreset.LoadBuffer(Payload);
                                keyboardPreset.DeepCopyTo(preset.Keyboard);
                                break;
                            case PresetPayloadType.Mouse:
                                var mousePreset = new MousePreset();
                                mousePreset.LoadBuffer(Payload);
                                mousePreset.DeepCopyTo(preset.Mouse);
                                break;
                            case PresetPayloadType.Headset:
                                var headsetPreset = new HeadsetPreset();
                                headsetPreset.LoadBuffer(Payload);
                                headsetPreset.DeepCopyTo(preset.Headset);
                                break;
                            case PresetPayloadType.Microphone:
                                var microphonePreset = new MicrophonePreset();
                                microphonePreset.LoadBuffer(Payload);
                                microphonePreset.DeepCopyTo(preset.Microphone);
                                break;
                            case PresetPayloadType.Mousepad:
                                var mousepadPreset = new MousePadPreset();
                                mousepadPreset.LoadBuffer(Payload);
                                mousepadPreset.DeepCopyTo(preset.Mousepad);
                                break;
                            case PresetPayloadType.Memory:
                                var dramPreset = new DramPreset();
                                dramPreset.LoadBuffer(Payload);
                                dramPreset.DeepCopyTo(preset.Dram);
                                break;
                            case PresetPayloadType.Composite:
                                var compositePreset = new CompositePreset();
                                compositePreset.LoadBuffer(Payload);
                                compositePreset.DeepCopyTo(preset.Composite);
                                break;
                            case PresetPayloadType.FullPreset:
                                newPreset = new Preset();
                                newPreset.LoadBuffer(Payload);
                                newPreset.DeepCopyTo(preset);
                                break;
                        }

                        // Basic is applied after the payload. Its name, timestamp, default colors
                        // and game links override those from a FullPreset payload.
                        if (Basic != null)
                        {
                            newPreset = new Preset();
                            newPreset.LoadBasicBuffer(Basic);
                            newPreset.DefaultGradientColors.DeepCopyObjectTo(preset.DefaultGradientColors);
                            newPreset.DefaultSolidColors.DeepCopyObjectTo(preset.DefaultSolidColors);
                            newPreset.DefaultTwoSolidColors.DeepCopyObjectTo(preset.DefaultTwoSolidColors);
                            newPreset.GameLinks.DeepCopyObjectTo(preset.GameLinks);
                            preset.Name = newPreset.Name;
                            preset.Timestamp = newPreset.Timestamp;
                        }

                        preset.Updated = true;
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                        throw e;
                    }
                }
            } 
            catch(Exception ex)
            {
                Logger.WriteLine(ex);
            }
        }

        /// <summary>
        /// An existing PresetId is left untouched, not overwritten. The new preset's own id comes
        /// from Payload.
        /// </summary>
        private void Add()
        {
            var preset = Preset.FindPresetByID(PresetId);

            if (preset != null)
            {
                return;
            }

            preset = new Preset();
            preset.LoadBuffer(Payload);
            Preset.Presets.Add(preset);
            preset.Updated = true;

            preset.Save();
        }

        /// <summary>
        /// An unknown id removes nothing, and Delete is skipped.
        /// </summary>
        private void Remove()
        {
            var preset = Preset.FindPresetByID(PresetId);
            Preset.Presets.Remove(preset);
            preset?.Delete();
        }

        /// <summary>
        /// An unknown id leaves the current preset unchanged.
        /// </summary>
        private void SetCurrent()
        {
            var preset = Preset.FindPresetByID(PresetId);

            if (preset != null)
            {
                Preset.CurrentPreset = preset;
            }
        }

        /// <summary>
        /// Replaces the base preset unconditionally and saves it.
        /// </summary>
        private void SetBasePreset()
        {
            var preset = new Preset();
            preset.LoadBuffer(Payload);
            Preset.BasePreset = preset;
            preset.Save();
        }

        /// <summary>
        /// Unknown command types do nothing. The result is always null, so no response is sent.
        /// </summary>
        protected override Task<ValueSet> RunAsync()
        {
            try
            {
                switch (CommandType)
                {
                    case PresetCommandType.Add:
                        Add();
                        break;
                    case PresetCommandType.Remove:
                        Remove();
                        break;
                    case PresetCommandType.Update:
                        Update();
                        break;
                    case PresetCommandType.SetCurrentPreset:
                        SetCurrent();
                        break;
                    case PresetCommandType.SetBasePreset:
                        SetBasePreset();
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }

            return base.RunAsync();
        }
    }
}
