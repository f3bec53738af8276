/*
 * Joins a keyboard effect with a matrix config object and the matrix effect it belongs to. The
 * keyboard effect type is derived from the matrix effect with GetOriginEffect. When written, the
 * base fields come first, then one byte for the matrix effect, then a length-prefixed block of
 * bytes produced by the config's own serializer. The config also acts as the factory for its
 * copies: Deserialize and Clone call it to build new instances of the same concrete type.
 */
using ValriRex.Common.Effects.MatrixConfigs.Commons;
using ValriRex.Common.Effects.MatrixConfigs.Effects;
using ValriRex.Effects;
using ValriRex.Effects.Keyboard;
using System.Collections.Generic;
using System.IO;

namespace ValriRex.Common.Effects.MatrixConfigs.Devices
{
    public class KeybaordConfigs : KeyboardEffect, IDeviceConfigs
    {
        public MatrixConfigsBase CurrentConfig { get; private set; }

        public MatrixEffects CurrentEffect { get; private set; }

        /// <summary>
        /// Init runs on this effect, so the config sets its own speed and interval defaults on it.
        /// </summary>
        public KeybaordConfigs(IReadOnlyList<KeyMap> keys, MatrixConfigsBase martixConfig, MatrixEffects effect) : base(keys)
        {
            var realTypeValue = effect.GetOriginEffect();
            Type = (KeyboardEffectType)realTypeValue;
            CurrentEffect = effect;
            CurrentConfig = martixConfig;
            CurrentConfig.Init(this);
        }

        /// <summary>
        /// The passed config only supplies a concrete type for Deserialize to read into; Init is
        /// not called, and CurrentEffect comes from the stream.
        /// </summary>
        public KeybaordConfigs(BinaryReader reader, int version, MatrixConfigsBase martixConfig, MatrixEffects effect) : base(reader, version)
        {
            var realTypeValue = effect.GetOriginEffect();
            Type = (KeyboardEffectType)realTypeValue;
            CurrentConfig = martixConfig;
            Deserialize(reader, version);
        }

        public override EffectItemBase Clone()
        {
            // The shared settings are copied as every keyboard effect's Clone does; the config uses
            // its own byte format to yield an independent copy of its concrete type.
            return CloneInto(new KeybaordConfigs(null, CurrentConfig.Deserialize(CurrentConfig.Serialize(CurrentConfig)), CurrentEffect));
        }

        /// <summary>
        /// Must read in the same order Serialize writes, or every later field shifts.
        /// </summary>
        public override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);
            CurrentEffect = (MatrixEffects)reader.ReadByte();

            // The length prefix lets the config bytes be read as one block without knowing their
            // format.
            var configBufferLength = reader.ReadInt32();
            var configBuffers = reader.ReadBytes(configBufferLength);
            // CurrentConfig must already be set, because its Deserialize builds the replacement
            // instance.
            CurrentConfig = CurrentConfig.Deserialize(configBuffers);
        }

        /// <summary>
        /// Layout: base fields, the matrix effect as one byte, an Int32 length, then that many
        /// config bytes.
        /// </summary>
        public override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);
            writer.Write((byte)CurrentEffect);

            var configBuffers = CurrentConfig.Serialize(CurrentConfig);
            writer.Write(configBuffers.Length);
            writer.Write(configBuffers);
        }

        public MatrixConfigsBase GetConfigs()
        {
            return CurrentConfig;
        }

        public MatrixEffects GetEffect() => CurrentEffect;

        /// <summary>
        /// The config is replaced as given; Init is not run on it.
        /// </summary>
        public void UpdateConfigs(MatrixConfigsBase configs)
        {
            CurrentConfig = configs;
        }
    }
}
