/*
 * Each direction is one bit, from Right 1 up to Auto 16, with no [Flags] attribute.
 */
namespace ValriRex.Devices
{
    public enum CompositeDeviceDirection
    {
        Right = 0x01,

        Left = 0x02,

        Top = 0x04,

        Bottom = 0x08,

        Auto = 0x10,
    }
}
