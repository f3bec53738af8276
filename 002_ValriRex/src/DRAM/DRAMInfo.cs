/*
 * Lazily creates one shared instance that holds a 16-byte slot table. It counts how many of the
 * first eight slots hold a value from 1 to 239.
 */
using ValriRex.Devices;

namespace ValriRex.DRAM
{
    public class DramInfo
    {
        static DramInfo _instance;

        private DramInfo()
        {
            Slots = new byte[16];
        }

        public static DramInfo Info
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DramInfo();
                }
                return _instance;
            }
        }

        public byte[] Slots { get; private set; }

        public int GetAvailableShots()
        {
            int count = 0;
            // Only indexes 0 to 7 are scanned, so the upper eight bytes never count. Reading
            // through Info reaches this same object, because the private constructor lets only
            // Info create it.
            for (int i = 0; i < 8; i++)
            {
                if (Info.Slots[i] > 0 && Info.Slots[i] < 240)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
