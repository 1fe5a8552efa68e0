using System.Collections.Concurrent;
using System.Reflection;
using Duende.IdentityModel.OidcClient.Browser;
using LordaLin.Imms.Client;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Storage;
using Xunit;
using IMainThread = LordaLin.Imms.Utilities.IMainThread;

namespace LordaLin.Imms.Tests;

/// <summary>
/// The program started once for the whole test run, as WPF's App.Main starts it (set App.Essentials,
/// App.Configure(ConfigurePlatform), then Init and Run), with only the platform's part supplied here:
/// essentials over temporary folders and a ConfigurePlatform that registers what WPF's does, its view
/// presenter replaced by one that records what it is asked to show. App.Configure runs once a process,
/// so every test that needs the started program shares this start (collection "Program").
/// </summary>
internal static class StartedProgram
{
    private static readonly Lazy<Task> Start = new(StartAsync);

    /// <summary>Starts the program on first use; later calls wait for the same start.</summary>
    public static Task Started => Start.Value;

    public static RecordingViewPresenter Presenter => App.Services.GetRequiredService<RecordingViewPresenter>();

    private static async Task StartAsync()
    {
        var root = Directory.CreateTempSubdirectory("imms-start-").FullName;
        App.Essentials = new PlatformEssentials(root);

        App.Configure(ConfigurePlatform);
        await App.Init();
        await App.Run();
    }

    /// <summary>What WPF's ConfigurePlatform registers for the start, with the recording presenter.</summary>
    internal static void ConfigurePlatform(IHostBuilder hostBuilder) => hostBuilder.ConfigureServices((_, cfg) =>
    {
        cfg.AddSingleton<RecordingViewPresenter>();
        cfg.AddSingleton<IViewPresenter>(p => p.GetRequiredService<RecordingViewPresenter>());
        cfg.AddSingleton<IViewModelNavigator>(p => p.GetRequiredService<RecordingViewPresenter>());
        cfg.AddSingleton<IBrowser, NoBrowser>();
        cfg.AddSingleton<IOAuthProvider, PlatformOAuthProvider>();
        // The platform's own services (Windows memory, PKI, files, scanner, snapshots, ...) hold nothing here.
        foreach (var type in new[]
        {
            typeof(INetworkManager), typeof(IMemoryUsageProvider), typeof(IConfirmationPresenter), typeof(LordaLin.Imms.Services.IPkiAuthenticationSetup),
            typeof(IFilePresenter), typeof(IFileShareHelper), typeof(IBarcodeScanner), typeof(IDrawingSnapshotProvider), typeof(IThumbnailManager),
            typeof(ISupportedLanguageTranslations), typeof(IPdfFormBulkManager), typeof(LordaLin.Imms.Services.IBackupExclusionService),
        })
        {
            cfg.AddSingleton(type, _ => EmptyEssential.Create(type));
        }
    });

    /// <summary>Shows nothing: records each view model it is asked to show and runs its view's lifecycle as a view would.</summary>
    internal sealed class RecordingViewPresenter(IViewModelFactory viewModelFactory, IViewModelStore viewModelStore, IViewTypeResolver viewTypeResolver)
        : ViewPresenter(viewModelFactory, viewModelStore, viewTypeResolver)
    {
        private readonly BlockingCollection<IViewModel> shown = [];

        public IEnumerable<IViewModel> Shown => shown;

        public Task<IViewModel> NextShownAsync(int index) => Task.Run(() =>
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (shown.Count <= index && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }

            return shown.ElementAt(index);
        });

        protected override Type ResolveViewType(Type viewModelType) => viewModelType;

        protected override Task<TResult> PostOnMainThread<TResult>(Func<Task<TResult>> action) => action();

        protected override Task<bool> OnViewRequest(ViewRequest request, Type viewType, CancellationToken ct)
        {
            shown.Add(request.ViewModel);
            var viewModel = (ViewModel)request.ViewModel;
            viewModel.OnViewState(ViewState.Created);
            viewModel.OnViewState(ViewState.Appearing);
            viewModel.OnViewState(ViewState.Appeared);
            return Task.FromResult(true);
        }

        protected override Task<bool> OnCloseViewRequest(IViewModel viewModel, Type viewType, CancellationToken ct) => Task.FromResult(true);
    }

    private sealed class PlatformOAuthProvider(IOAuthSecureStorage storage, Func<IBrowser> browserProvider)
        : OAuthProvider("imms-test://oauth2redirect/", LoginParametersClientType.Windows, storage, browserProvider);

    private sealed class NoBrowser : IBrowser
    {
        public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default) =>
            Task.FromResult(new BrowserResult { ResultType = BrowserResultType.UnknownError });
    }

    private sealed class TempFileSystem(string root) : IFileSystem
    {
        public string CacheDirectory { get; } = Path.Combine(root, "Cache");
        public string AppDataDirectory { get; } = Path.Combine(root, "AppData");
        public Task<Stream> OpenAppPackageFileAsync(string filename) => throw new FileNotFoundException(filename);
        public Task<bool> AppPackageFileExistsAsync(string filename) => Task.FromResult(false);
    }

    /// <summary>The main thread is the caller's: this host has no dispatcher.</summary>
    private sealed class CallerMainThread : IMainThread
    {
        public bool IsMainThread => true;
        public void BeginInvokeOnMainThread(Action action) => action();
        public Task InvokeOnMainThreadAsync(Action action) { action(); return Task.CompletedTask; }
        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => Task.FromResult(func());
        public Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => funcTask();
        public Task<SynchronizationContext> GetMainThreadSynchronizationContextAsync() => Task.FromResult(SynchronizationContext.Current ?? new SynchronizationContext());
    }

    /// <summary>The machine is online: the stand-in server answers on this machine.</summary>
    private sealed class OnlineConnectivity : Microsoft.Maui.Networking.IConnectivity
    {
        public IEnumerable<Microsoft.Maui.Networking.ConnectionProfile> ConnectionProfiles => [Microsoft.Maui.Networking.ConnectionProfile.Ethernet];
        public Microsoft.Maui.Networking.NetworkAccess NetworkAccess => Microsoft.Maui.Networking.NetworkAccess.Internet;
        public event EventHandler<Microsoft.Maui.Networking.ConnectivityChangedEventArgs> ConnectivityChanged { add { } remove { } }
    }

    /// <summary>
    /// A fresh install's platform: files under a temporary folder, the main thread is the caller's, preferences
    /// and secure storage in memory (a session keeps what it stores, such as its first download being done),
    /// and every other essential (device info, version tracking, ...) holds nothing yet, so it answers each
    /// call with the caller's default or an empty value.
    /// </summary>
    private sealed class PlatformEssentials : IMauiEssentialsProvider
    {
        private readonly ConcurrentDictionary<Type, object> bindings = new();

        public PlatformEssentials(string root)
        {
            bindings[typeof(IFileSystem)] = new TempFileSystem(root);
            bindings[typeof(IMainThread)] = new CallerMainThread();
            bindings[typeof(Microsoft.Maui.Networking.IConnectivity)] = new OnlineConnectivity();
            bindings[typeof(IPreferences)] = new ServerJobTests.MemoryPreferences();
            bindings[typeof(ISecureStorage)] = new ServerJobTests.MemorySecureStorage();
            foreach (var type in new[]
            {
                typeof(Microsoft.Maui.ApplicationModel.IVersionTracking), typeof(Microsoft.Maui.Devices.IDeviceInfo),
                typeof(Microsoft.Maui.ApplicationModel.Communication.IEmail), typeof(IFilePicker),
                typeof(IPermissions), typeof(Microsoft.Maui.Devices.Sensors.IGeolocation),
            })
            {
                bindings[type] = EmptyEssential.Create(type);
            }
        }

        public IReadOnlyDictionary<Type, object> Bindings => bindings;

        public T Get<T>() => (T)bindings.GetOrAdd(typeof(T), EmptyEssential.Create);
    }

    /// <summary>An essential with nothing stored: a Get with a default gives that default, tasks complete with empty results.</summary>
    public class EmptyEssential : DispatchProxy
    {
        public static object Create(Type type) =>
            typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes)!
                .MakeGenericMethod(type, typeof(EmptyEssential)).Invoke(null, null);

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            var returnType = targetMethod.ReturnType;
            var defaultValue = Array.FindIndex(targetMethod.GetParameters(), p => p.Name == "defaultValue");
            if (defaultValue >= 0 && returnType.IsAssignableFrom(targetMethod.GetParameters()[defaultValue].ParameterType))
            {
                return args[defaultValue];
            }

            if (returnType == typeof(Task))
            {
                return Task.CompletedTask;
            }

            if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                var result = returnType.GetGenericArguments()[0];
                return typeof(Task).GetMethod(nameof(Task.FromResult))!.MakeGenericMethod(result)
                    .Invoke(null, [result.IsValueType ? Activator.CreateInstance(result) : null]);
            }

            return returnType == typeof(string) ? string.Empty
                : returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
        }
    }
}
