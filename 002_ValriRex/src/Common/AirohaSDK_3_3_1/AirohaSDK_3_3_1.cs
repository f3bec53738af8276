/*
 * Static P/Invoke bindings to the AirohaHidCoreLib.dll kept in the Airoha_SDK_3_3_1 folder, plus
 * the enums, structs and callback delegate types that cross the native boundary. Nothing is stored
 * on the managed side. Configuration calls hand their values straight to the native library, and
 * the library reports results by invoking the delegate registered through
 * registerUpdateResultCallback.
 */
using System;
using System.Runtime.InteropServices;

namespace ValriRex.Common.AirohaSDK_3_3_1
{
    public class AirohaSDK_3_3_1
    {
        /// <summary>
        /// The version folder in this relative path keeps this binding on its own copy of the
        /// library, apart from the other versions that use the same file name.
        /// </summary>
        const string _dllPath = "Airoha_SDK_3_3_1/AirohaHidCoreLib.dll";

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setConnectedDeviceType(AirohaSDK_3_3_1.AirohaDeviceType deviceType);
        
        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setBatteryLevel(int level);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int initialize(UInt16 vid, UInt16 pid);

        /// <summary>
        /// Unlike every other import here, this one is StdCall. The delegate must stay referenced
        /// by the caller while the native side may call it, because marshalling does not root it
        /// past this call.
        /// </summary>
        [DllImport(_dllPath, CallingConvention = CallingConvention.StdCall)]
        public static extern void registerUpdateResultCallback(AirohaSDK_3_3_1.SDK_ResultCallback cb);

        /// <summary>
        /// The file name is marshalled as ANSI, the DllImport default. The native side writes the
        /// struct that is returned through the out parameter.
        /// </summary>
        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getDfuBinPackageInfo(string filename, out FotaPackageInformation head);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern int getProductCategory();

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void requestDFUInfo();

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void startDataTransfer();

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void applyNewFirmware(int batteryLevel);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setTargetDevice(AirohaSDK_3_3_1.AirohaCmdRecipient target);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setDfuMode(int mode);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setDfuAgentFilepath(string path);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void setDfuPartnerFilepath(string path);

        [DllImport(_dllPath, CallingConvention = CallingConvention.Cdecl)]
        public static extern void close();

        /// <summary>
        /// Marshalled as a single byte. Members are numbered by position, LOCAL 0 through TWS 5, so
        /// inserting or moving a member shifts the values sent.
        /// </summary>
        public enum AirohaCmdRecipient : byte
        {
            LOCAL,
            REMOTE,
            LOCAL_RELAY_TO_PARTNER,
            REMOTE_RELAY_TO_PARTNER,
            DUAL,
            TWS,
        }

        /// <summary>
        /// UNKNOWN is set to -1, and the next members continue from it: HEADSET 0, EARBUDS 1,
        /// DONGLE 2.
        /// </summary>
        public enum AirohaDeviceType : int
        {
            UNKNOWN = -1,
            HEADSET,
            EARBUDS,
            DONGLE,
        }

        /// <summary>
        /// The fixed arrays of 64, 64 and 28 bytes sit inline, 156 bytes total. A SizeConst that
        /// differs from the native definition misplaces every field after it.
        /// </summary>
        public struct FotaPackageInformation
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] product_category;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 64)]
            public byte[] fw_name;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 28)]
            public byte[] version;
        }

        /// <summary>
        /// The numbering has gaps. SSP_STATUS is 5002, the update-flow IDs span 10000 to 10012, and
        /// UNKNOWN uses the maximum uint value.
        /// </summary>
        public enum MessageID : uint
        {
            NOTIFY_FROM_DEVICE = 0,
            FW_VERSION = 1,
            PROGRESS = 10000,
            NORMAL = 10001,
            QUERY_SINGLE_FOTA_INFO = 10002,
            QUERY_DUAL_FOTA_INFO = 10003,
            DEVICE_CANCEL = 10004,
            DFU_PING = 10005,
            RECONNECT = 10006,
            CONNECT = 10007,
            COMMIT = 10008,
            FOTA_STATUS = 10009,
            INTEGRITY_CHECK_SUCCESS = 10010,
            DFU_SUCCESS = 10011,
            DFU_FAIL = 10012,
            SSP_STATUS = 5002,
            UNKNOWN = 0xffffffff,
        }

        /// <summary>
        /// msgID and statusCode are declared int, unlike the uint-based MessageID and StatusCode
        /// enums, so comparisons need a cast. extra3 is a 512-byte inline buffer.
        /// </summary>
        public struct Result
        {
            public int msgID;
            public int statusCode;
            public double extra1;
            public double extra2;
            [MarshalAsAttribute(UnmanagedType.ByValArray, SizeConst = 512)]
            public byte[] extra3;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void SDK_ApiResultCallback(AirohaSDK_3_3_1.Result result);

        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void SDK_LogCallback(int log_level, string log);

        /// <summary>
        /// This is the signature registerUpdateResultCallback expects. With CharSet.Ansi, msg is
        /// converted from ANSI text to a managed string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public delegate void SDK_ResultCallback(AirohaSDK_3_3_1.StatusCode statusCode, AirohaSDK_3_3_1.MessageID msgID, string msg);

        /// <summary>
        /// Numbered by declaration order, SUCCESS 0 up to NOTIFY 9.
        /// </summary>
        public enum StatusCode : uint
        {
            SUCCESS,
            DFU_SUCCESS,
            TIMEOUT,
            CANCEL,
            FAIL,
            REBOOT,
            RECONNECT,
            CONNECT,
            DISCONNECT,
            NOTIFY,
        }
    }
}
