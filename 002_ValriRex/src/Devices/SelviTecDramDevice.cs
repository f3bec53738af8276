namespace ValriRex.Devices
{
    /// <summary>
    /// Adds no members of its own; all behaviour comes from SelviTecDevice.
    /// </summary>
    public class SelviTecDramDevice : SelviTecDevice
    {
    }
}
