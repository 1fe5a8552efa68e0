#nullable enable
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace LordaLin.Imms.Wpf.Utilities;

/// <summary>
/// The state of the Windows essentials: the shared instance, the service bindings, and the fields
/// and properties of the implementations.
/// </summary>
public sealed partial class Win32EssentialsProvider
{
    public static Win32EssentialsProvider Default { get; }

    /// <summary>Every essential service by the interface it is asked for.</summary>
    public IReadOnlyDictionary<Type, object> Bindings { get; }

    public T Get<T>() =>
        Bindings.TryGetValue(typeof(T), out var service)
            ? (T)service
            : throw new NotSupportedException($"{typeof(T).Name} is not supported on Windows.");

    private sealed partial class AppInfoImpl
    {
        public string PackageName { get; }

        public string Name { get; }

        public string? VersionString { get; }

        public Version? Version { get; }

        public string? BuildString { get; }
    }

    private sealed partial class ConnectivityImpl
    {
        private readonly IMainThread mainThread;
        private int active;
        private NetworkAccess networkAccess = NetworkAccess.Unknown;
        private ConnectionProfile[] connectionProfiles = Array.Empty<ConnectionProfile>();
    }

    private sealed partial class FileSystemImpl
    {
        private readonly IAppInfo appInfo;
    }

    private sealed partial class PreferencesImpl
    {
        private readonly object locker = new();
        private readonly string filePath;

        /// <summary>The preferences by section (shared name) and key, as read from and saved to filePath.</summary>
        private readonly Dictionary<string, IDictionary<string, object>> data = new();

        /// <summary>When data was last read from or written to filePath; MinValue before the first read.</summary>
        private DateTime updated = DateTime.MinValue;
    }

    private sealed partial class VersionTrackingImpl
    {
        private const string VersionsKey = "VersionTracking.Versions";
        private const string BuildsKey = "VersionTracking.Builds";

        private readonly IAppInfo appInfo;
        private readonly IPreferences preferences;
        private readonly string sharedName;
        private readonly Dictionary<string, IList<string>> versionTrail;

        public bool IsFirstLaunchEver { get; }

        public bool IsFirstLaunchForCurrentVersion { get; }

        public bool IsFirstLaunchForCurrentBuild { get; }
    }

    private sealed partial class SecureStorageImpl
    {
        private readonly IPreferences preferences;
        private readonly string sharedName;
    }
}
