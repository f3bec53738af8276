// Stand-in for the Windows Runtime namespaces Windows.System.Threading (work on the .NET thread
// pool), Windows.System.Profile and Windows.System.UserProfile (OS version and language from .NET)
// and Windows.Networking.Connectivity (connectivity from the network interfaces).
using global::System;
using global::System.Collections.Generic;
using global::System.Globalization;
using global::System.Linq;
using global::System.Net.NetworkInformation;
using global::System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System.Threading
{
    public delegate void WorkItemHandler(IAsyncAction operation);

    public static class ThreadPool
    {
        public static IAsyncAction RunAsync(WorkItemHandler handler)
        {
            var done = new TaskCompletionSource<object>();
            var action = new TaskAsyncAction(done.Task);
            Task.Run(() =>
            {
                try
                {
                    handler(action);
                    done.SetResult(null);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return action;
        }
    }
}

namespace Windows.System.Profile
{
    public static class AnalyticsInfo
    {
        public static AnalyticsVersionInfo VersionInfo { get; } = new AnalyticsVersionInfo();
    }

    public sealed class AnalyticsVersionInfo
    {
        internal AnalyticsVersionInfo()
        {
        }

        /// <summary>
        /// The OS version as a decimal number packing four 16-bit fields, highest first.
        /// </summary>
        public string DeviceFamilyVersion
        {
            get
            {
                var v = Environment.OSVersion.Version;
                ulong Field(int n) => (ulong)Math.Min(Math.Max(n, 0), 0xFFFF);
                return (Field(v.Major) << 48 | Field(v.Minor) << 32 | Field(v.Build) << 16 | Field(v.Revision)).ToString();
            }
        }
    }
}

namespace Windows.System.UserProfile
{
    public static class GlobalizationPreferences
    {
        /// <summary>
        /// The UI culture, or en-US when that is the invariant culture.
        /// </summary>
        public static IReadOnlyList<string> Languages
            => new[] { CultureInfo.CurrentUICulture.Name.Length > 0 ? CultureInfo.CurrentUICulture.Name : "en-US" };
    }
}

namespace Windows.Networking.Connectivity
{
    public enum NetworkConnectivityLevel
    {
        LocalAccess,
        InternetAccess
    }

    public static class NetworkInformation
    {
        /// <summary>
        /// Null when no network is up.
        /// </summary>
        public static ConnectionProfile GetInternetConnectionProfile()
            => NetworkInterface.GetIsNetworkAvailable() ? new ConnectionProfile() : null;
    }

    public sealed class ConnectionProfile
    {
        internal ConnectionProfile()
        {
        }

        /// <summary>
        /// Internet access when an interface that is up, other than loopback, has a gateway.
        /// </summary>
        public NetworkConnectivityLevel GetNetworkConnectivityLevel()
            => NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up
                    && n.NetworkInterfaceType != NetworkInterfaceType.Loopback
                    && n.GetIPProperties().GatewayAddresses.Count > 0)
                ? NetworkConnectivityLevel.InternetAccess
                : NetworkConnectivityLevel.LocalAccess;
    }
}
