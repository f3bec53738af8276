/*
 * Integer constants for DSP modes (0 to 4, with 0 meaning unset) and EQ filter types (0 to 5), for
 * code that passes these choices as plain ints rather than enums.
 */
using System;

namespace ValriRex.Devices
{
    public class APO
    {
        
        public const int DSP_MODE_UNSET = 0;
        public const int DSP_MODE_MOVIE = 1;
        public const int DSP_MODE_MUSIC = 2;
        public const int DSP_MODE_VOICE = 3;
        public const int DSP_MODE_GAME = 4;

        //
        //     EQ filter Type List
        //
        public const int EQ_FILTER_PEAKING = 0;
        public const int EQ_FILTER_LOW_SHELF = 1;
        public const int EQ_FILTER_HIGH_SHELF = 2;
        public const int EQ_FILTER_LOW_PASS = 3;
        public const int EQ_FILTER_HIGH_PASS = 4;
        public const int EQ_FILTER_ALL_PASS = 5;

    }
}
