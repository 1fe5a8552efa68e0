using System.Collections.Concurrent;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using ImmsServer;
using Duende.IdentityModel.OidcClient.Browser;
using LordaLin.Imms.Client;
using LordaLin.Imms.Renderers.Extensions;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Maui.Storage;
using ReactiveUI;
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

    private static readonly Lazy<Task<WebApplication>> ServerStart = new(StartServerAsync);

    /// <summary>The stand-in server the started program logs in to, started once for the run.</summary>
    public static Task<WebApplication> Server => ServerStart.Value;

    /// <summary>The stand-in's state: what reached the server.</summary>
    public static async Task<ServerState> ServerStateAsync() => (await Server).Services.GetRequiredService<ServerState>();

    /// <summary>
    /// Starts the stand-in as the README does and trusts the certificate it wrote, as the README's steps do for
    /// this user (the user's root store, which .NET's chain checks read on this machine too); the trust is
    /// taken back when the run ends.
    /// </summary>
    private static async Task<WebApplication> StartServerAsync()
    {
        var app = StandIn.Build(["--Port=0"]);
        await app.StartAsync();
        var certificate = X509CertificateLoader.LoadCertificateFromFile(StandIn.CertificateFile(app));
        using (var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
        }

        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            using var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            store.Remove(certificate);
        };
        return app;
    }

    /// <summary>
    /// The session opened where the user opens it: on the login screen, the stand-in's printed HTTPS address, its
    /// Internal provider, the user's name and password, then LoginUser. Returns the navigation screen once the
    /// session's first download is over. An open session of another user is logged out first.
    /// </summary>
    public static async Task<NavigationViewModel> LoggedInAsync(string userName = "tech", string password = "tech-pass", string providerName = "Internal")
    {
        await Started;
        var appModel = App.Services.GetRequiredService<AppModel>();
        var main = Presenter.Shown.OfType<MainViewModel>().Last();
        if (appModel.UserSession is { } open)
        {
            if (open.UserName == userName && !main.IsApplicationPreloading &&
                Presenter.Shown.OfType<NavigationViewModel>().LastOrDefault(Presenter.ViewModelStore.Contains) is { } shown)
            {
                return shown;
            }

            await appModel.EndUserSessionAsync(open);
        }

        var address = StandIn.HttpsAddress(await Server);
        var login = await UntilAsync(() => Presenter.ViewModelStore.OfType<LoginViewModel>().FirstOrDefault());
        login.ServerUri = address.ToString();
        var provider = await UntilAsync(() => login.AuthenticationProviders.Items.FirstOrDefault(p => p.Name == providerName));
        login.SetSelectedAuthenticationProvider(provider);
        login.Username = userName;
        login.Password = password;
        var shownBefore = Presenter.Shown.Count();
        await login.LoginUser.Execute().ToTask();

        // The session's navigation screen, shown after the download its login runs (a first download, or none for
        // a session that resumes its stored data).
        var navigation = await UntilAsync(
            () => Presenter.Shown.OfType<MainViewModel>().Last() is { IsApplicationPreloading: false }
                ? Presenter.Shown.Skip(shownBefore).OfType<NavigationViewModel>()
                    .LastOrDefault(n => Presenter.ViewModelStore.Contains(n) && ((IViewModel)n).Metadata.Activated)
                : null,
            seconds: 120);
        Assert.True(navigation != null, login.ErrorMessage + " | " + string.Join(", ", Presenter.Shown.OfType<MessageViewModel>().Select(m => m.MessageText)));
        return navigation;
    }

    /// <summary>What <paramref name="find"/> finds once it finds it, polled until the time is up (then null).</summary>
    public static async Task<T> UntilAsync<T>(Func<T> find, int seconds = 30) where T : class
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        T found;
        while ((found = find()) == null && DateTime.UtcNow < deadline)
        {
            await Task.Delay(50);
        }

        return found;
    }

    private static async Task StartAsync()
    {
        var root = Directory.CreateTempSubdirectory("imms-start-").FullName;
        App.Essentials = new PlatformEssentials(root);
        // The APS SDK's base address setting points the SDK (Autodesk sign-in, Data Management) at the stand-in, as the README says.
        Environment.SetEnvironmentVariable(Autodesk.SDKManager.SDKManager.BaseAddressSetting, StandIn.HttpsAddress(await Server).OriginalString);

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
        cfg.AddSingleton<IBrowser, SignInBrowser>();
        cfg.AddSingleton<IOAuthProvider, PlatformOAuthProvider>();
        cfg.AddSingleton<IDrawingSnapshotProvider, DrawingViewSnapshotProvider>();
        // The outside hosts of the remote-drawing stores (graph.microsoft.com, *.sharepoint.com, developer.api.autodesk.com) are the stand-in on this
        // machine, as a hosts entry and a trusted certificate make them: the program's registry (as the core registers it)
        // picks the connector, which reaches them on a client connecting here.
        cfg.AddSingleton<LordaLin.Imms.Utilities.RemoteDrawings.IRemoteDrawingConnectorRegistry>(p => new ThroughThisMachine(
            new LordaLin.Imms.Utilities.RemoteDrawings.UserSessionRemoteDrawingConnectorRegistry(p.GetRequiredService<IHasUserSession>(),
                p.GetRequiredService<LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc.IAutodeskAccDataManagementClientFactory>(),
                p.GetRequiredService<LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc.AutodeskAccRemoteDrawingAuthorizationService>(),
                p.GetRequiredService<LordaLin.Imms.Data.IDataActionExecutor>())));
        cfg.AddSingleton<LordaLin.Imms.Services.IPkiAuthenticationSetup, ClosedCertificateDialog>();
        // The platform's own services (Windows memory, files, scanner, snapshots, ...) hold nothing here.
        foreach (var type in new[]
        {
            typeof(INetworkManager), typeof(IMemoryUsageProvider), typeof(IConfirmationPresenter),
            typeof(IFilePresenter), typeof(IFileShareHelper), typeof(IBarcodeScanner), typeof(IThumbnailManager),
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

        /// <summary>The frames (Tag) the WPF views declare for the screens whose code finds them by frame (the export's list).</summary>
        private static readonly Dictionary<Type, string> Frames = new()
        {
            [typeof(CaseListViewModel)] = "CenterFrame", [typeof(DrawingViewModel)] = "CenterFrame", [typeof(DrawingItemsTabContainerViewModel)] = "RightFrame",
        };

        private sealed class Frame : ViewPresentationAttribute;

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
            // MainViewModel's view is the main window (WindowId "MainWindow"): shown again, WPF's presenter gives the open
            // window the new view model and releases the one it had, and the window disposes the view in its MainView
            // (the navigation screen), whose view model goes through its closing lifecycle and is released.
            if (request.ViewModel is MainViewModel && shown.OfType<MainViewModel>().LastOrDefault(ViewModelStore.Contains) is IViewModel replaced)
            {
                replaced.Release();
                foreach (var navigation in ViewModelStore.OfType<NavigationViewModel>().ToList())
                {
                    Destroy(navigation);
                }
            }

            // WpfViewPresenter gives the view model its view's presentation: the frame its view's ContentPresentation names.
            // The frame's content control holds one view: the view it held is disposed and its view model released.
            if (Frames.TryGetValue(request.ViewModel.GetType(), out var frame))
            {
                foreach (var held in ViewModelStore.Where(v => v != request.ViewModel && v.Metadata.Presentation?.Tag == frame).ToList())
                {
                    Destroy(held);
                }

                request.ViewModel.Metadata.Presentation = new Frame { Tag = frame };
            }

            shown.Add(request.ViewModel);
            var viewModel = (ViewModel)request.ViewModel;
            // A WPF view's lifecycle on load, and ReactiveUI's activation of its view model.
            viewModel.OnViewState(ViewState.Created);
            viewModel.OnViewState(ViewState.Appearing);
            viewModel.OnViewState(ViewState.Appeared);
            ((ReactiveUI.IActivatableViewModel)viewModel).Activator.Activate();
            return Task.FromResult(true);
        }

        /// <summary>As WpfViewPresenter closes a view: the view's closing lifecycle, then the view model's release.</summary>
        protected override Task<bool> OnCloseViewRequest(IViewModel viewModel, Type viewType, CancellationToken ct)
        {
            Destroy(viewModel);
            return Task.FromResult(true);
        }

        private static void Destroy(IViewModel viewModel)
        {
            if (viewModel.Metadata.ViewState is not (ViewState.Disappeared or ViewState.Destroyed))
            {
                viewModel.OnViewState(ViewState.Disappearing);
                viewModel.OnViewState(ViewState.Disappeared);
            }

            viewModel.OnViewState(ViewState.Destroyed);
            viewModel.Release();
        }
    }

    /// <summary>
    /// WPF's WinDrawingSnapshotProvider: the open drawing view's snapshot, as DrawingViewerView.GetSnapshot takes it (the
    /// drawing's scene, put in snapshot state, rendered whole at the export's size to a PNG file the artifact owns).
    /// </summary>
    private sealed class DrawingViewSnapshotProvider : IDrawingSnapshotProvider
    {
        public Task<DrawingSnapshotArtifact> Snapshot(PdfExportConfiguration configuration, CancellationToken ct = default)
        {
            if (Presenter.ViewModelStore.OfType<DrawingViewModel>().FirstOrDefault(it => it.Drawing != null) is not { } viewModel)
            {
                return Task.FromResult<DrawingSnapshotArtifact>(null);
            }

            viewModel.UpdateDrawingForSnapshot(false);
            try
            {
                var size = viewModel.Drawing.Info.Size;
                var dimensions = DrawingSnapshotSizing.Calculate(size.Width, size.Height, configuration);
                var path = Path.Combine(Path.GetTempPath(), "DrawingSnapshots", $"{Guid.NewGuid():N}.png");
                new LordaLin.Imms.Renderers.SplnxScene(new LordaLin.Imms.Renderers.SplnxRenderer(viewModel.Drawing, viewModel.SceneObjects.Items.ToArray()))
                    .SnapshotToFile(size.Width, size.Height, dimensions.Width, dimensions.Height, path);
                return Task.FromResult(new DrawingSnapshotArtifact(path, dimensions.Width, dimensions.Height, true));
            }
            finally
            {
                viewModel.UpdateDrawingForSnapshot(true);
            }
        }
    }

    private sealed class ThroughThisMachine(LordaLin.Imms.Utilities.RemoteDrawings.IRemoteDrawingConnectorRegistry registry)
        : LordaLin.Imms.Utilities.RemoteDrawings.IRemoteDrawingConnectorRegistry
    {
        public async Task<LordaLin.Imms.Utilities.RemoteDrawings.IRemoteDrawingConnector> GetConnectorAsync(Uri uri, CancellationToken ct = default)
        {
            var picked = await registry.GetConnectorAsync(uri, ct);
            if (picked is not (LordaLin.Imms.Utilities.RemoteDrawings.SharePoint.SharePointRemoteDrawingConnector or LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc.AutodeskAccRemoteDrawingConnector))
                return picked;
            var server = await Server;
            var https = StandIn.HttpsAddress(server);
            var thumbprint = server.Services.GetRequiredService<X509Certificate2>().Thumbprint;
            var http = new HttpClient(new SocketsHttpHandler
            {
                AllowAutoRedirect = false,
                ConnectCallback = async (_, token) =>
                {
                    var socket = new System.Net.Sockets.Socket(System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp) { NoDelay = true };
                    await socket.ConnectAsync(https.Host, https.Port, token);
                    return new System.Net.Sockets.NetworkStream(socket, ownsSocket: true);
                },
                SslOptions = new System.Net.Security.SslClientAuthenticationOptions
                {
                    RemoteCertificateValidationCallback = (_, certificate, _, _) => certificate?.GetCertHashString() == thumbprint,
                },
            });
            return picked is LordaLin.Imms.Utilities.RemoteDrawings.SharePoint.SharePointRemoteDrawingConnector
                ? new LordaLin.Imms.Utilities.RemoteDrawings.SharePoint.SharePointRemoteDrawingConnector(picked.Configuration, http)
                : new LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc.AutodeskAccRemoteDrawingConnector(picked.Configuration,
                    App.Services.GetRequiredService<LordaLin.Imms.Utilities.RemoteDrawings.AutodeskAcc.IAutodeskAccDataManagementClientFactory>(), picked.AuthorizationService, http);
        }
    }

    /// <summary>WPF's Win32PkiSetup, its certificate dialog closed by the user without a choice: it reports that as a cancel.</summary>
    private sealed class ClosedCertificateDialog : LordaLin.Imms.Services.IPkiAuthenticationSetup
    {
        public Task SetupCertificate(Uri serverUri, CancellationToken ct = default) => throw new OperationCanceledException();
    }

    private sealed class PlatformOAuthProvider(IOAuthSecureStorage storage, Func<IBrowser> browserProvider)
        : OAuthProvider("imms-test://oauth2redirect/", LoginParametersClientType.Windows, storage, browserProvider);

    /// <summary>The system browser where the user signs in to the identity provider: it opens the start page and hands back where the provider redirects.</summary>
    private sealed class SignInBrowser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default)
        {
            using var http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            using var response = await http.GetAsync(options.StartUrl, cancellationToken);
            return response.Headers.Location is { } redirect
                ? new BrowserResult { ResultType = BrowserResultType.Success, Response = redirect.OriginalString }
                : new BrowserResult { ResultType = BrowserResultType.UnknownError };
        }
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
            // What Win32EssentialsProvider binds besides, as this machine can answer: a clipboard in memory, the test
            // program's own info, and a map, share sheet and browser that take each request (Asked) and open nothing.
            bindings[typeof(Microsoft.Maui.ApplicationModel.DataTransfer.IClipboard)] = new MemoryClipboard();
            bindings[typeof(Microsoft.Maui.ApplicationModel.IAppInfo)] = new TestAppInfo();
            bindings[typeof(Microsoft.Maui.ApplicationModel.IMap)] = Asked.Create<Microsoft.Maui.ApplicationModel.IMap>();
            bindings[typeof(Microsoft.Maui.ApplicationModel.DataTransfer.IShare)] = Asked.Create<Microsoft.Maui.ApplicationModel.DataTransfer.IShare>();
            bindings[typeof(Microsoft.Maui.ApplicationModel.IBrowser)] = Asked.Create<Microsoft.Maui.ApplicationModel.IBrowser>();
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

    private sealed class MemoryClipboard : Microsoft.Maui.ApplicationModel.DataTransfer.IClipboard
    {
        private string text;
        public bool HasText => !string.IsNullOrEmpty(text);
        public event EventHandler<EventArgs> ClipboardContentChanged;
        public Task SetTextAsync(string value)
        {
            text = value;
            ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
            return Task.CompletedTask;
        }

        public Task<string> GetTextAsync() => Task.FromResult(text);
    }

    private sealed class TestAppInfo : Microsoft.Maui.ApplicationModel.IAppInfo
    {
        public string PackageName => "LordaLin.ZenviVan";
        public string Name => "ZenviVan";
        public string VersionString => Version.ToString();
        public Version Version => typeof(App).Assembly.GetName().Version;
        public string BuildString => VersionString;
        public void ShowSettingsUI() { }
        public Microsoft.Maui.ApplicationModel.AppTheme RequestedTheme => Microsoft.Maui.ApplicationModel.AppTheme.Light;
        public Microsoft.Maui.ApplicationModel.AppPackagingModel PackagingModel => Microsoft.Maui.ApplicationModel.AppPackagingModel.Unpackaged;
        public Microsoft.Maui.ApplicationModel.LayoutDirection RequestedLayoutDirection => Microsoft.Maui.ApplicationModel.LayoutDirection.LeftToRight;
    }

    /// <summary>A platform service that keeps what it was asked (the method and its arguments) and answers as done (true, or empty).</summary>
    public class Asked : DispatchProxy
    {
        public static readonly ConcurrentQueue<(string Method, object[] Args)> Requests = new();

        public static T Create<T>() => DispatchProxy.Create<T, Asked>();

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Requests.Enqueue((targetMethod.Name, args));
            return targetMethod.ReturnType == typeof(Task<bool>) ? Task.FromResult(true) : EmptyEssential.Answer(targetMethod, args);
        }
    }

    /// <summary>An essential with nothing stored: a Get with a default gives that default, tasks complete with empty results.</summary>
    public class EmptyEssential : DispatchProxy
    {
        public static object Create(Type type) =>
            typeof(DispatchProxy).GetMethod(nameof(DispatchProxy.Create), 2, Type.EmptyTypes)!
                .MakeGenericMethod(type, typeof(EmptyEssential)).Invoke(null, null);

        protected override object Invoke(MethodInfo targetMethod, object[] args) => Answer(targetMethod, args);

        internal static object Answer(MethodInfo targetMethod, object[] args)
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
