/*
 * Adapts a keyboard to the generic device model, adding a big-Enter layout flag, lighting effects
 * and a handful of key actions. ApplyEffects chooses either the base or the current preset's
 * effect list, binds each effect to this device, turns visible ones into engine implementations
 * through CreateEffect, and adds those to the engine. OnKeyReceived acts on key presses using the
 * current preset's keyboard assignments. GenerateSyncSnapshot builds a new preset whose keyboard
 * section combines base and current data, using separate flags for assignments and for effects.
 */
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Commands.Audio;
using ValriRex.Common.Effects.MatrixConfigs.Commons;
using ValriRex.Common.Effects.MatrixConfigs.Devices;
using ValriRex.Common.RPCFunctions;
using ValriRex.Effects;
using ValriRex.Effects.Keyboard;
using ValriRex.Effects.Matrix;
using ValriRex.Model;
using ValriRex.Model.Headset;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Devices
{
    public abstract class SelviTecKeyboardDevice : SelviTecDevice
    {
        //Implementation
        #region Device Properties

        public bool HasBigEnter { get; set; }

        #endregion

        /// <summary>
        /// Keyboards get three profile slots and can be linked. Both settings are read by the base
        /// class.
        /// </summary>
        public SelviTecKeyboardDevice()
        {
            DeviceType = SelviTecDeviceType.Keyboard;
            ProfileSlots = 3;
            CanLink = true;
        }

        /// <summary>
        /// Appends a single bool after the base data. Deserialize must read it at the same
        /// position.
        /// </summary>
        public override void Serialize(BinaryWriter bw)
        {
            base.Serialize(bw);
            bw.Write(this.HasBigEnter);
        }

        public override void Deserialize(BinaryReader br, int version)
        {
            base.Deserialize(br, version);
            this.HasBigEnter = br.ReadBoolean();
        }

        public override void UpdateName()
        {
            base.UpdateName();
            string title = Utils.GetResourceString("Keyboard");
            this.Name = SelviTecCenter.Center.GetNewDeviceName(title);
        }

        internal void TriggerKey(KeyCode key)
        {
            var engine = this._effectEngine;
        }

        public virtual void ChangeLayout()
        {

        }

        public override void ApplyPreset(Preset preset)
        {
            base.ApplyPreset(preset);
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
        }

        /// <summary>
        /// The brightness is saved to the global Settings before the base applies it.
        /// OnLightLevelChanged below does the same when the level changes on the device.
        /// </summary>
        public override void ChangeBrightness(int brightness)
        {
            Settings.Instance.KeyboardBrightness = brightness;
            base.ChangeBrightness(brightness);
        }

        public override void OnGameModeChanged(bool gameMode)
        {
            base.OnGameModeChanged(gameMode);
        }

        /// <summary>
        /// Returns early, after the base work, when there is no engine. If Preset is null, nothing
        /// is added.
        /// </summary>
        public override void ApplyEffects()
        {
            base.ApplyEffects();
            var preset = this.Preset;
            var engine = Engine;
            if (engine == null)
            {
                return;
            }
            if (preset != null)
            {
                List<KeyboardEffect> effects = null;
                if (preset.Keyboard.UseBaseEffects)
                {
                    effects = Preset.BasePreset.Keyboard.Effects;
                }
                else
                {
                    effects = preset.Keyboard.Effects;
                }
                // ChangeDevice is called on every effect, invisible ones included, before the
                // visibility check. Effects that CreateEffect cannot map return null and are
                // skipped.
                foreach (var effect in effects)
                {
                    effect.ChangeDevice(this);
                    if (!effect.Visible)
                    {
                        continue;
                    }
                    EffectImplBase impl = this.CreateEffect(effect);
                    if (impl != null)
                    {
                        engine.AddEffect(impl);
                    }
                }
            }
        }

        public override void OnLightLevelChanged(int level)
        {
            Settings.Instance.KeyboardBrightness = level;
            base.OnLightLevelChanged(level);
        }

        public override void ApplyPresetAndEffects(Preset preset)
        {
            base.ApplyPresetAndEffects(preset);
        }

        /// <summary>
        /// Maps each keyboard effect type to its engine implementation. Each cast assumes the
        /// object is the subclass that matches its Type, and a mismatch throws. Non-keyboard items
        /// and unlisted types return null.
        /// </summary>
        public override EffectImplBase CreateEffect(EffectItemBase item)
        {
            if (item is KeyboardEffect)
            {
                var effect = (KeyboardEffect)item;
                switch (effect.Type)
                {
                    case KeyboardEffectType.LoopedBreathing:
                        {
                            return new KeyboardBreathingEffectImpl((KeyboardBreathingEffect)effect);

                        }

                    case KeyboardEffectType.LoopedConfetti:
                        {
                            return new KeyboardConfettiEffectImpl((KeyboardConfettiEffect)effect);
                        }

                    case KeyboardEffectType.LoopedCycle:
                        {
                            return new KeyboardCycleEffectImpl((KeyboardCycleEffect)effect);
                        }

                    case KeyboardEffectType.LoopedHourglass:
                        {
                            return new KeyboardHourglassEffectImpl((KeyboardHourglassEffect)effect);
                        }

                    case KeyboardEffectType.LoopedSolid:
                        {
                            return new KeyboardSolidEffectImpl((KeyboardSolidEffect)effect);
                        }

                    case KeyboardEffectType.LoopedSwipe:
                        {
                            return new KeyboardSwipeEffectImpl((KeyboardSwipeEffect)effect);
                        }

                    case KeyboardEffectType.LoopedTwilight:
                        {
                            return new KeyboardTwilightEffectImpl((KeyboardTwilightEffect)effect);
                        }

                    case KeyboardEffectType.LoopedWave:
                        {
                            return new KeyboardWaveEffectImpl((KeyboardWaveEffect)effect);
                        }

                    case KeyboardEffectType.LoopedStacking:
                        {
                            return new KeyboardStackedEffectImpl((KeyboardStackingEffect)effect);
                        }

                    // Paint effects reuse the solid implementation, fed with the paint effect
                    // object.
                    case KeyboardEffectType.LoopedPaint:
                        {
                            return new KeyboardSolidEffectImpl((KeyboardPaintEffect)effect);
                        }

                    case KeyboardEffectType.LoopedPlayback:
                        {
                            return new KeyboardPlaybackEffectImpl((KeyboardPlaybackEffect)effect);
                        }

                    case KeyboardEffectType.TriggeredBlaze:
                        {
                            return new KeyboardBlazeEffectImpl((KeyboardBlazeEffect)effect);
                        }

                    case KeyboardEffectType.TriggeredExplosion:
                        {
                            return new KeyboardExplosionEffectImpl((KeyboardExplosionEffect)effect);
                        }

                    case KeyboardEffectType.TriggeredFade:
                        {
                            return new KeyboardFadeEffectImpl((KeyboardFadeEffect)effect);
                        }

                    case KeyboardEffectType.TriggeredFireworks:
                        {
                            return new KeyboardFireworksEffectImpl((KeyboardFireworksEffect)effect);
                        }

                    case KeyboardEffectType.TriggeredFrost:
                        {
                            return new KeyboardFrostEffectImpl((KeyboardFrostEffect)effect);
                        }

                    case KeyboardEffectType.TriggeredImplosion:
                        {
                            return new KeyboardImplosionEffectImpl((KeyboardImplosionEffect)effect);
                        }

                    case KeyboardEffectType.ScreenMirror:
                        {
                            // Screen mirroring and video capture are built from the keyboard
                            // matrix config. MatrixHelper supplies the two matrix dimensions
                            // passed to the constructor.
                            KeybaordConfigs configs = (KeybaordConfigs)effect;
                            var matrixSize = MatrixHelper.GetMatrixSize(configs);
                            return new ScreenMirror(configs, matrixSize.Item1, matrixSize.Item2);
                        }

                    case KeyboardEffectType.VideoCapture:
                        {
                            KeybaordConfigs configs = (KeybaordConfigs)effect;
                            var matrixSize = MatrixHelper.GetMatrixSize(configs);
                            return new VideoCapture(configs, matrixSize.Item1, matrixSize.Item2);
                        }

                    case KeyboardEffectType.LoopedSun:
                        {
                            return new KeyboardSunEffectImpl((KeyboardSunEffect)effect);
                        }
                }
            }
            return null;
        }

        /// <summary>
        /// Only state 1 is handled. Besides Open assignments, only MuteMic, MuteAll, MicVolumeDown
        /// and MicVolumeUp multimedia types trigger an action. This method reads
        /// preset.Keyboard.Assignments directly rather than consulting a base-assignment flag.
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
                    var assignments = preset.Keyboard.Assignments;
                    lock (assignments)
                    {
                        foreach (KeyAssignment assignment in preset.Keyboard.Assignments)
                        {
                            if (assignment.AssignmentType == AssignmentType.Open && assignment.Key == key)
                            {
                                AppFunctions.OpenKeyAssignment(assignment);
                            }

                            if (assignment.AssignmentType == AssignmentType.Multimedia && assignment.Key == key)
                            {
                                if (assignment.Multimedia == MultimediaType.MuteMic)
                                {
                                    WindowsShortcutFunctions.MuteMicrophone();
                                }
                                if (assignment.Multimedia == MultimediaType.MuteAll)
                                {
                                    WindowsShortcutFunctions.MuteAll();
                                }
                                if (assignment.Multimedia == MultimediaType.MicVolumeDown)
                                {
                                    WindowsShortcutFunctions.MicVolumeDown();
                                }
                                if (assignment.Multimedia == MultimediaType.MicVolumeUp)
                                {
                                    WindowsShortcutFunctions.MicVolumeUp();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the assignments from Preset.CurrentPreset, not from this device's Preset property.
        /// </summary>
        public override void ApplyKeyAssignments()
        {
            base.ApplyKeyAssignments();
            this.ApplyKeyAssignments(Preset.CurrentPreset.Keyboard.Assignments);
        }

        /// <summary>
        /// Returns null without a preset. The keyboard section is deep-copied from the base preset
        /// or from the current one, depending on UseBaseKeyAssignments. The effects list is then
        /// cleared and refilled according to UseBaseEffects, so the two choices are independent.
        /// For example, current assignments can be combined with base effects.
        /// </summary>
        protected Preset GenerateSyncSnapshot()
        {
            var preset = this.GetSafePreset();
            if (preset == null)
            {
                return null;
            }

            Preset snapshot = new Preset();

            if (preset.Keyboard.UseBaseKeyAssignments)
            {
                Preset.BasePreset.Keyboard.DeepCopyTo(snapshot.Keyboard);
            }
            else
            {
                preset.Keyboard.DeepCopyTo(snapshot.Keyboard);
            }

            // Clearing the list drops whatever effects the deep copy brought in. AddRange then
            // puts in the same effect objects the source preset holds, not copies.
            snapshot.Keyboard.Effects.Clear();
            if (preset.Keyboard.UseBaseEffects)
            {
                snapshot.Keyboard.Effects.AddRange(Preset.BasePreset.Keyboard.Effects);
            }
            else
            {
                snapshot.Keyboard.Effects.AddRange(preset.Keyboard.Effects);
            }

            return snapshot;
        }
    }
}
