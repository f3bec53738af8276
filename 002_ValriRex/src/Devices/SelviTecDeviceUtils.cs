/*
 * Holds the hardware-ID strings of the supported devices and answers questions about devices and
 * the current selection. C# runs the DEVICE_LIST field initializer first, and then the static
 * constructor, which calls six Init methods that append the constants to that shared list.
 * IsSupportedDevice matches whole ID strings against the list. IsDevice instead compares product
 * IDs parsed from patterns the caller passes in. The title, short-title and support-link methods
 * switch on SelviTecDeviceModel, and resolve Headset_Ralphie through the remote model its adapter
 * reports. The current-device members read SelviTecCenter.Center.CurrentDevice on each access and
 * cache nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValriRex.Common;
using ValriRex.Devices;

namespace ValriRex.Devices
{
    /// <summary>
    /// Static registry of supported device hardware IDs. It also maps device models to display
    /// names, short names and support links, and reports facts about the device selected in
    /// SelviTecCenter.Center.
    /// </summary>
    public static class SelviTecDeviceUtils
    {
        /// <summary>
        /// Each ID follows the Windows HID device path layout: HID#, then VID_ and PID_ in hex,
        /// then optional MI_ (interface) and Col (top-level collection) segments.
        /// DEVICE_KB_ALLOY_ELITE, DEVICE_KBN_ALLOY_ELITE and DEVICE_KB_ALLOY_ELITE_DFU all carry
        /// PID_16BE and differ only in MI or Col. Only the full string, not the product ID, tells
        /// these three apart.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ELITE = "HID#VID_0951&PID_16BE&MI_02&Col05";
        /// <summary>
        /// This KBN entry differs from the KB entry above only in its collection, Col07 against
        /// Col05. Both are added by InitKeyboards, so either path counts as supported.
        /// </summary>
        public const string DEVICE_KBN_ALLOY_ELITE = "HID#VID_0951&PID_16BE&MI_02&Col07";
        public const string DEVICE_KB_ALLOY_ELITE_DFU = "HID#VID_0951&PID_16BE&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_FPS = "HID#VID_0951&PID_16DC&MI_02&Col05";
        public const string DEVICE_KBN_ALLOY_FPS = "HID#VID_0951&PID_16DC&MI_02&Col07";
        /// <summary>
        /// The Alloy Origins pair splits across interfaces. The KB entry names MI_03 with no
        /// collection, while the KBN entry names MI_01 with Col05.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ORIGINS = "HID#VID_0951&PID_16E5&MI_03";
        public const string DEVICE_KBN_ALLOY_ORIGINS = "HID#VID_0951&PID_16E5&MI_01&Col05";
        /// <summary>
        /// This DFU ID ends after the PID segment, with no MI or Col part. It also has its own PID,
        /// 16F5, distinct from the 16E5 of the normal-mode Origins IDs.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ORIGINS_DFU = "HID#VID_0951&PID_16F5";
        /// <summary>
        /// The IXVEVO-named IDs use vendor 03F0. Some IDs without IXVEVO in their name also use
        /// 03F0, for example Alloy Origins 65 and Pulsefire Haste Wireless, so the vendor ID alone
        /// does not show which name applies.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ORIGINS_HP = "HID#VID_03F0&PID_0591&MI_03";
        /// <summary>
        /// This entry keeps the same MI_01&amp;Col05 tail as DEVICE_KBN_ALLOY_ORIGINS but sits
        /// under a different VID and PID. A match on one string therefore never implies a match on
        /// the other, and both must be listed.
        /// </summary>
        public const string DEVICE_KBN_ALLOY_ORIGINS_HP = "HID#VID_03F0&PID_0591&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_ORIGINS_DFU_HP = "HID#VID_03F0&PID_0691";
        /// <summary>
        /// Alloy Origins Core has no KBN entry. Its normal-mode ID is the single MI_02 interface
        /// under each vendor ID.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ORIGINS_CORE = "HID#VID_0951&PID_16E6&MI_02";
        public const string DEVICE_KB_ALLOY_ORIGINS_CORE_DFU = "HID#VID_0951&PID_16F6";
        public const string DEVICE_KB_ALLOY_ORIGINS_CORE_HP = "HID#VID_03F0&PID_098F&MI_02";
        public const string DEVICE_KB_ALLOY_ORIGINS_CORE_DFU_HP = "HID#VID_03F0&PID_0A8F";
        /// <summary>
        /// Alloy Elite 2 uses the same six-entry layout as Alloy Origins: KB on MI_03, KBN on
        /// MI_01&amp;Col05, and a DFU ID that stops at the PID, each under both vendor IDs.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ELITE_II = "HID#VID_0951&PID_1711&MI_03";
        public const string DEVICE_KBN_ALLOY_ELITE_II = "HID#VID_0951&PID_1711&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_ELITE_II_DFU = "HID#VID_0951&PID_1712";
        public const string DEVICE_KB_ALLOY_ELITE_II_HP = "HID#VID_03F0&PID_058F&MI_03";
        public const string DEVICE_KBN_ALLOY_ELITE_II_HP = "HID#VID_03F0&PID_058F&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_ELITE_II_DFU_HP = "HID#VID_03F0&PID_068F";
        /// <summary>
        /// Alloy Origins 60 repeats that six-entry layout with its own PIDs.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ORIGINS_60 = "HID#VID_0951&PID_1734&MI_03";
        public const string DEVICE_KBN_ALLOY_ORIGINS_60 = "HID#VID_0951&PID_1734&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_ORIGINS_60_DFU = "HID#VID_0951&PID_1735";
        public const string DEVICE_KB_ALLOY_ORIGINS_60_HP = "HID#VID_03F0&PID_0C8E&MI_03";
        public const string DEVICE_KBN_ALLOY_ORIGINS_60_HP = "HID#VID_03F0&PID_0C8E&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_ORIGINS_60_DFU_HP = "HID#VID_03F0&PID_0D8E";
        /// <summary>
        /// Alloy Origins 65 appears only under VID_03F0, as three entries with no second vendor
        /// variant.
        /// </summary>
        public const string DEVICE_KB_ALLOY_ORIGINS_65 = "HID#VID_03F0&PID_038F&MI_03";
        public const string DEVICE_KBN_ALLOY_ORIGINS_65 = "HID#VID_03F0&PID_038F&MI_01&Col05";
        public const string DEVICE_KB_ALLOY_ORIGINS_65_DFU = "HID#VID_03F0&PID_048F";
        /// <summary>
        /// All three MKW100 IDs, the DFU one included, name interface MI_00. Most other keyboard
        /// DFU IDs here have no MI segment.
        /// </summary>
        public const string DEVICE_KB_ALLOY_MKW100 = "HID#VID_0951&PID_1756&MI_00";
        public const string DEVICE_KB_ALLOY_MKW100_HP = "HID#VID_03F0&PID_0B8F&MI_00";
        public const string DEVICE_KB_ALLOY_MKW100_HP_DFU = "HID#VID_03F0&PID_0C8F&MI_00";

        /// <summary>
        /// For these mice the MS entry names MI_01&amp;Col05 and the MSN entry names MI_02, under
        /// the same PID.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_SURGE = "HID#VID_0951&PID_16D3&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_SURGE = "HID#VID_0951&PID_16D3&MI_02";
        public const string DEVICE_MS_PULSEFIRE_SURGE_HP = "HID#VID_03F0&PID_0490&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_SURGE_HP = "HID#VID_03F0&PID_0490&MI_02";
        public const string DEVICE_MS_PULSEFIRE_RAID = "HID#VID_0951&PID_16E4&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_RAID = "HID#VID_0951&PID_16E4&MI_02";
        /// <summary>
        /// The Raid DFU ID keeps the MI_01&amp;Col05 tail but uses its own PID, 16F9. This differs
        /// from the keyboard DFU IDs that end at the PID.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_RAID_DFU = "HID#VID_0951&PID_16F9&MI_01&Col05";
        public const string DEVICE_MS_PULSEFIRE_RAID_HP = "HID#VID_03F0&PID_0290&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_RAID_HP = "HID#VID_03F0&PID_0290&MI_02";
        public const string DEVICE_MS_PULSEFIRE_RAID_DFU_HP = "HID#VID_03F0&PID_0390&MI_01&Col05";
        /// <summary>
        /// Pulsefire Dart has separate IDs for the mouse and for its dongle, each with a DFU ID on
        /// MI_01. The dongle's DFU constant is named DFU2.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_DART_MOUSE = "HID#VID_0951&PID_16E2&MI_01";
        public const string DEVICE_MS_PULSEFIRE_DART_MOUSE_DFU = "HID#VID_0951&PID_16F8&MI_01";
        public const string DEVICE_MS_PULSEFIRE_DART_DONGLE = "HID#VID_0951&PID_16E1&MI_02";
        public const string DEVICE_MS_PULSEFIRE_DART_DONGLE_DFU2 = "HID#VID_0951&PID_16F7&MI_01";
        public const string DEVICE_MS_PULSEFIRE_DART_MOUSE_HP = "HID#VID_03F0&PID_088E&MI_01";
        public const string DEVICE_MS_PULSEFIRE_DART_MOUSE_DFU_HP = "HID#VID_03F0&PID_098E&MI_01";
        public const string DEVICE_MS_PULSEFIRE_DART_DONGLE_HP = "HID#VID_03F0&PID_068E&MI_02";
        public const string DEVICE_MS_PULSEFIRE_DART_DONGLE_DFU_HP = "HID#VID_03F0&PID_078E&MI_01";
        public const string DEVICE_MS_PULSEFIRE_FPS_PRO = "HID#VID_0951&PID_16D7&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_FPS_PRO = "HID#VID_0951&PID_16D7&MI_02";
        public const string DEVICE_MS_PULSEFIRE_FPS_PRO_HP = "HID#VID_03F0&PID_0E8F&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_FPS_PRO_HP = "HID#VID_03F0&PID_0E8F&MI_02";
        /// <summary>
        /// The CD variant of FPS Pro has one normal ID on MI_02 and a DFU ID that stops at the PID,
        /// under each vendor ID.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_FPS_PRO_CD = "HID#VID_0951&PID_1729&MI_02";
        public const string DEVICE_MS_PULSEFIRE_FPS_PRO_CD_DFU = "HID#VID_0951&PID_172A";
        public const string DEVICE_MS_PULSEFIRE_FPS_PRO_CD_HP = "HID#VID_03F0&PID_0693&MI_02";
        public const string DEVICE_MS_PULSEFIRE_FPS_PRO_CD_DFU_HP = "HID#VID_03F0&PID_0793";
        public const string DEVICE_MS_PULSEFIRE_CORE = "HID#VID_0951&PID_16DE&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_CORE = "HID#VID_0951&PID_16DE&MI_02";
        public const string DEVICE_MS_PULSEFIRE_CORE_HP = "HID#VID_03F0&PID_0D8F&MI_01&Col05";
        public const string DEVICE_MSN_PULSEFIRE_CORE_HP = "HID#VID_03F0&PID_0D8F&MI_02";
        /// <summary>
        /// Here the MSN entry ends in Col04 rather than the Col05 that several MS and KBN entries
        /// use. The MS entry names MI_03 with no collection.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_HASTE = "HID#VID_0951&PID_1727&MI_03";
        public const string DEVICE_MS_PULSEFIRE_HASTE_DFU = "HID#VID_0951&PID_1728";
        public const string DEVICE_MSN_PULSEFIRE_HASTE = "HID#VID_0951&PID_1727&MI_01&Col04";
        public const string DEVICE_MS_PULSEFIRE_HASTE_HP = "HID#VID_03F0&PID_0F8F&MI_03";
        public const string DEVICE_MS_PULSEFIRE_HASTE_DFU_HP = "HID#VID_03F0&PID_0190";
        public const string DEVICE_MSN_PULSEFIRE_HASTE_HP = "HID#VID_03F0&PID_0F8F&MI_01&Col04";
        /// <summary>
        /// The first Haste wireless family exists only under VID_03F0. Mouse and dongle each have
        /// their own DFU ID.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_MOUSE = "HID#VID_03F0&PID_048E&MI_02";
        public const string DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_MOUSE_DFU = "HID#VID_03F0&PID_058E&MI_01";
        public const string DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_DONGLE = "HID#VID_03F0&PID_028E&MI_02";
        public const string DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_DONGLE_DFU = "HID#VID_03F0&PID_038E&MI_01";

        /// <summary>
        /// These headset IDs name interface MI_05. The Alpha S DFU ID shares PID_16ED with the
        /// normal one and differs only in Col01 against Col03.
        /// </summary>
        public const string DEVICE_HS_CLOUD_FLIGHT_S = "HID#VID_0951&PID_16EA&MI_05&Col03";
        public const string DEVICE_HS_CLOUD_ALPHA_S = "HID#VID_0951&PID_16ED&MI_05&Col03";
        public const string DEVICE_HS_CLOUD_ALPHA_S_DFU = "HID#VID_0951&PID_16ED&MI_05&Col01";
        public const string DEVICE_HS_CLOUD_ALPHA_S_2 = "HID#VID_03F0&PID_0C91&MI_05&Col03";

        /// <summary>
        /// This ID has a Col segment but no MI segment, unlike the Cloud II dongle IDs that follow.
        /// </summary>
        public const string DEVICE_HS_CLOUD_II_WIRELESS = "HID#VID_0951&PID_1719&Col02";
        public const string DEVICE_HS_CLOUD_II_WIRELESS_DONGLE = "HID#VID_0951&PID_1718&MI_03&Col03";
        public const string DEVICE_HS_CLOUD_II_WIRELESS_DONGLE2 = "HID#VID_03F0&PID_0C8A&MI_03&Col03";
        /// <summary>
        /// Three Cloud Alpha wireless dongle IDs, each under its own PID, all end in
        /// MI_03&amp;Col01. InitHeadsets adds all three.
        /// </summary>
        public const string DEVICE_HS_CLOUD_ALPHA_WIRELESS_DONGLE = "HID#VID_0951&PID_1743&MI_03&Col01";
        public const string DEVICE_HS_CLOUD_ALPHA_WIRELESS_DONGLE2 = "HID#VID_0951&PID_1765&MI_03&Col01";
        public const string DEVICE_HS_CLOUD_ALPHA_WIRELESS_DONGLE3 = "HID#VID_03F0&PID_098D&MI_03&Col01";
        public const string DEVICE_HS_CLOUD_II_WIRELESS_DTS_DONGLE1 = "HID#VID_03F0&PID_018B&MI_03&Col03";
        public const string DEVICE_HS_CLOUD_II_WIRELESS_DTS_DONGLE2 = "HID#VID_03F0&PID_0696&MI_03&Col03";

        public const string DEVICE_HS_CLOUD_III = "HID#VID_03F0&PID_089D&MI_03&Col02";

        public const string DEVICE_HS_STINGER_CORE_WIRED = "HID#VID_0951&PID_1709&MI_03&Col02";
        public const string DEVICE_HS_STINGER_CORE_WIRELESS = "HID#VID_0951&PID_170B&MI_03&Col03";
        public const string DEVICE_HS_STINGER_S = "HID#VID_0951&PID_1715&MI_03&Col02";
        /// <summary>
        /// These MIX Buds and Stinger 2 IDs, like the Cloud Flight Wireless ones further down,
        /// spell mi_ and col in lowercase. Whether that matters depends on how
        /// Utils.IsCultureInvariantMatch compares strings.
        /// </summary>
        public const string DEVICE_HS_CLOUD_MIX_BUDS = "HID#VID_03F0&PID_078A&mi_03&col04";
        /// <summary>
        /// Both MIX Buds IDs share PID_078A and differ only in col04 against col05. InitHeadsets
        /// adds both.
        /// </summary>
        public const string DEVICE_HS_CLOUD_MIX_BUDS_NOTIFICATION = "HID#VID_03F0&PID_078A&mi_03&col05";
        public const string DEVICE_HS_CLOUD_STINGER2_WIRELESS = "HID#VID_03F0&PID_0D93&mi_03&col03";
        public const string DEVICE_HS_CLOUD_2_CORE_WIRELESS_DONGLE = "HID#VID_03F0&PID_0995&MI_03&Col02";
        public const string DEVICE_HS_CLOUD_2_CORE_WIRELESS_TREAD_DONGLE = "HID#VID_03F0&PID_069F&MI_03&Col02";

        public const string DEVICE_HS_CLOUD_FLIGHT_WIRELESS = "HID#VID_0951&PID_16C4&mi_03&col03";
        public const string DEVICE_HS_CLOUD_FLIGHT_WIRELESS_CD = "HID#VID_0951&PID_1723&mi_03&col03";
        public const string DEVICE_HS_CLOUD_FLIGHT_WIRELESS_CD_HP = "HID#VID_03F0&PID_0E90&mi_03&col03";

        /// <summary>
        /// This Ralphie ID has no MI segment. Its three TREAD variants name MI_03&amp;Col03, each
        /// under a separate PID.
        /// </summary>
        public const string DEVICE_HS_RALPHIE_ULL = "HID#VID_03F0&PID_099C&Col03";
        public const string DEVICE_HS_RALPHIE_ULL_TREAD = "HID#VID_03F0&PID_0AA0&MI_03&Col03";
        public const string DEVICE_HS_RALPHIE_ULL_TREAD_EML = "HID#VID_03F0&PID_089F&MI_03&Col03";
        public const string DEVICE_HS_RALPHIE_ULL_TREAD_EPW = "HID#VID_03F0&PID_0A9F&MI_03&Col03";

        public const string DEVICE_HS_CLOUD_3_WIRELESS_DONGLE = "HID#VID_03F0&PID_0C9D&MI_03&Col01";

        /// <summary>
        /// Each QuadCast S variant comes as a pair with the same PID: the MIC entry on MI_00 and
        /// the MICN entry on MI_01&amp;Col02.
        /// </summary>
        public const string DEVICE_MIC_QUADCAST_S = "HID#VID_0951&PID_171F&MI_00";
        public const string DEVICE_MICN_QUADCAST_S = "HID#VID_0951&PID_171F&MI_01&Col02";
        public const string DEVICE_MIC_HP_QUADCAST_S_WHITE = "HID#VID_03F0&PID_048C&MI_00";
        public const string DEVICE_MICN_HP_QUADCAST_S_WHITE = "HID#VID_03F0&PID_048C&MI_01&Col02";
        public const string DEVICE_MIC_HP_QUADCAST_S_2S_WHITE = "HID#VID_03F0&PID_068C&MI_00";
        public const string DEVICE_MICN_HP_QUADCAST_S_2S_WHITE = "HID#VID_03F0&PID_068C&MI_01&Col02";
        public const string DEVICE_MIC_HP_QUADCAST_S_BLACK = "HID#VID_03F0&PID_0F8B&MI_00";
        public const string DEVICE_MICN_HP_QUADCAST_S_BLACK = "HID#VID_03F0&PID_0F8B&MI_01&Col02";
        public const string DEVICE_MIC_HP_QUADCAST_S_2S_BLACK = "HID#VID_03F0&PID_028C&MI_00";
        public const string DEVICE_MICN_HP_QUADCAST_S_2S_BLACK = "HID#VID_03F0&PID_028C&MI_01&Col02";

        /// <summary>
        /// These three IDs start at VID_ and leave out the HID# segment that the other constants
        /// begin with.
        /// </summary>
        public const string DEVICE_CMEDIA_QUADCAST_S = "VID_0951&PID_171D&mi_03&col01";
        public const string DEVICE_CMEDIA_HP_QUADCAST_S = "VID_03F0&PID_0D8B&mi_03&col01";
        public const string DEVICE_CMEDIA_HP_QUADCAST_S_2S = "VID_03F0&PID_0294&mi_03&col01";

        public const string DEVICE_MIC_QUADCAST_S_DFU = "HID#VID_0951&PID_1720";
        public const string DEVICE_MIC_QUADCAST_S_2S_WB_DFU = "HID#VID_0951&PID_1774";
        /// <summary>
        /// DuoCast uses two PIDs, one for the audio interface on MI_03 and one for the controller
        /// on MI_00.
        /// </summary>
        public const string DEVICE_MIC_DUOCAST_AUDIO = "HID#VID_03F0&PID_0A8C&MI_03";
        public const string DEVICE_MIC_DUOCAST_CONTROLLER = "HID#VID_03F0&PID_098C&MI_00";
        public const string DEVICE_MIC_FENNETRO_SOLOCAST_BLACK = "HID#VID_0951&PID_170F&MI_02&Col01";
        public const string DEVICE_MIC_HP_SOLOCAST_BLACK = "HID#VID_03F0&PID_078B&MI_02&Col01";
        public const string DEVICE_MIC_HP_SOLOCAST_WHITE = "HID#VID_03F0&PID_0592&MI_02&Col01";
        /// <summary>
        /// The SoloCast variants differ in their collection: this 2ND_SOURCE entry has none, the
        /// 3RD_SOURCE entries end in Col02, and the others end in Col01.
        /// </summary>
        public const string DEVICE_MIC_HP_SOLOCAST_BLACK_2ND_SOURCE = "HID#VID_03F0&PID_098B&MI_02";
        public const string DEVICE_MIC_HP_SOLOCAST_WHITE_3RD_SOURCE = "HID#VID_03F0&PID_0992&MI_02&Col02";
        public const string DEVICE_MIC_HP_SOLOCAST_BLACK_3RD_SOURCE = "HID#VID_03F0&PID_0B8B&MI_02&Col02";


        /// <summary>
        /// Mousepads follow the microphone pattern. The MP entry is on MI_00, the MPN entry is on
        /// MI_01&amp;Col02 with the same PID, and the DFU ID stops at the PID.
        /// </summary>
        public const string DEVICE_MP_FURY_ULTRA = "HID#VID_0951&PID_1705&MI_00";
        public const string DEVICE_MP_FURY_ULTRA_DFU = "HID#VID_0951&PID_1706";
        public const string DEVICE_MPN_FURY_ULTRA = "HID#VID_0951&PID_1705&MI_01&Col02";
        public const string DEVICE_MP_FURY_ULTRA_HP = "HID#VID_03F0&PID_0493&MI_00";
        public const string DEVICE_MP_FURY_ULTRA_DFU_HP = "HID#VID_03F0&PID_0593";
        public const string DEVICE_MPN_FURY_ULTRA_HP = "HID#VID_03F0&PID_0493&MI_01&Col02";
        /// <summary>
        /// Pulsefire Mat RGB has one normal ID on MI_01 and one DFU ID per vendor ID.
        /// </summary>
        public const string DEVICE_MP_PULSEFIRE_MAT_RGB = "HID#VID_0951&PID_1741&MI_01";
        public const string DEVICE_MP_PULSEFIRE_MAT_RGB_DFU1 = "HID#VID_0951&PID_1742";
        public const string DEVICE_MP_PULSEFIRE_MAT_RGB_HP = "HID#VID_03F0&PID_0F8D&MI_01";
        public const string DEVICE_MP_PULSEFIRE_MAT_DFU_HP = "HID#VID_03F0&PID_018E";

        /// <summary>
        /// The Haste 2 family lives only under VID_03F0. InitUniversalDevices adds it, not
        /// InitMouses.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_HASTE2 = "HID#VID_03F0&PID_0B97&MI_02";
        public const string DEVICE_MS_PULSEFIRE_HASTE2_DFU = "HID#VID_03F0&PID_0C97";

        /// <summary>
        /// Two independent constant declarations share this line. Both are added by
        /// InitUniversalDevices.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_DONGLE = "HID#VID_03F0&PID_0F98&MI_02"; public const string DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_MOUSE = "HID#VID_03F0&PID_0D97&MI_02";
        /// <summary>
        /// Two independent constant declarations share this line as well, one DFU ID each for the
        /// dongle and the mouse.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_DONGLE_DFU = "HID#VID_03F0&PID_0199&MI_01"; public const string DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_MOUSE_DFU = "HID#VID_03F0&PID_0E97&MI_01";

        /// <summary>
        /// The Mini wireless DFU IDs below stop at the PID. The non-Mini wireless DFU IDs above
        /// keep an MI_01 segment.
        /// </summary>
        public const string DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_MOUSE = "HID#VID_03F0&PID_0BA0&MI_02";
        public const string DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_MOUSE_DFU = "HID#VID_03F0&PID_0CA0";
        public const string DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_DONGLE = "HID#VID_03F0&PID_0DA0&MI_02";
        public const string DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_DONGLE_DFU = "HID#VID_03F0&PID_0EA0";


        /// <summary>
        /// C# runs this initializer before the static constructor body, so the list exists when the
        /// Init methods append to it. readonly fixes only the reference. Any code with access can
        /// still add or remove entries, and IsSupportedDevice will see the change.
        /// </summary>
        public static readonly List<string> DEVICE_LIST = new List<string>();

        /// <summary>
        /// Returns true as soon as one pattern parses through Utils.ParseVIDPID and its parsed
        /// product ID equals productId. The parsed vendor ID is not compared. Patterns that fail to
        /// parse are skipped, and passing no patterns returns false. Example: with productId
        /// 0x16BE, passing DEVICE_KBN_ALLOY_ELITE returns true if the parser reads 16BE from its
        /// PID_ segment. Every Alloy Elite entry would match the same way.
        /// </summary>
        public static bool IsDevice(ushort productId, params string[] patterns)
        {
            ushort vid, pid;
            foreach (var pattern in patterns)
            {
                // && short-circuits, so pid is compared only after parsing succeeded and pid holds
                // a parsed value.
                if (Utils.ParseVIDPID(pattern, out vid, out pid) && pid == productId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Appends keyboard IDs in the order listed. Order only decides how soon IsSupportedDevice
        /// stops scanning, because it returns a bool on the first match.
        /// </summary>
        private static void InitKeyboards()
        {
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_CORE);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_CORE_DFU);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_CORE_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_CORE_DFU_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ELITE_II);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ELITE_II);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ELITE_II_DFU);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ELITE_II_HP);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ELITE_II_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ELITE_II_DFU_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ELITE);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ELITE);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ELITE_DFU);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_FPS);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_FPS);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_DFU);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ORIGINS);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_DFU_HP);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ORIGINS_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_60);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_60_DFU);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ORIGINS_60);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_60_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_60_DFU_HP);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ORIGINS_60_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_65);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_ORIGINS_65_DFU);
            DEVICE_LIST.Add(DEVICE_KBN_ALLOY_ORIGINS_65);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_MKW100);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_MKW100_HP);
            DEVICE_LIST.Add(DEVICE_KB_ALLOY_MKW100_HP_DFU);
        }

        /// <summary>
        /// Appends mouse IDs. The first Haste wireless IDs are added here, while the Haste 2 family
        /// is added by InitUniversalDevices.
        /// </summary>
        private static void InitMouses()
        {
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_RAID);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_RAID_DFU);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_RAID);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_RAID_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_RAID_DFU_HP);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_RAID_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_SURGE);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_SURGE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_SURGE_HP);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_SURGE_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_CORE);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_CORE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_CORE_HP);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_CORE_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_MOUSE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_DONGLE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_MOUSE_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_DONGLE_DFU2);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_MOUSE_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_DONGLE_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_MOUSE_DFU_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_DART_DONGLE_DFU_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_FPS_PRO_CD);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_FPS_PRO_CD_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_FPS_PRO_CD_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_FPS_PRO_CD_DFU_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_FPS_PRO);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_FPS_PRO);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_FPS_PRO_HP);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_FPS_PRO_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_DFU);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_HASTE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_DFU_HP);
            DEVICE_LIST.Add(DEVICE_MSN_PULSEFIRE_HASTE_HP);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_DONGLE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_DONGLE_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_MOUSE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE_WIRELESS_MOUSE_DFU);
        }

        /// <summary>
        /// Appends the Haste 2 family: wired, wireless and Mini wireless, mouse and dongle, each
        /// with its DFU ID.
        /// </summary>
        private static void InitUniversalDevices()
        {
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_DONGLE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_MOUSE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_DONGLE_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_WIRELESS_MOUSE_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_MOUSE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_DONGLE);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_MOUSE_DFU);
            DEVICE_LIST.Add(DEVICE_MS_PULSEFIRE_HASTE2_MINI_WIRELESS_DONGLE_DFU);
        }
        /// <summary>
        /// Appends both Fury Ultra MP and MPN IDs and all Pulsefire Mat RGB IDs, for both vendor
        /// IDs.
        /// </summary>
        private static void InitMousepads()
        {
            DEVICE_LIST.Add(DEVICE_MP_FURY_ULTRA);
            DEVICE_LIST.Add(DEVICE_MP_FURY_ULTRA_DFU);
            DEVICE_LIST.Add(DEVICE_MPN_FURY_ULTRA);
            DEVICE_LIST.Add(DEVICE_MP_FURY_ULTRA_HP);
            DEVICE_LIST.Add(DEVICE_MP_FURY_ULTRA_DFU_HP);
            DEVICE_LIST.Add(DEVICE_MPN_FURY_ULTRA_HP);
            DEVICE_LIST.Add(DEVICE_MP_PULSEFIRE_MAT_RGB);
            DEVICE_LIST.Add(DEVICE_MP_PULSEFIRE_MAT_RGB_DFU1);
            DEVICE_LIST.Add(DEVICE_MP_PULSEFIRE_MAT_RGB_HP);
            DEVICE_LIST.Add(DEVICE_MP_PULSEFIRE_MAT_DFU_HP);
        }

        /// <summary>
        /// Appends headset IDs. Both MIX Buds collection IDs and all three TREAD variants of
        /// Ralphie are included, so any of them counts as supported.
        /// </summary>
        private static void InitHeadsets()
        {
            DEVICE_LIST.Add(DEVICE_HS_STINGER_S);
            DEVICE_LIST.Add(DEVICE_HS_STINGER_CORE_WIRED);
            DEVICE_LIST.Add(DEVICE_HS_STINGER_CORE_WIRELESS);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_ALPHA_S);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_ALPHA_S_2);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_ALPHA_S_DFU);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_FLIGHT_S);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_II_WIRELESS_DONGLE);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_II_WIRELESS_DONGLE2);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_ALPHA_WIRELESS_DONGLE);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_ALPHA_WIRELESS_DONGLE2);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_ALPHA_WIRELESS_DONGLE3);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_II_WIRELESS_DTS_DONGLE1);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_II_WIRELESS_DTS_DONGLE2);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_MIX_BUDS);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_MIX_BUDS_NOTIFICATION);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_STINGER2_WIRELESS);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_FLIGHT_WIRELESS);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_FLIGHT_WIRELESS_CD);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_FLIGHT_WIRELESS_CD_HP);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_2_CORE_WIRELESS_DONGLE);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_2_CORE_WIRELESS_TREAD_DONGLE);
            DEVICE_LIST.Add(DEVICE_HS_RALPHIE_ULL);
            DEVICE_LIST.Add(DEVICE_HS_RALPHIE_ULL_TREAD);
            DEVICE_LIST.Add(DEVICE_HS_RALPHIE_ULL_TREAD_EML);
            DEVICE_LIST.Add(DEVICE_HS_RALPHIE_ULL_TREAD_EPW);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_III);
            DEVICE_LIST.Add(DEVICE_HS_CLOUD_3_WIRELESS_DONGLE);
        }

        /// <summary>
        /// Appends microphone IDs. Each QuadCast S variant contributes both its MIC and MICN ID.
        /// </summary>
        private static void InitMicrophones()
        {
            DEVICE_LIST.Add(DEVICE_MIC_QUADCAST_S);
            DEVICE_LIST.Add(DEVICE_MICN_QUADCAST_S);
            DEVICE_LIST.Add(DEVICE_MIC_HP_QUADCAST_S_WHITE);
            DEVICE_LIST.Add(DEVICE_MICN_HP_QUADCAST_S_WHITE);
            DEVICE_LIST.Add(DEVICE_MIC_HP_QUADCAST_S_2S_WHITE);
            DEVICE_LIST.Add(DEVICE_MICN_HP_QUADCAST_S_2S_WHITE);
            DEVICE_LIST.Add(DEVICE_MIC_HP_QUADCAST_S_BLACK);
            DEVICE_LIST.Add(DEVICE_MICN_HP_QUADCAST_S_BLACK);
            DEVICE_LIST.Add(DEVICE_MIC_HP_QUADCAST_S_2S_BLACK);
            DEVICE_LIST.Add(DEVICE_MICN_HP_QUADCAST_S_2S_BLACK);
            DEVICE_LIST.Add(DEVICE_MIC_QUADCAST_S_DFU);
            DEVICE_LIST.Add(DEVICE_MIC_QUADCAST_S_2S_WB_DFU);
            DEVICE_LIST.Add(DEVICE_MIC_DUOCAST_AUDIO);
            DEVICE_LIST.Add(DEVICE_MIC_DUOCAST_CONTROLLER);
            DEVICE_LIST.Add(DEVICE_MIC_FENNETRO_SOLOCAST_BLACK);
            DEVICE_LIST.Add(DEVICE_MIC_HP_SOLOCAST_BLACK);
            DEVICE_LIST.Add(DEVICE_MIC_HP_SOLOCAST_WHITE);
            DEVICE_LIST.Add(DEVICE_MIC_HP_SOLOCAST_BLACK_2ND_SOURCE);
            DEVICE_LIST.Add(DEVICE_MIC_HP_SOLOCAST_WHITE_3RD_SOURCE);
            DEVICE_LIST.Add(DEVICE_MIC_HP_SOLOCAST_BLACK_3RD_SOURCE);
        }

        /// <summary>
        /// The runtime runs this once, before the first access to a non-constant static member, so
        /// DEVICE_LIST is complete before IsSupportedDevice can read it. Reading a const does not
        /// trigger it. The call order sets list order only: keyboards, mice, mousepads, headsets,
        /// microphones, then the universal devices.
        /// </summary>
        static SelviTecDeviceUtils()
        {
            InitKeyboards();
            InitMouses();
            InitMousepads();
            InitHeadsets();
            InitMicrophones();
            InitUniversalDevices();
        }

        /// <summary>
        /// Maps a model to a support URL. Every path assigns url, default included, so the result
        /// is never empty. Models without a case fall to the default site root, for example
        /// KeyboardAlloyOrigins65, MousePulsefireHasteWireless, Headset_CloudAlphaWireless,
        /// Headset_CloudMIXBuds, Microphone_Duocast and Unknown.
        /// </summary>
        public static string GetSupportLink(SelviTecDeviceModel model)
        {
            string url = string.Empty;
            switch (model)
            {
                case SelviTecDeviceModel.KeyboardAlloyElite:
                    url = "https://support.peripherals.example/Keyboards/Alloy-Elite/";
                    break;

                case SelviTecDeviceModel.KeyboardAlloyElite_II:
                    url = "https://support.peripherals.example/Keyboards/Alloy-Elite-2/";
                    break;

                case SelviTecDeviceModel.KeyboardAlloyMKW100:
                    url = "https://support.peripherals.example/Keyboards/MKW100/";
                    break;

                case SelviTecDeviceModel.KeyboardAlloyFPS:
                    url = "https://support.peripherals.example/Keyboards/Alloy-FPS/";
                    break;

                case SelviTecDeviceModel.KeyboardAlloyOrigins:
                    url = "https://support.peripherals.example/Keyboards/Alloy-Origins/";
                    break;

                case SelviTecDeviceModel.KeyboardAlloyOriginsCore:
                    url = "https://support.peripherals.example/Keyboards/Alloy-Origins-Core/";
                    break;

                case SelviTecDeviceModel.KeyboardAlloyOrigins60:
                    url = "https://support.peripherals.example/Keyboards/Alloy-Origins-60/";
                    break;

                case SelviTecDeviceModel.MousePulsefireSurge:
                    url = "https://support.peripherals.example/Mice/Pulsefire-Surge/";
                    break;

                case SelviTecDeviceModel.MousePulsefireRaid:
                    url = "https://support.peripherals.example/Mice/Pulsefire-Raid/";
                    break;

                case SelviTecDeviceModel.MousePulsefireCore:
                    url = "https://support.peripherals.example/Mice/Pulsefire-Core/";
                    break;

                // Both FPS Pro models share one page. GetDeviceTitle and GetShortDeviceTitle group
                // the same two models under one name.
                case SelviTecDeviceModel.MousePulsefireFPSPro:
                case SelviTecDeviceModel.MousePulsefireFPSProCD:
                    url = "https://support.peripherals.example/Mice/Pulsefire-FPS-Pro/";
                    break;

                case SelviTecDeviceModel.MousePulsefireHaste:
                    url = "https://support.peripherals.example/Mice/Pulsefire-Haste/";
                    break;

                case SelviTecDeviceModel.MousePulsefireDart:
                    url = "https://support.peripherals.example/Mice/Pulsefire-Dart/";
                    break;

                case SelviTecDeviceModel.MousePad_FURYUltra:
                    url = "https://support.peripherals.example/Mouse-Pads/FURY-Ultra/";
                    break;

                case SelviTecDeviceModel.Headset_CloudFlightS:
                    url = "https://support.peripherals.example/Headsets/Cloud-Flight-S/";
                    break;

                case SelviTecDeviceModel.Headset_CloudAlphaS:
                    url = "https://support.peripherals.example/Headsets/Cloud-Alpha-S/";
                    break;

                case SelviTecDeviceModel.Headset_CloudIIWireless:
                    url = "https://support.peripherals.example/Headsets/Cloud-II-Wireless/";
                    break;

                case SelviTecDeviceModel.Headset_StingerCoreWired:
                    url = "https://support.peripherals.example/Headsets/Cloud-Stinger/";
                    break;

                case SelviTecDeviceModel.Headset_StingerCoreWireless:
                    url = "https://support.peripherals.example/Headsets/CloudX-Stinger-Core-Wireless/";
                    break;

                case SelviTecDeviceModel.Headset_StingerS:
                    url = "https://support.peripherals.example/Headsets/Cloud-Stinger-S/";
                    break;

                case SelviTecDeviceModel.Headset_CloudFlightWireless:
                    url = "https://support.peripherals.example/Headsets/Cloud-Flight/";
                    break;

                // Headset_Cloud2CoreWireless, its Tread variant, Headset_Ralphie, Headset_CloudIII
                // and Headset_Cloud3Wireless all map to the same general headsets page rather than
                // a page of their own.
                case SelviTecDeviceModel.Headset_Cloud2CoreWireless:
                    url = "https://support.peripherals.example/Headsets/";
                    break;

                case SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread:
                    url = "https://support.peripherals.example/Headsets/";
                    break;

                case SelviTecDeviceModel.Microphone_QuadcastS:
                    url = "https://support.peripherals.example/Microphones/Quadcast-S/";
                    break;

                case SelviTecDeviceModel.MousePad_PulsefireMatRGB:
                    url = "https://support.peripherals.example/Mouse-Pads/Pulsefire-Mat-RGB/";
                    break;

                // The braces around this case body only add a scope. The break after them still
                // ends the case, as in the cases that follow.
                case SelviTecDeviceModel.Mircophone_Solocast:
                {
                        url = "https://support.peripherals.example/Microphones/SoloCast/";
                    }
                    break;

                    case SelviTecDeviceModel.Headset_Ralphie:
                    {
                        url = "https://support.peripherals.example/Headsets/";
                    }
                    break;

                case SelviTecDeviceModel.Headset_CloudIII:
                    {
                        url = "https://support.peripherals.example/Headsets/";
                    }
                    break;

                case SelviTecDeviceModel.Headset_Cloud3Wireless:
                    {
                        url = "https://support.peripherals.example/Headsets/";
                    }
                    break;

                // The three universal Haste 2 models share the general mice page.
                case SelviTecDeviceModel.UniversalMousePulsefireHaste2:
                case SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless:
                case SelviTecDeviceModel.UniversalMousePulsefireHaste2MiniWireless:
                    url = "https://support.peripherals.example/Mice/";
                    break;
                default:
                    url = "https://support.peripherals.example";
                    break;
            }

            return url;
        }
        /// <summary>
        /// Returns false for a null or empty id before any scan. Otherwise it tries each
        /// DEVICE_LIST entry with Utils.IsCultureInvariantMatch, passing id first, and returns true
        /// on the first match. The cost grows with the length of the list, and entries appended
        /// later by other code are included.
        /// </summary>
        public static bool IsSupportedDevice(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }
            else
            {
                foreach (var item in DEVICE_LIST)
                {
                    if (Utils.IsCultureInvariantMatch(id, item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Builds the full display title of a connected device. Universal models and UVCDeviceBase
        /// instances take their model's GetDisplayName text and skip the switch. Other models use
        /// the fixed titles below, and a model without a case leaves the empty string. An exception
        /// anywhere in the try yields the model's enum name instead.
        /// </summary>
        public static string GetDeviceTitle(SelviTecDevice device)
        {
            string result = string.Empty;
            try
            {
                // The UVCDeviceBase test checks the device object's runtime type, not its model.
                // Such a device therefore uses GetDisplayName whatever model it reports.
                if (Utils.IsUniversalDevice(device.Model) || (device is UVCDeviceBase))
                {
                    // The text is returned as GetDisplayName gives it. GetShortDeviceTitle removes
                    // SelviTec from this same text for universal models.
                    result = device.Model.GetDisplayName();
                    return result;
                }
                switch (device.Model)
                {
                    case SelviTecDeviceModel.KeyboardAlloyElite: result = "SelviTec Alloy Elite RGB"; break;
                    case SelviTecDeviceModel.KeyboardAlloyFPS: result = "SelviTec Alloy FPS RGB"; break;
                    case SelviTecDeviceModel.KeyboardAlloyOrigins: result = "SelviTec Alloy Origins"; break;
                    case SelviTecDeviceModel.KeyboardAlloyElite_II: result = "SelviTec Alloy Elite 2"; break;
                    case SelviTecDeviceModel.KeyboardAlloyOriginsCore: result = "SelviTec Alloy Origins Core"; break;
                    case SelviTecDeviceModel.KeyboardAlloyOrigins60: result = "SelviTec Alloy Origins 60"; break;
                    case SelviTecDeviceModel.KeyboardAlloyOrigins65: result = "SelviTec Alloy Origins 65"; break;
                    case SelviTecDeviceModel.KeyboardAlloyMKW100: result = "SelviTec Alloy MKW 100"; break;
                    case SelviTecDeviceModel.MousePulsefireSurge: result = "SelviTec Pulsefire Surge"; break;
                    case SelviTecDeviceModel.MousePulsefireRaid: result = "SelviTec Pulsefire Raid"; break;
                    // Both FPS Pro models share one title. Further down, both Cloud II Wireless
                    // models and both Cloud II Core Wireless models do too, so the title alone
                    // cannot tell those models apart.
                    case SelviTecDeviceModel.MousePulsefireFPSPro:
                    case SelviTecDeviceModel.MousePulsefireFPSProCD:
                        result = "SelviTec Pulsefire FPS Pro"; break;
                    case SelviTecDeviceModel.MousePulsefireCore: result = "SelviTec Pulsefire Core"; break;
                    case SelviTecDeviceModel.MousePulsefireDart: result = "SelviTec Pulsefire Dart"; break;
                    case SelviTecDeviceModel.MousePulsefireHaste: result = "SelviTec Pulsefire Haste"; break;
                    case SelviTecDeviceModel.MousePulsefireHasteWireless: result = "SelviTec Pulsefire Haste Wireless"; break;
                    case SelviTecDeviceModel.MousePad_FURYUltra: result = "SelviTec FURY Ultra"; break;
                    case SelviTecDeviceModel.MousePad_PulsefireMatRGB: result = "SelviTec Pulsefire Mat"; break;
                    case SelviTecDeviceModel.Headset_CloudFlightS: result = "SelviTec Cloud Flight S"; break;
                    case SelviTecDeviceModel.Headset_CloudAlphaS: result = "SelviTec Cloud Alpha S"; break;
                    case SelviTecDeviceModel.Headset_CloudAlphaWireless: result = "SelviTec Cloud Alpha Wireless"; break;
                    case SelviTecDeviceModel.Headset_StingerCoreWired: result = "SelviTec Cloud Stinger Core Wired + 7.1"; break;
                    case SelviTecDeviceModel.Headset_StingerCoreWireless: result = "SelviTec Cloud Stinger Core Wireless + 7.1"; break;
                    case SelviTecDeviceModel.Headset_StingerS: result = "SelviTec Cloud Stinger S"; break;
                    case SelviTecDeviceModel.Headset_CloudIIWireless: result = "SelviTec Cloud II Wireless"; break;
                    case SelviTecDeviceModel.Headset_CloudIIWirelessDTS: result = "SelviTec Cloud II Wireless"; break;
                    case SelviTecDeviceModel.Headset_CloudMIXBuds: result = "SelviTec Cloud MIX Buds"; break;
                    case SelviTecDeviceModel.Headset_CloudStinger2Wireless: result = "SelviTec Cloud Stinger 2 Wireless"; break;
                    case SelviTecDeviceModel.Headset_CloudFlightWireless: result = "SelviTec Cloud Flight Wireless"; break;
                    case SelviTecDeviceModel.Headset_Cloud2CoreWireless: result = "SelviTec Cloud II Core Wireless"; break;
                    case SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread: result = "SelviTec Cloud II Core Wireless"; break;
                    // The Ralphie title depends on which remote headset the adapter reports. It
                    // stays empty when the device is not an SelviTecHeadsetDevice or when
                    // GetBuildInHeadsetDeviceTitle has no text for the remote model.
                    case SelviTecDeviceModel.Headset_Ralphie:
                        {
                            SelviTecHeadsetDevice ralphieDev = device as SelviTecHeadsetDevice;
                            if (ralphieDev != null)
                            {
                                result = GetBuildInHeadsetDeviceTitle(device.Model, ralphieDev.RemoteDeviceModel);
                            }
                            break;
                        }
                    case SelviTecDeviceModel.Headset_CloudIII: result = "SelviTec Cloud III"; break;
                    case SelviTecDeviceModel.Headset_Cloud3Wireless: result = "SelviTec Cloud III Wireless"; break;
                    case SelviTecDeviceModel.Microphone_QuadcastS: result = "SelviTec QuadCast S"; break;
                    case SelviTecDeviceModel.Microphone_Duocast: result = "SelviTec DuoCast"; break;
                    case SelviTecDeviceModel.Mircophone_Solocast: result = "SelviTec SoloCast"; break;
                    default: break;
                }
            }
            catch (Exception)
            {
                // string.Format with {0} writes the enum's member name, for example
                // Headset_Ralphie, or its number if the value has no named member.
                result = string.Format("{0}", device.Model);
            }
            return result;
        }

        /// <summary>
        /// Only Headset_Ralphie combined with one of two remote models gives a title. Any other
        /// model or remote model returns the empty string. GetDeviceTitle passes a connected
        /// device's RemoteDeviceModel here, so the Ralphie title follows what the adapter reports
        /// at that moment.
        /// </summary>
        public static string GetBuildInHeadsetDeviceTitle(SelviTecDeviceModel model, SelviTecRemoteDeviceModel remoteModel)
        {
            if (model == SelviTecDeviceModel.Headset_Ralphie)
            {
                // The switch has no default. Remote models without a case leave it and reach the
                // empty-string return.
                switch (remoteModel)
                {
                    case SelviTecRemoteDeviceModel.Remote_Headset_CloudIIWireless:
                        {
                            return "SelviTec Internal Wireless Audio Adapter";
                        }
                    case SelviTecRemoteDeviceModel.Remote_Headset_Cloud2CoreWirelessTread:
                        {
                            return "SelviTec Cloud II Core Wireless";
                        }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// Extension method that gives a model's name without the SelviTec prefix. It has only the
        /// model, not a device, so for Headset_Ralphie it looks up a connected device itself.
        /// Values without a case return Unknown device, while Unknown itself breaks out and returns
        /// the empty string. Any exception returns the enum name.
        /// </summary>
        public static string GetShortDeviceTitle(this SelviTecDeviceModel model)
        {
            try
            {
                // The universal check comes first, so universal models never reach the switch and
                // always take the GetDisplayName path.
                if (Utils.IsUniversalDevice(model))
                {
                    // Replace removes every occurrence of "SelviTec " followed by a space, not only
                    // a leading one. For example, a display name "SelviTec X" becomes "X".
                    return model.GetDisplayName().Replace("SelviTec ", "");
                }
                switch (model)
                {
                    // For most models listed here, the short title is the GetDeviceTitle text
                    // minus its leading SelviTec. Example: SelviTec Alloy Elite RGB becomes Alloy
                    // Elite RGB.
                    case SelviTecDeviceModel.KeyboardAlloyElite: return "Alloy Elite RGB";
                    case SelviTecDeviceModel.KeyboardAlloyFPS: return "Alloy FPS RGB";
                    case SelviTecDeviceModel.KeyboardAlloyOrigins: return "Alloy Origins";
                    case SelviTecDeviceModel.KeyboardAlloyElite_II: return "Alloy Elite 2";
                    case SelviTecDeviceModel.KeyboardAlloyOriginsCore: return "Alloy Origins Core";
                    case SelviTecDeviceModel.KeyboardAlloyOrigins60: return "Alloy Origins 60";
                    case SelviTecDeviceModel.KeyboardAlloyOrigins65: return "Alloy Origins 65";
                    case SelviTecDeviceModel.KeyboardAlloyMKW100: return "Alloy MKW 100";
                    case SelviTecDeviceModel.MousePulsefireSurge: return "Pulsefire Surge";
                    case SelviTecDeviceModel.MousePulsefireRaid: return "Pulsefire Raid";
                    case SelviTecDeviceModel.MousePulsefireCore: return "Pulsefire Core";
                    case SelviTecDeviceModel.MousePulsefireFPSPro:
                    case SelviTecDeviceModel.MousePulsefireFPSProCD:
                        return "Pulsefire FPS Pro";
                    case SelviTecDeviceModel.MousePulsefireDart: return "Pulsefire Dart";
                    case SelviTecDeviceModel.MousePulsefireHaste: return "Pulsefire Haste";
                    case SelviTecDeviceModel.MousePulsefireHasteWireless: return "Pulsefire Haste Wireless";
                    case SelviTecDeviceModel.MousePad_FURYUltra: return "FURY Ultra";
                    case SelviTecDeviceModel.MousePad_PulsefireMatRGB: return "Pulsefire Mat";
                    case SelviTecDeviceModel.Headset_CloudFlightS: return "Cloud Flight S";
                    case SelviTecDeviceModel.Headset_CloudAlphaS: return "Cloud Alpha S";
                    case SelviTecDeviceModel.Headset_CloudAlphaWireless: return "Cloud Alpha Wireless";
                    // These two Stinger Core titles drop both Cloud and the + 7.1 suffix that
                    // GetDeviceTitle uses. They are not the full title with only the prefix
                    // removed.
                    case SelviTecDeviceModel.Headset_StingerCoreWired: return "Stinger Core Wired";
                    case SelviTecDeviceModel.Headset_StingerCoreWireless: return "Stinger Core Wireless";
                    case SelviTecDeviceModel.Headset_StingerS: return "Cloud Stinger S";
                    case SelviTecDeviceModel.Headset_CloudIIWireless: return "Cloud II Wireless";
                    case SelviTecDeviceModel.Headset_CloudIIWirelessDTS: return "Cloud II Wireless";
                    case SelviTecDeviceModel.Headset_CloudMIXBuds: return "Cloud MIX Buds";
                    case SelviTecDeviceModel.Headset_CloudStinger2Wireless: return "Cloud Stinger 2 Wireless";
                    case SelviTecDeviceModel.Headset_CloudFlightWireless: return "Cloud Flight Wireless";
                    case SelviTecDeviceModel.Headset_Cloud2CoreWireless: return "Cloud II Core Wireless";
                    case SelviTecDeviceModel.Headset_Cloud2CoreWirelessTread: return "Cloud II Core Wireless";
                    case SelviTecDeviceModel.Headset_Ralphie:
                        // The first Headset_Ralphie in Center.Devices is used. If several are
                        // connected, they all get that one's short title. The "as" cast yields
                        // null when none is found or when the found device is not an
                        // SelviTecHeadsetDevice, and the empty string is returned in that case.
                        SelviTecHeadsetDevice ralphie_dev = (from dev in SelviTecCenter.Center.Devices where dev.Model == SelviTecDeviceModel.Headset_Ralphie select dev).FirstOrDefault() as SelviTecHeadsetDevice;
                        if (ralphie_dev != null)
                        {
                            return GetBuildInHeadsetShortDeviceTitle(model, ralphie_dev.RemoteDeviceModel);
                        }
                        else
                        {
                            return string.Empty;
                        }
                    case SelviTecDeviceModel.Headset_CloudIII: return "Cloud III";
                    case SelviTecDeviceModel.Headset_Cloud3Wireless: return "Cloud III Wireless";
                    case SelviTecDeviceModel.Microphone_QuadcastS: return "QuadCast S";
                    case SelviTecDeviceModel.Microphone_Duocast: return "DuoCast";
                    case SelviTecDeviceModel.Mircophone_Solocast: return "SoloCast";
                    // C# does not test case labels in order, so this default covers only values
                    // without a case of their own. Unknown still reaches its own case below.
                    default: return "Unknown device";
                    // Breaking here goes to the return after the try. Unknown therefore yields the
                    // empty string rather than Unknown device.
                    case SelviTecDeviceModel.Unknown: break;
                }
            }
            catch
            {
                // Reached if GetDisplayName, the Center.Devices query or anything else in the try
                // throws. The enum's name is returned instead of a title.
                return string.Format("{0}", model);
            }
            // Only Unknown reaches this line. Every other path inside the try returns directly.
            return string.Empty;
        }

        /// <summary>
        /// This is the short-title counterpart of GetBuildInHeadsetDeviceTitle. It uses the same
        /// two remote models and gives the same names without the "SelviTec " prefix, and returns
        /// the empty string for anything else.
        /// </summary>
        public static string GetBuildInHeadsetShortDeviceTitle(SelviTecDeviceModel model, SelviTecRemoteDeviceModel remoteModel)
        {
            if (model == SelviTecDeviceModel.Headset_Ralphie)
            {
                switch (remoteModel)
                {
                    case SelviTecRemoteDeviceModel.Remote_Headset_CloudIIWireless:
                        {
                            return "Internal Wireless Audio Adapter";
                        }
                    case SelviTecRemoteDeviceModel.Remote_Headset_Cloud2CoreWirelessTread:
                        {
                            return "Cloud II Core Wireless";
                        }
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// With no current device the compared model is Unknown, so
        /// IsCurrentDevice(SelviTecDeviceModel.Unknown) returns true exactly when nothing is
        /// selected.
        /// </summary>
        public static bool IsCurrentDevice(SelviTecDeviceModel deviceModel)
        {
            // Starts at Unknown so that a null CurrentDevice compares as Unknown.
            SelviTecDeviceModel model = SelviTecDeviceModel.Unknown;
            if (SelviTecCenter.Center.CurrentDevice != null)
            {
                model = SelviTecCenter.Center.CurrentDevice.Model;
            }

            bool result = (model == deviceModel);
            return result;
        }

        /// <summary>
        /// Computed from the selected device on each access, with nothing cached. No selection
        /// gives SelviTecDeviceType.Unknown.
        /// </summary>
        public static SelviTecDeviceType CurrentDeviceType
        {
            get
            {
                // Reading CurrentDevice once into a local means the null test and the DeviceType
                // read use the same object.
                var device = SelviTecCenter.Center.CurrentDevice;
                if (device != null)
                {
                    return device.DeviceType;
                }
                else
                {
                    return SelviTecDeviceType.Unknown;
                }
            }
        }

        /// <summary>
        /// Same shape as CurrentDeviceType but for the model. It returns the value that
        /// IsCurrentDevice compares against, with Unknown when nothing is selected.
        /// </summary>
        public static SelviTecDeviceModel CurrentDeviceModel
        {
            get
            {
                var device = SelviTecCenter.Center.CurrentDevice;
                if (device != null)
                {
                    return device.Model;
                }
                else
                {
                    return SelviTecDeviceModel.Unknown;
                }
            }
        }

        /// <summary>
        /// True only for KeyboardAlloyElite, KeyboardAlloyMKW100 and MousePulsefireDart, and false
        /// for every other model. Unlike CurrentDeviceModel, this getter reads Model straight from
        /// CurrentDevice, so it expects a device to be selected.
        /// </summary>
        public static bool CurrentDeviceIsLegacyDevice
        {
            get
            {
                switch (SelviTecCenter.Center.CurrentDevice.Model)
                {
                    case SelviTecDeviceModel.KeyboardAlloyElite:
                    case SelviTecDeviceModel.KeyboardAlloyMKW100:
                    case SelviTecDeviceModel.MousePulsefireDart:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>
        /// Twelve models give 1. Every other model gives 3, and so does no selection, because
        /// Unknown matches none of the twelve. Examples: KeyboardAlloyOrigins gives 3 and
        /// MousePulsefireDart gives 1. Of the three legacy models, only MousePulsefireDart is in
        /// the one-profile list.
        /// </summary>
        public static int OnBoardProfileNumberOfCurrentDevice
        {
            get
            {
                // Each IsCurrentDevice call reads SelviTecCenter.Center.CurrentDevice again. The
                // result therefore reflects whichever device is current at the moment each check
                // runs.
                if (IsCurrentDevice(SelviTecDeviceModel.MousePulsefireRaid) ||
                     IsCurrentDevice(SelviTecDeviceModel.MousePulsefireCore) ||
                    IsCurrentDevice(SelviTecDeviceModel.MousePulsefireDart) ||
                    IsCurrentDevice(SelviTecDeviceModel.MousePulsefireHaste) ||
                    IsCurrentDevice(SelviTecDeviceModel.MousePulsefireHasteWireless) ||
                    IsCurrentDevice(SelviTecDeviceModel.MousePad_FURYUltra) ||
                    IsCurrentDevice(SelviTecDeviceModel.Microphone_QuadcastS) ||
                    IsCurrentDevice(SelviTecDeviceModel.Microphone_Duocast) ||
                    IsCurrentDevice(SelviTecDeviceModel.Mircophone_Solocast) ||
                    IsCurrentDevice(SelviTecDeviceModel.UniversalMousePulsefireHaste2) ||
                    IsCurrentDevice(SelviTecDeviceModel.UniversalMousePulsefireHaste2Wireless) ||
                    IsCurrentDevice(SelviTecDeviceModel.UniversalMousePulsefireHaste2MiniWireless)
                    )
                {
                    // One onboard profile: the three mice, the first Haste wireless, Fury Ultra,
                    // the three microphones and the three universal Haste 2 models.
                    return 1;
                }
                else
                {
                    // Three onboard profiles, the value for keyboards, headsets, the models left
                    // out above, and Unknown.
                    return 3;
                }
            }
        }
    }
}
