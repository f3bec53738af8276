/*
 * Holds the webcam settings model: control ranges, current camera and video control values,
 * capture formats, and a config that groups them. Each nested type implements IPersistObject by
 * writing its fields to a BinaryWriter in a fixed order and reading them back in the same order,
 * with lists prefixed by an Int32 count. Deserialize fills existing objects in place, so
 * containers must already hold their lists and sub-objects before reading. Every nested type
 * except WebcamConfig assigns a new random ID in its constructors, and ID is never written to the
 * stream.
 */
using System;
using System.Collections.Generic;
using System.IO;

using MediaFoundation;
using MediaFoundation.Misc;
using ValriRex.Common;
using static ValriRex.Devices.UVC.DirectShow.Win32API;
using ValriRex.Model;

namespace ValriRex.Devices.UVC
{
    public class WebcamModel
    {
        public WebcamModel()
        {
        }

        /// <summary>
        /// Range and default for one control: Min, Max, Step and Default as Int32 values plus the
        /// Automatable flag. It is serialized as four Int32 values and one Boolean, 17 bytes in
        /// all.
        /// </summary>
        public class MetaData : IPersistObject
        {
            public int Min;
            public int Max;
            public int Step;
            public int Default;

            public bool Automatable;

            public MetaData(int min, int max, int step, int @default, bool automatable)
            {
                Min = min;
                Max = max;
                Step = step;
                Default = @default;
                Automatable = automatable;

                ID = Guid.NewGuid();
            }

            public Guid ID { get; set; }

            /// <summary>
            /// Field order must stay identical to Serialize, since the stream carries no field
            /// markers.
            /// </summary>
            public void Deserialize(BinaryReader reader, int version)
            {
                Min = reader.ReadInt32();
                Max = reader.ReadInt32();
                Step = reader.ReadInt32();
                Default = reader.ReadInt32();
                Automatable = reader.ReadBoolean();
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write(Min);
                writer.Write(Max);
                writer.Write(Step);
                writer.Write(Default);
                writer.Write(Automatable);
            }
        }

        /// <summary>
        /// One camera control entry. Its layout is Type as Int32, Current as Int32, IsAuto as
        /// Boolean, then its MetaData, for 26 bytes per entry.
        /// </summary>
        public class CameraProperty : IPersistObject
        {
            public CameraControlProperty Type { get; set; }
            public int Current { get; set; }
            public bool IsAuto { get; set; }
            public MetaData Data { get; set; }

            public Guid ID { get; set; }

            public CameraProperty()
            {
                ID = Guid.NewGuid();
            }

            public void Deserialize(BinaryReader reader, int version)
            {
                Type = (CameraControlProperty)reader.ReadInt32();
                Current = reader.ReadInt32();
                IsAuto = reader.ReadBoolean();

                // A placeholder MetaData is created so the nested Deserialize can overwrite its
                // fields. Serialize, by contrast, needs Data to be set already.
                Data = new MetaData(0, 0, 0, 0, false);
                Data.Deserialize(reader, version);
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write((int)Type);
                writer.Write(Current);
                writer.Write(IsAuto);

                Data.Serialize(writer);
            }
        }

        /// <summary>
        /// Same layout as CameraProperty, with Type written as the Int32 value of a
        /// VideoProcAmpProperty.
        /// </summary>
        public class VideoProperty : IPersistObject
        {
            public VideoProcAmpProperty Type { get; set; }
            public int Current { get; set; }
            public bool IsAuto { get; set; }
            public MetaData Data { get; set; }

            public Guid ID { get; set; }

            public VideoProperty()
            {
                ID = Guid.NewGuid();
            }

            public void Deserialize(BinaryReader reader, int version)
            {
                Type = (VideoProcAmpProperty)reader.ReadInt32();
                Current = reader.ReadInt32();
                IsAuto = reader.ReadBoolean();

                Data = new MetaData(0, 0, 0, 0, false);
                Data.Deserialize(reader, version);
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write((int)Type);
                writer.Write(Current);
                writer.Write(IsAuto);

                Data.Serialize(writer);
            }
        }

        /// <summary>
        /// The stream form is an Int32 count followed by that many CameraProperty records. For
        /// example, the six Vision S camera controls take 4 + 6 × 26 = 160 bytes.
        /// </summary>
        public class CameraControlConfig : IPersistObject
        {
            public List<CameraProperty> Properties { get; set; }

            public Guid ID { get; set; }

            public CameraControlConfig(List<CameraProperty> properties)
            {
                ID = Guid.NewGuid();

                Properties = properties;
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write(Properties.Count);
                foreach (var item in Properties)
                {
                    item.Serialize(writer);
                }
            }

            public void Deserialize(BinaryReader reader, int version)
            {
                // The count read here drives the loop. Properties is cleared first, so reading
                // replaces the current list rather than appending to it, and that list must not be
                // null.
                int n = reader.ReadInt32();

                Properties.Clear();
                for (int i = 0; i < n; i++)
                {
                    var item = new CameraProperty();
                    item.Deserialize(reader, version);
                    Properties.Add(item);
                }
            }
        }

        /// <summary>
        /// Mirror of CameraControlConfig for VideoProperty records.
        /// </summary>
        public class VideoControlConfig : IPersistObject
        {
            public List<VideoProperty> Properties { get; set; }

            public Guid ID { get; set; }

            public VideoControlConfig(List<VideoProperty> properties)
            {
                ID = Guid.NewGuid();

                Properties = properties;
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write(Properties.Count);
                foreach (var item in Properties)
                {
                    item.Serialize(writer);
                }
            }

            public void Deserialize(BinaryReader reader, int version)
            {
                int n = reader.ReadInt32();

                Properties.Clear();
                for (int i = 0; i < n; i++)
                {
                    var item = new VideoProperty();
                    item.Deserialize(reader, version);
                    Properties.Add(item);
                }
            }
        }

        /// <summary>
        /// One capture mode: Width and Height as Int32, FrameRate as Single, and Codec as its
        /// 16-byte GUID, 28 bytes in all, such as the 1920x1080, 60 fps MJPEG default. FrameRate
        /// holds the quotient EnumerateCaptureFormats computes, so values like 29.97 fit.
        /// </summary>
        public class VideoFormat : IPersistObject
        {
            public int Width { get; set; }
            public int Height { get; set; }
            public float FrameRate { get; set; }
            public Guid Codec { get; set; }

            public Guid ID { get; set; }

            public VideoFormat()
            {
                ID = Guid.NewGuid();
            }

            public VideoFormat(int width, int height, float frameRate, Guid codec)
            {
                ID = Guid.NewGuid();

                Width = width;
                Height = height;
                FrameRate = frameRate;
                Codec = codec;
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write(Width);
                writer.Write(Height);
                writer.Write(FrameRate);
                writer.Write(Codec.ToByteArray());
            }

            public void Deserialize(BinaryReader reader, int version)
            {
                Width = reader.ReadInt32();
                Height = reader.ReadInt32();
                FrameRate = reader.ReadSingle();
                // Reads exactly 16 bytes to match Guid.ToByteArray in Serialize. If fewer bytes
                // remain in the stream, the Guid constructor throws.
                Codec = new Guid(reader.ReadBytes(16));
            }
        }

        /// <summary>
        /// Whole webcam state: current format, supported formats, camera and video control sets,
        /// and IsAdjustmentCheck. The three get-only properties keep their references, so loading
        /// changes their contents only.
        /// </summary>
        public class WebcamConfig : IPersistObject
        {
            public VideoFormat CurrentVideoFormat { get; set; }
            public List<VideoFormat> SupportedVideoFormats { get; }
            public CameraControlConfig CameraControlConfig { get; }
            public VideoControlConfig VideoControlConfig { get; }

            public WebcamConfig(VideoFormat currentVideoFormat, List<VideoFormat> supportedVideoFormats, CameraControlConfig cameraControlConfig, VideoControlConfig videoControlConfig)
            {
                CurrentVideoFormat = currentVideoFormat;
                SupportedVideoFormats = supportedVideoFormats;
                CameraControlConfig = cameraControlConfig;
                VideoControlConfig = videoControlConfig;
            }

            public Guid ID { get; set; }

            /// <summary>
            /// Stream order: current format, then an Int32 count and the supported formats, then
            /// camera config, video config, and finally the IsAdjustmentCheck Boolean.
            /// </summary>
            public void Serialize(BinaryWriter writer)
            {
                CurrentVideoFormat.Serialize(writer);

                writer.Write(SupportedVideoFormats.Count);
                foreach (var item in SupportedVideoFormats)
                {
                    item.Serialize(writer);
                }

                CameraControlConfig.Serialize(writer);

                VideoControlConfig.Serialize(writer);

                writer.Write(IsAdjustmentCheck);
            }

            /// <summary>
            /// Reads in the same order as Serialize into the objects given to the constructor.
            /// SupportedVideoFormats is cleared and refilled with fresh VideoFormat instances.
            /// </summary>
            public void Deserialize(BinaryReader reader, int version)
            {
                CurrentVideoFormat?.Deserialize(reader, version);

                int n = reader.ReadInt32();

                SupportedVideoFormats.Clear();
                for (int i = 0; i < n; i++)
                {
                    var item = new VideoFormat();
                    item.Deserialize(reader, version);
                    SupportedVideoFormats.Add(item);
                }

                CameraControlConfig?.Deserialize(reader, version);

                VideoControlConfig?.Deserialize(reader, version);

                IsAdjustmentCheck = reader.ReadBoolean();
            }

            public bool IsAdjustmentCheck { get; set; }
        }
    }
}
