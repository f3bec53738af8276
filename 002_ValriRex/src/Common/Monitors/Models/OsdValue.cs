/*
 * Pairs a current setting with its maximum as unsigned integers; nothing here keeps CurrentValue
 * at or below MaxValue.
 */
namespace ValriRex.Common.Monitors.Models
{
    public class OsdValue
    {
        public OsdValue(uint current, uint max)
        {
            CurrentValue = current;
            MaxValue = max;
        }

        public uint CurrentValue { get; set; }
        public uint MaxValue { get; set; }
    }
}
