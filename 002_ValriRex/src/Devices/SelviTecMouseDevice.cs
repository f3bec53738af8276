/*
 * Base class for mouse devices that saves a maximum DPI and a list of DPI key/value pairs, maps
 * DPI values to device keys, and builds mouse lighting effects from the active preset. When the
 * DPI stage changes, the device records it in the preset, can flash the stage colour through a
 * triggered DPI effect, and can pop a notification. Key presses run the Open and Multimedia
 * assignments of the preset, or of the base preset when the preset says to use base assignments.
 * Subclasses fill the DPI list through SetupDPIMaps, which the constructor calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ValriRex.Common;
using ValriRex.Effects;
using ValriRex.Model;
using ValriRex.Effects.Mouse;
using ValriRex.Analytics;
using ValriRex.Common.RPCFunctions;

namespace ValriRex.Devices
{
    public abstract class SelviTecMouseDevice : SelviTecDevice
    {
        public SelviTecMouseDevice()
        {
            DeviceType = SelviTecDeviceType.Mouse;
            DPIMaps = new List<KeyValuePair<int, int>>();
            // 16000 is the default ceiling; at this value Ref2RealDPI returns its input unchanged.
            MaxDPI = 16000;
            CanLink = true;
            // Because this virtual call runs inside the base constructor, a subclass override runs
            // before the subclass's own constructor body and must not depend on fields set there.
            SetupDPIMaps();
        }

        public override void Serialize(BinaryWriter bw)
        {
            base.Serialize(bw);

            // Layout is MaxDPI, then the pair count, then each Key and Value as Int32, matching
            // Deserialize.
            bw.Write(MaxDPI);

            //Serialize device specific DPI setup
            bw.Write(DPIMaps.Count);
            for (int i = 0; i < DPIMaps.Count; i++)
            {
                var pair = DPIMaps[i];
                bw.Write(pair.Key);
                bw.Write(pair.Value);
            }
        }

        public override void Deserialize(BinaryReader br, int version)
        {
            base.Deserialize(br, version);

            MaxDPI = br.ReadInt32();

            // The stored pairs are read and dropped to keep the reader aligned with Serialize's
            // layout; DPIMaps keeps the entries built by SetupDPIMaps.
            var dpiCount = br.ReadInt32();
            for (int i = 0; i < dpiCount; i++)
            {
                br.ReadInt32();
                br.ReadInt32();
            }
        }

        public int MaxDPI
        {
            get;
            set;
        }

        public List<KeyValuePair<int, int>> DPIMaps
        {
            get;
            private set;
        }

        protected virtual void SetupDPIMaps()
        {
        }

        /// <summary>
        /// Looksup the DPI Key.
        /// </summary>
        public int GetDPIKey(int dpi)
        {
            // With no map every DPI gives key 0.
            if (DPIMaps.Count == 0)
            {
                return 0;
            }

            // Example map (0,400),(1,800),(2,1600): an exact match on 800 returns key 1.
            for (int group = 0; group < DPIMaps.Count; group++)
            {
                if (DPIMaps[group].Value == dpi)
                {
                    return DPIMaps[group].Key;
                }
            }

            // Values below the first entry clamp to its key (300 gives 0) and values above the
            // last clamp to the last key (2000 gives 2); this treats the list as sorted by
            // ascending Value.
            if (dpi < DPIMaps[0].Value)
            {
                return DPIMaps[0].Key;
            }

            if (dpi > DPIMaps[DPIMaps.Count - 1].Value)
            {
                return DPIMaps[DPIMaps.Count - 1].Key;
            }

            // A value strictly between two neighbours takes the lower one's key, so 1000 falls
            // between 800 and 1600 and returns 1.
            for (int group = 0; group < DPIMaps.Count - 1; group++)
            {
                if (DPIMaps[group].Value < dpi)
                {
                    if (DPIMaps[group + 1].Value > dpi)
                    {
                        return DPIMaps[group].Key;
                    }
                }
            }

            return 0;
        }

        public override void ChangeBrightness(int brightness)
        {
            // The level is saved as the global mouse brightness before the base applies it.
            Settings.Instance.MouseBrightness = brightness;
            base.ChangeBrightness(brightness);
        }

        public override void UpdateName()
        {
            base.UpdateName();

            var baseName = Utils.GetResourceString("Mouse");

            Name =
                SelviTecCenter.Center.GetNewDeviceName(baseName);
        }
  
        public override void ApplyEffects()
        {
            base.ApplyEffects();

            Preset p = GetSafePreset();

            // Any failure while building effects is caught and reported to analytics with the
            // device's short title, so the device keeps running without those effects.
            try
            {
                if (p != null)
                {
                    List<MouseEffect> mouseEffects = null;
                    // With UseBaseEffects set, the static base preset's mouse list is used instead
                    // of the preset's own.
                    if (p.Mouse.UseBaseEffects)
                    {
                        mouseEffects = Preset.BasePreset.Mouse.Effects;
                    }
                    else
                    {
                        mouseEffects = p.Mouse.Effects;
                    }

                    foreach (MouseEffect eff in mouseEffects)
                    {
                        eff.ChangeDevice(this);

                        if (eff.Visible)
                        {
                            EffectImplBase effImpl = CreateEffect(eff);
                            if (effImpl != null)
                            {
                                // Engine may be null here; in that case the effect is built but
                                // not added.
                                Engine?.AddEffect(effImpl);
                            }
                        }
                    }
                }
            }
            catch(Exception e)
            {
                AnalyticsCenter.ReportException("Failed to Apply Effects", e, new Dictionary<string, object>()
                {
                    ["Device"] = SelviTecDeviceUtils.GetShortDeviceTitle(this.Model)
                });
            }
        }

        /// <summary>
        /// The UI names the preset's list (ApplyKeyAssignments_Args); each mouse sends the
        /// assignments of its own preset, so both forms end in the model's ApplyKeyAssignments().
        /// </summary>
        public override void ApplyKeyAssignments(IEnumerable<KeyAssignment> keyAssignments)
        {
            ApplyKeyAssignments();
        }

        public override void ApplyKeyAssignments()
        {
        }

        public override void ApplyBasicSettings()
        {
            base.ApplyBasicSettings();
        }

        public override EffectImplBase CreateEffect(EffectItemBase item)
        {
            // A non-MouseEffect item throws InvalidCastException; types without a case fall
            // through to return null.
            var eff = (MouseEffect)item;
            switch (eff.Type)
            {
                case MouseEffectType.LoopedBreathing:
                    return new MouseBreathingEffectImpl(eff);
                case MouseEffectType.LoopedCycle:
                    return new MouseColorCycleEffectImpl(eff);
                case MouseEffectType.LoopedSolid:
                    return new MouseSolidEffectImpl(eff);
                case MouseEffectType.LoopedWave:
                    return new MouseWaveEffectImpl(eff);
                case MouseEffectType.LoopedPulse:
                    return new MousePulseEffectImpl(eff);
                case MouseEffectType.TriggeredFade:
                    return new MouseTriggerFadeEffectImpl(eff);
                case MouseEffectType.TriggeredDPI:
                    return new MouseTriggerDPIEffectImpl(eff);

            }
            return null;
        }

        public void TriggerDPILevel(Color color)
        {
            // The triggered DPI effect is built over this device's Keys and filled with one solid
            // colour.
            var m = new MouseTriggerDPIEffect(Keys);
            m.Color.SetSolidColor(color);

            //Copy the lightings in the effect since they will become null after trigger
            List<LightingItem> tmpLightings = m.Lightings.SafeClone<LightingItem>();
            foreach (LightingItem l in tmpLightings)
            {
                l.Color = color;
            }
            var tmpSelectedLightings = m.SelectedLightings.SafeClone<LightingItem>();
            foreach (var l in tmpSelectedLightings)
            {
                l.Color = color;
            }


            // The cast relies on TriggeredDPI mapping to MouseTriggerDPIEffectImpl in
            // CreateEffect.
            var dpilevel = (TriggerEffectImplBase)CreateEffect(m);
            // The first cloned lighting gives the trigger origin; First throws if the effect has
            // no lightings.
            var dpikey = tmpLightings.First();
            dpilevel.TriggerX = dpikey.X;
            dpilevel.TriggerY = dpikey.Y;
            Engine.TriggerEffect(dpilevel);
        }

        public override void OnMouseDPILevelChanged(int preset)
        {
            base.OnMouseDPILevelChanged(preset);

            if (Preset != null)
            {
                // The new stage is written into the preset and flagged Updated so the change is
                // kept.
                Preset.Mouse.DPIStage = preset;
                Preset.Updated = true;

                //Do Triggered's
                try
                {
                // Only one model flashes the stage colour; an out-of-range stage index or any
                // other error in the flash is swallowed so the notification step still runs.
                if (this.Model == SelviTecDeviceModel.MousePulsefireDart)
                {
                    TriggerDPILevel(Preset.Mouse.DPIs[preset].Color);
                }
                }
                catch (Exception)
                {
                }

                // A notification needs both the general and the DPI-specific setting switched on.
                if (Settings.Instance.ShowNotifications && Settings.Instance.NotifyDPIChange)
                {
                    NotifyDPIChange();
                }
            }
        }
        
        public int Ref2RealDPI(int val)
        {
            // Maps a 200–16000 reference scale onto 200–MaxDPI; with MaxDPI 8200, val 1000 gives
            // 800*8000/15800 = 405.06.
            double value = (double)(val - 200) * (double)(MaxDPI - 200) / 15800;
            double roundoff = (value - Math.Floor(value));
            // Fractions above 0.5 round up and exactly 0.5 rounds down, so 405.06 becomes 405 and
            // the result is 605.
            if (roundoff > 0.5)
            {
                roundoff = 1;
            }
            else
            {
                roundoff = 0;
            }
            int value2 = (int)(value + (double)roundoff) + 200;
            // The result is capped at MaxDPI for inputs above the reference range.
            if (value2 > MaxDPI)
            {
                value2 = MaxDPI;
            }
            return value2;
        }

        private void NotifyDPIChange()
        {
            try
            {
                var devName = SelviTecDeviceUtils.GetDeviceTitle(this);
                // A user-set name stored in settings for this DeviceID replaces the default title.
                devName = Settings.Instance.GetDeviceName(DeviceID, devName);

                // The DPI shown is the one for the stage just stored in the preset.
                int dpi = Preset.Mouse.DPIs[Preset.Mouse.DPIStage].Dpi;
                string dpiChanged = string.Format(Utils.GetResourceString("DPISetTo"),dpi);
                NotificationCenter.PopMessage("com.ngenuity.dpichange", devName, dpiChanged,true);
            }
            catch (Exception)
            {
            }
        }

        public override void OnKeyReceived(KeyCode key, int state)
        {
            base.OnKeyReceived(key, state);

            // Only a key event with state 1 starts the trigger and the assignment handling below.
            if (state == 1)
            {

                if(Engine != null)
                {
                    // Fires the engine's key trigger at origin 0,0.
                    Engine.TriggerKey(0, 0);
                }

                Preset preset = null;
                // Preset is read once under the device lock so the loop below works on one
                // consistent preset.
                lock (this)
                {
                    preset = Preset;
                }


                if (preset != null)
                {
                    if (preset.Mouse.UseBaseKeyAssignments)
                    {
                        // Base assignments come from the static base preset, not from the preset
                        // read above.
                        preset = Preset.BasePreset;
                    }

                    var keyAssignments = preset.Mouse.Assignments;
                    // The assignment list is locked while it is scanned; every assignment matching
                    // the key runs, not just the first.
                    lock (keyAssignments)
                    {
                        foreach (var assignment in preset.Mouse.Assignments)
                        {
                            if (assignment.AssignmentType== AssignmentType.Open && assignment.Key == key)
                            {
                                AppFunctions.OpenKeyAssignment(assignment);
                            }
                            if (assignment.AssignmentType == AssignmentType.Multimedia && assignment.Key == key)
                            {
                                if(assignment.Multimedia == MultimediaType.MuteMic)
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


        public override void PreStop()
        {
            base.PreStop();
        }
        
    }
}
