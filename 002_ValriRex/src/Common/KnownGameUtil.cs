/*
 * Maps game enum values to display names and recognises a game from its executable file name, with
 * process-wide static settings for the current game and a debug flag.
 */
namespace ValriRex.Common
{
    public class KnownGameUtil
    {
        /// <summary>
        /// Shared by all callers; nothing in this class sets it, and CheckGame only returns a
        /// value.
        /// </summary>
        public static KnownGames Game { get; set; }

        public static bool Debug { get; internal set; }

        /// <summary>
        /// Unknown yields "Generic" and DSP_OFF yields "OFF"; any enum value without a case,
        /// including an undefined numeric cast, falls to "Unknown".
        /// </summary>
        public static string GetEQName(KnownGames game)
        {
            switch (game)
            {
                case KnownGames.Unknown:
                    return "Generic";
                case KnownGames.ApexLegends:
                    return "Apex Legends";
                case KnownGames.PUBG:
                    return "PUBG";
                case KnownGames.BlackOps4:
                    return "Call of Duty: Black Ops 4";
                case KnownGames.CSGO:
                    return "CS: GO";
                case KnownGames.Overwatch:
                    return "Overwatch";
                case KnownGames.RainbowSixSiege:
                    return "Rainbow Six Siege";
                case KnownGames.ModernWarfare:
                    return "Call of Duty: Modern Warfare";
                case KnownGames.DSP_OFF:
                    return "OFF";
                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Compares the whole string case-insensitively, so "R5APEX.EXE" matches but a full path
        /// ending in r5apex.exe does not; Rainbow Six Siege accepts three executable names, and any
        /// other name returns Unknown.
        /// </summary>
        public static KnownGames CheckGame(string filename)
        {
            if (string.Compare(filename, "r5apex.exe", true) == 0)
            {
                return KnownGames.ApexLegends;
            }
            else if (string.Compare(filename, "TslGame.exe", true) == 0)
            {
                return KnownGames.PUBG;
            }
            else if (string.Compare(filename, "csgo.exe", true) == 0)
            {
                return KnownGames.CSGO;
            }
            else if (string.Compare(filename, "Overwatch.exe", true) == 0)
            {
                return KnownGames.Overwatch;
            }
            else if (string.Compare(filename, "RainbowSix.exe", true) == 0 || string.Compare(filename, "RainbowSix_BE.exe", true) == 0 || string.Compare(filename, "RainbowSix_Vulkan.exe", true) == 0)
            {
                return KnownGames.RainbowSixSiege;
            }
            else if (string.Compare(filename, "ModernWarfare.exe", true) == 0)
            {
                return KnownGames.ModernWarfare;
            }

            return KnownGames.Unknown;
        }
    }
}
