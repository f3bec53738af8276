/*
 * Wraps one HID device path for report exchange. The constructor opens the path twice on a helper
 * thread, one handle for requests and one for event reads, then caches attributes and report
 * lengths from the first usable handle. Get/Set methods move fixed-size report buffers through
 * HidD calls or FileStreams on the request handle. Subscribing to InputReportReceived starts a
 * looping asynchronous read on the event handle. The static methods enumerate SetupAPI device
 * interfaces and return the paths that match a pattern.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
using Windows.Foundation;
using Windows.System;
using ValriRex.Analytics;
using ValriRex.Common;
using ValriRex.Common.Native;
using static ValriRex.Common.Native.Win32API;

namespace ValriRex.Devices
{
    public sealed class HidDevice : IDisposable
    {
        /// <summary>
        /// Opened with the access given to the constructor and used for every get, set, read and
        /// write call; hDevEvent is used only by the input-report event stream.
        /// </summary>
        SafeFileHandle hDev;
        SafeFileHandle hDevEvent;

        /// <summary>
        /// Report lengths from HidP_GetCaps; every buffer this class allocates is sized from them,
        /// and they stay zero until GetDeviceInfo has run.
        /// </summary>
        HidP_Caps caps;

        /// <summary>
        /// Checked by OnInputReportReceived before it queues the next read.
        /// </summary>
        bool asyncReading;

        FileStream fsEvent;
        FileStream fsWrite;
        FileStream fsRead;
        /// <summary>
        /// Target of the pending BeginRead; the callback copies it out before queuing the next read
        /// into the same array.
        /// </summary>
        byte[] inputReport;

        string devicePath;
        Boolean debug = false;
        /// <summary>
        /// Set only at the end of a successful OpenThread; the constructor reads it after waiting.
        /// </summary>
        bool inited = false;
        public bool IsValid
        {
            // True if either handle opened, even when the other failed.
            get { return this.hDev != null || this.hDevEvent != null; }
        }

        public ushort ProductId { get; private set; }

        public ushort VendorId { get; private set; }

        public ushort Version { get; private set; }



        public int FeatureReportByteLength
        {
            get
            {
                return caps.FeatureReportByteLength;
            }
        }

        public int OutputReportByteLength
        {
            get
            {
                return caps.OutputReportByteLength;
            }
        }

        public int InputReportByteLength
        {
            get
            {
                return caps.InputReportByteLength;
            }
        }

        public UInt16 UsageId
        {
            get
            {
                return caps.Usage;
            }
        }

        public UInt16 UsagePage
        {
            get
            {
                return caps.UsagePage;
            }
        }
        /// <summary>
        /// Backing delegate for InputReportReceived. A handler added to this field directly does
        /// not start the read loop; only the event's add accessor does.
        /// </summary>
        public event TypedEventHandler<HidDevice, byte[]> _inputReportReceived;

        uint access;
        uint eventAccess;
        /// <summary>
        /// Signalled by OpenThread when it finishes, whether it succeeded or not.
        /// </summary>
        AutoResetEvent autoEvent;

        /// <summary>
        /// Runs on its own thread. Open returns null for a failed handle, so the
        /// NotSupportedException is thrown only when both opens fail. It is caught and reported,
        /// and inited stays false. Device info comes from hDev when usable, otherwise from
        /// hDevEvent. ev.Set is reached on every path because the catch does not rethrow.
        /// </summary>
        void OpenThread(object state)
        {

            AutoResetEvent ev = (AutoResetEvent)state;
            try
            {
                hDev = Open(devicePath, access);
                hDevEvent = Open(devicePath, eventAccess);
                if (hDev == null && hDevEvent == null) throw new NotSupportedException();

                if (hDev != null && !hDev.IsInvalid)
                {
                    GetDeviceInfo(hDev);
                }
                else if (hDevEvent != null && !hDevEvent.IsInvalid)
                {
                    GetDeviceInfo(hDevEvent);
                }
                inited = true;
            }
            catch (Exception ex)
            {
                AnalyticsCenter.ReportException("Failed to open Hid device", ex);
            }
            ev.Set();
        }

        /// <summary>
        /// Waits at most 2000 ms for OpenThread. If inited is still false by then, because the open
        /// failed or took longer, the constructor throws and no object is returned.
        /// </summary>
        public HidDevice(string path, uint access = Win32API.GENERIC_READ | Win32API.GENERIC_WRITE, uint eventAccess = Win32API.GENERIC_READ)
        {
            this.access = access;
            this.eventAccess = eventAccess;
            this.devicePath = path;

            inited = false;

            autoEvent = new AutoResetEvent(false);
            Thread t = new Thread(OpenThread);
            t.Start(autoEvent);
            autoEvent.WaitOne(2000);
            if (!inited)
            {
                throw new Exception("Failed to open Hid device " + path);
            }

        }

        /// <summary>
        /// Fills Version, VendorId, ProductId and caps. Those IDs keep their defaults if
        /// HidD_GetAttributes fails. The preparsed data is needed only to read caps and is freed
        /// straight after, so no native pointer outlives this call.
        /// </summary>
        void GetDeviceInfo(SafeFileHandle hDevice)
        {
            IntPtr pPayload = IntPtr.Zero;

            Win32API.HIDD_ATTRIBUTES attributes = new Win32API.HIDD_ATTRIBUTES();

            // HidD_GetAttributes expects Size set to the structure size before the call.
            attributes.Size = (uint)Marshal.SizeOf(attributes);
            if (Win32API.HidD_GetAttributes(hDevice, ref attributes))
            {
                Version = attributes.VersionNumber;
                VendorId = attributes.VendorID;
                ProductId = attributes.ProductID;
            }

            Win32API.HidD_GetPreparsedData(hDevice, ref pPayload);

            Win32API.HidP_GetCaps(pPayload, ref caps);
            Win32API.HidD_FreePreparsedData(pPayload);
        }

        /// <summary>
        /// Opens the existing device with read and write sharing, so the two handles and other
        /// processes can hold it at once. An invalid handle is disposed and null is returned
        /// instead.
        /// </summary>
        SafeFileHandle Open(string devicePath, uint access)
        {
            SafeFileHandle handle = null;
            handle = Win32API.CreateFile(devicePath, access, Win32API.FILE_SHARE_READ | Win32API.FILE_SHARE_WRITE, IntPtr.Zero, Win32API.OPEN_EXISTING, 0, IntPtr.Zero);
            if (handle.IsInvalid)
            {
                handle.Dispose();
                return null;
            }
            return handle;
        }

        public byte[] GetInputReport()
        {
            return GetInputReport(0);
        }

        /// <summary>
        /// Byte 0 carries the report ID, as HID reports do; 0 is used by GetInputReport() for
        /// devices without report IDs. Throws NotSupportedException when the device refuses the
        /// request.
        /// </summary>
        public byte[] GetInputReport(byte reportId)
        {
            var buffer = new byte[caps.InputReportByteLength];
            buffer[0] = reportId;

            if (!Win32API.HidD_GetInputReport(hDev, buffer, buffer.Length))
            {
                if (debug) Console.WriteLine("Failed to get input report");
                throw new NotSupportedException();
            }
            return buffer;
        }

        /// <summary>
        /// Creates fsRead on hDev on first use and reuses it until Close disposes it. The report ID
        /// is written to byte 0 before the blocking Read, and the whole buffer is returned.
        /// </summary>
        public byte[] ReadInputReport(byte reportId, int timeout)
        {
            if (this.fsRead == null)
            {
                this.fsRead = new FileStream(this.hDev, FileAccess.Read, caps.OutputReportByteLength, false);
            }
            var buffer = new byte[caps.InputReportByteLength];
            buffer[0] = reportId;
            this.fsRead.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        public byte[] GetFeatureReport()
        {
            return GetFeatureReport(0);
        }

        public byte[] GetFeatureReport(byte reportId)
        {
            return GetFeatureReport(new byte[] { reportId });
        }

        /// <summary>
        /// Copies the caller's prefix into a buffer of FeatureReportByteLength, truncating longer
        /// input. For example, {5} with a length of 65 sends report ID 5 followed by 64 zero bytes.
        /// Throws on failure.
        /// </summary>
        public byte[] GetFeatureReport(byte[] reportBuffer)
        {
            var buffer = new byte[caps.FeatureReportByteLength];
            Array.Copy(reportBuffer, buffer, Math.Min(reportBuffer.Length, buffer.Length));

            if (!Win32API.HidD_GetFeature(hDev, buffer, buffer.Length))
            {
                if (debug) Console.WriteLine("Failed to get feature report");
                throw new Exception();
            }
            return buffer;
        }

        public byte[] CreateOutputReportBuffer()
        {
            return new byte[caps.OutputReportByteLength];
        }

        public byte[] CreateFeatureReportBuffer()
        {
            return new byte[caps.FeatureReportByteLength];
        }



        /// <summary>
        /// After one stream write fails and HidD_SetOutputReport succeeds, this stays true, and
        /// later calls skip the stream.
        /// </summary>
        bool use_hidd_setoutput = false;
        /// <summary>
        /// Pads or truncates buffer to OutputReportByteLength; 10 bytes with a length of 65 gain 55
        /// zero bytes. Writes through a lazily created stream on hDev. If the write throws,
        /// HidD_SetOutputReport is tried once and, if it works, becomes the path from then on;
        /// otherwise the exception is rethrown. The stream path returns true or throws.
        /// </summary>
        public bool SetOutputReport(byte[] buffer)
        {
            var outBuffer = buffer;
            if (buffer.Length != caps.OutputReportByteLength)
            {
                outBuffer = new byte[caps.OutputReportByteLength];
                Array.Copy(buffer, outBuffer, Math.Min(buffer.Length, outBuffer.Length));
            }

            if (use_hidd_setoutput == true)
            {
                return Win32API.HidD_SetOutputReport(hDev, outBuffer, outBuffer.Length);
            }
            if (fsWrite == null)
            {
                fsWrite = new FileStream(hDev, FileAccess.Write, caps.OutputReportByteLength, false);

            }
            try
            {
                fsWrite.Write(outBuffer, 0, outBuffer.Length);
            }
            catch (Exception er)
            {
                if (Win32API.HidD_SetOutputReport(hDev, outBuffer, outBuffer.Length) == true)
                {
                    use_hidd_setoutput = true;
                    return true;
                }
                if (debug) Console.WriteLine(er);
                throw er;
            }
            return true;
        }

        /// <summary>
        /// Sized like SetOutputReport. Returns the HidD_SetFeature result and prints the last Win32
        /// error when it is false.
        /// </summary>
        public bool SetFeatureReport(byte[] buffer)
        {
            var outBuffer = buffer;
            if (buffer.Length != caps.FeatureReportByteLength)
            {
                outBuffer = new byte[caps.FeatureReportByteLength];
                Array.Copy(buffer, outBuffer, Math.Min(buffer.Length, outBuffer.Length));
            }

            var ret = Win32API.HidD_SetFeature(hDev, outBuffer, outBuffer.Length);
            if (!ret)
            {
                Console.WriteLine($"Failed to HidD_SetFeature error code: {Marshal.GetLastWin32Error()}");
            }
            return ret;
        }

        /// <summary>
        /// Each disposal is in its own try so a failure cannot skip the rest. Fields are then
        /// nulled, so IsValid turns false and a second Close finds nothing to dispose.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                try
                {
                    hDev?.Dispose();
                }
                catch (Exception) { }
                try
                {
                    hDevEvent?.Dispose();
                }
                catch (Exception) { }
                try
                {
                    fsEvent?.Dispose();
                }
                catch (Exception) { }
                try
                {
                    fsWrite?.Dispose();
                    fsRead?.Dispose();
                }
                catch (Exception) { }
                fsEvent = null;
                fsRead = null;
                fsWrite = null;
                hDev = null;
                hDevEvent = null;
            }
        }

        /// <summary>
        /// Only the disposing path does work, and Dispose() always passes true.
        /// </summary>
        void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Completion callback of the event stream's BeginRead. Each handler call gets a fresh copy
        /// of inputReport, so the next read cannot overwrite data a handler still holds. Handler
        /// exceptions are printed and do not stop the loop. The next read is queued only while
        /// fsEvent is open. Any other exception, such as one from a stream disposed by the remove
        /// accessor, ends the loop without a report.
        /// </summary>
        private void OnInputReportReceived(IAsyncResult result)
        {
            try
            {
                fsEvent?.EndRead(result);

                if (this._inputReportReceived != null)
                {

                    var buffer = new byte[inputReport.Length];
                    Array.Copy(inputReport, buffer, buffer.Length);
                    if (debug) Console.WriteLine($"Got input report {buffer.Length}, fire event");
                    try
                    {
                        this._inputReportReceived?.Invoke(this, buffer);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    if (debug) Console.WriteLine("event fired!");
                }

                if (asyncReading && fsEvent != null && fsEvent.CanRead)
                {
                    fsEvent?.BeginRead(inputReport, 0, inputReport.Length, this.OnInputReportReceived, inputReport);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The first subscriber, found when the delegate is still null, allocates inputReport,
        /// opens fsEvent on hDevEvent and queues the first read; later subscribers are only added.
        /// Removing the last one disposes fsEvent and nulls it, which stops the callback from
        /// queuing again.
        /// </summary>
        public event TypedEventHandler<HidDevice, byte[]> InputReportReceived
        {
            add
            {
                if (this._inputReportReceived == null)
                {
                    this.asyncReading = true;
                    this.inputReport = new byte[caps.InputReportByteLength];
                    this.fsEvent = new FileStream(this.hDevEvent, FileAccess.Read, this.caps.InputReportByteLength, false);
                    this.fsEvent.BeginRead(inputReport, 0, inputReport.Length, this.OnInputReportReceived, this.inputReport);

                }
                this._inputReportReceived += value;
            }
            remove
            {
                this._inputReportReceived -= value;
                if (this._inputReportReceived == null)
                {
                    try
                    {
                        this.fsEvent?.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex);
                    }
                    this.fsEvent = null;
                    this.asyncReading = true;
                }
            }
        }

        bool disposed = false;

        /// <summary>
        /// Builds a SetupAPI list for classGuid and walks member indices from 0. For each device
        /// whose interface path matches pattern, it optionally reads each requested registry
        /// property into properties, then adds the path. The list handle is destroyed before
        /// returning.
        /// </summary>
        public static List<string> FindDevice(string pattern, ref Guid classGuid, DiGetClassFlags flags, List<DevicePropertyKey> properties = null)
        {
            var devlst = new List<string>();
            IntPtr h = SetupDiGetClassDevs(ref classGuid, null, (IntPtr)0, flags);
            string result = null;

            uint memberIndex = 0;
            string pretty_path = null;
            while (true)
            {
                DeviceInfoData devInfo = new DeviceInfoData();

                devInfo.cbSize = Marshal.SizeOf(devInfo);
                if (!SetupDiEnumDeviceInfo(h, memberIndex, ref devInfo))
                {
                    var err = Marshal.GetLastWin32Error();
                    // Both branches break, so any enumeration failure ends the walk, including
                    // ERROR_NO_MORE_ITEMS after the last device.
                    if (err == ERROR_NO_MORE_ITEMS || err != 1008)
                    {
                        break;
                    }
                    else
                    {
                        break;
                    }
                }

                DeviceInterfaceData ds = new DeviceInterfaceData(); //■ SP_device_interface_data
                ds.cbSize = Marshal.SizeOf(ds);
                // The interface is looked up with the same memberIndex as the device info, so each
                // index yields at most one path.
                if (SetupDiEnumDeviceInterfaces(h, 0, ref classGuid, memberIndex, out ds))
                {
                    uint requiredSize = 0;
                    // The first call has no buffer and only reports requiredSize for the second
                    // call.
                    SetupDiGetDeviceInterfaceDetail(h, ref ds, IntPtr.Zero, 0, out requiredSize, IntPtr.Zero);
                    DeviceInterfaceDetailData devData = new DeviceInterfaceDetailData();
                    // cbSize must be the fixed size SetupAPI expects for the detail structure: 8
                    // in a 64-bit process, and 4 plus one character otherwise.
                    if (Marshal.SizeOf(IntPtr.Zero) == 8)
                    {
                        devData.cbSize = 8;
                    }
                    else
                    {
                        devData.cbSize = 4 + Marshal.SystemDefaultCharSize;
                    }
                    if (SetupDiGetDeviceInterfaceDetail(h, ref ds, ref devData, requiredSize, out requiredSize, IntPtr.Zero))
                    {
                        pretty_path = Utils.GetUniversalString(devData.DevicePath);

                        if (Utils.IsCultureInvariantMatch(pretty_path, pattern))
                        {
                            if (properties != null)
                            {
                                // One 1024-byte buffer is reused for every property. The size each
                                // read reports is passed to AddValue as the length to copy.
                                var pBuffer = Marshal.AllocHGlobal(1024);
                                foreach (var p in properties)
                                {
                                    int requiredBufferSize = 0;
                                    RegistryDataType propertyRegDataType = 0;
                                    SetupDiGetDeviceRegistryProperty(h, ref devInfo, p.Property, out propertyRegDataType, pBuffer, 1024, out requiredBufferSize);
                                    p.AddValue(pretty_path, pBuffer, requiredBufferSize, propertyRegDataType);
                                }
                                Marshal.FreeHGlobal(pBuffer);
                            }
                            devlst.Add(pretty_path);
                            Console.WriteLine(result);
                        }
                    }
                }
                memberIndex++;
            }

            if (h != IntPtr.Zero)
            {
                SetupDiDestroyDeviceInfoList(h);
            }
            return devlst;
        }

        /// <summary>
        /// Rescans every 500 ms until a path is found or the timeout passes. With 2000 ms and no
        /// device, the first scan is followed by about four or five rescans, not counting scan
        /// time. A zero timeout gives the single initial scan.
        /// </summary>
        public static List<string> WaitAndGetHidDevicePathes(int defaultResponseTimeout, params string[] patterns)
        {
            var endTime = DateTime.Now.AddMilliseconds(defaultResponseTimeout);

            var pathes = HidDevice.FindHidDevice(patterns);
            if (pathes.Count == 0)
            {
                while (pathes.Count == 0 && endTime >= DateTime.Now)
                {
                    Thread.Sleep(500);
                    pathes = HidDevice.FindHidDevice(patterns);
                }
            }
            return pathes;
        }

        /// <summary>
        /// Patterns are tried in order, and the first one that matches any HID interface wins;
        /// later patterns are not scanned. With no patterns the result is empty.
        /// </summary>
        public static List<string> FindHidDevice(params string[] patterns)
        {
            Guid hidGUID = Guid.Empty;
            HidD_GetHidGuid(out hidGUID);

            List<string> pathes = new List<string>();
            foreach (var pattern in patterns)
            {
                pathes = HidDevice.FindDevice(pattern, ref hidGUID, DiGetClassFlags.DIGCF_PRESENT | DiGetClassFlags.DIGCF_DEVICEINTERFACE);
                if (pathes.Count > 0)
                {
                    return pathes;
                }
            }
            return pathes;
        }

        /// <summary>
        /// The event handle always gets read access. If opening fails within 2 s, the constructor's
        /// exception reaches the caller before IsValid is checked; otherwise the device is returned
        /// when IsValid, or disposed and null is returned.
        /// </summary>
        public static HidDevice FromId(String deviceId, uint access = Win32API.GENERIC_READ | Win32API.GENERIC_WRITE)
        {
            var dev = new HidDevice(deviceId, access, Win32API.GENERIC_READ);
            if (dev.IsValid)
                return dev;
            dev.Dispose();
            dev = null;
            return dev;
        }

    }
}
