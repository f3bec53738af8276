/*
 * Single-bit byte masks in two groups, A and B, so several features packed into one byte can each
 * be tested with bitwise AND.
 */
namespace ValriRex.Devices.Universals.Commoms
{
    class FeaturesSupportConst
    {
        /// <summary>
        /// Group A uses all eight bits; for example 0x09 sets the general key and DPI bits.
        /// </summary>
        internal const byte FEATURES_A_GENERAL_KEY = 0b00000001;
        internal const byte FEATURES_A_MACRO_KEY = 0b00000010;
        internal const byte FEATURES_A_GAME_MODE = 0b00000100;
        internal const byte FEATURES_A_DPI = 0b00001000;
        internal const byte FEATURES_A_FUNCTION_LOCK = 0b00010000;
        internal const byte FEATURES_A_LED_BRIGHTNESS = 0b00100000;
        internal const byte FEATURES_A_LIGHTING_PRESET = 0b01000000;
        internal const byte FEATURES_A_LIGHTING_DIRECT = 0b10000000;

        /// <summary>
        /// B values repeat A's, so each mask only applies to its own group's byte.
        /// </summary>
        internal const byte FEATURES_B_LED_SLEEP = 0b00000001;
        internal const byte FEATURES_B_MOUSE_SENSOR = 0b00000010;
        internal const byte FEATURES_B_REPROGRAMMER = 0b00000100;
        internal const byte FEATURES_B_NOTIFICATION = 0b00001000;
        internal const byte FEATURES_B_FUNCTION_WIRELESS_RF = 0b00010000;
        internal const byte FEATURES_B_GENREAL_AUDIO = 0b00100000;
        internal const byte FEATURES_B_ADVANCED_AUDIO = 0b01000000;
    }
}
