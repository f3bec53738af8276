/*
 * Settings for a video capture effect, with a set of named capture profiles and the classes that
 * link profiles to stored frame lists. The config is stored as DataContractSerializer bytes, and
 * Init creates an empty profile set tied to the effect's ID.
 */
using System.Collections.Generic;
using ValriRex.Common.Monitors.Models;
using ValriRex.Effects;

namespace ValriRex.Common.Effects.MatrixConfigs.Effects
{
    public class VideoCaptureConfigs : MatrixConfigsBase
    {
        public VideoCaptureProfileInfo ProfileInfo { get; set; }

        public override MatrixConfigsBase Deserialize(byte[] buffers)
        {
            return buffers.Buffer2Object<VideoCaptureConfigs>();
        }

        /// <summary>
        /// Along with the same speed and interval defaults as screen mirroring, it starts an empty
        /// profile list with SelectedIndex -1, meaning no profile is selected.
        /// </summary>
        public override void Init(EffectItemBase config)
        {
            config.Speed = 20;
            config.DefaultInterval = 20;
            config.MaxInterval = 200;
            config.MinInterval = 20;

            ProfileInfo = new VideoCaptureProfileInfo
            {
                Profiles = new List<CaptureProfile>(),
                SelectedIndex = -1,
                EffectID = string.Format($"{config.ID}")
            };
        }

        /// <summary>
        /// The cast fixes the serializer's type to VideoCaptureConfigs; any other config type
        /// throws here.
        /// </summary>
        public override byte[] Serialize(MatrixConfigsBase config)
        {
           return ((VideoCaptureConfigs)config).Object2Buffer();
        }
    }

    public class VideoCaptureProfileInfo
    {
        /// <summary>
        /// Index into Profiles; -1 means none is selected.
        /// </summary>
        public int SelectedIndex { get; set; }

        public List<CaptureProfile> Profiles { get; set; }

        public string EffectID { get; set; }
    }

    /// <summary>
    /// FramesID is the key that links a profile to its cached frames.
    /// </summary>
    public class CaptureProfile
    {
        public string FramesID { get; set; }

        public string Name { get; set; }
    }

    public class CaptureProfileCache
    {
        public string FramesID { get; set; }

        /// <summary>
        /// A list of color grids, one per captured frame.
        /// </summary>
        public List<Color[,]> Frames { get; set; }
    }

    /// <summary>
    /// Pairs an effect ID with a frames ID.
    /// </summary>
    public class CaptureDeleteCache
    {
        public string EffectID { get; set; }

        public string FramesID { get; set; }
    }

}
