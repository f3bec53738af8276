/*
 * Wraps a native capture SDK for webcams and sends the captured bytes over a shared data
 * connection. The first access to Instance opens that connection, retrying until it succeeds, and
 * then initializes the SDK with two folders. StartWELDEVIK runs the SDK's blocking Start on a
 * background task and polls until the SDK reports it is ready, while the _isSDKRunning flag guards
 * against a second start and lets StopWELDEVIK act. Each block of data that the SDK delivers is
 * copied into a managed array by DataCallback and sent on. Static helpers match DirectShow or
 * Media Foundation capture devices to a symbolic link by their VID and PID.
 */
using DirectShowLib;
using MediaFoundation;
using ValriRex.Common;
using ValriRex.Common.Communication;
using ValriRex.Devices.UVC;
using ValriRex.Devices.UVC.Webcam;
using ValriRex.Model;
using PublisherStorageLib;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;

namespace ValriRex.Webcam
{
    public class WebcamHelper
    {
        private bool _isSDKRunning = false;
        /// <summary>
        /// This value is the api argument that StartWELDEVIK passes to Start.
        /// </summary>
        private const int CAP_DSHOW = 700;
        private const int CAP_MSMF = 1400;
        private const int RETRYDELAYTIME = 3000;
        private int _checkCount = 0;
        /// <summary>
        /// With RETRYDELAYTIME at 3000 ms and 7 checks, StartWELDEVIK waits about 21 s for the SDK
        /// before it gives up.
        /// </summary>
        private int _maxCheckCount = 7;

        private const String DEVICE_WC_VISION_S = "USB#VID_03F0&PID_059E";
        /// <summary>
        /// Maps a symbolic-link prefix to the device type that handles it.
        /// </summary>
        public static IReadOnlyDictionary<String, Type> SUPPORT_DEVICES = new Dictionary<String, Type>()
        {
            { DEVICE_WC_VISION_S, typeof(VisionS) }
        };
        private static WebcamHelper _webcamHelper = null;
        #region webcam
        /// <summary>
        /// This is the signature of the native callback that receives a pointer to captured data
        /// and its length in bytes.
        /// </summary>
        public delegate bool Callback(IntPtr data, int length);
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "Initialize", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool Initialize(String appDir, String storeDir);
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "Start", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool Start(
            int camID,
            int api,
            String camFriendlyName,
            String videoCapSymbolicLink,
            int width,
            int height,
            float frameRate,
            String codec,
            [MarshalAs(UnmanagedType.FunctionPtr)] Callback callback);

        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "Stop", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool Stop();
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "CommandBoolean", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CommandBoolean(CaptureAdvanceModel.CommandType type, bool isOn);
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "CommandInt", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool CommandInt(CaptureAdvanceModel.CommandType type, int val);
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "GetCurrentVideoFormat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool GetCurrentVideoFormat(ref int width, ref int hegiht, ref float frameRate, IntPtr fourcc);
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "SetCurrentVideoFormat", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool SetCurrentVideoFormat(int width, int hegiht, float frameRate, String fourcc);
        [DllImport("WELDEVIKWrapper.dll", EntryPoint = "WELDEVIKIsReady", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        static extern bool WELDEVIKIsReady();
        /// <summary>
        /// The instance is created only once, because after the field is assigned, later calls skip
        /// the connection and SDK setup. If the SDK fails to initialize, this call throws.
        /// </summary>
        public static WebcamHelper Instance
        {
            get
            {
                if (_webcamHelper == null)
                {
                    _webcamHelper = new WebcamHelper();
                    //initial connection
                    _webcamHelper.BuildConnection();
                    if (!InitializeWELDEVIK())
                    {
                        throw new Exception("InitializeWELDEVIK fail.");
                    }
                }
                return _webcamHelper;
            }
        }
        /// <summary>
        /// If the connection is not open, this loops until Open returns true, waiting 2 * 5 = 10 ms
        /// between attempts, and then calls DataHandler.Connect. It has no upper limit on retries
        /// and returns true every time it returns.
        /// </summary>
        public bool BuildConnection()
        {
            if (!ConnectionProvider.DataConnection.Connected)
            {
                while (true)
                {
                    if (ConnectionProvider.DataConnection.Open("selvitec.ngenuity.data").Result)
                    {
                        break;
                    }
                    // With a predicate that is always false, SpinUntil waits for the whole
                    // timeout, which makes this a plain 10 ms delay.
                    SpinWait.SpinUntil(() => { return false; }, (int)2 * 5);
                }
                DataHandler.Connect();
            }
            return true;
        }
        private static bool InitializeWELDEVIK()
        {
            String appDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            // The SDK gets the executable's folder and a "WELDEVIK" folder under the local folder.
            String storeDir = Path.Combine(Common.Utils.LocalFolder, "WELDEVIK");
            return Initialize(appDir, storeDir);
        }
        /// <summary>
        /// Returns false at once if the running flag is set or fourcc is not exactly four
        /// characters. Otherwise it starts capture and reports whether the SDK became ready in
        /// time. A false return after the timeout does not stop the background task.
        /// </summary>
        public bool StartWELDEVIK(
             int camID,
             String camFriendlyName,
             String videoCapSymbolicLink,
             int width,
             int height,
             float frameRate,
             char[] fourcc)
        {
            if (_isSDKRunning)
            {
                Logger.WriteLine("Process is still running.");
                return false;
            }
            if (fourcc.Length != 4)
            {
                Logger.WriteLine("StartWELDEVIK: Wrong length of fourcc.");
                return false;
            }
            // Start blocks while capture runs, so it goes on a long-running task. The flag is
            // cleared whenever Start returns, whether it succeeds or fails.
            var _ = Task.Factory.StartNew(() =>
            {
                this._isSDKRunning = true;
                if (!Start(
                    camID,
                    CAP_DSHOW,
                    camFriendlyName,
                    videoCapSymbolicLink,
                    width,
                    height,
                    frameRate,
                     new String(fourcc),
                    (System.IntPtr data, int length) => { DataCallback(data, length); return true; }))
                {
                    this._isSDKRunning = false;
                    Logger.WriteLine("WELDEVIK running loop was interupted.");
                    return;
                }
                this._isSDKRunning = false;
            }, TaskCreationOptions.LongRunning);
            _checkCount = 0;
            // A check that fails waits RETRYDELAYTIME and then counts. On the seventh failed check
            // the method returns false without checking readiness again.
            while (!WELDEVIKIsReady())
            {
                _checkCount++;
                SpinWait.SpinUntil(() => { return false; }, RETRYDELAYTIME);
                if (_checkCount >= _maxCheckCount)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Returns false without calling the SDK when nothing is running. The flag is cleared only
        /// when Stop succeeds.
        /// </summary>
        public bool StopWELDEVIK()
        {
            if (!_isSDKRunning)
            {
                return false;
            }
            if (!Stop())
            {
                return false;
            }
            _isSDKRunning = false;
            return true;
        }
        /// <summary>
        /// The native buffer is copied into a new managed array, so Send receives data that the SDK
        /// does not own. A length of zero sends an empty array.
        /// </summary>
        protected bool DataCallback(IntPtr data, int length)
        {
            byte[] dataCopy = new byte[length];
            Marshal.Copy(data, dataCopy, 0, length);
            ConnectionProvider.DataConnection.Send(dataCopy);
            return true;
        }

        /// <summary>
        /// Passes the command straight to the SDK and returns its result.
        /// </summary>
        public bool SetBoolean(CaptureAdvanceModel.CommandType type, bool isOn)
        {
            return CommandBoolean(type, isOn);
        }

        public bool SetInt(CaptureAdvanceModel.CommandType type, int val)
        {
            return CommandInt(type, val);
        }
        /// <summary>
        /// Rejects a format whose width, height or frame rate is zero before it calls the SDK.
        /// </summary>
        public bool SetCurrentVideoFormat(Devices.UVC.WebcamModel.VideoFormat videoFormat)
        {
            if (videoFormat.Width == 0 || videoFormat.Height == 0 || videoFormat.FrameRate == 0)
            {
                return false;
            }
            // The codec GUID is turned into four characters. If any of them is a zero character,
            // the format is rejected rather than sent as a short FOURCC.
            char[] fourccChars = Devices.UVC.Utils.GuidToFourcc(videoFormat.Codec);
            for (int i = 0; i < fourccChars.Length; i++)
            {
                if (fourccChars[i] == 0)
                {
                    return false;
                }
            }
            if (!SetCurrentVideoFormat(videoFormat.Width, videoFormat.Height, videoFormat.FrameRate, new String(fourccChars)))
            {
                return false;
            }
            return true;
        }
        public Devices.UVC.WebcamModel.VideoFormat GetCurrentVideoFormat()
        {
            int width = 0;
            int height = 0;
            float frameRate = 0;
            // Allocates a native ANSI buffer from four NUL characters plus a terminator, so the
            // SDK can write the FOURCC into it. The buffer is freed on both the failure path and
            // the success path.
            IntPtr intFourcc = Marshal.StringToHGlobalAnsi(new String(new char[4]));
            if (!GetCurrentVideoFormat(ref width, ref height, ref frameRate, intFourcc))
            {
                Marshal.FreeHGlobal(intFourcc);
                return null;
            }
            String strFourcc = Marshal.PtrToStringAnsi(intFourcc);
            Marshal.FreeHGlobal(intFourcc);
            Guid codec = Devices.UVC.Utils.FourccToGuid(strFourcc);
            // A zero field or a codec that maps to Guid.Empty is treated the same as a failed
            // call, and null is returned.
            if (width == 0 || height == 0 || frameRate == 0 || codec == Guid.Empty)
            {
                return null;
            }
            return new Devices.UVC.WebcamModel.VideoFormat(width, height, frameRate, codec);
        }
        /// <summary>
        /// Gets the VID and PID from the target link and builds "\\?\USB#VID_xxxx&amp;PID_xxxx"
        /// with four hex digits each. For example, VID 0x1234 and PID 0xAB give
        /// "\\?\USB#VID_1234&amp;PID_00AB" after upper-casing. The first DirectShow video input
        /// whose upper-cased path contains that string is matched, and its path is returned in the
        /// original case. Returns null when no device matches.
        /// </summary>
        public static String GetDevicePathDS(String targetSymbolicLink)
        {
            var devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            for (int i = 0; i < devices.Length; i++)
            {
                String devicePath = devices[i].DevicePath.ToUpperInvariant();
                Common.Utils.ParseVIDPID(targetSymbolicLink, out ushort vid, out ushort pid);
                if (devicePath.Contains(String.Format(@"\\?\USB#VID_{0:x4}&PID_{1:x4}", vid, pid).ToUpperInvariant()))
                {
                    return devices[i].DevicePath;
                }
            }
            return null;
        }
        /// <summary>
        /// Uses the same VID/PID match as GetDevicePathDS, but returns the device's position in the
        /// DirectShow enumeration, or -1 when none matches.
        /// </summary>
        public static int GetCamIDDS(String targetSymbolicLink)
        {
            var devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            for (int i = 0; i < devices.Length; i++)
            {
                String devicePath = devices[i].DevicePath.ToUpperInvariant();
                Common.Utils.ParseVIDPID(targetSymbolicLink, out ushort vid, out ushort pid);
                if (devicePath.Contains(String.Format(@"\\?\USB#VID_{0:x4}&PID_{1:x4}", vid, pid).ToUpperInvariant()))
                {
                    return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Enumerates Media Foundation video capture sources and returns the index of the first
        /// whose symbolic link matches the VID/PID pattern. Returns -1 when no source matches or
        /// when any HRESULT check fails.
        /// </summary>
        public static int GetCamIDMF(String targetSymbolicLink)
        {
            IMFAttributes mFAttributes;
            IMFActivate[] mFActivates;
            int cam_cnt = 0;
            if (!Devices.UVC.Utils.CheckHResult(MFExtern.MFCreateAttributes(out mFAttributes, 1), "MFCreateAttributes error")) return -1;
            // Limits the enumeration to video capture sources.
            if (!Devices.UVC.Utils.CheckHResult(mFAttributes.SetGUID(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE, CLSID.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_GUID), "mFAttributes.SetGUID")) return -1;
            if (!Devices.UVC.Utils.CheckHResult(MFExtern.MFEnumDeviceSources(mFAttributes, out mFActivates, out cam_cnt), "MFEnumDeviceSources")) return -1;
            for (int i = 0; i < cam_cnt; i++)
            {
                string devicePath;
                // A failure to read any device's symbolic link ends the search with -1, even if a
                // later device would have matched.
                if (!Devices.UVC.Utils.CheckHResult(mFActivates[i].GetAllocatedString(MFAttributesClsid.MF_DEVSOURCE_ATTRIBUTE_SOURCE_TYPE_VIDCAP_SYMBOLIC_LINK, out devicePath, out int lenght), "mFActivates[i].GetAllocatedString"))
                {
                    return -1;
                }
                devicePath = devicePath.ToUpperInvariant();
                Common.Utils.ParseVIDPID(targetSymbolicLink, out ushort vid, out ushort pid);
                if (devicePath.Contains(String.Format(@"\\?\USB#VID_{0:x4}&PID_{1:x4}", vid, pid).ToUpperInvariant()))
                {
                    return i;
                }
            }
            return -1;
        }
        #endregion
    }
}
