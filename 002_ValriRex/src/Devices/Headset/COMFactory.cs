using System.Runtime.InteropServices;

namespace ValriRex.Devices.Headset
{
    /// <summary>
    /// Lets go of the COM objects a headset created; objects that are not COM objects are left to
    /// the garbage collector.
    /// </summary>
    public class COMFactory
    {
        public void ReleaseInstance(object instance)
        {
            if (instance != null && Marshal.IsComObject(instance))
            {
                Marshal.ReleaseComObject(instance);
            }
        }
    }
}
