// Stand-in for MediaFoundation.Misc.COMBase of the Media Foundation .NET wrapper: HRESULT test and
// release of a COM wrapper.
using System.Runtime.InteropServices;

namespace MediaFoundation.Misc
{
    public abstract class COMBase
    {
        public static bool Succeeded(HResult hr)
        {
            return (int)hr >= 0;
        }

        public static void SafeRelease(object o)
        {
            if (o != null && Marshal.IsComObject(o))
            {
                Marshal.ReleaseComObject(o);
            }
        }
    }
}
