/*
 * Has one member, StreamEffect, whose value is 0, which is also the enum's default.
 */
namespace ValriRex.Devices.Headset.DTS
{
    public enum DTSEffectType
    {
        StreamEffect,
    }
}
