/*
 * Models a microphone device that saves polar pattern, light reversal and gain after the base
 * device data, and turns the active preset's visible microphone effects into engine effects. Start
 * registers the device with HXAudio and subscribes two audio commands keyed by DeviceID, and Stop
 * undoes both, so the two calls are meant to alternate. Effects come from the preset returned by
 * GetSafePreset, or from the base preset's microphone list when that preset says to use base
 * effects. Only the protected On...Changed methods raise the polar pattern and gain events; the
 * public Change... setters assign silently.
 */
using ValriRex.Common.Commands.Audio;
using ValriRex.Audio;
using ValriRex.Common;
using ValriRex.Common.Devices;
using ValriRex.Effects;
using ValriRex.Effects.Microphone;
using ValriRex.Model;
using System;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Devices
{
    public class SelviTecMicrophoneDevice : SelviTecDevice
    {
        public SelviTecMicrophoneDevice()
        {
            DeviceType = SelviTecDeviceType.Microphone;
            // A microphone holds a single profile slot.
            ProfileSlots = 1;
        }

        public PolarPattern PolarPattern
        {
            get;
            set;
        }

        public bool ReverseLights
        {
            get;
            set;
        }

        public int MicrophoneGain
        {
            get;
            set;
        }

        public event EventHandler<PolarPattern> PolarPatternChanged;
        public event EventHandler<int> MicrophoenGainChanged;

        /// <summary>
        /// These are created on the first Start after a Stop and cleared on Stop, so a repeated
        /// Start never subscribes a second copy.
        /// </summary>
        private AudioDeviceConnectedCommand _audioDeviceConnectedCommand;
        private AudioDeviceChangedCommand _audioDeviceChangedCommand;

        public override void UpdateName()
        {
            base.UpdateName();

            // The resource string is only the base; the center's GetNewDeviceName produces the
            // final name.
            var baseName = Utils.GetResourceString("Microphone");

            Name =
                SelviTecCenter.Center.GetNewDeviceName(baseName);
        }

        /// <summary>
        /// Field order here (base data, Int32 pattern, bool, Int32 gain) must match Deserialize
        /// exactly, or every later read shifts.
        /// </summary>
        public override void Serialize(BinaryWriter bw)
        {
            base.Serialize(bw);
            bw.Write((Int32)PolarPattern);
            bw.Write(ReverseLights);
            bw.Write(MicrophoneGain);
        }

        public override void Deserialize(BinaryReader br, int version)
        {
            base.Deserialize(br, version);

            // The stored integer is cast straight back to the enum with no range check.
            PolarPattern = (PolarPattern)br.ReadInt32();
            ReverseLights = br.ReadBoolean();            
            MicrophoneGain = br.ReadInt32();
        }

        /// <summary>
        /// Throws InvalidCastException if the item is not a MicrophoneEffect; any type without a
        /// case returns null, which ApplyEffects skips.
        /// </summary>
        public override EffectImplBase CreateEffect(EffectItemBase e)
        {
            var eff = (MicrophoneEffect)e;
            switch (eff.Type)
            {
                case MicrophoneEffectType.LoopedSolid:
                    return new MicrophoneSolidEffectImpl(eff);
                case MicrophoneEffectType.LoopedBlink:
                    return new MicrophoneBlinkEffectImpl(eff);
                case MicrophoneEffectType.LoopedCycle:
                    return new MicrophoneCycleEffectImpl(eff);
                case MicrophoneEffectType.LoopedLightning:
                    return new MicrophoneLightningEffectImpl(eff);
                case MicrophoneEffectType.LoopedWave:
                    return new MicrophoneWaveEffectImpl(eff);
                case MicrophoneEffectType.LoopedVUMeter:
                    // Only the VU meter gets the device itself, presumably to read its live state
                    // while rendering.
                    return new MicrophoneVUMeterEffectImpl(eff, this);
                default:
                    return null;
            }
        }

        public virtual void ApplyShowLights(bool muted)
        {
            // A muted state is shown by reversing the lights.
            ReverseLights = muted;
        }

        public override void ApplyEffects()
        {
            base.ApplyEffects();

            var p = GetSafePreset();

            if (p != null)
            {
                List<MicrophoneEffect> microphoneEffects = null;
                // With UseBaseEffects set, the static base preset's list replaces the preset's own
                // list.
                if (p.Microphone.UseBaseEffects)
                {
                    microphoneEffects = Preset.BasePreset.Microphone.Effects;
                }
                else
                {
                    microphoneEffects = p.Microphone.Effects;
                }

                foreach (MicrophoneEffect eff in microphoneEffects)
                {
                    // Each effect is bound to this device before it is built, including hidden
                    // ones.
                    eff.ChangeDevice(this);

                    if (eff.Visible)
                    {
                        EffectImplBase effImpl = CreateEffect(eff);
                        if (effImpl != null)
                        {
                            Engine.AddEffect(effImpl);
                        }
                    }
                }
            }
        }

        protected virtual void OnPolarPatternChanged(PolarPattern pattern)
        {
            // The event fires only when the value really changes, so setting the same pattern
            // twice raises it once.
            if (PolarPattern != pattern)
            {
                PolarPattern = pattern;
                PolarPatternChanged?.Invoke(this, pattern);
            }
        }

        protected virtual void OnMicrophoneGainChanged(int gain)
        {
            if (this.MicrophoneGain != gain)
            {
                this.MicrophoneGain = gain;
                MicrophoenGainChanged?.Invoke(this, gain);
            }
        }

        public override void ChangeBrightness(int brightness)
        {
            // The level is stored in global settings before the base applies it, so it is kept as
            // the microphone default.
            Settings.Instance.MicrophoneBrightness = brightness;
            base.ChangeBrightness(brightness);
        }

        public virtual void ChangePolarPattern(PolarPattern pattern)
        {
            PolarPattern = pattern;
        }

        public virtual void ChangeMicrophoneGain(int gain)
        {
            MicrophoneGain = gain;
        }

        public virtual void ChangeMicrophoneMuteStatus(bool muted)
        {
            MicrophoneMuted = muted;
        }

        public override void SetAllLEDOff()
        {
        }

        public override void SetLightings(IList<KeyMap> keys)
        {
        }

        public override void Start()
        {
            base.Start();
            // Registration with the audio layer comes after base.Start, and Stop removes it before
            // base.Stop.
            HXAudio.Instance.RegisterSelviTecDevice(this);

            if (_audioDeviceConnectedCommand == null)
            {
                _audioDeviceConnectedCommand = new AudioDeviceConnectedCommand();
                _audioDeviceConnectedCommand.DeviceId = DeviceID;
                _audioDeviceConnectedCommand.Subscribe();
            }
            if (_audioDeviceChangedCommand == null)
            {
                _audioDeviceChangedCommand = new AudioDeviceChangedCommand();
                _audioDeviceChangedCommand.DeviceId = DeviceID;
                _audioDeviceChangedCommand.Subscribe();
            }
        }

        public override void Stop(bool waitUntilStopped)
        {
            // Unregistering first stops the audio layer from reaching the device while it shuts
            // down.
            HXAudio.Instance.UnregisterSelviTecDevice(this);
            base.Stop(waitUntilStopped);
            if (_audioDeviceConnectedCommand != null)
            {
                _audioDeviceConnectedCommand.Unsubscribe();
                _audioDeviceConnectedCommand = null;
            }

            if (_audioDeviceChangedCommand != null)
            {
                _audioDeviceChangedCommand.Unsubscribe();
                _audioDeviceChangedCommand = null;
            }
        }

        public override void ResetToDefault()
        {
            base.ResetToDefault();
            // The AudioDevices list is locked so other threads cannot change it during the loop.
            lock (AudioDevices)
            {
                foreach (var dev in AudioDevices)
                {
                    // Output (render) endpoints are unmuted with sidetone left muted; input
                    // (capture) endpoints are only unmuted.
                    if (dev.DataFlow == AudioDeviceDataFlow.Render)
                    {
                        dev.Muted = false;
                        dev.SidetoneMuted = true; //Sidetone is muted by default
                    }
                    
                    if(dev.DataFlow == AudioDeviceDataFlow.Capture)
                    {
                        dev.Muted = false;
                    }
                }
            }
        }
    }
}
