/*
 * Sensor1mm is zero, while Sensor2mm is 2, with only bit 1 set.
 */
namespace ValriRex.Common.Universls
{
    public enum LiftDistanceType
    {
        Sensor1mm = 0b_0000_0000,
        Sensor2mm = 0b_0000_0010,
    }
}
