/*
 * Holds the camera capture settings (auto-framing, background processing, view zoom, flip and HDR)
 * and writes them to or reads them from a binary stream. CaptureAdvancedConfig owns a
 * WELDEVIKConfig and hands the first part of its record to it. The byte layout is therefore the
 * nested config's four fields followed by the outer config's own five. Neither path writes or
 * checks a header or version, so the field order is the only contract and Serialize and
 * Deserialize have to be changed together.
 */
using ValriRex.Common;
using System;
using System.IO;

namespace ValriRex.Model
{
    public class CaptureAdvanceModel
    {
        /// <summary>
        /// Zoom presets for ViewVal; a new CaptureAdvancedConfig starts at ZOOMMEDIUM, 160.
        /// </summary>
        public const int ZOOMNARROW = 200;
        public const int ZOOMMEDIUM = 160;
        public const int ZOOMWIDE = 100;
        /// <summary>
        /// Members after AutoFraming take consecutive values 0 through 7; Resolution is pinned at
        /// 51, apart from that run.
        /// </summary>
        public enum CommandType
        {
            AutoFraming = 0,
            BackgroundMerge,
            BackgroundBlur,
            Keystones,
            Mixer,
            Flip,
            View,
            HDR,
            Resolution = 51
        }
        public enum AUTOFRAMING_PART_BODY
        {
            PART_NONE = 0,                 /**< 关闭自动构图 */
            PART_UPPER_BODY = 1,           /**< 半身构图 */
            PART_HEAD_SHOULDER = 2,        /**< 头肩构图 */
            PART_HEAD = 3,                 /**< 大头构图 */
        };
        public enum BACKGROUD_TRANSFORM_TYPE
        {
            BACKGROUD_NONE = 0,            /**< 不启用背景变换 */
            BACKGROUD_BLUR = 1,            /**< 背景虚化 */
            BACKGROUD_GRAY = 2,            /**< 背景灰度 */
            BACKGROUD_REPLACE = 3,         /**< 背景替换 */
        };
        /// <summary>
        /// X is 0 and Y is 1 by default numbering, while Both is -1; FlipType is stored through an
        /// Int32 cast, so the negative value survives a round trip.
        /// </summary>
        public enum FLIP
        {
            X,
            Y,
            Both = -1
        }

        public class CaptureAdvancedConfig : IPersistObject
        {
            public Guid ID { get; set; }
            public WELDEVIKConfig WELDEVIKConfig { get; set; }
            public bool View { get; set; }

            public int ViewVal { get; set; }

            public bool Flip { get; set; }
            public FLIP FlipType { get; set; }
            public bool HDR { get; set; }
            /// <summary>
            /// The nested config is created here because Serialize and Deserialize both dereference
            /// it without a null check; its framing part starts as the head-and-shoulder setting.
            /// </summary>
            public CaptureAdvancedConfig()
            {
                WELDEVIKConfig = new WELDEVIKConfig()
                {
                    PartBody = AUTOFRAMING_PART_BODY.PART_HEAD_SHOULDER
                };
                ViewVal = ZOOMMEDIUM;
            }

            /// <summary>
            /// The version is passed on to the nested config but not otherwise used. Enum fields
            /// are cast straight from Int32, so a stored number outside the enum is kept as is
            /// rather than rejected.
            /// </summary>
            public void Deserialize(BinaryReader reader, int version)
            {
                WELDEVIKConfig.Deserialize(reader, version);
                View = reader.ReadBoolean();
                ViewVal = reader.ReadInt32();

                Flip = reader.ReadBoolean();
                FlipType = (FLIP)reader.ReadInt32();

                HDR = reader.ReadBoolean();
            }
            public void Serialize(BinaryWriter writer)
            {
                WELDEVIKConfig.Serialize(writer);
                writer.Write(View);
                writer.Write(ViewVal);

                writer.Write(Flip);
                writer.Write((int)FlipType);

                writer.Write(HDR);
            }
        }

        public class WELDEVIKConfig : IPersistObject
        {
            public Guid ID { get; set; }
            /**< 自动构图开关 */
            public bool AutoFrame { get; set; }

            /**< 构图的人体部位*/
            public AUTOFRAMING_PART_BODY PartBody { get; set; }

            /**< 背景虚化开关 */
            public bool BackgroundRender { get; set; }

            /**< 背景处理类型 */
            public BACKGROUD_TRANSFORM_TYPE BackgroundType { get; set; }
            /// <summary>
            /// Reads exactly what Serialize writes, in order: bool, Int32, bool, Int32.
            /// </summary>
            public void Deserialize(BinaryReader reader, int version)
            {
                AutoFrame = reader.ReadBoolean();
                PartBody = (AUTOFRAMING_PART_BODY)reader.ReadInt32();
                BackgroundRender = reader.ReadBoolean();
                BackgroundType = (BACKGROUD_TRANSFORM_TYPE)reader.ReadInt32();
            }

            public void Serialize(BinaryWriter writer)
            {
                writer.Write(AutoFrame);
                writer.Write((int)PartBody);
                writer.Write(BackgroundRender);
                writer.Write((int)BackgroundType);
            }
        }
    }
}
