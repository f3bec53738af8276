// Stand-in for the Windows Runtime namespaces Windows.ApplicationModel (the package identity and
// the start-with-Windows task) and Windows.ApplicationModel.Resources.Core (string resources).
//
// Setting: VALRIREX_PACKAGE_FAMILY_NAME, the package family name (default "ValriRex_local"). The
// version is the entry assembly's, the installed location the program's own folder.
// A startup task keeps its state in the file "StartupTask.<task id>" in the local folder (see
// Windows.Storage.ApplicationData), holding a StartupTaskState name; no file means Disabled.
using global::System;
using global::System.Collections.Generic;
using global::System.IO;
using global::System.Reflection;
using global::System.Threading.Tasks;
using global::System.Xml.Linq;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel
{
    public sealed class Package
    {
        private Package()
        {
        }

        public static Package Current { get; } = new Package();

        public PackageId Id { get; } = new PackageId();

        public StorageFolder InstalledLocation { get; } = new StorageFolder(AppDomain.CurrentDomain.BaseDirectory);
    }

    public sealed class PackageId
    {
        internal PackageId()
        {
            var version = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;
            Version = new PackageVersion
            {
                Major = (ushort)Math.Max(0, version.Major),
                Minor = (ushort)Math.Max(0, version.Minor),
                Build = (ushort)Math.Max(0, version.Build),
                Revision = (ushort)Math.Max(0, version.Revision),
            };
        }

        public string FamilyName { get; } = Environment.GetEnvironmentVariable("VALRIREX_PACKAGE_FAMILY_NAME") ?? "ValriRex_local";

        public PackageVersion Version { get; }
    }

    public struct PackageVersion
    {
        public ushort Major;
        public ushort Minor;
        public ushort Build;
        public ushort Revision;
    }

    public enum StartupTaskState
    {
        Disabled,
        DisabledByUser,
        Enabled
    }

    public sealed class StartupTask
    {
        private readonly string file;

        private StartupTask(string taskId)
        {
            file = Path.Combine(ApplicationData.Current.LocalFolder.Path, "StartupTask." + taskId);
        }

        public static IAsyncOperation<StartupTask> GetAsync(string taskId)
            => Task.FromResult(new StartupTask(taskId)).AsAsyncOperation();

        public StartupTaskState State
            => File.Exists(file) && Enum.TryParse(File.ReadAllText(file).Trim(), out StartupTaskState state) ? state : StartupTaskState.Disabled;

        /// <summary>
        /// Only an enabled task becomes disabled.
        /// </summary>
        public void Disable()
        {
            if (State == StartupTaskState.Enabled)
                File.WriteAllText(file, StartupTaskState.Disabled.ToString());
        }

        /// <summary>
        /// A task the user disabled stays disabled, as in Windows.
        /// </summary>
        public IAsyncOperation<StartupTaskState> RequestEnableAsync()
        {
            if (State == StartupTaskState.Disabled)
                File.WriteAllText(file, StartupTaskState.Enabled.ToString());
            return Task.FromResult(State).AsAsyncOperation();
        }
    }
}

namespace Windows.ApplicationModel.Resources.Core
{
    public sealed class ResourceManager
    {
        public static ResourceManager Current { get; } = new ResourceManager();

        public ResourceMap MainResourceMap { get; } = new ResourceMap(new Dictionary<string, string>());
    }

    public sealed class ResourceMap
    {
        private readonly Dictionary<string, string> values;

        internal ResourceMap(Dictionary<string, string> values)
        {
            this.values = values;
        }

        /// <summary>
        /// Reads the subtree's .resw file at each call; without the file it holds nothing.
        /// </summary>
        public ResourceMap GetSubtree(string reference)
        {
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Strings", reference + ".resw");
            var values = new Dictionary<string, string>();
            if (File.Exists(file))
            {
                foreach (var data in XDocument.Load(file).Root.Elements("data"))
                    values[(string)data.Attribute("name")] = (string)data.Element("value");
            }
            return new ResourceMap(values);
        }

        /// <summary>
        /// A key not in the map has no candidate (null).
        /// </summary>
        public ResourceCandidate GetValue(string resource, ResourceContext context)
            => values.TryGetValue(resource, out var value) ? new ResourceCandidate(value) : null;
    }

    public sealed class ResourceContext
    {
        private ResourceContext()
        {
        }

        public static ResourceContext GetForViewIndependentUse() => new ResourceContext();

        public IDictionary<string, string> QualifierValues { get; } = new Dictionary<string, string>();
    }

    public sealed class ResourceCandidate
    {
        internal ResourceCandidate(string value)
        {
            ValueAsString = value;
        }

        public string ValueAsString { get; }
    }
}
