/*
 * Defines the numeric effect types and the abstract base for every keyboard effect, and restores
 * any effect from a stream. Serialize writes the type as one byte ahead of the base record.
 * CreateEffect reads that byte back, picks the matching subclass or matrix configuration, and
 * hands it the reader for the rest. Subclasses set Type in their constructors, pick defaults
 * through the model-aware SetupDefaultValues, and build clones with CloneInto. Only CreateEffect
 * consumes the type byte, so a subclass's reader constructor must not read it again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Common.Effects.MatrixConfigs.Devices;
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  /// <summary>
  /// Stored as one byte at the start of each effect record, so existing numbers must not change.
  /// ScreenMirror and VideoCapture are the matrix effects with bit 0x80 set (GetOriginEffect).
  /// </summary>
  public enum KeyboardEffectType
  {
    LoopedBreathing = 0,
    LoopedBreeze = 1,
    LoopedConfetti = 2,
    LoopedCycle = 3,
    LoopedHourglass = 4,
    LoopedMoon = 5,
    LoopedPaint = 6,
    LoopedPlayback = 7,
    LoopedRain = 8,
    LoopedRoyal = 9,
    LoopedSnow = 10,
    LoopedSolid = 11,
    LoopedStacking = 12,
    LoopedSun = 13,
    LoopedSunrise = 14,
    LoopedSunset = 15,
    LoopedSwipe = 16,
    LoopedTwilight = 17,
    LoopedWave = 18,
    ReactiveInvaders = 19,
    ReactiveSnake = 20,
    ReactiveThermometer = 21,
    TriggeredBlaze = 22,
    TriggeredExplosion = 23,
    TriggeredFade = 24,
    TriggeredFireworks = 25,
    TriggeredFrost = 26,
    TriggeredHeatmap = 27,
    TriggeredImplosion = 28,
    TriggeredMaelstrom = 29,
    TriggeredPuddle = 30,
    TriggeredSingularity = 31,
    TriggeredSparks = 32,
    TriggeredZephyr = 33,
    ScreenMirror = 0x80,
    VideoCapture = 0x81,
  }

  public abstract class KeyboardEffect : EffectItemBase
  {
    /// <summary>
    /// Each subclass constructor sets this value; it is the byte Serialize writes and CreateEffect
    /// switches on.
    /// </summary>
    public KeyboardEffectType Type { get; set; }

    public KeyboardEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      // New effects created from keys start with selection disabled; the reader constructor does
      // not set it.
      this.AllowSelection = false;
    }

    public KeyboardEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
    }

    public override void Serialize(BinaryWriter writer)
    {
      // The type byte must come before the base data, because CreateEffect reads it first to
      // choose which constructor parses the remainder.
      writer.Write((byte) this.Type);
      base.Serialize(writer);
    }

    public override void Deserialize(BinaryReader reader, int version)
    {
      base.Deserialize(reader, version);
    }

    /// <summary>
    /// Copies the settings every keyboard effect shares into effect and clones the lightings item
    /// by item, as KeyboardFadeEffect.Clone does. Settings of a subclass are copied by its Clone.
    /// </summary>
    protected T CloneInto<T>(T effect) where T : KeyboardEffect
    {
      // Settings are assigned onto an instance whose constructor has already run, so these values
      // replace any defaults that constructor set.
      effect.AllowSelection = this.AllowSelection;
      effect.Color = this.Color;
      effect.Speed = this.Speed;
      effect.MaxInterval = this.MaxInterval;
      effect.MinInterval = this.MinInterval;
      effect.DefaultInterval = this.DefaultInterval;
      effect.Opacity = this.Opacity;
      // Each lighting goes through its own Clone call, rather than the same instance being added
      // to both effects' lists.
      foreach (LightingItem innerLighting in this.InnerLightings)
        effect.InnerLightings.Add(innerLighting.Clone());
      foreach (LightingItem innerSelectedLighting in this.InnerSelectedLightings)
        effect.InnerSelectedLightings.Add(innerSelectedLighting.Clone());
      return effect;
    }

    /// <summary>
    /// Defaults follow the model of the keyboard SelviTecCenter finds. With no keyboard the model is
    /// Unknown, so only the generic values apply.
    /// </summary>
    protected override void SetupDefaultValues()
    {
      SelviTecKeyboardDevice hyperXkeyboardDevice = SelviTecCenter.Center.FindDevice<SelviTecKeyboardDevice>();
      SelviTecDeviceModel model = hyperXkeyboardDevice == null ? SelviTecDeviceModel.Unknown : hyperXkeyboardDevice.Model;
      this.SetupDefaultValues(model);
    }

    public static KeyboardEffect CreateEffect(BinaryReader reader, int version)
    {
      // This reads the byte Serialize wrote. Bytes 0–33 map to the looped, reactive and triggered
      // effects, and 0x80 and 0x81 map to the matrix configurations.
      KeyboardEffectType keyboardEffectType = (KeyboardEffectType) reader.ReadByte();
      switch (keyboardEffectType)
      {
        // The two matrix types are built as KeybaordConfigs, given a fresh configuration object
        // and the matching MatrixEffects value, instead of a KeyboardEffect subclass.
        case KeyboardEffectType.ScreenMirror:
          return (KeyboardEffect) new KeybaordConfigs(reader, version, (MatrixConfigsBase) new ScreenMirrorConfigs(), ValriRex.Common.Effects.MatrixConfigs.Commons.MatrixEffects.ScreenMirror);
        case KeyboardEffectType.VideoCapture:
          return (KeyboardEffect) new KeybaordConfigs(reader, version, (MatrixConfigsBase) new VideoCaptureConfigs(), ValriRex.Common.Effects.MatrixConfigs.Commons.MatrixEffects.VideoCapture);
        // Each remaining case builds its subclass from the reader. The cases are not in numeric
        // order, but every value from 0 to 33 has one.
        case KeyboardEffectType.LoopedBreathing:
          return (KeyboardEffect) new KeyboardBreathingEffect(reader, version);
        case KeyboardEffectType.LoopedBreeze:
          return (KeyboardEffect) new KeyboardBreezeEffect(reader, version);
        case KeyboardEffectType.LoopedConfetti:
          return (KeyboardEffect) new KeyboardConfettiEffect(reader, version);
        case KeyboardEffectType.LoopedCycle:
          return (KeyboardEffect) new KeyboardCycleEffect(reader, version);
        case KeyboardEffectType.LoopedHourglass:
          return (KeyboardEffect) new KeyboardHourglassEffect(reader, version);
        case KeyboardEffectType.LoopedMoon:
          return (KeyboardEffect) new KeyboardMoonEffect(reader, version);
        case KeyboardEffectType.LoopedRain:
          return (KeyboardEffect) new KeyboardRainEffect(reader, version);
        case KeyboardEffectType.LoopedSnow:
          return (KeyboardEffect) new KeyboardSnowEffect(reader, version);
        case KeyboardEffectType.LoopedSolid:
          return (KeyboardEffect) new KeyboardSolidEffect(reader, version);
        case KeyboardEffectType.LoopedSunrise:
          return (KeyboardEffect) new KeyboardSunriseEffect(reader, version);
        case KeyboardEffectType.LoopedSunset:
          return (KeyboardEffect) new KeyboardSunsetEffect(reader, version);
        case KeyboardEffectType.LoopedSwipe:
          return (KeyboardEffect) new KeyboardSwipeEffect(reader, version);
        case KeyboardEffectType.LoopedStacking:
          return (KeyboardEffect) new KeyboardStackingEffect(reader, version);
        case KeyboardEffectType.LoopedPaint:
          return (KeyboardEffect) new KeyboardPaintEffect(reader, version);
        case KeyboardEffectType.LoopedRoyal:
          return (KeyboardEffect) new KeyboardRoyalEffect(reader, version);
        case KeyboardEffectType.LoopedTwilight:
          return (KeyboardEffect) new KeyboardTwilightEffect(reader, version);
        case KeyboardEffectType.LoopedWave:
          return (KeyboardEffect) new KeyboardWaveEffect(reader, version);
        case KeyboardEffectType.LoopedPlayback:
          return (KeyboardEffect) new KeyboardPlaybackEffect(reader, version);
        case KeyboardEffectType.TriggeredBlaze:
          return (KeyboardEffect) new KeyboardBlazeEffect(reader, version);
        case KeyboardEffectType.TriggeredExplosion:
          return (KeyboardEffect) new KeyboardExplosionEffect(reader, version);
        case KeyboardEffectType.TriggeredFade:
          return (KeyboardEffect) new KeyboardFadeEffect(reader, version);
        case KeyboardEffectType.TriggeredFireworks:
          return (KeyboardEffect) new KeyboardFireworksEffect(reader, version);
        case KeyboardEffectType.TriggeredFrost:
          return (KeyboardEffect) new KeyboardFrostEffect(reader, version);
        case KeyboardEffectType.TriggeredHeatmap:
          return (KeyboardEffect) new KeyboardHeatmapEffect(reader, version);
        case KeyboardEffectType.TriggeredImplosion:
          return (KeyboardEffect) new KeyboardImplosionEffect(reader, version);
        case KeyboardEffectType.TriggeredMaelstrom:
          return (KeyboardEffect) new KeyboardMaelstromEffect(reader, version);
        case KeyboardEffectType.TriggeredPuddle:
          return (KeyboardEffect) new KeyboardPuddleEffect(reader, version);
        case KeyboardEffectType.TriggeredSingularity:
          return (KeyboardEffect) new KeyboardSingularityEffect(reader, version);
        case KeyboardEffectType.TriggeredSparks:
          return (KeyboardEffect) new KeyboardSparksEffect(reader, version);
        case KeyboardEffectType.TriggeredZephyr:
          return (KeyboardEffect) new KeyboardZephyrEffect(reader, version);
        case KeyboardEffectType.ReactiveInvaders:
          return (KeyboardEffect) new KeyboardInvadersEffect(reader, version);
        case KeyboardEffectType.ReactiveSnake:
          return (KeyboardEffect) new KeyboardSnakeEffect(reader, version);
        case KeyboardEffectType.ReactiveThermometer:
          return (KeyboardEffect) new KeyboardThermometerEffect(reader, version);
        case KeyboardEffectType.LoopedSun:
          return (KeyboardEffect) new KeyboardSunEffect(reader, version);
        // Any other byte, such as 34 or 0x7F, throws NotSupportedException, so reading stops at a
        // record with an unknown type.
        default:
          throw new NotSupportedException("KeyboardEffect");
      }
    }
  }
}
