/*
 * Defines the looped cycle keyboard effect, whose color is a multi-stop gradient. The keys
 * constructor builds a ten-stop gradient and then applies defaults; on the MKW100 model those
 * defaults replace the gradient with a five-stop one and slower timing. Loading from a stream
 * applies defaults before Deserialize. Cloning goes through CloneInto, which overwrites the color
 * and timing that the new instance set up in its own constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Effects.Keyboard
{
  public class KeyboardCycleEffect : KeyboardEffect
  {
    public KeyboardCycleEffect(IReadOnlyList<KeyMap> keys)
    : base(keys)
    {
      this.Type = KeyboardEffectType.LoopedCycle;
      // The new gradient ColorItem is emptied before stops are added, so only the stops listed
      // here make up the cycle.
      this.Color = new ColorItem();
      this.Color.Type = ColorType.Gradiential;
      this.Color.ClearStops();
      // There are ten stops, spaced every ninth from 0 to 1; 0.5555556 is 5/9 written out as a
      // float.
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB(byte.MaxValue, (byte) 0, (byte) 0),
        Position = 0.0f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB(byte.MaxValue, (byte) 151, (byte) 0),
        Position = 1f / 9f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 206, byte.MaxValue, (byte) 0),
        Position = 2f / 9f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 50, byte.MaxValue, (byte) 0),
        Position = 1f / 3f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 0, byte.MaxValue, (byte) 103),
        Position = 4f / 9f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 0, byte.MaxValue, byte.MaxValue),
        Position = 0.5555556f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 0, (byte) 104, byte.MaxValue),
        Position = 2f / 3f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 43, (byte) 0, byte.MaxValue),
        Position = 7f / 9f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 205, (byte) 0, byte.MaxValue),
        Position = 8f / 9f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB(byte.MaxValue, (byte) 0, (byte) 158),
        Position = 1f
      });
      // This runs after the gradient is built, so the MKW100 branch of the model overload can
      // replace it.
      this.SetupDefaultValues();
    }

    public KeyboardCycleEffect(BinaryReader reader, int version)
    : base(reader, version)
    {
      this.Type = KeyboardEffectType.LoopedCycle;
      this.SetupDefaultValues();
      this.Deserialize(reader, version);
    }

    public override void SetupDefaultValues(SelviTecDeviceModel model)
    {
      base.SetupDefaultValues(model);
      this.Speed = 2250;
      this.MinInterval = 500;
      this.DefaultInterval = 2250;
      this.MaxInterval = 4000;
      this.AllowOpacity = true;
      // Every model except MKW100 stops here, with speed 2250 in a range of 500–4000 and the
      // gradient unchanged.
      if (model != SelviTecDeviceModel.KeyboardAlloyMKW100)
        return;
      // MKW100 gets five stops at 0, 0.2, 0.4, 0.6 and 0.8, so the stretch from 0.8 to 1 has no
      // stop of its own.
      this.Color.ClearStops();
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB(byte.MaxValue, (byte) 0, (byte) 0),
        Position = 0.0f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB(byte.MaxValue, byte.MaxValue, (byte) 0),
        Position = 0.2f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 0, byte.MaxValue, (byte) 0),
        Position = 0.4f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 0, byte.MaxValue, byte.MaxValue),
        Position = 0.6f
      });
      this.Color.Add(new ColorStop()
      {
        Color = Common.Color.FromRGB((byte) 0, (byte) 0, byte.MaxValue),
        Position = 0.8f
      });
      // MKW100 timing is slower, with speed 9000 and a ceiling of 12000.
      this.Speed = 9000;
      this.MinInterval = 7000;
      this.DefaultInterval = 5000;
      this.MaxInterval = 12000;
    }

    public override void Deserialize(BinaryReader reader, int version)
    {
      base.Deserialize(reader, version);
    }

    public override void Serialize(BinaryWriter writer)
    {
      base.Serialize(writer);
    }

    public override EffectItemBase Clone()
    {
      return CloneInto(new KeyboardCycleEffect((IReadOnlyList<KeyMap>)null));
    }
  }
}
