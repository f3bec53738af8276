/*
 * Declares managed entry points into the native RvcLib64.dll, all using the cdecl convention, for
 * passing a firmware image, reading device identifiers and descriptive strings, polling a progress
 * value and requesting a reboot. The class holds no state of its own, and each call goes straight
 * through to the DLL.
 */
using System;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;

namespace CodecFWUpdater.Common
{
    public class RvcLib
    {
        /// <summary>
        /// The caller owns buf: it must point to size readable bytes of unmanaged memory for the
        /// whole call and be freed afterward, as Program does with AllocHGlobal and FreeHGlobal.
        /// </summary>
        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UpdateFW_USB(ushort vid, ushort pid, IntPtr buf, UInt32 size);

        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDevFirmwareInfo(ushort vid, ushort pid, IntPtr fwver);

        /// <summary>
        /// Each StringBuilder is marshaled as an ANSI character buffer, so each one needs a
        /// capacity of at least size before the call for the native side to fill it.
        /// </summary>
        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetManufacturerProduct(ushort vid, ushort pid, StringBuilder mfr,
                              StringBuilder product, StringBuilder friendly, int size);

        /// <summary>
        /// The vid and pid values come back through out parameters alongside the bool result.
        /// </summary>
        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetNewVIDPID(out ushort vid, out ushort pid);

        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetDevVIDPID(out ushort vid, out ushort pid);

        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool GetVIDPID(int index, out ushort vid, out ushort pid);

        [DllImport("RvcLib64.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern UInt32 GetUpdatFWprogress();

        [DllImport("RvcLib64.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool RebootDevice(ushort vid, ushort pid);

    }
}
