/*
 * Applies a KeyboardPreset to one onboard profile by read-modify-write. Execute first reads the
 * current profile through CMDAlloyEliteGetProfileInfo and hands it to SetProfileDataHandler. When
 * Settings is set, it then overwrites the normal lighting fields from the first looped effect and
 * the sleep fields from the first triggered effect. The edited profile is serialized with ToBytes
 * and written back in one acknowledged report. Handler receives progress values 0, 1000 and 10000
 * around the work, but only when Settings is non-null.
 */
using System;
using System.Linq;
using ValriRex.Common;
using ValriRex.Devices;
using ValriRex.Effects.Keyboard;
using ValriRex.Model.Keyboard;

namespace ValriRex.Devices.Keyboard
{
    public sealed class CMDAlloyEliteSetProfileInfo : CMDAlloyEliteBase
    {
        /// <summary>
        /// Called with the profile as read from the device, before any Settings are applied; a null
        /// handler is skipped.
        /// </summary>
        public CMDKBAlloyEliteInitProfileHandler SetProfileDataHandler { get; set; }
        public KeyboardPreset Settings { get; set; }

        public CMDAlloyEliteSetProfileInfo(CMDKBAlloyEliteInitProfileHandler handler)
        {
            // Profile 3 is the default; the caller may change ProfileID before Execute, and it is
            // passed on to the read.
            ProfileID = 3;
            SetProfileDataHandler = handler;
        }

        public override void Execute(SelviTecDevice device)
        {
            // Reading first means any profile field not touched below is written back with the
            // device's own value.
            var getInfo = new CMDAlloyEliteGetProfileInfo();
            getInfo.ProfileID = ProfileID;
            getInfo.Execute(device);

            if (Settings != null && Handler != null)
            {
                Handler(this, 0);
            }

            if (SetProfileDataHandler != null)
            {
                SetProfileDataHandler(getInfo.Profile);
            }

            if (Settings != null)
            {
                // Only the first looped and the first triggered effect count; further effects of
                // either kind are ignored.
                var loopedEffect = Settings.Effects.FirstOrDefault(o => o.Type == KeyboardEffectType.LoopedSolid || o.Type == KeyboardEffectType.LoopedWave || o.Type == KeyboardEffectType.LoopedCycle || o.Type == KeyboardEffectType.LoopedBreathing);
                var triggeredEffect = Settings.Effects.FirstOrDefault(o => o.Type == KeyboardEffectType.TriggeredExplosion || o.Type == KeyboardEffectType.TriggeredFade || o.Type == KeyboardEffectType.TriggeredBlaze);

                // Without a looped effect, LEDMode becomes 1 and every NormalMode and NormalColors
                // entry is cleared to 0 and black.
                if (loopedEffect == null)
                {
                    getInfo.Profile.LEDMode = 1;
                    for (int i = 0; i < getInfo.Profile.NormalMode.Length; i++)
                    {
                        getInfo.Profile.NormalMode[i] = 0;
                    }

                    for (int i = 0; i < getInfo.Profile.NormalColors.Length; i++)
                    {
                        getInfo.Profile.NormalColors[i] = Common.Color.FromRGB(0, 0, 0);
                    }
                }
                else
                {
                    // Speed is clamped into the effect's MinInterval..MaxInterval range and then
                    // scaled linearly to 0..8. With Min 10, Max 50 and Speed 30: (30 - 10) / 40 *
                    // 8 = 4.
                    int speed = loopedEffect.Speed;
                    if (speed > loopedEffect.MaxInterval)
                    {
                        speed = loopedEffect.MaxInterval;
                    }

                    if (speed < loopedEffect.MinInterval)
                    {
                        speed = loopedEffect.MinInterval;
                    }

                    double newSpeed = loopedEffect.MaxInterval - loopedEffect.MinInterval;
                    newSpeed = (speed - loopedEffect.MinInterval) / newSpeed * 8;

                    if (newSpeed < 0) { newSpeed = 0; }
                    if (newSpeed > 8) { newSpeed = 8; }

                    // Breathing uses LEDMode 2 with its speed in slot 2. Wave uses LEDMode 0 with
                    // speed plus one (1..9) in slot 0. Solid and any other type use LEDMode 1, and
                    // cycle keeps the LEDMode that was read. The byte cast truncates, so 4.8 is
                    // stored as 4.
                    switch (loopedEffect.Type)
                    {
                        case KeyboardEffectType.LoopedBreathing:
                           getInfo.Profile.LEDMode = 2;
                           getInfo.Profile.NormalSpeed[2] = (byte)(newSpeed);
                            break;
                        case KeyboardEffectType.LoopedWave:
                           getInfo.Profile.LEDMode = 0;
                           getInfo.Profile.NormalSpeed[0] = (byte)(newSpeed + 1);
                            break;
                        case KeyboardEffectType.LoopedCycle:
                            break;
                        case KeyboardEffectType.LoopedSolid:
                        default:
                           getInfo.Profile.LEDMode = 1;
                            break;
                    }

                    // A random color sets mode 2 whatever its type. Otherwise Solid gives 0,
                    // Gradiential 2 and TwoSolid 1, and any other type leaves the entry as read.
                    for (int i = 0; i < getInfo.Profile.NormalMode.Length; i++)
                    {
                        if (loopedEffect.Color.IsRandom)
                        {
                           getInfo.Profile.NormalMode[i] = 2;
                        }
                        else
                        {
                            switch (loopedEffect.Color.Type)
                            {
                                case ColorType.Solid:
                                   getInfo.Profile.NormalMode[i] = 0;
                                    break;
                                case ColorType.Gradiential:
                                   getInfo.Profile.NormalMode[i] = 2;
                                    break;
                                case ColorType.TwoSolid:
                                   getInfo.Profile.NormalMode[i] = 1;
                                    break;
                            }
                        }
                    }

                    // Solid fills every color slot with one color. TwoSolid alternates Colors[0]
                    // and Colors[1] by slot parity, so it needs at least two entries. Other types
                    // leave the colors as read.
                    switch (loopedEffect.Color.Type)
                    {
                        case ColorType.Solid:
                            for (int i = 0; i < getInfo.Profile.NormalColors.Length; i++)
                            {
                               getInfo.Profile.NormalColors[i] = loopedEffect.Color.GetSolidColor();
                            }
                            break;

                        case ColorType.TwoSolid:
                            for (int i = 0; i < getInfo.Profile.NormalColors.Length; i++)
                            {
                               getInfo.Profile.NormalColors[i] = loopedEffect.Color.Colors[i % 2].Color;
                            }
                            break;
                    }
                }

                // 0xFF stays in every SleepLedMode entry when there is no triggered effect.
                byte ledModeSleep = 0xFF;
                if (triggeredEffect != null)
                {
                    // Blaze, explosion and fade map to sleep LED modes 5, 4 and 3.
                    switch (triggeredEffect.Type)
                    {
                        case KeyboardEffectType.TriggeredBlaze:
                            ledModeSleep = 5;
                            break;
                        case KeyboardEffectType.TriggeredExplosion:
                            ledModeSleep = 4;
                            break;
                        case KeyboardEffectType.TriggeredFade:
                            ledModeSleep = 3;
                            break;
                    }

                    // Unlike the looped speed, this one is not clamped: it is scaled to 0..8 and
                    // then raised by one. With Min 0, Max 100 and Speed 60 the value is 5.8, so
                    // entries 2 and 3 get 4 and the rest get 5.
                    double newSpeed = triggeredEffect.MaxInterval - triggeredEffect.MinInterval;
                    newSpeed = (triggeredEffect.Speed - triggeredEffect.MinInterval) / newSpeed * 8;
                    newSpeed++;

                    for (int i = 0; i < getInfo.Profile.SleepSpeed.Length; i++)
                    {
                        if (i == 2 || i == 3)
                        {
                            getInfo.Profile.SleepSpeed[i] = (byte)(newSpeed - 1);
                        }
                        else
                        {
                            getInfo.Profile.SleepSpeed[i] = (byte)newSpeed;
                        }
                    }

                    // Uses the same color mapping as the looped effect, except that Gradiential
                    // gives 3 here instead of 2.
                    for (int i = 0; i < getInfo.Profile.SleepMode.Length; i++)
                    {
                        if (triggeredEffect.Color.IsRandom)
                        {
                            getInfo.Profile.SleepMode[i] = 2;
                        }
                        else
                        {
                            switch (triggeredEffect.Color.Type)
                            {
                                case ColorType.Solid:
                                    getInfo.Profile.SleepMode[i] = 0;
                                    break;
                                case ColorType.Gradiential:
                                    getInfo.Profile.SleepMode[i] = 3;
                                    break;
                                case ColorType.TwoSolid:
                                    getInfo.Profile.SleepMode[i] = 1;
                                    break;
                            }
                        }
                    }

                    switch (triggeredEffect.Color.Type)
                    {
                        case ColorType.Solid:
                            for (int i = 0; i < getInfo.Profile.SleepColors.Length; i++)
                            {
                                getInfo.Profile.SleepColors[i] = triggeredEffect.Color.GetSolidColor();
                            }
                            break;

                        case ColorType.TwoSolid:
                            for (int i = 0; i < getInfo.Profile.SleepColors.Length; i++)
                            {
                               getInfo.Profile.SleepColors[i] = triggeredEffect.Color.Colors[i % 2].Color;
                            }
                            break;
                    }
                }
                
                // This runs whenever Settings is set, so it also resets the sleep LED modes to
                // 0xFF when no triggered effect exists.
                for (int i = 0; i < getInfo.Profile.SleepLedMode.Length; i++)
                {
                    getInfo.Profile.SleepLedMode[i] = ledModeSleep;
                }
            }

            byte[] buffer = device.CreateBuffer();
            // Byte 1 is the literal 0x02 rather than Type. The serialized profile starts at offset
            // 8, so the buffer must hold its length plus 8.
            buffer[1] = 0x02;
            buffer[2] = BoardProfileID;

            byte[] profileData = getInfo.Profile.ToBytes();
            Array.Copy(profileData, 0, buffer, 8, profileData.Length);

            device.RequestAck();
            device.SetFeatureReport(buffer);
            device.WaitAck();

            // The final progress value follows a one-second pause after the write.
            if (Settings != null && Handler != null)
            {
                Handler(this, 1000);
                System.Threading.Thread.Sleep(1000);
                Handler(this, 10000);
            }
        }
    }
}
