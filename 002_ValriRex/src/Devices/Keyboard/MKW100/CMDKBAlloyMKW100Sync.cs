/*
 * Programs lighting on this keyboard by sending a fixed series of feature reports through a
 * SelviTecDevice. Execute fills five mode buffers, a final mode-select buffer and a scratch buffer
 * with defaults, then lets each entry of KeyboardEffects overwrite the fields for its type, with
 * the first entry choosing the mode. It then runs a handshake of commands 224, 2 and 10 via
 * InitCommand and VerifyCommandAsyc. Next it sends the five mode buffers, nine per-key packets and
 * the mode selection, and ends with command 2 again. Sleeps between reports add up to about 830
 * ms, during which the calling thread is blocked.
 */
using ValriRex.Common;

using System;
using System.Collections.Generic;

namespace ValriRex.Devices.Keyboard.MKW100
{
    /// <summary>
    /// 为每个按键渲染不同的颜色
    /// </summary>
    public class CMDKBAlloyMKW100Sync : CMDKBAlloyMKW100Base
    {

        /// <summary>
        /// Per-key colours, indexed as frame, then key, then RGB bytes. Execute reads only frame 0,
        /// and each key entry needs at least three bytes. If this is null, the custom per-key path
        /// is never taken.
        /// </summary>
        private byte[][][] _frames = null;

        /// <summary>
        /// Recomputed on every Execute. It is true only when the first effect is LoopedSolid and
        /// frames were given.
        /// </summary>
        private bool _customEffect = false;

        public int FrameInterval { get; set; }

        public Guid ID { get; set; }

        /// <summary>
        /// 特效
        /// </summary>
        public List<Effects.Keyboard.KeyboardEffect> KeyboardEffects { get; set; }

        /// <summary>
        /// 触发特效枚举
        /// </summary>
        public OnboardTriggerEffect TriggerEffect { get; set; }

        public byte TriggerSpeed { get; set; }

        /// <summary>
        /// 灯光颜色设置实例（或灯光色彩实例对象）
        /// </summary>
        public Common.ColorItem TriggerColor { get; set; }

        /// <summary>
        /// 为每个按键渲染不同的灯光颜色
        /// 构造函数，手动模式灯光
        /// </summary>
        public CMDKBAlloyMKW100Sync(byte[][][] frames)
        {
            this.Skip = true;
            this.ResetLighting = true;
            this._frames = frames;
        }

        /// <summary>
        /// 执行命令实例对象
        /// </summary>
        public override void Execute(SelviTecDevice device)
        {
            // Indices up to 64 are written, so CreateBuffer must return at least 65 bytes. Byte 1
            // holds the code that buffer7[1] uses to select a mode, for example 4 for solid and 8
            // for stacking. Bytes 63 and 64 default to 5 and 3 until an effect writes its
            // brightness and speed there.
            byte[] buffer = device.CreateBuffer();
            buffer[1] = 1;
            buffer[63] = 5;
            buffer[64] = 3;

            byte[] buffer2 = device.CreateBuffer();
            buffer2[1] = 3;
            buffer2[62] = 0;
            buffer2[63] = 5;
            buffer2[64] = 3;

            byte[] buffer3 = device.CreateBuffer();
            buffer3[1] = 4;
            buffer3[63] = 5;
            buffer3[64] = 3;

            byte[] buffer4 = device.CreateBuffer();
            buffer4[1] = 5;
            buffer4[62] = 0;
            buffer4[63] = 5;
            buffer4[64] = 3;

            byte[] buffer5 = device.CreateBuffer();
            buffer5[1] = 8;
            // These 255 defaults lie in the colour area starting at byte 2. A stacking effect
            // replaces some or all of them depending on how many colours it supplies.
            buffer5[2] = byte.MaxValue;
            buffer5[5] = byte.MaxValue;
            buffer5[7] = byte.MaxValue;
            buffer5[9] = byte.MaxValue;
            buffer5[11] = byte.MaxValue;
            buffer5[12] = byte.MaxValue;
            buffer5[16] = byte.MaxValue;
            buffer5[61] = 1;
            buffer5[63] = 5;
            buffer5[64] = 3;
            byte[] buffer6 = device.CreateBuffer();
            buffer6[0] = 0;
            buffer6[1] = 4;
            buffer6[2] = 2;
            // Mode-select report, sent after the per-key data. Its defaults, 128 and brightness
            // 15, apply when no effect changes them, as with an empty KeyboardEffects list.
            byte[] buffer7 = device.CreateBuffer();
            buffer7[1] = 128;
            buffer7[2] = 15;
            buffer7[63] = 170;
            buffer7[64] = 85;
            // Scratch buffer reused for every handshake command and every per-key packet. It is
            // reinitialised or zeroed before each use.
            byte[] buffer8 = device.CreateBuffer();
            byte saveCommand = 224;
            byte activeCommand = 2;
            _customEffect = false;
            // KeyboardEffects must not be null. An empty list skips the loop and keeps every
            // default, which leads to the fixed per-key pattern below.
            foreach (Effects.Keyboard.KeyboardEffect effect in KeyboardEffects)
            {
                // Speed maps inversely onto 0 to 5. With MinInterval 10, MaxInterval 110 and Speed
                // 35: (35-10)/100 = 0.25, inverted to 0.75, scaled to 3.75, rounded to 4. A Speed
                // below MinInterval is clamped to 0 first and gives 5.
                float num = effect.Speed - effect.MinInterval;
                float num2 = effect.MaxInterval - effect.MinInterval;
                if (num < 0f)
                {
                    num = 0f;
                }
                num = (float)num / num2;
                num = 1f - num;
                num *= 5f;
                // The brightness setting, taken as 0 to 100, is scaled to 0 to 5. Math.Round
                // rounds halves to even, so 50 gives 2.5 and then 2, while 70 gives 3.5 and then
                // 4.
                byte brightness = (byte)Math.Round((double)((Model.Settings.Instance.KeyboardBrightness / 100f) * 5f), 0);
                byte speed = (byte)Math.Round((double)num, 0);
                if (effect.Type == Effects.Keyboard.KeyboardEffectType.LoopedSolid && KeyboardEffects.IndexOf(effect) == 0 && _frames != null)
                {
                    _customEffect = true;
                }
                // Only four exact angles map to a direction. Any other angle, such as 45, keeps 0,
                // the same value as 180.
                byte direction = 0;
                double angle = effect.Color.Angle;
                if (angle == 90.0)
                {
                    direction = 3;
                }
                else if (angle == 180.0)
                {
                    direction = 0;
                }
                else if (angle == 270.0)
                {
                    direction = 2;
                }
                else if (angle == 360.0)
                {
                    direction = 1;
                }
                switch (effect.Type)
                {
                    // Only the first effect in the list writes buffer7[1]. Later effects still
                    // fill the buffer for their own type, so several modes can be prepared but
                    // only one is selected.
                    case Effects.Keyboard.KeyboardEffectType.LoopedBreathing:
                        if (KeyboardEffects.IndexOf(effect) == 0)
                        {
                            buffer7[1] = 1;
                        }
                        // Colours are packed as RGB triples from byte 2. The break after index 5
                        // caps this at six colours, bytes 2 to 19; for example, three colours fill
                        // bytes 2 to 10.
                        for (int j = 0; j < effect.Color.Colors.Count; j++)
                        {
                            buffer[2 + j * 3] = effect.Color.Colors[j].Color.R;
                            buffer[2 + j * 3 + 1] = effect.Color.Colors[j].Color.G;
                            buffer[2 + j * 3 + 2] = effect.Color.Colors[j].Color.B;
                            if (j == 5)
                            {
                                break;
                            }
                        }
                        // Breathing and cycle share this buffer and select code 1. Byte 61 is the
                        // only difference between them: 0 for breathing, 1 for cycle.
                        buffer[61] = 0;
                        buffer[63] = brightness;
                        buffer[64] = speed;
                        break;
                    case Effects.Keyboard.KeyboardEffectType.LoopedCycle:
                        if (KeyboardEffects.IndexOf(effect) == 0)
                        {
                            buffer7[1] = 1;
                        }
                        for (int k = 0; k < effect.Color.Colors.Count; k++)
                        {
                            buffer[2 + k * 3] = effect.Color.Colors[k].Color.R;
                            buffer[2 + k * 3 + 1] = effect.Color.Colors[k].Color.G;
                            buffer[2 + k * 3 + 2] = effect.Color.Colors[k].Color.B;
                            if (k == 5)
                            {
                                break;
                            }
                        }
                        buffer[61] = 1;
                        buffer[63] = brightness;
                        buffer[64] = speed;
                        break;
                    case Effects.Keyboard.KeyboardEffectType.LoopedSolid:
                        // A first solid effect selects 128 with its brightness when frames exist,
                        // or code 4 otherwise. Every solid effect, first or not, records its
                        // brightness and speed in buffer3.
                        if (KeyboardEffects.IndexOf(effect) == 0 && _frames != null)
                        {
                            buffer7[1] = 128;
                            buffer7[2] = brightness;
                            _customEffect = true;
                        }
                        else if (KeyboardEffects.IndexOf(effect) == 0)
                        {
                            buffer7[1] = 4;
                        }
                        buffer3[63] = brightness;
                        buffer3[64] = speed;
                        break;
                    case Effects.Keyboard.KeyboardEffectType.LoopedWave:
                        if (KeyboardEffects.IndexOf(effect) == 0)
                        {
                            buffer7[1] = 5;
                        }
                        // Wave stores the direction derived from the colour angle in byte 62 of
                        // buffer4.
                        buffer4[62] = direction;
                        buffer4[63] = brightness;
                        buffer4[64] = speed;
                        break;
                    case Effects.Keyboard.KeyboardEffectType.LoopedStacking:
                        if (KeyboardEffects.IndexOf(effect) == 0)
                        {
                            buffer7[1] = 8;
                        }
                        for (int j2 = 0; j2 < effect.Color.Colors.Count; j2++)
                        {
                            buffer5[2 + j2 * 3] = effect.Color.Colors[j2].Color.R;
                            buffer5[2 + j2 * 3 + 1] = effect.Color.Colors[j2].Color.G;
                            buffer5[2 + j2 * 3 + 2] = effect.Color.Colors[j2].Color.B;
                            if (j2 == 5)
                            {
                                break;
                            }
                        }
                        // Byte 61 marks five or more colours. Four colours give 0, while five or
                        // six give 1.
                        if (effect.Color.Colors.Count < 5)
                        {
                            buffer5[61] = 0;
                        }
                        else
                        {
                            buffer5[61] = 1;
                        }
                        buffer5[62] = direction;
                        buffer5[63] = brightness;
                        buffer5[64] = speed;
                        break;
                    // An effect of any other type selects 128 if it is first. Every such effect,
                    // first or not, overwrites the brightness byte of the mode selection.
                    default:
                        if (KeyboardEffects.IndexOf(effect) == 0)
                        {
                            buffer7[1] = 128;
                        }
                        buffer7[2] = brightness;
                        break;
                }
            }
            System.Threading.Thread.Sleep(10);
            // Handshake step: if command 224 fails to verify, nothing further is sent. Command 2
            // follows, and the outcome of its check does not stop the sequence.
            InitCommand(buffer8, saveCommand);
            device.SetFeatureReport(buffer8);
            if (VerifyCommandAsyc(device, saveCommand) == false)
            {
                return;
            }
            System.Threading.Thread.Sleep(10);
            InitCommand(buffer8, activeCommand);
            device.SetFeatureReport(buffer8);
            VerifyCommandAsyc(device, activeCommand);
            System.Threading.Thread.Sleep(50);
            // Command 10, with byte 9 set to 15, must verify before any lighting data goes out.
            InitCommand(buffer8, 10);
            buffer8[9] = 15;
            device.SetFeatureReport(buffer8);
            if (VerifyCommandAsyc(device, 10) == false)
            {
                return;
            }
            // All five mode buffers are sent, whichever mode the first effect selected.
            device.SetFeatureReport(buffer);
            System.Threading.Thread.Sleep(50);
            device.SetFeatureReport(buffer2);
            System.Threading.Thread.Sleep(50);
            device.SetFeatureReport(buffer3);
            System.Threading.Thread.Sleep(50);
            device.SetFeatureReport(buffer4);
            System.Threading.Thread.Sleep(50);
            device.SetFeatureReport(buffer5);
            System.Threading.Thread.Sleep(50);
            int stride = 0;
            if (_customEffect)
            {
                // Only frame 0 is sent, as nine packets of 16 keys covering keys 0 to 143. Each
                // slot takes four bytes from byte 1: a 128 marker, then three colour bytes. In
                // packet 2, key 35 is slot 3 and fills bytes 13 to 16. Slots past the end of the
                // frame stay zero.
                for (int k = 0; k < 1; k++)
                {
                    for (int i2 = 0; i2 < 9; i2++)
                    {
                        stride = 0;
                        ZeroBuffer(buffer8);
                        stride = i2 * 16;
                        for (int l = 0; l < 16; l++)
                        {
                            if (stride + l < _frames[k].Length)
                            {
                                buffer8[1 + l * 4] = 128;
                                buffer8[1 + l * 4 + 1] = _frames[k][stride + l][0];
                                buffer8[1 + l * 4 + 2] = _frames[k][stride + l][1];
                                buffer8[1 + l * 4 + 3] = _frames[k][stride + l][2];
                            }
                        }
                        device.SetFeatureReport(buffer8);
                        System.Threading.Thread.Sleep(50);
                    }
                }
            }
            else
            {
                // Without frames, nine fixed packets go out, and most slots carry only the 128
                // marker with zero colour. Slot 7 of packet 2 and slots 8 to 10 of packet 3 get
                // 255 in their second byte instead, and no marker.
                for (int k = 0; k < 9; k++)
                {
                    if (k == 2)
                    {
                        ZeroBuffer(buffer8);
                        for (int l = 0; l < 16; l++)
                        {
                            if (l == 7)
                            {
                                buffer8[1 + l * 4 + 1] = 255;
                            }
                            else
                            {
                                buffer8[1 + l * 4] = 128;
                            }
                        }
                    }
                    else if (k == 3)
                    {
                        ZeroBuffer(buffer8);
                        for (int l = 0; l < 16; l++)
                        {
                            if (l == 8 || l == 9 || l == 10)
                            {
                                buffer8[1 + l * 4 + 1] = 255;
                            }
                            else
                            {
                                buffer8[1 + l * 4] = 128;
                            }
                        }
                    }
                    else
                    {
                        ZeroBuffer(buffer8);
                        for (int l = 0; l < 16; l++)
                        {
                            buffer8[1 + l * 4] = 128;
                        }
                    }
                    device.SetFeatureReport(buffer8);
                    System.Threading.Thread.Sleep(50);
                }
            }
            System.Threading.Thread.Sleep(50);
            // The mode selection goes last, after all per-key data. A final command 2 follows, and
            // its check result is not acted on.
            device.SetFeatureReport(buffer7);
            System.Threading.Thread.Sleep(10);
            InitCommand(buffer8, activeCommand);
            device.SetFeatureReport(buffer8);
            VerifyCommandAsyc(device, activeCommand);
        }

    }
}
