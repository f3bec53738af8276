/*
 * Command-line entry point that picks a USB vendor/product pair and firmware file name from a
 * numeric device type, reads that file from a given folder, copies its bytes into unmanaged memory
 * and hands them to the native UpdateFW_USB. The exit code is -1 for bad arguments, unknown types
 * and any exception, and 0 otherwise.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using CodecFWUpdater.Common;

namespace CodecFWUpdater
{
    class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                return -1;
            }
            int devType=-1;
            string path=string.Empty;
            string fileName = string.Empty;
            ushort vid = 0x0;
            ushort pid = 0x0;
            IntPtr data = IntPtr.Zero;

            // Scans every argument, so a repeated -t or -c keeps its last value; a flag in the
            // final position with no value after it is ignored.
            for(int i = 0; i < args.Length; i++)
            {
                // A non-numeric -t value makes TryParse store 0, which passes the check below and
                // falls to the default case, returning -1 with no message.
                if(args[i]=="-t"&&i+1<args.Length) Int32.TryParse(args[i + 1], out devType) ;
                if(args[i]=="-c"&&i+1<args.Length) path = args[i + 1];
            }
            if(devType==-1 || string.IsNullOrEmpty(path))
            {
                Console.WriteLine("Invalid arguments!!");
                return -1;
            }

            // Example: -t 2 -c C:\fw selects 0x03F0/0x0592 and reads C:\fw\03F00592.rfw.
            switch(devType)
            {
                case 1:
                    vid = 0x03F0;
                    pid = 0x078b;
                    fileName = "03F0078B.rfw";
                    break;
                case 2:
                    vid = 0x03F0;
                    pid = 0x0592;
                    fileName = "03F00592.rfw";
                    break;
                case 3:
                    vid = 0x0951;
                    pid = 0x170f;
                    fileName = "03F0078B.rfw";
                    break;
                case 4:
                    vid = 0x03F0;
                    pid = 0x0A8C;
                    fileName = "03F00A8C.rfw";
                    break;
                case 5:
                    vid = 0x03F0;
                    pid = 0x098b;
                    fileName = "03F0098B.rfw";
                    break;
                default:
                    return -1;
            }

            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append(path);
            stringBuilder.Append("\\");

            path = stringBuilder.ToString();

            try
            {
                string buf = string.Empty;
                byte[] fwData = File.ReadAllBytes(Path.Combine(path, fileName));
                int len = fwData.Length;
                // The native call takes a raw pointer and a length, so the managed bytes are
                // copied into an HGlobal block of exactly len bytes.
                data =  Marshal.AllocHGlobal(len);
                Marshal.Copy(fwData, 0, data, len);
                RvcLib.UpdateFW_USB(vid, pid, data, (uint)len);

            } catch(Exception)
            {
                return -1;
            } finally
            {
                // Runs on success, on exception and on the early return, freeing the block only if
                // it was allocated; if reading the file fails, data is still IntPtr.Zero.
                if(data != IntPtr.Zero) Marshal.FreeHGlobal(data);
            }

            // The integer returned by UpdateFW_USB is not inspected, so 0 here only means no
            // exception was thrown.
            return 0;
        }
    }
}
