/*
 * Turns a list of profile numbers into a bitmask: profiles 1 to 8 set bits 0 to 7, profiles 9 to
 * 16 set bits 8 to 15, and all results are ORed. For example {1, 9} gives 0x0001 | 0x0100 =
 * 0x0101; an empty list gives 0.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ValriRex.Devices.Universals.Commoms
{
    class UniversalCommon
    {
        public const int BIT_SIZE = 8;
        public static readonly ReadOnlyCollection<int> AP_PRESET = new List<int>().AsReadOnly();
        public static int ConvertToHigtLowByte(IList<int> profiles)
        {
            int highLowStatus = 0;

            foreach (var profile in profiles)
            {
                highLowStatus |= GetApplyBit(profile);
            }
            return highLowStatus;
        }
        private static int GetApplyBit(int currentProfile)
        {
            // Profile 9 becomes 1, then 1 << 0 << 8 = 0x100.
            if (currentProfile > 8)
            {
                currentProfile -= BIT_SIZE;
                return 1 << (currentProfile - 1) << BIT_SIZE;
            }
            else
                return 1 << (currentProfile - 1);
        }
    }
}
