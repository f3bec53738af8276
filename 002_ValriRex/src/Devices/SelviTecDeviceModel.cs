using ValriRex.Common;
using System.ComponentModel;

namespace ValriRex.Devices
{
    /// <summary>
    /// Models are grouped in numeric ranges: keyboards below 50, mice from 50, pads at 80 and 81,
    /// headsets from 100, microphones from 150, then DRAM, webcam, composite and universal mice.
    /// </summary>
    public enum SelviTecDeviceModel
    {
        Unknown = 0,


        // Alloy Origins Serial devices
        /// <summary>
        /// Alloy Elite RGB (Action Brush)
        /// </summary>
        KeyboardAlloyElite = 1,

        /// <summary>
        /// Alloy FPS RGB (FPS Profile transfer).
        /// </summary>
        KeyboardAlloyFPS = 3,

        /// <summary>
        /// Alloy Origins (USB-C, Wave EFFECT_BRUSH. Origins Core removed it).
        /// </summary>
        KeyboardAlloyOrigins = 5,

        /// <summary>
        /// Alloy Origins Core (USB-A)
        /// </summary>
        KeyboardAlloyOriginsCore = 6,

        /// <summary>
        /// Alloy Elite II
        /// </summary>
        KeyboardAlloyElite_II = 13,

        // NG2
        /// <summary>
        /// Alloy Origins 60
        /// </summary>
        KeyboardAlloyOrigins60 = 17,

        /// <summary>
        /// Alloy Origins 65
        /// </summary>
        KeyboardAlloyOrigins65 = 18,

        /// <summary>
        /// Alloy MWK 100 (Fake)
        /// 
        /// </summary>
        KeyboardAlloyMKW100 = 19,


        /// <summary>
        /// Mice continue by position, from Surge at 50 through HasteWireless at 57.
        /// </summary>
        MousePulsefireSurge = 50,
        MousePulsefireRaid,
        MousePulsefireFPSPro,
        MousePulsefireCore,
        MousePulsefireDart,
        MousePulsefireFPSProCD,

        MousePulsefireHaste,
        MousePulsefireHasteWireless,

        MousePad_FURYUltra = 80,

        /// <summary>
        /// Pulsefire Mat RGB
        /// </summary>
        MousePad_PulsefireMatRGB = 81,

        /// <summary>
        /// 0x64 is 100, and the headsets after it count up to Cloud3Wireless at 116.
        /// </summary>
        Headset_CloudFlightS = 0x64,
        Headset_StingerCoreWired,
        Headset_StingerCoreWireless,
        Headset_CloudAlphaS,
        Headset_ResolverUltraGame,
        Headset_StingerS,
        Headset_CloudIIWireless,
        Headset_CloudAlphaWireless,
        Headset_CloudIIWirelessDTS,
        Headset_CloudMIXBuds,
        Headset_CloudStinger2Wireless,
        Headset_CloudFlightWireless,
        Headset_Cloud2CoreWireless,

        /// <summary>
        /// Takes 113 (0x71), the value SelviTecRemoteDeviceModel uses for the same headset.
        /// Inserting a member above it changes that number.
        /// </summary>
        Headset_Cloud2CoreWirelessTread,

        Headset_Ralphie,

        Headset_CloudIII,
        Headset_Cloud3Wireless,
        Microphone_QuadcastS = 150,
        Microphone_Duocast,
        Mircophone_Solocast,

        DramPredator = 200,

        /// <summary>
        /// Only members marked with [Description] carry display text through DescriptionAttribute.
        /// </summary>
        [Description("SelviTec Vision S")]
        Webcam_VisionS = 300,

        Composite = 800,

        [Description("SelviTec Pulsefire Haste 2")]
        UniversalMousePulsefireHaste2 = 900,

        [Description("SelviTec Pulsefire Haste 2 Wireless")]
        UniversalMousePulsefireHaste2Wireless = 901,

        [Description("SelviTec Pulsefire Haste 2 Mini Wireless")]
        UniversalMousePulsefireHaste2MiniWireless = 902
    }
}
