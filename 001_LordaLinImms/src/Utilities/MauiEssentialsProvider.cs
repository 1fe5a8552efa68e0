/*
 * Builds one shared table from each Essentials interface type to the object MAUI provides for it,
 * and Get<T> answers a request by looking up that exact type and casting the stored object.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// The essentials of the MAUI platforms, bound to MAUI's own default implementations. A platform
/// without them (WPF) sets <see cref="App.Essentials"/> to its own provider before start-up.
/// </summary>
public sealed class MauiEssentialsProvider : IMauiEssentialsProvider
{
    /// <summary>
    /// The only instance, since the constructor is private; it is created with the class's static
    /// state, so the table is filled once and every caller reads the same bindings.
    /// </summary>
    public static MauiEssentialsProvider Default { get; } = new();

    private MauiEssentialsProvider()
    {
        Bindings = new Dictionary<Type, object>
        {
            [typeof(IAppInfo)] = AppInfo.Current,
            [typeof(Microsoft.Maui.ApplicationModel.IBrowser)] = Browser.Default,
            [typeof(IClipboard)] = Clipboard.Default,
            [typeof(IConnectivity)] = Connectivity.Current,
            [typeof(IDeviceInfo)] = DeviceInfo.Current,
            [typeof(IEmail)] = Email.Default,
            [typeof(IFilePicker)] = FilePicker.Default,
            [typeof(IFileSystem)] = FileSystem.Current,
            [typeof(IGeolocation)] = Microsoft.Maui.Devices.Sensors.Geolocation.Default,
            [typeof(IMap)] = Map.Default,
            [typeof(IPreferences)] = Preferences.Default,
            [typeof(ISecureStorage)] = SecureStorage.Default,
            [typeof(IShare)] = Share.Default,
            [typeof(IVersionTracking)] = VersionTracking.Default,
        };
    }

    public IReadOnlyDictionary<Type, object> Bindings { get; }

    /// <summary>
    /// The key must be typeof(T) itself: Get&lt;IClipboard&gt;() returns Clipboard.Default, but a
    /// base interface, a concrete class or any type missing from the table throws
    /// NotSupportedException naming the type.
    /// </summary>
    public T Get<T>() =>
        Bindings.TryGetValue(typeof(T), out var service)
            ? (T)service
            : throw new NotSupportedException($"{typeof(T).Name} is not supported on this platform.");
}
