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
/// The program's start as WPF's App.Main runs it (set App.Essentials, App.Configure(ConfigurePlatform),
/// then Init and Run), with only the platform's part supplied here: essentials over temporary folders
/// and a ConfigurePlatform that registers what WPF's does, its view presenter replaced by one that
/// records what it is asked to show.
/// </summary>
public class StartTests
{
    [Fact]
    public async Task Start_ShowsTheMainViewModel_ThenLoginWithNoStoredSession_AndRefusesASecondConfigure()
    {
        var root = Directory.CreateTempSubdirectory("imms-start-").FullName;
        App.Essentials = new PlatformEssentials(root);

        App.Configure(ConfigurePlatform);
        await App.Init();
        await App.Run();

        var presenter = App.Services.GetRequiredService<RecordingViewPresenter>();
        Assert.IsType<MainViewModel>(presenter.Shown.First());
        // MainViewModel asks for the login screen once its view is created and no profile holds a session.
        Assert.IsType<LoginViewModel>(await presenter.NextShownAsync(1));

        // Configure runs once a process: a second call would replace the provider the singletons hold.
        Assert.Throws<InvalidOperationException>(() => App.Configure(ConfigurePlatform));
    }

    /// <summary>What WPF's ConfigurePlatform registers for the start, with the recording presenter.</summary>
    private static void ConfigurePlatform(IHostBuilder hostBuilder) => hostBuilder.ConfigureServices((_, cfg) =>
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
    private sealed class RecordingViewPresenter(IViewModelFactory viewModelFactory, IViewModelStore viewModelStore, IViewTypeResolver viewTypeResolver)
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

    /// <summary>
    /// A fresh install's platform: files under a temporary folder, the main thread is the caller's, and
    /// every other essential (device info, version tracking, preferences, secure storage, connectivity, ...)
    /// holds nothing yet, so it answers each call with the caller's default or an empty value.
    /// </summary>
    private sealed class PlatformEssentials : IMauiEssentialsProvider
    {
        private readonly ConcurrentDictionary<Type, object> bindings = new();

        public PlatformEssentials(string root)
        {
            bindings[typeof(IFileSystem)] = new TempFileSystem(root);
            bindings[typeof(IMainThread)] = new CallerMainThread();
            foreach (var type in new[]
            {
                typeof(Microsoft.Maui.ApplicationModel.IVersionTracking), typeof(Microsoft.Maui.Devices.IDeviceInfo),
                typeof(IPreferences), typeof(ISecureStorage), typeof(Microsoft.Maui.Networking.IConnectivity),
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
            var parameters = targetMethod.GetParameters();
            if (parameters.Length > 0 && parameters[^1].Name == "defaultValue" && returnType.IsAssignableFrom(parameters[^1].ParameterType))
            {
                return args[^1];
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
