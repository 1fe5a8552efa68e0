/*
 * Supplies desktop implementations of the cross-platform essentials interfaces and exposes them
 * through one process-wide instance whose Bindings map each interface type to its implementation.
 * The private constructor builds every implementation once and passes shared instances into each
 * other. A single app-info object feeds the file system, preferences, secure storage and version
 * tracking, and one preferences store backs both secure storage and version tracking. Preferences
 * persist as a JSON file under the app data folder, which is reloaded when the file changes and
 * rewritten on every change. Features the desktop cannot serve either throw
 * FeatureNotSupportedException or report a fixed neutral answer, while launcher-style features
 * hand a URI to the shell and log failures instead of throwing.
 */
#nullable enable
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace LordaLin.Imms.Wpf.Utilities;

//
// https://github.com/microsoft/maui/tree/main/src/Essentials
//
public sealed partial class Win32EssentialsProvider
    : IMauiEssentialsProvider
{
    /// <summary>
    /// Builds each implementation in dependency order. Version tracking reads and may write
    /// preferences inside its own constructor, so app info, the file system and the preferences
    /// store must exist before it is created.
    /// </summary>
    private Win32EssentialsProvider()
    {
        var appInfo = new AppInfoImpl();
        var deviceInfo = new DeviceInfoImpl();
        var filePicker = new FilePickerImpl();
        var fileSystem = new FileSystemImpl(appInfo);
        var preferences = new PreferencesImpl(appInfo, fileSystem);
        var secureStorage = new SecureStorageImpl(appInfo, preferences);
        var mainThread = new MainThreadImpl();
        var connectivity = new ConnectivityImpl(mainThread);
        var versionTracking = new VersionTrackingImpl(appInfo, preferences);
        var share = new ShareImpl();
        var browser = new BrowserImpl();
        var email = new EmailImpl();
        var map = new MapImpl();
        var permissions = new PermissionsImpl();
        var clipboard = new ClipboardImpl();
        var geolocation = new WinGeolocationImpl();

        // The builder's Add throws on a duplicate key, so each interface type may be registered
        // only once. The frozen dictionary produced by ToImmutable cannot be altered after
        // construction.
        var builder = ImmutableDictionary.CreateBuilder<Type, object>();
        builder.Add(typeof(IAppInfo), appInfo);
        builder.Add(typeof(Microsoft.Maui.ApplicationModel.IBrowser), browser);
        builder.Add(typeof(IClipboard), clipboard);
        builder.Add(typeof(IConnectivity), connectivity);
        builder.Add(typeof(IDeviceInfo), deviceInfo);
        builder.Add(typeof(IEmail), email);
        builder.Add(typeof(IFilePicker), filePicker);
        builder.Add(typeof(IFileSystem), fileSystem);
        builder.Add(typeof(IMainThread), mainThread);
        builder.Add(typeof(IMap), map);
        builder.Add(typeof(IPermissions), permissions);
        builder.Add(typeof(IPreferences), preferences);
        builder.Add(typeof(ISecureStorage), secureStorage);
        builder.Add(typeof(IShare), share);
        builder.Add(typeof(IVersionTracking), versionTracking);
        builder.Add(typeof(IGeolocation), geolocation);
        Bindings = builder.ToImmutable();
    }

    /// <summary>
    /// Runs on the first use of the type and creates the single instance. That first access
    /// therefore also loads the version history from disk and may write it back.
    /// </summary>
    static Win32EssentialsProvider()
    {
        Default = new Win32EssentialsProvider();
    }

    private sealed partial class AppInfoImpl
    : IAppInfo
    {
        /// <summary>
        /// Reads the app's identity once from the entry assembly. If there is no entry assembly,
        /// PackageName becomes empty, Name falls back to PackageName, and both version strings stay
        /// null.
        /// </summary>
        public AppInfoImpl()
        {
            var assembly = System.Reflection.Assembly.GetEntryAssembly();

            // PackageName also names the app data folder and the preferences file, so changing the
            // assembly title changes where settings are stored.
            PackageName = assembly?.GetCustomAttribute<System.Reflection.AssemblyTitleAttribute>()?.Title ?? string.Empty;
            Name = assembly?.GetCustomAttribute<System.Reflection.AssemblyProductAttribute>()?.Product ?? PackageName;
            Version = assembly?.GetName()?.Version;
            VersionString = Version?.ToString();
            BuildString = VersionString;
        }

        public AppTheme RequestedTheme
        {
            get
            {
                // The key is opened on every read rather than cached, so a theme switch in system
                // settings shows up on the next access. The using declaration releases the key
                // handle.
                using var key = Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");

                // Only an integer value is mapped: 0 gives Dark and 1 gives Light. A missing key,
                // a missing value, another type or any other number yields Unspecified.
                return key?.GetValue("AppsUseLightTheme") is int v
                       ? v switch
                       {
                           0 => AppTheme.Dark,
                           1 => AppTheme.Light,
                           _ => AppTheme.Unspecified,
                       }
                       : AppTheme.Unspecified;
            }
        }

        /// <inheritdoc />
        public AppPackagingModel PackagingModel { get; } = AppPackagingModel.Packaged; // Default to MSIX even if we are really unpackaged

        /// <inheritdoc />
        public LayoutDirection RequestedLayoutDirection { get; } = LayoutDirection.LeftToRight; // We'll default to this for now

        /// <inheritdoc />
        public void ShowSettingsUI()
        {
            // The shell resolves the settings URI scheme. Any launch failure is passed to the
            // ignored-exception handler, and the call returns normally.
            try
            {
                Process.Start(new ProcessStartInfo { FileName = "ms-settings:", UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
            }
        }
    }

    private sealed partial class ConnectivityImpl
        : IConnectivity
    {
        /// <summary>
        /// Private backing event for the explicit interface accessors below. Routing handlers
        /// through it lets the class watch the system only while at least one handler is attached.
        /// </summary>
        private event EventHandler<ConnectivityChangedEventArgs>? ConnectivityChanged;

        event EventHandler<ConnectivityChangedEventArgs>? IConnectivity.ConnectivityChanged
        {
            add
            {
                ConnectivityChanged += value;

                // Atomically swaps the active flag from 0 to 1. Only the caller that wins this
                // swap takes the snapshot and hooks the system event, so repeated subscriptions
                // hook it just once.
                if (Interlocked.CompareExchange(ref active, 1, 0) != 0)
                {
                    return;
                }

                // Snapshots the current state so the first change notification has something to
                // compare against. ToArray is needed because ConnectionProfiles is a lazy query
                // that re-reads the interfaces on each enumeration.
                networkAccess = NetworkAccess;
                connectionProfiles = ConnectionProfiles.ToArray();

                NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
            }

            remove
            {
                ConnectivityChanged -= value;

                // Unhooks only when the last handler is gone and the flag can be swapped from 1
                // back to 0. It then resets the snapshot so that a later subscriber starts fresh.
                if (ConnectivityChanged is not null
                    || Interlocked.CompareExchange(ref active, 0, 1) != 1)
                {
                    return;
                }

                NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
                networkAccess = NetworkAccess.Unknown;
                connectionProfiles = Array.Empty<ConnectionProfile>();
            }
        }

        public ConnectivityImpl(IMainThread mainThread)
        {
            // This helper is used to raise ConnectivityChanged on the UI thread.
            this.mainThread = mainThread ?? throw new ArgumentNullException(nameof(mainThread));
        }

        /// <summary>
        /// Runs on a system thread and rebuilds the current state. Nothing is raised when both the
        /// access level and the ordered profile list match the snapshot, e.g. an availability flip
        /// that leaves the same interfaces up.
        /// </summary>
        private void OnNetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            var args = new ConnectivityChangedEventArgs(NetworkAccess, ConnectionProfiles.ToArray());
            if (args.NetworkAccess == networkAccess && args.ConnectionProfiles.SequenceEqual(connectionProfiles))
            {
                return;
            }

            // The snapshot is updated before dispatching. A second system callback arriving while
            // the first is still queued then compares against the new state and is dropped if it
            // is identical.
            networkAccess = args.NetworkAccess;
            connectionProfiles = args.ConnectionProfiles.ToArray();
            // Handlers receive the captured args, so they see the state as of this change even if
            // the network has changed again before the UI thread runs them.
            mainThread.BeginInvokeOnMainThread(() => ConnectivityChanged?.Invoke(this, args));
        }

        /// <inheritdoc />
        public NetworkAccess NetworkAccess =>
            NetworkInterface.GetIsNetworkAvailable()
            ? NetworkAccess.Internet
            : NetworkAccess.None;

        /// <inheritdoc />
        public IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(it => it.OperationalStatus == OperationalStatus.Up
                        && it.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                        && it.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(it => it.NetworkInterfaceType switch
                {
                    NetworkInterfaceType.Ethernet
                    or NetworkInterfaceType.Ethernet3Megabit
                    or NetworkInterfaceType.FastEthernetFx
                    or NetworkInterfaceType.FastEthernetT => ConnectionProfile.Ethernet,

                    NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,

                    NetworkInterfaceType.Wman
                    or NetworkInterfaceType.Wwanpp
                    or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,

                    _ => ConnectionProfile.Unknown,
                });
    }

    /// <summary>
    /// Gives fixed desktop answers plus machine data from the OS. Model and manufacturer come from
    /// a management query that runs at most once per process for each property.
    /// </summary>
    private sealed class DeviceInfoImpl
        : IDeviceInfo
    {
        /// <summary>
        /// Lazy uses thread-safe execution by default, so each query runs once. The first reader
        /// blocks on Result until the background query finishes, and later reads get the cached
        /// string.
        /// </summary>
        static readonly Lazy<string> LazyModel =
            new Lazy<string>(() => GetComputerSystemInfo("Model").Result);
        static readonly Lazy<string> LazyManufacturer =
            new Lazy<string>(() => GetComputerSystemInfo("Manufacturer").Result);

        /// <inheritdoc />
        public string? Model => LazyModel.Value;

        /// <inheritdoc />
        public string? Manufacturer => LazyManufacturer.Value;

        /// <inheritdoc />
        public string Name => Environment.MachineName;

        /// <inheritdoc />
        public string? VersionString => Environment.OSVersion.Version.ToString();

        /// <inheritdoc />
        public Version Version => Environment.OSVersion.Version;

        /// <inheritdoc />
        public DevicePlatform Platform => DevicePlatform.Create(Environment.OSVersion.Platform.ToString());

        /// <inheritdoc />
        public DeviceIdiom Idiom => DeviceIdiom.Desktop;

        /// <inheritdoc />
        public Microsoft.Maui.Devices.DeviceType DeviceType => Microsoft.Maui.Devices.DeviceType.Unknown;

        /// <summary>
        /// Queries the Win32_ComputerSystem management class on a thread-pool thread. It returns
        /// the named property of the first instance that has a non-empty value. If no instance has
        /// one, or the query fails, it returns an empty string and logs the failure instead of
        /// throwing.
        /// </summary>
        static Task<string> GetComputerSystemInfo(string property)
        {
            return Task.Run(() =>
            {
                try
                {
                    using var system = new ManagementClass("Win32_ComputerSystem");
                    foreach (var managementBaseObject in system.GetInstances())
                    {
                        // The cast expects a string. A property holding another type throws
                        // InvalidCastException, which the catch below turns into an empty result.
                        var val = (string)managementBaseObject[property];
                        if (!string.IsNullOrEmpty(val))
                        {
                            return val;
                        }
                    }
                }
                catch (Exception exception)
                {
                    ExceptionHandler.OnIgnoredException(exception);
                }

                return string.Empty;
            });
        }
    }

    /// <summary>
    /// Both pick methods throw as soon as they are called, before any task exists. Callers
    /// therefore see the exception at the call site, not when awaiting.
    /// </summary>
    private sealed class FilePickerImpl
    : IFilePicker
    {
        /// <inheritdoc />
        public Task<FileResult?> PickAsync(PickOptions? options = null)
        {
            throw new FeatureNotSupportedException();
        }

        /// <inheritdoc />
        public Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions? options = null)
        {
            throw new FeatureNotSupportedException();
        }
    }

    private sealed partial class FileSystemImpl
    : IFileSystem
    {
        /// <summary>
        /// App info supplies the package name that the data folder paths are built from.
        /// </summary>
        public FileSystemImpl(IAppInfo appInfo)
        {
            this.appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
        }

        /// <inheritdoc />
        public Task<bool> AppPackageFileExistsAsync(string filename) =>
            Task.FromResult(!string.IsNullOrEmpty(filename) && File.Exists(GetFilePath(filename)));

        /// <inheritdoc />
        public string CacheDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), appInfo.PackageName);

        /// <inheritdoc />
        public string AppDataDirectory =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), appInfo.PackageName);

        /// <inheritdoc />
        public Task<Stream> OpenAppPackageFileAsync(string filename)
        {
            if (filename == null)
            {
                throw new ArgumentNullException(nameof(filename));
            }

            // Package files are resolved next to the entry assembly, not in the data folders. A
            // rooted filename makes Path.Combine ignore that base and use the filename as given.
            var fullPath = GetFilePath(filename);

            // The file is opened synchronously, so a missing file throws FileNotFoundException at
            // the call rather than inside the returned task. The caller owns the stream and must
            // dispose it.
            Stream stream = File.OpenRead(fullPath);

            return Task.FromResult(stream);
        }

        /// <summary>
        /// Falls back to the current directory when there is no entry assembly or its location has
        /// no directory part. For example, "data.json" resolves to that directory plus \data.json.
        /// </summary>
        static string GetFilePath(string filename) =>
            Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly()?.Location) ?? Environment.CurrentDirectory, filename);
    }

    /// <summary>
    /// Routes work to the WPF application's dispatcher thread. Every invoke variant runs its work
    /// inline when already on that thread and otherwise queues it through BeginInvokeOnMainThread.
    /// </summary>
    private sealed class MainThreadImpl
    : IMainThread
    {
        /// <summary>
        /// Looked up on each access, so it is null before an Application object exists.
        /// </summary>
        static System.Windows.Threading.Dispatcher? Dispatcher =>
            Application.Current?.Dispatcher;

        /// <inheritdoc />
        public bool IsMainThread => Dispatcher?.CheckAccess() != false;

        /// <inheritdoc />
        public void BeginInvokeOnMainThread(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // IsMainThread is true on the dispatcher thread and also when no dispatcher exists,
            // because a null check result compares unequal to false. In the second case the action
            // runs inline on the calling thread.
            if (IsMainThread)
            {
                action();
            }
            else if (Dispatcher is not null)
            {
                // Queues the action without waiting for it. Exceptions it throws surface on the
                // dispatcher thread, not to this caller.
                Dispatcher.BeginInvoke(action);
            }
            else
            {
                throw new InvalidOperationException("Unable to find main thread.");
            }
        }

        /// <inheritdoc />
        public Task InvokeOnMainThreadAsync(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // On the UI thread the action runs inline, and any exception it throws propagates
            // straight out of this call. The Func overload below instead returns a faulted task.
            if (IsMainThread)
            {
                action();
                return Task.CompletedTask;
            }

            // The completion source carries the outcome of the queued action back to the caller:
            // the task completes when the action finishes, or faults with its exception.
            var tcs = new TaskCompletionSource<bool>();

            BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    action();
                    tcs.TrySetResult(true);
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            }));

            return tcs.Task;
        }

        /// <inheritdoc />
        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }

            // Here exceptions are captured into a faulted task even on the UI thread, so callers
            // always see failures by awaiting.
            if (IsMainThread)
            {
                try
                {
                    var result = func();
                    return Task.FromResult(result);
                }
                catch (Exception ex)
                {
                    return Task.FromException<T>(ex);
                }
            }

            var tcs = new TaskCompletionSource<T>();

            BeginInvokeOnMainThread(new Action(() =>
            {
                try
                {
                    tcs.TrySetResult(func());
                }
                catch (Exception ex)
                {
                    tcs.TrySetException(ex);
                }
            }));

            return tcs.Task;
        }

        /// <inheritdoc />
        public Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            if (funcTask == null)
            {
                throw new ArgumentNullException(nameof(funcTask));
            }

            // On the UI thread the caller gets funcTask's own task. An exception thrown before
            // that task is returned propagates directly.
            if (IsMainThread)
            {
                return funcTask();
            }

            var tcs = new TaskCompletionSource<object?>();

            // The async lambda becomes an async void Action. The try/catch inside it is what moves
            // failures into the returned task, since nothing else observes them.
            BeginInvokeOnMainThread(new Action(async () =>
            {
                try
                {
                    // Because of ConfigureAwait(false), SetResult may run on a pool thread.
                    // Continuations attached to the returned task can then run there too, unless
                    // they capture their own context.
                    await funcTask().ConfigureAwait(false);
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));

            return tcs.Task;
        }

        /// <inheritdoc />
        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            if (funcTask == null)
            {
                throw new ArgumentNullException(nameof(funcTask));
            }

            if (IsMainThread)
            {
                return funcTask();
            }

            var tcs = new TaskCompletionSource<T>();

            // Bridges the queued work the same way as the non-generic overload, passing the
            // awaited value on as the task's result.
            BeginInvokeOnMainThread(new Action(async () =>
            {
                try
                {
                    var result = await funcTask().ConfigureAwait(false);

                    tcs.SetResult(result);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));

            return tcs.Task;
        }

        /// <inheritdoc />
        public async Task<SynchronizationContext?> GetMainThreadSynchronizationContextAsync() =>
            await InvokeOnMainThreadAsync(() => SynchronizationContext.Current)
                .ConfigureAwait(false);
    }

    private sealed partial class PreferencesImpl
    : IPreferences
    {
        /// <summary>
        /// All preferences live in one JSON file named after the package inside the app data
        /// folder. For a package named MyApp, that is MyApp\MyApp.preferences under the roaming
        /// data folder.
        /// </summary>
        public PreferencesImpl(IAppInfo appInfo, IFileSystem fileSystem)
        {
            ArgumentNullException.ThrowIfNull(appInfo);
            ArgumentNullException.ThrowIfNull(fileSystem);

            filePath = Path.Combine(fileSystem.AppDataDirectory, appInfo.PackageName + ".preferences");
        }

        /// <summary>
        /// Calls that give no shared name all use the section whose key is the empty string.
        /// </summary>
        private static string GetSectionKey(string? sharedName) =>
            sharedName ?? string.Empty;

        /// <summary>
        /// With addIfNotFound, a missing section is created and stored before it is returned.
        /// Without it, the result may be null, and every caller guards for that with ?..
        /// </summary>
        private IDictionary<string, object>? GetSection(string? sharedName, bool addIfNotFound = false) =>
            addIfNotFound
                ? data.GetOrAdd(GetSectionKey(sharedName), _ => new Dictionary<string, object>())
                : data.GetOrDefault(GetSectionKey(sharedName));

        public bool ContainsKey(string key) =>
            ContainsKey(key, default);

        /// <summary>
        /// Checks only the in-memory data and does not reload the file first, unlike reads made
        /// through Get.
        /// </summary>
        public bool ContainsKey(string key, string? sharedName)
        {
            lock (locker)
            {
                return GetSection(sharedName)?.ContainsKey(key) == true;
            }
        }

        public void Remove(string key) =>
            Remove(key, default);

        /// <summary>
        /// Saves only when a key was actually removed, so removing an absent key leaves the file
        /// untouched.
        /// </summary>
        public void Remove(string key, string? sharedName)
        {
            lock (locker)
            {
                if (GetSection(sharedName)?.Remove(key) == true)
                {
                    Save();
                }
            }
        }

        public void Clear() =>
            Clear(default);

        /// <summary>
        /// Drops the whole section, meaning every key under that shared name, and saves only if the
        /// section existed.
        /// </summary>
        public void Clear(string? sharedName)
        {
            lock (locker)
            {
                if (data.Remove(GetSectionKey(sharedName)))
                {
                    Save();
                }
            }
        }

        /// <summary>
        /// The typed overloads below all funnel into Read and Write, using the default section when
        /// no shared name is given.
        /// </summary>
        public T? Get<T>(string key, T defaultValue, string? sharedName = null)
            => Read<T>(key, defaultValue, sharedName);

        public string? Get(string key, string defaultValue)
            => Get(key, defaultValue, default);

        public bool Get(string key, bool defaultValue)
            => Get(key, defaultValue, default);

        public int Get(string key, int defaultValue)
            => Get(key, defaultValue, default);

        public double Get(string key, double defaultValue)
            => Get(key, defaultValue, default);

        public float Get(string key, float defaultValue)
            => Get(key, defaultValue, default);

        public long Get(string key, long defaultValue)
            => Get(key, defaultValue, default);

        public string? Get(string key, string defaultValue, string? sharedName)
            => Read(key, defaultValue, sharedName);

        public bool Get(string key, bool defaultValue, string? sharedName)
            => Read(key, defaultValue, sharedName);

        public int Get(string key, int defaultValue, string? sharedName)
            => Read(key, defaultValue, sharedName);

        public double Get(string key, double defaultValue, string? sharedName)
            => Read(key, defaultValue, sharedName);

        public float Get(string key, float defaultValue, string? sharedName)
            => Read(key, defaultValue, sharedName);

        public long Get(string key, long defaultValue, string? sharedName)
            => Read(key, defaultValue, sharedName);

        public void Set<T>(string key, T value, string? sharedName = null)
            => Write<T>(key, value, sharedName);

        public void Set(string key, string? value)
            => Set(key, value, default);

        public void Set(string key, bool value)
            => Set(key, value, default);

        public void Set(string key, int value)
            => Set(key, value, default);

        public void Set(string key, double value)
            => Set(key, value, default);

        public void Set(string key, float value)
            => Set(key, value, default);

        public void Set(string key, long value)
            => Set(key, value, default);

        public void Set(string key, string? value, string? sharedName)
            => Write(key, value, sharedName);

        public void Set(string key, bool value, string? sharedName)
            => Write(key, value, sharedName);

        public void Set(string key, int value, string? sharedName)
            => Write(key, value, sharedName);

        public void Set(string key, double value, string? sharedName)
            => Write(key, value, sharedName);

        public void Set(string key, float value, string? sharedName)
            => Write(key, value, sharedName);

        public void Set(string key, long value, string? sharedName)
            => Write(key, value, sharedName);

        public DateTime Get(string key, DateTime defaultValue)
            => Get(key, defaultValue, default);

        public void Set(string key, DateTime value)
            => Set(key, value, default);

        /// <summary>
        /// A DateTime is stored as its ToBinary long, so both ticks and kind survive the JSON round
        /// trip. The default is encoded the same way, so a missing key decodes back to the given
        /// default.
        /// </summary>
        public DateTime Get(string key, DateTime defaultValue, string? sharedName)
            => DateTime.FromBinary(Read(key, defaultValue.ToBinary(), sharedName));

        public void Set(string key, DateTime value, string? sharedName)
            => Write(key, value.ToBinary(), sharedName);

        /// <summary>
        /// Reloads from disk if the file changed, then looks up the key and converts the stored
        /// value to T when the types differ. JSON numbers come back as long or double, so a stored
        /// long 5 read as an int passes through ChangeType and returns 5.
        /// </summary>
        private T? Read<T>(string key, T defaultValue, string? sharedName)
        {
            lock (locker)
            {
                Reload();

                var value = GetSection(sharedName)?.GetOrDefault(key, (object?)defaultValue);
                // Conversion is tried only for IConvertible values of another type; a null, or a
                // value already of type T, skips it. For a Nullable target the underlying type is
                // used, because ChangeType cannot convert to Nullable directly.
                if (value is not (null or T) && value is IConvertible)
                {
                    value = Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
                }

                // A value that is still not a T here, such as a stored null, yields the default. A
                // value ChangeType cannot convert, such as non-numeric text read as an int, throws
                // from Convert instead of falling back.
                return value is T result ? result : defaultValue;
            }
        }

        /// <summary>
        /// Each write rewrites the whole file while holding the lock. A null value removes the key
        /// instead of storing null.
        /// </summary>
        private void Write<T>(string key, T value, string? sharedName)
        {
            lock (locker)
            {
                // updated stays MinValue until a file has been loaded or saved, so the first write
                // loads any existing settings first. Without this step, the save would replace the
                // file with only the new key.
                if (updated == DateTime.MinValue)
                {
                    Reload();
                }

                // The section is created on demand, so writing under a new shared name adds that
                // section.
                var section = GetSection(sharedName, true)!;
                if (value is null)
                {
                    section.Remove(key);
                    Save();
                    return;
                }

                section[key] = value;
                Save();
            }
        }

        /// <summary>
        /// Re-reads the file only when its last write time is newer than the last load or save,
        /// replacing every section in memory with the file's contents. A missing file empties the
        /// in-memory data and leaves updated unchanged.
        /// </summary>
        private void Reload()
        {
            // Retries immediately, with no delay, after an IOException or
            // UnauthorizedAccessException, up to ten retries. The eleventh such failure, and any
            // other exception, propagates to the caller.
            var attempts = 0;
            while (true)
            {
                try
                {
                    var fileInfo = new FileInfo(filePath);
                    if (!fileInfo.Exists)
                    {
                        data.Clear();
                        break;
                    }

                    var lastWriteTime = fileInfo.LastWriteTime;
                    // Save sets updated to the current time, which is not earlier than the file's
                    // own write time. The store's own writes therefore never trigger a reparse;
                    // only later writes from elsewhere do.
                    if (lastWriteTime <= updated)
                    {
                        break;
                    }

                    data.Clear();

                    // FileShare.None opens the file exclusively. If another process has it open,
                    // the open throws IOException and the loop retries.
                    using var stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None);
                    using var reader = new JsonTextReader(new StreamReader(stream));

                    // The file maps section names to key/value dictionaries. A file containing
                    // JSON null leaves the data empty.
                    var loaded = JsonSerializer.CreateDefault().Deserialize<IDictionary<string, IDictionary<string, object>>>(reader);
                    loaded?.ForAll(it => data[it.Key] = it.Value);

                    updated = lastWriteTime;
                    break;
                }
                catch (Exception ex) when (++attempts <= 10 && (ex is IOException || ex is UnauthorizedAccessException))
                {
                }
            }
        }

        /// <summary>
        /// Writes all sections, creating the folder first if needed. FileMode.Create truncates any
        /// existing file, and the same retry rule as Reload applies.
        /// </summary>
        private void Save()
        {
            var attempts = 0;
            while (true)
            {
                try
                {
                    var directory = Path.GetDirectoryName(filePath);
                    if (directory != null && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    using var stream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.None);
                    using var writer = new JsonTextWriter(new StreamWriter(stream));

                    JsonSerializer.CreateDefault().Serialize(writer, data);
                    // Records the save time so that the next Reload treats the file as already
                    // loaded.
                    updated = DateTime.Now;
                    break;
                }
                catch (Exception ex) when (++attempts <= 10 && (ex is IOException || ex is UnauthorizedAccessException))
                {
                }
            }
        }

        /// <summary>
        /// Builds the section name for a feature's private settings from the package name and the
        /// feature name. A null, empty or whitespace feature name throws ArgumentException.
        /// </summary>
        public static string GetPrivatePreferencesSharedName(IAppInfo appInfo, string feature)
        {
            ArgumentNullException.ThrowIfNull(appInfo);

            if (string.IsNullOrWhiteSpace(feature))
            {
                throw new ArgumentException(nameof(feature));
            }

            return $"{appInfo.PackageName}.xamarinessentials.{feature}";
        }

        /// <summary>
        /// All secure storage values share this one section derived from the package name.
        /// </summary>
        public static string GetSecureStorageSharedName(IAppInfo appInfo)
        {
            ArgumentNullException.ThrowIfNull(appInfo);

            return $"{appInfo.PackageName}.xamarinessentials";
        }
    }

    private sealed partial class VersionTrackingImpl
    : IVersionTracking
    {
        /// <summary>
        /// All tracking happens here at construction. It loads the stored version and build lists,
        /// appends the current ones if they are new, and saves both lists when either changed.
        /// </summary>
        public VersionTrackingImpl(IAppInfo appInfo, IPreferences preferences)
        {
            this.appInfo = appInfo ?? throw new ArgumentNullException(nameof(appInfo));
            this.preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));

            sharedName = PreferencesImpl.GetPrivatePreferencesSharedName(appInfo, "versiontracking");

            // A missing version list or a missing build list counts as a first launch ever, in
            // which case both lists start empty.
            IsFirstLaunchEver = !preferences.ContainsKey(VersionsKey, sharedName)
                                || !preferences.ContainsKey(BuildsKey, sharedName);

            if (IsFirstLaunchEver)
            {
                versionTrail = new Dictionary<string, IList<string>>
                {
                    { VersionsKey, new List<string>() },
                    { BuildsKey, new List<string>() },
                };
            }
            else
            {
                versionTrail = new Dictionary<string, IList<string>>
                {
                    { VersionsKey, ReadHistory(VersionsKey).ToList() },
                    { BuildsKey, ReadHistory(BuildsKey).ToList() },
                };
            }

            IsFirstLaunchForCurrentVersion = !versionTrail[VersionsKey].Contains(CurrentVersion);
            if (IsFirstLaunchForCurrentVersion)
            {
                versionTrail[VersionsKey].Add(CurrentVersion);
            }

            IsFirstLaunchForCurrentBuild = !versionTrail[BuildsKey].Contains(CurrentBuild);
            if (IsFirstLaunchForCurrentBuild)
            {
                versionTrail[BuildsKey].Add(CurrentBuild);
            }

            // Both lists are written whenever either one changes, which keeps both keys present
            // together for the first-launch-ever check.
            if (IsFirstLaunchForCurrentVersion || IsFirstLaunchForCurrentBuild)
            {
                WriteHistory(VersionsKey, versionTrail[VersionsKey]);
                WriteHistory(BuildsKey, versionTrail[BuildsKey]);
            }
        }

        /// <inheritdoc />
        public string CurrentVersion => appInfo.VersionString;

        /// <inheritdoc />
        public string CurrentBuild => appInfo.BuildString;

        /// <inheritdoc />
        public string? PreviousVersion => GetPrevious(VersionsKey);

        /// <inheritdoc />
        public string? PreviousBuild => GetPrevious(BuildsKey);

        /// <inheritdoc />
        public string? FirstInstalledVersion => versionTrail[VersionsKey].FirstOrDefault();

        /// <inheritdoc />
        public string? FirstInstalledBuild => versionTrail[BuildsKey].FirstOrDefault();

        /// <inheritdoc />
        public IReadOnlyList<string> VersionHistory => versionTrail[VersionsKey].AsReadOnly();

        /// <inheritdoc />
        public IReadOnlyList<string> BuildHistory => versionTrail[BuildsKey].AsReadOnly();

        public void Track()
        {
            // Everything is actually tracked in the constructor.
            // This Track step exists at the end to allow Essentials a chance to obtain all previous information before modifying it.
        }

        /// <summary>
        /// Returns true only for the running version, and only on its first launch. Any other
        /// version string returns false.
        /// </summary>
        public bool IsFirstLaunchForVersion(string version)
            => CurrentVersion == version && IsFirstLaunchForCurrentVersion;

        public bool IsFirstLaunchForBuild(string build)
            => CurrentBuild == build && IsFirstLaunchForCurrentBuild;

        /// <summary>
        /// History is stored as one string joined with '|'. Empty entries are dropped, so an empty
        /// stored string gives an empty list.
        /// </summary>
        private IEnumerable<string> ReadHistory(string key)
            => preferences.Get<string?>(key, default, sharedName)?.Split('|', StringSplitOptions.RemoveEmptyEntries)
                ?? Array.Empty<string>();

        private void WriteHistory(string key, IEnumerable<string> history)
            => preferences.Set(key, string.Join("|", history), sharedName);

        /// <summary>
        /// After the constructor runs, the last entry is the current one, so the entry before it is
        /// the previous one. Fewer than two entries gives null.
        /// </summary>
        private string? GetPrevious(string key)
        {
            var history = versionTrail[key];
            if (history.Count < 2)
            {
                return null;
            }

            return history[history.Count - 2];
        }
    }

    private sealed partial class SecureStorageImpl
    : ISecureStorage
    {
        /// <summary>
        /// Values go into a dedicated section of the shared preferences store, so RemoveAll can
        /// clear them without touching other settings.
        /// </summary>
        public SecureStorageImpl(IAppInfo appInfo, IPreferences preferences)
        {
            this.preferences = preferences ?? throw new ArgumentNullException(nameof(preferences));
            sharedName = PreferencesImpl.GetSecureStorageSharedName(appInfo);
        }

        /// <summary>
        /// An empty key throws synchronously at the call; the lookup and decryption run on a pool
        /// thread.
        /// </summary>
        public Task<string?> GetAsync(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException(nameof(key));
            }

            return Task.Run(() =>
            {
                // Keys are stored as their SHA-256 hash, so the key text itself never appears in
                // the file, and every lookup must hash the key the same way.
                var encryptedValue = preferences.Get<string?>(Hash(key), null, sharedName);
                if (string.IsNullOrEmpty(encryptedValue))
                {
                    return null;
                }
                else
                {
                    var encryptedBuffer = Convert.FromBase64String(encryptedValue);
                    // Unprotect with CurrentUser scope succeeds only for the OS user account that
                    // protected the data. Otherwise it throws CryptographicException, which faults
                    // the returned task.
                    var protectedBuffer = ProtectedData.Unprotect(encryptedBuffer, null, DataProtectionScope.CurrentUser);

                    return Encoding.UTF8.GetString(protectedBuffer);
                }
            });
        }

        /// <summary>
        /// Encrypts the value's UTF-8 bytes with the OS data-protection API for the current user,
        /// base64-encodes the result, and stores it under the hashed key.
        /// </summary>
        public Task SetAsync(string key, string value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException(nameof(key));
            }

            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            return Task.Run(() =>
            {
                var bytesToEncrypt = Encoding.UTF8.GetBytes(value);
                var encryptedValue = Convert.ToBase64String(ProtectedData.Protect(bytesToEncrypt, null, DataProtectionScope.CurrentUser));

                preferences.Set(Hash(key), encryptedValue, sharedName);
            });
        }

        /// <summary>
        /// Checks for the key first so it can report whether anything was removed. An unknown key
        /// returns false.
        /// </summary>
        public bool Remove(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException(nameof(key));
            }

            var hashKey = Hash(key);
            if (!preferences.ContainsKey(hashKey, sharedName))
            {
                return false;
            }

            preferences.Remove(hashKey, sharedName);
            return true;
        }

        public void RemoveAll()
        {
            preferences.Clear(sharedName);
        }

        /// <summary>
        /// Every key hashes to 32 bytes, which base64-encodes to a 44-character string ending in
        /// '='.
        /// </summary>
        static string Hash(string input)
        {
            using var sha256 = SHA256.Create();
            var hashedBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(input));

            return Convert.ToBase64String(hashedBytes);
        }
    }

    /// <summary>
    /// Only file sharing is supported, implemented as a save-as dialog that copies the file. Every
    /// text or multi-file request throws FeatureNotSupportedException.
    /// </summary>
    private sealed class ShareImpl
    : IShare
    {
        /// <inheritdoc />
        public async Task RequestAsync(ShareFileRequest request)
        {
            await DisplayFileDialog(request);
        }

        /// <inheritdoc />
        public Task RequestAsync(string text)
        {
            throw new FeatureNotSupportedException();
        }

        /// <inheritdoc />
        public Task RequestAsync(string text, string title)
        {
            throw new FeatureNotSupportedException();
        }

        /// <inheritdoc/>
        public Task RequestAsync(ShareTextRequest request)
        {
            throw new FeatureNotSupportedException();
        }

        public Task RequestAsync(ShareMultipleFilesRequest request)
        {
            throw new FeatureNotSupportedException();
        }

        /// <summary>
        /// Runs on the UI thread through the application dispatcher. The returned task completes
        /// when the dialog closes and any copy has finished.
        /// </summary>
        static Task DisplayFileDialog(ShareFileRequest request) =>
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    var dlg = new SaveFileDialog
                    {
                        FileName = request.File.FileName,
                        DefaultExt = Path.GetExtension(request.File.FullPath) ?? string.Empty,
                        Filter = "All Files (*.*)|*.*"
                    };

                    var result = dlg.ShowDialog();
                    // ShowDialog returns a nullable bool. Cancelling or closing gives false, and
                    // nothing is copied.
                    if (result != true)
                    {
                        return;
                    }

                    var filename = dlg.FileName;

                    // The third argument allows an existing file at the chosen path to be
                    // overwritten. Copy errors are logged rather than thrown.
                    File.Copy(request.File.FullPath, filename, true);
                }
                catch (Exception ex)
                {
                    ExceptionHandler.OnIgnoredException(ex);
                }
            }).Task;
    }

    private sealed class BrowserImpl
    : Microsoft.Maui.ApplicationModel.IBrowser
    {
        /// <summary>
        /// The launch options are not used; the URI's original text is handed to the shell.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
            => Open(uri.OriginalString);

        static Task<bool> Open(string? uriString)
        {
            // An empty string throws ArgumentNullException rather than returning false.
            if (string.IsNullOrEmpty(uriString))
            {
                throw new ArgumentNullException(nameof(uriString));
            }

            if (!BrowserUtils.IsValidUriString(uriString))
            {
                return Task.FromResult(false);
            }

            try
            {
                // UseShellExecute lets the default handler for the URI scheme open it. A true
                // result means only that the process was started.
                Process.Start(new ProcessStartInfo { FileName = uriString, UseShellExecute = true });

                return Task.FromResult(true);
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
                return Task.FromResult(false);
            }
        }
    }

    /// <summary>
    /// Composes mail by building a mailto URI and handing it to the shell's mail handler. Launch
    /// failures are logged, and the returned task is already complete.
    /// </summary>
    private sealed class EmailImpl
    : IEmail
    {
        /// <inheritdoc />
        public Task ComposeAsync()
        {
            // A null message produces a bare mailto: URI.
            return ComposeAsync(default(EmailMessage?));
        }

        /// <inheritdoc />
        public bool IsComposeSupported => true;

        /// <inheritdoc />
        public Task ComposeAsync(string? subject, string? body, params string[] to)
        {
            return ComposeAsync(new EmailMessage(subject, body, to));
        }

        /// <inheritdoc />
        public Task ComposeAsync(EmailMessage? message)
        {
            try
            {
                // GetMailToUri runs inside the try, so its FeatureNotSupportedException for
                // non-plain-text bodies is logged here instead of reaching the caller.
                Process.Start(new ProcessStartInfo { FileName = GetMailToUri(message), UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Builds mailto:recipients?query, escaping each part. For example, recipients p and q with
        /// subject "Hi there" give mailto:p%2Cq?subject=Hi%20there. When both are set, body comes
        /// before subject.
        /// </summary>
        static string GetMailToUri(EmailMessage? message)
        {
            if (message is not null && message.BodyFormat != EmailBodyFormat.PlainText)
            {
                throw new FeatureNotSupportedException("Only EmailBodyFormat.PlainText is supported.");
            }

            var queryParams = new List<string>();

            // Body
            if (!string.IsNullOrEmpty(message?.Body))
            {
                queryParams.Add($"body={Uri.EscapeDataString(message.Body)}");
            }

            // Subject
            if (!string.IsNullOrEmpty(message?.Subject))
            {
                queryParams.Add($"subject={Uri.EscapeDataString(message.Subject)}");
            }

            // Cc
            if (message?.Cc?.Count > 0)
            {
                queryParams.Add($"cc={Uri.EscapeDataString(string.Join(",", message.Cc))}");
            }

            // Bcc
            if (message?.Bcc?.Count > 0)
            {
                queryParams.Add($"bcc={Uri.EscapeDataString(string.Join(",", message.Bcc))}");
            }

            // To
            var to = "mailto:";
            if (message?.To?.Count > 0)
            {
                to += Uri.EscapeDataString(string.Join(",", message.To));
            }

            // Append query parameters
            if (queryParams.Count > 0)
            {
                to += $"?{string.Join("&", queryParams)}";
            }

            return to;
        }
    }

    /// <summary>
    /// Opens map locations by building a maps-app URI and launching it through the shell. Launch
    /// failures are logged, not thrown.
    /// </summary>
    private sealed class MapImpl
    : IMap
    {
        /// <inheritdoc />
        public Task OpenAsync(Microsoft.Maui.Devices.Sensors.Location location)
        {
            return OpenAsync(location, new MapLaunchOptions());
        }

        /// <inheritdoc />
        public Task OpenAsync(Microsoft.Maui.Devices.Sensors.Location location, MapLaunchOptions options)
        {
            if (location == null)
            {
                throw new ArgumentNullException(nameof(location));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            return Win32OpenMapsAsync(location.Latitude, location.Longitude, options);
        }

        /// <inheritdoc />
        public Task OpenAsync(double latitude, double longitude)
        {
            return OpenAsync(latitude, longitude, new MapLaunchOptions());
        }

        /// <inheritdoc />
        public Task OpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            if (options is null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            return Win32OpenMapsAsync(latitude, longitude, options);
        }

        /// <inheritdoc />
        public Task OpenAsync(Placemark placemark)
        {
            return OpenAsync(placemark, new MapLaunchOptions());
        }

        /// <inheritdoc />
        public Task OpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            if (placemark == null)
            {
                throw new ArgumentNullException(nameof(placemark));
            }

            if (options == null)
            {
                throw new ArgumentNullException(nameof(options));
            }

            return Win32OpenMapsAsync(placemark, options);
        }

        /// <inheritdoc />
        public async Task<bool> TryOpenAsync(double latitude, double longitude, MapLaunchOptions options)
        {
            // Returns false only if OpenAsync throws, such as for null options or a URI that
            // cannot be parsed. A failed launch is logged inside LaunchUri and still returns true.
            try
            {
                await OpenAsync(latitude, longitude, options);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <inheritdoc />
        public async Task<bool> TryOpenAsync(Placemark placemark, MapLaunchOptions options)
        {
            try
            {
                await OpenAsync(placemark, options);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        static Task Win32OpenMapsAsync(
            double latitude,
            double longitude,
            MapLaunchOptions options)
        {
            // Invariant culture keeps '.' as the decimal separator, so locales that use a comma
            // cannot alter the URI.
            var latitudeStr = latitude.ToString(CultureInfo.InvariantCulture);
            var longitudeStr = longitude.ToString(CultureInfo.InvariantCulture);

            var name = options.Name ?? string.Empty;
            // Example: 1.5, -2.25 and the name Pier with no navigation give
            // ?collection=point.1.5_-2.25_Pier. With Driving, the route form is used and ends in
            // _Pier&mode=d.
            var mapsUri = options.NavigationMode == NavigationMode.None
                ? $"bingmaps:?collection=point.{latitudeStr}_{longitudeStr}_{name}"
                : $"bingmaps:?rtp=~pos.{latitudeStr}_{longitudeStr}_{name}{GetMode(options.NavigationMode)}";

            return LaunchUri(new Uri(mapsUri));
        }

        /// <summary>
        /// Modes without an entry here, such as Bicycling, add no mode parameter.
        /// </summary>
        static string GetMode(NavigationMode mode) =>
            mode switch
            {
                NavigationMode.Driving => "&mode=d",
                NavigationMode.Transit => "&mode=t",
                NavigationMode.Walking => "&mode=w",
                _ => string.Empty,
            };

        static Task Win32OpenMapsAsync(
            Placemark placemark,
            MapLaunchOptions options)
        {
            var mapsUri = options.NavigationMode == NavigationMode.None
                ? $"bingmaps:?where={GetEscapedAddress(placemark)}"
                : $"bingmaps:?rtp=~adr.{GetEscapedAddress(placemark)}{GetMode(options.NavigationMode)}";

            return LaunchUri(new Uri(mapsUri));
        }

        /// <summary>
        /// Joins street, city, region, postal code and country with spaces before escaping. A null
        /// field becomes an empty string, which leaves an extra escaped space in the result.
        /// </summary>
        static string GetEscapedAddress(Placemark placemark)
        {
            if (placemark == null)
            {
                throw new ArgumentNullException(nameof(placemark));
            }

            return Uri.EscapeDataString(
                $"{placemark.Thoroughfare} {placemark.Locality} {placemark.AdminArea} {placemark.PostalCode} {placemark.CountryName}");
        }

        static Task LaunchUri(Uri mapsUri)
        {
            try
            {
                Process.Start(new ProcessStartInfo { FileName = mapsUri.OriginalString, UseShellExecute = true });
            }
            catch (Exception ex)
            {
                ExceptionHandler.OnIgnoredException(ex);
            }

            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Reports no permission state on the desktop: every status is Unknown and no rationale is ever
    /// requested.
    /// </summary>
    private sealed class PermissionsImpl
    : IPermissions
    {
        public Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Unknown);
        }

        public Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Unknown);
        }

        public bool ShouldShowRationale<TPermission>() where TPermission : Microsoft.Maui.ApplicationModel.Permissions.BasePermission, new()
        {
            return false;
        }
    }

    /// <summary>
    /// Clipboard text is not provided: HasText is always false, and both text operations throw
    /// FeatureNotSupportedException.
    /// </summary>
    private sealed class ClipboardImpl
    : IClipboard
    {
        public event EventHandler<EventArgs>? ClipboardContentChanged;

        public bool HasText => false;

        public Task SetTextAsync(string? text)
        {
            throw new FeatureNotSupportedException();
        }

        public Task<string?> GetTextAsync()
        {
            throw new FeatureNotSupportedException();
        }
    }
}
