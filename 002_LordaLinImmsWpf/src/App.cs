/*
 * Runs the WPF desktop client as a single instance and hosts the shared Imms application inside
 * it. Main first lets CefSharp run this process as a Chromium subprocess when asked. Otherwise a
 * named wait handle decides whether another instance already owns the app; if so, a protocol link
 * is passed over an IPC channel and the running instance is woken. The first instance configures
 * the shared services through ConfigurePlatform, queues any launch link, starts Chromium and
 * registers the URL scheme, then runs App. OnStartup shows the splash screen and starts Imms.App
 * initialisation in the background, and OnExit clears the user session.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Duende.IdentityModel.OidcClient.Browser;
using FluentValidation;
using LordaLin.Imms;
using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Models;
using LordaLin.Imms.Services;
using LordaLin.Imms.Utilities;
using LordaLin.Imms.Utilities.AppRouter;
using LordaLin.Imms.ViewModels;
using LordaLin.Imms.Views;
using LordaLin.Imms.Wpf.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.SplashScreen;
using Telerik.Windows.Input.Touch;
using LogLevel = Microsoft.Extensions.Logging.LogLevel;

namespace LordaLin.Imms.Wpf;

public partial class App : Application
{
    /// <summary>
    /// Scheme registered with Windows for links that open the app, and used to recognise those
    /// links among command-line arguments.
    /// </summary>
    private const string AppProtocolScheme = "zenvivan";
    /// <summary>
    /// Besides matching arguments, this prefix is also the IPC message type, so the receiving
    /// instance can tell protocol payloads from other messages.
    /// </summary>
    private const string AppProtocolPrefix = $"{AppProtocolScheme}://";
    private const string AppProtocolName = "LordaLin ZenviVan Protocol Handler";
    private const string SplashLogoLightPath = "pack://application:,,,/Resources/Images/ZenvivanLogoSplashLight.png";
    private const string SplashLogoDarkPath = "pack://application:,,,/Resources/Images/ZenvivanLogoSplashDark.png";
    /// <summary>
    /// Passed to ShowWindow to restore a minimized main window to its normal size and position.
    /// </summary>
    private const int ShowWindowNormal = 1;

    /// <summary>
    /// The Fluent preset is applied before InitializeComponent, so it is already set when the
    /// application XAML is processed.
    /// </summary>
    public App()
    {
        WpfThemeManager.ApplyInitialFluentPreset();
        InitializeComponent();

        // We expect to have some kind of validation in the entire application
        ValidatorOptions.Global.DefaultClassLevelCascadeMode = CascadeMode.Continue;
    }

    protected override void OnStartup(StartupEventArgs e)
    {
        // NOTE: This is a hack to force the tablet device (like WACOM Cintiq) to initialize before the window is loaded.
        // If we don't do this, we might have issue in the WISP plugin load in the application which may cause freeze.
        _ = Tablet.TabletDevices;

        // Apply the selected system/light/dark theme before creating the main window.
        WpfThemeManager.Initialize();
        // Must follow WpfThemeManager.Initialize, because ShowSplashScreen reads CurrentTheme to
        // choose the light or dark logo.
        ShowSplashScreen();

        TouchManager.IsEnabled = true;
        base.OnStartup(e);
        // Removes old temporary PDF files left by earlier sessions before any new ones are
        // created.
        PdfDownloadHandler.CleanupOldTempFiles();

        // Register glyph font for Telerik GlyphTextBlock
        RadGlyph.RegisterFont("Segoe MDL2 Assets");
        // Sets the UI thread culture from the saved language before any window text is produced.
        SetupApplicationLocalization();

        // Init and Run happen on the thread pool so the splash screen keeps animating, and the
        // splash is hidden only after both have finished.
        Task.Run(async () =>
        {
            await Imms.App.Init();
            await Imms.App.Run();
            HideSplashScreen();
        }).RunAndForget();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        // Theme shutdown comes first, then the run is marked as terminating before the session is
        // cleared.
        WpfThemeManager.Shutdown();

        AppRunDiagnosticsRecorder.MarkTerminating();

        // NOTE: Fire and forget because we don't want to block the UI thread
        Imms.App.Services.GetRequiredService<AppModel>().ChangeUserSessionAsync(null).RunAndForget();
        base.OnExit(e);
    }

    /// <summary>
    /// WPF requires the entry thread to be single-threaded apartment.
    /// </summary>
    [STAThread]
    public static int Main()
    {
        var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
        // A non-negative status means this process was started as a Chromium subprocess and has
        // finished its work, so it exits with that status and never creates the WPF app.
        var processStatus = CefSharp.BrowserSubprocess.SelfHost.Main(args);

        if (processStatus >= 0)
        {
            return processStatus;
        }

        // NOTE: This is for single instance checking.
        // See https://stackoverflow.com/questions/184084/how-to-force-c-sharp-net-app-to-run-only-one-instance-in-windows
        var ipc = new IpcChannel(typeof(App).FullName!, 8192);
        // Both processes derive the handle name from the App type name, so createdNew is false
        // exactly when another instance already created it.
        var wait = new EventWaitHandle(false, EventResetMode.AutoReset, typeof(App).FullName!, out var createdNew);

        if (!createdNew)
        {
            var wasLaunchedViaProtocol = args.Length == 1 && args[0].StartsWith(AppProtocolPrefix);

            // App already running. Pass protocol payload (if any) and signal to bring it to the front
            if (wasLaunchedViaProtocol)
            {
                // The message is written before the handle is signalled, so it is already readable
                // when the running instance wakes.
                ipc.WriteMessage(new IpcMessage(AppProtocolPrefix, args[0]));
            }

            // NOTE: Signal the other instance
            wait.Set();
            // Bail out. This instance is requested to exit.
            return -1;
        }

        // Baseline for IPC messages: only messages stamped after this instance started, and after
        // the last one it handled, are acted on, so an old or repeated message is not replayed.
        var ipcTimestamp = DateTimeOffset.Now.ToUnixTimeMilliseconds();
        // With an infinite timeout and executeOnlyOnce false, the callback runs every time a
        // second launch signals the auto-reset handle, for the whole life of the process.
        ThreadPool.RegisterWaitForSingleObject(wait, (_, _) =>
        {
            // NOTE: Bring window to front
            Current?.Dispatcher.BeginInvoke(new Action(() =>
            {
                var mainWindow = Current?.MainWindow;
                if (mainWindow is null)
                {
                    return;
                }
                var windowHandle = new System.Windows.Interop.WindowInteropHelper(mainWindow).Handle;
                Win32NativeMethods.SetForegroundWindow(windowHandle);

                // SetForegroundWindow does not restore a minimized window, so an iconic one is
                // also shown normally.
                if (Win32NativeMethods.IsIconic(windowHandle))
                {
                    Win32NativeMethods.ShowWindow(windowHandle, ShowWindowNormal);
                }

                // NOTE: Toggles Topmost to bring the window on top of the others. See https://stackoverflow.com/a/8065450
                Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (Current.MainWindow is null)
                    {
                        return;
                    }
                    Current.MainWindow.Topmost = true;
                    Current.MainWindow.Topmost = false;
                }));

                // NOTE: Raise protocol message sent to the main application
                var message = ipc.ReadMessage();
                if (message != null && message.Timestamp > ipcTimestamp)
                {
                    ipcTimestamp = message.Timestamp;
                    // The message must carry the protocol type and data that parses as an absolute
                    // URI; anything else is ignored after its timestamp has been recorded.
                    if (message.Type == AppProtocolPrefix && Uri.TryCreate(message.Data, UriKind.Absolute, out var uri))
                    {
                        Imms.App.Services.GetRequiredService<IEventBus>().Post(new OpenUriEvent(uri)).RunAndForget();
                        // OAuth callbacks are the OAuth browser's alone; case, device and create-case links go to the app's URI routers.
                        if (!OAuthRedirectUriValidator.IsReservedCallbackNamespace(uri))
                        {
                            Imms.App.Services.GetRequiredService<IAppUriHandler>().Add(uri);
                        }
                    }
                }
            }));
        }, wait, -1, false);

        // Essentials is set before Configure so it is present when the host and its services are
        // built.
        Imms.App.Essentials = Win32EssentialsProvider.Default;

        // Services resolved below depend on this call having built the service provider.
        Imms.App.Configure(ConfigurePlatform);

        // A link the first launch was given is kept by the URI handler and routed once the navigation screen is shown.
        if (args.Length == 1 && args[0].StartsWith(AppProtocolPrefix) && Uri.TryCreate(args[0], UriKind.Absolute, out var launchUri))
        {
            // Only the first instance handles its own launch link here; a second launch sends its
            // link over IPC instead.
            Imms.App.Services.GetRequiredService<IAppUriHandler>().Add(launchUri);
        }

        // NOTE: See https://cefsharp.github.io/cefsharp-faq/#i-get-a-compilation-error-a-corehtmlelement-is-referenced-by-cefsharptouch-please-check-references
        CefHelper.InitializeChromium(Imms.App.Services.GetRequiredService<IPdfFileHandler>().GetCustomScheme);

        // NOTE: Register URL protocol for the application
        // See: https://learn.microsoft.com/en-us/windows/win32/shell/app-registration
        WinAppUrlProtocol.Register(AppProtocolScheme, AppProtocolName);

        Logging.GetLogger<App>().LogInformation("Initialized");

        // The App is constructed only after the services are configured, because OnStartup and
        // OnExit resolve them.
        var application = new App();
        return application.Run();
    }

    /// <summary>
    /// This handler is subscribed before the crash-reporting handler in ConfigurePlatform. Once it
    /// marks this known framework fault as handled, the crash-reporting handler sees Handled and
    /// skips reporting it.
    /// </summary>
    private static void RegisterWpfPopupStylusCaptureCrashGuard()
    {
        ExceptionHandler.HandleException += (_, args) =>
        {
            if (args.Handled)
            {
                return;
            }

            if (!IsWpfPopupStylusCaptureCrash(args.Exception))
            {
                return;
            }

            Logging.GetLogger<App>().LogWarning(args.Exception,
                "Handled WPF framework popup/stylus capture NullReferenceException.");
            args.TrySetHandled();
        };
    }

    /// <summary>
    /// Returns true only when the root cause is a NullReferenceException whose stack trace contains
    /// all four markers; one missing marker, a null root or an empty stack trace gives false.
    /// </summary>
    private static bool IsWpfPopupStylusCaptureCrash(Exception exception)
    {
        var rootException = exception.GetExceptionCause();
        if (rootException is not null && !(rootException is NullReferenceException))
        {
            return false;
        }

        var stackTrace = rootException?.StackTrace;
        if (string.IsNullOrWhiteSpace(stackTrace))
        {
            return false;
        }

        return StackTraceContains(stackTrace, "WispStylusDevice")
            && StackTraceContains(stackTrace, "Popup")
            && StackTraceContains(stackTrace, "ChangeStylusCapture")
            && StackTraceContains(stackTrace, "OnLostMouseCapture");
    }

    /// <summary>
    /// Ordinal comparison matches the exact case of framework type and method names.
    /// </summary>
    private static bool StackTraceContains(string stackTrace, string value)
    {
        return stackTrace.Contains(value, StringComparison.Ordinal);
    }

    /// <summary>
    /// Called back by Imms.App.Configure with the host builder, it wires up crash reporting,
    /// exception handlers, logging and the Windows implementations of shared services.
    /// </summary>
    private static void ConfigurePlatform(IHostBuilder hb)
    {
        Imms.App.ConfigureSentryCrashReportingAsync().RunAndForget();
        Imms.App.ConfigureAppCenterAnalyticsAsync().RunAndForget();
        RegisterWpfPopupStylusCaptureCrashGuard();

        Dispatcher.CurrentDispatcher.UnhandledException += (_, args) =>
        {
            if (args.Handled)
            {
                return;
            }
            // The dispatcher exception counts as handled only when ExceptionHandler reports that
            // it dealt with it; otherwise WPF's default unhandled behaviour continues.
            if (ExceptionHandler.OnUnhandledException(args.Exception, terminating: true))
            {
                args.Handled = true;
            }
        };

        // NOTE: We want to handle any exceptions that do not come from WPF Dispatcher so that we could send crash report.
        ExceptionHandler.HandleException += (_, args) =>
        {
            if (args.Handled)
            {
                return;
            }
            // A failure while reporting the crash, such as a service that cannot be resolved, goes
            // to OnIgnoredException so it does not escape the exception handler.
            try
            {
                if (BranchBehaviors.IsSentryCrashReportingEnabled)
                {
                    CrashHelper.TrackCrash(
                        args.Exception,
                        Imms.App.Services.GetRequiredService<IHasUserSession>().UserSession
                    );
                }
            }
            catch (Exception exc)
            {
                ExceptionHandler.OnIgnoredException(exc);
            }
        };

        hb.ConfigureLogging(cfg =>
        {
            // Entity Framework Core categories log only warnings and above, even when console
            // logging is at Debug.
            cfg.AddFilter("Microsoft.EntityFrameworkCore", LogLevel.Warning);

            // NOTE: Emit console only when there is a console, otherwise it will crash.
            // See: https://stackoverflow.com/a/57169000
            if (Win32NativeMethods.GetConsoleWindow() != IntPtr.Zero)
            {
                cfg.AddConsole().SetMinimumLevel(LogLevel.Debug);
            }
        });

        hb.ConfigureServices(cfg =>
        {
            cfg.AddSingleton<IMemoryUsageProvider, WinMemoryUsageProvider>();
            cfg.AddSingleton<IConfirmationPresenter, WpfConfirmationPresenter>();

#pragma warning disable IL2026
            // The concrete type is a singleton and each interface resolves to it, so one presenter
            // instance acts as both IViewPresenter and IViewModelNavigator; the same pattern
            // follows below.
            cfg.AddSingleton<WpfViewPresenter>();
            cfg.AddSingleton<IViewPresenter>(p => p.GetRequiredService<WpfViewPresenter>());
            cfg.AddSingleton<IViewModelNavigator>(p => p.GetRequiredService<WpfViewPresenter>());
#pragma warning restore IL2026

            cfg.AddSingleton<WpfOAuthProvider>();
            cfg.AddSingleton<IOAuthProvider>(p => p.GetRequiredService<WpfOAuthProvider>());
            // Transient, so every resolution of IBrowser creates a new OAuth browser.
            cfg.AddTransient<IBrowser, WpfOAuthBrowser>();

            cfg.AddSingleton<IPkiAuthenticationSetup, Win32PkiSetup>();

            cfg.AddSingleton<WinFilePresenter>();
#pragma warning disable IL2026
            cfg.AddSingleton<IFilePresenter>(p => p.GetRequiredService<WinFilePresenter>());
            // Registered as an IAppInitializer, so the app's initialisation step can set up the
            // file presenter.
            cfg.AddSingleton<IAppInitializer, FilePresenterInitializer>();
#pragma warning restore IL2026
            cfg.AddSingleton<WinFileShareHelper>();
            cfg.AddSingleton<IFileShareHelper>(p => p.GetRequiredService<WinFileShareHelper>());

            cfg.AddSingleton<WinBarcodeScanner>();
            cfg.AddSingleton<IBarcodeScanner>(p => p.GetRequiredService<WinBarcodeScanner>());
            cfg.AddSingleton<WinDrawingSnapshotProvider>();
            cfg.AddSingleton<IDrawingSnapshotProvider>(p => p.GetRequiredService<WinDrawingSnapshotProvider>());
            cfg.AddSingleton<ThumbnailManager>();
            cfg.AddSingleton<IThumbnailManager>(p => p.GetRequiredService<ThumbnailManager>());
            cfg.AddSingleton<WinPdfFileHandler>();
            cfg.AddSingleton<IPdfFileHandler>(p => p.GetRequiredService<WinPdfFileHandler>());
            cfg.AddSingleton<WinNetworkManager>();
            cfg.AddSingleton<INetworkManager>(p => p.GetRequiredService<WinNetworkManager>());
            cfg.AddSingleton<WpfSupportedLanguageTranslations>();
            cfg.AddSingleton<ISupportedLanguageTranslations>(p =>
                p.GetRequiredService<WpfSupportedLanguageTranslations>());
            cfg.AddSingleton<WinPdfFormBulkManager>();
            cfg.AddSingleton<IPdfFormBulkManager>(p => p.GetRequiredService<WinPdfFormBulkManager>());

            cfg.AddSingleton<WpfBackupExclusionService>();
            cfg.AddSingleton<IBackupExclusionService>(p => p.GetRequiredService<WpfBackupExclusionService>());
        });
    }

    private static void ShowSplashScreen()
    {
        var context = (SplashScreenDataContext)RadSplashScreenManager.SplashScreenDataContext;
        context.Footer = typeof(App).Assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        context.ImagePath = WpfThemeManager.CurrentTheme == AppTheme.Dark
            ? SplashLogoDarkPath
            : SplashLogoLightPath;
        context.ImageStretch = System.Windows.Media.Stretch.Uniform;
        context.ImageWidth = 560;
        context.ImageHeight = 144;
        context.Content = $"{AppResources.ProgressPreparingYourWork}...";
        context.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
        context.IsProgressBarVisible = true;
        context.IsIndeterminate = true;
        RadSplashScreenManager.Show();
    }

    /// <summary>
    /// Called from the background task in OnStartup, so activating the window is marshalled to the
    /// UI thread, and Invoke blocks until that is done.
    /// </summary>
    private static void HideSplashScreen()
    {
        // NOTE: Close is asynchronous which may cause issues when it's closed after double clicking the application that has a windows locking the file
        RadSplashScreenManager.Close();
        Current.Dispatcher.Invoke(() => Current.GetActiveWindow()?.Activate());
    }

    private static void SetupApplicationLocalization()
    {
        var directory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // The saved language lives under the roaming AppData folder in a fixed subfolder.
        var localizationPath = Path.Combine(directory, "com.lordalin.mobile.zenvivan",
            AppConstants.ApplicationLocalizationStorageFile);
        // The file holds a culture name; if the file is missing the default localisation is used,
        // and a name that CultureInfo does not recognise throws here during startup.
        var culture = new CultureInfo(File.Exists(localizationPath)
            ? File.ReadAllText(localizationPath)
            : AppConstants.DefaultApplicationLocalization);
        Thread.CurrentThread.CurrentCulture = culture;
        Thread.CurrentThread.CurrentUICulture = culture;
    }
}
