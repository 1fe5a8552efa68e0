namespace LordaLin.Imms
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;
    using Actions;
    using Actions.Queue;
    using Client;
    using CompiledModel;
    using Data;
    using DbUp.Engine;
    using Diagnostics;
    using Duende.IdentityModel.OidcClient.Browser;
    using Microsoft.EntityFrameworkCore;
    using Microsoft.EntityFrameworkCore.Diagnostics;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using Microsoft.Extensions.Logging;
    using Microsoft.Maui.ApplicationModel;
    using Microsoft.Maui.Devices;
    using Microsoft.Maui.Storage;
    using Models;
    using ReactiveUI;
    using Sentry;
    using Serilog;
    using Services;
    using Splat;
    using Splat.Microsoft.Extensions.DependencyInjection;
    using Splat.Microsoft.Extensions.Logging;
    using Utilities;
    using Utilities.AppRouter;
    using Utilities.DataLoader;
    using Utilities.RemoteDrawings;
    using Utilities.RemoteDrawings.AutodeskAcc;
    using ViewModels;
    using Views;
    using IBrowser = Duende.IdentityModel.OidcClient.Browser.IBrowser;

    /// <summary>
    /// Represents the application.
    /// </summary>
    public static class App
    {
        #pragma warning disable SA1131 // Use readable conditions
        const string LogsDir = "Logs";
        const string ProfilesDir = "Profiles";
        static IServiceProvider? services;

        /// <summary>
        /// Gets or sets a value indicating whether is bootstraped by background worker.
        /// </summary>
        /// <value><c>true</c> if this instance is worker; otherwise, <c>false</c>.</value>
        public static bool IsWorker { get; set; }

        /// <summary>
        /// Gets the Service Provider instance to get the instance of registered objects.
        /// </summary>
        /// <value>The Service Provider instance.</value>
        public static IServiceProvider Services => services ?? throw new InvalidOperationException();

        /// <summary>
        /// Sets the service provider.
        /// </summary>
        /// <param name="serviceProvider">Instance of a <see cref="IServiceProvider"/> object.</param>
        public static void SetServiceProvider(IServiceProvider serviceProvider) => services = serviceProvider;

        /// <summary>
        /// Configures the application.
        /// </summary>
        /// <param name="configureDelegate">A delegate used to configure the host builder.</param>
        public static void Configure(Action<IHostBuilder>? configureDelegate = null)
        {
            // Configure may run only once per process; a second call would rebuild the host and
            // replace the provider that existing singletons already hold.
            if (services is not null)
            {
                throw new InvalidOperationException(nameof(services));
            }

            // https://github.com/ericsink/SQLitePCL.raw/issues/153#issuecomment-489343242
            #pragma warning disable CA1416
            SQLitePCL.Batteries_V2.Init();
            #pragma warning restore CA1416

            // Cancellation is treated as normal flow so cancelled operations are not reported as
            // crashes.
            ExceptionHandler.SuppressOperationCanceledException();

            // Storage-full errors are marked handled here, before Install, so a full disk does not
            // count as an unhandled crash. Only exceptions not already handled by an earlier
            // subscriber are examined.
            ExceptionHandler.HandleException += (_, args) =>
            {
                if (!args.Handled)
                {
                    switch (args.Exception.GetExceptionCause())
                    {
                        case StorageFullException:
                            args.TrySetHandled();
                            break;
                    }
                }
            };

            ExceptionHandler.Install();

            // Errors that reach ReactiveUI pipelines are routed to the shared handler as
            // non-terminating and unobserved instead of being rethrown.
            RxApp.DefaultExceptionHandler = Observer.Create<Exception>(e => ExceptionHandler.OnUnhandledException(e, isTerminating: false, unobserved: true));

            Essentials.Get<IVersionTracking>().Track();

            var fileSystem = Essentials.Get<IFileSystem>();

            // The data and cache directories must exist before the host uses the data directory as
            // its content root and before the log file is written under the cache directory.
            if (!Directory.Exists(fileSystem.AppDataDirectory))
            {
                Directory.CreateDirectory(fileSystem.AppDataDirectory);
            }

            if (!Directory.Exists(fileSystem.CacheDirectory))
            {
                Directory.CreateDirectory(fileSystem.CacheDirectory);
            }

            var hostBuilder = new HostBuilder()
                .UseContentRoot(fileSystem.AppDataDirectory)
                .ConfigureHostConfiguration(cfg => cfg.SetBasePath(fileSystem.AppDataDirectory))
                .ConfigureServices(ConfigureServices)
                .ConfigureLogging(
                    (_, cfg) =>
                    {
                        cfg.SetMinimumLevel(Microsoft.Extensions.Logging.LogLevel.Information);

                        // Log files roll at 6 MiB (6 * 1024 * 1024 = 6291456 bytes) and at most 10
                        // files are kept, so logs take up to about 60 MiB. Writes are buffered and
                        // flushed every second, so up to a second of entries can be lost if the
                        // process dies.
                        var serilogSink = new SerilogSink(() => new LoggerConfiguration()
                            .WriteTo.File(
                                Path.Combine(fileSystem.CacheDirectory, LogsDir, "zenvivan.log"),
                                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:u3}] {SourceContext}[{ThreadId}]: {Message:lj}{NewLine}{Exception}",
                                fileSizeLimitBytes: 6 * 1024 * 1024,
                                buffered: true,
                                flushToDiskInterval: TimeSpan.FromSeconds(1),
                                rollOnFileSizeLimit: true,
                                retainedFileCountLimit: 10)
                            .Filter.ByExcluding(LordaLin.Imms.Utilities.SerilogFilters.ExcludePocoWarnings)
                            .CreateLogger());

                        // The sink is also registered as a service so other code can reach the
                        // same file logger.
                        cfg.Services
                            .AddSingleton<ISerilogSink>(serilogSink);

                        // Microsoft categories are raised to Warning so framework and EF Core
                        // chatter does not fill the log files.
                        cfg.AddSerilog(
                            new LoggerConfiguration()
                                .MinimumLevel.Information()
                                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
                                .Enrich.FromLogContext()
                                .Enrich.WithThreadId()
                                .WriteTo.Sink(serilogSink)
                                .CreateLogger());
                    });

            // The optional delegate runs last, so it can override any registration or logging
            // setting made above.
            if (configureDelegate is not null)
            {
                configureDelegate(hostBuilder);
            }

            var host = hostBuilder.Build();

            services = host.Services;

            // Logging only resolves the factory when it is asked for one, so this must be set
            // before any Logging.GetLogger call, such as the one in LogAppBanner.
            Logging.FactoryProvider = () => services.GetRequiredService<ILoggerFactory>();

            services.UseMemoryLogger();
            services.UseLowMemoryEventLogger();
            services.UseSessionMemoryCacheLowMemoryEventHandler();
            services.GetRequiredService<INetworkClientResetService>();

            // Touch the Serilog log pipeline synchronously before file I/O or EF touch it anywhere else.
            services.GetRequiredService<IAppRunDiagnostics>().StartRun();

            // Crash handlers run in the order they are subscribed: first the run diagnostics mark,
            // then the profile and Sentry record, and last the logger disposal, which flushes the
            // buffered log files. Each handler catches its own failure so that a throw in one does
            // not stop the next.
            ExceptionHandler.UnhandledException += (_, args) =>
            {
                try
                {
                    AppRunDiagnosticsRecorder.MarkManagedCrash(args.Exception);
                }
                catch (Exception loggingEx)
                {
                    ExceptionHandler.OnIgnoredException(loggingEx);
                }
            };

            ExceptionHandler.UnhandledException += (_, args) =>
            {
                try
                {
                    var userSession = Services.GetRequiredService<IHasUserSession>().UserSession;

                    // The user session will be null if the app crashes before the session has been initialized.
                    // If that happens there's nothing we can do for Sentry.
                    if (userSession is null)
                    {
                        return;
                    }

                    // The crash flag and log are set on the user profile so they can be found on
                    // the next start.
                    userSession.UserProfile.LastSessionCrashed = true;

                    if (BranchBehaviors.IsCrashLoggingEnabled)
                    {
                        userSession.UserProfile.LastSessionCrashLog = LordaLin.Imms.Data.Entities.CrashLog.GenerateCrashLog(args.Exception, userSession);
                    }

                    if (BranchBehaviors.IsSentryCrashReportingEnabled)
                    {
                        CrashHelper.TrackCrash(args.Exception, userSession, shouldCrash: true);
                    }
                }
                catch (Exception exception)
                {
                    ExceptionHandler.OnIgnoredException(exception);
                }
            };

            ExceptionHandler.UnhandledException += (_, _) =>
            {
                try
                {
                    var loggerProviders = Services.GetServices<ILoggerProvider>();

                    foreach (var loggerProvider in loggerProviders)
                    {
                        // Disposing the providers flushes the buffered file sink before the
                        // process ends; without it, the last second of log entries could be lost.
                        loggerProvider.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHandler.OnIgnoredException(ex);
                }
            };

            services.UseMicrosoftDependencyResolver();

            var serviceHttpClientFactory = services.GetService<IZenviVanClientFactory>();

            if (serviceHttpClientFactory is not null)
            {
                var deviceInfo = Essentials.Get<IDeviceInfo>();
                serviceHttpClientFactory.UserAgent = $"{AppResources.ZenviVan}/{typeof(App).Assembly.GetName().Version} ({deviceInfo.Platform}/{deviceInfo.VersionString})";
            }

            LogAppBanner();
        }

        static void ConfigureServices(HostBuilderContext ctx, IServiceCollection cfg)
        {
            cfg
                .AddSingleton(TimeProvider.System)
                .AddSingleton<IServiceFactory, ServiceFactory>()
                .AddSingleton<MemoryLogger>()
                .AddSingleton<LordaLin.Imms.Diagnostics.LoginDiagnosticLog>()
                .AddSingleton<ILoggerProvider>(p => p.GetRequiredService<LordaLin.Imms.Diagnostics.LoginDiagnosticLog>())
                .AddSingleton<LowMemoryEventLogger>()
                .AddSingleton<IMemoryAvailabilityService, MemoryAvailabilityService>()
                .AddSingleton<IDiskSpaceAvailabilityService, DiskSpaceAvailabilityService>();

            // Platform bindings from the essentials provider are registered as singletons so
            // services can take them through dependency injection.
            foreach (var (serviceType, instance) in Essentials.Bindings)
            {
                cfg.AddSingleton(serviceType, instance);
            }

            cfg.UseMicrosoftDependencyResolver();

            Locator.CurrentMutable.InitializeSplat();
            Locator.CurrentMutable.InitializeReactiveUI();
            // The proxy resolves the logger factory lazily because the provider does not exist yet
            // while services are being registered; a logger created before the host is built would
            // throw on first use.
            Locator.CurrentMutable.UseMicrosoftExtensionsLoggingWithWrappingFullLogger(new LoggerFactoryProxy(() => services!.GetRequiredService<ILoggerFactory>()));

            cfg
                .AddSingleton<AppModel>()
                .AddSingleton<IHasUserSession>(p => p.GetRequiredService<AppModel>())
                .AddSingleton<IAppInitializer, AppModelInitializer>();

            cfg
                .AddSingleton<ISettingStoreFactory, SettingStoreFactory>()
                .AddSingleton<IAppRunDiagnostics, AppRunDiagnostics>()
                .AddSingleton<ISnapOnWrenchConnectionStateProvider, UnavailableSnapOnWrenchConnectionStateProvider>()
                .AddSingleton<ISnapOnWrenchDiagnosticsService, UnavailableSnapOnWrenchDiagnosticsService>()
                .AddSingleton<ISnapOnWrenchPushHistoryRepository, SnapOnWrenchPushHistoryRepository>()
                .AddSingleton<ISnapOnWrenchPresetScanCache, SnapOnWrenchPresetScanCache>()
                .AddSingleton<ISnapOnWrenchDeviceProfileService, SnapOnWrenchDeviceProfileService>()
                .AddSingleton<ISnapOnWrenchConnectionService, SnapOnWrenchConnectionService>()
                .AddSingleton<SnapOnWrenchConnectionSwitcher>()
                .AddSingleton<ISnapOnTorqueCaptureSession, SnapOnTorqueCaptureSession>()
                .AddSingleton<Func<IDeviceActionManager>>(p => p.GetRequiredService<IDeviceActionManager>)
                .AddSingleton<IBteTorqueReportPdfRenderer, UnavailableBteTorqueReportPdfRenderer>()
                .AddSingleton<LordaLin.Imms.Utilities.BteTorqueReportGenerator>()
                .AddSingleton<IBteTorqueCustomFieldWriter, BteTorqueCustomFieldWriter>()
                .AddSingleton<IBteMissingTorqueCompletionGuard, BteMissingTorqueCompletionGuard>()
                .AddSingleton(p => new AppSettings(p.GetRequiredService<ISettingStoreFactory>().GetStore(Guid.Empty)))
                .AddSingleton<ISecureSessionStorage, SecureSessionStorage>()
                .AddSingleton<IUserProfileManager>(p =>
                {
                    var storeFactory = p.GetRequiredService<ISettingStoreFactory>();
                    var storage = p.GetRequiredService<ISecureSessionStorage>();
                    var profilesPath = Path.Combine(p.GetRequiredService<IFileSystem>().AppDataDirectory, ProfilesDir);
                    return new UserProfileManager(storeFactory, storage, profilesPath);
                })
                .AddSingleton<IUserSessionManager, UserSessionManager>()
                .AddSingleton<IUserSessionCreator, UserSessionCreator>()
                .AddSingleton<ITimeZoneOffsetProvider, TimeZoneOffsetProvider>()
                .AddSingleton<IAppUriHandler, AppUriHandler>()
                .AddSingleton<ISessionMemoryCache>(SessionMemoryCache.Default)
                .AddSingleton<SessionMemoryCacheLowMemoryEventHandler>()
            #pragma warning disable MA0123
                .AddTransient(p => p.GetRequiredService<AppModel>().UserProfile)
                .AddTransient(p => p.GetRequiredService<AppModel>().UserSession);
            #pragma warning restore MA0123

            // The options are built once and shared by every context; the precompiled model is
            // used instead of building the model at runtime.
            cfg.AddSingleton(
                p =>
                {
                    void WarningsConfigurationBuilder(WarningsConfigurationBuilder it)
                    {
                        it.Ignore(
                            CoreEventId.RowLimitingOperationWithoutOrderByWarning,
                            CoreEventId.MultipleNavigationProperties,
                            CoreEventId.RedundantIndexRemoved,
                            CoreEventId.ShadowPropertyCreated);
                    }

                    return new DbContextOptionsBuilder<DataContext>()
                        .UseLoggerFactory(p.GetRequiredService<ILoggerFactory>())
                        .EnableDetailedErrors()
                        .UseModel(DataContextModel.Instance)
                        .ConfigureWarnings(WarningsConfigurationBuilder)
                        .AddInterceptors<DataContext>(
                            new SqlErrorLogInterceptor(),
                            new DbUpdateConcurrencyErrorLogInterceptor(),
                            new DbLongQueryInterceptor(),
                            new SessionMemoryCacheInterceptor())
                        .Options;
                });

            cfg
                .AddSingleton<IDatabaseEncryptionKeyService, DatabaseEncryptionKeyService>()
                .AddSingleton<IDatabaseMigrationService, DatabaseMigrationService>();

            // The constant decides at registration time which manager creates contexts;
            // IDataContextFactory below forwards to whichever one is chosen.
            if (AppConstants.EnableDatabaseEncryption)
            {
                cfg.AddSingleton<IDataContextManager, EncryptedDataContextManager>();
            }
            else
            {
                cfg.AddSingleton<IDataContextManager, DataContextManager>();
            }

            cfg
                .AddSingleton<IDataContextFactory>(p => p.GetRequiredService<IDataContextManager>())
                .AddSingleton<IDataActionExecutor, AsyncDataActionExecutor>()
                .AddSingleton<INetworkActionExecutor, AsyncNetworkActionExecutor>()
                .AddSingleton<IFeedbackActionExecutor, AsyncFeedbackActionExecutor>()
                .AddSingleton<IDataLoadExecutor, DataLoadExecutor>()
                .AddSingleton<INetworkStatusProvider, NetworkStatusProvider>()
                .AddSingleton<INetworkStatusMonitor, NetworkStatusMonitor>()
                .AddSingleton<LordaLin.Imms.Utilities.IMemoryMonitor, LordaLin.Imms.Utilities.MemoryMonitor>()
                .AddSingleton<IScriptProvider, CustomEmbeddedScriptAndCodeProvider>()
                .AddSingleton<IAutoCompleteProvider, AutoCompleteProvider>()
                .AddSingleton<IButtonStateManager, ButtonStateManager>()
                .AddSingleton<IStaticDataLastSyncChecker, StaticDataLastSyncChecker>()
                .AddSingleton<IMimeTypeProvider, MimeTypeProvider>()
                .AddSingleton<IUserProfileArchiveValidator, UserProfileArchiveValidator>()
                .AddSingleton<IUserProfileArchiver, NullUserProfileArchiver>()
                .AddSingleton<IUserProfileImporter, NullUserProfileImporter>()
                .AddSingleton<IAnalyticsManager, AnalyticsManager>()
                .AddSingleton<ICrashManager, CrashManager>()
                .AddSingleton<IRemoteDrawingTokenCache, InMemoryRemoteDrawingTokenCache>()
                .AddSingleton<ISessionScopedService>(p => p.GetRequiredService<IRemoteDrawingTokenCache>())
                .AddSingleton<IDownloadManager, DownloadManager>()
                .AddSingleton<ISessionScopedService>(p => p.GetRequiredService<IDownloadManager>())
                .AddSingleton<IDrawingManager, DrawingManager>()
                .AddSingleton<IRemoteDrawingUiDispatcher, RemoteDrawingMainThreadDispatcher>()
                .AddSingleton<IRemoteDrawingBrowser, RemoteDrawingOidcBrowser>()
                .AddSingleton<IRemoteDrawingSessionGuard, RemoteDrawingSessionGuard>()
                .AddSingleton<IRemoteDrawingAuthorizationService>(p => p.GetRequiredService<AutodeskAccRemoteDrawingAuthorizationService>())
                .AddSingleton(p => new AutodeskAccRemoteDrawingAuthorizationService(p.GetRequiredService<AppSettings>()))
                .AddSingleton<IAutodeskAccDataManagementClientFactory, AutodeskAccDataManagementClientFactory>()
                .AddSingleton<IRemoteDrawingConnectorRegistry>(p => new UserSessionRemoteDrawingConnectorRegistry(
                    p.GetRequiredService<IHasUserSession>(),
                    p.GetRequiredService<IAutodeskAccDataManagementClientFactory>(),
                    p.GetRequiredService<AutodeskAccRemoteDrawingAuthorizationService>(),
                    p.GetRequiredService<IDataActionExecutor>()))
                .AddSingleton<IRemoteSplnxValidator, RemoteSplnxValidator>()
                .AddSingleton<IRemoteDrawingDownloadService, RemoteDrawingDownloadService>()
                .AddSingleton<IWhatsNewFileManager, WhatsNewFileManager>()
                .AddSingleton<IFileManager, FileManager>()
                .AddSingleton<ICustomFieldFileManager, CustomFieldFileManager>()
                .AddSingleton<IEntityUpdateFileManager, EntityUpdateFileManager>()
                .AddSingleton<IExceptionFeedbackGenerator, ExceptionFeedbackGenerator>()
                .AddSingleton<IFormFileManager, FormFileManager>()
                .AddSingleton<IDataSynchronizationManager, DataSynchronizationManager>()
                .AddSingleton<PostSynchronizationCleanUp>()
                .AddSingleton<IDataLoadManager, DataLoadManager>()
                .AddSingleton<IDataLoaderFactory, DataLoaderFactory>()
                .AddSingleton<IFeedbackActionManager, FeedbackActionManager>()
                .AddSingleton<IFeedbackModelProcessor, FeedbackModelProcessor>()
                .AddSingleton<IDeviceActionManager, DeviceActionManager>()
                .AddSingleton<IDeviceBulkActionManager, DeviceBulkActionManager>()
                .AddSingleton<IUserLocationManager, UserLocationManager>()
                .AddSingleton<IBulkActionFormManager, BulkActionFormManager>()
                .AddSingleton<IDeviceTaskActionManager, DeviceTaskActionManager>()
                .AddSingleton<IPmTaskActionManager, PmTaskActionManager>()
                .AddSingleton<IPmTaskWorkflowManager, PmTaskWorkflowManager>()
                .AddSingleton<ICaseActionManager, CaseActionManager>()
                .AddSingleton<ICaseFormTaskActionManager, CaseFormTaskActionManager>()
                .AddSingleton<ILocalSettingManager, LocalSettingManager>()
                .AddSingleton<IAssetActionManager, AssetActionManager>()
                .AddSingleton<IWorkTicketActionManager, WorkTicketActionManager>()
                .AddSingleton<IWorkTicketFormTaskActionManager, WorkTicketFormTaskActionManager>()
                .AddSingleton<IFormManager, FormManager>()
                .AddSingleton<IFormActionManager, FormActionManager>()
                .AddSingleton<ILocationActionManager, LocationActionManager>()
                .AddSingleton<IActivityActionManager, ActivityActionManager>()
                .AddSingleton<IDrawingActionManager, DrawingActionManager>()
                .AddSingleton<IResourceUsageActionManager, ResourceUsageActionManager>()
                .AddSingleton<IDeviceDisplayManager, DeviceDisplayManager>()
                .AddSingleton<IUserLocationActionManager, UserLocationActionManager>()
                .AddSingleton<ICaseSynchronizationExclusionManager, CaseSynchronizationExclusionManager>()
                .AddSingleton<IObjectSelectionManager, ObjectSelectionManager>()
                .AddSingleton<IExportManager, ExportManager>()
                .AddSingleton<IFormAutoSaveManager, FormAutoSaveManager>()
                .AddSingleton<IDrawingPinRepositionManager, DrawingPinRepositionManager>()
                .AddSingleton<DataLoadWithLocalDatabaseDeleteManager>()
                .AddSingleton<IAnnotationsProvider, AnnotationsProvider>()
                .AddSingleton<INetworkStatusLogger, NetworkStatusLogger>()
                .AddSingleton<IBackgroundMonitor, BackgroundMonitor>();

            // Singletons
            cfg.AddSingleton<IZenviVanClientFactory, ZenviVanClientFactory>();
            // IImmsClientFactory forwards to the IZenviVanClientFactory singleton, so the user
            // agent set on it in Configure also applies to clients made through this interface.
            cfg.AddSingleton<IImmsClientFactory>(p => p.GetRequiredService<IZenviVanClientFactory>());

            cfg.AddSingleton<IAuthenticationService, AuthenticationService>();

            // Transients
            cfg.AddTransient(p => p.GetRequiredService<IImmsClientFactory>().NewImmsClient(p.GetRequiredService<UserSession>().Uri));

            cfg.AddSingleton<IUserLocationService, UserLocationService>();
            cfg.AddSingleton<INetworkClientResetService, NetworkClientResetService>();

            var platform = Essentials.Get<IDeviceInfo>().Platform;
            if (platform == DevicePlatform.iOS || platform == DevicePlatform.Android)
            {
                // User location is only made session-scoped on iOS and Android; on other platforms
                // IUserLocationService is still registered but is not among the session-scoped
                // services.
                cfg.AddSingleton<ISessionScopedService>(p => p.GetRequiredService<IUserLocationService>());
            }

            cfg.AddSingleton<ISessionKeepAliveService, SessionKeepAliveService>();

            cfg.AddSingleton<IInternalSecureStorageService, InternalSecureStorageService>();

            cfg.AddSingleton<IOAuthSecureStorage, OAuthSecureStorageService>();
            cfg.AddSingleton<IOAuthTokenHandlerFilter, ZenviVanOAuthTokenHandlerFilter>();

            cfg.AddSingleton<Func<IBrowser>>(p => p.GetRequiredService<IBrowser>);

            cfg.AddSingleton<IEventBus>(CreateMainEventBus);
            cfg.AddSingleton<IAppUriRouterService, AppUriRouterService>();

            // Session-scoped services
            cfg.AddSingleton<ISessionScopedService>(p => p.GetRequiredService<IAppUriRouterService>());
            cfg.AddSingleton<IServerUpdateSnapshotSerializer, ServerUpdateSnapshotSerializer>();
            cfg.AddSingleton<IServerUpdateQueueService>(p => new ServerUpdateQueueService(p.GetRequiredService<IServiceFactory>(), p.GetRequiredService<IDataActionExecutor>(), p.GetRequiredService<IServerUpdateSnapshotSerializer>(), p.GetRequiredService<INetworkStatusMonitor>(), p.GetRequiredService<INetworkActionExecutor>(), p.GetRequiredService<IEventBus>(), p.GetRequiredService<IBackgroundMonitor>(), p.GetRequiredService<IAppRunDiagnostics>())
            {
                LogDiscardedJobs = true,
            });
            // Every ISessionScopedService registration forwards to the existing singleton, so a
            // consumer that enumerates session-scoped services reaches the same queue instance
            // that IServerUpdateQueueService resolves.
            cfg.AddSingleton<ISessionScopedService>(p => p.GetRequiredService<IServerUpdateQueueService>());
            cfg.AddSingleton<IServerUpdateExceptionHandler, TaskNotFoundExceptionHandler>();
            cfg.AddSingleton<IFeedbackQueueService>(p => new FeedbackQueueService(p.GetRequiredService<IServiceFactory>(), p.GetRequiredService<IDataActionExecutor>(), p.GetRequiredService<INetworkStatusMonitor>(), p.GetRequiredService<IFeedbackActionExecutor>(), p.GetRequiredService<IEventBus>(), p.GetRequiredService<IBackgroundMonitor>()));
            cfg.AddSingleton<ISessionScopedService>(p => p.GetRequiredService<IFeedbackQueueService>());

            cfg.AddSingleton<IViewModelFactory, ViewModelFactory>();
            cfg.AddSingleton<IViewModelStore, ViewModelStore>();
            cfg.AddSingleton<IViewModelProvider, ViewModelProvider>();
            cfg.AddSingleton<IViewTypeResolver>(_ => new ViewTypeResolver());
            cfg.AddSingleton<ISearchHandler, SearchHandler>();
            cfg.AddSingleton<INetworkActionMonitor, NetworkActionMonitor>();

            // Compatibility results are cached for one minute using the injected TimeProvider.
            cfg.AddSingleton<IServerCompatibilityChecker>(p => new CachingServerCompatibilityChecker(new ServerCompatibilityChecker(p.GetRequiredService<IImmsClientFactory>()), TimeSpan.FromMinutes(1), p.GetRequiredService<TimeProvider>()));
            cfg.AddSingleton<IMobileUpdateChecker, MobileUpdateChecker>();

            cfg.AddSingleton<IMessagePresenter, MessagePresenter>();
            cfg.AddSingleton<ISynchronizationState, SynchronizationState>();

            cfg.AddTransient<IActivityActionDataProvider, ActivityActionDataProvider>();
            cfg.AddSingleton<IRecentScreenManager, RecentScreenManager>();
            cfg.AddSingleton<IFavoriteScreenManager, FavoriteScreenManager>();
            cfg.AddSingleton<IUserDataLoaderTypeManager, UserDataLoaderTypeManager>();
            cfg.AddSingleton<IDataSynchronizationProvider, DataSynchronizationProvider>();
            cfg.AddTransient<ILogFileProvider, LogFileProvider>();
            cfg.AddTransient<ISustainmentAllSystemElementsManager, SustainmentAllSystemElementsManager>();
            cfg.AddTransient<IHomeScreenStateProvider, HomeScreenStateProvider>();
            cfg.AddSingleton<IProductionCellConfigurationManager, ProductionCellConfigurationManager>();
            cfg.AddSingleton<IDeviceConnectionsProcessor, DeviceConnectionsProcessor>();
            cfg.AddSingleton<IServerUpdateSnapshotProcessor, ServerUpdateSnapshotProcessor>();
            cfg.AddSingleton<IDrawingNavigator, DrawingNavigator>();
            cfg.AddSingleton<IDeviceBorderColorCacheManager, DeviceBorderColorCacheManager>();
            cfg.AddSingleton<IAutoSavePersistenceFacade, FileAutoSavePersistence>();
            cfg.AddSingleton<IReactiveCommandLockProvider, DefaultReactiveCommandLockProvider>();
        }

        static IEventBus CreateMainEventBus(IServiceProvider p)
        {
            var bus = new EventBus("Default", eventDispatcher: new MainThreadEventDispatcher(p.GetRequiredService<Utilities.IMainThread>()));
            // Exceptions thrown by event handlers are reported as non-terminating instead of
            // bringing the app down.
            bus.UnhandledException += (_, args) => ExceptionHandler.OnUnhandledException((Exception)args.ExceptionObject, isTerminating: false, unobserved: true);
            return bus;
        }

        /// <summary>
        /// Forwards every call to the factory returned by the delegate at call time, so it can be
        /// handed out before the service provider is built. Dispose does nothing because the real
        /// factory is owned by the host.
        /// </summary>
        sealed class LoggerFactoryProxy(Func<ILoggerFactory> factoryProvider) : ILoggerFactory
        {
            private readonly Func<ILoggerFactory> factoryProvider = factoryProvider;

            public void Dispose()
            {
            }

            Microsoft.Extensions.Logging.ILogger ILoggerFactory.CreateLogger(string categoryName) => factoryProvider().CreateLogger(categoryName);

            void ILoggerFactory.AddProvider(ILoggerProvider provider) => factoryProvider().AddProvider(provider);
        }

        sealed class MainThreadEventDispatcher(Utilities.IMainThread mainThread) : IEventDispatcher
        {
            void IEventDispatcher.Schedule(Action action)
            {
                if (action is null)
                {
                    throw new ArgumentNullException(nameof(action));
                }

                mainThread.BeginInvokeOnMainThread(action);
            }
        }

        /// <summary>
        /// Configures Sentry crash reporting unless disabled by build settings.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Task.</returns>
        /// <para><a href="https://docs.sentry.io/platforms/dotnet/guides/maui/">Documentation/</a></para>
        /// <para><a href="https://docs.sentry.io/platforms/dotnet/guides/xamarin/configuration/#get-the-coding-started">DSN and info/</a></para>
        public static Task ConfigureSentryCrashReportingAsync(CancellationToken ct = default)
        {
            ct.ThrowIfCancellationRequested();

            // Returns early if reporting is turned off for this build or if Sentry was already
            // started, so calling this twice does not initialise the SDK again.
            if (!BranchBehaviors.IsSentryCrashReportingEnabled || SentrySdk.IsEnabled)
            {
                return Task.CompletedTask;
            }

            var logger = Logging.GetLogger(typeof(App));

            try
            {
                // Initialisation failures are logged and ignored so that crash reporting never
                // blocks start-up.
                SentrySdk.Init(ConfigureSentryOptions);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Sentry configuration failed");
                ExceptionHandler.OnIgnoredException(new Exception("Sentry configuration failed", ex));
            }

            return Task.CompletedTask;
        }

        internal static void ConfigureSentryOptions(SentryOptions options)
        {
            options.Dsn = "SENTRY_DSN_PLACEHOLDER";
            options.Environment = "production";
        }

        /// <summary>
        /// Configures Microsoft AppCenter analytics unless disabled by build settings.
        /// </summary>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>Task.</returns>
        public static async Task ConfigureAppCenterAnalyticsAsync(CancellationToken ct = default)
        {
            // Skip if opted out
            if (!BranchBehaviors.IsAppCenterAnalyticsEnabled)
            {
                return;
            }
        }

        static void LogAppBanner()
        {
            var logger = Logging.GetLogger(typeof(App));

            logger.LogInformation("{Separator}", new string('-', 80));

            var deviceInfo = Essentials.Get<IDeviceInfo>();
            var appName = typeof(App).Assembly.GetName();

            logger.LogInformation("Assembly: {Name} v{Version} ({Branch}/{Commit})", appName.Name, appName.Version, AppConstants.Branch, AppConstants.Commit);
            logger.LogInformation("User: {UserName} @ {DeviceName}", Environment.UserName, deviceInfo.Name);
            logger.LogInformation("Device: {Manufacturer} {Model} ({Idiom})", deviceInfo.Manufacturer, deviceInfo.Model, deviceInfo.Idiom);
            logger.LogInformation("OS: {Platform} v{VersionString} ({DeviceType})", deviceInfo.Platform, deviceInfo.VersionString, deviceInfo.DeviceType);

            // The memory usage provider is optional; the memory line is left out when it is not
            // registered.
            var memoryUsage = services!
                .GetService<IMemoryUsageProvider>()
                ?.GetMemoryUsage();
            if (memoryUsage is not null)
            {
                logger.LogMemoryUsage(Microsoft.Extensions.Logging.LogLevel.Information, memoryUsage.Value);
            }

            logger.LogInformation("{Separator}", new string('-', 80));
        }

        /// <summary>
        /// Initializes the application.
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>Task.</returns>
        public static Task Init(CancellationToken ct = default)
        {
            // All initializers start together, so they must not depend on each other's completion
            // order; the returned task faults if any of them fails.
            return Task.WhenAll(Services
                .GetServices<IAppInitializer>()
                .Select(it => it.Initialize(ct)));
        }

        /// <summary>
        /// Runs the application.
        /// </summary>
        /// <param name="ct">Cancellation Token.</param>
        /// <returns>Task.</returns>
        public static Task Run(CancellationToken ct = default) =>
            Services
                .GetRequiredService<IViewModelNavigator>()
                .Navigate<MainViewModel, ViewModelBackStackParameter>(new(), ct: ct);

        /// <summary>
        /// Gets or sets an instance of IMauiEssentialsProvider
        /// </summary>
        public static IMauiEssentialsProvider Essentials { get; set; } = new LazyEssentialsProvider(() => MauiEssentialsProvider.Default);
    }
}
